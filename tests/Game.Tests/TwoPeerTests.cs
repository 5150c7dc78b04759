// Jobs that need more than one peer (2, 3, 4, 5, 6, 7 on a client, 8's ordering, 9's replication): one side runs in
// this process, the other players are start-program processes with their own input scripts, on this machine.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs one side of a session in this process and the other players as Peer processes
/// that follow scripted input steps; peer output is read back through Output and WaitFor.
/// </summary>
public class TwoPeerTests
{
    /// <summary>
    /// The same value is passed to Game.Boot and to every Peer, so both sides run with the same
    /// setting.
    /// </summary>
    const float Speed = 4;

    [Fact]
    public void ClientJoinsReadiesAndPlaysTheHostsMatchWhileLateJoinsAreRefused()
    {
        Game.Boot(Speed);
        Game.HostLobby();
        // Bob's script joins and readies in the lobby; in the match he presses Y for 10 score,
        // draws a net under thrust for 2 s, keeps Space held 4 s more without thrust, then idles.
        using (var bob = new Peer(Speed, "wait 1", "click JoinButton", "wait 2", "screen",
            "click ServerListEntry(Clone)", "click ServerListEntry(Clone)", "type ServerListPlayerNameInput Bob",
            "click JoinSessionButton", "click ServerListEntry(Clone)", "click JoinSessionButton", "wait 2", "screen",
            "click DetailsStartButton", "wait 1", "screen", "wait 6", "press Y", "hold Space", "hold ThrustAction",
            "wait 2", "release ThrustAction", "wait 4", "release Space", "screen", "wait 120"))
        {
            Assert.True(Game.Until(() => NetworkCore.Players.Count == 2, 60));
            Assert.Equal("Bob", NetworkCore.Players[2].Name);
            // The joining client is assigned ID 2, and the host logs it.
            Assert.True(Game.Logged("(new id = 2)"));
            Assert.True(Game.Until(() => NetworkCore.Players[2].state.Ready, 20));
            // Gives the lobby row time to show Bob's ready state.
            Game.Do("wait 1.5");
            var bobRow = Object.FindObjectsOfType<LobbyPlayerDetails>().Single(d => d.Player.ID == 2);
            Assert.Equal("Ready", bobRow.playerStatus.text);

            Game.StartMatch(12);
            Assert.True(Game.Until(() => NetworkCore.RoomStatus == NetworkCore.ERoomStatus.InMatch, 2));
            Assert.True(Game.Logged("InLobby -> Starting"));
            var spawns = Object.FindObjectOfType<SpawnPlatform>().spawnLocations;
            // Spawn indices match the player IDs: the host's player 1 at spawns[1] and Bob's
            // player 2 at spawns[2].
            Assert.Equal(spawns[1].position, Game.Sub.transform.position);
            Assert.True(Game.Until(() => NetworkCore.Players[2].state.Submarine, 10));
            var bobSub = NetworkCore.Players[2].state.Submarine.transform;
            Assert.Equal(spawns[2].position, bobSub.position);

            // Cy tries to join after the match has started and must be refused.
            using (var cy = new Peer(Speed, "wait 1", "click JoinButton", "wait 3", "click ServerListEntry(Clone)",
                "type ServerListPlayerNameInput Cy", "click JoinSessionButton", "wait 2", "screen"))
            {
                // Bob's sub must leave its spawn under his scripted thrust.
                Assert.True(Game.Until(() => Vector3.Distance(bobSub.position, spawns[2].position) > 1, 30));

                // Bob draws a net and stops; the host's sub crosses it and it is cleared on Bob's side too.
                var bobNet = NetworkCore.Players[2].state.Net.GetComponent<NetEntity>();
                // Waits until Bob's net has at least 6 points and its count has held still for
                // more than 25 polls, meaning Bob has stopped moving while still holding the net.
                int count = 0, steady = 0;
                Assert.True(Game.Until(() =>
                {
                    steady = bobNet.state.PointCount == count ? steady + 1 : 0;
                    count = bobNet.state.PointCount;
                    return count >= 6 && steady > 25;
                }, 20));
                // Takes the middle drawn point, counted from BaseIndex and wrapped by the ring
                // length; its x and y hold the world x and z.
                var line = bobNet.state.Points[(bobNet.state.BaseIndex + count / 2) % bobNet.state.Points.Length];
                var mine = Game.Sub.transform;
                mine.position = new Vector3(line.x - 3, mine.position.y, line.y + 1.5f);
                Game.Do("wait 0.04");
                // Jumping the host's sub from 3 units on one side of that point to 3 units on the
                // other crosses Bob's net between frames.
                mine.position = new Vector3(line.x + 3, mine.position.y, line.y + 1.5f);
                // The crossed net is cut down to at most 2 points.
                Assert.True(Game.Until(() => bobNet.state.PointCount <= 2, 4));
                var board = Object.FindObjectOfType<LeaderboardWidget>();
                Assert.True(Game.Until(() => ((LeaderboardEntry[])Game.Get(board, "displayedList"))[0].DisplayedPlayer.Name == "Bob", 20));
                var rows = (LeaderboardEntry[])Game.Get(board, "displayedList");
                // Bob leads with 10 score, and the host's row below him is green because it is the
                // local player's.
                Assert.Equal(Color.green, ((UnityEngine.UI.Text)Game.Get(rows[1], "nameValue")).color);

                Assert.True(Game.Until(() => cy.Output.Contains("text Status: InMatch"), 40));
                Assert.Contains("Connection refused! Clearing selection", cy.Output);
                // Cy sees the room in InMatch, is refused, and the host logs why.
                Assert.True(Game.Logged("status is not InLobby (is InMatch)"));
            }

            Assert.True(Game.Until(() => EngineLoop.QuitRequested, 80));
            // After the match the host quits; rebooting here leaves Bob returning to the main menu
            // rather than quitting.
            Game.Boot();
            Assert.True(bob.WaitFor("Reloading main menu scene", 30));
            Assert.False(bob.WaitFor("Application.Quit", 1));
            var seen = bob.Output;
            // The collected output must show Bob's whole path from lobby to match completion.
            foreach (var line in new[] { "text SessionName: Reef", "text PlayersCount: 0/4", "text Status: InLobby",
                "JoinSessionButton is not interactable", "text PlayerName: Ann", "text PlayerStatus: Host",
                "text PlayerName: Bob", "text PlayerStatus: Not Ready", "text DetailsStartButtonLabel: READY",
                "text PlayerStatus: Ready", "scene=NetworkProto", "player 2 Bob score=10",
                "Switched from menu \"GameHUD\" to \"ShopMenu\"", "Entity round state changed to 5 (MatchComplete)" })
                Assert.Contains(line, seen);
        }
    }

