using Bolt;
using UdpKit;
using System.Collections.Generic;
using UnityEngine;
using System;

public class SubmarineEntity : EntityEventListener<ISubmarineState>
{
    /// <summary>
    /// Flash timer set by the flash event; when Update counts it down the sub shows state.Color again.
    /// </summary>
    float flashTimeRemaining = -1;

    //constant variables that inflect how the sub moves.
    public float thrustMax = 0.5f;
    public float thrustIncrease = 0.25f;
    public float powerupThrustIncreaseMultiplier = 2;
    public float turningSpeed = 40;
    public float powerupTurningSpeedMultiplier = 1.2f;
    /// <summary>
    /// Heading in degrees. It is negated into the Y euler angle, so positive turns go left.
    /// </summary>
    public float angle = 180;
    public float deadZone = 0.5f;
    public float propellerSpeed = 1000;
    public float speedBoost = 10;

    //variables used for sound, rigidbody, renderin, and pickup spawn (AudioSource is the plugin for all sounds ingame)
    private AudioSource torpedoSound;
    private AudioSource stunSound;
    private AudioSource speedupSound;
    private AudioSource treasureSound;
    private AudioSource sharkSound;
    private AudioSource powerupSound;
    /// <summary>
    /// Fetched on each access; Start depends on at least six AudioSources in this exact order.
    /// </summary>
    private AudioSource[] sounds { get { return GetComponents<AudioSource>(); } }    // [Index Mapping]: 0=Torpedo, 1=Stun,2=SpeedUp,3=Treasure,4=Shark,5=PowerUp
    private Renderer bodyRenderer;
    
    private Rigidbody myRigidbody;
    public GameObject cameraPrefab;
    public GameObject subBody;
    public GameObject subPropeller;
    public Material fogMaterial;

    //doing lots of craziness for the bubbles, plus they are client side effects so they need to look like they are being emitted irregardless of network connection
    public ParticleSystem bubbles;

    //other private variables.
    private float thrust = 0;
    private float secondsSinceStun = 0;
    private bool hasSpeedPowerup = false;
    private bool hasTorpedoPowerup = false;
    private float speedPowerupTimeRemaining;

    //variables to respawn players after they die
    private Vector3 respawnLocation;
    private Quaternion respawnRotation;
    private float respawnAngle;


    private Dictionary<UpgradeType, int> upgradeLevels = new Dictionary<UpgradeType, int>();
    private Dictionary<UpgradeType, float> upgradeMods = new Dictionary<UpgradeType, float>();

    public int PlayerID { get; private set; }

    void Start()
    {
        torpedoSound = sounds[0];
        stunSound = sounds[1];
        speedupSound = sounds[2];
        treasureSound = sounds[3];
        sharkSound = sounds[4];
        powerupSound = sounds[5];

        // Respawn when a new round starts
        ShowdownMatchController.RegisterSingletonReadyHACK(ctrl => ctrl.OnRoundCountdown += this.Respawn);
    }

    void OnDestroy()
    {
        // A sub destroyed mid-match, such as when its player leaves, no longer respawns.
        if (ShowdownMatchController.Singleton) ShowdownMatchController.Singleton.OnRoundCountdown -= this.Respawn;
    }

    public void playTreasureSound()
    {
        treasureSound.Play();
    }

    public void playSharkSound()
    {
        sharkSound.Play();
    }

    public void playPowerupSound()
    {
        powerupSound.Play();
    }

