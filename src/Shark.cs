using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// NavMesh shark: wanders region points, strikes subs entering its proximity sphere, then cools
/// down.
/// </summary>
public class Shark : Bolt.EntityEventListener<ISharkState>
{
    public UnityEngine.AI.NavMeshAgent Agent;
    public Region ValidRegions;
    [Tooltip("Force applied when the shark hits a player during a strike")]
    public float StrikeForce = 20f;
    [Tooltip("Minimum time in between shark strikes")]
    public float StrikeCooldownTime = 10f;
    [SerializeField]
    [Tooltip("Colliding sphere around the shark. If a player enters the sphere, the shark will consider attacking it")]
    private ProximitySphere _ProximitySphere;
    [Tooltip("Max speed shark can achieve when performing a strike attack against a player")]
    public float StrikingSpeed;
    [Tooltip("Time it takes for shark to hit max speed when performing a strike")]
    public float StrikingAcceleration;
    [Tooltip("Distance to a goal where the shark can consider it \"reached\"")]
    public float GoalReachedDistance;
    public Material NormalColor;
    public Material AggroColor;
    public Transform HipBone;
    public List<MeshRenderer> BodyParts = new List<MeshRenderer>();
    private SharkState _CurrentState;
    private Transform _Target;
    private bool _TargetIsPlayer;
    private Vector3 _StrikingDirection;
    private float _NormalSpeed;
    private float _NormalAcceleration;
    private float _NormalAngularSpeed;
    private List<Transform> _RecentTargets = new List<Transform>();
    private float _SecondsSinceStrikeStart;
    private float _SecondsSinceStunned;
    private bool _StrikeOnCooldown;
    private float _SecondsSinceCooldownStart;
    
    public SharkState GetSharkState()
    {
      return _CurrentState;   
    }
    
    // Start is called before the first frame update
    void Start()
    {
        // Normal speed, acceleration and turning rate are saved so EndStrike can restore them after a strike.
        _ProximitySphere.RegisterOnTriggerEnter(ConsiderStrikeTarget);
        _NormalSpeed = Agent.speed;
        _NormalAcceleration = Agent.acceleration; 
        _NormalAngularSpeed = Agent.angularSpeed;
        _CurrentState = SharkState.wandering;
    }
  
    // Update is called once per frame
    void Update()
    {
      float time = Time.time;

      switch (_CurrentState)
      {
        case SharkState.wandering:
          if (_Target == null)
          {
            ChooseNextTarget();
          }
          else if(Vector3.Distance(transform.position, _Target.position) <= GoalReachedDistance)
          {
            ChooseNextTarget();
          }
          break;
        case SharkState.hunting:
          Agent.SetDestination(_Target.position);
          break;
        case SharkState.striking:
          Vector3 sharkUpVector = transform.TransformDirection(Vector3.up);
          Vector3 vecBetweenSharkAndTarget = transform.position - _Target.position;
          // upDot is the cosine between the shark's up axis and the target-to-shark direction; below
          // -0.4 the target lies well to the shark's up side.
          float upDot = Vector3.Dot(sharkUpVector.normalized, vecBetweenSharkAndTarget.normalized);
          _SecondsSinceStrikeStart += Time.deltaTime;
          // Either exit, 4 seconds or the target that far up, starts the cooldown through
          // EndStrike.
          if (_SecondsSinceStrikeStart > 4.0f || upDot < -0.4)
          {
            //missed, just rejoin the fray
            EndStrike();
          }
          else
          {
            // Colour blends from normal to aggro and back every 2 seconds.
            float t = Mathf.PingPong(time, 1.0f);
            foreach (MeshRenderer childSkin in BodyParts)
            {
              childSkin.material.Lerp(NormalColor, AggroColor, t);
            }
          }
          break;
        case SharkState.stunned:
          _SecondsSinceStunned += Time.deltaTime;
          if (_SecondsSinceStunned > 6.0f)
          {
            _CurrentState = SharkState.wandering;
            _Target = null;
          }

          break;
      }
      
      //shark up and down "swimming"
      float swimCycle = (Mathf.PingPong(time, 2.0f))/2.0f;
      // The hip swings from -20 to 20 degrees and back over 4 seconds.
      float hipAngle = Mathf.Lerp(-20.0f, 20.0f, swimCycle);
      HipBone.localEulerAngles = new Vector3(hipAngle, 0.0f, 0.0f);
      
      // Cooldown counts in every state, stunned included.
      if (_StrikeOnCooldown)
      {
        _SecondsSinceCooldownStart += Time.deltaTime;
        if (_SecondsSinceCooldownStart >= StrikeCooldownTime)
        {
          _StrikeOnCooldown = false;
          _SecondsSinceCooldownStart = 0.0f;
        }
      }
    }

