/*
 * Runs the match's round state machine on the server and mirrors it on clients through a Bolt
 * entity state. The server's Update adds elapsed BoltNetwork.ServerTime to ActiveStateTime and
 * copies it to state.StateTime. It moves through countdown, active, ended, shopping and complete
 * once each configured length elapses. Each move goes through TryChangeRoundState, which checks
 * the expected prior state and writes state.RoundState. Clients copy StateTime every frame and
 * react in OnEntityRoundStateChanged, which sets RoundState, fires the matching callbacks and
 * switches UI menus.
 */
using UnityEngine;
using System;

/** 

    Can set round length in the inspector or from elsewhere.
    
    Start within state "MatchSetup," then go through the loop of round phases:

    RoundCountdown -> RoundActive -> RoundEnded -> (if not last round) Shopping

    Go around the loop until we've done N rounds, then actual call "OnMatchComplete()".
 */

public class ShowdownMatchController : Bolt.EntityEventListener<IMatchState>
{
    //
    // Singleton
    //
    public static ShowdownMatchController Singleton { get; private set; }
    /// <summary>
    /// Callbacks waiting for the first instance; Awake invokes them once and clears the list.
    /// </summary>
    private static Action<ShowdownMatchController> SingletonReadyHACK;
    /// <summary>
    /// If the controller already exists the callback runs immediately, so callers get exactly one
    /// call either way.
    /// </summary>
    public static void RegisterSingletonReadyHACK(Action<ShowdownMatchController> callback)
    {
        if (Singleton != null)
        {
            callback(Singleton);
            return;
        }

        SingletonReadyHACK += callback;
    }

    [SerializeField, Min(0), Tooltip("Length of the pre-round countdown in seconds")]
    private float countdownLength = 3f;
    public float CountdownLength { get { return countdownLength; } }


    [SerializeField, Min(0), Tooltip("Length of a round in seconds")]
    private float roundLength = 60f;
    public float RoundLength { get { return roundLength; } }


    [SerializeField, Min(0), Tooltip("Length of the post-round pre-shop countdown in seconds")]
    private float postRoundLength = 3f;
    public float PostRoundLength { get { return postRoundLength; } }


    [SerializeField, Min(0), Tooltip("Length of the inter-round shopping state in seconds")]
    private float shoppingLength = 3f;
    public float ShoppingLength { get { return shoppingLength; } }

    [SerializeField, Min(0), Tooltip("Length of post-match screen before we return to the lobby")]
    private float postGameLength = 3f;
    public float PostGameLength { get { return postGameLength; } }

    [SerializeField, Min(0), Tooltip("How many rounds to have per match session")]
    private int numRounds = 3;

    // Round is in the "active" state (doesnt include countdown/inter-round), in seconds
    public float ActiveStateTime { get; private set; }

    /// <summary>
    /// Gives 0 outside RoundActive. With roundLength 60 and ActiveStateTime 45, it returns 15.
    /// </summary>
    public float RoundTimeLeft 
    { 
        get 
        {
            if (!IsRoundActive)
                return 0;

            return roundLength - ActiveStateTime;
        }
    }

    // How many seconds it's been since our last update. Only valid from Update() call from the server!
    protected float ServerDeltaTime { get; private set; }

    /// <summary>
    /// Server time at the previous Update, used to compute ServerDeltaTime.
    /// </summary>
    private float lastFrameServerTime;

    // Which round are we on?
    public int NumRounds { get { return numRounds; } }

    /// <summary>
    /// Rounds are numbered from 1; 0 means no round has started yet, and numRounds + 1 means the
    /// match is complete.
    /// </summary>
    public int CurrentRound { get; protected set; }

    /// <summary>
    /// With numRounds 3 this is true only during round 3.
    /// </summary>
    public bool IsLastRound {  get { return CurrentRound == numRounds; } }

    // The high level state of the match/rounds
    public enum ERoundState
    {
        MatchSetup,
        RoundCountdown,
        RoundActive,
        RoundEnded,
        Shopping,
        MatchComplete
    }

