using UnityEngine;
using UdpKit;
using Bolt;

/// The first packet sent in the connection flow from client -> server
public class ConnectionRequestToken : IProtocolToken
{
    /// <summary>
    /// Client-to-server request token, sent as name then password; read order must match.
    /// </summary>
    public string name { get; set; }

    /// REMINDER: Password is currently not encrypted! If we ever need to use passwords, encryption should be done
    /// here (we can read if the remote is running an official client).
    public string password { get; set; }

    public void Read(UdpPacket packet)
    {
        name = packet.ReadString();
        password = packet.ReadString();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(name);
        packet.WriteString(password);
    }
}


/// The second packet sent in the connection flow from server -> client
public class ConnectionAcceptToken : IProtocolToken
{
    /// <summary>
    /// Carries the player ID the server assigned to the connecting client.
    /// </summary>
    public int playerID { get; set; }

    public void Read(UdpPacket packet)
    {
        playerID = packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt(playerID);
    }
}

/// The second packet sent in the connection flow from server -> client
public class ConnectionRejectToken : IProtocolToken
{
    /// <summary>
    /// The server only ever sets 42, when the room is not in the lobby state.
    /// </summary>
    public int reason { get; set; }

    public void Read(UdpPacket packet)
    {
        reason = packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt(reason);
    }
}