    /// <summary>
    /// Choose a target that we haven't attacked recently.  If somehow all are recent,
    /// we will reset the recently targetted and just choose one point to go to
    /// </summary>
    private void ChooseNextTarget()
    {
      Debug.Log("choosing target");
      List<WanderPoint> validPoints = WanderPointManager.SharedInstance.GetPointsBasedOnValidRegions(ValidRegions);
      if (validPoints.Count <= 0)
      {
        return;
      }
      
      //pick a point to go to that we haven't been to in a while
      WanderPoint chosenPoint = null;
      // The nearest point not in _RecentTargets wins.
      float distanceToChosenPoint = 0.0f;
      foreach (WanderPoint validPoint in validPoints)
      {
        if(_RecentTargets.Contains(validPoint.transform))
          continue;
        
        float checkedPointDistance = Vector3.Distance(validPoint.transform.position, transform.position);
        if (chosenPoint == null || checkedPointDistance < distanceToChosenPoint)
        {
          chosenPoint = validPoint;
          distanceToChosenPoint = checkedPointDistance;
        }
      }

      //if somehow we didn't pick anything, let's clear the memory
      if (chosenPoint == null)
      {
        _RecentTargets.Clear();
        // Falls back to the first listed point, which SetTarget adds to the emptied memory.
        chosenPoint = validPoints[0];
      }

      SetTarget(chosenPoint.transform);
    }

    private void SetTarget(Transform inTarget, bool inIsPlayer = false)
    {
      _Target = inTarget;
      _TargetIsPlayer = inIsPlayer;
      Vector3 position = _Target.position;
      // The destination is flattened to height 0 before it goes to the agent.
      Vector3 targetAtSameHeight = new Vector3(position.x, 0.0f, position.z);
      print(Agent.SetDestination(targetAtSameHeight));
      AddRecentTarget(inTarget);
      _CurrentState = inIsPlayer ? SharkState.hunting : SharkState.wandering;
    }

    private void ConsiderStrikeTarget(Collider inCollider)
    {
      SubmarineEntity sub = inCollider.GetComponent<SubmarineEntity>();
      if (sub == null || _CurrentState == SharkState.striking || _CurrentState == SharkState.stunned || _StrikeOnCooldown )
      {
        //can't attack it, it's not a sub :(
        return;
      }

      // Stays 0 if no player in NetworkCore.Players has the sub's PlayerID.
      int playerScore = 0;
      foreach (PlayerEntity player in NetworkCore.Players.Values)
      {
        if (player == null)
          continue;

        if (player.ID == sub.PlayerID)
        {
          playerScore = player.getScore();
          break;
        }
      }

      float attackOdds = CalculateOddsOfAttack(sub, playerScore);

      // Range(0, 100) yields 0 to 99, so odds of 100 or more always strike and 0 never does.
      if (UnityEngine.Random.Range(0, 100) < attackOdds)
      {
        Strike(sub.transform);
        sub.playSharkSound();
      }
    }

