// Builds the lobby scene: the UI (menu, popups, TankDesk), the kept App and NetworkManager objects and a camera.
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class MenuScene
{
    public const string Name = "Menu";

    /// <summary>
    /// Creates a named object with the given components on layer 5. SetParent with
    /// worldPositionStays false keeps the new transform's local values, and a null parent leaves
    /// the object at the scene root, as the UI roots are.
    /// </summary>
    internal static GameObject Node(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types) { layer = 5 };
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Builds a Text node through Node and sets its text; Btn uses it for each button's caption.
    /// </summary>
    internal static Text Label(Transform parent, string name, string text)
    {
        var label = Node(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Builds a button whose caption is a child named Label. onClick may be null, as for the
    /// screenshot button, whose listener needs a component that only exists after the button does.
    /// Passing on as false leaves the button non-interactable, which Host reports instead of
    /// invoking it.
    /// </summary>
    static Button Btn(Transform parent, string name, string label, UnityAction onClick, bool on = true)
    {
        var button = Node(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
        Label(button.transform, "Label", label);
        if (onClick != null)
            button.onClick.AddListener(onClick);
        button.interactable = on;
        return button;
    }

    // A view from Prefabs/UI under the UI, named as the view.
    internal static T View<T>(Transform ui, string name) where T : Component
    {
        // Instantiate keeps the prefab's local layout under ui. The rename drops the (Clone)
        // suffix so that Host.Find paths match the view's plain name. GetComponent gives null when
        // the prefab lacks T.
        var go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/" + name) as GameObject, ui, false);
        go.name = name;
        return go.GetComponent<T>();
    }

    // The kept network manager (the dedicated server's only object), built once.
    public static void Network()
    {
        // NetworkManager.singleton is set once a manager exists, so this returns early on every
        // menu load after the first, and on a server that has already built one.
        if (NetworkManager.singleton)
            return;
        var network = new GameObject("NetworkManager").AddComponent<T1NetworkManager>();
        // The manager switches to the Game scene when a session goes online and back to this Menu
        // scene when it goes offline.
        network.onlineScene = GameScene.Name;
        network.offlineScene = Name;
        network.playerPrefabs = new[] { Resources.Load("Prefabs/Tank") as GameObject };
    }

    public static void Build()
    {
        new GameObject("Main Camera", typeof(Camera));
        // App and the network manager are kept across scenes: built on the first load only.
        // Notification is not public in the game's assembly, so it is added by name.
        if (!App.instance) {
            var app = new GameObject("App", typeof(AudioSource), typeof(App), typeof(IAP), typeof(NativeShare), typeof(App).Assembly.GetType("Notification"));
            app.GetComponent<App>().mixer = new AudioMixer { name = "MainMixer" };
        }
        Network();
        // The resource bar's OnEnable reads the user data before App.Start loads it on the first run.
        if (Global.userData == null)
            Global.Initialize();

        // The UI root's own AudioSource doubles as the menu's lockedSound.
        var ui = Node("UI", null, typeof(RectTransform), typeof(AudioSource)).transform;
        var menu = ui.gameObject.AddComponent<UIMainMenu>();
        menu.lockedSound = ui.GetComponent<AudioSource>();
        Node("TankDesk", ui, typeof(RectTransform));
        View<Component>(ui, "PopupSelect");

        var panel = Node("MenuPanel", ui, typeof(RectTransform)).transform;
        menu.soloButton = Btn(panel, "SoloButton", "Solo", menu.OnClickPlaySolo);
        // Online, Inventory and Shop start non-interactable, while the other buttons take taps at
        // once.
        menu.onlineButton = Btn(panel, "OnlineButton", "Online", menu.OnClickPlayOnline, false);
        menu.inventoryButton = Btn(panel, "InventoryButton", "Inventory", menu.OnClickInventory, false);
        menu.shopButton = Btn(panel, "ShopButton", "Shop", menu.OnClickShop, false);
        Btn(panel, "RankingButton", "Ranking", menu.OnClickRanking);
        Btn(panel, "AchievementButton", "Achievements", menu.OnClickAchievement);
        Btn(panel, "SettingsButton", "Settings", menu.OnClickSettings);
        Btn(panel, "CafeButton", "Cafe", menu.OnClickCafe);
        Btn(panel, "FacebookButton", "Facebook", menu.OnClickFacebook);
        Btn(panel, "RemoveAdsButton", "Remove ads", IAP.PurchaseRemoveAd);
        var shot = Btn(panel, "ScreenshotButton", "Screenshot", null);
        // CaptureButton is added to the button's own object, and its method becomes the button's
        // only click listener.
        shot.onClick.AddListener(shot.gameObject.AddComponent<CaptureButton>().CaptureScreenShot);

        var server = Node("ServerButton", panel, typeof(RectTransform), typeof(Dropdown), typeof(ServerListItem));
        var zones = server.GetComponent<Dropdown>();
        // Option indices follow this order: AUTO is 0, AP 1, EU 2 and US 3, so a pick of 2 selects
        // EU.
        foreach (var zone in new[] { "AUTO", "AP", "EU", "US" })
            zones.options.Add(new Dropdown.OptionData(zone));
        // The chosen index is dropped; OnServerButtonChanged is called with no argument.
        zones.onValueChanged.AddListener(_ => menu.OnServerButtonChanged());
        menu.serverButton = server.GetComponent<ServerListItem>();
        menu.serverButton.label = Label(server.transform, "Label", "");

        var bar = Node("ResourceBar", ui, typeof(RectTransform)).transform;
        Label(bar, "LabelGold", "");
        Label(bar, "LabelGem", "");
        // UIResourceBar is added after both labels exist, because on an active object AddComponent
        // runs OnEnable at once.
        bar.gameObject.AddComponent<UIResourceBar>();
        Label(ui, "VersionLabel", "").gameObject.AddComponent<VersionLabel>();

        menu.popupConnecting = View<Transform>(ui, "PopupConnecting").gameObject;
        menu.popupSettings = View<PopupSettings>(ui, "PopupSettings");
        menu.popupAchievement = View<PopupAchievement>(ui, "PopupAchievement");
        menu.popupInventory = View<PopupInventory>(ui, "PopupInventory");
        menu.popupShop = View<PopupShop>(ui, "PopupShop");
        menu.popupRanking = View<PopupRanking>(ui, "PopupRanking");
        Node("Fader", ui, typeof(RectTransform), typeof(Image));
    }
}
