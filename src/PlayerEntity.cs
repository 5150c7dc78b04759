/*
 * A networked player that takes its name, colour, shape and ID from the PlayerSetupToken in
 * Attached on every peer. Only the owner zeroes score and treasure. Changes to the Ready state are
 * forwarded to OnStateChangedReady listeners. The token's Read must mirror Write field by field.
 */
using UnityEngine;
using Bolt;
using UdpKit;
using System;

public class PlayerEntity : EntityBehaviour<IPlayerState>
{
    public Action<PlayerEntity, bool> OnStateChangedReady;

    public string Name { get; private set; }
    public Color CustomColor { get; private set; }
    public int CustomShape { get; private set; }
    public int ID { get; private set; }

    public override void Attached()
    {
        // Both paths that spawn a player in NetworkCore pass a PlayerSetupToken, which this cast
        // relies on.
        PlayerSetupToken token = entity.AttachToken as PlayerSetupToken;
        Name = token.Name;
        CustomColor = token.CustomColor;
        CustomShape = token.CustomShape;
        ID = token.ID;

        // Only the owner writes the starting values, so remote copies receive them through
        // replication.
        if (entity.IsOwner)
        {
            state.Score = 0;
            state.Treasure = 0;
        }

        // The callback fires whenever the replicated Ready property changes, on owner and remote
        // copies alike.
        state.AddCallback("Ready", ReadyChanged);
    }

    public int getScore()
    {
        return state.Score;
    }

    void ReadyChanged(IState inState, string path, ArrayIndices indices)
    {
        Debug.Log("==== READY CHANGED! INVOKE FOR PLAYER " + Name);
        // NOTE: Calling Invoke like this is null-safe
        OnStateChangedReady?.Invoke(this, state.Ready);
    }
}

/// Public properties here can be set when instantiating this Player via an PlayerSetupToken
public class PlayerSetupToken : IProtocolToken
{
    public string Name { get; set; }
    public Color CustomColor { get; set; }
    public int CustomShape { get; set; }
    public int ID { get; set; }
    
    /// <summary>
    /// Fields are read in the same order Write emits them: name, the three colour floats, shape,
    /// then ID.
    /// </summary>
    public void Read(UdpPacket packet)
    {
        Name = packet.ReadString();
        float r = packet.ReadFloat();
        float g = packet.ReadFloat();
        float b = packet.ReadFloat();
        CustomColor = new Color(r, g, b);
        CustomShape = packet.ReadInt();
        ID = packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(Name);
        packet.WriteFloat(CustomColor.r);
        packet.WriteFloat(CustomColor.g);
        packet.WriteFloat(CustomColor.b);
        packet.WriteInt(CustomShape);
        packet.WriteInt(ID);
    }
}
