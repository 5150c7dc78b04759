using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Host setup screen. Its values are published through static properties so code outside the menu
/// can read them.
/// </summary>
public class LobbyHostConfig : LobbySubmenu {
    public Action onStartButtonClicked;
    public InputField playerName;
    public InputField serverName;
    public Slider maxPlayers;
    public Text maxPlayersText;
    public Button backButton;
    public Button startButton;
    public Text startButtonText;

    public static string PlayerName { get; private set; }
    public static string ServerName { get; private set; }
    public static int MaxPlayers { get; private set; }

    AudioSource source { get { return GetComponent<AudioSource>(); } }

    private void Awake() {
        startButtonText = startButton.GetComponentInChildren<Text>();
        backButton.onClick.AddListener(OnBackButton);
        startButton.onClick.AddListener(OnStartButton);

        playerName.onValueChanged.AddListener(OnPlayerNameChanged);
        serverName.onValueChanged.AddListener(OnServerNameChanged);
        maxPlayers.onValueChanged.AddListener(OnMaxPlayersChanged);
    }

    private void OnEnable() {
        // Calls the base OnEnable before the fields are reset.
        base.OnEnable();

        //Clear text boxes
        playerName.text = "";
        serverName.text = "";
        startButton.interactable = false;
        startButtonText.text = "HOST";

        //Update max players
        MaxPlayers = Mathf.RoundToInt(maxPlayers.value);
    }

    #region Event handlers

    void OnServerNameChanged(string inValue) {
        // Hosting needs both a non-blank server name and a non-blank player name.
        startButton.interactable = (!string.IsNullOrWhiteSpace(serverName.text) && !string.IsNullOrWhiteSpace(playerName.text));
        ServerName = inValue;
    }

    void OnPlayerNameChanged(string inValue) {
        startButton.interactable = (!string.IsNullOrWhiteSpace(serverName.text) && !string.IsNullOrWhiteSpace(playerName.text));
        PlayerName = inValue;
    }

    void OnMaxPlayersChanged(float inValue) {
        // The slider gives a float, so it is rounded to a whole player count.
        MaxPlayers = Mathf.RoundToInt(inValue);
        maxPlayersText.text = MaxPlayers.ToString("N0");
    }

    void OnBackButton() {
        source.Play();
        onBackButtonClicked?.Invoke();
    }

    void OnStartButton() {
        source.Play();
        onStartButtonClicked?.Invoke();
    }

    /// <summary>
    /// Toggles the ability for the user to change settings and hit the start button.
    /// Call this when attempting to start a session without being ready yet (eg: starting the server, waiting for the session to start...)
    /// </summary>
    public void ToggleInteraction(bool interactable, string inStartButtonText = null) {
        playerName.interactable = interactable;
        serverName.interactable = interactable;
        maxPlayers.interactable = interactable;
        // Re-enabling keeps the start button off while either name is blank.
        startButton.interactable = interactable && !string.IsNullOrWhiteSpace(serverName.text) && !string.IsNullOrWhiteSpace(playerName.text);
        backButton.interactable = interactable;
        if (inStartButtonText != null) startButtonText.text = inStartButtonText;
    }

    #endregion
}
