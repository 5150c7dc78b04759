/*
 * Shows the in-round HUD for the local player. Whenever the match state changes, it switches to
 * the matching panel, and each frame it refreshes the labels from the match controller and the
 * owned player's state. Start and Update both look up the controller and the player. Update keeps
 * polling until they exist, so the state handler is attached once, whichever of the two finds the
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameHUD : MonoBehaviour {
    public Text timeLabel;
    public Text scoreLabel;
    public Text treasureLabel;
    public Text countdownLabel;

    public GameObject RoundHUD;
    public GameObject CountdownHUD;
    public GameObject RoundOverHUD;
    public GameObject MatchOverHUD;

    ShowdownMatchController matchCtrl;
    PlayerEntity playerEntity;

    private void Start() {
        matchCtrl = ShowdownMatchController.Singleton;
        // If matchCtrl is null, Update subscribes once the controller exists.
        if (matchCtrl == null) Debug.LogError("No match controller present for the GameHUD!");
        else matchCtrl.OnStateChanged += MatchStateChanged;
        // The owned player may not exist yet when Start runs; Update fills it in later.
        playerEntity = NetworkCore.OwnedPlayerEntity;
        if (playerEntity == null) Debug.LogError("No player entity present for the GameHUD!");
    }

    void Update(){
        // The controller is only subscribed here when Start found none, so the handler is never
        // attached twice.
        if(matchCtrl == null) {
            matchCtrl = ShowdownMatchController.Singleton;
            if (matchCtrl == null) return;
            matchCtrl.OnStateChanged += MatchStateChanged;
        }
        if (playerEntity == null) {
            playerEntity = NetworkCore.OwnedPlayerEntity;
        }

        var state = matchCtrl.RoundState;
        switch (state) {
            case ShowdownMatchController.ERoundState.RoundCountdown:
                // The remaining countdown is rounded to a whole number: with CountdownLength 3 and
                // ActiveStateTime 1.2, the label reads "2...".
                countdownLabel.text = (matchCtrl.CountdownLength - matchCtrl.ActiveStateTime).ToString("N0") + "...";
                break;
            case ShowdownMatchController.ERoundState.RoundActive:
                // "N1" keeps one decimal, so 12.34 seconds left shows as "Time: 12.3".
                timeLabel.text = "Time: " + matchCtrl.RoundTimeLeft.ToString("N1");
                scoreLabel.text = string.Format("Score: {0}", playerEntity.state.Score);
                treasureLabel.text = string.Format("Treasure: {0}", playerEntity.state.Treasure);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// All four panels are hidden first, so at most the one matching the new state is left visible.
    /// </summary>
    void MatchStateChanged(ShowdownMatchController.ERoundState newState) {
        // Hide old state stuff
        RoundHUD.SetActive(false);
        CountdownHUD.SetActive(false);
        RoundOverHUD.SetActive(false);
        MatchOverHUD.SetActive(false);

        // Show new state HUD
        switch (newState) {
            case ShowdownMatchController.ERoundState.RoundCountdown:
                CountdownHUD.SetActive(true);
                break;
            case ShowdownMatchController.ERoundState.RoundActive:
                RoundHUD.SetActive(true);
                break;
            case ShowdownMatchController.ERoundState.RoundEnded:
                RoundOverHUD.SetActive(true);
                break;
            case ShowdownMatchController.ERoundState.MatchComplete:
                MatchOverHUD.SetActive(true);
                break;
            // The Shopping state and any unlisted state leave every panel hidden.
            case ShowdownMatchController.ERoundState.Shopping:
                break;
            default:
                break;
        }
    }
}
