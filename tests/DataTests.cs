/*
 * Checks that Global.Initialize loads the description tables and takes the stat ranges from
 * playable units only, and that user data changed through AddKill and AddDeath comes back after a
 * second Initialize.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests : Harness
{
    [Fact]
    public void InitializeLoadsTablesAndRangesOverPlayableUnits()
    {
        Global.Initialize();
        var desc = Global.desc;
        Assert.Equal(300, desc.get(300).id);
        Assert.Null(desc.get(9999));
        Assert.NotNull(desc.getAchievement("achievement_attendance_i"));
        Assert.NotEmpty(desc.getStrings("equipsize.S").text);
        var units = desc.stat.Where(s => !s.isNPC).ToArray();
        // An NPC weaker than every playable unit must exist, so the range checks below show that
        // NPCs are left out.
        Assert.Contains(desc.stat, s => s.isNPC && s.HP < units.Min(u => u.HP));
        Assert.Equal(units.Min(u => u.HP), desc.minMax.HP.x);
        Assert.Equal(units.Max(u => u.HP), desc.minMax.HP.y);
        Assert.Equal(units.Max(u => u.DPM), desc.minMax.DPM.y);
    }

    [Fact]
    public void UserDataIsSavedAndReadBack()
    {
        Global.Initialize();
        Assert.StartsWith("guest", Global.userData.lastUserName);
        Global.userData.AddKill(300);
        Global.userData.AddKill(300);
        Global.userData.AddDeath(300);
        var name = Global.userData.lastUserName;
        // No explicit Save comes before this re-read.
        Global.Initialize();
        Assert.Equal(name, Global.userData.lastUserName);
        Assert.Equal(2, Global.userData.unitStat[300].kill);
        Assert.Equal(1, Global.userData.unitStat[300].death);
    }
}
