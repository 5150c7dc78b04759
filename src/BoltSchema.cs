using Bolt;
using UdpKit;
using UnityEngine;

// The project's Bolt schema: prefab ids, entity states, events and the listener bases the scripts derive from.
// In the Unity project Bolt generates this from the project's state, event and prefab assets; here it is written
// once by hand on top of the Bolt stand-in's base types.

public static class BoltPrefabs
{
    public static readonly PrefabId Player = new PrefabId(1);
    public static readonly PrefabId Submarine = new PrefabId(2);
    public static readonly PrefabId Net = new PrefabId(3);
    public static readonly PrefabId Torpedo = new PrefabId(4);
    public static readonly PrefabId Fish = new PrefabId(5);
    public static readonly PrefabId MatchController = new PrefabId(6);
    public static readonly PrefabId SharkAI = new PrefabId(7);
}

//
// States
//

public interface IPlayerState : IState
{
    int Score { get; set; }
    int Treasure { get; set; }
    bool Ready { get; set; }
    BoltEntity Submarine { get; set; }
    BoltEntity Net { get; set; }
}

public interface ISubmarineState : IState
{
    NetworkTransform Transform { get; }
    bool IsStunned { get; set; }
    bool IsAccelerating { get; set; }
    Color Color { get; set; }
}

public interface INetState : IState
{
    /// Ring buffer of net points; NetEntity's comments speak of 32 slots.
    NetworkArray<Vector2> Points { get; }
    int PointCount { get; set; }
    int BaseIndex { get; set; }
}

public interface IFishState : IState
{
    NetworkTransform Transform { get; }
}

public interface ISharkState : IState
{
}

public interface ITorpedoState : IState
{
    NetworkTransform Transform { get; }
}

public interface IMatchState : IState
{
    float StateTime { get; set; }
    int RoundState { get; set; }
    int RoundNumber { get; set; }
}

class PlayerState : NetworkState, IPlayerState
{
    public int Score { get { return Get<int>("Score"); } set { Set("Score", value); } }
    public int Treasure { get { return Get<int>("Treasure"); } set { Set("Treasure", value); } }
    public bool Ready { get { return Get<bool>("Ready"); } set { Set("Ready", value); } }
    public BoltEntity Submarine { get { return Get<BoltEntity>("Submarine"); } set { Set("Submarine", value); } }
    public BoltEntity Net { get { return Get<BoltEntity>("Net"); } set { Set("Net", value); } }
}

class SubmarineState : NetworkState, ISubmarineState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
    public bool IsStunned { get { return Get<bool>("IsStunned"); } set { Set("IsStunned", value); } }
    public bool IsAccelerating { get { return Get<bool>("IsAccelerating"); } set { Set("IsAccelerating", value); } }
    public Color Color { get { return Get<Color>("Color"); } set { Set("Color", value); } }
}

class NetState : NetworkState, INetState
{
    public NetworkArray<Vector2> Points { get; private set; }
    public int PointCount { get { return Get<int>("PointCount"); } set { Set("PointCount", value); } }
    public int BaseIndex { get { return Get<int>("BaseIndex"); } set { Set("BaseIndex", value); } }

    public NetState()
    {
        Points = new NetworkArray<Vector2>(this, "Points", 32);
    }
}

class FishState : NetworkState, IFishState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

class SharkAIState : NetworkState, ISharkState
{
}

class TorpedoState : NetworkState, ITorpedoState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

class MatchState : NetworkState, IMatchState
{
    public float StateTime { get { return Get<float>("StateTime"); } set { Set("StateTime", value); } }
    public int RoundState { get { return Get<int>("RoundState"); } set { Set("RoundState", value); } }
    public int RoundNumber { get { return Get<int>("RoundNumber"); } set { Set("RoundNumber", value); } }
}

//
// Entity events
//

public interface IFishCaptureEventListener { void OnEvent(FishCaptureEvent evnt); }
public interface INetClearEventListener { void OnEvent(NetClearEvent evnt); }
public interface IFlashColorEventListener { void OnEvent(FlashColorEvent evnt); }
public interface IPlayerStunEventListener { void OnEvent(PlayerStunEvent evnt); }

public class FishCaptureEvent : Bolt.Event
{
    public static FishCaptureEvent Create(BoltEntity entity) { return new FishCaptureEvent { Entity = entity }; }
    protected override void Dispatch(object listener) { (listener as IFishCaptureEventListener)?.OnEvent(this); }
}

public class NetClearEvent : Bolt.Event
{
    public static NetClearEvent Create(BoltEntity entity) { return new NetClearEvent { Entity = entity }; }
    protected override void Dispatch(object listener) { (listener as INetClearEventListener)?.OnEvent(this); }
}

public class FlashColorEvent : Bolt.Event
{
    public Color FlashColor { get; set; }
    public static FlashColorEvent Create(BoltEntity entity) { return new FlashColorEvent { Entity = entity }; }
    protected override void Dispatch(object listener) { (listener as IFlashColorEventListener)?.OnEvent(this); }