    /// <summary>
    /// Percent odds: whole tens of score times 100, so a score of 25 gives 200 and any score under
    /// 10 gives 0, then scaled by facing and recency.
    /// </summary>
    private float CalculateOddsOfAttack(SubmarineEntity inPlayerSub, int inScore)
    {
      // The strike is certain when the current target is this player's sub.
      if (_TargetIsPlayer && _Target.GetComponent<SubmarineEntity>().PlayerID == inPlayerSub.PlayerID)
      {
        return 100.0f;
      }
      
      //players with more boat dinks have more chances to get attacked
      float attackOdds = (inScore/10) * 100;      

      //more dot product = more attack odds
      Vector3 sharkUpVector = transform.TransformDirection(Vector3.up);
      Vector3 vecBetweenSharkAndTarget = transform.position - inPlayerSub.transform.position;
      float upDot = Vector3.Dot(sharkUpVector.normalized, vecBetweenSharkAndTarget.normalized);

      // Here upDot is in [-1, 0), so 1.5 + upDot scales the odds by 0.5 to 1.5; upDot = -0.2 gives 1.3.
      if (upDot < 0.0f)
      {
        attackOdds *= 1.5f + upDot;
      }

      //recently targetted playerws have lower odds of being attacked
      if (_RecentTargets.Contains(inPlayerSub.transform))
      {
        attackOdds *= 0.25f;
      }

      return attackOdds;
    }
  
    /// <summary>
    /// Faster, sharper steering; ConsiderStrikeTarget ignores new subs until EndStrike runs.
    /// </summary>
    private void Strike(Transform inTarget)
    {
      _CurrentState = SharkState.striking;
      _Target = inTarget;
      Agent.SetDestination(inTarget.position);
      //speed up, changes acceleration, improve turning rate
      Agent.speed = StrikingSpeed;
      Agent.acceleration = StrikingAcceleration;
      Agent.angularSpeed = StrikingSpeed * 1.5f;
      AddRecentTarget(inTarget);
      //start the purple body
      _SecondsSinceStrikeStart = 0.0f;
    }
    
    /// <summary>
    /// Restores normal speed, acceleration and turning rate, drops the target and starts the cooldown.
    /// </summary>
    private void EndStrike()
    {
      _CurrentState = SharkState.wandering;
      _Target = null;
      Agent.speed = _NormalSpeed;
      Agent.acceleration = _NormalAcceleration;
      Agent.angularSpeed = _NormalAngularSpeed;
      _SecondsSinceStrikeStart = 0.0f;
      _StrikeOnCooldown = true;
      _SecondsSinceCooldownStart = 0.0f;
      //end the purple body
      foreach (MeshRenderer childSkin in BodyParts)
      {
        childSkin.material = NormalColor;
      }
    }

    private void AddRecentTarget(Transform inRecentTarget)
    {
      _RecentTargets.Add(inRecentTarget);
      // Adding before the check caps the list at seven entries.
      if (_RecentTargets.Count >= 8)
      {
        _RecentTargets.RemoveAt(0);
      }
    }

    /// <summary>
    /// An active strike is ended first so speed is restored and the cooldown starts before the stun
    /// timer.
    /// </summary>
    public void ApplyStun()
    {
      if (_CurrentState == SharkState.striking)
      {
        EndStrike();
      }

      _SecondsSinceStunned = 0.0f;
      Agent.SetDestination(transform.position); //stop moving
      _CurrentState = SharkState.stunned;
    }

    /// <summary>
    /// Only a striking shark hurts subs: the hit stuns the sub, knocks it along the shark's down
    /// axis and ends the strike.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
      if (_CurrentState != SharkState.striking)
        return;
      
      SubmarineEntity sub = collision.collider.GetComponent<SubmarineEntity>();
      if (sub == null)
        return;
      
      sub.ApplyStun();
      // One impulse, so the sub's velocity changes by StrikeForce divided by its mass.
      collision.collider.attachedRigidbody.AddForce(-transform.up*StrikeForce, ForceMode.Impulse);
      EndStrike();
    }
}
