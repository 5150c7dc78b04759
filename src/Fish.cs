/*
 * Networked fish that moves itself when Move is called with a steering acceleration. Attached
 * reads its id and school index from the spawn token, and on the server looks the School up in
 * FishSpawner; Move relies on that school for MaxSpeed and MaxAccel. Each Move casts left and
 * right rays ahead for walls, blends any avoidance vector into the velocity, caps the speed,
 * advances the transform and swings the tail bone. A capture event removes the fish from its
 * school, but only on the owner.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(Collider))]
public class Fish : Bolt.EntityEventListener<IFishState>
{
    [HideInInspector]
    public int ID;

    [SerializeField]
    [Tooltip("Sight range ahead of this fish where it will check for scene collisions")]
    private float _SightRange = 5f;
    [SerializeField]
    [Tooltip("Angle off of forward vector that the fish will look to check for collision (both to left and right)")]
    private float _EyeAngle;
    [SerializeField]
    [Tooltip("If the fish detects that it has an obstacle within this distance on either side, it will try to turn 180 degrees")]
    private float _TooCloseToObstacle = 1.0f; //if the fish walks within this radius, it will try to turn 180
    
    [SerializeField]
    private Transform _TailBone;
    [SerializeField]
    private float _MaxTailAngle;
    
    private Vector3 _Velocity;
    public Vector3 Velocity { get { return _Velocity; } }
    
    private int _StartTailAngle;
    private int _EndTailAngle;

    public int schoolID; //because school doesn't exist on children, set this and search for a reference on client (to be set) 
    public School school;
    
    public override void Attached()
    {
        FishSetupToken token = entity.AttachToken as FishSetupToken;
        ID = token.id;
        schoolID = token.schoolID;
        
        state.SetTransforms(state.Transform, transform);

        if (BoltNetwork.IsServer) //clients will do this stuff through the event call (using their version of the FishSpawner)
        {
            school = FishSpawner.SharedInstance.schools[schoolID];
        }
        
    }

    private void Awake()
    {
        // The integer Range(-1, 1) returns -1 or 0, so each tail swing direction is picked with
        // equal odds.
        if (Random.Range(-1, 1) < 0)
        {
            _StartTailAngle = -20;
            _EndTailAngle = 20;
        }
        else
        {
            _StartTailAngle = 20;
            _EndTailAngle = -20;
        }
    }

    public void Move(Vector3 inAccel)
    {
        float distToObstacle;
        Vector3 avoidanceMove = AvoidObstacles(out distToObstacle);
        if (avoidanceMove != Vector3.zero)
        {
            // A nearer obstacle gives a smaller weight. With a sight range of 5, a hit at 4 gives
            // 1 - 1/4 = 0.75, while a hit at 2 gives -0.5, which the clamp raises to 0.3.
            float percentage = 1.0f - (_SightRange - distToObstacle)/distToObstacle;
            percentage = Mathf.Clamp(percentage, 0.3f, 0.75f);
            _Velocity += avoidanceMove * percentage + inAccel;
        } 
        else 
        {
            _Velocity += inAccel;
        }

        if (_Velocity != Vector3.zero)
        {
            // Facing comes from the uncapped velocity; the cap below changes only its length, not
            // its direction.
            transform.forward = _Velocity;
        }
        
        _Velocity = Vector3.ClampMagnitude(_Velocity, school.MaxSpeed);
        transform.position += _Velocity * Time.deltaTime;

        //swim animation
        float swimCycle = (Mathf.PingPong(Time.time, 0.75f))/0.75f;
        // PingPong over 0.75 makes swimCycle run 0 to 1 and back every 1.5 seconds, so the tail
        // sweeps between the two ±20 degree angles chosen in Awake.
        float tailAngle = Mathf.Lerp(_StartTailAngle, _EndTailAngle, swimCycle);
        _TailBone.localEulerAngles = new Vector3(0, tailAngle, 0);
    }
    
    Vector3 AvoidObstacles(out float outDistToObstacle)
    {
        outDistToObstacle = 0.0f;
        Vector3 location = transform.position;
        Vector3 forward = transform.forward;
        Vector3 right = transform.right;
        
        Vector3 newForward = Vector3.zero;
        // Both rays test only layer 8.
        int layerMask = 1 << 8; //fish walls
        // The rays are the forward vector turned by ±_EyeAngle about world up, so they stay level
        // with the fish's heading.
        Vector3 rayLeft = Quaternion.AngleAxis(-_EyeAngle, Vector3.up) * forward;
        Vector3 rayRight = Quaternion.AngleAxis(_EyeAngle, Vector3.up) * forward;
        RaycastHit hitLeft;
        RaycastHit hitRight;
        bool leftHasHit = Physics.Raycast(location, rayLeft, out hitLeft, _SightRange, layerMask); //left ray
        bool rightHasHit = Physics.Raycast(location, rayRight, out hitRight, _SightRange, layerMask); //right ray
        
        if (!rightHasHit && !leftHasHit)
            return newForward;

        Vector3 forceDir = forward;
        if (leftHasHit != rightHasHit) //exactly one of them hit something, turn away from that side
        {
            outDistToObstacle = rightHasHit ? hitRight.distance : hitLeft.distance;
            forceDir = rightHasHit ? -right : right;
            if (rightHasHit)
            {
                Debug.DrawLine(location, hitRight.point, Color.red);
            }
            else
            {
                Debug.DrawLine(location, hitLeft.point, Color.blue);
            }
        }
        else if (leftHasHit && rightHasHit) //both hit something, turn away from the closest
        {
            float leftDist = hitLeft.distance;
            float rightDist = hitRight.distance;

            // When both sides are within _TooCloseToObstacle, the fish aims straight back instead
            // of picking a side.
            if (leftDist < _TooCloseToObstacle && rightDist < _TooCloseToObstacle)
            {
                outDistToObstacle = Mathf.Min(leftDist, rightDist);
                forceDir = -forward;
            } 
            else if (hitLeft.distance < hitRight.distance) //left is closer
            {
                outDistToObstacle = hitLeft.distance;
                forceDir = right;
                Debug.DrawLine(location, hitLeft.point, Color.blue);
            }
            else //right is closer
            {
                outDistToObstacle = hitRight.distance;
                forceDir = -right;
                Debug.DrawLine(location, hitRight.point, Color.red);
            }
        }

        float maxRadians = Mathf.PI;//max expected turn with no input from the swarm (since accel is already added in Move())
        // The turn grows linearly as the hit gets closer: with a sight range of 5, a hit at 1
        // allows 0.8π radians, about 144 degrees. RotateTowards also lets the vector's length
        // change by at most MaxAccel.
        float thisFrameRadians = Mathf.Lerp(0, maxRadians, (_SightRange - outDistToObstacle)/_SightRange);
        newForward = Vector3.RotateTowards(forward, forceDir, thisFrameRadians, school.MaxAccel);
        return newForward;
    }
    
    public override void OnEvent(FishCaptureEvent evnt)
    {
        if (entity.IsOwner)
        {
            school.RemoveFish(this);
        }
    }
}