    public ERoundState RoundState { get; private set; }

    // User-specified callbacks for when we change states
    public Action<ERoundState> OnStateChanged;

    public Action OnMatchSetup;
    public Action OnRoundCountdown;
    public Action OnRoundStarted;
    public Action OnRoundOver;
    public Action OnShoppingStarted;
    public Action OnMatchComplete;

    //
    // State getters
    //
    public bool IsRoundActive
    {
        get
        {
            return (RoundState == ERoundState.RoundActive);
        }
    }

    /// <summary>
    /// Subscribes to changes of the networked RoundState, which is how clients follow the server's
    /// transitions.
    /// </summary>
    public override void Attached()
    {
        state.AddCallback("RoundState", OnEntityRoundStateChanged);
    }

    private void Awake()
    {
        if (Singleton != null)
        {
            Debug.LogError("More than one GameController present in the scene!");
        }

        // We are the only one running on this client/server
        Singleton = this;

        // Runs the callbacks queued through RegisterSingletonReadyHACK. Clearing the list prevents
        // them from running again for a later instance.
        SingletonReadyHACK?.Invoke(this);
        SingletonReadyHACK = null;
    }

    private void Start()
    {
        // RoundState is assigned only here and in OnEntityRoundStateChanged; TryChangeRoundState
        // writes the networked state.RoundState instead.
        RoundState = ERoundState.MatchSetup;
        CurrentRound = 0;
    }

    // State machine!
    void Update()
    {
        // Client just needs to be updated with the server state
        if (BoltNetwork.IsClient)
        {
            // Clients show the server's timer and never run the transitions themselves.
            this.ActiveStateTime = state.StateTime;
            return;
        }
       
        // Elapsed time comes from the network's server clock, not from Time.deltaTime.
        float Now = BoltNetwork.ServerTime;
        ServerDeltaTime = Now - lastFrameServerTime;
        lastFrameServerTime = Now;

        // Resets to 0 on each transition, so every phase length below is measured from the start
        // of that phase.
        ActiveStateTime += ServerDeltaTime;
        state.StateTime = ActiveStateTime;

        switch (RoundState)
        {
            case ERoundState.RoundCountdown:
                if (ActiveStateTime >= countdownLength)
                {
                    StartRound();
                }
                break;

            case ERoundState.RoundActive:
                if (ActiveStateTime >= roundLength)
                {
                    EndRound();
                    FishSpawner.SharedInstance.ClearAllFish();
                }
                break;
            
            case ERoundState.RoundEnded:
                if (ActiveStateTime >= postRoundLength)
                {
                    // After the last round the shop is skipped. StartNextRound then pushes
                    // CurrentRound past numRounds and completes the match.
                    if (!IsLastRound)
                    {
                        OpenShop();
                    }
                    else
                    {
                        StartNextRound();
                    }
                }
                break;

            case ERoundState.Shopping:
                if (ActiveStateTime >= shoppingLength)
                {
                    StartNextRound();
                }
                break;

            case ERoundState.MatchComplete:
                if (ActiveStateTime >= postGameLength)
                {
                    ExitMatch();
                }
                break;

            // Nothing for the server to do here really
            case ERoundState.MatchSetup:
                break;

            default:
                Debug.LogError(string.Format("Got an invalid round state: {0}!", RoundState));
                break;
        }
    }

    //
    // State change methods
    //
    private void StartCountdown()
    {
        // A countdown may begin only from MatchSetup (the first round) or Shopping (later rounds).
        // Any other state is checked against Shopping, so the change fails and is logged.
        ERoundState expected = (RoundState == ERoundState.MatchSetup) ? ERoundState.MatchSetup : ERoundState.Shopping;

        if (!TryChangeRoundState(ERoundState.RoundCountdown, expected, "StartCountdown"))
            return;


       OnRoundCountdown?.Invoke();
    }

