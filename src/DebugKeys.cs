/*
 * Development-build cheat keys that add treasure or score to the local player's networked state.
 * They only work while a match controller exists.
 */
using UnityEngine;

public class DebugKeys : MonoBehaviour
{
    [Space]
    public KeyCode addTreasureKey = KeyCode.T;
    public int addTreasureAmount = 2;

    [Space]
    public KeyCode addScoreKey = KeyCode.Y;
    public int addScoreAmount = 10;

    PlayerEntity ownedPlayer;
    IPlayerState playerState;

    void Start()
    {
        // NetworkCore must already have spawned the local player before Start runs.
        ownedPlayer = NetworkCore.OwnedPlayerEntity;
        playerState = ownedPlayer.state;
    }

    void Update()
    {
        // In release builds the method returns at once, so the keys do nothing.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        if (ShowdownMatchController.Singleton == null)
            return;

        if (Input.GetKeyUp(addTreasureKey))
        {
            Debug.Log(string.Format("== DEBUG == Add {0} Treasure", addTreasureAmount));
            // Treasure also counts toward score, so this key raises both by the same amount.
            playerState.Treasure += addTreasureAmount;
            playerState.Score += addTreasureAmount;
        }

        if (Input.GetKeyUp(addScoreKey))
        {
            Debug.Log(string.Format("== DEBUG == Add {0} Score", addScoreAmount));
            playerState.Score += addScoreAmount;
        }
    }
}
