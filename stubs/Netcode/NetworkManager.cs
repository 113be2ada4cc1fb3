// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkManager and named messages
// over TCP on 127.0.0.1, one process a peer. Sockets are polled in Update, so messages arrive on
// the main thread during frames. A frame is an int length, then the message name, the sender id,
// the target id and the payload. The host is client 0 and hands out 1, 2, ... on connect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// This stub has only two delivery modes, while the Netcode enum also has Unreliable,
    /// UnreliableSequenced and ReliableFragmentedSequenced.
    /// </summary>
    public enum NetworkDelivery { Reliable, ReliableSequenced }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        private const string IdMsg = "\0id";
        private const int ConnectTries = 10;
        private const double RetrySeconds = 0.5;

        public static NetworkManager Singleton { get; private set; }

        /// <summary>The TCP port on 127.0.0.1 the host listens on and a client connects to.</summary>
        public ushort Port = 7777;

        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        public IReadOnlyList<ulong> ConnectedClientsIds => clientIds;

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private sealed class Peer
        {
            public ulong Id;
            public Socket Socket;
            public readonly List<byte> In = new List<byte>();
        }

        private readonly List<ulong> clientIds = new List<ulong>();
        private readonly List<Peer> peers = new List<Peer>();
        private readonly byte[] chunk = new byte[8192];
        private TcpListener listener;
        private ulong nextId;
        private TcpClient connecting;
        private Task connectTask;
        private int tries;
        private DateTime nextTry;

        private void Awake() { Singleton = this; }

        private void OnDestroy()
        {
            Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        public bool StartHost()
        {
            Singleton = this;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, Port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"[Netcode] Can't host on 127.0.0.1:{Port}: {e.Message}");
                listener = null;
                return false;
            }
            IsServer = IsListening = IsConnectedClient = true;
            LocalClientId = ServerClientId;
            nextId = 1;
            clientIds.Add(ServerClientId);
            CustomMessagingManager = new CustomMessagingManager(this);
            Debug.Log($"[Netcode] Hosting on 127.0.0.1:{Port}");
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        public bool StartClient()
        {
            Singleton = this;
            IsListening = true;
            CustomMessagingManager = new CustomMessagingManager(this);
            tries = 0;
            nextTry = DateTime.UtcNow;
            return true;
        }

        public void Shutdown()
        {
            listener?.Stop();
            listener = null;
            connecting?.Dispose();
            connecting = null;
            foreach (var p in peers) p.Socket.Close();
            peers.Clear();
            clientIds.Clear();
            IsServer = IsListening = IsConnectedClient = false;
            CustomMessagingManager = null;
        }

        private void Update()
        {
            if (!IsListening) return;
            if (IsServer)
                while (listener.Pending()) Accept(listener.AcceptSocket());
            else if (peers.Count == 0)
                Connect();
            foreach (var p in peers.ToArray())
            {
                if (!Pump(p)) { Drop(p); continue; }
                while (NextFrame(p, out var name, out ulong sender, out ulong target, out byte[] payload))
                    if (!IsListening) return;
                    else if (name == IdMsg) Welcomed(target);
                    else CustomMessagingManager.Deliver(name, IsServer ? p.Id : sender, payload);
            }
        }

        private void Accept(Socket s)
        {
            s.NoDelay = true;
            var p = new Peer { Id = nextId++, Socket = s };
            peers.Add(p);
            clientIds.Add(p.Id);
            Write(p, IdMsg, p.Id, Array.Empty<byte>());
            Debug.Log($"[Netcode] Client {p.Id} connected");
            OnClientConnectedCallback?.Invoke(p.Id);
        }

        // Retries a refused connection every half second, ten times, then gives up.
        private void Connect()
        {
            if (connectTask == null)
            {
                if (DateTime.UtcNow < nextTry) return;
                connecting = new TcpClient { NoDelay = true };
                connectTask = connecting.ConnectAsync(IPAddress.Loopback, Port);
                tries++;
                return;
            }
            if (!connectTask.IsCompleted) return;
            bool ok = connectTask.Status == TaskStatus.RanToCompletion;
            connectTask = null;
            if (ok)
            {
                peers.Add(new Peer { Id = ServerClientId, Socket = connecting.Client });
                connecting = null;
                return;
            }
            connecting.Dispose();
            connecting = null;
            nextTry = DateTime.UtcNow.AddSeconds(RetrySeconds);
            if (tries < ConnectTries) return;
            Debug.LogError($"[Netcode] No host on 127.0.0.1:{Port} after {tries} tries; giving up");
            Shutdown();
        }

        private void Welcomed(ulong id)
        {
            LocalClientId = id;
            IsConnectedClient = true;
            Debug.Log($"[Netcode] Connected to 127.0.0.1:{Port} as client {id}");
            OnClientConnectedCallback?.Invoke(id);
        }

        private void Drop(Peer p)
        {
            p.Socket.Close();
            peers.Remove(p);
            if (IsServer)
            {
                clientIds.Remove(p.Id);
                Debug.Log($"[Netcode] Client {p.Id} disconnected");
                OnClientDisconnectCallback?.Invoke(p.Id);
                return;
            }
            Debug.Log("[Netcode] Lost the host");
            bool was = IsConnectedClient;
            Shutdown();
            if (was) OnClientDisconnectCallback?.Invoke(LocalClientId);
        }

        internal void Send(string name, ulong clientId, byte[] payload)
        {
            foreach (var p in peers)
                if (IsServer ? p.Id == clientId : IsConnectedClient)
                    Write(p, name, clientId, payload);
        }

        private void Write(Peer p, string name, ulong target, byte[] payload)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(name);
            w.Write(LocalClientId);
            w.Write(target);
            w.Write(payload.Length);
            w.Write(payload);
            ms.Position = 0;
            w.Write((int)ms.Length - 4);
            try { p.Socket.Send(ms.ToArray()); }
            catch (SocketException) { }
        }

        // Reads whatever has arrived; false once the other side has closed.
        private bool Pump(Peer p)
        {
            try
            {
                while (p.Socket.Poll(0, SelectMode.SelectRead))
                {
                    int n = p.Socket.Receive(chunk);
                    if (n == 0) return false;
                    p.In.AddRange(new ArraySegment<byte>(chunk, 0, n));
                }
                return true;
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return false; }
        }

        private static bool NextFrame(Peer p, out string name, out ulong sender, out ulong target, out byte[] payload)
        {
            name = null; sender = target = 0; payload = null;
            if (p.In.Count < 4) return false;
            int len = BitConverter.ToInt32(p.In.GetRange(0, 4).ToArray(), 0);
            if (p.In.Count < 4 + len) return false;
            var r = new BinaryReader(new MemoryStream(p.In.GetRange(4, len).ToArray()));
            p.In.RemoveRange(0, 4 + len);
            name = r.ReadString();
            sender = r.ReadUInt64();
            target = r.ReadUInt64();
            payload = r.ReadBytes(r.ReadInt32());
            return true;
        }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        private readonly NetworkManager manager;
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager manager) { this.manager = manager; }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) { handlers[name] = callback; }

        /// <summary>The host sends to a client by id; a client can only send to the server.</summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            // The networkDelivery argument is ignored here, unlike Netcode, where it picks the
            // transport's delivery mode. Every message in this stub goes over the same TCP socket,
            // so it always arrives reliably and in order.
            manager.Send(messageName, clientId, messageStream.ToArray());
        }

        internal void Deliver(string name, ulong sender, byte[] payload)
        {
            if (handlers.TryGetValue(name, out var handler)) handler(sender, new FastBufferReader(payload));
        }
    }
}
