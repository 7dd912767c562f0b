// Stand-in for UnityEngine.Networking.NetworkBehaviour, NetworkCRC and the UNet attributes: roles, SyncVar dirty bits, command/RPC delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> cmds = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();
        static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> rpcs = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

        NetworkIdentity Id => GetComponent<NetworkIdentity>();
        public bool isServer => Id?.isServer ?? false;
        public bool isClient => Id?.isClient ?? false;
        public bool isLocalPlayer => Id?.isLocalPlayer ?? false;
        public bool hasAuthority => Id?.hasAuthority ?? false;
        public NetworkInstanceId netId => Id?.netId ?? NetworkInstanceId.Zero;
        public NetworkConnection connectionToClient => Id?.connectionToClient;

        protected uint syncVarDirtyBits { get; private set; }
        protected bool syncVarHookGuard { get; set; }
        public void SetDirtyBit(uint dirtyBit) { syncVarDirtyBits |= dirtyBit; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            fieldValue = value;
            SetDirtyBit(dirtyBit);
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { cmds[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func); }
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { rpcs[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func); }

        // The server is in this process: a command runs there at once.
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
            if (ClientScene.readyConnection == null || !NetworkServer.active) { Debug.LogError("Send command attempted with no client running [object=" + name + "]."); return; }
            // channelId is ignored and the delegate runs synchronously; this also fails when no
            // server is active in this process, where UNet needs only a ready connection to queue
            // the message.
            Invoke(cmds, writer, cmdName);
        }

        // The only client is the host's local one: an RPC runs on this same object once its client side started.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer) { Debug.LogWarning("ClientRpc " + rpcName + " called on un-spawned object: " + name); return; }
            if (isClient) Invoke(rpcs, writer, rpcName);
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer) { Debug.LogWarning("TargetRpc " + rpcName + " called on un-spawned object: " + name); return; }
            // A TargetRpc to any connection but the host's is dropped without a warning; UNet
            // sends it to that client.
            if (conn != null && conn == NetworkServer.localConnection && isClient) Invoke(rpcs, writer, rpcName);
        }

        // Reads the message back: two shorts (size, type), the packed hash, the netId, then the arguments for the delegate.
        static void Invoke(Dictionary<int, KeyValuePair<Type, CmdDelegate>> table, NetworkWriter writer, string name)
        {
            var r = new NetworkReader(writer);
            r.ReadInt16(); r.ReadInt16();
            int hash = (int)r.ReadPackedUInt32();
            var go = NetworkServer.FindLocalObject(r.ReadNetworkId());
            if (!table.TryGetValue(hash, out var e) || go == null) { Debug.LogWarning("Found no receiver for " + name + " [" + hash + "]"); return; }
            foreach (var b in go.GetComponents<NetworkBehaviour>())
                if (e.Key.IsInstanceOfType(b))
                {
                    try { e.Value(b, r); } catch (Exception x) { Debug.LogException(x); }
                    return;
                }
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
    }

    public class NetworkCRC
    {
        /// <summary>
        /// Records nothing here; UNet stores each behaviour name and channel for its client-server
        /// script CRC check.
        /// </summary>
        public static void RegisterBehaviour(string name, int channel) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class NetworkSettingsAttribute : Attribute { public int channel; public float sendInterval = 0.1f; }
}
