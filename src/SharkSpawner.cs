using UnityEngine;

public class SharkSpawner : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Only the server spawns the shark; Bolt replicates it to clients.
        if (BoltNetwork.IsServer)
        {
            BoltNetwork.Instantiate(BoltPrefabs.SharkAI);
        }
    }
}
