using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's trailing net. The owner writes points into the networked state as a ring buffer of
/// BaseIndex plus PointCount, and every peer rebuilds the mesh from that state each frame.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class NetEntity : Bolt.EntityEventListener<INetState>
{

 	private AudioSource[] sounds => GetComponents<AudioSource>();
    private AudioSource airCut;
    private AudioSource catchSound;

    public int PlayerID { get; private set; }

    public Material material;
    private List<Vector3> vertices;
    private List<Vector2> uv0;
    private List<int> triangles;
    private Mesh netMesh;

    public bool isDrawing;
    public float lineWidth = 0.5f;
    public float drawDistance = 1f;
    public float baseDrawDistance = 1f;

    private Vector2 lastPos;

    private Transform playerTransform;

    private NetCircles circles;

    private SubmarineEntity _PlayerSub;

    public List<Vector3> Vertices { get { return vertices; } }

    void Start()
    {
        drawDistance = baseDrawDistance;
        // Expects at least two AudioSources on this object, used in order as cut and catch sounds.
        airCut = sounds[0];
        catchSound = sounds[1];
    }

    public override void OnEvent(NetClearEvent clearEvent)
    {
        isDrawing = false;
        Clear();
    }

    public override void Attached()
    {
        NetSetupToken token = entity.AttachToken as NetSetupToken;
        PlayerID = token.playerID;

        // The sub entity must already be attached, or FindEntity returns nothing and the next line
        // throws.
        var subEntity = BoltNetwork.FindEntity(new Bolt.NetworkId(token.subEntityID));
        _PlayerSub = subEntity.GetComponent<SubmarineEntity>();

        playerTransform = _PlayerSub.subPropeller.transform;

        var selfRenderer = GetComponent<Renderer>();
        selfRenderer.material.color = token.color;

        netMesh = new Mesh();
        netMesh.MarkDynamic();
        circles = GetComponentInChildren<NetCircles>();
        circles.GetComponent<Renderer>().material.color = token.color;

        circles.mesh = new Mesh();
        circles.mesh.MarkDynamic();

        MeshFilter myFilter = GetComponent<MeshFilter>();
        if (myFilter)
        {
            myFilter.mesh = netMesh;
        }

        int numVertices = state.Points.Length;
        // Each segment adds 4 vertices and 6 triangle indices, so buffers are presized from the
        // ring capacity.
        vertices = new List<Vector3>(numVertices * 4);
        uv0 = new List<Vector2>(numVertices * 4);
        triangles = new List<int>(numVertices * 6);

        MeshFilter circleFilter = circles.GetComponent<MeshFilter>();
        if (circleFilter)
        {
            circleFilter.mesh = circles.mesh;
        }

        circles.vertices = new List<Vector3>(numVertices * 4);
        circles.uv0 = new List<Vector2>(numVertices * 4);
        circles.triangles = new List<int>(numVertices * 6);

        if (entity.IsOwner)
        {
            state.PointCount = 0;
            state.BaseIndex = 0;
        }
    }

    private void Clear()
    {
        vertices.Clear();
        uv0.Clear();
        triangles.Clear();

        netMesh.Clear();

        circles.vertices.Clear();
        circles.uv0.Clear();
        circles.triangles.Clear();
        circles.mesh.Clear();

        if (entity.IsOwner)
        {
            state.PointCount = 0;
            state.BaseIndex = 0;
        }
    }

    public bool IsCuttingOtherNet(BoltEntity otherNetEntity)
    {
        NetEntity otherNet = otherNetEntity.GetComponent<NetEntity>();
        if (otherNet && otherNet.state.PointCount > 1)
        {
            Vector2 playerPos = new Vector2(this.playerTransform.position.x, this.playerTransform.position.z);
            for (int i = 0; i < otherNet.state.PointCount - 1; i++)
            {
                // Walks the other net's ring from its oldest point, wrapping modulo capacity, and
                // tests consecutive pairs.
                Vector2 otherNetPos = otherNet.state.Points[(otherNet.state.BaseIndex + i) % otherNet.state.Points.Length];
                Vector2 otherNetPos2 = otherNet.state.Points[(otherNet.state.BaseIndex + i + 1) % otherNet.state.Points.Length];
                // Uses last frame's position, so this must run before lastPos is updated in
                // SimulateOwner.
                if (DoSegmentsIntersect(this.lastPos, playerPos, otherNetPos, otherNetPos2))
                {
                    airCut.Play();
                    return true;
                }
            }
        }
        return false;
    }

    public override void SimulateOwner()
    {
        foreach (PlayerEntity playerEntity in NetworkCore.Players.Values)
        {
            // Skips the local player's own net. Self-crossing is handled instead by
            // WouldSelfIntersect.
            if (playerEntity == NetworkCore.OwnedPlayerEntity) continue;
            BoltEntity netEntity = playerEntity.state.Net;
            if (netEntity && IsCuttingOtherNet(netEntity))
            {
                airCut.Play();
                NetClearEvent clearEvent = NetClearEvent.Create(netEntity);
                clearEvent.Send();
            }
        }

        // Recorded before drawing logic so the cut test next frame sweeps the full frame's
        // movement.
        lastPos = new Vector2(this.playerTransform.position.x, this.playerTransform.position.z);

        bool wasTryingToDraw = this.isDrawing;

        if (ShowdownMatchController.Singleton.IsRoundActive)
        {
            this.isDrawing = Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.JoystickButton0);
        }
        else
        {
            this.isDrawing = false;
        }

        Vector2 playerPosition = new Vector2(this.playerTransform.position.x, this.playerTransform.position.z);

        // if we tried to draw, add the first point
        if (this.isDrawing && !wasTryingToDraw)
        {
            // The first point is added on the press frame, so PointCount is at least 1 before the
            // ring read below.
            AddPoint(playerPosition);
        }

        // if we stopped drawing clear the points
        if (!this.isDrawing && wasTryingToDraw)
        {
            Clear();
        }

        if (!this.isDrawing) return;

        // With BaseIndex 5, PointCount 3 and capacity 8, this reads slot 7, the newest point.
        Vector2 lastAddedPosition = state.Points[(state.BaseIndex + state.PointCount - 1) % state.Points.Length];


        // if it would intersect, don't add the point but try to capture the player
        int intersectIndex = WouldSelfIntersect(playerPosition);
        if (intersectIndex >= 0)
        {
            TryCapture(intersectIndex);
            // A closed loop always ends the stroke, whether or not any fish were caught.
            Clear();
            this.isDrawing = false;
        }
        else
        {
            // if we're drawing and we're at least a certain distance away from the last added point
            // add a new point
            if (Vector2.Distance(lastAddedPosition, playerPosition) > drawDistance)
            {
                AddPoint(playerPosition);
            }
        }
    }

    private void AddPoint(Vector2 point)
    {
        // The usable length is capacity times the upgrade mod. For example, 32 slots at 0.5 caps
        // the net at 16 points, after which the oldest point is dropped.
        int checkLength = (int)(state.Points.Length * _PlayerSub.GetUpgradeMod(UpgradeType.NetLength));
        state.Points[(state.BaseIndex + state.PointCount + 0) % state.Points.Length] = point; // add the point
        if (state.PointCount == checkLength) // move the base index forward
            state.BaseIndex = (state.BaseIndex + 1) % state.Points.Length;
        else // or increment point count
            state.PointCount++;
    }

    private int WouldSelfIntersect(Vector2 point)
    {
        if (state.PointCount < 3)
            return -1;

        // The last added point
        Vector2 lastAddedPosition = state.Points[(state.BaseIndex + state.PointCount - 1) % state.Points.Length];

        // check for intersection with all the segments except the last one
        for (int i = 0; i < state.PointCount - 2; i++)
        {

            // idx2 is the segment's later point and is returned as the loop start. It is a raw
            // ring slot, not an offset from BaseIndex.
            int idx = (state.BaseIndex + i) % state.Points.Length;
            int idx2 = (idx + 1) % state.Points.Length;

            // for all points we're storing we'll be checking the line segment from points[point i] to points[point i + 1];
            Vector2 a = state.Points[idx];
            Vector2 b = state.Points[idx2];

            if (DoSegmentsIntersect(lastAddedPosition, point, a, b))
            {
                // Indicate that if we where to add a point it would self-intersect
                return idx2;
            }
        }

        return -1;
    }

    // Some of these helpful scripts/concepts were pulled from https://www.geeksforgeeks.org/orientation-3-ordered-points/ and https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/ */
    // Function to find out the orientation of an ordered triplet
    // Returns 0 if a, b, c are collinear,
    // 1 if the sequence is Clockwise order, and
    // -1 if in Counterclockwise order.
    private static int ComputeTriangleOrientation(Vector2 a, Vector2 b, Vector2 c)
    {
        float val = (b.y - a.y) * (c.x - b.x) -
                  (b.x - a.x) * (c.y - b.y);

        // Exact float zero is required, so nearly collinear points count as turning one way or the
        // other.
        if (val == 0.0f)
            return 0;  // collinear

        return (val > 0) ? 1 : -1; // clock or counterclock wise
    }

    // Assumes each pair of points is distinct;
    private static bool DoSegmentsIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {

        // Find the orientations exist for ordered triplets (a1, a2, b1) and (a1, a2, b2) 
        int triangleOrientation1 = ComputeTriangleOrientation(a1, a2, b1);
        int triangleOrientation2 = ComputeTriangleOrientation(a1, a2, b2);

        // Find the orientations exist for ordered triplets (b1, b2, a1) and (b1, b2, a2) 
        int triangleOrientation3 = ComputeTriangleOrientation(b1, b2, a1);
        int triangleOrientation4 = ComputeTriangleOrientation(b1, b2, a2);

        // regular intersection
        if (triangleOrientation1 != triangleOrientation2 && triangleOrientation3 != triangleOrientation4)
            return true;

        if (triangleOrientation1 == 0 && IsPointOnSegment(b1, a1, a2)) return true;

        if (triangleOrientation2 == 0 && IsPointOnSegment(b2, a1, a2)) return true;

        if (triangleOrientation3 == 0 && IsPointOnSegment(a1, b1, b2)) return true;

        if (triangleOrientation4 == 0 && IsPointOnSegment(a2, b1, b2)) return true;

        return false;
    }

    // check to see if a point falls on our line segment using the bounding box of the line
    private static bool IsPointOnSegment(Vector2 point, Vector2 a, Vector2 b)
    {
        // Only valid after the caller has shown the three points are collinear. It checks the
        // bounding box, not distance to the line.
        return point.x <= Mathf.Max(a.x, b.x) && point.x >= Mathf.Min(a.x, b.x) &&
                point.y <= Mathf.Max(a.y, b.y) && point.y >= Mathf.Min(a.y, b.y);
    }

    private void TryCapture(int intersectIndex)
    {

        // Bail out if the intersectIndex is outside the bounds of the array
        if (intersectIndex >= state.Points.Length)
        {
            return;
        }

        // The start of the range to searched
        int plStart = (intersectIndex + 1) % state.Points.Length;

        int plEnd = (state.BaseIndex + state.PointCount) % state.Points.Length;
        int plEndPrev = plEnd == 0 ? state.Points.Length - 1 : plEnd - 1;

        // foreach for-each fish networked entity, find out if they're inside this new
        // area using a raycast method, then remove the ones that are and count them
        foreach (BoltEntity fishEntity in NetworkCore.fishList.Values)
        {
            Fish fish = fishEntity.GetComponent<Fish>();
            Vector2 fishPosition = new Vector2(fish.transform.position.x, fish.transform.position.z);

            int intersectCounter = 0;

            // Casts a horizontal ray toward large +x. An odd number of crossings with the loop's
            // edges means the fish is inside.
            Vector2 fishSegmentB = new Vector2(100000f, fishPosition.y);

            // first segment is from the intersection to the final point of the new loop

            Vector2 closingStart = state.Points[plEndPrev];
            Vector2 closingEnd = state.Points[intersectIndex];

            if (DoSegmentsIntersect(closingStart, closingEnd, fishPosition, fishSegmentB))
            {
                intersectCounter++;
            }

            // next go along the drawn line and ray cast against them, stop after the newest point
            // we can't just check between points forever, eventually it will wrap around backwards
            for (int wrapIndex = plStart; wrapIndex != plEnd; wrapIndex = (wrapIndex + 1) % state.Points.Length)
            {
                int a = wrapIndex - 1 < 0 ? state.Points.Length - 1 : wrapIndex - 1;
                int b = wrapIndex;

                Vector2 edgeStart = state.Points[a];
                Vector2 edgeEnd = state.Points[b];

                fishSegmentB = new Vector2(100000f, fishPosition.y);

                if (DoSegmentsIntersect(edgeStart, edgeEnd, fishPosition, fishSegmentB))
                {
                    intersectCounter++;
                }
            }

            if (intersectCounter % 2 == 0)
            {
                // Not in the area
            }
            else
            {
                if (NetworkCore.OwnedPlayerEntity != null)
                {
                    // The score goes to the locally owned player, whoever that is on this peer.
                    int netScore = NetworkCore.OwnedPlayerEntity.state.Score;
                    NetworkCore.OwnedPlayerEntity.state.Score = netScore + 1;
                }
                FishCaptureEvent evt = FishCaptureEvent.Create(fishEntity);
                evt.Send();
                catchSound.Play();
            }
        }

    }

    // we store net points as Vector2, remember our game is on the XZ plane so it's convenient to rep things as Vector2
    // but when we go to make meshes, we need Vector3s, so this is just some sugar to make that easier
    private static Vector3 MakeVector3(Vector2 v)
    {
        // Fixed height of 3 keeps the net drawn above the water plane.
        return new Vector3(v.x, 3f, v.y);
    }

    private void Update()
    {
        // The mesh is rebuilt from scratch every frame from replicated state, so clients need no
        // incremental mesh sync.
        netMesh.Clear();
        triangles.Clear();
        vertices.Clear();
        uv0.Clear();

        circles.mesh.Clear();
        circles.triangles.Clear();
        circles.vertices.Clear();
        circles.uv0.Clear();

        // Don't make a mesh if we've got no points in the net
        if (state.PointCount < 1) return;

        // get the positions, we want to draw the lines here and remember they are circular arrays
        Vector2 playerPosition = new Vector2(this.playerTransform.position.x, this.playerTransform.position.z);
        Vector2 firstAddedPosition = state.Points[(state.BaseIndex + 0) % state.Points.Length];
        Vector2 secondAddedPosition = state.PointCount > 1 ? state.Points[(state.BaseIndex + 1) % state.Points.Length] : playerPosition;

        // Compares against raw capacity, not the upgraded length from AddPoint, so the tail
        // shortens only when the full ring is used.
        if (state.PointCount == state.Points.Length)
        {
            // the net is as long as it can be we need to lerp the first segment so it gets shorter 

            // the last added position is one full length backwards because we just added the segment plus the base
            float dist = Vector2.Distance(state.Points[(state.BaseIndex + state.PointCount - 1) % state.Points.Length], playerPosition);
            // The fraction of the next draw step already covered. Travelling 0.5 of a 1-unit step
            // trims half of the oldest segment, so the tail fades smoothly.
            float t = dist / (this.baseDrawDistance * _PlayerSub.GetUpgradeMod(UpgradeType.NetLength));



            AddMeshSegment(Vector2.Lerp(firstAddedPosition, secondAddedPosition, t), secondAddedPosition);
        }
        else
        {
            // the net is still growing so we don't trip and fall, I mean just add the segment as normal
            AddMeshSegment(firstAddedPosition, secondAddedPosition);
        }



        for (int i = 1; i < state.PointCount - 1; i++)
        {
            firstAddedPosition = state.Points[(state.BaseIndex + i) % state.Points.Length];
            secondAddedPosition = state.Points[(state.BaseIndex + i + 1) % state.Points.Length];

            AddMeshSegment(firstAddedPosition, secondAddedPosition);
        }

        firstAddedPosition = state.Points[(state.BaseIndex + state.PointCount - 1) % state.Points.Length];
        // The live segment to the sub is always drawn, so the net reaches the player between point
        // additions.
        secondAddedPosition = new Vector2(playerTransform.position.x, playerTransform.position.z);

        AddMeshSegment(firstAddedPosition, secondAddedPosition);

        // Apply all the triangle and vertex buffers to the mesh
        netMesh.SetVertices(vertices);
        netMesh.SetUVs(0, uv0);
        netMesh.SetTriangles(triangles, 0);
        netMesh.RecalculateNormals();
        netMesh.RecalculateBounds();

        // Apply all the triangle and vertex buffers to the mesh
        circles.mesh.SetVertices(circles.vertices);
        circles.mesh.SetUVs(0, circles.uv0);
        circles.mesh.SetTriangles(circles.triangles, 0);
        circles.mesh.RecalculateNormals();
        circles.mesh.RecalculateBounds();
    }

    /// <summary>
    /// Emits a quad of lineWidth around the segment and a square marker at point a. Zero-length
    /// segments give no perpendicular, so the quad collapses.
    /// </summary>
    private void AddMeshSegment(Vector2 a, Vector2 b)
    {
        int vIndex = vertices.Count;

        // 2 triangles to make a rect
        triangles.Add(vIndex + 0);
        circles.triangles.Add(vIndex + 0);

        triangles.Add(vIndex + 1);
        // The marker's winding differs from the strip's, so each mesh is visible from its own
        // side.
        circles.triangles.Add(vIndex + 2);

        triangles.Add(vIndex + 2);
        circles.triangles.Add(vIndex + 1);

        triangles.Add(vIndex + 2);
        circles.triangles.Add(vIndex + 2);

        triangles.Add(vIndex + 3);
        circles.triangles.Add(vIndex + 0);

        triangles.Add(vIndex + 0);
        circles.triangles.Add(vIndex + 3);


        // get a unit vector that goes along the line
        Vector2 primaryLineVector = b - a;
        // rotate the half return line 90 degrees counter clockwise, we need points either side by our half line width
        primaryLineVector.Set(-primaryLineVector.y, primaryLineVector.x);
        // dump out the magnitude
        primaryLineVector.Normalize();

        primaryLineVector *= lineWidth / 2f;

        vertices.Add(MakeVector3(a - primaryLineVector));
        vertices.Add(MakeVector3(a + primaryLineVector));
        vertices.Add(MakeVector3(b + primaryLineVector));
        vertices.Add(MakeVector3(b - primaryLineVector));

        Vector2 circleMin = new Vector2(a.x - circles.lineWidth / 2f, a.y - circles.lineWidth / 2f);
        Vector2 circleWidth = new Vector2(circles.lineWidth, 0f);
        Vector2 circleLength = new Vector2(0, circles.lineWidth);

        circles.vertices.Add(MakeVector3(circleMin));
        circles.vertices.Add(MakeVector3(circleMin + circleWidth));
        circles.vertices.Add(MakeVector3(circleMin + circleWidth + circleLength));
        circles.vertices.Add(MakeVector3(circleMin + circleLength));

        // uv's direct the texture
        uv0.Add(new Vector2(0f, 0f));
        uv0.Add(new Vector2(0f, 1f));
        uv0.Add(new Vector2(1f, 1f));
        uv0.Add(new Vector2(1f, 0f));

        circles.uv0.Add(new Vector2(0f, 0f));
        circles.uv0.Add(new Vector2(0f, 1f));
        circles.uv0.Add(new Vector2(1f, 1f));
        circles.uv0.Add(new Vector2(1f, 0f));
    }
}
