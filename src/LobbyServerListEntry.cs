/*
 * Shows one session row in the server list. Show binds the row to a session, fills the name and
 * player-count texts and picks a background colour from the row's parity. Clicking the row reports
 * it through the supplied callback. SetSelected switches between the selected colour and the
 * parity colour.
 */
using System;
using UdpKit;
using UnityEngine;
using UnityEngine.UI;

public partial class LobbyServerListEntry : MonoBehaviour
{
    private AudioSource source { get { return GetComponent<AudioSource>(); } }
    public Image image;
    public Button button;
    public Text sessionName;
    public Text playersCount;
    public Text status;

    [Header("Colors")]
    bool isEven;
    public Color colorEven;
    public Color colorOdd;
    public Color colorSelected;

    public bool IsSelected { get; private set; }
    public UdpSession Session { get; private set; }

    public void Show(UdpSession serverData, bool isEven, Action<LobbyServerListEntry> onSelected)
    {
        this.Session = serverData;

        this.sessionName.text = serverData.HostName;
        RefreshPlayersCount();
        RefreshStatus();

        this.isEven = isEven;
        this.image.color = isEven ? colorEven : colorOdd;

        // Removing old listeners first means a re-shown entry calls only the latest onSelected.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(delegate {
            onSelected(this);
        });
    }

    public void RefreshPlayersCount()
    {
        // Example: 3 players against a 6-connection limit display as 3/6.
        this.playersCount.text = $"{this.Session.ConnectionsCurrent}/{this.Session.ConnectionsMax}";
    }
    public void SetSelected(bool inSelected)
    {
        // A redundant call is only logged; the state and colour are still applied.
        if (this.IsSelected == inSelected) {
            Debug.LogWarning($"Server list entry {this.name} (session {this.sessionName}) had SetSelected({inSelected}) called with IsSelected already set {inSelected}!");
        }

        this.IsSelected = inSelected;

        image.color = IsSelected ? colorSelected : (isEven ? colorEven : colorOdd);
    }
}
