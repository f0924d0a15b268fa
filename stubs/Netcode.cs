// Stand-in for the networking package (Netcode for GameObjects, its transport and Unity.Collections)
// in one process, with no sockets: a host is server and client 0 at once, a client never reaches a
// host, RPCs are plain calls, and the host program may connect a second client in the same process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Collections
{
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        readonly string value;
        public FixedString64Bytes(string value) { this.value = value; }
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override string ToString() => value ?? "";
    }
}

namespace Unity.Netcode
{
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    public class ClientRpcAttribute : Attribute { }
    public struct ServerRpcReceiveParams { public ulong SenderClientId; }
    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
    }

    public class NetworkSceneManager
    {
        public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut);
        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;

        /// <summary>Loads the scene at the end of the frame, spawns its placed network objects,
        /// then reports the load complete for every connected client.</summary>
        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            Engine.PendingScene = (sceneName, () =>
            {
                NetworkManager.Singleton.SpawnPlacedObjects();
                OnLoadEventCompleted?.Invoke(sceneName, loadSceneMode, NetworkManager.Singleton.ConnectedClients.Keys.ToList(), new List<ulong>());
            });
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public readonly NetworkSceneManager SceneManager = new NetworkSceneManager();
        public readonly NetworkSpawnManager SpawnManager = new NetworkSpawnManager();
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public List<NetworkClient> ConnectedClientsList => ConnectedClients.Values.ToList();
        public IReadOnlyList<ulong> ConnectedClientsIds => ConnectedClients.Keys.ToList();
        public event Action OnServerStarted;
        public event Action<bool> OnServerStopped;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        ulong nextClientId, nextObjectId = 1;

        void Awake()
        {
            // One manager is kept across loads; a copy in a reloaded scene removes itself.
            if (Singleton != null && Singleton != this) { Destroy(gameObject); return; }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public bool StartHost()
        {
            if (IsListening) { Debug.LogWarning("[Netcode] Cannot start host while an instance is already running"); return false; }
            IsServer = IsHost = IsClient = IsListening = IsConnectedClient = true;
            LocalClientId = 0;
            nextClientId = 0;
            SpawnPlacedObjects();
            ConnectClient();
            OnServerStarted?.Invoke();
            return true;
        }

        /// <summary>Listens, but no host can be reached from here, so it never connects.</summary>
        public bool StartClient()
        {
            if (IsListening) { Debug.LogWarning("[Netcode] Cannot start client while an instance is already running"); return false; }
            IsClient = IsListening = true;
            return true;
        }

        /// <summary>Connects a client in this process (the host's is 0) and returns its id.</summary>
        public ulong ConnectClient()
        {
            ulong id = nextClientId++;
            ConnectedClients[id] = new NetworkClient { ClientId = id };
            OnClientConnectedCallback?.Invoke(id);
            return id;
        }

        public void DisconnectClient(ulong clientId)
        {
            if (!ConnectedClients.Remove(clientId)) return;
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        public void Shutdown()
        {
            if (!IsListening) return;
            bool wasServer = IsServer, wasHost = IsHost;
            foreach (var obj in SpawnManager.SpawnedObjects.Values.ToList()) obj.Despawn(false);
            ConnectedClients.Clear();
            IsServer = IsHost = IsClient = IsListening = IsConnectedClient = false;
            if (wasServer) OnServerStopped?.Invoke(wasHost);
        }

        internal void SpawnPlacedObjects()
        {
            foreach (var obj in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
                if (!obj.IsSpawned && !Engine.IsDestroying(obj.gameObject)) obj.Spawn();
        }

        internal ulong NextObjectId() => nextObjectId++;

        void OnDestroy() { if (Singleton == this) Singleton = null; }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => IsSpawned && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnWithOwnership(0);
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            SpawnWithOwnership(clientId);
        }

        void SpawnWithOwnership(ulong clientId)
        {
            var manager = NetworkManager.Singleton;
            OwnerClientId = clientId;
            NetworkObjectId = manager.NextObjectId();
            IsSpawned = true;
            manager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            NetworkManager.Singleton?.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true)) b.OnNetworkDespawn();
            NetworkObjectId = 0;
            if (destroy) Destroy(gameObject);
        }

        void OnDestroy() => Despawn(false);
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;
        public NetworkVariable(T value = default) { this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public enum NetworkListEventType { Add, RemoveAt, Value }
    public struct NetworkListEvent<T>
    {
        public NetworkListEventType Type;
        public int Index;
        public T Value;
    }

    public class NetworkList<T> : IEnumerable<T> where T : IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);
        public event OnListChangedDelegate OnListChanged;
        readonly List<T> items = new List<T>();

        public int Count => items.Count;
        public T this[int index]
        {
            get => items[index];
            set { items[index] = value; Changed(NetworkListEventType.Value, index, value); }
        }
        public void Add(T item) { items.Add(item); Changed(NetworkListEventType.Add, items.Count - 1, item); }
        public void RemoveAt(int index) { T item = items[index]; items.RemoveAt(index); Changed(NetworkListEventType.RemoveAt, index, item); }
        void Changed(NetworkListEventType type, int index, T item) => OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Index = index, Value = item });
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId;
        public NetworkObjectReference(NetworkObject obj) { NetworkObjectId = obj.NetworkObjectId; }
        public static implicit operator NetworkObjectReference(NetworkObject obj) => new NetworkObjectReference(obj);
        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null) =>
            (networkManager ?? NetworkManager.Singleton).SpawnManager.SpawnedObjects.TryGetValue(NetworkObjectId, out networkObject);
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour { }
    public class NetworkRigidbody : NetworkBehaviour { }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public struct ConnectionAddressData { public string Address; public ushort Port; }
        public ConnectionAddressData ConnectionData;

        /// <summary>Keeps the address and port; no socket is opened.</summary>
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port };
    }
}
