/*
 * Drives solo matches through the menu scene and a stepped engine loop, then checks spawning,
 * steering, shooting, kills, bot sets, pickups, upgrades, death popups and damage rules. Most
 * tests begin with Solo, read the local tank through Me and add bots through the scene's
 * AISpawner. Game time only advances inside Host.Run, so each assertion depends on the seconds run
 * before it. User data, unit statistics and achievement counts are static and outlive a test, so
 * tests snapshot them before an action and compare deltas afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TankBuf;

public class MatchTests : Harness
{
    // Boots the menu (which logs in), mounts the given equipment and taps Solo: the player's tank.
    static TankManager Solo(params RESPONSE_EQUIPMENT[] mounted)
    {
        // Clears the continue ticket and, by reflection, both private static timestamps on
        // PopupContinue, so continue state left by an earlier test cannot change which popup
        // buttons this match shows; a renamed field makes GetField return null and SetValue throw.
        TankSetup.continueTicket = "";
        foreach (var f in new[] { "lastContinueTime", "lastStart4Time" })
            typeof(PopupContinue).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -600f);
        SceneManager.LoadScene(MenuScene.Name);
        // Two seconds give the menu time to log in before the inventory is touched.
        Host.Run(2);
        // The equipment is added before Solo is tapped so the spawned tank already carries it.
        Global.userData.inventory.AddRange(mounted);
        Host.Command("tap MenuPanel/SoloButton");
        return Me;
    }

    /// <summary>
    /// Looked up on every use because a continued or restarted match has a new local tank, so tests
    /// that die and resume call Me again rather than keep the old reference.
    /// </summary>
    static TankManager Me => GameManager.m_Tanks.First(m => m.m_Setup.isLocalPlayer);
    static AISpawner Spawner => GameObject.Find("AISpawner").GetComponent<AISpawner>();
    /// <summary>
    /// SpawnAI fills the list it is given; the first entry is the new bot.
    /// </summary>
    static TankManager Bot(int id, Vector3 pos) { var l = new List<TankManager>(); Spawner.SpawnAI(ref l, id, false, pos, 0); return l[0]; }
    /// <summary>
    /// Spreads spawned tanks 1000 units apart along x so they stay away from each other, e.g.
    /// Far(2) is (2000, 0, 1000).
    /// </summary>
    static Vector3 Far(int i) => new Vector3(1000 * i, 0, 1000);
    static int Id(TankManager m) => m.m_Setup.desc.id;
    static TankExp Exp(TankManager m) => m.m_Instance.GetComponent<TankExp>();
    static bool Has(TankManager m, Buf b) => m.m_Instance.GetComponent<TankBuf>().isBufExists(b);
    static void Give(TankManager m, Buf b) => m.m_Instance.GetComponent<TankBuf>().AddBuf(b, 10);
    static Vector3 Pos(TankManager m) => m.m_Instance.transform.position;
    static float Hp(TankManager m) => m.m_Health.m_CurrentHealth;
    /// <summary>
    /// Invariant formatting keeps '.' as the decimal separator, so a position such as (1.5, 0, 2)
    /// becomes "1.5,2" in a command string on any machine culture.
    /// </summary>
    static string At(Vector3 v) => FormattableString.Invariant($"{v.x},{v.z}");
    static UnitStatistics Stat => Global.userData.unitStat.GetValueOrDefault(300);
    static int Count(string id) => Global.userData.achievements.GetValueOrDefault(id);
    /// <summary>
    /// Damage of 1e5 is far above any health these tests reach (1200 at most), so the victim dies
    /// unless it is invincible.
    /// </summary>
    static void Kill(TankManager victim, TankManager killer) => victim.m_Health.Damage(killer.m_Instance, 1e5f);
    /// <summary>
    /// Steps one frame at a time and gives up after 20 simulated seconds, so a condition that never
    /// holds ends the loop and the following assertion fails instead of hanging.
    /// </summary>
    static void Until(Func<bool> done) { for (float t = 0; t < 20 && !done(); t += Host.Dt) Host.Run(Host.Dt); }

    // Kills the player's tank after its invincibility, runs to the popup: (continue, start4, countdown) shown.
    static (bool, bool, bool) Die(TankManager me)
    {
        // Five seconds outlast the spawn invincibility, so the kill below lands; seven more reach
        // the continue popup.
        Host.Run(5);
        Kill(me, GameManager.m_Tanks.First(t => t != me));
        Host.Run(7);
        var p = GameManager.s_Instance.popupContinue;
        return (p.ContinueButton.gameObject.activeSelf, p.Start4Button.gameObject.activeSelf, p.Countdown.gameObject.activeSelf);
    }

    [Fact]
    public void SoloSpawnsTheSavedUnitEquippedNamedAndInvincible()
    {
        var me = Solo(new RESPONSE_EQUIPMENT { eid = 1003, seq = 900, mounted_in = 300 });
        // This self-kill happens during invincibility, so health must still equal full HP times
        // 1.2 below.
        Kill(me, me);
        Assert.Equal((Global.userData.lastUnitId, Global.userData.lastUserName, 1003, me.m_Setup.desc.HP * 1.2f),
            (Id(me), me.m_Setup.m_PlayerName, me.m_Setup.equips.Single(), Hp(me)));
        // A protocol version one above the manager's makes the match end: the server stops and the
        // menu scene becomes active again.
        me.m_Setup.CallTargetSetup(me.m_Setup.connectionToClient, T1NetworkManager.T1_HEADER, T1NetworkManager.T1_PROTOCOL_VER + 1);
        Host.Run(1);
        Assert.Equal((false, MenuScene.Name), (NetworkServer.active, SceneManager.GetActiveScene().name));
    }

    [Fact]
    public void ADragIsThePathDrivenUnderTheCameraATouchPicksTheTarget()
    {
        var me = Solo();
        // Auto-targeting is off so only the touch below can choose the target.
        Global.userData.settingAutoTarget = false;
        var p = Pos(me);
        // The drag runs through three points; after three seconds the tank must be within 1.5
        // units of the last one, with the camera centred on it in x and z.
        Host.Command($"drag {At(p)} {At(p + new Vector3(10, 0, 5))} {At(p + new Vector3(20, 0, 0))}");
        Host.Run(3);
        Assert.InRange((Pos(me) - p - new Vector3(20, 0, 0)).magnitude, 0, 1.5f);
        Assert.Equal((Pos(me).x, Pos(me).z), (Camera.main.transform.position.x, Camera.main.transform.position.z));
        var bot = Bot(301, Pos(me) + new Vector3(0, 0, 25));
        // A touch two units beside the bot still has to select it.
        Host.Command("touch " + At(Pos(bot) + new Vector3(2, 0, 0)));
        Assert.Same(bot.m_Instance, me.m_AI.GetTarget());
    }

    [Fact]
    public void TheGunHitsInRangeEachReloadAndAKillPaysTheKillerAndDrops()
    {
        var me = Solo();
        // The bot stands 15 units straight ahead so the gun reaches it without turning.
        var bot = Bot(301, Pos(me) + me.m_Instance.transform.forward * 15);
        var gun = me.m_Instance.GetComponent<TankShooting>();
        // Waits for the first hit on the 500 HP bot; it must take 20 to 60, and the damage popup
        // shows that amount with no decimals.
        Until(() => Hp(bot) < 500);
        Assert.InRange(500 - Hp(bot), 20, 60);
        Assert.Equal((500 - Hp(bot)).ToString("0."), GameObject.Find("DamagePopup/DamagePopupCanvas/TextDisplay").GetComponent<Text>().text);
        float fired = gun.LastFireTime;
        Until(() => gun.LastFireTime > fired);
        // The next shot must follow within 2 to 2.1 seconds, which is the reload time.
        Assert.InRange(gun.LastFireTime - fired, 2, 2.1f);

        // Snapshot taken before the kill because these counters persist between tests.
        Func<(int, int, int)> counts = () => (Stat.kill, Count("achievement_killer"), Count("achievement_hunter__usa"));
        var (kills, killer, usa) = counts();
        Kill(bot, me);
        Host.Run(0.1f);
        Assert.Equal((kills + 1, killer + 1, usa + 1), counts());
        var gm = GameManager.s_Instance;
        Assert.Equal(me.m_Setup.m_PlayerName + " destroyed " + bot.m_Setup.m_PlayerName, gm.killMessage.text);
        Assert.Contains(gm.leaderBoardRows, r => r.text.EndsWith(me.m_Setup.m_PlayerName + " " + me.m_Health.m_nScore) && r.color.Equals(LeaderBoardSetting.s_Instance.LeaderBoardMine));
        // Exactly three items must drop within three units of the bot, and all must be inactive
        // 15.1 seconds later.
        var drops = UnityEngine.Object.FindObjectsOfType<Item>().Where(i => (i.transform.position - Pos(bot)).magnitude < 3).ToList();
        Assert.Equal(3, drops.Count);
        Host.Run(15.1f);
        Assert.DoesNotContain(drops, i => i.gameObject.activeSelf);
    }

    [Fact]
    public void BotSetsFillWithinThePlayersTier5sApartAndDeadBotsLeave()
    {
        var me = Solo();
        // First throws if no entry exists for the tier.
        Func<int, List<TankManager>> set = tier => Spawner.AISpawnIds.First(s => s.tier == tier).tanks;
        Func<(int, int, int)> counts = () => (set(1).Count, set(2).Count, set(3).Count);
        // Runs to an absolute time of 9.8 seconds: the NPC set holds three tanks and only one tier
        // bot exists yet; 20 seconds later tiers 1 and 2 hold one each and tier 3 none.
        Host.Run(9.8f - Time.time);
        Assert.Equal((3, 1), (Spawner.NPCSpawnIds[0].tanks.Count, set(1).Count + set(2).Count));
        Host.Run(20);
        Assert.Equal((1, 1, 0), counts());
        // Every bot spawns within 68 * 1.42 ≈ 96.6 units of the player.
        Assert.All(set(1).Concat(set(2)), b => Assert.InRange((b.m_SpawnPosition - Pos(me)).magnitude, 0, 68 * 1.42f));
        var dead = set(1)[0];
        Kill(dead, me);
        Host.Run(Host.Dt * 2);
        Assert.DoesNotContain(dead, set(1));
        // The dead bot's object survives 5.8 seconds and is gone 0.3 seconds later, after leaving
        // both the tier set and m_Tanks.
        Host.Run(5.8f);
        Assert.True(dead.m_Instance);
        Host.Run(0.3f);
        Assert.False(dead.m_Instance);
        Assert.DoesNotContain(dead, GameManager.m_Tanks);
        // Forty exp plus an upgrade request to 301 lifts the player a tier, and within five
        // seconds the tier 3 set gains a bot.
        Exp(me).GainExp(40);
        me.m_Health.CallCmdRequestUpgrade(301, new int[0]);
        Host.Run(5);
        Assert.Equal((1, 1, 1), counts());
        // Ten more unit 300 bots must still leave every non-NPC player name unique.
        for (int i = 0; i < 10; i++)
            Bot(300, Far(1));
        var names = GameManager.m_Tanks.Where(t => !t.m_Setup.desc.isNPC).Select(t => t.m_Setup.m_PlayerName).ToList();
        Assert.Equal(names.Count, names.Distinct().Count());
    }

    [Fact]
    public void OnADedicatedServerEveryTierSetFillsAtOnce()
    {
        // No Solo here: a server started without a menu must fill each tier set with exactly one
        // bot within two seconds.
        Host.StartServer();
        Host.Run(2);
        Assert.All(Spawner.AISpawnIds, s => Assert.Single(s.tanks));
    }

    [Fact]
    public void SpawnersKeepTheirItemsAndAPickupHealsBuffsOrGivesExp()
    {
        var me = Solo();
        // Returns null when the spawner has no live item; pick moves the item onto the tank and
        // expects it gone 0.1 seconds later.
        Func<int, Item> item = id => GameObject.Find("ItemSpawner" + id + "_instance")?.GetComponent<Item>();
        Action<int> pick = id => { item(id).transform.position = Pos(me); Host.Run(0.1f); Assert.Null(item(id)); };
        Host.Run(20);
        Assert.All(Enumerable.Range(5, 4), id => Assert.NotNull(item(id)));
        // Health is dropped to 100 so items 5 and 8 together are seen to bring it to 300 and add
        // 30 score and 30 exp.
        me.m_Health.Networkm_CurrentHealth = 100;
        var (score, exp) = (me.m_Health.m_nScore, Exp(me).Exp);
        pick(5);
        pick(8);
        Assert.Equal((300f, score + 30, exp + 30), (Hp(me), me.m_Health.m_nScore, Exp(me).Exp));
        pick(6);
        Assert.Equal((true, false), (Has(me, Buf.armoured), Has(me, Buf.damage)));
        // The armour buff is still present at 9.8 seconds and gone at 10.0.
        Host.Run(9.8f);
        Assert.True(Has(me, Buf.armoured));
        Host.Run(0.2f);
        Assert.False(Has(me, Buf.armoured));
    }

    [Fact]
    public void TierExpOffersTheNextUnitsThePickedOneHeals30PercentBotsUpgradeAlone()
    {
        var me = Solo();
        var popup = Host.Find("UpgradePopup").gameObject;
        // With 301 requested, 39 exp neither changes the unit nor opens the popup; the 40th point
        // opens it, still as unit 300.
        me.m_Health.CallCmdRequestUpgrade(301, new int[0]);
        Exp(me).GainExp(39);
        Host.Run(0.2f);
        Assert.Equal((300, false), (Id(me), popup.activeSelf));
        me.m_Health.CallCmdRequestUpgrade(302, new int[0]);
        Exp(me).GainExp(1);
        Host.Run(0.2f);
        Assert.Equal((300, true), (Id(me), popup.activeSelf));
        // Health is 150 before the pick; unit 301 must then show 500 * 0.8 = 400 and the tier 2
        // achievement one higher.
        me.m_Health.Networkm_CurrentHealth = 150;
        int tier2 = Count("achievement_tier_2");
        Assert.Equal("ok", Host.Command("tap UpgradePopup/Content/M3 Lee"));
        Assert.Equal((301, 500 * 0.8f, tier2 + 1, false), (Id(me), Hp(me), Count("achievement_tier_2"), popup.activeSelf));
        // A bot gets no popup: at 79 exp it stays 301 and the 80th point makes it 302 at once.
        var bot = Bot(301, Far(1));
        Exp(bot).GainExp(79);
        Assert.Equal(301, Id(bot));
        Exp(bot).GainExp(1);
        Assert.Equal(302, Id(bot));
    }

    [Fact]
    public void DeathShowsResultGoldAndRouletteAndContinueResumesTheSavedTank()
    {
        var me = Solo();
        // Score 5 and 250 exp are set before death so the resumed tank can be checked against
        // them.
        me.m_Health.Networkm_nScore = 5;
        Exp(me).GainExp(250);
        var (deaths, at) = (Stat.death, Pos(me));
        (bool, bool, bool) offer = default;
        var log = Output(() => offer = Die(me));
        var (score, exp, result) = (me.m_Health.m_nScore, Exp(me).Exp, GameManager.s_Instance.popupResult);
        Assert.Equal((deaths + 1, true, "Your Score : " + score), (Stat.death, result.gameObject.activeSelf, result.Score.text));
        // Base gold is ten times the score read after death.
        Assert.Equal(score * 10 + " <color=#00000000>$</color> +", result.baseGold.text);
        Assert.Contains("[roulette] spins to", log);
        // Continue and countdown are shown, Start4 is not.
        Assert.Equal((true, false, true), offer);
        Host.Command("tap PopupContinue/Continue");
        Assert.NotEmpty(TankSetup.continueTicket);
        // The log must show the menu scene, then the rewarded video, then the game scene, in that
        // order.
        Assert.Matches(@"\[scene\] Menu[\s\S]*\[ad\] video rewardedVideoZone shown[\s\S]*\[scene\] Game", Output(() => Host.Run(6)));
        // The resumed tank is unit 300 with the old score, exp and position and 300 HP.
        Assert.Equal((300, score, exp, 300f, at), (Id(Me), Me.m_Health.m_nScore, Exp(Me).Exp, Hp(Me), Pos(Me)));
    }

    // What one shot of the owner's gun takes from the target, from 1000 HP.
    static float Shot(TankManager owner, TankManager target, Vector3 dir, Description desc = null)
    {
        // Starting from 1000 HP turns the remaining health into damage. StartCoroutine runs only
        // up to the first yield before returning, so later hits land in later frames.
        target.m_Health.Networkm_CurrentHealth = 1000;
        owner.m_Health.StartCoroutine(owner.m_Health.ApplyDamageCoroutine(dir, Pos(target) + new Vector3(4, 0, 0), target.m_Health, desc ?? owner.m_Setup.desc, null));
        return 1000 - Hp(target);
    }

    [Fact]
    public void HitsAlongAPlayerUnitsFacingHitHarderArmourCutsBuffAddsSplashHasNeither()
    {
        Solo();
        TankManager bot = Bot(301, Far(1)), unit = Bot(300, Far(2)), npc = Bot(1000, Far(3)), gun = Bot(402, Far(4));
        Host.Run(5);
        // Thirty degrees off the target's facing counts as along it.
        Func<TankManager, Vector3> along = t => Quaternion.Euler(0, 30, 0) * t.m_Instance.transform.forward;
        // A player unit hit along its facing takes 67.5 to 90; from behind 30 to 45; an NPC 30 to
        // 45 either way.
        Assert.InRange(Shot(bot, unit, along(unit)), 45 * 1.5f, 45 * 2);
        Assert.InRange(Shot(bot, unit, -along(unit)), 30, 45);
        Assert.InRange(Shot(bot, npc, along(npc)), 30, 45);

        var desc = Global.desc.get(402);
        desc.damage_count = 3;
        Give(gun, Buf.damage);
        // Lerp(40, 60, 5/6) gives about 56.67 per hit.
        float hit = Mathf.Lerp(40, 60, (6 - 1) / 6f);
        Assert.Equal(hit, Shot(gun, unit, along(unit), desc), 3);
        // With damage_count 3 the totals reach one, two and three hits after 0.45, 0.55 and 1.05
        // seconds.
        foreach (var (wait, hits) in new[] { (0.45f, 1), (0.1f, 2), (0.5f, 3) }) {
            Host.Run(wait);
            Assert.Equal(hits * hit, 1000 - Hp(unit), 3);
        }
        // The NPC takes one hit; the unit 300 tank at Far(6) takes none.
        Assert.Equal(hit, Shot(gun, Bot(1000, Far(5)), Vector3.forward, desc), 3);
        Assert.Equal(0, Shot(gun, Bot(300, Far(6)), Vector3.forward, desc));

        Give(bot, Buf.damage);
        // The damage buff lifts a hit to 130 to 145; the armoured buff then cuts it to 20%.
        Assert.InRange(Shot(bot, npc, -along(npc)), 130, 145);
        Give(unit, Buf.armoured);
        Assert.InRange(Shot(bot, unit, -along(unit)), 130 * 0.2f, 145 * 0.2f);
    }

    [Fact]
    public void AKillPaysByTheVictimsTierScoreAndExpHalvedAndUncountedForNPCs()
    {
        var me = Solo();
        TankManager t3 = Bot(302, Far(1)), t1 = Bot(300, Far(2)), npc = Bot(1000, Far(3)), t2 = Bot(301, Far(4));
        t3.m_Health.Networkm_nScore = 7;
        npc.m_Health.Networkm_nScore = 4;
        Exp(t1).GainExp(10);
        Host.Run(5);
        Func<TankManager, TankManager, (int, int)> paid = (victim, killer) => {
            var (e, s) = (Exp(killer).Exp, killer.m_Health.m_nScore);
            Kill(victim, killer);
            return (Exp(killer).Exp - e, killer.m_Health.m_nScore - s);
        };
        // Integer arithmetic: the tier 3 victim gives 24 + 24 = 48 exp and 6 + 7/2 = 9 score; the
        // tier 1 victim with 10 exp gives 8 + 2 = 10 exp and 1 score.
        Assert.Equal((3 * 8 + 120 / 5, 3 * 2 + 7 / 2), paid(t3, me));
        Assert.Equal((8 + 10 / 5, 1), paid(t1, t2));
        var (kills, killer) = (Stat.kill, Count("achievement_killer"));
        // The NPC gives 8 exp and (1 + 2) / 2 = 1 score and changes neither kill counter.
        Assert.Equal((8, (1 + 4 / 2) / 2), paid(npc, me));
        Assert.Equal((kills, killer), (Stat.kill, Count("achievement_killer")));
    }

    [Fact]
    public void Start4UnderTier3ExpGivesATier4UnitContinueAboveItEachWithItsCooldown()
    {
        // At score 3 only Start4 is offered; it gives unit 303 with 240 exp, no score and 1200 HP.
        Solo().m_Health.Networkm_nScore = 3;
        Assert.Equal((false, true, true), Die(Me));
        Host.Command("tap PopupContinue/Start4");
        Host.Run(6);
        Assert.Equal((303, 240, 0, 1200f), (Id(Me), Exp(Me).Exp, Me.m_Health.m_nScore, Hp(Me)));
        // The next death offers Continue; after using it, no further death offers anything, even
        // after a new solo start.
        Assert.Equal((true, false, true), Die(Me));
        Host.Command("tap PopupContinue/Continue");
        Host.Run(6);
        Assert.Equal((false, false, false), Die(Me));
        Host.Run(6);
        Host.Command("tap MenuPanel/SoloButton");
        Assert.Equal((false, false, false), Die(Me));
    }
}
