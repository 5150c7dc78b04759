/*
 * Drives a networked torpedo that homes on the nearest enemy submarine. Attached reads the owner's
 * player ID from the attach token and gives the torpedo its launch push. The owner's simulation
 * then steers it toward the closest submarine of another player, or keeps it coasting at up to
 * maxSpeed when none is in range. Update grows the model to full size over spawnTime. Any
 * collision destroys the torpedo, stunning an enemy sub or a shark first.
 */
using UnityEngine;

public class TorpedoEntity : Bolt.EntityEventListener<ITorpedoState>
{
    public int owningPlayerId;
    public float turnRate = .01f;
    public float thrust = 850f;
    public float maxSpeed = 28f;

    /// <summary>
    /// Applied once along the negative forward axis, the same direction used for thrust and facing
    /// below.
    /// </summary>
    private float initialForce = 1024f;
    private Rigidbody myRigidbody;
    private float awakeTime;

    public float spawnTime = 0.33f;

    public void Awake()
    {
        // Start tiny on spawn and lerp up to full size over spawnTime.
        this.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        awakeTime = Time.time;
    }

    public override void Attached()
    {
        TorpedoSetupToken token = entity.AttachToken as TorpedoSetupToken;
        // The spawner must attach a TorpedoSetupToken; its playerId marks which submarine the
        // torpedo will never target or stun.
        owningPlayerId = token.playerId;

        myRigidbody = GetComponent<Rigidbody>();
        state.SetTransforms(state.Transform, transform);
        myRigidbody.AddForce(transform.forward * -initialForce);
    }

    public override void SimulateOwner()
    {
        // Submarines 9999.9 units away or farther are never chosen.
        float distance = 9999.9f;
        SubmarineEntity closestSub = null;
        foreach (var p in NetworkCore.Players.Values)
        {
            var playerSub = p.state.Submarine.GetComponent<SubmarineEntity>();
            // The owner's own submarine is skipped, so only other players' subs can be targets.
            if (playerSub.PlayerID != owningPlayerId)
            {
                float tDist = Vector3.Distance(playerSub.transform.position, transform.position);
                if (tDist < distance)
                {
                    distance = tDist;
                    closestSub = playerSub;
                }
            }
        }

        // Maintain some speed always
        if (closestSub == null)
        {
            // With no target it keeps thrusting along the negative forward axis, and the speed is
            // clamped to maxSpeed.
            myRigidbody.AddForce(transform.forward*-thrust*Time.fixedDeltaTime);
            if(myRigidbody.velocity.magnitude > maxSpeed)
            {
                myRigidbody.velocity = myRigidbody.velocity.normalized * maxSpeed;
            }
            return;
        }

        Vector3 desiredVelocity = (closestSub.transform.position - transform.position).normalized * maxSpeed;
        // Moves the velocity a fixed fraction of the way to the target each step; with turnRate
        // 0.01 that is 1% of the gap, which gives a slow, wide turn.
        myRigidbody.velocity = Vector3.Lerp(myRigidbody.velocity, desiredVelocity, turnRate);
        // Faces opposite the velocity, which matches the negative forward axis used for thrust.
        transform.rotation = Quaternion.LookRotation(-myRigidbody.velocity.normalized, Vector3.up);
    }

    void Update()
    {
        float expansionTimer = awakeTime + spawnTime;

        if (Time.time <= expansionTimer)
        {
            // With spawnTime 0.33, at 0.165s after Awake the scale is 0.01 + 0.99 × 0.5 = 0.505.
            float scale = Mathf.Lerp(0.01f, 1f, (Time.time - awakeTime)/spawnTime);
            transform.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<SubmarineEntity>() != null)
        {

            SubmarineEntity subThatIsHit = collision.gameObject.GetComponent<SubmarineEntity>();
            // Hitting the owner's own sub sends no stun but still destroys the torpedo.
            if (subThatIsHit.PlayerID != owningPlayerId)
            {
                var evnt = PlayerStunEvent.Create(subThatIsHit.entity);
                evnt.Send();
            }
            
            BoltNetwork.Destroy(this.gameObject);
        }

        else if (collision.gameObject.GetComponent<Shark>() != null)
        {
            Shark sharkThatIsHit = collision.gameObject.GetComponent<Shark>();

            sharkThatIsHit.ApplyStun();
            BoltNetwork.Destroy(this.gameObject);
        }

        // Destroy anyway
        else
            BoltNetwork.Destroy(this.gameObject);
    }
}
