/*
 * Drives the garage screens through Host commands and direct gateway posts, then checks both the
 * shown widgets and Global.userData. Boot loads the menu scene and can seed gold and items first
 * with a result post and gacha posts. The helpers find widgets by hierarchy path, so the asserts
 * rest on the object names in those paths.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GarageTests : Harness
{
    /// <summary>
    /// Pick addresses a unit card by name in the picker's scroll content, and Det and Eq address
    /// the cloned detail and equip panels; No ends a tap's answer when the button is not
    /// interactable.
    /// </summary>
    const string Content = "PopupSelect/Scroll View/Viewport/Content", Pick = Content + "/", Det = "DetailPanel(Clone)/", Eq = "EquipDetail(Clone)/", No = "not interactable";
    /// <summary>
    /// Counts OnClosePopupDetail messages that reach the UI object, so a test can check that one
    /// close arrives exactly once.
    /// </summary>
    class Probe : MonoBehaviour { public int closed; void OnClosePopupDetail() => closed++; }

    static UserData U => Global.userData;
    static int Gold => U.resource.gold_balance;
    static string Do(string line) => Host.Command(line);
    static Transform F(string path) => Host.Find(path);
    static string T(string path) => F(path).GetComponent<Text>().text;
    static bool On(string path) => F(path).gameObject.activeSelf;
    static float Value(string path) => F(path).GetComponent<Slider>().value;

    static void Post(string url, object form)
    {
        T1NetworkManager.PostCommand(url, form);
        Host.Run(0.1f);
    }

    // Boots the menu (logged in, attendance box closed); draws gives a 100000 gold result, then that many 10-draws.
    static void Boot(int draws = 0)
    {
        SceneManager.LoadScene(MenuScene.Name);
        Host.Run(2);
        if (F("MessageBox")) Do("tap MessageBox/OK");
        if (draws == 0) return;
        Post("/user/result.php", new ResultForm<string>("{\"score\":10000}"));
        for (int i = 0; i < draws; i++) Post("/user/gacha.php", new { currency_type = "GOLD", count = 10 });
        foreach (var p in Object.FindObjectsOfType<PopupResponseEquip>()) Object.Destroy(p.gameObject);
    }

    [Fact]
    public void PickerCentresSavedUnitScrollsEndlesslyAndOpensTappedCard()
    {
        Global.Initialize();
        for (int i = 0; i < 3; i++) U.AddKill(300);
        U.AddDeath(300);
        U.AddDeath(300);
        U.lastUnitId = 400;
        U.Save();
        Boot();
        // Kill 3 and Death 2 come from the seeded AddKill and AddDeath calls, and K/D is their
        // ratio, 3 / 2 = 1.5.
        Assert.Equal("M2 Light\nTier 1\nLight\n-\n-\n-\nHP\n1.0\nDMG\n1.2\nSPD\n10.0\nKill\n3\nDeath\n2\nK/D\n1.5", Do("show " + Pick + "M2 Light"));
        Assert.EndsWith("NEW", Do("show " + Pick + "T-26"));
        var content = F(Content).GetComponent<RectTransform>();
        // The first step keeps the boot position, where the saved unit 400 is centred; moving
        // content to -1270 snaps to 300, and -2230 reaches 400 again further along the endless
        // list.
        foreach (var (x, id) in new[] { (0f, 400), (-1270f, 300), (-2230f, 400) })
        {
            if (x < 0) content.anchoredPosition = new Vector2(x, 0);
            Host.Run(1);
            Assert.Equal(id, PopupSelect.selectedUnitId);
            // Content x plus card x must come to 960, within one unit either way.
            Assert.InRange(content.anchoredPosition.x + PopupSelect.selectedUnit.GetComponent<RectTransform>().anchoredPosition.x, 959, 961);
            Assert.True(PopupSelect.selectedUnit.GetComponent<UnitCard>().isHightlightComplete());
        }
        Do("tap " + Pick + "T-26");
        Assert.Equal("T-26", T(Det + "Name"));
        Assert.DoesNotContain("NEW", Do("show " + Pick + "T-26"));
    }

    [Fact]
    public void DetailOpensNextUnitBackWalksTheStackAndCloseBroadcasts()
    {
        Boot();
        var probe = GameObject.Find("UI").AddComponent<Probe>();
        Do("tap " + Pick + "M2 Light");
        // Tapping a next unit under UpgradeTo shows it in the same panel, and back returns to M2
        // Light.
        Do("tap " + Det + "UpgradeTo/M3 Lee");
        Assert.Equal("M3 Lee", T(Det + "Name"));
        Assert.True(On(Det + "UpgradeTo/M4 Sherman"));
        Do("back");
        Assert.Equal("M2 Light", T(Det + "Name"));
        Do("tap " + Det + "Close");
        // Close leaves no PopupDetail, and the probe gets exactly one close message.
        Assert.Empty(Object.FindObjectsOfType<PopupDetail>());
        Assert.Equal(1, probe.closed);
    }

    [Fact]
    public void SlotEquipsSpareCopyAndCardShowsTheBonus()
    {
        Boot(1);
        Do("tap " + Pick + "M2 Light");
        Assert.True(On(Det + "Armor/Equippable"));
        // RealSlider shows HP with gear and Slider the base value, so before equipping the first
        // must not exceed the second.
        Assert.False(Value(Det + "HP/RealSlider") > Value(Det + "HP/Slider"));
        Do("tap " + Det + "Armor");
        Assert.False(On(Eq + "Sell"));
        Do("tap " + Eq + "Equip");
        // Equipping from the slot writes the unit id, 300, into the item's mounted_in.
        Assert.Equal(300, U.inventory.Single(e => e.eid == 1000).mounted_in);
        Assert.False(On(Det + "Armor/Equippable"));
        Assert.True(Value(Det + "HP/RealSlider") > Value(Det + "HP/Slider"));
    }

    [Fact]
    public void PromoteNeedsFourMountedAtCurrentStarsThenSlotsAskTheNextStar()
    {
        Boot(7);
        Do("tap " + Pick + "M2 Light");
        // Promote is refused until all four items 1000, 1100, 1200 and 1300 are mounted on unit
        // 300; each check runs before that item's equip post.
        foreach (int eid in new[] { 1000, 1100, 1200, 1300 })
        {
            Assert.EndsWith(No, Do("tap " + Det + "Promote"));
            Post("/user/equip.php", new { unitId = 300, seq = U.inventory.First(e => e.eid == eid).seq });
        }
        // The first promotion costs 5000 gold; after it the price shows 10000, and Promote is
        // refused until the slots hold items of the new star.
        Assert.Equal("5000", T(Det + "Promote/Price"));
        int gold = Gold;
        Do("tap " + Det + "Promote");
        Assert.True(On("PromotePopup(Clone)"));
        Assert.Equal(gold - 5000, Gold);
        Assert.Equal("10000", T(Det + "Promote/Price"));
        Assert.EndsWith(No, Do("tap " + Det + "Promote"));
        Assert.False(On(Det + "Armor/Upgradable")); // four spare, one mounted
        Assert.True(On(Det + "Turret/Upgradable")); // six spare
        Do("tap " + Det + "Turret");
        Assert.False(On(Eq + "Upgrade"));
        // UpgradeEquip swaps in the next-star item, eid 1301, for the turret slot of unit 300.
        Do("tap " + Eq + "UpgradeEquip");
        Assert.Equal(300, U.inventory.Single(e => e.eid == 1301).mounted_in);
        Assert.False(On(Det + "Turret/Upgradable"));
        Assert.Equal(1, F(Det + "Turret").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void UpgradeNeedsFiveSpareCopiesAndShowsTheUpgradedItem()
    {
        Boot(5);
        Do("tap MenuPanel/InventoryButton");
        // Inventory cards list the unmounted items in inventory order, so an item's card sits at
        // its index in spare.
        var spare = U.inventory.Where(e => e.mounted_in == null).ToList();
        // eid 2100 has four spare copies and 2000 has five; only five show Upgradable and let
        // Upgrade through.
        foreach (var (eid, n) in new[] { (2100, 4), (2000, 5) })
        {
            var card = F("PopupInventory/Content").GetChild(spare.FindIndex(e => e.eid == eid));
            Assert.Equal(n == 5, card.Find("Upgradable").gameObject.activeSelf);
            card.GetComponent<Button>().onClick.Invoke();
            Host.Run(1);
            Assert.Equal(n + "/5", T(Eq + "ProgressText"));
            Assert.Equal(n == 5, !Do("tap " + Eq + "Upgrade").EndsWith(No));
        }
        var stars = F("ResponsePopupEquip(Clone)/Card/Stars").Cast<Transform>();
        Assert.Equal(1, stars.Count(s => s.name == "Star"));
        Assert.Equal(0, U.inventory.Count(e => e.eid == 2000));
        Assert.Equal(2, U.inventory.Count(e => e.eid == 2001));
    }

    [Fact]
    public void DrawShowsItemsOneByOneThenListsThemAndSellPays()
    {
        Boot();
        Do("tap MenuPanel/InventoryButton");
        // A 10-draw paid with gems takes 100 of the starting 300.
        Do("tap PopupInventory/Gem10");
        Assert.Equal(200, U.resource.gem_balance);
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(0, F("PopupInventory/Content").childCount);
            Do("tap ResponsePopupEquip(Clone)/OK");
        }
        Assert.Equal(10, F("PopupInventory/Content").childCount);
        Do("tap PopupInventory/Content/EquipCard(Clone)");
        Do("tap " + Eq + "Sell");
        Assert.Equal(9, F("PopupInventory/Content").childCount);
        // Starting gold is 10000, so the sale paid 300.
        Assert.Equal(10300, Gold); // a one-star card
    }

    [Fact]
    public void DrawsMayFillSixtyUnmountedButNoMore()
    {
        // Five seeded 10-draws give 50 items and Gold10 brings the count to 60, where a single
        // draw is refused without taking gold.
        Boot(5);
        Do("tap MenuPanel/InventoryButton");
        Do("tap PopupInventory/Gold10");
        Assert.Equal(60, U.inventory.Count);
        int gold = Gold;
        Do("tap PopupInventory/Gold1");
        Assert.Equal("Not enough space", T("MessageBox/Text"));
        Assert.Equal(60, U.inventory.Count);
        Assert.Equal(gold, Gold);
        // Mounting one item makes room, since only unmounted items count toward sixty.
        Post("/user/equip.php", new { unitId = 300, seq = U.inventory[0].seq });
        Do("tap PopupInventory/Gold1");
        Assert.Equal(61, U.inventory.Count);
    }

    [Fact]
    public void GoldPackAsksFirstAndBuysOnlyOnOk()
    {
        Boot();
        Do("tap MenuPanel/ShopButton");
        Do("tap PopupShop/Gold4000");
        Assert.Equal("Use gem ?", T("MessageBox/Text"));
        Do("tap MessageBox/Cancel");
        // Cancel keeps 10000 gold and 300 gems; OK then trades 20 gems for 4000 gold.
        Assert.Equal((10000, 300), (Gold, U.resource.gem_balance));
        Do("tap PopupShop/Gold4000");
        Do("tap MessageBox/OK");
        Assert.Equal((14000, 280), (Gold, U.resource.gem_balance));
        Assert.Equal("14000", T("PopupShop/Resource/LabelGold"));
    }

    [Fact]
    public void RankingSharesRanksOnEqualScoresAndStepsBetweenDayZeroAndFive()
    {
        Boot();
        Do("tap MenuPanel/RankingButton");
        // Tied scores share rank 2, and the next rank skips to 4.
        Assert.Equal("1 2 2 4", string.Join(" ", F("PopupRanking/Content").Cast<Transform>().Select(r => r.Find("Rank").GetComponent<Text>().text)));
        Assert.Equal("Today", T("PopupRanking/Day"));
        Assert.EndsWith(No, Do("tap PopupRanking/Next"));
        // Five Prev taps go from today back to the oldest day, where Prev is refused and Next
        // works again.
        for (int i = 0; i < 5; i++) Do("tap PopupRanking/Prev");
        Assert.EndsWith(No, Do("tap PopupRanking/Prev"));
        Assert.NotEqual("Today", T("PopupRanking/Day"));
        Assert.Equal("ok", Do("tap PopupRanking/Next"));
    }

    [Fact]
    public void CommandBeforeLoginAnswersLoginRequired()
    {
        // No frames run after loading, so this tap arrives before login.
        SceneManager.LoadScene(MenuScene.Name);
        Do("tap MenuPanel/RankingButton");
        Assert.Contains(UIPopup.popupList.OfType<MessageBox>(), m => m.transform.Find("Text").GetComponent<Text>().text == "Login Required");
        Assert.False(On("PopupRanking"));
    }

    [Fact]
    public void UnpayableDrawIsRefusedAndChangesNothing()
    {
        Boot();
        Do("tap MenuPanel/InventoryButton");
        // This 10-draw spends all 10000 starting gold, so a single draw is then refused and a
        // second 10-draw changes nothing.
        Do("tap PopupInventory/Gold10");
        Assert.EndsWith(No, Do("tap PopupInventory/Gold1"));
        Do("tap PopupInventory/Gold10");
        Assert.Equal(0, Gold);
        Assert.Equal(10, U.inventory.Count);
    }
}
