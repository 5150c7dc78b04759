using Bolt;
using UnityEngine;

/// <summary>
/// Bolt creates this listener only when running as server.
/// </summary>
[BoltGlobalBehaviour(BoltNetworkModes.Server)]
public class ShowdownMatchServerCallbacks : GlobalEventListener
{
    public override void SceneLoadRemoteDone(BoltConnection connection)
    {
    }

    public override void SceneLoadLocalBegin(string scene)
    {
        // Only the match scene gets a match controller.
        if (!scene.Equals("NetworkProto")) return;

        // Make the match controller
        BoltNetwork.Instantiate(BoltPrefabs.MatchController);
    }

    public override void SceneLoadLocalDone(string scene)
    {
        if (!scene.Equals("NetworkProto")) return;

        // Only the server does this - clients will follow our lead on clientside triggered events (via entity state)
        if (BoltNetwork.IsServer)
        {
            
            Debug.Log("Remote scene loaded, triggering countdown!");

            // This relies on the controller created in SceneLoadLocalBegin having set Singleton.
            // It moves round 0 to 1 and MatchSetup to RoundCountdown.
            ShowdownMatchController.Singleton.StartNextRound();
            
            NetworkCore.UpdateRoomStatus(NetworkCore.ERoomStatus.InMatch);
        }
    }
}
