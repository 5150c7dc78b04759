/*
 * Lists the sessions Bolt reports as clickable entries and tracks one selected entry plus a typed
 * player name. The join button is enabled only when the name has non-whitespace text and an entry
 * is selected. ToggleInteraction, OnEntrySelected and OnPlayerNameChanged each re-apply that rule.
 * Every session list update wipes and rebuilds the entries, keeping the earlier selection when
 * that session is still listed and not full. Button presses go to LobbyMenu through the
 * onBackButtonClicked and onJoinButtonClicked delegates.
 */
using System;
using UdpKit;
using UnityEngine;
using UnityEngine.UI;

public class LobbyServerList : LobbySubmenu
{
    public Action onJoinButtonClicked;

    [SerializeField] Button backButton = null;
    [SerializeField] Button joinButton = null;
    [SerializeField] Text joinButtonText = null;

    [SerializeField] RectTransform listContainer = null;
    [SerializeField] RectTransform loadingOverlay = null;
    [SerializeField] RectTransform noServersOverlay = null;

    [SerializeField] GameObject listEntryPrefab = null;
    [SerializeField] LobbyServerListEntry selectedEntry = null;

    public InputField playerName;

    /// <summary>
    /// Static, so the name typed here stays readable after this panel is disabled; it holds the raw
    /// text, whitespace included.
    /// </summary>
    public static string PlayerName { get; private set; }

    AudioSource source { get { return GetComponent<AudioSource>(); } }
    /// <summary>
    /// Null when no entry is selected.
    /// </summary>
    public UdpSession SelectedSession { get { return this.selectedEntry?.Session; } }

    void Awake()
    {
        backButton.onClick.AddListener(OnBackButton);
        joinButton.onClick.AddListener(OnJoinButton);
        playerName.onValueChanged.AddListener(this.OnPlayerNameChanged);
    }

    void OnEnable()
    {
        base.OnEnable();

        ResetUI();
        // Shown after ResetUI hid it. It stays up until the first SessionListUpdated, whose
        // ResetUI call hides it again.
        loadingOverlay.gameObject.SetActive(true);
    }

    void OnBackButton()
    {
        source.Play();
        onBackButtonClicked?.Invoke();
    }

    void OnJoinButton()
    {
        source.Play();
        onJoinButtonClicked?.Invoke();
    }

    public void ToggleInteraction(bool interactable, string inJoinButtonText = null)
    {
        playerName.interactable = interactable;
        // Passing false disables every control. Passing true still keeps join off unless both a
        // name and a selection are present.
        joinButton.interactable = interactable && !string.IsNullOrWhiteSpace(playerName.text) && selectedEntry != null;
        backButton.interactable = interactable;

        if (inJoinButtonText != null) {
            joinButtonText.text = inJoinButtonText;
        }
    }

    public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
    {
        Debug.Log($"Session List Updated! {sessionList.Count} sessions!");

        // Captured before ResetUI, which clears selectedEntry.
        UdpSession currentSelection = this.selectedEntry?.Session;
        ResetUI();

        if (sessionList.Count == 0) {
            this.noServersOverlay.gameObject.SetActive(true);// no servers!
            return;
        }

        int idx = 0;
        foreach (var session in sessionList) {
            LobbyServerListEntry listEntry = Instantiate(listEntryPrefab, listContainer, false).GetComponent<LobbyServerListEntry>();
            // Rows alternate colours by position: indices 0, 2 and 4 get the even colour.
            listEntry.Show(session.Value, idx % 2 == 0, OnEntrySelected);

            // Example: if the selected session now reports 4 of 4 connections, it is rebuilt
            // unselected and join stays disabled.
            if (currentSelection != null && session.Value.Id == currentSelection.Id && session.Value.ConnectionsCurrent < session.Value.ConnectionsMax) {
                Debug.Log($"Detected previously selected session {session.Value.Id}, re-selecting...");
                this.OnEntrySelected(listEntry);
            }
            idx++;
        }
    }

    void OnEntrySelected(LobbyServerListEntry entry)
    {
        // Clicking the already selected entry toggles it off.
        if (entry == this.selectedEntry) {
            // deselect currently selected entry
            entry.SetSelected(false);
            this.selectedEntry = null;
        }
        else {
            // deselect current
            this.selectedEntry?.SetSelected(false);

            // select new
            this.selectedEntry = entry;
            entry.SetSelected(true);
        }

        this.joinButton.interactable = !string.IsNullOrWhiteSpace(this.playerName.text) && this.selectedEntry != null;
    }

    public void ResetUI(bool repopulateSessions = false)
    {
        ClearSelection();

        // Re-enables the menu; join stays off until an entry is selected again.
        ToggleInteraction(true, "JOIN");
        loadingOverlay.gameObject.SetActive(false);
        noServersOverlay.gameObject.SetActive(false);

        // Each child is a list entry built in SessionListUpdated; they are destroyed from the last
        // index down.
        if (listContainer.childCount > 0) {
            for (int i = listContainer.childCount - 1; i >= 0; i--)
                Destroy(listContainer.GetChild(i).gameObject);
        }

        // SessionListUpdated calls ResetUI again with the default false, so this does not recurse.
        if (repopulateSessions == true) {
            SessionListUpdated(BoltNetwork.SessionList);
        }
    }

    public void ClearSelection()
    {
        this.selectedEntry = null;
        this.joinButton.interactable = false;
    }

    void OnPlayerNameChanged(string inValue)
    {
        this.joinButton.interactable = !string.IsNullOrWhiteSpace(inValue) && this.selectedEntry != null;

        LobbyServerList.PlayerName = inValue;
    }
}