    private void StartRound()
    {
        if (!TryChangeRoundState(ERoundState.RoundActive, ERoundState.RoundCountdown, "StartRound"))
            return;
        
        OnRoundStarted?.Invoke();
    }

    private void EndRound()
    {
        if (!TryChangeRoundState(ERoundState.RoundEnded, ERoundState.RoundActive, "EndRound"))
            return;

        OnRoundOver?.Invoke();
    }

    private void OpenShop()
    {
        if (!TryChangeRoundState(ERoundState.Shopping, ERoundState.RoundEnded, "OpenShop"))
            return;
        
        OnShoppingStarted?.Invoke();
    }

    public bool StartNextRound()
    {
        // The round number is published before the transition is checked, so it advances even when
        // the state change is rejected.
        CurrentRound++;
        state.RoundNumber = CurrentRound;
        // With numRounds 3, calling this after round 3 makes CurrentRound 4, which moves
        // RoundEnded to MatchComplete and returns false.
        if (CurrentRound > numRounds)
        {
            if (!TryChangeRoundState(ERoundState.MatchComplete, ERoundState.RoundEnded, "StartNextRound"))
                return false;

            OnMatchComplete?.Invoke();
            return false;
        }

        StartCountdown();

        return true;
    }

    private void ExitMatch()
    {
        Application.Quit();
    }

    /// <summary>
    /// Central guard for every transition. It refuses and logs if the current state is not the
    /// expected one, and otherwise publishes the new state, resets the phase timer and notifies
    /// OnStateChanged.
    /// </summary>
    private bool TryChangeRoundState(ERoundState newState, ERoundState expectedCurrentState, string callingFunctionForLogs)
    {
        if (RoundState != expectedCurrentState)
        {
            Debug.LogError(string.Format("Error changing state in function {0}(): expected state to be {1}, but it is {2}!", callingFunctionForLogs, expectedCurrentState, RoundState));
            return false;
        }

        Debug.Log(string.Format("{0}(): Changing state {1} -> {2}", callingFunctionForLogs, RoundState, newState));
        
        // Propogate the state change over to the network
        // Don't have to tell clients, they will get the new state from their next update
        if(BoltNetwork.IsServer)
        {
            // Only the server writes the networked value; clients receive it through the state
            // callback.
            state.RoundState = (int)newState;
        }

        ActiveStateTime = 0f;
        OnStateChanged?.Invoke(newState);
        return true;
    }

    /// <summary>
    /// Runs when the networked RoundState changes. It does nothing if the local state already
    /// matches; otherwise it adopts the new state and fires the matching callbacks and menu switch.
    /// </summary>
    private void OnEntityRoundStateChanged()
    {
        // Copied before the equality check, so the round number stays current even when the state
        // is unchanged.
        CurrentRound = state.RoundNumber;
        if ((int)RoundState == state.RoundState)
        {
            return;
        }

        Debug.LogFormat("Entity round state changed to {0} ({1}) - local is {2} ({3})", state.RoundState, (ERoundState)state.RoundState, (int)RoundState, RoundState);
        RoundState = (ERoundState)state.RoundState;
        OnStateChanged?.Invoke(RoundState);
        switch(RoundState)
        {
            case ERoundState.RoundCountdown:
                OnRoundCountdown?.Invoke();
                // Menu names are string keys passed to UIController; each phase picks its screen
                // here on the receiving side.
                UIController.Singleton.SwitchToMenu("GameHUD");
                break;
            case ERoundState.RoundActive:
                OnRoundStarted?.Invoke();
                break;

            case ERoundState.RoundEnded:
                OnRoundOver?.Invoke();
                break;

            case ERoundState.Shopping:
                OnShoppingStarted?.Invoke();
                UIController.Singleton.SwitchToMenu("ShopMenu");
                break;

            case ERoundState.MatchComplete:
                OnMatchComplete?.Invoke();
                UIController.Singleton.SwitchToMenu("GameHUD");
                break;

            default:
                break;
        }
    }
}
