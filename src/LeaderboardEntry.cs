using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the leaderboard, bound to a single player.
/// </summary>
public class LeaderboardEntry : MonoBehaviour {
    [SerializeField]
    private Text nameValue;
    [SerializeField]
    private Text scoreValue;

    /// <summary>
    /// The player entity that should be shown by this entry.
    /// </summary>
    public PlayerEntity DisplayedPlayer { get; private set; }

    /// <summary>
    /// Sets the values of this entry to the given PlayerEntity.
    /// </summary>
    /// <param name="player">The player entity whose state should be displayed by this widget</param>
    public void ChangeDisplayedPlayer(PlayerEntity player, Color color) {
        DisplayedPlayer = player;
        nameValue.text = player.Name;
        // Name and score share the colour passed in, which is used to highlight the local player.
        scoreValue.color = nameValue.color = color;
        UpdateScore();
    }

    /// <summary>
    /// Updates the score.
    /// </summary>
    public void UpdateScore() {
        // Reads live replicated state, so calling this each frame keeps the score current.
        scoreValue.text = DisplayedPlayer.state.Score.ToString("N0");
    }
}
