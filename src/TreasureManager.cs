/*
 * On the server, a timer picks a random registered volume and prefab and announces each new
 * treasure with a network event. Handling that event instantiates the treasure under this object
 * and records it by its byte ID. A pickup event looks up that ID, removes the entry and passes the
 * treasure to the submarine that picked it up. Spawn volumes register themselves, and each round
 * start destroys every recorded treasure.
 */
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;

public class TreasureManager : GlobalEventListener {
    public List<GameObject> treasurePrefabs = new List<GameObject>();
    public bool LogVerbose;
    [Tooltip("Spawn a new treasure prefab every X seconds per player")]
    public float spawnRatePerPlayer = 11f;
    /// <summary>
    /// Starts at 0, so the server spawns a treasure on its first Update in an active round.
    /// </summary>
    float nextSpawnTime;
    /// <summary>
    /// Incremented once per spawn; as a byte it wraps from 255 back to 0.
    /// </summary>
    byte nextTreasureId;

    static public TreasureManager Singleton { get; private set; }

    List<TreasureSpawnVolume> spawnVolumes = new List<TreasureSpawnVolume>();
    Dictionary<byte, Treasure> spawnedTreasures = new Dictionary<byte, Treasure>();

    private void Awake() {
        // A later instance takes over, and the earlier one's GameObject is disabled.
        if (Singleton != null) {
            Debug.LogError("More than one TreasureManager in scene! Overriding \"" + Singleton.name + "\" with \"" + this.name + "\"...");
            Singleton.gameObject.SetActive(false);
        }

        Singleton = this;

        // Singleton stays assigned to this instance even when it disables itself here.
        if (treasurePrefabs.Count == 0) {
            Debug.LogError("TreasureManager has no treasure prefabs configured! Disabling...");
            this.gameObject.SetActive(false);
            return;
        }
    }

    void Start() {
        // The round-start subscription waits until the match controller is ready and passes itself
        // to this callback.
        ShowdownMatchController.RegisterSingletonReadyHACK((ctrl) => {
            ctrl.OnRoundStarted += CleanupTreasure;
        });
    }

    private void CleanupTreasure() {
        foreach (var kvp in spawnedTreasures) {
            Destroy(kvp.Value.gameObject);
        }
        spawnedTreasures.Clear();
    }

    private void Update() {
        // Only the server decides spawns; other peers only react to the events.
        if (!BoltNetwork.IsServer) return;
        if (!ShowdownMatchController.Singleton.IsRoundActive) return;

        if (Time.time >= nextSpawnTime) {
            SpawnTreasure();
            // The interval shrinks as players join: 11 seconds with 4 players gives a spawn every
            // 2.75 seconds.
            nextSpawnTime = Time.time + (spawnRatePerPlayer / NetworkCore.Players.Count);
        }
    }

    public void RegisterSpawnVolume(TreasureSpawnVolume volume) {
        // A duplicate is warned about and ignored, so each volume appears once in the random pick.
        if (spawnVolumes.Contains(volume)) {
            Debug.LogWarning("TreasureManager.RegisterSpawnVolume called for a volume that's already registered (" + volume.name + ")!");
            return;
        }
        spawnVolumes.Add(volume);
    }

    public void UnregisterSpawnVolume(TreasureSpawnVolume volume) {
        spawnVolumes.Remove(volume);
    }

    private TreasureSpawnVolume GetRandomSpawnVolume() {
        // The integer Random.Range excludes its maximum, so each registered volume is equally
        // likely.
        var idx = Random.Range(0, spawnVolumes.Count);
        return spawnVolumes[idx];
    }

    private void SpawnTreasure() {
        var thisId = nextTreasureId;
        nextTreasureId++;
        var prefabIdx = Random.Range(0, treasurePrefabs.Count);
        var spawnLocation = GetRandomSpawnVolume().GetRandomPosition();

        var spawnEvt = TreasureSpawnEvent.Create();
        spawnEvt.ID = thisId;
        spawnEvt.PrefabIndex = prefabIdx;
        spawnEvt.Position = spawnLocation;
        spawnEvt.Send();

        if (LogVerbose) {
            Debug.Log(string.Format("Raised TreasureSpawnEvent event: ID={0}, PrefabIndex={1}, Position={2}",
                thisId, prefabIdx, spawnLocation.ToString("N2")));
        }
    }

    public override void OnEvent(TreasureSpawnEvent evnt) {
        // The ID is cast to byte to match the dictionary key used for lookups on pickup.
        var thisId = (byte)evnt.ID;
        var prefab = treasurePrefabs[evnt.PrefabIndex];
        var position = evnt.Position;

        GameObject spawnedTreasureObject = Instantiate(prefab, position, Quaternion.identity, this.transform);
        var spawnedTreasure = spawnedTreasureObject.GetComponent<Treasure>();
        spawnedTreasure.ID = thisId;
        // The stored entry lets a later pickup event or round cleanup find this object by ID.
        spawnedTreasures.Add(thisId, spawnedTreasure);

        if (LogVerbose) {
            Debug.Log(string.Format("Got SpawnTreasure event: ID={0}, PrefabIndex={1} (prefab={2}), Position={3}, " +
                "spawned treasure object={4}",
                thisId, evnt.PrefabIndex, prefab.name, position.ToString("N2"), spawnedTreasureObject.name));
        }
    }

    public override void OnEvent(TreasurePickupEvent evnt) {
        var thisId = (byte)evnt.ID;
        // An unknown ID, such as a second pickup of the same treasure or a pickup of treasure already
        // cleaned up at round start, is ignored.
        Treasure thisTreasure;
        if (!spawnedTreasures.TryGetValue(thisId, out thisTreasure)) {
            Debug.LogError(string.Format("Ignoring TreasurePickupEvent for unknown treasure ID {0}!", thisId));
            return;
        }

        // The entry is removed before the picker is resolved, so the ID is used up even when no
        // submarine is found, and the treasure is then destroyed.
        spawnedTreasures.Remove(thisId);
        var pickedUpBy = BoltNetwork.FindEntity(evnt.PickedUpBy);
        var subEntity = pickedUpBy != null ? pickedUpBy.GetComponent<SubmarineEntity>() : null;
        if (subEntity == null) {
            Debug.LogError(string.Format("No SubmarineEntity found on BoltEntity with NetworkId {0} from TreasurePickupEvent!", evnt.PickedUpBy));
            Destroy(thisTreasure.gameObject);
            return;
        }

        // The treasure's own HandlePickup decides what picking it up does to the submarine.
        thisTreasure.HandlePickup(subEntity);
        if (LogVerbose) {
            Debug.Log(string.Format("Got TreasurePickupEvent event: ID={0}, pickedUpBy={1} ({2})",
                evnt.ID, evnt.PickedUpBy, subEntity?.name));
        }
    }
}
