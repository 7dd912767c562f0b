/*
 * Holds the player's settings, per-unit kill and death counts, achievements, inventory and
 * resources, and saves the whole object as JSON under the PlayerPrefs key "data". Each statistics
 * change writes everything back immediately through Save.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class UserData
{
    public string lastUserId;
    public string lastUserName;
    public string lastCookie;
    
    public int lastAttendance;
    public int lastZoneId;
    public int lastConnectedZoneId = 1;

    public bool touchGuide;

    public bool settingSound = true;
    public bool settingMusic = true;
    public bool settingAutoTarget = true;

    public int lastUnitId;
    public Dictionary<int, UnitStatistics> unitStat = new Dictionary<int, UnitStatistics>();

    public Dictionary<string, int> achievements = new Dictionary<string, int>();

    public List<RESPONSE_EQUIPMENT> inventory = new List<RESPONSE_EQUIPMENT>();

    public RESPONSE_RESOURCE resource = new RESPONSE_RESOURCE();

    public RESPONSE_CONST constants = new RESPONSE_CONST();

    private int GetUnixTime(System.DateTime time)
    {
        return (int)(time.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
    }

    public void SetupInitialData()
    {
        lastUnitId = 0;
        SetRandomName();
    }

    public void SetRandomName(){
        lastUserName = RandomName;
    }

    public static string RandomName{
        get{
            // Random.Range with ints excludes the upper bound, so names run from guest1000 to
            // guest9998.
            return "guest" + Random.Range(1000, 9999);
        }
    }

    public void Save()
    {
        string serialized = JsonConvert.SerializeObject(this);
        PlayerPrefs.SetString("data", serialized);
        PlayerPrefs.Save();
    }

    public void AddKill(int unitId)
    {
        UnitStatistics us;
        // UnitStatistics is a value type: if unitId has no entry, TryGetValue leaves us at its
        // default with zero counts, so the first kill stores 1, and the copy must be written back
        // for the change to persist.
        unitStat.TryGetValue(unitId, out us);
        us.kill++;
        unitStat[unitId] = us;
        Save();
    }

    public void AddDeath(int unitId)
    {
        UnitStatistics us;
        unitStat.TryGetValue(unitId, out us);
        us.death++;
        unitStat[unitId] = us;

        Save();
    }

    public void Reset(int unitId)
    {
        UnitStatistics us;
        us.death = 0;
        us.kill = 0;
        unitStat[unitId] = us;

        Save();
    }

    public void ResetAchievements()
    {
        // Replaces the dictionary without saving; the change is stored only at the next Save.
        achievements = new Dictionary<string, int>();
    }
}
