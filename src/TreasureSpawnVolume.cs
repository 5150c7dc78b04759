/*
 * Gives random spawn points inside this object's collider. At Start it registers with
 * TreasureManager, which relies on TreasureManager.Singleton having been assigned in that
 * manager's Awake.
 */
using UnityEngine;

public class TreasureSpawnVolume : MonoBehaviour {
    private Collider spawnVolume;

    private void Awake() {
        spawnVolume = this.GetComponent<Collider>();
        if (spawnVolume == null) {
            Debug.LogError("Treasure spawn volume \"" + this.name + "\" has no spawn volume! Disabling...");
            this.gameObject.SetActive(false);
            return;
        }
        // Made a trigger so the volume doesn't physically block anything passing through it.
        spawnVolume.isTrigger = true;
    }

    void Start() {
        TreasureManager.Singleton.RegisterSpawnVolume(this);
    }

    public Vector3 GetRandomPosition() {
        return RandomPointInCollider(spawnVolume);
    }

    public static Vector3 RandomPointInCollider(Collider volume, int recursionLevel=0) {
        var position = new Vector3(
            Random.Range(volume.bounds.min.x, volume.bounds.max.x),
            Random.Range(volume.bounds.min.y, volume.bounds.max.y),
            Random.Range(volume.bounds.min.z, volume.bounds.max.z)
        );
         
        // ClosestPoint returns a point unchanged when it lies inside the collider, so a difference
        // means the sample fell outside. Levels 0 through 4 each draw a sample. A call at level 5
        // discards its own sample, logs an error and returns the transform position.
        if (position != volume.ClosestPoint(position) && recursionLevel < 5) {
            position = RandomPointInCollider(volume, recursionLevel + 1);
        }
        else if (recursionLevel >= 5) {
            Debug.LogError(string.Format("Failed to spawn a point in collider \"{0}\" - hit maximum number of tries {1}. Is the collider configured properly?",
                volume.name, 5));
            return volume.transform.position;
        }
        return position;
    }
}
