// Stand-in for UnityEngine.Networking.NetworkServer: the in-process server (a real UDP bind on listenPort), its connections and spawned objects.
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        static UdpClient socket;
        static uint nextId = 1;
        internal static NetworkConnection localConnection;
        public static bool active { get; private set; }
        public static bool localClientActive => localConnection != null;
        public static int listenPort { get; private set; }
        public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get; } = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public static bool Listen(int port)
        {
            // The socket only holds the port: nothing is ever read from it, so no client outside
            // this process can connect, unlike UNet.
            try { socket = new UdpClient(port); }
            catch (SocketException e) { Debug.LogError("StartServer listen failed on port " + port + ": " + e.Message); return false; }
            listenPort = port; active = true; nextId = 1;
            EngineLoop.IsServerActive = () => active;
            return true;
        }

        public static void Shutdown()
        {
            socket?.Dispose(); socket = null;
            active = false; localConnection = null;
            connections.Clear(); objects.Clear();
        }

        // Spawns the scene's active, not yet spawned identities (UNet's scene objects).
        public static bool SpawnObjects()
        {
            if (!active) return false;
            foreach (var ni in NetworkIdentity.live.ToArray()) if (ni && !ni.spawned && ni.gameObject.activeInHierarchy) Spawn(ni, null);
            return true;
        }

        static NetworkIdentity Check(GameObject obj)
        {
            var ni = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (!active) Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
            else if (ni == null) Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
            else return ni;
            return null;
        }

        public static void Spawn(GameObject obj) => Spawn(Check(obj), null);
        public static void Spawn(GameObject obj, NetworkHash128 assetId)
        {
            var ni = Check(obj);
            if (ni != null) ni.asset = assetId;
            Spawn(ni, null);
        }

        static void Spawn(NetworkIdentity ni, NetworkConnection owner)
        {
            if (ni == null || ni.spawned) return;
            ni.Clear();
            ni.id = new NetworkInstanceId(nextId++);
            ni.owner = owner; ni.local = owner != null && owner == localConnection;
            objects[ni.id] = ni;
            ni.Each(b => b.OnStartServer());
            if (ClientScene.ready) ni.StartClient();
            ni.Each(b => b.OnStartAuthority());
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var ni = Check(player);
            if (ni == null || conn == null) return false;
            // A playerControllerId already in use gets a second controller here; UNet logs an
            // error and returns false.
            var pc = new PlayerController { gameObject = player, playerControllerId = playerControllerId, unetView = ni };
            conn.playerControllers.Add(pc);
            if (conn == localConnection) ClientScene.localPlayers.Add(pc);
            Spawn(ni, conn);
            return true;
        }

        public static void UnSpawn(GameObject obj)
        {
            var ni = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (ni != null && ni.spawned) { Drop(ni); ni.Clear(); }
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) { Debug.Log("NetworkServer DestroyObject is null"); return; }
            UnSpawn(obj);
            Object.Destroy(obj);
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var p in conn.playerControllers.ToList()) Destroy(p.gameObject);
            conn.playerControllers.Clear();
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) => objects.TryGetValue(netId, out var ni) && ni ? ni.gameObject : null;

        internal static void Drop(NetworkIdentity ni)
        {
            if (ni.spawned) objects.Remove(ni.id);
            foreach (var c in connections) c.playerControllers.RemoveAll(p => ReferenceEquals(p.unetView, ni));
            ClientScene.localPlayers.RemoveAll(p => ReferenceEquals(p.unetView, ni));
        }
    }
}
