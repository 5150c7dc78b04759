/*
 * Runs one powerup pickup: it grows in, spins in place, and animates into the submarine that
 * collected it. Start puts it in Spawning; Update scales it up over spawningDuration and then
 * makes it Active. In Active, a trigger overlap by the local player's own submarine activates the
 * powerup on that sub and sends a PowerupPickupEvent carrying ID. HandlePickup switches to
 * PickedUp, and Update then pulls the object toward that sub while shrinking it, destroying it
 * after pickupDuration.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
    public enum PowerupState
    {
        Spawning,
        Active,
        PickedUp
    }

    /// <summary>
    /// Seconds for the scale to grow from 0 to 1, and also how long the powerup ignores overlaps.
    /// </summary>
    public float spawningDuration = 0.5f;
    public float spinSpeed = 45;
    public float pickupDuration = 1f;

    public PowerupState State { get; private set; }
    public byte ID { get; set; }        // ID within PowerupManager

    public byte typeIdx { get; set; }   // Index in prefabs list, used by PowerupManager to spawn the prefab on all clients

    public byte SpawnLocationIdx { get; set; }
    
    /// <summary>
    /// Seconds spent in the current State; reset to 0 on each state change.
    /// </summary>
    private float stateTime;
    private SubmarineEntity pickedUpBy;
    private Vector3 pickupInitialPos;
    private Collider theCollider;

    private void Awake()
    {
        // The collider must be on the same GameObject, because GetComponent only searches this
        // object.
        theCollider = GetComponent<Collider>();

        if (theCollider == null)
        {
            Debug.LogError("Missing collider for powerup \"" + name + "\"!");
            return;
        }

        // Set the powerup collider to trigger mode, so when we overlap something
        // we get the OnTriggerEnter handler, and so our powerup object doesn't
        // physically interact with anything.
        theCollider.isTrigger = true;

        // Powerups always lock y coordinate to the same y level.
        transform.position = new Vector3(transform.position.x, 3f, transform.position.z);
    }

    void Start()
    {
        State = PowerupState.Spawning;
        stateTime = 0f;
    }

    void Update()
    {
        switch (State)
        {
            case PowerupState.Spawning:
                // With spawningDuration 0.5 the switch happens on the first frame where stateTime
                // has reached 0.5, and the scale is snapped to exactly 1.
                if (stateTime >= spawningDuration)
                {
                    State = PowerupState.Active;
                    stateTime = 0f;
                    transform.localScale = Vector3.one;
                }

                else
                {
                    // stateTime 0.25 with spawningDuration 0.5 gives 0.5, so the object is half
                    // size.
                    float lerpPercent = Mathf.Lerp(0f, 1f, stateTime / spawningDuration);
                    transform.localScale = new Vector3(lerpPercent, lerpPercent, lerpPercent);
                }

                break;
            case PowerupState.PickedUp:
                // The end point is read from the submarine every frame, so the powerup follows a
                // moving sub instead of flying to where it was at pickup.
                transform.position = Vector3.Lerp(pickupInitialPos, pickedUpBy.transform.position, stateTime / pickupDuration);

                // Shrinks from full size down to 10%, not to zero; at half of pickupDuration the
                // scale is 0.55.
                float scale = Mathf.Lerp(1f, 0.1f, stateTime / pickupDuration);
                transform.localScale = new Vector3(scale, scale, scale);

                if (stateTime >= pickupDuration)
                {
                    Destroy(gameObject);
                }

                break;
            default:
                break;
        }

        // The time is added after the switch, so the first frame of a state always sees stateTime
        // 0.
        stateTime += Time.deltaTime;
        transform.RotateAround(transform.position, Vector3.up, spinSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Records the collector and the start position for the PickedUp lerp. Resetting stateTime
    /// restarts the shrink from t = 0.
    /// </summary>
    public void HandlePickup(SubmarineEntity submarine)
    {
        pickedUpBy = submarine;
        pickupInitialPos = transform.position;
        State = PowerupState.PickedUp;
        stateTime = 0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Overlaps while growing in or after pickup are ignored, so one powerup can be claimed
        // only once on this client.
        if (State != PowerupState.Active)
        {
            return;
        }
       
        var sub = other.GetComponent<SubmarineEntity>();
        if(sub == null)
        {
            Debug.Log("Ignore overlap by " + other.name);
            return;
        }

        // Each client reports pickups only for its own submarine, so a single touch produces one
        // event rather than one from every client.
        var ownedPlayer = NetworkCore.OwnedPlayerEntity;
        if(ownedPlayer.ID != sub.PlayerID)
        {
            // We dont have the powerup, some other player in the match does
            Debug.LogWarning(string.Format("Ignore powerup pickup from sub {0} - sub player id {1} != ownedPlayer id {2}",
                sub.name, sub.PlayerID, ownedPlayer.ID));
            return;
        }

        Debug.Log(string.Format("Powerup picked up by our player! (Sub id = {0}, ownedPlayer id = {1})",
                sub.PlayerID, ownedPlayer.ID));

        var ownedSub = ownedPlayer.state.Submarine.GetComponent<SubmarineEntity>();
        ownedSub.ActivatePowerup(typeIdx);

        // The event carries only the manager's byte ID and the picker's network ID; receivers look
        // the powerup up by ID.
        PowerupPickupEvent evnt = PowerupPickupEvent.Create();
        evnt.ID = ID;
        evnt.PickedUpBy = sub.entity.NetworkId;
        evnt.Send();

       
        sub.playPowerupSound();
    }
}
