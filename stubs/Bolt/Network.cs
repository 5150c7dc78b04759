// Stand-in for Photon Bolt's networking (BoltNetwork, BoltLauncher, BoltMatchmaking, BoltConnection).
// Peers are processes on this machine talking over loopback TCP; the cloud's session list is stood in for by
// session files in a local folder. Settings (environment): BOLT_HOST (default 127.0.0.1), BOLT_PORT (default 0,
// any free port) and BOLT_SESSION_DIR (default <temp>/bolt-sessions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bolt;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BoltConnection
{
    internal readonly Socket Socket;
    internal readonly UdpEndPoint EndPoint;
    internal bool Accepted, Closed;
    readonly List<byte> inbox = new List<byte>();

    public IProtocolToken AcceptToken { get; internal set; }
    public IProtocolToken ConnectToken { get; internal set; }

    internal BoltConnection(Socket socket, UdpEndPoint endPoint) { Socket = socket; EndPoint = endPoint; socket.NoDelay = true; }

    internal void Send(byte[] data)
    {
        if (Closed) return;
        // Each message is sent as a length-prefixed frame over a TCP stream, so frames arrive
        // whole, in order and without loss; Bolt itself sends its packets over UDP.
        var frame = new byte[data.Length + 4];
        BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
        data.CopyTo(frame, 4);
        try { Socket.Send(frame); } catch (Exception) { Closed = true; }
    }

    internal List<byte[]> Receive()
    {
        var frames = new List<byte[]>();
        try
        {
            if (Socket.Poll(0, SelectMode.SelectRead) && Socket.Available == 0) Closed = true;
            while (!Closed && Socket.Available > 0)
            {
                var chunk = new byte[Socket.Available];
                inbox.AddRange(chunk.Take(Socket.Receive(chunk)));
            }
        }
        catch (Exception) { Closed = true; }
        while (inbox.Count >= 4)
        {
            int length = BitConverter.ToInt32(inbox.GetRange(0, 4).ToArray(), 0);
            if (inbox.Count < length + 4) break;
            frames.Add(inbox.GetRange(4, length).ToArray());
            inbox.RemoveRange(0, length + 4);
        }
        return frames;
    }

    internal void Close() { Closed = true; try { Socket.Shutdown(SocketShutdown.Both); } catch (Exception) { } Socket.Close(); }

    public override string ToString() { return "[Connection " + EndPoint + "]"; }
}

/// <summary>Drives the network from the frame loop; lives on the object that holds the global behaviours.</summary>
class BoltRunner : MonoBehaviour
{
    void Start() { StartCoroutine(AfterUpdates()); }
    void FixedUpdate() { BoltNetwork.Poll(true); }
    void Update() { BoltNetwork.Poll(false); }
    void OnDestroy() { BoltNetwork.Stopped(this); }

    /// Shutdown ends after every Update of the frame, so no entity script runs with Bolt half gone.
    System.Collections.IEnumerator AfterUpdates()
    {
        while (true)
        {
            yield return null;
            BoltNetwork.FinishShutdown();
        }
    }
}

public static class BoltLauncher
{
    public static void StartServer(BoltConfig config) { BoltNetwork.Start(BoltNetworkModes.Server, config); }
    public static void StartClient() { BoltNetwork.Start(BoltNetworkModes.Client, BoltRuntimeSettings.instance.GetConfigCopy()); }
    public static void Shutdown() { BoltNetwork.Shutdown(); }
}

public static class BoltNetwork
{
    enum Msg { ConnectRequest, Accept, Refuse, Create, Destroy, State, Transform, Event, LoadScene, SceneLoaded, Time }