    //when a new submarine object is created, the transform in the token is used.
    //Attach() is used to make things for players, HUD, and the like.
    public override void Attached()
    {
        //we need a rigidbody for collision
        myRigidbody = GetComponent<Rigidbody>();

        //if it is the local loaded player, make camera prefab and add it
        if (entity.IsOwner)
        {
            respawnLocation = transform.position;
            respawnRotation = transform.rotation;
            respawnAngle = angle;
            // The camera starts 10 above the sub; CameraScript then eases it to its own height.
            Vector3 ourNewPosition = new Vector3(transform.position.x, transform.position.y + 10, transform.position.z);//start with the spawn position of the sub
            GameObject newCamera = GameObject.Instantiate(cameraPrefab, ourNewPosition, Quaternion.identity);
            CameraScript cameraScript = newCamera.GetComponent<CameraScript>();
            if (cameraScript)
            {
                cameraScript.target = transform;
            }
        }

        SubmarineSetupToken token = entity.AttachToken as SubmarineSetupToken;
        PlayerID = token.id;

        // Make sure we aren't stunned on spawn
        state.IsStunned = false;
        state.Color = token.color;
        //everyone gets one of these, take the prefab sub and set color
        Renderer rend = bodyRenderer = subBody.GetComponent<Renderer>();
        if (rend)
        {
            rend.material.color = token.color;
        }

        // Lets Bolt replicate the transform from the owner to the other peers.
        state.SetTransforms(state.Transform, transform);
    }

    //THIS METHOD HANDLES ALL INPUTS FROM THE LOCAL CONTROLLER/KEYBOARD. FIRST PLAYER OBJECT STUFF GOES HERE. SIMULATE IS IN THE BOLT ENTITY METHODS
    public override void SimulateOwner()
    {
        // Input is taken only while a round is active, but fog is always updated.
        if (ShowdownMatchController.Singleton.IsRoundActive)
        {
            HandleInput();
        }

        // Always update the fog's reference to our position
        fogMaterial.SetVector("_PlayerPos", transform.position);
    }

    void HandleInput()
    {
        // If player is stunned, return before detecting input
        if (state.IsStunned)
        {
            return;
        }

        //if the player wants to fire torpedoes. Spoiler Alert: they do.
        if (Input.GetButtonDown("Fire1") && hasTorpedoPowerup)//check this boolean
        {
            torpedoSound.Play();//you hear this first
            TorpedoSetupToken token = new TorpedoSetupToken();
            token.playerId = PlayerID;
            Vector3 position = transform.position;
            // The model's forward faces backwards (thrust uses -forward), so this spawns the
            // torpedo 7.5 units in front of the nose.
            position += transform.forward * -7.5f;
            BoltNetwork.Instantiate(BoltPrefabs.Torpedo, token, position, transform.rotation);
            // One shot per pickup.
            hasTorpedoPowerup = false;
        }//that was the torpedo management


        //if the player wants to go to the left or right, we use these variables to accomplish that goal.
        //remember this code is checked every simulation tick
        //were going to change the angle by the turning speed constant
        if (Input.GetButton("TurnLeftAction") || Input.GetKey(KeyCode.Joystick1Button4) || Input.GetAxis("Horizontal") < -deadZone)
        {
            float turnSpeed = hasSpeedPowerup ? turningSpeed * powerupTurningSpeedMultiplier : turningSpeed;
            turnSpeed *= GetUpgradeMod(UpgradeType.TurnSpeed);
            angle += turnSpeed * Time.deltaTime;
        }
        else if (Input.GetButton("TurnRightAction") || Input.GetKey(KeyCode.Joystick1Button5) || Input.GetAxis("Horizontal") > deadZone)
        {
            float turnSpeed = hasSpeedPowerup ? turningSpeed * powerupTurningSpeedMultiplier : turningSpeed;
            turnSpeed *= GetUpgradeMod(UpgradeType.TurnSpeed);
            angle -= turnSpeed * Time.deltaTime;
        }
        transform.localEulerAngles = new Vector3(0, -angle, 0);

        //we now know the angle of turning, now we need to incorporate speed.
        //this boolean turn if the user pressed a move key, and we add thrust to our entity/character so it will move

        if (Input.GetButton("ThrustAction") || Input.GetKey(KeyCode.Joystick1Button0))
        {
            var bubblesEmission = bubbles.emission;
            if (!bubblesEmission.enabled)
            {
                bubblesEmission.enabled = true;
            }

            //Used for bubble animations
            state.IsAccelerating = true;

            float thrustAdd = hasSpeedPowerup ? thrustIncrease * powerupThrustIncreaseMultiplier : thrustIncrease;
            thrustAdd *= GetUpgradeMod(UpgradeType.SpeedUp);

            // Force is thrust plus the per-frame increment, but thrust is never increased, so
            // force stays at about thrustAdd times deltaTime.
            addThrust(thrust + thrustAdd * Time.deltaTime);

            subPropeller.transform.Rotate(Vector3.up, -propellerSpeed * Time.deltaTime, Space.Self);
        }
        //if there is no thrust, we want to stop moving, and set the thrust that is used for force back to 0.
        else
        {
            var bubblesEmission = bubbles.emission;
            if (bubblesEmission.enabled)
            {
                bubblesEmission.enabled = false;
            }

            thrust = 0;

            //Used for bubble animations
            state.IsAccelerating = false;
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            triggerFlashEvent();
        }

    }

