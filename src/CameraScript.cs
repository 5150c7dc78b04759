/*
 * Keeps a camera hovering above a target and leading it in the direction it moves. Start puts the
 * camera directly above the target and records the target's ground-plane (x, z) position. Each
 * physics step, FixedUpdate estimates the target's velocity from the previous position, aims ahead
 * of the target, and eases toward that point.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour {
    public Transform target;
    public float cameraHeight = 21;
    public float lagTime = 0.2f;

    public float biasTime = 0.4f;

    private Vector3 velocity = Vector3.zero;
    private Vector2 oldPosition;
    // Use this for initialization
    void Start () {
        if (target != null)
        {
            Vector3 cameraPosition = target.position;
            cameraPosition.y += cameraHeight;
            transform.position = cameraPosition;
            transform.LookAt(target.position);
            oldPosition = new Vector2(target.position.x, target.position.z);

        }
    }

    // Update is called once per frame
    void FixedUpdate () {
        if (target != null)
        {
            Vector2 newPosition2d = new Vector2(target.position.x, target.position.z);
            // Inside FixedUpdate, deltaTime is the fixed step, so this is metres per second. If
            // the target moves 0.2 in x over a 0.02 s step, that is 10 per second, and biasTime
            // 0.4 puts the camera goal 4 units ahead.
            Vector2 diff = (newPosition2d - oldPosition) / Time.deltaTime;
            diff = diff * biasTime;
            oldPosition = newPosition2d;

            Vector3 cameraPosition = target.position;
            cameraPosition.x += (diff.x);
            cameraPosition.z += (diff.y);
            cameraPosition.y += cameraHeight;

            // lagTime is the approximate time SmoothDamp takes to reach the goal. velocity carries
            // SmoothDamp's state from one step to the next.
            transform.position = Vector3.SmoothDamp(transform.position, cameraPosition, ref velocity, lagTime);
        }
    }
}
