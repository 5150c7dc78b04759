/*
 * Spawn data for a player's net: the owner ID, the packed network ID of that player's submarine,
 * and a colour. Read must consume fields in exactly the order Write emits them.
 */
using UnityEngine;
using UdpKit;

public class NetSetupToken : Bolt.IProtocolToken
{
    public int playerID { get; set; }
    public ulong subEntityID { get; set; }
    public Color color { get; set; }
	
	public void Read(UdpKit.UdpPacket packet)
    {
        playerID = packet.ReadInt();
        subEntityID = packet.ReadULong();
        float r = packet.ReadFloat();
        float g = packet.ReadFloat();
        float b = packet.ReadFloat();
        // Alpha is never sent, and the three-argument Color constructor sets it to 1.
        color = new Color(r, g, b);
	}
	
	public void Write(UdpKit.UdpPacket packet)
    {
        packet.WriteInt(playerID);
        packet.WriteULong(subEntityID);
        packet.WriteFloat(color.r);
        packet.WriteFloat(color.g);
        packet.WriteFloat(color.b);
	}
}
