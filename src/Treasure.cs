using UnityEngine;

/// <summary>
/// Same spawn, spin and pickup lifecycle as Powerup, but a pickup adds treasure and score instead
/// of activating an effect.
/// </summary>
public class Treasure : MonoBehaviour {
    public enum TreasureState {
        Spawning,
        Active,
        PickedUp
    }

    public int treasureValue = 1;
    public int treasureScoreValue = 1;
    public float spawningDuration = 0.5f;
    public float spinSpeed = 45;
    public float pickupDuration = 1f;

    public TreasureState State { get; private set; }
    
    //This is the number ID used to lookup treasure objects on all game clients.
    public byte ID { get; set; }

    private float stateTime;
    private SubmarineEntity pickedUpBy;
    private Vector3 pickupInitialPos;
    private Collider theCollider;

    private void Awake()
    {
        theCollider = GetComponent<Collider>();

        if (theCollider == null)
        {
            Debug.LogError("Missing collider for treasure \"" + name + "\"!");
            return;
        }

        // Set the treasure collider to trigger mode, so when we overlap something
        // we get the OnTriggerEnter handler, and so our treasure object doesn't
        // physically interact with anything.
        theCollider.isTrigger = true;

        // Treasure always lock y coordinate to the same y level.
        transform.position = new Vector3(transform.position.x, 3f, transform.position.z);
    }

    void Start()
    {
        State = TreasureState.Spawning;
        stateTime = 0f;
    }

    void Update()
    {
        switch (State)
        {
            case TreasureState.Spawning:
                if (stateTime >= spawningDuration)
                {
                    State = TreasureState.Active;
                    stateTime = 0f;
                    transform.localScale = Vector3.one;
                }

                else
                {
                    // Mathf.Lerp clamps its fraction. For example, 0.25s into a 0.5s spawn gives
                    // scale 0.5.
                    float lerpPercent = Mathf.Lerp(0f, 1f, stateTime / spawningDuration);
                    transform.localScale = new Vector3(lerpPercent, lerpPercent, lerpPercent);
                }

                break;
            case TreasureState.PickedUp:
                // This state is entered only through HandlePickup, so pickedUpBy is set. The
                // target is re-read every frame, so the treasure follows a moving sub.
                transform.position = Vector3.Lerp(pickupInitialPos, pickedUpBy.transform.position, stateTime / pickupDuration);

                float scale = Mathf.Lerp(1f, 0.1f, stateTime / pickupDuration);
                transform.localScale = new Vector3(scale, scale, scale);

                // This frame's position and scale are applied first. Scale ends at 0.1.
                if (stateTime >= pickupDuration)
                {
                    Destroy(gameObject);
                }

                break;
            default:
                break;
        }

        // The timer advances after the switch, so a new state starts animating from 0.
        stateTime += Time.deltaTime;
        transform.RotateAround(transform.position, Vector3.up, spinSpeed*Time.deltaTime);
    }

    public void HandlePickup(SubmarineEntity submarine)
    {
        pickedUpBy = submarine;
        pickupInitialPos = transform.position;
        State = TreasureState.PickedUp;
        stateTime = 0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only a fully grown treasure that hasn't been claimed yet can be picked up.
        if (State != TreasureState.Active)
        {
            return;
        }

        var sub = other.GetComponent<SubmarineEntity>();
        if (sub == null)
        {
            Debug.Log("Ignore overlap by " + other.name);
            return;
        }

        var ownedPlayer = NetworkCore.OwnedPlayerEntity;
        // Every client sees the overlap, but only the owner of that sub adds value and sends the
        // event.
        if (ownedPlayer.ID != sub.PlayerID)
        {
            // We dont have the treasure, some other player in the match does
            Debug.LogWarning(string.Format("Ignore treasure pickup from sub {0} - sub player id {1} != ownedPlayer id {2}",
                sub.name, sub.PlayerID, ownedPlayer.ID));
            return;
        }

        Debug.Log(string.Format("Treasure picked up by our player! (Sub id = {0}, ownedPlayer id = {1})",
                sub.PlayerID, ownedPlayer.ID));

        // Client telling server to inc the treasure value.
        ownedPlayer.state.Treasure += treasureValue;
        // Score is raised together with treasure on the owned player's replicated state.
        ownedPlayer.state.Score += treasureScoreValue;

        // CRITICAL: Tell the server that we've picked up this treasure!
        TreasurePickupEvent evnt = TreasurePickupEvent.Create();
        evnt.ID = ID;
        // The network id lets receivers resolve which sub took the treasure.
        evnt.PickedUpBy = sub.entity.NetworkId;
        evnt.Send();



        // The sub is reposinsble for sound
        sub.playTreasureSound();
    }
}
