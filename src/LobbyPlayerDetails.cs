/*
 * Lobby row that shows one player's name and status, with the name coloured green for the local
 * player. SetPlayer moves the ready-change subscription from any previous player to the new one,
 * and OnDestroy drops it so a destroyed row gets no callbacks. Status shows Host for player ID 1,
 * and otherwise Ready or Not Ready from the networked state.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyPlayerDetails : MonoBehaviour
{
    public Text playerName;
    public Text playerStatus;

    public Color nameColorOwned = new Color(0.33f, 0.9f, 0.33f);
    public Color nameColorNotOwned = new Color(0.9f, 0.9f, 0.9f);

    public Color statusColorHost = new Color(0.85f, 0.55f, 0.95f);
    public Color statusColorNotReady = new Color(1, 0.75f, 0.35f);
    public Color statusColorReady = new Color(0.33f, 0.9f, 0.33f);

    public PlayerEntity Player { get; private set; }

    void OnDestroy()
    {
        if (Player != null)
        {
            Player.OnStateChangedReady -= PlayerReadyChanged;
        }
    }

    public void SetPlayer(PlayerEntity player)
    {
        // Unsubscribing first keeps a reused row from also reacting to its old player.
        if (Player != null)
        {
            Player.OnStateChangedReady -= PlayerReadyChanged;
        }

        Player = player;
        Player.OnStateChangedReady += PlayerReadyChanged;

        playerName.text = Player.Name;
        playerName.color = player == NetworkCore.OwnedPlayerEntity ? nameColorOwned : nameColorNotOwned;
        RefreshReadyText();
    }

    void RefreshReadyText()
    {
        // Player ID 1 always shows Host, whatever its Ready value is.
        if (Player.ID == 1)
        {
            playerStatus.text = "Host";
            playerStatus.color = statusColorHost;
            return;
        }

        if (Player.state.Ready)
        {
            playerStatus.text = "Ready";
            playerStatus.color = statusColorReady;
        }
        else
        {
            playerStatus.text = "Not Ready";
            playerStatus.color = statusColorNotReady;
        }
    }

    void PlayerReadyChanged(PlayerEntity inEntity, bool inNewReady)
    {
        if (inEntity != Player)
        {
            Debug.LogWarning("Whoops! LobbyPlayerDetails.PlayerReadyChanged called by player " + inEntity.Name + ", but our entity is " + Player.Name + ". Sam isn't cleaning this up right. Yell at him!");
            return;
        }
        if (playerStatus == null)
        {
            Debug.LogError("WOAH CRAP! THIS SHOULDN'T HAPPEN! PlayerReadyChanged called by player " + inEntity.Name + " but this object's text is null!");
            return;
        }
        RefreshReadyText();
    }
}