    [Fact]
    public void ClientsSeeTheHostLeaveAndReturnToTheMenu()
    {
        Game.Boot(Speed);
        Game.Do("click JoinButton");
        // With no host running yet, the loading text gives way to a no-servers message, and
        // joining stays disabled.
        Assert.NotNull(GameObject.Find("LoadingText"));
        Assert.True(Game.Until(() => GameObject.Find("NoServersText"), 1));
        Assert.False(Game.Find<UnityEngine.UI.Button>("JoinSessionButton").interactable);
        // Ann hosts Reef, then after 10 s leaves through the details back button.
        using (var ann = new Peer(Speed, "click HostButton", "type PlayerNameInput Ann", "type ServerNameInput Reef",
            "click StartHostButton", "wait 10", "click DetailsBackButton", "wait 5"))
        {
            Assert.True(Game.Until(() => GameObject.Find("ServerListEntry(Clone)"), 30));
            Game.Do("click ServerListEntry(Clone)", "type ServerListPlayerNameInput Bob", "click JoinSessionButton");
            Assert.True(Game.Until(() => NetworkCore.Players.Count == 2 && GameObject.Find("DetailsStartButton"), 5));
            // This process joins as the second player and gets ID 2; its lobby button offers
            // READY.
            Assert.Equal(2, NetworkCore.OwnedPlayerEntity.ID);
            Assert.Equal("READY", Game.Text("DetailsStartButtonLabel"));
            // When the host leaves, the client shows the disconnect dialog, stops networking and
            // returns to the main menu.
            Assert.True(Game.Until(() => Game.Text("DialogText") == "Host disconnected!\nRestarting networking...", 20));
            Assert.True(Game.Until(() => !BoltNetwork.IsRunning && GameObject.Find("HostButton"), 2));
        }
    }
}
