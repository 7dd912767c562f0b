/*
 * Extends Unity's NetworkManager for both the game server and the client, and also talks to a web
 * gateway. The server reads its region from config.json and takes a port from -port, then probes
 * upward until StartServer succeeds. Each added player gets a tank with a sequential id, is
 * registered with GameManager, and is sent the header and protocol version. On the client,
 * connecting readies and adds a player, and failures reach the UI as OnConnectFailed. PostCommand
 * and the login methods build forms for Post, which carries a session cookie and applies the JSON
 * reply to Global.userData and the UI.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

public class T1NetworkManager : NetworkManager
{
    public static int selectedPlayerPrefab = 0;
    public GameObject[] playerPrefabs;
    public static int numberOfPlayers = 0;
    public static Dictionary<int, int> selectedPlayerPrefabDic;
    public const int T1_PROTOCOL_VER = 33;
    public const int T1_HEADER = 1410564409;
    public const string GATEWAY_PREFIX = "https://t1.gateway.example";

    static readonly string[] SizeSuffixes =
        { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

    public static T1NetworkManager instance { get { return singleton as T1NetworkManager; } }

    public class ServerConfig
    {
        public string region;
    }

    ServerConfig config = new ServerConfig();

    private void Start()
    {
        // Region stays DEV when config.json is missing or unreadable. A file that does parse
        // replaces the whole object, so a file without region leaves it null.
        config.region = "DEV";
        try
        {
            string json = File.ReadAllText("./config.json");
            config = JsonConvert.DeserializeObject<ServerConfig>(json);
        }
        catch (Exception){}

        connectionConfig.MaxConnectionAttempt = 4;
    }

    static string SizeSuffix(Int64 value)
    {
        if (value < 0) { return "-" + SizeSuffix(-value); }
        if (value == 0) { return "0.0 bytes"; }

        // mag is the power of 1024 at or below the value. For 1536, mag is 1 and 1536 / 1024 =
        // 1.5, printed as 1.5 KB.
        int mag = (int)Math.Log(value, 1024);
        decimal adjustedSize = (decimal)value / (1L << (mag * 10));

        return string.Format("{0:n1} {1}", adjustedSize, SizeSuffixes[mag]);
    }

    public const int T1_BUSY = 100;
    const float CHECK_INTERVAL = 60f;

    /// <summary>
    /// Logs the player count and listening port every CHECK_INTERVAL (60) seconds for as long as
    /// this object runs coroutines.
    /// </summary>
    IEnumerator LogLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(CHECK_INTERVAL);
            Debug.LogFormat("current players count = {0}, port = {1}", numPlayers, NetworkServer.listenPort);
        }
    }

    public static void LogMemory()
    {
        Debug.LogFormat("TotalAllocatedMemory = {3}\r\nTotalReservedMemory = {4}\r\nTotalUnusedReservedMemory = {5}",
            SizeSuffix(UnityEngine.Profiling.Profiler.usedHeapSize),
            SizeSuffix(UnityEngine.Profiling.Profiler.GetMonoHeapSize()),
            SizeSuffix(UnityEngine.Profiling.Profiler.GetMonoUsedSize()),
            SizeSuffix(UnityEngine.Profiling.Profiler.GetTotalAllocatedMemory()),
            SizeSuffix(UnityEngine.Profiling.Profiler.GetTotalReservedMemory()),
            SizeSuffix(UnityEngine.Profiling.Profiler.GetTotalUnusedReservedMemory())
        );
    }

    const int DEFAULT_PORT = 7778;
    const int MAX_PORT = 7877;

    int port = DEFAULT_PORT;

    public void StartServerSafely()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            // -port takes the following argument. If it appears more than once the last one wins,
            // and a non-numeric value makes Convert.ToInt32 throw.
            if (args[i] == "-port" && i+1 < args.Length)
            {
                port = System.Convert.ToInt32(args[i + 1]);
                Debug.Log("port=" + port);
            }
        }
        StartCoroutine(StartServerCoroutine());
    }

    /// <summary>
    /// Tries consecutive ports, starting at the configured one, every 0.1 s until the server is
    /// active. Once the port passes MAX_PORT (7877) with no server active the application quits, so
    /// at most 100 ports are tried from the default.
    /// </summary>
    IEnumerator StartServerCoroutine()
    {
        while (true)
        {
            if(NetworkServer.active == false)
            {
                // Post-increment: the current port is tried, and the next one becomes the
                // candidate for the following attempt.
                singleton.networkPort = port++;
                StartServer();
            }
            else
            {
                // Reaching this branch means an earlier StartServer succeeded, so the build number
                // asset is logged, logging starts and the loop ends.
                UnityEngine.Object build = Resources.Load("buildNumber", typeof(TextAsset));
                Debug.LogFormat("Server started port=" + NetworkManager.singleton.networkPort + " build " + build);
                StartCoroutine(LogLoop());
                break;
            }
            yield return new WaitForSeconds(0.1f);
            if (port > MAX_PORT && NetworkServer.active == false)
            {
                Application.Quit();
            }
        }
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        // Ready and AddPlayer are done here on connect. OnClientSceneChanged is overridden empty,
        // so a scene change does not run the base handling.
        ClientScene.Ready(conn);
        ClientScene.AddPlayer(0);

        base.OnClientConnect(conn);
    }

    public override void OnClientSceneChanged(NetworkConnection conn)
    {
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        // Every disconnect is reported to the UI as T1_BUSY (100).
        NotifyError(T1_BUSY);
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
        UpdateConnections();
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);
        UpdateConnections();
    }

    /// <summary>
    /// Copies the manager's player count into the static numberOfPlayers after each connect,
    /// disconnect and player add.
    /// </summary>
    static void UpdateConnections()
    {
        numberOfPlayers = NetworkManager.singleton.numPlayers;
    }

    static int seqPlayerId = 100;
    /// <summary>
    /// Each read hands out the current id and advances the counter, so ids run 100, 101, 102 for
    /// the life of the process.
    /// </summary>
    public static int newPlayerId { get { return seqPlayerId++; } }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        int temporaryPlayerId = newPlayerId;

        // IPv4 clients on a dual-stack socket appear as ::ffff:a.b.c.d; stripping the prefix
        // leaves a.b.c.d for the log.
        string online_ip = conn.address.Replace("::ffff:", String.Empty);

        Debug.Log("server add player " + temporaryPlayerId + " from " + online_ip);

        Vector3 pos = GameManager.RandomPoint(Vector3.zero, 100f);
        Quaternion rotation = GameManager.RandomRotation();
        GameObject player = Instantiate(playerPrefabs[0], pos, rotation);
        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);

        TankSetup setup = player.GetComponent<TankSetup>();
        // The player number is set after the object is added for the connection. It is then used
        // to register the tank with GameManager and sent to that client along with the header and
        // protocol version.
        setup.Networkm_PlayerNumber = temporaryPlayerId;

        // Add Tank Trace
        GameManager.AddTank(player, setup.m_PlayerNumber, setup.m_PlayerName);
        setup.CallTargetSetup(conn, T1_HEADER, T1_PROTOCOL_VER);

        UpdateConnections();
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("Client Error : code={0}", errorCode);
        // Every client error is logged, but only code 10 is passed on to the UI.
        switch (errorCode)
        {
            case 10:
                NotifyError(errorCode);
                break;
        }
    }

    static void NotifyError(int errorCode)
    {
        // Messages go to the object named UI and its children. Without such an object the notice
        // is dropped, and receivers are optional.
        GameObject UI = GameObject.Find("UI");
        if (UI)
        {
            UI.BroadcastMessage("OnConnectFailed", errorCode, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("Server Error : code={0}", errorCode);
    }

    public void LoginAndroid(string userId, string userName, string authCode)
    {
        T1NetworkManager.PostCommand("/user/login_android.php",
            new { userId = userId, userName = userName, authCode = authCode});
    }

    [DllImport("__Internal")]
    private static extern string _GameCenterGetKey(string key);

    public void LoginIOS()
    {
        WWWForm form = new WWWForm();
        var data = new List<string>
        { "app_bundle_id", "player_id", "signature", "public_key_url", "salt", "timestamp"};
        foreach (var key in data)
        {
            // Each of the six listed keys is filled from the native lookup, then the local
            // player's user name is added, and the form is posted.
            form.AddField(key, _GameCenterGetKey(key));
        }
        form.AddField ("USERNAME", UnityEngine.Social.localUser.userName);
        StartCoroutine(Post("/user/login_ios.php", form));
    }

    static bool _t1logined = false;
    public static bool t1logined { get { return _t1logined; } }

    public IEnumerator Post(string url, WWWForm form, Action onComplete=null)
    {
        WWW www;

        // With a stored cookie, the form's headers are copied, a Cookie header is added and the
        // raw form data is sent; otherwise the form is posted as is.
        if(Global.userData.lastCookie != null)
        {
            var headers = form.headers;
            headers.Add("Cookie", Global.userData.lastCookie);
            www = new WWW(GATEWAY_PREFIX + url, form.data, headers);
        }
        else
        {
            www = new WWW(GATEWAY_PREFIX + url, form);
        }

        yield return www;

        string cookieResponse;
        www.responseHeaders.TryGetValue("Set-Cookie", out cookieResponse);
        if(cookieResponse != null)
        {
            // Only the name=value part before the first ';' is kept and saved for later requests,
            // so sid=abc; path=/ becomes sid=abc.
            Global.userData.lastCookie = cookieResponse.Split(new char[] { ';' })[0];
            Global.userData.Save();
        }

        // The body is parsed before the request is disposed. A body that parses to null skips all
        // handling, including onComplete.
        var response = JsonConvert.DeserializeObject<WebResponseType>(www.text);
        www.Dispose();

        if(response != null)
        {
            if(response.EQUIPS != null)
            {
                // EQUIPS are appended first and then shown one by one. If INVENTORY is also
                // present, it replaces the inventory afterwards.
                Global.userData.inventory.AddRange(response.EQUIPS);
                ShowRewards(response.EQUIPS);
            }

            if (response.INVENTORY != null)
            {
                Global.userData.inventory = response.INVENTORY;
                UICommon.BroadcastMessage("OnInventoryChanged");
                Global.userData.Save();
            }
            if (response.RESOURCE != null)
            {
                Global.userData.resource = response.RESOURCE;

                UICommon.BroadcastMessage("OnResourceChanged");
                Global.userData.Save();
            }

            if(response.CONST != null)
            {
                Global.userData.constants = response.CONST;
                _t1logined = true;
                UICommon.BroadcastMessage("OnT1LoginSuccess");
            }

            if (response.RESULT != null && GameManager.s_Instance)
            {
                GameManager.s_Instance.popupResult.SetGainResult(response.RESULT);
            }

            if(response.RANKING != null)
            {
                PopupRanking.ranking = response.RANKING;
                UICommon.BroadcastMessage("OnRankingReceived");
            }

            // onComplete runs only when errno is 0, and errno 1000 also shows a login prompt.
            if (response.errno != 0)
            {
                Debug.LogErrorFormat("error {0} : {1}", response.errno, response.errmsg);
                if (response.errno == 1000)
                {
                    UICommon.ShowMessage("Login Required");
                }
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }
    }

    /// <summary>
    /// Shape of the gateway's JSON reply. Each section is null when absent, and errno defaults to
    /// 0.
    /// </summary>
    public class WebResponseType
    {
        public List<RESPONSE_EQUIPMENT> EQUIPS;
        public List<RESPONSE_EQUIPMENT> INVENTORY;
        public RESPONSE_RESOURCE RESOURCE;
        public RESPONSE_CONST CONST;
        public RESPONSE_RESULT RESULT;
        public List<RANKING_ITEM> RANKING;

        public int errno;
        public string errmsg;
    }

    /// <summary>
    /// Shows the first reward in a popup and removes it from the list; closing the popup shows the
    /// next one. Three rewards give three popups in turn, followed by one OnInventoryChanged
    /// broadcast, and the list passed in is emptied along the way.
    /// </summary>
    public void ShowRewards(List<RESPONSE_EQUIPMENT> equips)
    {
        if(equips == null || equips.Count == 0)
        {
            return;
        }
        var equip = equips.First();
        var canvas = GameObject.Find("UI");
        var popup = Resources.Load("Prefabs/UI/ResponsePopupEquip") as GameObject;
        var equipPopupInstance = GameObject.Instantiate(popup, canvas.transform, false);
        var card = equipPopupInstance.GetComponentInChildren<EquipCard>();
        card.Setup(equip.eid, 0);

        equips.RemoveAt(0);

        equipPopupInstance.GetComponent<PopupResponseEquip>().closeCallback += delegate
        {
            if (equipPopupInstance != null)
            {
                if (equips.Count > 0)
                {
                    ShowRewards(equips);
                }
                else
                {
                    UICommon.BroadcastMessage("OnInventoryChanged");
                }
            }
        };
    }

    /// <summary>
    /// Shows the same popup as ShowRewards for a single equipment id, without chaining, and returns
    /// the instance to the caller.
    /// </summary>
    public static GameObject ShowEquipPopup(int eid)
    {
        var popup = Resources.Load("Prefabs/UI/ResponsePopupEquip") as GameObject;
        var canvas = GameObject.Find("UI");

        var equipPopupInstance = GameObject.Instantiate(popup, canvas.transform, false);
        var card = equipPopupInstance.GetComponentInChildren<EquipCard>();
        card.Setup(eid, 0);
        return equipPopupInstance;
    }

    public static void PostCommand(string url, object parameters, Action onComplete=null)
    {
        var form = new WWWForm();

        // Each public property of the parameters object becomes a form field named after it with
        // its ToString value, so new { userId = "a" } posts userId=a. The request runs on the
        // singleton instance.
        PropertyInfo[] props = parameters.GetType().GetProperties();
        foreach (var prop in props)
        {
            string name = prop.Name;
            var value = prop.GetValue(parameters, null);
            form.AddField(name, value.ToString());
        }

        instance.StartCoroutine(instance.Post(url, form, onComplete));
    }
}
