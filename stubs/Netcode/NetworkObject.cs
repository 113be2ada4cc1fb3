// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): networked objects. Ids come from a
// counter as objects are created, so peers that build the same scene in the same order agree on
// them. Spawn only marks the object spawned on this peer; nothing is replicated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        private static ulong lastId;
        private static readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();

        public ulong NetworkObjectId { get; private set; }
        [field: NonSerialized] public bool IsSpawned { get; private set; }

        private void Awake() { NetworkObjectId = ++lastId; }

        public void Spawn(bool destroyWithScene = false)
        {
            IsSpawned = true;
            spawned[NetworkObjectId] = this;
        }

        private void OnDestroy()
        {
            IsSpawned = false;
            spawned.Remove(NetworkObjectId);
        }

        internal static bool TryFind(ulong id, out NetworkObject obj) => spawned.TryGetValue(id, out obj) && obj != null;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public ulong NetworkObjectId
        {
            get
            {
                var n = NetworkObject;
                return n != null ? n.NetworkObjectId : 0;
            }
        }
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId { get; }

        public NetworkObjectReference(NetworkObject networkObject) { NetworkObjectId = networkObject.NetworkObjectId; }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);

        /// <summary>Finds the spawned object this refers to on this peer.</summary>
        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null) => NetworkObject.TryFind(NetworkObjectId, out networkObject);
    }
}
