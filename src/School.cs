/*
 * Server-side flocking for one group of networked fish. On Start it spawns the starting fish at
 * random points within a radius of the school. Each frame, Update collects every player's net,
 * then for each fish adds weighted separation, shared alignment, cohesion toward the group center
 * and net avoidance. It subtracts the fish's current velocity and clamps the result to MaxAccel
 * before handing it to Fish.Move. RemoveFish disbands the whole school once fewer than three fish
 * are left, unregistering it from FishSpawner's dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class School : MonoBehaviour
{

    public int ID = -1;

    [SerializeField, Tooltip("Starting count of fish to spawn")]
    private int _StartingFishCount = 15;

    [SerializeField, Tooltip("Radius of circle fish are spawned in")]
    private float _StartingFishSpawnDensity = 10f;

    [SerializeField, Tooltip("Fish prefab used when spawning fish for the school")]
    private Fish _FishPrefab;

    [SerializeField, Tooltip("Behavior all fish in the school will use")]
    private SchoolingBehavior _SchoolingBehavior;

    [SerializeField, Tooltip("Max speed any fish in the school can swim at")]
    private float _MaxSpeed = 4f;

    [SerializeField, Tooltip("distance from other fish in the school that each fish will try to retain")]
    private float _TooCloseRadius = 5f;

    [SerializeField, Tooltip("max acceleration/deceleration any fish in the school can do")]
    public float _MaxAccel = 0.02f;

    public float MaxSpeed { get { return _MaxSpeed; } }
    public float MaxAccel { get { return _MaxAccel; } }
    public float TooCloseRadius { get { return _TooCloseRadius; } }

    /// <summary>
    /// These weights scale each steering term in Update before the terms are summed. Separation
    /// outweighs the rest by default.
    /// </summary>
    public float CohesionWeight = 1f;
    public float SeparationWeight = 1.3f;
    public float AlignmentWeight = 1f;

    public float NetAvoidanceWeight = 1f;

    private List<Fish> _AllFish = new List<Fish>();

    /// <summary>
    /// Rebuilt from scratch every server frame, so nets that appear or disappear are picked up
    /// without any bookkeeping.
    /// </summary>
    private List<NetEntity> _NetEntities = new List<NetEntity>();

    private void Awake()
    {
        _AllFish = new List<Fish>(_StartingFishCount);
    }

    private void Start()
    {
        if (BoltNetwork.IsServer)
        {
            for (int i = 0; i < _StartingFishCount; i++)
            {
                // generate random offset circle
                Vector2 offsetCircle = Random.insideUnitCircle * _StartingFishSpawnDensity;
                // position our circle in the xz plane
                Vector3 offset = new Vector3(offsetCircle.x, 0f, offsetCircle.y);

                // The offset is relative to the school's own position, so fish start within
                // _StartingFishSpawnDensity units of it on the XZ plane.
                offset += transform.position;

                FishSetupToken token = new FishSetupToken();
                token.id = FishSpawner.nextFishID;
                FishSpawner.nextFishID++;

                token.schoolID = ID;

                // Each fish starts with a random heading about the vertical axis.
                Fish fish = BoltNetwork.Instantiate(BoltPrefabs.Fish, token, offset, Quaternion.Euler(Vector3.up * Random.Range(0, 360)))
                    .GetComponent<Fish>();

                _AllFish.Add(fish);
            }
        }
    }

    public void Clear()
    {
        // Iterating backward keeps RemoveAt from shifting the fish that have not been visited yet.
        for (int i = _AllFish.Count - 1; i >= 0; i--)
        {
            Fish f = _AllFish[i];
            _AllFish.RemoveAt(i);
            BoltNetwork.Destroy(f.gameObject);
        }
    }

    public void RemoveFish(Fish fish)
    {
        _AllFish.Remove(fish);
        BoltNetwork.Destroy(fish.gameObject);

        // For example, with three fish one capture leaves two, so the last two are destroyed as
        // well and the school removes itself.
        if (_AllFish.Count < 3)
        {
            for (int i = _AllFish.Count - 1; i >= 0; i--)
            {
                Fish f = _AllFish[i];
                _AllFish.RemoveAt(i);
                BoltNetwork.Destroy(f.gameObject);
            }

            // This relies on FishSpawner.SharedInstance being set, which happens only in a server
            // Awake.
            FishSpawner.SharedInstance.schools.Remove(ID);
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (BoltNetwork.IsServer)
        {
            // not the best method but assume the school is empty until we hear otherwise
            _NetEntities.Clear();
            // cache net entities from server
            foreach (PlayerEntity playerEntity in NetworkCore.Players.Values)
            {
                if (playerEntity != null && playerEntity.state.Net != null)
                {
                    _NetEntities.Add(playerEntity.state.Net.GetComponent<NetEntity>());
                }
            }

            Vector3 centerOfSchool = CalculateCenterOfSchool();

            Vector3 schoolAlignment = CalculateAlignmentOfSchool();

            foreach (Fish f in _AllFish)
            {
                // The weighted terms form a desired velocity, and subtracting f.Velocity turns it
                // into a steering change. Net avoidance is measured from the school center, so
                // every fish gets the same push.
                Vector3 move = Separation(f) * SeparationWeight +
                                schoolAlignment * AlignmentWeight +
                                Cohesion(f, centerOfSchool) * CohesionWeight +
                                AvoidNets(centerOfSchool, _NetEntities) * NetAvoidanceWeight -
                                f.Velocity;
                // With the default 0.02, any steering change is capped at a length of 0.02 per
                // frame, however far the desired velocity is from the current one.
                move = Vector3.ClampMagnitude(move, MaxAccel);
                f.Move(move);

            }

        }
    }

    private Vector3 CalculateCenterOfSchool()
    {
        if (_AllFish.Count == 0)
        {
            return Vector3.zero;
        }

        // Calculating the average of all positions
        Vector3 center = Vector3.zero;
        foreach (Fish fish in _AllFish)
        {

            center += fish.transform.position;
        }

        center /= _AllFish.Count;
        // Height is dropped so cohesion pulls only across the XZ plane.
        center.y = 0f;

        return center;
    }

    private Vector3 CalculateAlignmentOfSchool()
    {
        if (_AllFish.Count == 0)
        {
            return Vector3.zero;
        }

        // Calculating the average of the forwards of all fish
        Vector3 alignment = Vector3.zero;
        foreach (Fish fish in _AllFish)
        {
            alignment += fish.transform.forward;
        }

        alignment /= _AllFish.Count;
        alignment.y = 0f;

        // The mean forward has length 1 when all fish agree and less when they diverge. For
        // example, it scales to 4 when all fish are aligned, and the clamp caps it at MaxSpeed.
        alignment *= MaxSpeed;
        alignment = Vector3.ClampMagnitude(alignment, MaxSpeed);

        return alignment;
    }

    private Vector3 Separation(Fish inFish)
    {
        Vector3 center = inFish.transform.position;
        Vector3 separation = Vector3.zero;

        int tooCloseFish = 0;

        foreach (Fish fish in _AllFish)
        {
            // Fish are matched by ID, so a fish never pushes away from itself.
            if (fish.ID != inFish.ID)
            {
                Transform fishTx = fish.transform;
                float distanceToFish = Vector3.Distance(center, fishTx.position);

                if (distanceToFish < TooCloseRadius)
                {
                    // The push grows as fish close in. With a radius of 5, a neighbor at 2.5 gives
                    // a magnitude of 2, and one at the edge gives about 1.
                    Vector3 adjustment = (center - fishTx.position).normalized * TooCloseRadius / distanceToFish;
                    separation += adjustment;
                    tooCloseFish++;
                }
            }
        }

        if (tooCloseFish > 0)
        {
            // Averaging keeps a crowded fish from getting a larger push just because it has more
            // neighbors.
            separation /= tooCloseFish;
        }
        separation = Vector3.ClampMagnitude(separation, MaxSpeed);

        return separation;
    }

    private Vector3 Cohesion(Fish inFish, Vector3 inCenterOfSchool)
    {
        // Points from the fish to the school center. Its length is the distance to the center, up
        // to MaxSpeed.
        return Vector3.ClampMagnitude(inCenterOfSchool - inFish.transform.position, MaxSpeed);
    }


    private Vector3 AvoidNets(Vector3 inCenterOfSchool, List<NetEntity> inNetEntities)
    {
        Vector3 avoidance = Vector3.zero;

        int tooCloseToNetPoints = 0;

        foreach (NetEntity entity in inNetEntities)
        {
            // aim for every third vertex along the net, I magic number this because
            // net vertices are create with four corners for visual reasons
            List<Vector3> netVertices = entity.Vertices;
            for (int i = 0; i < netVertices.Count; i += 3)
            {
                Vector3 position = netVertices[i];

                float distanceToPoint = Vector3.Distance(inCenterOfSchool, position);

                if (distanceToPoint < TooCloseRadius)
                {
                    // Points away from the net vertex and follows the same TooCloseRadius /
                    // distance rule as Separation.
                    Vector3 adjustment = -(position - inCenterOfSchool).normalized * TooCloseRadius / distanceToPoint;
                    avoidance += adjustment;
                    tooCloseToNetPoints++;
                }
            }
        }
        // Averaged over the close points of all nets, then clamped once.
        if (tooCloseToNetPoints > 1)
        {
            avoidance /= tooCloseToNetPoints;
        }
        avoidance = Vector3.ClampMagnitude(avoidance, MaxSpeed);
        return avoidance;
    }
}