    void triggerFlashEvent()
    {
        FlashColorEvent ev = FlashColorEvent.Create(entity);
        ev.FlashColor = Color.red;
        ev.Send();
    }

    void ColorChanged()
    {
        if (bodyRenderer)
        {
            bodyRenderer.material.color = state.Color;
        }
    }

    public override void OnEvent(FlashColorEvent flash)
    {
        flashTimeRemaining = 0.2f;
        if (bodyRenderer)
        {
            bodyRenderer.material.color = flash.FlashColor;
        }
    }

    public override void OnEvent(PlayerStunEvent evnt)
    {
        if (entity.IsOwner)
        {
            ApplyStun();
        }
    }

    //check if we want to play bubble effects on clients (since they are children to the prefab, this is better then making them prefabs to start with
    void Update()
    {

        // Non-owners mirror bubbles and propeller from the replicated IsAccelerating flag.
        if (!entity.IsOwner)
        {
            if (state.IsAccelerating)
            {
                var bubblesEmission = bubbles.emission;
                if (!bubblesEmission.enabled)
                {
                    bubblesEmission.enabled = true;
                }
                subPropeller.transform.Rotate(Vector3.up, -propellerSpeed * Time.deltaTime, Space.Self);
            }
            else
            {
                var bubblesEmission = bubbles.emission;
                if (bubblesEmission.enabled)
                {
                    bubblesEmission.enabled = false;
                }
            }
        }

        if (state.IsStunned)
        {
            secondsSinceStun += Time.deltaTime;
            // Stun lasts 3 seconds counted locally; only the owner's reset of the state
            // replicates.
            if (secondsSinceStun >= 3)
            {
                state.IsStunned = false;
                secondsSinceStun = 0;
            }
        }

        if (flashTimeRemaining > 0 && (flashTimeRemaining -= Time.deltaTime) <= 0)
        {
            ColorChanged();
        }

        if (speedPowerupTimeRemaining > 0)
        {
            speedPowerupTimeRemaining -= Time.deltaTime;
            // Speed powerup lasts 10 seconds from activation and is clamped back to zero.
            if (speedPowerupTimeRemaining <= 0)
            {
                hasSpeedPowerup = false;
                speedPowerupTimeRemaining = 0;
            }
        }
    }

    //this method does all force thrusting for the sub.
    void addThrust(float newThrust)
    {
        //the forward vector is the place where the submarine pulls thrust from
        myRigidbody.AddForce(transform.forward * -1 * newThrust, ForceMode.Acceleration);
        // Turning while thrusting adds sideways force at twice the thrust strength.
        if (Input.GetButton("TurnLeftAction") || Input.GetKey(KeyCode.Joystick1Button4) || Input.GetAxis("Horizontal") < -deadZone)
        {
            //adding thrust to the rigidbody.
            myRigidbody.AddForce(transform.right * 2 * newThrust, ForceMode.Acceleration);
        }
        else if (Input.GetButton("TurnRightAction") || Input.GetKey(KeyCode.Joystick1Button5) || Input.GetAxis("Horizontal") > deadZone)
        {
            myRigidbody.AddForce(transform.right * -2 * newThrust, ForceMode.Acceleration);
        }
    }

