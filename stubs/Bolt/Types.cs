// Stand-in for Photon Bolt's base types: tokens, ids, entity state, entity behaviours, events and listeners.
// The project's own schema (states, events, prefab ids, listener classes) is written on top of these in src/.
using System;
using System.Collections.Generic;
using UdpKit;
using UnityEngine;

namespace Bolt
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public readonly ulong PackedValue;
        public NetworkId(ulong packedValue) { PackedValue = packedValue; }
        public bool Equals(NetworkId o) { return PackedValue == o.PackedValue; }
        public override bool Equals(object o) { return o is NetworkId n && Equals(n); }
        public override int GetHashCode() { return PackedValue.GetHashCode(); }
        public override string ToString() { return "[NetworkId " + (PackedValue >> 32) + "-" + (uint)PackedValue + "]"; }
    }

    public struct PrefabId
    {
        public readonly int Value;
        public PrefabId(int value) { Value = value; }
        public override string ToString() { return "[PrefabId " + Value + "]"; }
    }

    public enum BoltNetworkModes { None, Server, Client }

    [AttributeUsage(AttributeTargets.Class)]
    public class BoltGlobalBehaviourAttribute : Attribute
    {
        public BoltNetworkModes Mode { get; private set; }
        public BoltGlobalBehaviourAttribute() { Mode = BoltNetworkModes.None; }
        public BoltGlobalBehaviourAttribute(BoltNetworkModes mode) { Mode = mode; }
    }

    public delegate void AddCallback(Action callback);
    public delegate void PropertyCallback(IState state, string path, ArrayIndices indices);
    public delegate void PropertyCallbackSimple();
    public class ArrayIndices { }

    public interface IState
    {
        void AddCallback(string path, PropertyCallback callback);
        void AddCallback(string path, PropertyCallbackSimple callback);
        void SetTransforms(NetworkTransform transform, Transform simulate);
    }

    /// <summary>Handle for a replicated transform; SetTransforms binds it to the object it carries.</summary>
    public class NetworkTransform
    {
        internal Transform Bound;
        internal Vector3 SentPosition;
        internal Quaternion SentRotation;
    }

    /// <summary>A fixed-length replicated array; each element is a state property of its own ("Name[i]").</summary>
    public class NetworkArray<T>
    {
        readonly NetworkState state;
        readonly string name;
        public int Length { get; private set; }

        public NetworkArray(NetworkState state, string name, int length) { this.state = state; this.name = name; Length = length; }

        public T this[int index]
        {
            get { return state.Get<T>(Key(index)); }
            set { state.Set(Key(index), value); }
        }

        string Key(int index)
        {
            if (index < 0 || index >= Length) throw new IndexOutOfRangeException(name + "[" + index + "]");
            return name + "[" + index + "]";
        }
    }

    /// <summary>
    /// Replicated properties of one entity. The owner's changes are sent to every peer; callbacks run on every
    /// peer after the change is applied, never inside the setter.
    /// </summary>
    public abstract class NetworkState : IState
    {
        internal BoltEntity Entity;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly List<string> Dirty = new List<string>();
        readonly Dictionary<string, List<Delegate>> callbacks = new Dictionary<string, List<Delegate>>();
        internal NetworkTransform Tracked;

        protected internal T Get<T>(string name)
        {
            object v;
            if (!Values.TryGetValue(name, out v) || v == null) return default(T);
            if (v is NetworkId) return (T)(object)BoltNetwork.FindEntity((NetworkId)v);
            return (T)v;
        }

        protected internal void Set(string name, object value)
        {
            if (value is BoltEntity) value = ((BoltEntity)value).NetworkId;
            object old;
            if (Values.TryGetValue(name, out old) && Equals(old, value)) return;
            Values[name] = value;
            if (Entity != null && Entity.IsOwner && !Dirty.Contains(name)) Dirty.Add(name);
            Changed(name);
        }

        internal void Changed(string name)
        {
            List<Delegate> list;
            // Callbacks are looked up by the exact property name. A callback registered on an
            // array path such as "Name[]" is therefore never queued when element "Name[i]"
            // changes, unlike Bolt, which routes element changes to the "[]" path with their
            // ArrayIndices.
            if (callbacks.TryGetValue(name, out list)) foreach (var cb in list.ToArray()) BoltNetwork.QueueCallback(this, name, cb);
        }

        public void AddCallback(string path, PropertyCallback callback) { Add(path, callback); }
        public void AddCallback(string path, PropertyCallbackSimple callback) { Add(path, callback); }

        void Add(string path, Delegate callback)
        {
            List<Delegate> list;
            if (!callbacks.TryGetValue(path, out list)) callbacks[path] = list = new List<Delegate>();
            list.Add(callback);
        }

        public void SetTransforms(NetworkTransform transform, Transform simulate)
        {
            transform.Bound = simulate;
            transform.SentPosition = simulate.position;
            transform.SentRotation = simulate.rotation;
            Tracked = transform;
        }
    }

    /// <summary>Base of every script on a Bolt entity.</summary>
    public abstract class EntityBehaviour : MonoBehaviour
    {
        BoltEntity cached;
        public BoltEntity entity { get { return cached ? cached : (cached = GetComponent<BoltEntity>()); } }
        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void SimulateOwner() { }
    }

    public abstract class EntityBehaviour<TState> : EntityBehaviour where TState : IState
    {
        public TState state { get { return (TState)(object)entity.State; } }
    }

    /// <summary>A Bolt event: entity events target one entity, global events every listener.</summary>
    public abstract class Event
    {
        public BoltEntity Entity { get; protected internal set; }
        public void Send() { BoltNetwork.Raise(this); }
        protected internal virtual void Pack(UdpPacket packet) { }
        protected internal virtual void Unpack(UdpPacket packet) { }
        /// <summary>Calls the listener's OnEvent for this event when the listener handles it.</summary>
        protected internal abstract void Dispatch(object listener);
    }

    /// <summary>Bolt's global callbacks; a listener registers while it is enabled.</summary>
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        public void OnEnable() { BoltNetwork.Listeners.Add(this); }
        public void OnDisable() { BoltNetwork.Listeners.Remove(this); }

        public virtual void BoltStartBegin() { }
        public virtual void BoltStartDone() { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList) { }
        public virtual void SessionCreated(UdpSession session) { }
        public virtual void SessionConnected(UdpSession session, IProtocolToken token) { }
        public virtual void EntityAttached(BoltEntity entity) { }
        public virtual void EntityDetached(BoltEntity entity) { }
        public virtual void SceneLoadLocalBegin(string scene) { }
        public virtual void SceneLoadLocalDone(string scene) { }
        public virtual void SceneLoadRemoteDone(BoltConnection connection) { }
    }

    public class BoltException : Exception
    {
        public BoltException(string message) : base(message) { }
    }
}

/// <summary>The network identity of a replicated object.</summary>
public class BoltEntity : MonoBehaviour
{
    public Bolt.NetworkId NetworkId { get; internal set; }
    public Bolt.PrefabId PrefabId { get; internal set; }
    public bool IsOwner { get; internal set; }
    public Bolt.IProtocolToken AttachToken { get; internal set; }
    /// <summary>The connection this entity came from; null where it was created locally.</summary>
    public BoltConnection Controller { get; internal set; }
    internal Bolt.NetworkState State;
}

public class BoltConfig
{
    public int serverConnectionLimit = 4;
}

public class BoltRuntimeSettings
{
    public static readonly BoltRuntimeSettings instance = new BoltRuntimeSettings();
    public BoltConfig config = new BoltConfig();
    public BoltConfig GetConfigCopy() { return new BoltConfig { serverConnectionLimit = config.serverConnectionLimit }; }
}
