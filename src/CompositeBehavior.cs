/*
 * Combines alignment, cohesion and separation steering into one acceleration, each part scaled by
 * its inspector weight and then summed. Each part turns a desired velocity into a steering change
 * by subtracting the fish's current Velocity and limiting the result by the school's MaxAccel.
 * Alignment and cohesion drop the vertical component, while separation keeps it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName ="School/Composite")]
public class CompositeBehavior : SchoolingBehavior
{
    public float AlignWeight = 1.0f;
    public float CohesionWeight = 1.0f;
    public float SeparationWeight = 1.0f;

    public override Vector3 CalculateMove(Fish inFish, List<Transform> inNeighbors)
    {
        return Align(inFish, inNeighbors)*AlignWeight + Cohesion(inFish, inNeighbors)*CohesionWeight + Separation(inFish, inNeighbors)*SeparationWeight;
    }

    private Vector3 Align(Fish inFish, List<Transform> inNeighbors)
    {
        if (inNeighbors.Count == 0)
            return inFish.transform.forward;

        Vector3 alignMove = Vector3.zero;
        foreach (Transform t in inNeighbors)
        {
            alignMove += t.forward;
        }

        alignMove /= inNeighbors.Count;
        alignMove.y = 0.0f; //no going up and down
        // Scaling the averaged heading by MaxSpeed gives the desired velocity. Neighbors facing
        // different ways average to a shorter vector, and so to a slower desired speed.
        alignMove *= inFish.school.MaxSpeed;
        alignMove = Vector3.ClampMagnitude(alignMove - inFish.Velocity, inFish.school.MaxAccel);
        return alignMove;
    }

    private Vector3 Separation(Fish inFish, List<Transform> inNeighbors)
    {
        if (inNeighbors.Count == 0)
            return Vector3.zero;

        Vector3 fishPosition = inFish.transform.position;
        Vector3 separationMove = Vector3.zero;
        int neighborsTooClose = 0;
        foreach (Transform neighbor in inNeighbors)
        {
            float distToNeighbor = Vector3.Distance(fishPosition, neighbor.position);
            if (distToNeighbor < inFish.school.TooCloseRadius)
            {
                Vector3 separation = (fishPosition - neighbor.position);
                separation.Normalize();
                // The scale is TooCloseRadius over distance, so the push grows as a neighbor gets
                // closer. With a radius of 2, a neighbor at 0.5 scales its unit push to 4, and one
                // at 1.9 scales it to about 1.05.
                separation *= inFish.school.TooCloseRadius/distToNeighbor;//further away = less of a turn
                separationMove += separation;
                neighborsTooClose++;
            }
        }

        if (neighborsTooClose > 0)
        {
            separationMove /= neighborsTooClose;
        }
        else
            return Vector3.zero;
        
        separationMove *= inFish.school.MaxSpeed;
        // After the multiply by MaxSpeed, the averaged push is capped at MaxSpeed, so one very
        // close neighbor cannot demand more than top speed.
        separationMove = Vector3.ClampMagnitude(separationMove, inFish.school.MaxSpeed);
        return Vector3.ClampMagnitude(separationMove - inFish.Velocity, inFish.school.MaxAccel);
    }

    private Vector3 Cohesion(Fish inFish, List<Transform> inNeighbors)
    {
        if (inNeighbors.Count == 0 )
            return Vector3.zero;

        //get center of surrounding points
        Vector3 centerOfNeighborhood = Vector3.zero;
        foreach (Transform neighbor in inNeighbors)
        {
            centerOfNeighborhood += neighbor.position;
        }

        centerOfNeighborhood /= inNeighbors.Count;

        //get direction towards that center point
        Vector3 directionToCenter = centerOfNeighborhood - inFish.transform.position;
        directionToCenter.y = 0.0f; //no going up and down
        directionToCenter.Normalize();
        directionToCenter *= inFish.school.MaxSpeed;

        Vector3 amountToMove = directionToCenter - inFish.Velocity;
        // Normalizing both the direction and the steering change makes cohesion's output exactly
        // MaxAccel long whenever it is nonzero. The other two parts are only capped, not fixed in
        // length.
        amountToMove.Normalize();
        amountToMove *= inFish.school.MaxAccel;

        return amountToMove;
    }
}
