// Stand-in for UnityEngine.Networking.NetworkIdentity, NetworkInstanceId and NetworkHash128: a spawned object's netId, roles and owner.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        internal static new readonly List<NetworkIdentity> live = new List<NetworkIdentity>();
        [NonSerialized] internal new NetworkInstanceId id;
        [NonSerialized] internal NetworkConnection owner;
        [NonSerialized] internal bool clientStarted, local;
        internal NetworkHash128 asset;

        void Awake() { Clear(); if (!live.Contains(this)) live.Add(this); }
        void OnDestroy() { live.Remove(this); NetworkServer.Drop(this); }

        internal bool spawned => id.Value != 0 && NetworkServer.objects.TryGetValue(id, out var o) && ReferenceEquals(o, this);
        internal void Clear() { id = NetworkInstanceId.Zero; owner = null; clientStarted = local = false; }

        public NetworkInstanceId netId => spawned ? id : NetworkInstanceId.Zero;
        public bool isServer => spawned && NetworkServer.active;
        public bool isClient => spawned && clientStarted && NetworkClient.active;
        public bool isLocalPlayer => isClient && local;
        public bool hasAuthority => isServer || isLocalPlayer;
        public NetworkConnection connectionToClient => spawned ? owner : null;
        public NetworkHash128 assetId => asset;

        internal void Each(Action<NetworkBehaviour> a)
        {
            foreach (var b in GetComponents<NetworkBehaviour>())
                try { a(b); } catch (Exception e) { Debug.LogException(e); }
        }

        internal void StartClient()
        {
            if (clientStarted || !spawned) return;
            clientStarted = true;
            Each(b => b.OnStartClient());
            if (local) Each(b => b.OnStartLocalPlayer());
        }
    }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        /// <summary>
        /// Unlike UNet's NetworkInstanceId, this has no Invalid value (uint.MaxValue there); only
        /// Zero exists.
        /// </summary>
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
        readonly uint v;
        public NetworkInstanceId(uint value) { v = value; }
        public uint Value => v;
        public bool IsEmpty() => v == 0;
        public bool Equals(NetworkInstanceId o) => v == o.v;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.v == v;
        public override int GetHashCode() => (int)v;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.v == b.v;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.v != b.v;
        public override string ToString() => v.ToString();
    }

    // Prefab asset ids only travel from a pool to Spawn here: nothing reads their value.
    [Serializable]
    public struct NetworkHash128 { }
}
