/*
 * Lobby panel whose Awake wires its back and start buttons to invoke onBackButtonClicked or
 * onStartButtonClicked. A press does nothing when the matching delegate is null.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UpgradeShop : LobbySubmenu
{
    public Action onStartButtonClicked;

    [SerializeField] Button backButton = null;
    [SerializeField] Button startButton = null;
    [SerializeField] Text treasureScore = null;

    void Awake()
    {
        this.backButton.onClick.AddListener(OnBackButton);
        this.startButton.onClick.AddListener(OnStartButton);
    }

    void OnBackButton()
    {
        this.onBackButtonClicked?.Invoke();
    }

    void OnStartButton()
    {
        this.onStartButtonClicked?.Invoke();
    }
}
