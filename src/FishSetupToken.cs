/*
 * Spawn token carrying a fish's id and school index; Read takes the two ints in the same order
 * Write writes them.
 */
using UdpKit;
using Bolt;

public class FishSetupToken : IProtocolToken
{
    public int id { get; set; }
    public int schoolID { get; set; }

    public void Read(UdpPacket packet)
    {
        id = packet.ReadInt();
        schoolID = packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt(id);
        packet.WriteInt(schoolID);
    }
}
