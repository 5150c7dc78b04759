using UnityEngine;
using UdpKit;
using Bolt;
using Bolt.Matchmaking;

/// More globally shared state (like protocol tokens) might go here as well. This one serves to
/// broadcast the room status to all players
public class SeafloorLobbyToken : IProtocolToken
{
    /// <summary>
    /// Sent as int; Read casts back without a range check.
    /// </summary>
    public NetworkCore.ERoomStatus status;

    public void Read(UdpPacket packet)
    {
        status = (NetworkCore.ERoomStatus)packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt((int)status);
    }
}