    internal static readonly List<GlobalEventListenerBase> Listeners = new List<GlobalEventListenerBase>();
    static readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();
    static readonly List<Type> tokenTypes = new List<Type>();
    static readonly Dictionary<Type, Type> stateTypes = new Dictionary<Type, Type>();
    static readonly Dictionary<NetworkId, BoltEntity> entities = new Dictionary<NetworkId, BoltEntity>();
    static readonly List<BoltEntity> entityList = new List<BoltEntity>();
    static readonly List<Action> pending = new List<Action>();
    static readonly List<Action> doneCallbacks = new List<Action>();
    static readonly List<BoltConnection> clients = new List<BoltConnection>();

    static BoltRunner runner;
    static BoltNetworkModes mode;
    static BoltConfig config;
    static TcpListener listener;
    static BoltConnection server;
    static UdpSession joinSession;
    static IProtocolToken joinToken;
    static bool started, shuttingDown, exitHooked;
    static int peerIndex, nextPeerIndex, sceneLoadedFrame;
    static uint entityCounter;
    static float serverTime, serverTimeAt, shutdownAt;
    static string loadingScene, currentScene, sessionSignature;
    static DateTime sessionWritten;

    static string Host { get { return Environment.GetEnvironmentVariable("BOLT_HOST") ?? "127.0.0.1"; } }
    static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("BOLT_PORT") ?? "0"); } }
    static string SessionDir
    {
        get { return Environment.GetEnvironmentVariable("BOLT_SESSION_DIR") ?? Path.Combine(Path.GetTempPath(), "bolt-sessions"); }
    }

    public static bool IsRunning { get { return runner; } }
    public static bool IsServer { get { return IsRunning && mode == BoltNetworkModes.Server; } }
    public static bool IsClient { get { return IsRunning && mode == BoltNetworkModes.Client; } }
    public static float ServerTime { get { return IsServer ? Time.time : serverTime + (Time.time - serverTimeAt); } }
    public static Map<Guid, UdpSession> SessionList { get; private set; } = new Map<Guid, UdpSession>();
    internal static UdpSession CurrentSession;
    public static IEnumerable<BoltEntity> Entities { get { return entityList.Where(e => e).ToList(); } }

    /// <summary>Registers the prefab that BoltNetwork.Instantiate creates for an id (the start program does this).</summary>
    public static void RegisterPrefab(PrefabId id, GameObject prefab) { prefabs[id.Value] = prefab; }

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        if (!tokenTypes.Contains(typeof(T))) tokenTypes.Add(typeof(T));
    }

    internal static void WriteToken(UdpPacket packet, IProtocolToken token)
    {
        int index = token == null ? -1 : tokenTypes.IndexOf(token.GetType());
        if (token != null && index < 0) throw new BoltException("Token class " + token.GetType().Name + " is not registered");
        packet.WriteInt(index);
        if (token != null) token.Write(packet);
    }

    internal static IProtocolToken ReadToken(UdpPacket packet)
    {
        int index = packet.ReadInt();
        if (index < 0) return null;
        if (index >= tokenTypes.Count) throw new BoltException("Unknown token class " + index);
        var token = (IProtocolToken)Activator.CreateInstance(tokenTypes[index]);
        token.Read(packet);
        return token;
    }

    // ---- start and stop

    internal static void Start(BoltNetworkModes inMode, BoltConfig inConfig)
    {
        if (IsRunning) throw new BoltException("Bolt is already running");
        mode = inMode;
        config = inConfig;
        started = shuttingDown = false;
        peerIndex = inMode == BoltNetworkModes.Server ? 1 : 0;
        nextPeerIndex = 2;
        entityCounter = 0;
        sceneLoadedFrame = -1;
        loadingScene = currentScene = sessionSignature = null;
        CurrentSession = joinSession = null;
        SessionList = new Map<Guid, UdpSession>();
        if (inMode == BoltNetworkModes.Server)
        {
            listener = new TcpListener(IPAddress.Parse(Host), Port);
            listener.Start();
        }
        if (!exitHooked)
        {
            exitHooked = true;
            SceneManager.sceneLoaded += (scene, loadMode) => { if (scene.name == loadingScene) sceneLoadedFrame = Time.frameCount; };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteSession();
        }
        var go = new GameObject("BoltRunner");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<BoltRunner>();
        pending.Add(() =>
        {
            var globals = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => new { t, a = (BoltGlobalBehaviourAttribute)Attribute.GetCustomAttribute(t, typeof(BoltGlobalBehaviourAttribute)) })
                .Where(x => x.a != null && (x.a.Mode == BoltNetworkModes.None || x.a.Mode == mode)).OrderBy(x => x.t.FullName);
            foreach (var g in globals) go.AddComponent(g.t);
            Each(l => l.BoltStartBegin());
            started = true;
            Each(l => l.BoltStartDone());
        });
    }

    public static void Shutdown()
    {
        if (!IsRunning) throw new BoltException("Bolt is not running");
        if (shuttingDown) return;
        shuttingDown = true;
        // Like a network stack flushing its goodbyes, shutdown finishes a moment later.
        shutdownAt = Time.time + 0.5f;
        Each(l => l.BoltShutdownBegin(cb => doneCallbacks.Add(cb)));
    }

    static void CompleteShutdown()
    {
        var wasServer = IsServer;
        CloseSockets();
        if (wasServer) DeleteSession();
        foreach (var e in entityList.ToArray()) Detach(e);
        var go = runner.gameObject;
        runner = null;
        UnityEngine.Object.Destroy(go);
        var callbacks = doneCallbacks.ToArray();
        doneCallbacks.Clear();
        foreach (var cb in callbacks) Try(cb);
    }

    internal static void Stopped(BoltRunner stopped)
    {
        if (runner != stopped && runner) return;
        CloseSockets();
        DeleteSession();
        runner = null;
        entities.Clear();
        entityList.Clear();
        pending.Clear();
        doneCallbacks.Clear();
    }

    static void CloseSockets()
    {
        if (listener != null) listener.Stop();
        listener = null;
        foreach (var c in clients) c.Close();
        clients.Clear();
        if (server != null) server.Close();
        server = null;
    }

    // ---- sessions (the cloud's session list stood in for by files in SessionDir)

    internal static void CreateSession(string name, IProtocolToken token)
    {
        if (!IsServer) { Debug.LogError("Only the server can create a session"); return; }
        var ep = (IPEndPoint)listener.LocalEndpoint;
        var session = new UdpSession { Id = Guid.NewGuid(), HostName = name, ConnectionsMax = config.serverConnectionLimit, Token = token };
        session.EndPoint = new UdpEndPoint(ep.Address.ToString(), ep.Port);
        CurrentSession = session;
        WriteSession();
        pending.Add(() => Each(l => l.SessionCreated(session)));
    }

    internal static void UpdateSession(IProtocolToken token)
    {
        if (!IsServer || CurrentSession == null) return;
        CurrentSession.Token = token;
        WriteSession();
    }

    static string SessionFile { get { return Path.Combine(SessionDir, CurrentSession.Id + ".session"); } }

    static void WriteSession()
    {
        CurrentSession.ConnectionsCurrent = clients.Count(c => c.Accepted);
        Directory.CreateDirectory(SessionDir);
        File.WriteAllBytes(SessionFile + ".tmp", CurrentSession.Serialize());
        File.Move(SessionFile + ".tmp", SessionFile, true);
        sessionWritten = DateTime.UtcNow;
    }

    static void DeleteSession()
    {
        try { if (mode == BoltNetworkModes.Server && CurrentSession != null) File.Delete(SessionFile); } catch (IOException) { }
    }

    static void ReadSessions()
    {
        var list = new List<UdpSession>();
        var signature = "";
        if (Directory.Exists(SessionDir))
            foreach (var file in Directory.GetFiles(SessionDir, "*.session").OrderBy(f => f))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddSeconds(-5)) continue;
                    var data = File.ReadAllBytes(file);
                    list.Add(UdpSession.Deserialize(data));
                    signature += Convert.ToBase64String(data) + ";";
                }
                catch (Exception) { }
            }
        if (signature == sessionSignature) return;
        sessionSignature = signature;
        var map = new Map<Guid, UdpSession>();
        foreach (var s in list) map[s.Id] = s;
        SessionList = map;
        Each(l => l.SessionListUpdated(map));
    }

    internal static void JoinSession(UdpSession session, IProtocolToken token)
    {
        if (!IsClient || server != null) { Debug.LogError("JoinSession needs a running client that is not connected"); return; }
        joinSession = CurrentSession = session;
        joinToken = token;
        try
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(session.EndPoint.Address, session.EndPoint.Port);
            server = new BoltConnection(socket, session.EndPoint);
        }
        catch (SocketException)
        {
            pending.Add(() => Each(l => l.ConnectRefused(session.EndPoint, null)));
            return;
        }
        var p = Message(Msg.ConnectRequest);
        WriteToken(p, token);
        server.Send(p.ToArray());
    }

    // ---- connections

    public static void Accept(UdpEndPoint endpoint, IProtocolToken token)
    {
        var conn = clients.FirstOrDefault(c => !c.Accepted && c.EndPoint.Equals(endpoint));
        if (conn == null) { Debug.LogError("No pending connection from " + endpoint); return; }
        conn.Accepted = true;
        conn.AcceptToken = token;
        var p = Message(Msg.Accept);
        p.WriteInt(nextPeerIndex++);
        p.WriteFloat(ServerTime);
        WriteToken(p, token);
        p.WriteString(currentScene ?? "");
        conn.Send(p.ToArray());
        foreach (var e in Entities) conn.Send(CreateMessage(e));
        if (CurrentSession != null) WriteSession();
        pending.Add(() => Each(l => l.Connected(conn)));
    }

    public static void Refuse(UdpEndPoint endpoint, IProtocolToken token)
    {
        var conn = clients.FirstOrDefault(c => !c.Accepted && c.EndPoint.Equals(endpoint));
        if (conn == null) { Debug.LogError("No pending connection from " + endpoint); return; }
        var p = Message(Msg.Refuse);
        WriteToken(p, token);
        conn.Send(p.ToArray());
        clients.Remove(conn);
        conn.Close();
    }

    static void Dropped(BoltConnection conn)
    {
        if (conn == server)
        {
            server = null;
            if (conn.Accepted) Each(l => l.Disconnected(conn));
            return;
        }
        clients.Remove(conn);
        if (!conn.Accepted) return;
        foreach (var e in entityList.Where(e => e.Controller == conn).ToArray())
        {
            SendOthers(DestroyMessage(e), conn);
            Detach(e);
        }
        if (CurrentSession != null) WriteSession();
        Each(l => l.Disconnected(conn));
    }

    // ---- scenes

    public static void LoadScene(string scene)
    {
        if (!IsServer) { Debug.LogError("Only the server can load a scene"); return; }
        var p = Message(Msg.LoadScene);
        p.WriteString(scene);
        SendOthers(p.ToArray(), null);
        BeginSceneLoad(scene);
    }

    static void BeginSceneLoad(string scene)
    {
        currentScene = loadingScene = scene;
        sceneLoadedFrame = -1;
        Each(l => l.SceneLoadLocalBegin(scene));
        SceneManager.LoadScene(scene);
    }

    // ---- entities

    public static BoltEntity Instantiate(PrefabId prefabId) { return Instantiate(prefabId, null); }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token)
    {
        var prefab = Prefab(prefabId);
        return Instantiate(prefabId, token, prefab.transform.position, prefab.transform.rotation);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        if (!IsRunning) throw new BoltException("Bolt is not running");
        var id = new NetworkId(((ulong)peerIndex << 32) | ++entityCounter);
        var entity = Spawn(id, prefabId, token, position, rotation, null, null);
        SendOthers(CreateMessage(entity), null);
        entity.State.Dirty.Clear();
        return entity;
    }

    static GameObject Prefab(PrefabId prefabId)
    {
        GameObject prefab;
        if (!prefabs.TryGetValue(prefabId.Value, out prefab)) throw new BoltException("No prefab registered for " + prefabId);
        return prefab;
    }

    static BoltEntity Spawn(NetworkId id, PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation,
        BoltConnection source, UdpPacket snapshot)
    {
        var go = UnityEngine.Object.Instantiate(Prefab(prefabId), position, rotation);
        UnityEngine.Object.DontDestroyOnLoad(go);
        var entity = go.GetComponent<BoltEntity>();
        if (!entity) entity = go.AddComponent<BoltEntity>();
        entity.NetworkId = id;
        entity.PrefabId = prefabId;
        // In this stub an entity's Controller is simply the connection its create message arrived
        // on, and the owner's own copy has none. Bolt instead sets control explicitly, through
        // AssignControl or TakeControl.
        entity.IsOwner = source == null;
        entity.AttachToken = token;
        entity.Controller = source;
        entity.State = NewState(go);
        entity.State.Entity = entity;
        if (snapshot != null) ReadValues(snapshot, entity.State);
        entities[id] = entity;
        entityList.Add(entity);
        foreach (var b in go.GetComponents<EntityBehaviour>()) Try(b.Attached);
        Each(l => l.EntityAttached(entity));
        return entity;
    }

    static NetworkState NewState(GameObject go)
    {
        foreach (var b in go.GetComponents<EntityBehaviour>())
            for (var t = b.GetType(); t != null; t = t.BaseType)
            {
                if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(EntityBehaviour<>)) continue;
                var stateInterface = t.GetGenericArguments()[0];
                Type impl;
                if (!stateTypes.TryGetValue(stateInterface, out impl))
                    stateTypes[stateInterface] = impl = stateInterface.Assembly.GetTypes().First(x => !x.IsAbstract
                        && stateInterface.IsAssignableFrom(x) && typeof(NetworkState).IsAssignableFrom(x));
                return (NetworkState)Activator.CreateInstance(impl, true);
            }
        throw new BoltException("Entity " + go.name + " has no EntityBehaviour with a state");
    }

    public static BoltEntity FindEntity(NetworkId id)
    {
        BoltEntity entity;
        return entities.TryGetValue(id, out entity) && entity ? entity : null;
    }

    /// <summary>Only the owner destroys an entity; it ends on every peer.</summary>
    public static void Destroy(GameObject gameObject)
    {
        var entity = gameObject ? gameObject.GetComponent<BoltEntity>() : null;
        if (!entity || !entities.ContainsKey(entity.NetworkId)) return;
        if (!entity.IsOwner) { Debug.LogWarning("Only the owner can destroy " + entity.name); return; }
        SendOthers(DestroyMessage(entity), null);
        Detach(entity);
    }

    static void Detach(BoltEntity entity)
    {
        if (!entities.Remove(entity.NetworkId)) return;
        entityList.Remove(entity);
        foreach (var b in entity.GetComponents<EntityBehaviour>()) Try(b.Detached);
        Each(l => l.EntityDetached(entity));
        UnityEngine.Object.Destroy(entity.gameObject);
    }

    // ---- events and state callbacks

    internal static void Raise(Bolt.Event evnt)
    {
        if (!IsRunning) { Debug.LogError("Bolt is not running: event " + evnt.GetType().Name + " dropped"); return; }
        if (evnt.Entity != null && !FindEntity(evnt.Entity.NetworkId)) return;
        var p = Message(Msg.Event);
        p.WriteString(evnt.GetType().AssemblyQualifiedName);
        p.WriteULong(evnt.Entity != null ? evnt.Entity.NetworkId.PackedValue : 0);
        evnt.Pack(p);
        // Each raised event goes to every other peer and is also dispatched locally on the next
        // Poll, whatever target it names. Bolt delivers an event only to the targets chosen when
        // the event was created.
        SendOthers(p.ToArray(), null);
        pending.Add(() => Dispatch(evnt));
    }

    static void Dispatch(Bolt.Event evnt)
    {
        if (evnt.Entity == null) { Each(l => evnt.Dispatch(l)); return; }
        if (!evnt.Entity) return;
        foreach (var b in evnt.Entity.GetComponents<MonoBehaviour>()) Try(() => evnt.Dispatch(b));
    }

    internal static void QueueCallback(NetworkState state, string path, Delegate callback)
    {
        pending.Add(() =>
        {
            if (!state.Entity) return;
            if (callback is PropertyCallback) ((PropertyCallback)callback)(state, path, null);
            else ((PropertyCallbackSimple)callback)();
        });
    }

    // ---- the frame's network work

    internal static void Poll(bool fixedStep)
    {
        if (!IsRunning) return;
        while (listener != null && listener.Pending())
        {
            var socket = listener.AcceptSocket();
            var ep = (IPEndPoint)socket.RemoteEndPoint;
            clients.Add(new BoltConnection(socket, new UdpEndPoint(ep.Address.ToString(), ep.Port)));
        }
        foreach (var conn in clients.Concat(server != null ? new[] { server } : new BoltConnection[0]).ToArray())
        {
            foreach (var frame in conn.Receive()) Try(() => Handle(conn, frame));
            if (conn.Closed) Dropped(conn);
        }
        if (fixedStep)
            foreach (var e in Entities.Where(e => e.IsOwner))
                foreach (var b in e.GetComponents<EntityBehaviour>()) Try(b.SimulateOwner);
        var batch = pending.ToArray();
        pending.Clear();
        foreach (var action in batch) Try(action);
        Flush();
        if (!IsRunning) return;
        if (IsServer && fixedStep)
        {
            var p = Message(Msg.Time);
            p.WriteFloat(ServerTime);
            SendOthers(p.ToArray(), null);
        }
        if (IsServer && CurrentSession != null && DateTime.UtcNow - sessionWritten > TimeSpan.FromSeconds(1)) WriteSession();
        if (IsClient && started && server == null && Time.frameCount % 10 == 0) ReadSessions();
        if (fixedStep) return;
        if (loadingScene != null && sceneLoadedFrame >= 0 && Time.frameCount > sceneLoadedFrame)
        {
            var scene = loadingScene;
            loadingScene = null;
            Each(l => l.SceneLoadLocalDone(scene));
            if (server != null)
            {
                var p = Message(Msg.SceneLoaded);
                server.Send(p.ToArray());
            }
        }
    }

    internal static void FinishShutdown()
    {
        if (IsRunning && shuttingDown && Time.time >= shutdownAt) CompleteShutdown();
    }

    /// <summary>Sends what the owned entities changed: dirty state values and moved transforms.</summary>
    static void Flush()
    {
        foreach (var e in Entities.Where(e => e.IsOwner))
        {
            var state = e.State;
            // Changed state goes out on every Update and FixedUpdate that finds it dirty, as its
            // own reliable message. Bolt packs state into packets at the send rate set in its
            // config.
            if (state.Dirty.Count > 0)
            {
                var p = Message(Msg.State);
                p.WriteULong(e.NetworkId.PackedValue);
                WriteValues(p, state, state.Dirty);
                state.Dirty.Clear();
                SendOthers(p.ToArray(), null);
            }
            var nt = state.Tracked;
            if (nt != null && nt.Bound && (nt.Bound.position != nt.SentPosition || nt.Bound.rotation != nt.SentRotation))
            {
                nt.SentPosition = nt.Bound.position;
                nt.SentRotation = nt.Bound.rotation;
                var p = Message(Msg.Transform);
                p.WriteULong(e.NetworkId.PackedValue);
                WriteVector(p, nt.SentPosition);
                WriteQuaternion(p, nt.SentRotation);
                SendOthers(p.ToArray(), null);
            }
        }
    }

    /// <summary>The server sends to every accepted client but the one a message came from; a client to the server.</summary>
    static void SendOthers(byte[] data, BoltConnection except)
    {
        if (server != null && server.Accepted) server.Send(data);
        foreach (var c in clients.Where(c => c.Accepted && c != except).ToArray()) c.Send(data);
    }

    static void Handle(BoltConnection conn, byte[] frame)
    {
        var p = new UdpPacket(frame);
        var msg = (Msg)p.ReadInt();
        if (!conn.Accepted && msg != Msg.ConnectRequest && msg != Msg.Accept && msg != Msg.Refuse) return;
        BoltEntity entity;
        switch (msg)
        {
            case Msg.ConnectRequest:
                conn.ConnectToken = ReadToken(p);
                if (clients.Count(c => c.Accepted) >= config.serverConnectionLimit) Refuse(conn.EndPoint, null);
                else Each(l => l.ConnectRequest(conn.EndPoint, conn.ConnectToken));
                return;
            case Msg.Accept:
                conn.Accepted = true;
                peerIndex = p.ReadInt();
                serverTime = p.ReadFloat();
                serverTimeAt = Time.time;
                conn.AcceptToken = ReadToken(p);
                var scene = p.ReadString();
                Each(l => l.SessionConnected(joinSession, joinToken));
                Each(l => l.Connected(conn));
                if (scene != "") BeginSceneLoad(scene);
                return;
            case Msg.Refuse:
                var refuseToken = ReadToken(p);
                server = null;
                conn.Close();
                Each(l => l.ConnectRefused(conn.EndPoint, refuseToken));
                return;
            case Msg.Create:
                var id = new NetworkId(p.ReadULong());
                var prefabId = new PrefabId(p.ReadInt());
                var token = ReadToken(p);
                var position = ReadVector(p);
                var rotation = ReadQuaternion(p);
                if (FindEntity(id)) return;
                Spawn(id, prefabId, token, position, rotation, conn, p);
                break;
            case Msg.Destroy:
                entity = FindEntity(new NetworkId(p.ReadULong()));
                if (entity) Detach(entity);
                break;
            case Msg.State:
                entity = FindEntity(new NetworkId(p.ReadULong()));
                if (!entity) return;
                ReadValues(p, entity.State);
                break;
            case Msg.Transform:
                entity = FindEntity(new NetworkId(p.ReadULong()));
                if (!entity) return;
                var nt = entity.State.Tracked;
                var pos = ReadVector(p);
                var rot = ReadQuaternion(p);
                // The received position and rotation are applied at once, with no interpolation.
                // Bolt smooths the transforms of entities it does not own.
                if (nt != null && nt.Bound) { nt.Bound.position = pos; nt.Bound.rotation = rot; }
                break;
            case Msg.Event:
                var type = Type.GetType(p.ReadString());
                var target = p.ReadULong();
                var evnt = (Bolt.Event)Activator.CreateInstance(type, true);
                if (target != 0)
                {
                    evnt.Entity = FindEntity(new NetworkId(target));
                    if (!evnt.Entity) return;
                }
                evnt.Unpack(p);
                pending.Add(() => Dispatch(evnt));
                break;
            case Msg.LoadScene:
                BeginSceneLoad(p.ReadString());
                return;
            case Msg.SceneLoaded:
                Each(l => l.SceneLoadRemoteDone(conn));
                return;
            case Msg.Time:
                serverTime = p.ReadFloat();
                serverTimeAt = Time.time;
                return;
        }
        // The server passes what a client sent on to the other clients.
        if (IsServer) SendOthers(frame, conn);
    }

    static UdpPacket Message(Msg msg)
    {
        var p = new UdpPacket();
        p.WriteInt((int)msg);
        return p;
    }

    static byte[] CreateMessage(BoltEntity entity)
    {
        var p = Message(Msg.Create);
        p.WriteULong(entity.NetworkId.PackedValue);
        p.WriteInt(entity.PrefabId.Value);
        WriteToken(p, entity.AttachToken);
        WriteVector(p, entity.transform.position);
        WriteQuaternion(p, entity.transform.rotation);
        WriteValues(p, entity.State, entity.State.Values.Keys.ToList());
        return p.ToArray();
    }

    static byte[] DestroyMessage(BoltEntity entity)
    {
        var p = Message(Msg.Destroy);
        p.WriteULong(entity.NetworkId.PackedValue);
        return p.ToArray();
    }

    // ---- values

    static void WriteValues(UdpPacket p, NetworkState state, List<string> names)
    {
        p.WriteInt(names.Count);
        foreach (var name in names)
        {
            p.WriteString(name);
            object v = state.Values[name];
            if (v == null) p.WriteInt(0);
            else if (v is int) { p.WriteInt(1); p.WriteInt((int)v); }
            else if (v is float) { p.WriteInt(2); p.WriteFloat((float)v); }
            else if (v is bool) { p.WriteInt(3); p.WriteBool((bool)v); }
            else if (v is NetworkId) { p.WriteInt(4); p.WriteULong(((NetworkId)v).PackedValue); }
            else if (v is Vector2) { var v2 = (Vector2)v; p.WriteInt(5); p.WriteFloat(v2.x); p.WriteFloat(v2.y); }
            else if (v is Color) { var c = (Color)v; p.WriteInt(6); p.WriteFloat(c.r); p.WriteFloat(c.g); p.WriteFloat(c.b); p.WriteFloat(c.a); }
            else throw new BoltException("State value of type " + v.GetType().Name + " cannot be sent");
        }
    }

    /// <summary>Applies received values; the state's callbacks are queued for after the whole message.</summary>
    static void ReadValues(UdpPacket p, NetworkState state)
    {
        int count = p.ReadInt();
        for (int i = 0; i < count; i++)
        {
            var name = p.ReadString();
            object v = null;
            switch (p.ReadInt())
            {
                case 1: v = p.ReadInt(); break;
                case 2: v = p.ReadFloat(); break;
                case 3: v = p.ReadBool(); break;
                case 4: v = new NetworkId(p.ReadULong()); break;
                case 5: v = new Vector2(p.ReadFloat(), p.ReadFloat()); break;
                case 6: v = new Color(p.ReadFloat(), p.ReadFloat(), p.ReadFloat(), p.ReadFloat()); break;
            }
            state.Values[name] = v;
            state.Changed(name);
        }
    }

    static void WriteVector(UdpPacket p, Vector3 v) { p.WriteFloat(v.x); p.WriteFloat(v.y); p.WriteFloat(v.z); }
    static Vector3 ReadVector(UdpPacket p) { return new Vector3(p.ReadFloat(), p.ReadFloat(), p.ReadFloat()); }
    static void WriteQuaternion(UdpPacket p, Quaternion q) { p.WriteFloat(q.x); p.WriteFloat(q.y); p.WriteFloat(q.z); p.WriteFloat(q.w); }
    static Quaternion ReadQuaternion(UdpPacket p) { return new Quaternion(p.ReadFloat(), p.ReadFloat(), p.ReadFloat(), p.ReadFloat()); }

    // ---- helpers

    static void Each(Action<GlobalEventListenerBase> call)
    {
        foreach (var l in Listeners.ToArray()) if (l) Try(() => call(l));
    }

    static void Try(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }
}

namespace Bolt.Matchmaking
{
    public static class BoltMatchmaking
    {
        public static UdpSession CurrentSession { get { return BoltNetwork.CurrentSession; } }
        public static void CreateSession(string sessionID, IProtocolToken token) { BoltNetwork.CreateSession(sessionID, token); }
        public static void UpdateSession(IProtocolToken token) { BoltNetwork.UpdateSession(token); }
        public static void JoinSession(UdpSession session, IProtocolToken token) { BoltNetwork.JoinSession(session, token); }
    }
}
