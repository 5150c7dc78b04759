/*
 * Pushes rigidbodies inside a trigger volume with a velocity change every physics step. Update
 * computes the force from targetForce, scaled by a Tweener's Value when one is assigned.
 * FixedUpdate then applies that force, rotated by the parent transform, to each body recorded by
 * the trigger callbacks. With onlySubs set, only colliders carrying a SubmarineEntity are
 * recorded.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Current : MonoBehaviour
{
    [Tooltip("Direction and Magnitude, relative to the parent transform")]
    public Vector3 targetForce;

    [Tooltip("Should this affect only submarines or ALL rigidbodies?")]
    public bool onlySubs;

    public Tweener TweenController { get; set; }
    public Vector3 ActualForce { get { return actualForce; } }

    private Vector3 actualForce;
    private Collider ourCollider;
    private HashSet<Rigidbody> overlaps = new HashSet<Rigidbody>();

    void Awake()
    {
        ourCollider = GetComponent<Collider>();
        ourCollider.isTrigger = true;
    }

    void Update()
    {
        if (TweenController != null)
        {
            actualForce = targetForce * TweenController.Value;
        } else
        {
            actualForce = targetForce;
        }
    }

    void FixedUpdate()
    {
        // VelocityChange times fixedDeltaTime makes the force act as a mass-independent
        // acceleration: a force of 10 adds 0.2 per step at a 0.02 s step.
        Vector3 thisFrameForce = (transform.parent ? transform.parent.TransformDirection(actualForce) : actualForce) * Time.fixedDeltaTime;
        foreach(Rigidbody rb in overlaps)
        {
            rb.AddForce(thisFrameForce, ForceMode.VelocityChange);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!onlySubs || other.GetComponent<SubmarineEntity>() != null)
        {
            Debug.Log("OnTriggerEnter for current " + name + ": other is " + other.name);
            Rigidbody otherRb = other.attachedRigidbody;
            overlaps.Add(otherRb);
        }
    }

    void OnTriggerExit(Collider other)
    {
        Rigidbody otherRb = other.attachedRigidbody;
        if (overlaps.Remove(otherRb))
        {
            Debug.Log("OnTriggerExit for current " + name + ": other is " + other.name);
        }
    }
}
