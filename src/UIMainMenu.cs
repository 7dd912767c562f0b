/*
 * Drives the main menu: on start it fades the screen in, resumes a pending continue or reconnect,
 * fetches the server list and keeps pinging servers to find the fastest zone. The server list,
 * ping samples and bestZone are static, so they outlive a single menu instance and are shared by
 * QueryServer, CheckPingLoop, UpdateBestZone and PlayOnline. Each server key is split on
 * underscores as t1_<protocol>_<address>_<port>_<zone>. Both play buttons check that the selected
 * unit is unlocked and save it, then start either a local host or a client connection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

using Newtonsoft.Json;
using System.Linq;

public class UIMainMenu : MonoBehaviour {
    public AudioSource lockedSound;

    public GameObject popupConnecting;

    public UIPopup popupAchievement;
    public PopupSettings popupSettings;
    public PopupInventory popupInventory;
    public PopupShop popupShop;
    public PopupRanking popupRanking;

    public Button soloButton;
    public Button onlineButton;
    public Button inventoryButton;
    public Button shopButton;

    public ServerListItem serverButton;

    /// <summary>
    /// Static, so once any menu has awoken it stays true for later loads.
    /// </summary>
    static bool initialized = false;

	void Awake () {
        initialized = true;
	}

    void Start() {
        App.StopGame();

        GameObject ui = GameObject.Find("UI");
        GameObject fader = ui.transform.Find("Fader").gameObject;
        // The fader is shown before FadeIn lowers its alpha from 1 to 0 over 0.5 s and then
        // deactivates it.
        fader.SetActive(true);

        // A non-empty continue ticket means a run is waiting to resume. Without remove-ads a
        // rewarded ad is played first; otherwise OnContinueAdPlayed resumes the run at once.
        if (TankSetup.continueTicket.Length > 0) {
            if(!IAP.purchasedRemoveAd) {
                App.instance.PlayRewardedAd();
            }
            else {
                OnContinueAdPlayed();
            }
        }

        StartCoroutine(FadeIn(fader));

        SetupUI();
        StartCoroutine(QueryServer());
        StartCoroutine(CheckPingLoop());

        // Seeds bestZone with the last connected zone so AUTO has a choice before the first ping
        // round ends; UpdateBestZone overwrites it every 2 seconds.
        bestZone = Global.userData.lastConnectedZoneId;

        // Restores the saved zone in both the server button and its dropdown; dropdown indices
        // follow SERVER_SELECT, with 0 meaning AUTO.
        serverButton.SetZoneIndex(Global.userData.lastZoneId);
        serverButton.GetComponent<Dropdown>().value = Global.userData.lastZoneId;
        RefreshButtonInteractable ();
    }

    /// <summary>
    /// Null until QueryServer parses a list; CheckPingLoop and PlayOnline skip it while null.
    /// </summary>
    private static List<string> serverList = null;

    /// <summary>
    /// Up to five newest round-trip times per zone name (the fifth token of a server key), filled
    /// by CheckPing.
    /// </summary>
    private static Dictionary<string, Queue<int>> pings = new Dictionary<string, Queue<int>>();

    /// <summary>
    /// Index into SERVER_SELECT of the zone with the lowest average ping, or -1 after an update
    /// that finds no samples.
    /// </summary>
    public static int bestZone = 0;

    /// <summary>
    /// Turns the index into its zone name and averages that zone's samples; the cast truncates, so
    /// samples 40 and 61 give 50. A zone that never answered gives -1.
    /// </summary>
    public static int GetPing(int index) {
        string zone = ((SERVER_SELECT)index).ToString();
        if (!pings.ContainsKey(zone))
            return -1;
        else
            return (int)pings[zone].Average();
    }

    /// <summary>
    /// The dropdown index, lastZoneId and bestZone all use these values, and the names must match
    /// the zone token at the end of server keys.
    /// </summary>
    enum SERVER_SELECT {
        AUTO,
        AP,
        EU,
        US
    }

    /// <summary>
    /// Every 2 seconds starts one ping per key of the current protocol, then recomputes bestZone.
    /// Pings still running after the wait count toward a later round. Loops for the life of this
    /// component.
    /// </summary>
    public IEnumerator CheckPingLoop() {
        while (true) {
            if (serverList != null) {
                string[] zoneKeys = serverList.Where(c => c.StartsWith("t1_" + GameSetting.PROTOCOL_VERSION + "_")).ToArray();
                foreach (string zoneKey in zoneKeys) {
                    string[] tokens = zoneKey.Split('_');
                    StartCoroutine(CheckPing(tokens[2], tokens[4]));
                }
            }
            yield return new WaitForSeconds(2);

            UpdateBestZone();
        }
    }

    void UpdateBestZone() {
        bestZone = -1;
        int bestPingValue = int.MaxValue;
        // Starts at 1 to skip AUTO; with AP at 120, EU at 80 and no US samples, EU (index 2) wins.
        for (int si = 1; si < System.Enum.GetNames(typeof(SERVER_SELECT)).Length; si ++) {
            int ping = GetPing(si);
            if (0 <= ping && ping < bestPingValue) {
                bestPingValue = ping;
                bestZone = si;
            }
        }
    }

    /// <summary>
    /// Dropdown callback that saves the chosen index at once, so GetZoneString and the next menu
    /// load use it.
    /// </summary>
    public void OnServerButtonChanged() {
        int zoneIndex = serverButton.GetComponent<Dropdown>().value;
        Global.userData.lastZoneId = zoneIndex;
        Global.userData.Save();
        serverButton.SetZoneIndex(zoneIndex);
    }

    /// <summary>
    /// Polls every 0.1 s for up to 5 seconds; a ping that hasn't finished by then adds no sample.
    /// </summary>
    IEnumerator CheckPing(string ip, string zone) {
        var ping = new Ping(ip);
        float startTime = Time.time;
        while (!ping.isDone && Time.time < startTime + 5)
            yield return new WaitForSeconds(0.1f);

        // Only completed pings are stored. The queue is trimmed from the front, so the average
        // covers the five newest samples.
        if (ping.isDone && ping.time != -1) {
            if (!pings.ContainsKey(zone)) {
                pings[zone] = new Queue<int>();
            }
            pings[zone].Enqueue(ping.time);
            while (pings[zone].Count > 5) {
                pings[zone].Dequeue();
            }
        }
    }

    /// <summary>
    /// Expects a JSON array of strings. A body that isn't valid JSON leaves serverList null, and
    /// the query runs again after 5 seconds in a fresh coroutine until one parses.
    /// </summary>
    public IEnumerator QueryServer() {
        WWW query = new WWW("https://t1.examplestudio.example/servers.php");
        yield return query;
        
        string data = query.text;

        try {
            serverList = JsonConvert.DeserializeObject<List<string>>(data);
        } catch (JsonException) {
            serverList = null;
        }
        if(serverList != null) {
            string[] zoneKeys = serverList.Where(c => c.StartsWith("t1_" + GameSetting.PROTOCOL_VERSION + "_")).ToArray();
            // No key matches this protocol: if any key has a higher protocol number in its second
            // token, the player is asked to update, once at most.
            if(zoneKeys.Length == 0) {
                foreach(string zoneKey in serverList) {
                    string[] tokens = zoneKey.Split('_');
                    int version = System.Convert.ToInt32(tokens[1]);
                    if(version > GameSetting.PROTOCOL_VERSION)
                    {
                        UICommon.ShowMessage("There is new update", ()=>OpenMarketUrl());
                        break;
                    }
                }
            }
            // Online play is enabled as soon as any list parses, even one with no key for this
            // protocol; in that case PlayOnline shows the maintenance message.
            onlineButton.interactable = true;
            // A pending reconnect ticket joins a server right away, without a button press.
            if (TankSetup.reconnectTicket.Length > 0) {
                PlayOnline();
            }
        }
        else {
            yield return new WaitForSeconds(5);
            StartCoroutine(QueryServer());
        }
    }

    /// <summary>
    /// Resumes the continued game in the mode it was played in; with no ticket it does nothing.
    /// </summary>
    public void OnContinueAdPlayed() {
        if(TankSetup.continueTicket.Length>0)
        {
            if(TankSetup.continueTicketIsOnline)
            {
                PlayOnline();
            }
            else
            {
                PlaySolo();
            }
        }
    }

    /// <summary>
    /// Also runs after IAP initialization and after login, so the buttons follow the latest
    /// purchase state.
    /// </summary>
    void SetupUI() {
        GameObject ui = GameObject.Find("UI");

        // The cafe button is shown only when the device language is Korean.
        if(Application.systemLanguage != SystemLanguage.Korean) {
            ui.transform.Find("MenuPanel/CafeButton").gameObject.SetActive(false);
        }

        GameObject removeAdObject = ui.transform.Find("MenuPanel/RemoveAdsButton").gameObject;
        removeAdObject.SetActive(!IAP.purchasedRemoveAd);

        if(!IAP.purchasedRemoveAd) {
            App.HideBannerAd();
        }
    }

    IEnumerator FadeIn(GameObject fader) {
        Image image = fader.GetComponent<Image>();
        yield return StartCoroutine(Util.DoFade(0.5f, delegate (float t) {
            image.color = new Color(0, 0, 0, 1-t);
        }));
        fader.SetActive(false);
    }

    /// <summary>
    /// Guard shared by both play buttons: a locked unit plays the locked sound, shows a message and
    /// blocks the start.
    /// </summary>
    bool checkUnlockedUnit()
    {
        if(PopupSelect.isSelectedUnitLocked) {
            lockedSound.Play();
            UICommon.ShowMessage("Select unlocked tank", null);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ads are initialized only when remove-ads hasn't been bought.
    /// </summary>
    public void OnInitializedIAP() {
        SetupUI();
        if(!IAP.purchasedRemoveAd)
        {
            App.InitAd();
        }
    }

    public void OnLoginSuccess() {
        SetupUI();
    }

	/// <summary>
	/// The button is disabled after the host starts, so a second tap can't start another.
	/// </summary>
	public void OnClickPlaySolo() {
        if(checkUnlockedUnit()) {
            Global.userData.lastUnitId = PopupSelect.selectedUnitId;
            Global.userData.Save();
            PlaySolo();
            soloButton.interactable = false;
        }
    }

    /// <summary>
    /// Solo play starts a host on this device through the shared NetworkManager.
    /// </summary>
    static void PlaySolo() {
        NetworkManager.singleton.StartHost();
    }

	public void OnClickPlayOnline() {
        if (checkUnlockedUnit()) {
            Global.userData.lastUnitId = PopupSelect.selectedUnitId;
            Global.userData.Save();
            PlayOnline();
        }
    }

    /// <summary>
    /// AUTO resolves to the best-ping zone; any other saved index names its zone directly, e.g. 2
    /// gives EU.
    /// </summary>
    string GetZoneString() {
        if (Global.userData.lastZoneId == (int)SERVER_SELECT.AUTO)
            return ((SERVER_SELECT)bestZone).ToString(); // AutoConnect with bestPing
        else
            return ((SERVER_SELECT)Global.userData.lastZoneId).ToString();
    }

    /// <summary>
    /// Chooses at random among the current-protocol keys that end with the chosen zone, after
    /// reseeding Random from the clock's millisecond (0 to 999). The address and port come from
    /// tokens 2 and 3. With no list or no match, a maintenance message is shown.
    /// </summary>
    void PlayOnline() {
        if(serverList != null) {
            string zoneString = GetZoneString();
            string[] zoneKeys = serverList.Where(c => c.StartsWith("t1_" + GameSetting.PROTOCOL_VERSION + "_") && c.EndsWith(zoneString)).ToArray();
            if(zoneKeys.Length > 0) {
                UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
                string zoneKey = zoneKeys[UnityEngine.Random.Range(0, zoneKeys.Length)];
                string[] tokens = zoneKey.Split('_');
                string serverAddr = tokens[2];
                int port = System.Convert.ToInt32(tokens[3]);
                NetworkManager.singleton.networkAddress = serverAddr;
                NetworkManager.singleton.networkPort = port;

                NetworkManager.singleton.StartClient();

                popupConnecting.SetActive(true);
                return;
            }
        }
        UICommon.ShowMessage("Server Maintenance", null);
    }


    /// <summary>
    /// Hides the connecting popup before reporting. Any error other than busy is shown as
    /// maintenance.
    /// </summary>
    public void OnConnectFailed(int errorCode) {
        popupConnecting.SetActive(false);
        // T1_BUSY means the server is busy; the list is fetched again so the next try sees
        // current servers.
        if (errorCode == T1NetworkManager.T1_BUSY) {
            UICommon.ShowMessage("Server busy", null);
            StartCoroutine(QueryServer());
        } else {
            UICommon.ShowMessage("Server Maintenance", null);
        }
    }

    public void OnClickAchievement()
    {
        popupAchievement.Show(true);
    }

    public void OnClickSettings() {
        popupSettings.Show(true);
    }

    public void OnClickCafe() {
        Application.OpenURL("http://cafe.naver.com/examplestudio");
    }

    public void OnClickFacebook() {
        Application.OpenURL("https://www.facebook.com/examplestudio");
    }

    public static void OpenMarketUrl()
    {
        // Note: use of market scheme will open a browser if Google Play is not installed.
        Application.OpenURL("market://details?id=com.examplestudio.t1");
    }

    /// <summary>
    /// Opens the same store page as OpenMarketUrl.
    /// </summary>
    public static void OpenRateThisUrl()
    {
        // Note: use of market scheme will open a browser if Google Play is not installed.
        Application.OpenURL("market://details?id=com.examplestudio.t1");
    }

    public void OnClickInventory()
    {
        popupInventory.Show(true);
    }

    public void OnClickShop()
    {
        popupShop.Show(true);
    }

    public void OnT1LoginSuccess() {
        RefreshButtonInteractable();
    }

    /// <summary>
    /// Only ever enables buttons: before login they keep their scene state. The shop also stays off
    /// while the DISABLE_SHOP constant is set.
    /// </summary>
    void RefreshButtonInteractable() {
        if (T1NetworkManager.t1logined) {
            inventoryButton.interactable = true;

            if (!Global.userData.constants.DISABLE_SHOP) {
                shopButton.interactable = true;
            }
            
        }
    }

    public void OnRankingReceived()
    {
        popupRanking.Show(true);
    }
    
    /// <summary>
    /// Only sends the ranking request; the popup is opened by OnRankingReceived.
    /// </summary>
    public void OnClickRanking() {
        T1NetworkManager.PostCommand("/ranking.php", new RequestForm<bool>(true), null);
    }
}
