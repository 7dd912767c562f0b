using UnityEngine;

/// <summary>
/// Progress is kept as a step count per id in Global.userData.achievements and reported to Social
/// as a percentage of the steps in data/achievement.
/// </summary>
public static class AchievementManager
{
    static AchievementDescription Get(string id)
    {
        return string.IsNullOrEmpty(id) ? null : Global.desc.getAchievement(id);
    }

    static int GetCount(string id)
    {
        int count;
        Global.userData.achievements.TryGetValue(id, out count);
        return count;
    }

    static void Report(AchievementDescription desc)
    {
        Social.ReportProgress(desc.id, 100.0 * GetCount(desc.id) / Mathf.Max(1, desc.steps), success => { });
    }

    /// <summary>
    /// Takes the platform's progress where it is ahead of this device, then reports every step
    /// kept here.
    /// </summary>
    public static void Sync()
    {
        Social.LoadAchievements(loaded =>
        {
            foreach (var a in loaded ?? new UnityEngine.SocialPlatforms.IAchievement[0])
            {
                var desc = Get(a.id);
                if (desc != null)
                    Global.userData.achievements[a.id] = Mathf.Max(GetCount(a.id), (int)(a.percentCompleted * desc.steps / 100 + 0.5));
            }
            foreach (var desc in Global.desc.achievement)
            {
                if (GetCount(desc.id) > 0)
                    Report(desc);
            }
            Global.userData.Save();
        });
    }

    public static bool IsUnlocked(string id)
    {
        var desc = Get(id);
        return desc != null && GetCount(id) >= desc.steps;
    }

    /// <summary>
    /// One step; unknown ids and unlocked achievements are left alone.
    /// </summary>
    public static void DoAchievement(string id)
    {
        var desc = Get(id);
        if (desc == null || IsUnlocked(id))
            return;
        Global.userData.achievements[id] = GetCount(id) + 1;
        Global.userData.Save();
        Report(desc);
    }

    public static void Notify(string id)
    {
        var desc = Get(id);
        if (desc != null)
            UICommon.ShowMessage(desc.name + "\n" + desc.desc);
    }

    public static string GetLockDescription(string id)
    {
        var desc = Get(id);
        return desc == null ? string.Empty : desc.desc;
    }

    /// <summary>
    /// 0 to 1, or NaN when there is no such achievement.
    /// </summary>
    public static float GetUnlockProgress(string id)
    {
        var desc = Get(id);
        if (desc == null)
            return float.NaN;
        return Mathf.Clamp01((float)GetCount(id) / Mathf.Max(1, desc.steps));
    }
}
