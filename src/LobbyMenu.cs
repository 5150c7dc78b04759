/*
 * Drives the lobby screens on top of Bolt networking. One submenu panel is visible at a time, and
 * ChangeMenu pushes the previous panel on a stack so back buttons can return to it. Hosting runs
 * ConfigHost, StartHost, then the BoltStartDone and SessionCreated callbacks. Joining runs
 * ShowServerList, ConnectClient, then SessionConnected. Both paths end on the details panel, whose
 * back button tears networking down through LeaveSession. Submenu callbacks are plain delegate
 * fields reassigned here, so the latest assignment wins.
 */
using System.Collections.Generic;
using Bolt;
using Bolt.Matchmaking;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

public class LobbyMenu : GlobalEventListener
{
    private AudioSource source { get { return GetComponent<AudioSource>(); } }
    [SerializeField] LobbyHostOrJoin submenuHostOrJoin = null;
    [SerializeField] LobbyHostConfig submenuHostConfig = null;
    [SerializeField] LobbyServerList submenuServerList = null;
    [SerializeField] LobbyDetails submenuDetails = null;
    [SerializeField] GameObject dialogOverlay = null;
    [SerializeField] Text overlayDialog = null;

    Stack<LobbySubmenu> menuHistory = new Stack<LobbySubmenu>();
    LobbySubmenu activeMenu;

    /// <summary>
    /// Runs while activeMenu is still null, so nothing is pushed and the host/join panel becomes
    /// the root of the history.
    /// </summary>
    void Awake()
    {
        ChangeMenu(submenuHostOrJoin);
    }

    void OnEnable()
    {
        base.OnEnable();
        // Rewired on every enable; plain assignment rather than += keeps a single handler per
        // button.
        submenuHostOrJoin.onHostButtonClicked = ConfigHost;
        submenuHostOrJoin.onJoinButtonClicked = ShowServerList;
    }

    void ConfigHost()
    {
        source.Play();
        ChangeMenu(submenuHostConfig);
        submenuHostConfig.onStartButtonClicked = StartHost;
        submenuHostConfig.ToggleInteraction(true, "HOST");
    }

    void StartHost()
    {
        // clone the bolt config and setup the correct server connection count
        BoltConfig config = BoltRuntimeSettings.instance.GetConfigCopy();
        config.serverConnectionLimit = LobbyHostConfig.MaxPlayers;
        BoltLauncher.StartServer(config);

        // Locks the host panel while the server starts; the session itself is only created later,
        // in BoltStartDone.
        submenuHostConfig.ToggleInteraction(false, "HOSTING...");
    }

    void ShowServerList()
    {
        // The client is started when the list opens rather than on join. Going back to the
        // host/join panel shuts it down again in ChangeMenuPrevious.
        BoltLauncher.StartClient();
        ChangeMenu(submenuServerList);
        submenuServerList.onJoinButtonClicked = ConnectClient;
    }

    void ConnectClient()
    {
        Debug.Log($"Joining session {this.submenuServerList.SelectedSession.HostName}!");

        // Disables the list while the join is in flight; ConnectRefused re-enables it through
        // ResetUI.
        this.submenuServerList.ToggleInteraction(false, "JOINING..");

        var token = new ConnectionRequestToken();
        token.name = "My Cool Username";
        token.password = "We should probably hash this";

        BoltMatchmaking.JoinSession(submenuServerList.SelectedSession, token);
    }

    public override void BoltStartDone()
    {
        // Only the server creates a matchmaking session, marked as in lobby, under the configured
        // server name.
        if (BoltNetwork.IsServer) {
            // If we are the server, create a session
            SeafloorLobbyToken sessionToken = new SeafloorLobbyToken();
            sessionToken.status = NetworkCore.ERoomStatus.InLobby;
            Debug.Log("====CREATE SESSION");
            BoltMatchmaking.CreateSession(LobbyHostConfig.ServerName, sessionToken);
        }
    }

    public override void SessionCreated(UdpSession session)
    {
        Debug.Log($"Created session {session.HostName} ({session.Id})!");
        ChangeMenu(this.submenuDetails);
        // Set after ChangeMenu, because ChangeMenu overwrites onBackButtonClicked with
        // ChangeMenuPrevious; here back must leave the session instead of only switching panels.
        submenuDetails.onStartButtonClicked = ReadyStart;
        submenuDetails.onBackButtonClicked = LeaveSession;
    }

    public override void SessionConnected(UdpSession session, IProtocolToken token)
    {
        Debug.Log($"Connected to selected session {session.HostName}!");

        ChangeMenu(this.submenuDetails);
        submenuDetails.onStartButtonClicked = ReadyStart;
        submenuDetails.onBackButtonClicked = LeaveSession;
    }

    void ReadyStart()
    {
        // Only the host's press has an effect; on a client this does nothing.
        if (BoltNetwork.IsServer) {
            BoltNetwork.LoadScene("NetworkProto");
        }
    }

    void LeaveSession()
    {
        Debug.Log($"Leaving session {BoltMatchmaking.CurrentSession.HostName}...");
        // The text is set before Shutdown, and BoltShutdownBegin then makes the overlay holding it
        // visible.
        this.overlayDialog.text = "Disconnecting...";

        BoltNetwork.Shutdown();
    }

    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        dialogOverlay.gameObject.SetActive(true);
    }

    public override void Disconnected(BoltConnection connection)
    {
        // On a client, the host dropping out replaces the overlay text; the server keeps its
        // Disconnecting message.
        if (BoltNetwork.IsClient) {
            overlayDialog.text = "Host disconnected!\nRestarting networking...";
        }
    }

    public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token)
    {
        Debug.LogWarning("Connection refused! Clearing selection...");
        // Passing true clears the selection and then rebuilds the entries from
        // BoltNetwork.SessionList, so the user can pick again.
        submenuServerList.ResetUI(true);
    }

    /// <summary>
    /// Hides the current panel, shows inMenu and, unless saveToHistory is false, pushes the old
    /// panel. It also replaces inMenu's back handler with ChangeMenuPrevious, so any caller needing
    /// another back action must set it afterwards. Example: host/join to host config pushes
    /// host/join; going back pops it and calls this with false, so the stack does not grow again.
    /// </summary>
    void ChangeMenu(LobbySubmenu inMenu, bool saveToHistory = true)
    {
        activeMenu?.gameObject.SetActive(false);
        inMenu.gameObject.SetActive(true);

        if (saveToHistory && activeMenu != null) {
            menuHistory.Push(activeMenu);
        }

        activeMenu = inMenu;
        activeMenu.onBackButtonClicked = ChangeMenuPrevious;
    }

    void ChangeMenuPrevious()
    {
        source.Play();
        LobbySubmenu prev = menuHistory.Pop();

        // Returning to the root panel shuts down whichever Bolt mode was started. A BoltException
        // from that call is only logged, and the menu change still happens.
        if (prev == submenuHostOrJoin) {
            Debug.Log("User went back to main menu - shutting down bolt!");
            // shutdown!
            try {
                BoltLauncher.Shutdown();
            }
            catch(BoltException e)
            {
                Debug.LogWarning($"Ignoring bolt exception \"{e}\" for hacky reasons");
            }
        }

        ChangeMenu(prev, false);
    }
}
