using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lobby player list with a start or ready button that depends on whether this peer is the server.
/// </summary>
public class LobbyDetails : LobbySubmenu {
    public Action onStartButtonClicked;

    AudioSource source { get { return GetComponent<AudioSource>(); } }

    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Button startButton;
    [SerializeField]
    private Text startButtonText;
    [SerializeField]
    private RectTransform playersContainer;
    [SerializeField]
    private GameObject detailsPrefab;
    private List<LobbyPlayerDetails> detailsElements = new List<LobbyPlayerDetails>();

    void Awake() {
        backButton.onClick.AddListener(OnBackButton);
        startButton.onClick.AddListener(OnStartButton);
    }

    private void OnEnable() {
        //Setup our events for listing players, and start button
        NetworkCore.OnPlayersChanged += OnPlayersChanged;
        // Called once on enable so the list is filled without waiting for the next change event.
        OnPlayersChanged();

        // The host starts the game while clients only toggle their ready flag.
        startButtonText.text = (BoltNetwork.IsServer) ? "START" : "READY";
    }

    /// <summary>
    /// Unsubscribed so a hidden menu does not rebuild its list or leak through the static event.
    /// </summary>
    private void OnDisable() {
        //Remove them all!!!
        NetworkCore.OnPlayersChanged -= OnPlayersChanged;
    }

    //Clears out the player list and copies from the NetworkCore.Players
    void OnPlayersChanged() {
        //Clear out the player list manually
        if (detailsElements != null && detailsElements.Count > 0) {
            foreach (LobbyPlayerDetails det in detailsElements) {
                Destroy(det.gameObject);
            }
        }
        // The whole list is rebuilt on every change; rows are never updated in place.
        detailsElements.Clear();

        //Insert a new player element for each player
        foreach (var player in NetworkCore.Players.Values) {
            GameObject obj = Instantiate(detailsPrefab, Vector3.zero, Quaternion.identity, playersContainer);
            var details = obj.GetComponent<LobbyPlayerDetails>();
            details.SetPlayer(player);
            detailsElements.Add(details);
        }
    }

    #region Event handlers

    void OnBackButton() {
        source.Play();
        onBackButtonClicked?.Invoke();
    }

    void OnStartButton() {
        source.Play();
        onStartButtonClicked?.Invoke();

        //Toggle our ready state if we're a client
        if (BoltNetwork.IsClient) {
            // Flips the replicated Ready flag on the locally owned entity.
            NetworkCore.OwnedPlayerEntity.state.Ready = !NetworkCore.OwnedPlayerEntity.state.Ready;
        }
    }

    #endregion
}