    protected override void Pack(UdpPacket packet)
    {
        packet.WriteFloat(FlashColor.r);
        packet.WriteFloat(FlashColor.g);
        packet.WriteFloat(FlashColor.b);
        packet.WriteFloat(FlashColor.a);
    }

    protected override void Unpack(UdpPacket packet)
    {
        FlashColor = new Color(packet.ReadFloat(), packet.ReadFloat(), packet.ReadFloat(), packet.ReadFloat());
    }
}

public class PlayerStunEvent : Bolt.Event
{
    public static PlayerStunEvent Create(BoltEntity entity) { return new PlayerStunEvent { Entity = entity }; }
    protected override void Dispatch(object listener) { (listener as IPlayerStunEventListener)?.OnEvent(this); }
}

//
// Global events
//

public interface IPowerupSpawnEventListener { void OnEvent(PowerupSpawnEvent evnt); }
public interface IPowerupPickupEventListener { void OnEvent(PowerupPickupEvent evnt); }
public interface ITreasureSpawnEventListener { void OnEvent(TreasureSpawnEvent evnt); }
public interface ITreasurePickupEventListener { void OnEvent(TreasurePickupEvent evnt); }

/// Fields shared by the powerup and treasure spawn events.
public abstract class SpawnEvent : Bolt.Event
{
    public int ID { get; set; }
    public int PrefabIndex { get; set; }
    public Vector3 Position { get; set; }

    protected override void Pack(UdpPacket packet)
    {
        packet.WriteInt(ID);
        packet.WriteInt(PrefabIndex);
        packet.WriteFloat(Position.x);
        packet.WriteFloat(Position.y);
        packet.WriteFloat(Position.z);
    }

    protected override void Unpack(UdpPacket packet)
    {
        ID = packet.ReadInt();
        PrefabIndex = packet.ReadInt();
        Position = new Vector3(packet.ReadFloat(), packet.ReadFloat(), packet.ReadFloat());
    }
}

/// Fields shared by the powerup and treasure pickup events.
public abstract class PickupEvent : Bolt.Event
{
    public int ID { get; set; }
    public NetworkId PickedUpBy { get; set; }

    protected override void Pack(UdpPacket packet)
    {
        packet.WriteInt(ID);
        packet.WriteULong(PickedUpBy.PackedValue);
    }

    protected override void Unpack(UdpPacket packet)
    {
        ID = packet.ReadInt();
        PickedUpBy = new NetworkId(packet.ReadULong());
    }
}

public class PowerupSpawnEvent : SpawnEvent
{
    public int SpawnPointIdx { get; set; }
    public static PowerupSpawnEvent Create() { return new PowerupSpawnEvent(); }
    protected override void Dispatch(object listener) { (listener as IPowerupSpawnEventListener)?.OnEvent(this); }

    protected override void Pack(UdpPacket packet)
    {
        base.Pack(packet);
        packet.WriteInt(SpawnPointIdx);
    }

    protected override void Unpack(UdpPacket packet)
    {
        base.Unpack(packet);
        SpawnPointIdx = packet.ReadInt();
    }
}

public class PowerupPickupEvent : PickupEvent
{
    public static PowerupPickupEvent Create() { return new PowerupPickupEvent(); }
    protected override void Dispatch(object listener) { (listener as IPowerupPickupEventListener)?.OnEvent(this); }
}

public class TreasureSpawnEvent : SpawnEvent
{
    public static TreasureSpawnEvent Create() { return new TreasureSpawnEvent(); }
    protected override void Dispatch(object listener) { (listener as ITreasureSpawnEventListener)?.OnEvent(this); }
}

public class TreasurePickupEvent : PickupEvent
{
    public static TreasurePickupEvent Create() { return new TreasurePickupEvent(); }
    protected override void Dispatch(object listener) { (listener as ITreasurePickupEventListener)?.OnEvent(this); }
}

//
// Listener bases
//

namespace Bolt
{
    public abstract class GlobalEventListener : GlobalEventListenerBase, IPowerupSpawnEventListener, IPowerupPickupEventListener,
        ITreasureSpawnEventListener, ITreasurePickupEventListener
    {
        public virtual void OnEvent(PowerupSpawnEvent evnt) { }
        public virtual void OnEvent(PowerupPickupEvent evnt) { }
        public virtual void OnEvent(TreasureSpawnEvent evnt) { }
        public virtual void OnEvent(TreasurePickupEvent evnt) { }
    }

    public abstract class EntityEventListener<TState> : EntityBehaviour<TState>, IFishCaptureEventListener, INetClearEventListener,
        IFlashColorEventListener, IPlayerStunEventListener where TState : IState
    {
        public virtual void OnEvent(FishCaptureEvent evnt) { }
        public virtual void OnEvent(NetClearEvent evnt) { }
        public virtual void OnEvent(FlashColorEvent evnt) { }
        public virtual void OnEvent(PlayerStunEvent evnt) { }
    }
}
