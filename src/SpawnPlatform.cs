using UnityEngine;

/// <summary>
/// Holds spawn transforms; it must have at least one, since spawning takes an ID modulo its length.
/// </summary>
public class SpawnPlatform : MonoBehaviour
{
    public Transform[] spawnLocations;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