    public void ApplyStun()
    {
        state.IsStunned = true;
        secondsSinceStun = 0;
        stunSound.Play();
    }

    void OnCollisionEnter(Collision collision)
    {
        SubmarineEntity submarine = collision.gameObject.GetComponent<SubmarineEntity>();
        if (submarine != null)
        {
            triggerFlashEvent();
        }
    }

    /// When a new round starts, reset our position to our spawn position.
    public void Respawn()
    {
        if (entity.IsOwner)
        {
            transform.position = respawnLocation;
            transform.rotation = respawnRotation;
            angle = respawnAngle;
            hasSpeedPowerup = false;
            hasTorpedoPowerup = false;
            // Clears both linear and angular velocity so the sub doesn't drift after teleporting.
            myRigidbody.velocity = myRigidbody.angularVelocity = Vector3.zero;
            var net = NetworkCore.OwnedPlayerEntity.state.Net.GetComponent<NetEntity>();
            // Net length is re-derived from the base length each round, so upgrades bought
            // mid-round apply at the next respawn.
            net.drawDistance = net.baseDrawDistance * GetUpgradeMod(UpgradeType.NetLength);
        }
    }

    /// <summary>
    /// Type 0 is speed (10 seconds), type 1 arms a single torpedo; other values do nothing.
    /// </summary>
    public void ActivatePowerup(int type)
    {
        if (type == 0)
        {
            hasSpeedPowerup = true;
            speedPowerupTimeRemaining = 10;

            speedupSound.Play();
        }
        if (type == 1)
        {
            hasTorpedoPowerup = true;
        }
    }

    /// <summary>
    /// Owner only. An unowned upgrade counts as level -1, so the first purchase buys Levels[0].
    /// Returns false when maxed or when treasure is short, spending nothing.
    /// </summary>
    public bool TryBuyUpgrade(UpgradeType inType)
    {
        if (!entity.IsOwner)
        {
            Debug.LogError("BuyUpgrade called for submarine \"" + name + "\", of which we are not the owner!");
            return false;
        }

        int currLevel;
        if (!upgradeLevels.TryGetValue(inType, out currLevel))
        {
            currLevel = -1;
        }

        var upgrade = UpgradeManager.Singleton.Upgrades[inType];
        // Assumes MaxLevel is the last valid index of Levels.
        if (currLevel >= upgrade.MaxLevel)
        { // Maxed
            return false;
        }

        currLevel++;
        Upgrade.UpgradeLevel level = upgrade.Levels[currLevel];
        var player = NetworkCore.OwnedPlayerEntity.state;
        if (player.Treasure < level.Cost)
        { // Insufficient funds
            return false;
        }

        player.Treasure -= level.Cost;
        upgradeLevels[inType] = currLevel;
        upgradeMods[inType] = level.StatMod;
        return true;
    }

    /// <summary>
    /// -1 means not bought; 0 is the first purchased level.
    /// </summary>
    public int GetUpgradeLevel(UpgradeType inType)
    {
        int level = 0;
        if (upgradeLevels.TryGetValue(inType, out level))
        {
            return level;
        }
        return -1;
    }
    // Returns 1.0f if the player doesn't have the upgrade.
    public float GetUpgradeMod(UpgradeType type)
    {
        float mod = 0;
        if (upgradeMods.TryGetValue(type, out mod))
        {
            return mod;
        }
        return 1;
    }
}

/// <summary>
/// Attach token for a submarine: colour (no alpha) then player ID, in this order on both sides.
/// </summary>
public class SubmarineSetupToken : IProtocolToken
{
    public Color color { get; set; }
    public int id { get; set; }
    public void Read(UdpPacket packet)
    {
        float r = packet.ReadFloat();
        float g = packet.ReadFloat();
        float b = packet.ReadFloat();
        color = new Color(r, g, b);
        id = packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteFloat(color.r);
        packet.WriteFloat(color.g);
        packet.WriteFloat(color.b);
        packet.WriteInt(id);
    }
}
