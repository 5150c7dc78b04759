// Jobs 1, 5 and 22 on one peer: hosting, backing out and leaving, the volume slider.
using Bolt.Matchmaking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void HostingStartsTheServerAndListsTheHost()
    {
        Game.Boot();
        Game.Do("click HostButton");
        var host = Game.Find<Button>("StartHostButton");
        Assert.False(host.interactable);
        Game.Do("type PlayerNameInput Ann");
        Assert.False(host.interactable);
        // The second command leaves the player name blank, so a server name alone still keeps
        // hosting disabled.
        Game.Do("type ServerNameInput Reef", "type PlayerNameInput  ");
        Assert.False(host.interactable);
        // Hosting needs both names set; the max-players slider value is echoed as text.
        Game.Do("type PlayerNameInput Ann", "slide MaxPlayersSlider 6");
        Assert.True(host.interactable);
        Assert.Equal("6", Game.Text("MaxPlayersText"));

        Game.Do("click StartHostButton");
        Assert.True(Game.Until(() => GameObject.Find("DetailsStartButton"), 2));
        Assert.True(BoltNetwork.IsServer);
        Assert.Equal("Reef", BoltMatchmaking.CurrentSession.HostName);
        Assert.Equal(6, BoltMatchmaking.CurrentSession.ConnectionsMax);
        Assert.Equal("Ann", Game.Text("PlayerName"));
        Assert.Equal("Host", Game.Text("PlayerStatus"));
        Assert.Equal("START", Game.Text("DetailsStartButtonLabel"));
        // The host's own player entity takes ID 1.
        Assert.Equal(1, NetworkCore.OwnedPlayerEntity.ID);
    }

    [Fact]
    public void BackReturnsToTheFirstScreenAndLeavingReloadsTheMenu()
    {
        Game.Boot();
        Game.Do("click HostButton", "click HostConfigBackButton");
        Assert.NotNull(GameObject.Find("HostButton"));
        Assert.Null(GameObject.Find("StartHostButton"));

        // Joining starts Bolt as a client; backing out shuts it down over later frames, hence the
        // wait.
        Game.Do("click JoinButton", "wait 0.1");
        Assert.True(BoltNetwork.IsClient);
        Game.Do("click ServerListBackButton");
        Assert.NotNull(GameObject.Find("HostButton"));
        Assert.True(Game.Until(() => !BoltNetwork.IsRunning, 1));

        Game.HostLobby();
        var menu = Object.FindObjectOfType<LobbyMenu>();
        Game.Do("click DetailsBackButton");
        Assert.Equal("Disconnecting...", Game.Text("DialogText"));
        // A destroyed Unity object compares false, so this waits for the menu reload.
        Assert.True(Game.Until(() => !menu, 1));
        Assert.False(BoltNetwork.IsRunning);
        Assert.NotNull(GameObject.Find("HostButton"));
        Assert.Null(GameObject.Find("DialogText"));
    }

    [Fact]
    public void VolumeSliderSetsMusicVolumeInDecibels()
    {
        Game.Boot();
        Game.Do("slide VolumeSlider 0.1");
        float volume;
        Assert.True(Game.Find<SetVolume>("VolumeSlider").mixer.GetFloat("MusicVol", out volume));
        // Consistent with 20·log10(0.1) = −20 dB.
        Assert.Equal(-20f, volume, 3);
    }
}
