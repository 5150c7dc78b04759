using System;
using UnityEngine;

/// <summary>
/// If things like UnityEngine.Behaviour inherited from a non-MonoBehaviour class, this would do.
/// 
/// Tweens can be used to handle transition/animation effects that are not easily driven by unity Animators
/// and can be re-used in different contexts.
/// 
/// Just initialize and instance and tick its Update() function to start putting out values.
/// </summary>
[Serializable]
public class Tweener {
    [Serializable]
    public enum TweenRepeat {
        [Tooltip("When the tween is done either incrementing or decrementing, it stops")]
        NoRepeat,
        [Tooltip("Increments from 0 -> 1, then immediately jumps back to 0 and repeats")]
        Loop,
        [Tooltip("Decrements from 1 -> 0, then immediately jumps back to 1 and repeats")]
        LoopBackwards,
        [Tooltip("Goes back and forth betwen values (0 -> 1 -> 0 -> 1 -> ...)")]
        PingPong
    }

    [Serializable]
    public enum TweenState {
        [Tooltip("Tween is currently increasing from 0 to 1")]
        Incrementing,
        [Tooltip("Tween is currently decreasion from 1 to 0")]
        Decrementing,
        [Tooltip("Not actively tweening/updating the value")]
        Stopped
    }

    public TweenRepeat repeatType;
    [Tooltip("How long (s) it should take to do a full transition.")]
    public float duration = 2.0f;
    public float initialValue = 0f;
    [SerializeField]
    [Tooltip("Curve which drives this tweener. It should be normalized (x and y ranges should be [0, 1])")]
    AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    public TweenState initialState = TweenState.Stopped;
    TweenState state = TweenState.Stopped;
    public TweenState State => state;
    float currentTime = 0.0f;
    [Tooltip("The current tween value at this point in the transition. Always [0, 1]")]
    float value;
    public float Value => value;

    // Setup constructor
    public Tweener(float duration=2.0f, TweenRepeat repeatType=TweenRepeat.NoRepeat, float initialValue=0.0f, TweenState initialState=TweenState.Stopped) {
        this.duration = duration;
        this.repeatType = repeatType;
        this.initialValue = initialValue;
        this.initialState = initialState;
    }

    public void Initialize() {
        value = initialValue;
        state = initialState;
        // Maps the starting value to elapsed time: initialValue 0.5 with duration 2 starts at time
        // 1. The curve is not inverted, so this assumes a linear curve.
        currentTime = value * duration;
    }

    public void Update(float inDeltaTime) {
        if (state != TweenState.Incrementing && state != TweenState.Decrementing) {
            return;
        }

        // Decrementing runs the clock backwards, so one currentTime serves both directions.
        currentTime += inDeltaTime * (state == TweenState.Decrementing ? -1.0f : 1.0f);
        // Evaluated before clamping, so on the completing frame the curve may be sampled slightly
        // outside [0, 1].
        value = curve.Evaluate(currentTime / duration);

        if (currentTime >= duration || currentTime <= 0.0f) {
            HandleTweenComplete();
        }
    }

    void HandleTweenComplete() {
        // Clamped so NoRepeat rests exactly at an end and PingPong can tell which end was reached.
        currentTime = Mathf.Clamp(currentTime, 0.0f, duration);

        switch (repeatType) {
            case TweenRepeat.Loop:
                StartIncrementing(true);
                break;
            case TweenRepeat.LoopBackwards:
                StartDecrementing(true);
                break;
            case TweenRepeat.PingPong:
                // At the top end it reverses downward; at zero it goes back up.
                if (currentTime >= duration)
                    StartDecrementing(true);
                else
                    StartIncrementing(true);
                break;
            default: // TweenRepeat.NoRepeat
                state = TweenState.Stopped;
                break;
        }

        // Otherwise, just stay wherever we complete through the tween
    }

    public void StartIncrementing(bool inStartFromZero = true) {
        state = TweenState.Incrementing;
        if (inStartFromZero) {
            value = 0.0f;
            currentTime = 0.0f;
        }
    }

    public void StartDecrementing(bool inStartFromOne = true) {
        state = TweenState.Decrementing;
        if (inStartFromOne) {
            value = 1.0f;
            currentTime = duration;
        }
    }

    public void Stop() {
        if (state != TweenState.Incrementing && state != TweenState.Decrementing) return;
        // Only stops an active tween, so calling Stop while already stopped does nothing.
        state = TweenState.Stopped; // Retain the current value so it can be resumed/restarted as needed
    }

    /// <summary>
    /// Stops the tween and sets value to the specified amount.
    /// </summary>
    /// <param name="inValue"></param>
    public void ForceValue(float inValue) {
        Stop();
        // Only value changes; currentTime keeps its old position, so resuming without a restart
        // continues from the old time.
        value = inValue;
    }
}
