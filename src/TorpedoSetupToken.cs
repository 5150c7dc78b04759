/*
 * Carries the launching player's ID to every peer when a torpedo entity attaches.
 */
using UnityEngine;

public class TorpedoSetupToken : Bolt.IProtocolToken
{
    public int playerId { get; set; }
    /// <summary>
    /// Reads one int, in the same order that Write writes it.
    /// </summary>
    public void Read(UdpKit.UdpPacket packet)
    {
        playerId = packet.ReadInt();
    }

    public void Write(UdpKit.UdpPacket packet)
    {
        packet.WriteInt(playerId);
    }
}
