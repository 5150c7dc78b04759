/*
 * Runs only on the server: the first frame a round is active it spawns three schools, then keeps
 * counting down a random 8–16 second timer and adds one school per expiry while fewer than
 * maxSchools exist. Each school is placed at a random spawn transform and registered in the
 * schools dictionary under an ID taken from a static counter. The first server instance becomes
 * SharedInstance, which School uses to unregister itself. ClearAllFish empties that dictionary and
 * restarts the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishSpawner : MonoBehaviour
{

    public float spawnIntervalMin = 8f;
    public float spawnIntervalMax = 16f;
    public int maxSchools = 16;

    // global index counter for generating unique school IDs
    public static int nextSchoolID = 0;
    /// <summary>
    /// Shared across all schools: School.Start takes fish IDs from here, so fish IDs stay unique
    /// across every school spawned.
    /// </summary>
    public static int nextFishID = 0;

    // retain references to all created schools so we can look them up later
    [HideInInspector]
    public Dictionary<int, School> schools = new Dictionary<int, School>();

    // this is just for testing, spawn locations would be an input depending on where pellets spawn
    public float minX = -30f;
    public float minZ = -30f;
    public float maxX = 30f;
    public float maxZ = 30f;

    public Transform[] spawnLocations;
    public GameObject schoolPrefab;

    private float countdown = 0f;

    public static FishSpawner SharedInstance;

    private bool hasStarted = false;

    private void Awake()
    {
        if (BoltNetwork.IsServer)
        {
            if (FishSpawner.SharedInstance == null)
            {
                FishSpawner.SharedInstance = this;
            }

            // The timer is seeded only on the server, since Update does nothing on clients.
            countdown = UnityEngine.Random.Range(spawnIntervalMin, spawnIntervalMax);
        }
    }

    private void SpawnSchool()
    {
        int randomLocation = UnityEngine.Random.Range(0, spawnLocations.Length);

        float randomX = UnityEngine.Random.Range(minX, maxX);
        float randomZ = UnityEngine.Random.Range(minZ, maxZ);

        Vector3 position = spawnLocations[randomLocation].position;
        // Height is forced to zero so every school sits on the XZ play plane whatever the spawn
        // transform's height.
        position.y = 0f;

        GameObject go = GameObject.Instantiate(schoolPrefab, position, Quaternion.identity);
        School schoolScript = go.GetComponent<School>();
        schoolScript.ID = nextSchoolID;
        nextSchoolID++;

        // Add throws on a duplicate key, so IDs rely on nextSchoolID only ever growing.
        schools.Add(schoolScript.ID, schoolScript);

    }

    void Start()
    {

    }

    public void ClearAllFish()
    {
        while (schools.Count > 0)
        {
            // A fresh enumerator is taken every pass because the loop removes entries, and that
            // would invalidate any enumerator already in use.
            Dictionary<int, School>.KeyCollection.Enumerator keys = schools.Keys.GetEnumerator();
            keys.MoveNext();
            School school = schools[keys.Current];
            school.Clear();
            // The entry is removed before the GameObject is destroyed, so no later lookup sees a
            // school that is being torn down.
            schools.Remove(school.ID);
            GameObject.Destroy(school.gameObject);
        }

        countdown = UnityEngine.Random.Range(spawnIntervalMin, spawnIntervalMax);
    }

    private void Update()
    {
        if (BoltNetwork.IsServer)
        {

            ShowdownMatchController matchController = ShowdownMatchController.Singleton;

            if (hasStarted && !matchController.IsRoundActive)
            {
                // Round has ended, set hasStarted to false and reinitialize schools
                hasStarted = false;
            }
            // When the round first becomes active, this spawns three schools at once and restarts
            // the timer from the same range.
            if (!hasStarted && matchController && matchController.IsRoundActive)
            {
                hasStarted = true;

                SpawnSchool();
                SpawnSchool();
                SpawnSchool();

                countdown = UnityEngine.Random.Range(spawnIntervalMin, spawnIntervalMax);
            }

            if (matchController && matchController.IsRoundActive)
            {
                countdown -= Time.deltaTime;
                if (countdown < 0f)
                {
                    countdown = UnityEngine.Random.Range(spawnIntervalMin, spawnIntervalMax);

                    // The timer is re-rolled before the cap is checked, so an expiry at the cap is
                    // dropped rather than retried next frame. For example, with 16 schools a 12
                    // second wait simply passes.
                    if (schools.Count < maxSchools)
                    {
                        SpawnSchool();
                    }
                }
            }



        }


    }
}
