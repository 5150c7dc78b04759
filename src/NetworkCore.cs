/*
 * Tracks players across the Bolt session lifecycle. Token types are registered and static state is
 * cleared before Bolt starts. The host creates its own player with ID 1. The server gives each
 * client the next ID while the room is in the lobby, and the client uses that ID to spawn its
 * player. Players is kept up to date from entity attach and detach events and from full rebuilds.
 * IDs that have detached are excluded from later rebuilds. When the main game scene loads, the
 * server closes the room and each peer spawns its own submarine and net.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System;
using UnityEngine;
using UdpKit;
using Bolt;
using Bolt.Matchmaking;

[BoltGlobalBehaviour]
public class NetworkCore : GlobalEventListener
{
    /// Determines if the network server is accepting new players.
    public enum ERoomStatus
    {
        InLobby = 0,

        /// The room is starting, signifying that no any further connections will be accepted.
        Starting,

        /// A match is in progress (we're not accepting new players during this period).
        InMatch,

        /// Used to both exit us cleanly from a match if we're still connected,
        /// as well as exit us from the lobby.
        LeavingMatch
    };

    /// <summary>
    /// Starts at 2 because the host assigns itself ID 1 in BoltStartDone. Reset does not touch this
    /// value, so IDs keep counting up across sessions in the same process.
    /// </summary>
    static int nextPlayerID = 2;
    /// <summary>
    /// RebuildPlayers skips any ID in this set, so an entity that is still enumerated after its
    /// detach does not return to Players.
    /// </summary>
    static HashSet<int> DisconnectedPlayers = new HashSet<int>();
    /// <summary>
    /// Keyed by Fish.ID and maintained only by EntityAttached and EntityDetached. Reset leaves it
    /// as it is.
    /// </summary>
    public static Dictionary<int, BoltEntity> fishList = new Dictionary<int, BoltEntity>();

    /// <summary>
    /// EntityAttached calls RebuildPlayers, which fires this for every listed player, and then
    /// fires it again itself. Subscribers can therefore receive the same player more than once.
    /// </summary>
    public static Action<PlayerEntity> OnPlayerAdded;
    public static Action<PlayerEntity> OnPlayerRemoved;
    public static Action OnPlayersChanged;

    /// Used as an internal flag to determine if new players can connect or not
    public static ERoomStatus RoomStatus { get; private set; }

    /// A sorted collection of active PlayerEntities (sorted by ID)
    public static SortedList<int, PlayerEntity> Players { get; private set; }

    /// The maximum number of players to allow in at a time
    public static int MaxPlayers { get; private set; }

    /// Convenience property reference the BoltEntity for our player - will be set once we Instantiate a PlayerEntity
    public static BoltEntity OwnedBoltEntity { get; private set; }
    /// Convenience property reference the PlayerEntity component for our player - will be set once we Instantiate a PlayerEntity
    public static PlayerEntity OwnedPlayerEntity { get; private set; }
    /// Convenience property to reference the SubmarineEntity for our player
    public static SubmarineEntity OwnedSubmarineEntity { get; private set; }

    /// <summary>
    /// Token classes must be registered before any token is serialised. Reset clears state from any
    /// earlier session.
    /// </summary>
    public override void BoltStartBegin()
    {
        BoltNetwork.RegisterTokenClass<SeafloorLobbyToken>();
        BoltNetwork.RegisterTokenClass<ConnectionAcceptToken>();
        BoltNetwork.RegisterTokenClass<ConnectionRejectToken>();
        BoltNetwork.RegisterTokenClass<SubmarineSetupToken>();
        BoltNetwork.RegisterTokenClass<PlayerSetupToken>();
        BoltNetwork.RegisterTokenClass<NetSetupToken>();
        BoltNetwork.RegisterTokenClass<ConnectionRequestToken>();
        BoltNetwork.RegisterTokenClass<FishSetupToken>();
        BoltNetwork.RegisterTokenClass<TorpedoSetupToken>();
        Reset();
    }

    public override void BoltStartDone()
    {
        // The host never passes through ConnectRequest, so it creates its own player here with the
        // fixed ID 1.
        if (BoltNetwork.IsServer)
        {
            PlayerSetupToken playerToken = new PlayerSetupToken();
            {
                playerToken.Name = LobbyHostConfig.PlayerName;
                // Each player gets a random colour. OnPrimarySceneLoaded later copies it into the
                // submarine and net tokens.
                playerToken.CustomColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                playerToken.CustomShape = 5;
                playerToken.ID = 1;
            }

            OwnedBoltEntity = BoltNetwork.Instantiate(BoltPrefabs.Player, playerToken);
            OwnedPlayerEntity = OwnedBoltEntity.GetComponent<PlayerEntity>();
            OwnedSubmarineEntity = null;
        }
        RebuildPlayers();
    }

    /// <summary>
    /// Deferring the reset and the menu load to the done-callback means they run only after Bolt
    /// has finished shutting down.
    /// </summary>
    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        Debug.LogWarning("Bolt is shutting down!");
        registerDoneCallback(BoltShutdownComplete);
    }

    void BoltShutdownComplete()
    {
        Debug.LogWarning("Bolt has shut down! Reloading main menu scene...");
        Reset();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
    }

    public override void Connected(BoltConnection connection)
    {
        if (BoltNetwork.IsClient)
        {
            // This token carries the ID the server chose in ConnectRequest. Copying it into
            // PlayerSetupToken lets PlayerEntity.Attached read the same ID on every peer.
            ConnectionAcceptToken serverTokenData = connection.AcceptToken as ConnectionAcceptToken;
            if (serverTokenData == null)
            {
                Debug.Log(string.Format("====NULL ConnectionAcceptToken, RAW IS '{0}'", connection.AcceptToken));
            }
            
            PlayerSetupToken playerToken = new PlayerSetupToken();
            {
                playerToken.Name = LobbyServerList.PlayerName;
                playerToken.CustomColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                playerToken.CustomShape = 3;
                playerToken.ID = serverTokenData.playerID;
            }

            OwnedBoltEntity = BoltNetwork.Instantiate(BoltPrefabs.Player, playerToken);
            OwnedPlayerEntity = OwnedBoltEntity.GetComponent<PlayerEntity>();
            OwnedSubmarineEntity = null;
        }
        RebuildPlayers();
    }

    /// <summary>
    /// The request token is not inspected. Only the InLobby status accepts: the first client gets
    /// ID 2, the next gets 3, and so on. Starting, InMatch and LeavingMatch all refuse.
    /// </summary>
    public override void ConnectRequest(UdpEndPoint endpoint, Bolt.IProtocolToken token)
    {
        switch (RoomStatus)
        {
            case ERoomStatus.InLobby:
                ConnectionAcceptToken acceptToken = new ConnectionAcceptToken();
                {
                    acceptToken.playerID = nextPlayerID++;
                }
                Debug.Log(string.Format("Accepting connection for endpoint {0} (new id = {1})", endpoint, acceptToken.playerID));
                BoltNetwork.Accept(endpoint, acceptToken);
                break;
            default:
                ConnectionRejectToken rejectToken = new ConnectionRejectToken();
                {
                    Debug.Log(string.Format("Rejecting connection from endpoint {0} status is not InLobby (is {1})", endpoint, RoomStatus));
                    rejectToken.reason = 42;
                    
                }
                BoltNetwork.Refuse(endpoint, rejectToken);
                break;
        }
    }

    public override void Disconnected(BoltConnection connection)
    {
        // On a client, losing the host shuts Bolt down. That leads through BoltShutdownComplete to
        // a reset and the menu scene. The server only refreshes its player list.
        if (BoltNetwork.IsClient)
        {
            Debug.Log("Disconnected from host! Resetting networking");
            BoltNetwork.Shutdown();
        }
        else
        {
            Debug.Log("Client disconnected!");
            RebuildPlayers();
        }
    }

    /// <summary>
    /// Empties Players and refills it by scanning every Bolt entity for a PlayerEntity. Each player
    /// added fires OnPlayerAdded and OnPlayersChanged, so listeners see one changed event per
    /// player rather than one per rebuild.
    /// </summary>
    public static void RebuildPlayers()
    {
        Players.Clear();
        StringBuilder stringBuilder = new StringBuilder();
        foreach (var entity in BoltNetwork.Entities)
        {
            PlayerEntity playerState = entity.GetComponent<PlayerEntity>();
            if (playerState != null)
            {
                // Keeps a player that has already detached from reappearing, for example while its
                // entity is still being torn down.
                if (DisconnectedPlayers.Contains(playerState.ID))
                {
                    Debug.LogWarning(string.Format("Detected PlayerEntity {0} with disconnected ID {1}", playerState.name, playerState.ID));
                    continue;
                }
                if (!Players.ContainsKey(playerState.ID))
                {
                    Players.Add(playerState.ID, playerState);
                    if (OnPlayerAdded != null) OnPlayerAdded(playerState);
                    if (OnPlayersChanged != null) OnPlayersChanged();
                    stringBuilder.Append(string.Format("{0}: \"{1}\" (on entity \"{2}\"), ", playerState.ID, playerState.Name, playerState.name));
                }
                else
                {
                    // When two entities share an ID, the first one enumerated is kept and the
                    // other is only logged.
                    Debug.LogError(string.Format("Got PlayerEntity ${0} with ID {1}, but we already have a player by that ID ({2})!", playerState.name, playerState.ID, Players[playerState.ID].name));
                }
            }
        }
        Debug.Log(string.Format("Refreshed Players (count={0}): [{1}]", Players.Count, stringBuilder));
    }

    public override void EntityAttached(BoltEntity entity)
    {
        // If is player, register to players array
        PlayerEntity playerState = entity.GetComponent<PlayerEntity>();
        if (playerState != null)
        {
            // A duplicate ID is logged and the existing entry stays. The rebuild below then
            // re-reads every entity anyway.
            if (!Players.ContainsKey(playerState.ID))
            {
                Players.Add(playerState.ID, playerState);
                RebuildPlayers();
                if (OnPlayerAdded != null) OnPlayerAdded(playerState);
                if (OnPlayersChanged != null) OnPlayersChanged();
            }
            else
            {
                Debug.LogError(string.Format("Got PlayerEntity ${0} with ID {1}, but we already have a player by that ID ({2})", playerState.name, playerState.ID, Players[playerState.ID].name));
            }
        }
        Fish aFish = entity.GetComponent<Fish>();
        // A fish is added once per ID, and a later entity with the same ID is ignored.
        if (aFish && !fishList.ContainsKey(aFish.ID))
        {
            fishList.Add(aFish.ID, entity);
        }
    }

    public override void EntityDetached(BoltEntity entity)
    {
        Debug.Log(string.Format("Entity Detached: {0}, {1}", entity.name, entity.Controller));
        // If is player, remove from players array
        PlayerEntity playerState = entity.GetComponent<PlayerEntity>();
        if (playerState != null)
        {
            if (Players.ContainsKey(playerState.ID))
            {
                Debug.Log(string.Format("Detached entity was a player (id={0})", playerState.ID));
                Players.Remove(playerState.ID);
                // The ID is marked disconnected before the rebuild, so the rebuild drops it even
                // if the entity is still listed.
                DisconnectedPlayers.Add(playerState.ID);
                RebuildPlayers();
                if (OnPlayerRemoved != null) OnPlayerRemoved(playerState);
                if (OnPlayersChanged != null) OnPlayersChanged();

                // Reference comparison: only detaching our own player clears the owned-entity
                // shortcuts.
                if (playerState == OwnedPlayerEntity)
                {
                    OwnedBoltEntity = null;
                    OwnedPlayerEntity = null;
                    OwnedSubmarineEntity = null;
                }
            }
            else
            {
                Debug.LogError(string.Format("Tried to remove PlayerEntity ${0} with ID {1}, but they weren't present in the Players collection!", playerState.name, playerState.ID));
            }
        }
        Fish aFish = entity.GetComponent<Fish>();
        // A fish is removed only if its ID is listed.
        if (aFish && fishList.ContainsKey(aFish.ID))
        {
            fishList.Remove(aFish.ID);
        }
    }

    public override void SceneLoadLocalDone(string scene)
    {
        switch (scene)
        {
            // Only this scene name starts the match setup. Any other scene load is ignored.
            case "NetworkProto":
                OnPrimarySceneLoaded();
                break;
            default:
                break;
        }
    }

    void OnPrimarySceneLoaded()
    {
        if (BoltNetwork.IsServer)
        {
            // Closing the room first means ConnectRequest refuses anyone who tries to join while
            // submarines are being spawned.
            UpdateRoomStatus(ERoomStatus.Starting);
        }

        // HACK: Spawn our submarine here, since there's nothing else around and it's convenient

        SubmarineSetupToken subToken = new SubmarineSetupToken();
        NetSetupToken netToken = new NetSetupToken();
        if (OwnedPlayerEntity)
        {
            PlayerEntity playerEnt = OwnedPlayerEntity.GetComponent<PlayerEntity>();
            if (playerEnt)
            {
                // This needs a SpawnPlatform in the loaded scene.
                var spawns = UnityEngine.Object.FindObjectOfType<SpawnPlatform>().spawnLocations;
                subToken.color = playerEnt.CustomColor;
                subToken.id = playerEnt.ID;
                // The spawn point is chosen by player ID modulo the number of spawn points. With 4
                // spawns, ID 2 uses index 2, while IDs 1 and 5 both use index 1.
                Vector3 spawnPos = spawns[playerEnt.ID % spawns.Length].position;
                Quaternion spawnRot = spawns[playerEnt.ID % spawns.Length].rotation;

                netToken.color = playerEnt.CustomColor;
                netToken.playerID = playerEnt.ID;


                playerEnt.state.Submarine = BoltNetwork.Instantiate(BoltPrefabs.Submarine, subToken, spawnPos, spawnRot);
                // Set entity ID for player's net
                netToken.subEntityID = playerEnt.state.Submarine.NetworkId.PackedValue;
                playerEnt.state.Net = BoltNetwork.Instantiate(BoltPrefabs.Net, netToken);
            }
        }
    }

    /// <summary>
    /// Returns all session state to the lobby defaults. It runs before Bolt starts and again after
    /// it shuts down.
    /// </summary>
    void Reset()
    {
        RoomStatus = ERoomStatus.InLobby;
        Players = new SortedList<int, PlayerEntity>();
        DisconnectedPlayers = new HashSet<int>();
        OwnedBoltEntity = null;
        OwnedPlayerEntity = null;
        OwnedSubmarineEntity = null;
    }

    /// <summary>
    /// Only the server may change the status. The new status is sent to the matchmaking session
    /// inside a SeafloorLobbyToken, so the status travels with the session data. On a client the
    /// call only logs an error.
    /// </summary>
    public static void UpdateRoomStatus(ERoomStatus inStatus)
    {
        if (!BoltNetwork.IsServer)
        {
            Debug.LogError(string.Format("UpdateRoomStatus({0}) called on client!", inStatus));
            return;
        }

        Debug.Log(string.Format("Update RoomStatus: {0} -> {1}", RoomStatus, inStatus));
        RoomStatus = inStatus;
        var token = new SeafloorLobbyToken();
        token.status = RoomStatus;
        BoltMatchmaking.UpdateSession(token);
    }
}
