// Stand-in for UNet's client side: ClientScene, NetworkClient, NetworkConnection, PlayerController and ConnectionConfig.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class ClientScene
    {
        public static bool ready { get; private set; }
        public static NetworkConnection readyConnection { get; private set; }
        public static List<PlayerController> localPlayers { get; } = new List<PlayerController>();

        // The only reachable server is this process's: becoming ready starts the client side of every spawned object.
        public static bool Ready(NetworkConnection conn)
        {
            if (ready) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            if (conn == null || !NetworkClient.active) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            ready = true; readyConnection = conn; conn.isReady = true;
            if (NetworkServer.localConnection != null) NetworkServer.localConnection.isReady = true;
            // Unlike UNet, which sends a ready message to the server, this starts the client side
            // of every spawned object at once.
            foreach (var ni in NetworkServer.objects.Values.ToList()) ni.StartClient();
            return true;
        }

        public static bool AddPlayer(short playerControllerId)
        {
            if (!ready || NetworkServer.localConnection == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            // Calls the server hook directly, skipping UNet's checks that reject a negative or
            // already used playerControllerId.
            NetworkManager.singleton?.OnServerAddPlayer(NetworkServer.localConnection, playerControllerId);
            return true;
        }

        internal static void Shutdown()
        {
            ready = false; readyConnection = null; localPlayers.Clear();
            foreach (var ni in NetworkServer.objects.Values) ni.clientStarted = false;
        }
    }

    public class NetworkClient
    {
        public static bool active { get; internal set; }
        public NetworkConnection connection { get; internal set; }
        public bool isConnected { get; internal set; }
    }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        public bool isReady;
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
        public override string ToString() => "connectionId: " + connectionId + " address: " + address + " isReady: " + isReady;
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;
    }

    public class ConnectionConfig
    {
        public byte MaxConnectionAttempt = 10;
    }
}
