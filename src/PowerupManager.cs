/*
 * Spawns powerups at fixed points, keeps them the same on every peer, and tracks which points are
 * in use. Only the server decides to spawn. Every spawnRate seconds during an active round it
 * picks a free spawn point and a prefab, and sends a PowerupSpawnEvent. The OnEvent handlers
 * create the object, record it by byte ID and mark its point as occupied. They also resolve
 * PowerupPickupEvents back to the powerup and the collecting submarine. spawnedPowerups and
 * occupiedLocations are shared state that only these handlers change.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerupManager : Bolt.GlobalEventListener
{
    /// <summary>
    /// Set in Awake; a later instance replaces and deactivates an earlier one.
    /// </summary>
    public static PowerupManager Singleton { get; private set; }

    public bool LogVerbose = false;

    /// <summary>
    /// Order matters: events send an index into this list, so every peer needs the same prefabs in
    /// the same order.
    /// </summary>
    public List<GameObject> powerupPrefabs = new List<GameObject>();
    [Tooltip("Attempt to spawn a new powerup prefab every X seconds")]
    public float spawnRate = 24f;

    /// <summary>
    /// Starts at 0, so the first spawn attempt happens on the first server frame of an active
    /// round.
    /// </summary>
    private float nextSpawnTime;
    private List<TreasureSpawnVolume> spawnVolumes = new List<TreasureSpawnVolume>();

    public Transform[] spawnLocations;
    /// <summary>
    /// Parallel to spawnLocations by index; true while a powerup spawned there has not been picked
    /// up.
    /// </summary>
    private bool[] occupiedLocations;

    /// <summary>
    /// Live powerups by network ID. Entries are added on spawn events and removed on pickup events.
    /// </summary>
    private Dictionary<byte, Powerup> spawnedPowerups = new Dictionary<byte, Powerup>();
    private byte nextPowerupId = 0;

    private void Awake()
    {
        if(Singleton != null)
        {
            Debug.LogError("More than one PowerupManager in scene! Overriding \"" + Singleton.name + "\" with \"" + name + "\"...");
            Singleton.gameObject.SetActive(false);
        }

        Singleton = this;

        if(powerupPrefabs.Count == 0)
        {
            Debug.LogError("PowerupManager has no powerup prefabs configured! Disabling...");
            gameObject.SetActive(false);
        }

        if(spawnLocations.Length == 0)
        {
            Debug.LogError("PowerupManager has now spawn locations configured! Disabling...");
            gameObject.SetActive(false);
        }

        // One flag per spawn location, all initially free.
        occupiedLocations = new bool[spawnLocations.Length];
        for (int i = 0; i < occupiedLocations.Length; i++)
        {
            occupiedLocations[i] = false;
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Only the server schedules spawns; clients learn about powerups through the spawn event
        // alone.
        if (!BoltNetwork.IsServer)
        {
            return;
        }

        if(!ShowdownMatchController.Singleton.IsRoundActive)
        {
            return;
        }

        if(Time.time >= nextSpawnTime)
        {
            AttemptSpawnPowerup();
            // The next attempt is scheduled whether or not a point was found. With spawnRate 24, a
            // failed attempt at 10s means the next try is at 34s.
            nextSpawnTime = Time.time + spawnRate;
        }
    }

    // Try a few random spawn points, give up if all picks are occupied
    private int TryGetSpawnPointIdx()
    {
        // Picks are random with replacement, so this can fail even when some point is free. With
        // one free point out of 4, each pick has a 1 in 4 chance of finding it.
        for (int i = 0; i < 4; i++)
        {
            int idx = Random.Range(0, spawnLocations.Length);
            if (!occupiedLocations[idx])
            {
                return idx;
            }
        }

        return -1;
    }

    private void AttemptSpawnPowerup()
    {
        // 0-255; an ID still held by an unpicked powerup is skipped after the counter wraps
        while (spawnedPowerups.ContainsKey(nextPowerupId)) nextPowerupId++;
        // The ID is taken before a spawn point is chosen, so an attempt with no free point still
        // advances the counter.
        byte thisPowerupId = nextPowerupId++;

        // [0,count)
        var powerupIdx = Random.Range(0, powerupPrefabs.Count);

        int spawnPoint = TryGetSpawnPointIdx();

        if (spawnPoint >= 0)
        {
            var location = spawnLocations[spawnPoint].position;

            // Raise the event!
            var evnt = PowerupSpawnEvent.Create();
            evnt.ID = thisPowerupId;
            evnt.PrefabIndex = powerupIdx;
            evnt.Position = location;
            evnt.SpawnPointIdx = spawnPoint;
            evnt.Send();

            if (LogVerbose)
            {
                Debug.Log(string.Format("Raised PowerupSpawnEvent event: ID={0}, PrefabIndex={1}, Position={2}",
                        thisPowerupId, powerupIdx, location.ToString("N2")));
            }
        }
    }

    public override void OnEvent(PowerupSpawnEvent evnt)
    {
        // IDs are stored as bytes here, matching the byte keys the server assigned.
        byte powerupID = (byte)evnt.ID;

        // Indices are checked before use, because they arrive over the network and index local
        // arrays.
        if (evnt.PrefabIndex < 0 || evnt.PrefabIndex >= powerupPrefabs.Count)
        {
            Debug.LogError(string.Format("Ignoring PowerupSpawnEvent with out of range PrefabIndex {0}!", evnt.PrefabIndex));
            return;
        }

        if (evnt.SpawnPointIdx < 0 || evnt.SpawnPointIdx >= occupiedLocations.Length)
        {
            Debug.LogError(string.Format("Ignoring PowerupSpawnEvent with out of range SpawnPointIdx {0}!", evnt.SpawnPointIdx));
            return;
        }

        GameObject powerupPrefab = powerupPrefabs[evnt.PrefabIndex];
        Vector3 location = evnt.Position;

        // Parented under the manager, so the powerups are destroyed along with it.
        var powerupObj = Instantiate(powerupPrefab, location, Quaternion.identity, this.transform);

        var powerup = powerupObj.GetComponent<Powerup>();
        powerup.ID = powerupID;
        powerup.SpawnLocationIdx = (byte)evnt.SpawnPointIdx;
        powerup.typeIdx = (byte)evnt.PrefabIndex;

        // Dictionary.Add throws on a duplicate key; the server only picks IDs that are absent from
        // this dictionary.
        spawnedPowerups.Add(powerupID, powerup);

        // The point is marked here, when the event is handled, not when the server picks it.
        occupiedLocations[evnt.SpawnPointIdx] = true;

        if (LogVerbose)
        {
            Debug.Log(string.Format("Got SpawnPowerup event: ID={0}, PrefabIndex={1} (prefab={2}), Position={3}, spawned powerup object={4}",
            powerupID, evnt.PrefabIndex, powerupPrefab.name, location.ToString("N2"), powerupObj.name));
        }
    }

    public override void OnEvent(PowerupPickupEvent evnt)
    {
        byte powerupID = (byte)evnt.ID;

        Powerup powerup;
        if (!spawnedPowerups.TryGetValue(powerupID, out powerup))
        {
            Debug.LogError(string.Format("Ignoring PowerupPickupEvent for unknown powerup ID {0}!", powerupID));
            return;
        }

        // The entry is removed and the point freed before the submarine lookup, so both the
        // success and the failure path release the spot.
        spawnedPowerups.Remove(powerupID);
        occupiedLocations[powerup.SpawnLocationIdx] = false;

        // The picker is resolved from its network ID; if no matching entity or submarine exists,
        // the powerup is destroyed at once with no animation.
        var boltEntity = BoltNetwork.FindEntity(evnt.PickedUpBy);
        var sub = boltEntity != null ? boltEntity.GetComponent<SubmarineEntity>() : null;
        if (sub == null)
        {
            Debug.LogError(string.Format("No SubmarineEntity found on BoltEntity with NetworkId {0} from PowerupPickupEvent!", evnt.PickedUpBy));
            Destroy(powerup.gameObject);
            return;
        }

        // Hands the powerup the submarine so its own Update runs the fly-in and the destroy.
        powerup.HandlePickup(sub);

        if (LogVerbose)
        {
            Debug.Log(string.Format("Got PowerupPickupEvent event: ID={0}, pickedUpBy={1} ({2})",
                evnt.ID, evnt.PickedUpBy, sub?.name));
        }
    }
}
