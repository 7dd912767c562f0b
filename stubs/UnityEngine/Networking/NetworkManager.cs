// Stand-in for UnityEngine.Networking.NetworkManager: starts/stops the in-process server and client, loads the online/offline scenes, calls the virtual hooks.
using System;
using System.Collections;
using System.Net;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public string onlineScene = "";
        public string offlineScene = "";
        [NonSerialized] public NetworkClient client;
        ConnectionConfig config;
        public ConnectionConfig connectionConfig => config ?? (config = new ConnectionConfig());
        public int numPlayers { get { int n = 0; foreach (var c in NetworkServer.connections) if (c.playerControllers.Count > 0) n++; return n; } }

        void Awake()
        {
            // This always persists and destroys later duplicates; UNet does this only while its
            // dontDestroyOnLoad option is on.
            if (singleton && singleton != this) { Destroy(gameObject); return; }
            singleton = this;
            DontDestroyOnLoad(gameObject);
            EngineLoop.OnReset -= Shutdown; EngineLoop.OnReset += Shutdown;
        }

        public bool StartServer()
        {
            if (!Listen()) return false;
            Loaded(() => NetworkServer.SpawnObjects());
            return true;
        }

        public NetworkClient StartHost()
        {
            if (!Listen()) return null;
            var c = NewClient();
            Loaded(() => { NetworkServer.SpawnObjects(); Connect(c); });
            return c;
        }

        // Only a server listening in this process on networkPort answers; otherwise it disconnects after MaxConnectionAttempt tries.
        public NetworkClient StartClient()
        {
            var c = NewClient();
            c.connection = new NetworkConnection { address = networkAddress };
            StartCoroutine(Connecting(c));
            return c;
        }

        public void StopHost() { StopServer(); StopClient(); }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            Stopped();
        }

        public void StopClient()
        {
            OnStopClient();
            var sc = NetworkServer.localConnection;
            client = null; NetworkClient.active = false;
            ClientScene.Shutdown();
            if (sc != null) { NetworkServer.connections.Remove(sc); NetworkServer.localConnection = null; OnServerDisconnect(sc); }
            Stopped();
        }

        // Drops all network state without loading scenes (tests; also run by EngineLoop.Reset).
        public static void Shutdown()
        {
            NetworkServer.Shutdown();
            NetworkClient.active = false;
            ClientScene.Shutdown();
            singleton = null;
        }

        bool Listen()
        {
            if (NetworkServer.active || !NetworkServer.Listen(networkPort)) return false;
            OnStartServer();
            return true;
        }

        NetworkClient NewClient()
        {
            client = new NetworkClient();
            NetworkClient.active = true;
            OnStartClient(client);
            return client;
        }

        IEnumerator Connecting(NetworkClient c)
        {
            int i = 0;
            do
            {
                yield return i == 0 ? null : new WaitForSeconds(0.5f);
                if (client != c) yield break;
                if (NetworkServer.active && !NetworkServer.localClientActive && NetworkServer.listenPort == networkPort && IsLocal(networkAddress))
                {
                    Loaded(() => Connect(c));
                    yield break;
                }
            } while (++i < connectionConfig.MaxConnectionAttempt);
            OnClientDisconnect(c.connection);
        }

        static bool IsLocal(string a) => a == "localhost" || IPAddress.TryParse(a, out var ip) && IPAddress.IsLoopback(ip);

        void Connect(NetworkClient c)
        {
            if (client != c || !NetworkServer.active) return;
            var sc = new NetworkConnection { address = "localhost" };
            var cc = c.connection = new NetworkConnection { address = "localhost" };
            NetworkServer.connections.Add(sc);
            NetworkServer.localConnection = sc;
            c.isConnected = true;
            OnServerConnect(sc);
            OnClientConnect(cc);
            if (!string.IsNullOrEmpty(onlineScene)) OnClientSceneChanged(cc);
        }

        // Loads onlineScene when set and not current, then continues right after the load (end of frame when called inside one).
        void Loaded(Action then)
        {
            string s = onlineScene;
            if (string.IsNullOrEmpty(s) || SceneManager.GetActiveScene().name == s) { then(); return; }
            Action<Scene, LoadSceneMode> h = null;
            h = (scene, mode) => { SceneManager.sceneLoaded -= h; if (scene.name == s) then(); };
            SceneManager.sceneLoaded += h;
            SceneManager.LoadScene(s);
        }

        void Stopped()
        {
            if (!NetworkServer.active && !NetworkClient.active && !string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene)
                SceneManager.LoadScene(offlineScene);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }
        /// <summary>
        /// Empty here; UNet's base instantiates playerPrefab and adds it for the connection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        /// <summary>
        /// Empty here; UNet's base calls ClientScene.Ready and, with autoCreatePlayer on,
        /// AddPlayer(0), so overrides must do that themselves.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        /// <summary>
        /// Also empty, where UNet's base readies the client after a scene change and may add player
        /// 0.
        /// </summary>
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }
}
