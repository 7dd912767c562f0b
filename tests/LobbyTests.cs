/*
 * Boots the menu on prepared saved user data and checks start-up and lobby behaviour, from mixer
 * settings, attendance and ads to servers, popups, achievements, reminders and screenshots. Boot
 * clears the statics that the game keeps for its run before loading, so a second Boot in one test
 * acts as a relaunch over the same saved data. Console output gathers in log, where side effects
 * are matched, and Cfg edits the gateway's settings in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : Harness
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
    const string Att = "achievement_attendance_i", Att2 = "achievement_attendance_ii", Zone = "MenuPanel/ServerButton/Label";
    /// <summary>
    /// Console output since the last Boot, appended by Run.
    /// </summary>
    string log = "";

    public LobbyTests()
    {
        // These records are static, so each test clears them to start empty.
        Social.Reported.Clear();
        NotificationManager.Scheduled.Clear();
        Store.Receipts.Clear();
    }

    // The gateway's settings as Server.Reset loaded them: edits hold from the next request.
    static JObject Cfg => (JObject)typeof(Gateway.Server).GetField("cfg", Hidden).GetValue(null);

    // A new app (without what the game keeps in statics for its life) on the saved user data
    // (attendance two days ago unless prepared), run for some seconds.
    void Boot(Action<UserData> prepare = null, float seconds = 2)
    {
        // Clears _t1logined, the remove-ads flag and both tickets so that nothing from an earlier
        // Boot carries over.
        typeof(T1NetworkManager).GetField("_t1logined", Hidden).SetValue(null, false);
        IAP.purchasedRemoveAd = false;
        TankSetup.continueTicket = TankSetup.reconnectTicket = "";
        EngineLoop.Reset();
        Host.Setup();
        log = "";
        Global.Initialize();
        // Two days back makes each boot count a new attendance day unless prepare sets otherwise.
        Global.userData.lastAttendance = Util.UnixTimeNow() - 2 * 86400;
        prepare?.Invoke(Global.userData);
        // Saved before the scene loads, so the menu starts from the prepared data.
        Global.userData.Save();
        SceneManager.LoadScene(MenuScene.Name);
        Run(seconds);
    }

    // Runs frames, or one typed line (a bare path is a tap), keeping the console in log.
    void Run(float seconds, string line = null)
    {
        log += Output(() => {
            // A line with a slash and no space is a bare path and becomes a tap; every command
            // must answer ok, so a refused tap fails the test.
            if (line == null) Host.Run(seconds);
            else Assert.Equal("ok", Host.Command(line.Contains('/') && !line.Contains(' ') ? "tap " + line : line));
        });
    }

    void Tap(string line) => Run(0, line);
    static string Text(string path) => Host.Find(path).GetComponent<Text>().text;
    /// <summary>
    /// A missing object counts as off rather than throwing.
    /// </summary>
    static bool On(string path) => Host.Find(path)?.gameObject.activeInHierarchy == true;
    static bool Usable(string path) => Host.Find(path).GetComponent<Selectable>().IsInteractable();
    static float[] Mixer => new[] { "VolumeSFX", "VolumeDriving", "VolumeMusic" }.Select(n => { App.instance.mixer.GetFloat(n, out float v); return v; }).ToArray();
    /// <summary>
    /// The PlayerPrefs copy, used to check what was saved rather than what is in memory.
    /// </summary>
    static UserData Saved => JsonConvert.DeserializeObject<UserData>(PlayerPrefs.GetString("data"));
    static RESPONSE_RESOURCE Res => Global.userData.resource;
    static string[] Messages => UIPopup.popupList.OfType<MessageBox>().Select(m => m.transform.Find("Text").GetComponent<Text>().text).ToArray();

    [Fact]
    public void StartAppliesSavedSettingsSignsInSyncsAndLogsInToTheGateway()
    {
        Social.Reported["achievement_tier_2"] = 100;
        Social.Reported["achievement_killer"] = 10;
        Boot(u => { u.settingMusic = false; u.achievements["achievement_killer"] = 5; });
        // Music off puts -80 dB on the music channel, while SFX stays at 0 and driving at -10.
        Assert.Equal(new[] { 0f, -10f, -80f }, Mixer);
        // Sync runs both ways: tier_2, reported at 100, becomes 1 locally, and the local killer
        // count of 5 replaces the reported 10 with 25.0.
        Assert.Equal((1, 25.0), (Global.userData.achievements["achievement_tier_2"], Social.Reported["achievement_killer"]));
        // Login fills the constants and balances from the gateway: 1000 gold per draw, 10000 gold,
        // 300 gems and an empty inventory.
        Assert.Equal((1000, 10000, 300, 0), (Global.userData.constants.GACHA_GOLD, Res.gold_balance, Res.gem_balance, Global.userData.inventory.Count));
        Assert.True(Usable("MenuPanel/InventoryButton") && Usable("MenuPanel/ShopButton"));
    }

    [Theory]
    [InlineData(0, 2, 0, 0, "Attendance I", 1, 1)]
    [InlineData(0, 2, 3, 0, "Attendance II", 3, 1)]
    [InlineData(0, 2, 3, 7, null, 3, 7)]
    [InlineData(1, 0, 0, 0, "Attendance I", 1, 1)]
    [InlineData(0, 0, 0, 0, null, 0, 0)]
    public void AttendanceCountsOnANewDayAndAnnouncesTheTierInProgress(int monthsAgo, int daysAgo, int i, int ii, string notified, int iAfter, int iiAfter)
    {
        int last = (int)DateTimeOffset.Now.AddMonths(-monthsAgo).AddDays(-daysAgo).ToUnixTimeSeconds();
        Boot(u => { u.lastAttendance = last; u.achievements[Att] = i; u.achievements[Att2] = ii; });
        Assert.Equal(notified == null ? new string[0] : new[] { notified }, Messages.Select(m => m.Split('\n')[0]));
        Assert.Equal((iAfter, iiAfter), (Saved.achievements[Att], Saved.achievements[Att2]));
        // lastAttendance changes only when a new day was counted.
        Assert.Equal(monthsAgo + daysAgo == 0, Global.userData.lastAttendance == last);
    }

    [Fact]
    public void DisabledShopStaysOffAfterLogin()
    {
        // DISABLE_SHOP in the gateway constants keeps the shop button off even after login enables
        // the menu.
        Cfg["const"]["DISABLE_SHOP"] = true;
        Boot();
        Assert.True(Usable("MenuPanel/InventoryButton"));
        Assert.False(Usable("MenuPanel/ShopButton"));
    }

    [Fact]
    public void UnpaidStoreKeepsRemoveAdsAndLoadsTheBannerHidden()
    {
        Boot();
        Assert.True(On("MenuPanel/RemoveAdsButton"));
        // Without a remove-ads purchase the banner loads and is hidden at once, then an
        // interstitial loads.
        Assert.Matches(@"banner loaded[^\n]*\n\[ad\] banner hidden[\s\S]*interstitial loaded", log);
    }

    [Fact]
    public void RestoredRemoveAdsHidesTheButtonAndSkipsTheAdsNextTime()
    {
        Boot();
        // Restore brings back the recorded purchase; the next Boot clears IAP.purchasedRemoveAd,
        // yet the button stays off and no banner loads.
        Store.RecordPurchaseForTest("remove_ads");
        Tap("MenuPanel/SettingsButton");
        Tap("PopupSettings/Restore");
        Assert.False(On("MenuPanel/RemoveAdsButton"));
        Boot();
        Assert.False(On("MenuPanel/RemoveAdsButton"));
        Assert.DoesNotContain("[ad] banner loaded", log);
    }

    [Fact]
    public void RemoveAdsButtonBuysOnAPaidAnswerOnlyAndThenSkipsTheAds()
    {
        Boot();
        // With no recorded purchase the store's answer is unpaid, so the button stays.
        Tap("MenuPanel/RemoveAdsButton");
        Assert.True(On("MenuPanel/RemoveAdsButton"));
        Store.RecordPurchaseForTest("remove_ads");
        // log is cleared so the check sees only what follows the paid purchase.
        log = "";
        Tap("MenuPanel/RemoveAdsButton");
        Assert.False(On("MenuPanel/RemoveAdsButton"));
        Assert.DoesNotContain("[ad] banner loaded", log);
    }

    [Fact]
    public void MenuFadesInListsServersKeepsTheZoneAndOpensLinks()
    {
        // Booting only 0.25 s leaves the fader up; another 0.5 s finishes the fade.
        Boot(null, 0.25f);
        Assert.True(On("Fader"));
        Run(0.5f);
        Assert.False(On("Fader"));
        Assert.True(Usable("MenuPanel/OnlineButton"));
        // The zone picked here is kept: after the Korean relaunch below, the label starts with EU.
        Tap("pick MenuPanel/ServerButton 2");
        Assert.False(On("MenuPanel/CafeButton"));
        Tap("MenuPanel/FacebookButton");
        Assert.Contains("[OpenURL] https://www.facebook.com/", log);
        Tap("MenuPanel/RankingButton");
        Assert.True(On("PopupRanking"));
        // A Korean system language shows the Cafe button; the finally block sets English back for
        // later tests.
        Application.systemLanguage = SystemLanguage.Korean;
        try {
            Boot();
            Assert.StartsWith("EU", Text(Zone));
            Tap("MenuPanel/CafeButton");
        } finally { Application.systemLanguage = SystemLanguage.English; }
        Assert.Contains("[OpenURL] http://cafe.", log);
    }

    [Fact]
    public void FailedServerListIsRetriedEveryFiveSecondsAndAutoTakesTheLowestMeanPing()
    {
        // The null list makes the first fetch fail; the pings are then set by hand, and AUTO takes
        // the lowest mean: AP (40+60)/2 = 50, EU 20, US 30, so EU.
        var servers = Cfg["servers"];
        Cfg["servers"] = JValue.CreateNull();
        Boot();
        var pings = (Dictionary<string, Queue<int>>)typeof(UIMainMenu).GetField("pings", Hidden).GetValue(null);
        pings["AP"] = new Queue<int>(new[] { 40, 60 });
        pings["EU"] = new Queue<int>(new[] { 20 });
        pings["US"] = new Queue<int>(new[] { 30 });
        Run(2.5f);
        Assert.Equal("AUTO (EU) 20 ms", Text(Zone));
        Assert.False(Usable("MenuPanel/OnlineButton"));
        // An HTML error page counts as a failure too; Online stays off until the real list
        // returns, and the next retry enables it within 1.5 s.
        Cfg["servers"] = new JRaw("<html>502 Bad Gateway</html>");
        Run(5);
        Assert.False(Usable("MenuPanel/OnlineButton"));
        Cfg["servers"] = servers;
        Run(1.5f);
        Assert.True(Usable("MenuPanel/OnlineButton"));
    }

    [Fact]
    public void OnlyNewerServerKeysAskForTheUpdateOnce()
    {
        // Keys 34 and 35 are newer and ask once for the update; with only 32, the relaunch asks
        // nothing.
        Cfg["servers"] = new JArray("t1_34_127.0.0.1_7778_EU", "t1_35_127.0.0.1_7778_AP", "t1_32_127.0.0.1_7778_US");
        // Attendance is set to now so that no attendance notice mixes into Messages.
        Boot(u => u.lastAttendance = Util.UnixTimeNow());
        Assert.Equal(new[] { "There is new update" }, Messages);
        Tap("MessageBox/OK");
        Assert.Contains("[OpenURL] market://", log);
        Tap("MenuPanel/OnlineButton");
        Assert.Equal(new[] { "Server Maintenance" }, Messages);
        Cfg["servers"] = new JArray("t1_32_127.0.0.1_7778_US");
        Boot(u => u.lastAttendance = Util.UnixTimeNow());
        Assert.Empty(Messages);
    }

    [Fact]
    public void MessagesCloseWithOkOrCancelAndBackClosesTheTopPopup()
    {
        Boot();
        // The attendance notice has only OK; back closes Settings first, then the notice.
        Assert.False(On("MessageBox/Cancel"));
        Tap("MenuPanel/SettingsButton");
        Tap("back");
        Assert.False(On("PopupSettings"));
        Assert.Single(Messages);
        Tap("back");
        Assert.Empty(Messages);
        Tap("MenuPanel/ShopButton");
        Tap("PopupShop/Gold4000");
        Assert.Equal(new[] { "Use gem ?" }, Messages);
        Tap("MessageBox/Cancel");
        Assert.Empty(Messages);
        Tap("PopupShop/Gold4000");
        Tap("MessageBox/OK");
        Assert.Equal(280, Res.gem_balance);
    }

    [Fact]
    public void SettingsSaveAndApplyEachToggleAndOfferLoginRateAndRestore()
    {
        Boot();
        Tap("MenuPanel/SettingsButton");
        Assert.Equal("Connected", Text("PopupSettings/Login/Label"));
        // Each toggle is tapped once, from on to off, so all three save false and every mixer
        // channel drops to -80 dB.
        foreach (var toggle in new[] { "Sound", "Music", "AutoTarget" })
            Tap("PopupSettings/" + toggle);
        Assert.Equal((false, false, false), (Saved.settingSound, Saved.settingMusic, Saved.settingAutoTarget));
        Assert.Equal(new[] { -80f, -80f, -80f }, Mixer);
        Tap("PopupSettings/Music");
        Assert.Equal(-12f, Mixer[2]);
        Tap("PopupSettings/Login");
        Tap("PopupSettings/Rate");
        Tap("PopupSettings/Restore");
        // Login, Rate and Restore leave a social achievements entry and then a store link in the
        // log; Restore with no purchase keeps the remove-ads button.
        Assert.Matches(@"\[social\] achievements[\s\S]*\[OpenURL\] market://", log);
        Assert.True(On("MenuPanel/RemoveAdsButton"));
    }

    [Fact]
    public void AchievementPopupListsEveryAchievementInTwoColumns()
    {
        Boot();
        Tap("MenuPanel/AchievementButton");
        var cards = Host.Find("PopupAchievement/List/Content").Cast<Transform>().Select(c => c.GetComponent<UIAchievement>()).ToList();
        Assert.Equal(Global.desc.achievement.Length, cards.Count);
        Assert.Equal(("Attendance I", "Play on 3 days", "1/3"), (cards[0].title.text, cards[0].description.text, cards[0].progressText.text));
        Assert.Equal(1 / 3f, cards[0].progress.value, 3);
        Vector3 a = cards[0].transform.localPosition, b = cards[1].transform.localPosition, c = cards[2].transform.localPosition;
        // Cards fill two columns row by row: the second sits right of the first, and the third
        // starts the next row below.
        Assert.True(a.y == b.y && a.x < b.x && a.x == c.x && c.y < a.y);
    }

    [Fact]
    public void AchievementStepsStopAtUnlockAndUnknownIdsAreLeftAlone()
    {
        Global.Initialize();
        // An unknown id gives NaN progress and is never added.
        Assert.True(float.IsNaN(AchievementManager.GetUnlockProgress("unknown")));
        AchievementManager.DoAchievement("unknown");
        Assert.Empty(Global.userData.achievements);
        // Four steps on a three-step achievement stop at 3, with progress 1 and 100 reported.
        for (int n = 0; n < 4; n++)
            AchievementManager.DoAchievement(Att);
        Assert.Equal((3, 1f, 100.0), (Saved.achievements[Att], AchievementManager.GetUnlockProgress(Att), Social.Reported[Att]));
    }

    [Fact]
    public void ResourceBarFollowsTheBalancesAndVersionLabelShowsTheBuild()
    {
        Boot();
        // Buying 4000 gold for 20 gems updates the bar after a 0.2 s run.
        T1NetworkManager.PostCommand("/user/buy_gold.php", new { buy_amount = 4000 });
        Run(0.2f);
        Assert.Equal(("14000", "280"), (Text("ResourceBar/LabelGold"), Text("ResourceBar/LabelGem")));
        Assert.Equal("ver. " + Application.version + ".1 dev", Text("VersionLabel"));
    }

    [Fact]
    public void LosingFocusSchedulesTheFreeBoxReminderOnlyWhenNotFull()
    {
        Boot();
        // With freebox_time untouched, nothing is scheduled; set 100 s back, the box is not full,
        // and two focus losses still leave one reminder.
        Tap("focus off");
        Assert.Empty(NotificationManager.Scheduled);
        Res.freebox_time = Util.UnixTimeNow() - 100;
        Tap("focus off");
        Tap("focus off");
        int due = Global.userData.constants.FREEBOX_INTERVAL - 100;
        // It is due FREEBOX_INTERVAL minus those 100 s, with up to two seconds allowed for passing
        // time.
        Assert.InRange(Assert.Single(NotificationManager.Scheduled).delay.TotalSeconds, due - 2, due);
        // Regaining focus cancels it.
        Tap("focus on");
        Assert.Empty(NotificationManager.Scheduled);
    }

    [Fact]
    public void ScreenshotButtonSavesOne()
    {
        Boot();
        // The screenshot is written into this test's own persistentDataPath.
        Tap("MenuPanel/ScreenshotButton");
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "screenshot_*.png"));
    }
}
