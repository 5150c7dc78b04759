/*
 * Drives a fan whose single Tweener is handed to every listed Current in Start. That shared tween
 * scales both the mesh's spin rate and the currents' force, so the fan and its flow ramp together
 * as Update advances the tween.
 */
using UnityEngine;

public class SpinningFan : MonoBehaviour
{
    [Tooltip("How fast to spin (deg/s)")]
    public float spinSpeed = 10;

    public Current[] currents;
    public GameObject spinningMesh;

    public Tweener tweenController = new Tweener(2, Tweener.TweenRepeat.NoRepeat, 1, Tweener.TweenState.Stopped);

    // Start is called before the first frame update
    void Start()
    {
        tweenController.Initialize();
        foreach (Current current in currents)
        {
            current.TweenController = tweenController;
        }
    }

    // Update is called once per frame
    void Update()
    {
        tweenController.Update(Time.deltaTime);

        spinningMesh.transform.Rotate(Vector3.right, spinSpeed * tweenController.Value * Time.deltaTime, Space.Self);
    }
}
