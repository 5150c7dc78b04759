using UnityEngine;

public partial class LobbyServerListEntry
{
    /// <summary>
    /// Shows the room status the host publishes in its session token (InLobby, Starting, InMatch...).
    /// </summary>
    public void RefreshStatus()
    {
        SeafloorLobbyToken token = this.Session.GetProtocolToken() as SeafloorLobbyToken;
        this.status.text = token != null ? token.status.ToString() : "";
    }
}
