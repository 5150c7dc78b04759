using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sorts players by score and rebinds a fixed set of rows every frame instead of moving row
/// objects.
/// </summary>
public class LeaderboardWidget : MonoBehaviour {
    [SerializeField]
    private Transform listContainer;
    [SerializeField]
    private GameObject entryPrefab;
    [SerializeField]
    private float entryHeight = 30f;
    [SerializeField]
    private Color defaultColor = Color.white;
    [SerializeField]
    private Color ownedPlayerColor = Color.green;

    private int ownedPlayerId = -1;

    [SerializeField]
    [Tooltip("Max number of entries to show in the leaderboard. Use 0 to indicate no limit.")]
    private int numEntries;
    /// <summary>
    /// Stores all of the top players from all clients/the server. So, new players will be inserted into this list,
    /// and then the list will be sorted. To get the top X players, we'll need to trim this list at that last moment before setting
    /// the states for each LeaderboardEntry component
    /// </summary>
    List<PlayerEntity> topPlayers = new List<PlayerEntity>();
    private LeaderboardEntry[] displayedList; //This *should* be in the same order as topPlayers

    private void SetupTopPlayers() {
        topPlayers = new List<PlayerEntity>();
        foreach (KeyValuePair<int, PlayerEntity> kvp in NetworkCore.Players) {
            topPlayers.Add(kvp.Value);
        }
        //This is how we sort in a descending order, reversing around the .CompareTo() in the callbacks
        topPlayers.Sort((PlayerEntity a, PlayerEntity b) => { return -a.state.Score.CompareTo(b.state.Score); });
        //Setup the owned player id
        ownedPlayerId = NetworkCore.OwnedPlayerEntity.ID;
    }

    private void RefreshTopPlayers() {
        // Re-sorted every frame because scores change. The player set is captured once in Start,
        // so later joins or leaves are not reflected.
        topPlayers.Sort((PlayerEntity a, PlayerEntity b) => { return -a.state.Score.CompareTo(b.state.Score); });
    }

    /// <summary>
    /// Creates as many LeaderboardEntry widgets as specified.
    /// Setup the leaderboard with the current network players.
    /// </summary>
    private void SetupDisplayedList() {
        //Get the number of players
        var playerCount = NetworkCore.Players.Count;
        //Clamp the max number of entries
        var maxEntries = numEntries > 0 ? Mathf.Min(playerCount, numEntries) : playerCount;

        displayedList = new LeaderboardEntry[maxEntries];
        //Create the entries!
        int i = 0;
        for (; i < maxEntries; i++) {
            GameObject entry = Instantiate(entryPrefab, Vector3.zero, Quaternion.identity, listContainer);
            displayedList[i] = entry.GetComponent<LeaderboardEntry>();
            displayedList[i].ChangeDisplayedPlayer(topPlayers[i], (topPlayers[i].ID == ownedPlayerId) ? ownedPlayerColor : defaultColor);
            // Keeps the prefab's width and forces a uniform row height.
            entry.GetComponent<RectTransform>().sizeDelta = new Vector2(entry.GetComponent<RectTransform>().sizeDelta.x, entryHeight);
        }
    }

    private void Start() {
        //Setup the list
        SetupTopPlayers();

        //Setup the displayed list based on the topPlayer values
        SetupDisplayedList();
    }

    private void Update() {
        RefreshTopPlayers();
        RefreshDisplayedList();
    }

    private void RefreshDisplayedList() {
        for (int i = 0; i < displayedList.Length; i++) {
            // Rows keep their position while players are rebound to them, so row i always shows
            // the i-th highest score.
            displayedList[i].ChangeDisplayedPlayer(topPlayers[i], (topPlayers[i].ID == ownedPlayerId) ? ownedPlayerColor : defaultColor);
        }
    }
}
