/*
 * Loads the game's static tables from five JSON text resources under data/, keeping each table
 * both as an array and as a dictionary keyed by id, and serves lookups by id. Description holds
 * per-unit stats and derives effective values from equipment and promotion levels.
 * AchievementDescription and Strings pick localized text from the device language. The
 * DescriptionManager constructor does all loading at once, then uses reflection over non-NPC units
 * to fill minMax with the lowest and highest HP, DPM and SPEED. LockedDescriptionInTree walks
 * parents through Global.desc.get, so it depends on that lookup being available.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using System;
using UnityEngine;

[System.Serializable]
public class Description {
    public int id;
    public string name;
    public int tier;
    public string type;
    public EQUIP_SIZE size;
    public int parent_id = 0;

    public string prefab_name;
    public float HP;
    public float sight;
    public float range;

    public float weight;
    public float max_speed;
    public float rotation_speed;
    public float turret_speed;

    public float reload_speed;
    public float turret_angle;
    public float accuracy;
    public float defense;

    public float damage_min;
    public float damage_max;
    public float splash;
    public int damage_count = 0;

    public int clip_size;
    public float clip_reload;
    
    public string muzzle_effect;
    public string bullet_prefab;
    public float bullet_speed;

    public string country;
    public string unlock_by;
    public string on_upgrade;
    public string on_kill;
    public string on_online_kill;

    /// <summary>
    /// Ids of 1000 and above are NPC units, and the constructor leaves them out of the minMax
    /// ranges.
    /// </summary>
    public bool isNPC {
        get { return id >= 1000; }
    }

    /// <summary>
    /// This is average damage per shot times shots per clip, scaled to one minute of a clip cycle:
    /// one reload plus clip_size - 1 gaps. For damage 10 to 20, damage_count 1, clip_size 3,
    /// reload_speed 4 and clip_reload 1, that gives 15 * 3 * 60 / 6 = 450. The division is in
    /// float, so a zero cycle does not throw.
    /// </summary>
    public float DPM {
        get {
            return 0.5f * (damage_min + damage_max) * damage_count * clip_size * (60 / (reload_speed + (clip_size - 1) * (clip_reload)));
        }
    }

    /// <summary>
    /// Same formula as DPM, but both reload times are cut by 5% per reloader level, so level 4 uses
    /// 80% of each.
    /// </summary>
    public float RealDPM(int reloaderEquipLevel) {
        return 0.5f * (damage_min + damage_max) * damage_count * clip_size * (60 / (RealReload(reloaderEquipLevel) + (clip_size - 1) * (RealClipReload(reloaderEquipLevel))));
    }

    /// <summary>
    /// The minimum and maximum of this sum over player units fill minMax.SPEED.
    /// </summary>
    public float SPEED {
        get { return max_speed + rotation_speed; }
    }

    /// <summary>
    /// Each armour level adds 5% of base HP, so level 3 on 200 HP gives 230.
    /// </summary>
    public float RealHP(int armourEquipLevel) {
        return HP * (1 + armourEquipLevel * 0.05f);
    }

    public float RealClipReload(int reloaderEquipLevel) {
        return clip_reload * (1 - 0.05f * reloaderEquipLevel);
    }

    public float RealReload(int reloaderEquipLevel) {
        return reload_speed * (1 - 0.05f * reloaderEquipLevel);
    }
    /// <summary>
    /// Each promote level adds 1%, so level 10 on SPEED 50 gives 55.
    /// </summary>
    public float RealSPEED(int promoteLevel) {
        return SPEED * (1 + 0.01f * promoteLevel);
    }

    public bool isLocked {
        get {
            return false;
        }
    }

    public bool isUnlockedInTree {
        get {
            return true;
        }
    }

    /// <summary>
    /// Walks up parent_id links until a locked description is found, and returns null once it
    /// reaches a unit with parent_id 0 or less. If a parent id has no entry, get returns null and
    /// the next property access throws.
    /// </summary>
    public Description LockedDescriptionInTree {
        get {
            if (isLocked) {
                return this;
            } else {
                if(parent_id > 0) {
                    return Global.desc.get(parent_id).LockedDescriptionInTree;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Lock text and progress are both looked up by the unlock_by key, not by id.
    /// </summary>
    public string GetLockDescriotion() {
        return AchievementManager.GetLockDescription(unlock_by);
    }

    public float GetUnlockProgress() {
        return AchievementManager.GetUnlockProgress(unlock_by);
    }
}

[System.Serializable]
public class ItemDescription {
    public int id;
    public string name;
    public string prefab_name;

    public float scale;
    public string effect;

    public string type;
    public float amount;
    public string buf_effect;
    public int tier_min;
    public int tier_max;

    public bool drop;
    public float life_time;
}

[System.Serializable]
public class AchievementDescription {
    public string id;
    public int steps;
    public string name_kr;
    public string name_ru;
    public string name_en;
    public string desc_kr;
    public string desc_ru;
    public string desc_en;

    SystemLanguage systemLanguage {
        get { return Application.systemLanguage; }
    }
    /// <summary>
    /// Russian and Korean devices get their own text, and every other language falls back to
    /// English.
    /// </summary>
    public string name {
        get {
            switch (systemLanguage) {
                case SystemLanguage.Russian:
                    return name_ru;
                case SystemLanguage.Korean:
                    return name_kr;
                default:
                    return name_en;
            }
        }
    }
    public string desc {
        get {
            switch (systemLanguage) {
                case SystemLanguage.Russian:
                    return desc_ru;
                case SystemLanguage.Korean:
                    return desc_kr;
                default:
                    return desc_en;
            }
        }
    }
}

[System.Serializable]
public class Equipment {
    public int id;
    public EQUIP_SIZE size;
    public EQUIP_TYPE type;
    public int stars;
    public string sprite;
    /// <summary>
    /// A zero-star item is level 1.
    /// </summary>
    public int level {
        get { return stars + 1; }
    }
}

[System.Serializable]
public class Strings {
    public string id;
    public string en;
    public string kr;
    public string ru;
    /// <summary>
    /// Uses the same language fallback as AchievementDescription, so any language other than
    /// Russian or Korean reads en.
    /// </summary>
    public string text {
        get {
            switch (systemLanguage) {
                case SystemLanguage.Russian:
                    return ru;
                case SystemLanguage.Korean:
                    return kr;
                default:
                    return en;
            }
        }
    }
    SystemLanguage systemLanguage {
        get { return Application.systemLanguage; }
    }
}

/// <summary>
/// Each JSON resource is read as this shape, and the constructor keeps only the one array that
/// belongs to that file.
/// </summary>
[System.Serializable]
public class Data {
    public Description[] stat;
    public ItemDescription[] item;
    public AchievementDescription[] achievement;
    public Equipment[] equip;
    public Strings[] strings;
}

/// <summary>
/// Inherits the public arrays from Data, so the loaded tables stay reachable as arrays beside the
/// dictionaries.
/// </summary>
public class DescriptionManager : Data {

    public MinMax minMax;

    /// <summary>
    /// A later row with a duplicate id replaces the earlier one in a dictionary, while the array
    /// keeps both.
    /// </summary>
    Dictionary<int, Description> dicData = new Dictionary<int, Description>();
    Dictionary<int, ItemDescription> dicItem = new Dictionary<int, ItemDescription>();
    Dictionary<string, AchievementDescription> dicAchievement = new Dictionary<string, AchievementDescription>();
    Dictionary<int, Equipment> dicEquipment = new Dictionary<int, Equipment>();
    Dictionary<string, Strings> dicStrings = new Dictionary<string, Strings>();

    /// <summary>
    /// Each Vector2 holds the minimum in x and the maximum in y, taken over player units.
    /// </summary>
    public struct MinMax {
        public UnityEngine.Vector2 HP;
        public UnityEngine.Vector2 DPM;
        public UnityEngine.Vector2 SPEED;
    }

    public DescriptionManager() {
        // Resources.Load returns null for a missing asset, so the as-cast gives null and reading
        // text throws.
        var stat_json = UnityEngine.Resources.Load("data/stat") as UnityEngine.TextAsset;
        stat = JsonConvert.DeserializeObject<Data>(stat_json.text).stat;
        foreach (var s in stat) {
            dicData[s.id] = s;
        }
        var item_json = UnityEngine.Resources.Load("data/item") as UnityEngine.TextAsset;
        item = JsonConvert.DeserializeObject<Data>(item_json.text).item;
        foreach (var i in item) {
            dicItem[i.id] = i;
        }

        var achievement_json = UnityEngine.Resources.Load("data/achievement") as UnityEngine.TextAsset;
        achievement = JsonConvert.DeserializeObject<Data>(achievement_json.text).achievement;
        foreach (var i in achievement) {
            dicAchievement[i.id] = i;
        }

        var equip_json = UnityEngine.Resources.Load("data/equip") as UnityEngine.TextAsset;
        equip = JsonConvert.DeserializeObject<Data>(equip_json.text).equip;
        foreach (var i in equip) {
            dicEquipment[i.id] = i;
        }

        var strings_json = UnityEngine.Resources.Load("data/strings") as UnityEngine.TextAsset;
        strings = JsonConvert.DeserializeObject<Data>(strings_json.text).strings;
        foreach (var i in strings) {
            dicStrings[i.id] = i;
        }

        // Where is lazy, so the filter runs again on each Min and Max call.
        var playerUnits = stat.Where(x => { return !x.isNPC; });
        
        // MinMax is a struct, so it is boxed once here. FieldInfo.SetValue changes that boxed
        // copy, which is unboxed back into minMax at the end. Setting fields on minMax directly
        // through reflection would change only temporary copies.
        object minMaxObject = minMax;

        var infos = minMax.GetType().GetFields();
        foreach (var info in infos) {
            // A MinMax field is filled only when Description has a property or field with exactly
            // the same name.
            if (typeof(Description).GetProperty(info.Name) == null && typeof(Description).GetField(info.Name) == null) {
                continue;
            }
            // Min and Max throw InvalidOperationException when the table has no player units.
            var value = new UnityEngine.Vector2 {
                x = playerUnits.Min (x=> { return GetValue(x, info.Name); }),
                y = playerUnits.Max (x=> { return GetValue(x, info.Name); })
            };
            info.SetValue(minMaxObject, value);
        }

        minMax = (MinMax)minMaxObject;
    }

    /// <summary>
    /// A property is preferred over a field of the same name. The unboxing cast throws unless the
    /// member's type is exactly float.
    /// </summary>
    static float GetValue(Description desc, string name) {
        var type = typeof(Description);
        if (type.GetProperty(name) != null) {
            return (float)type.GetProperty(name).GetValue(desc, null);
        }
        return (float)type.GetField(name).GetValue(desc);
    }


    /// <summary>
    /// get, getAchievement and getEquipment return null for an unknown id, while getItem and
    /// getStrings throw KeyNotFoundException.
    /// </summary>
    public Description get(int id) {
        if (dicData.ContainsKey(id)) {
            return dicData[id];
        }
        return null;
    }

    public ItemDescription getItem(int id) {
        return dicItem[id];
    }

    public AchievementDescription getAchievement(string id) {
        if (dicAchievement.ContainsKey(id)) {
            return dicAchievement[id];
        }
        return null;
    }

    public Equipment getEquipment(int id) {
        if (dicEquipment.ContainsKey(id)) {
            return dicEquipment[id];
        }
        return null;
    }

    public Strings getStrings(string id) {
        return dicStrings[id];
    }

}
