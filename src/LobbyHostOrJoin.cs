/*
 * Lobby step with a host button and a join button. Each click plays the attached AudioSource and
 * then raises the matching action, so whoever holds this menu decides what hosting or joining
 * does.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LobbyHostOrJoin : LobbySubmenu {
    public Action onHostButtonClicked;
    public Action onJoinButtonClicked;

    [SerializeField]
    private Button hostButton;
    [SerializeField]
    private Button joinButton;

    AudioSource source { get { return GetComponent<AudioSource>(); } }

    void Awake() {
        hostButton.onClick.AddListener(OnHostButton);
        joinButton.onClick.AddListener(OnJoinButton);
    }

    #region Event handlers

    void OnHostButton() {
        source.Play();
        onHostButtonClicked?.Invoke();
    }

    void OnJoinButton() {
        source.Play();
        onJoinButtonClicked?.Invoke();
    }

    #endregion
}
