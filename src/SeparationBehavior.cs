/*
 * Steers a fish away from neighbors nearer than the school's TooCloseRadius. It averages the
 * offsets from each such neighbor to the fish, subtracts the current Velocity and caps the change
 * at MaxAccel. The offsets are not normalized or rescaled, so nearer neighbors push less. With
 * none in range, the result is zero.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName ="School/Separation")]
public class SeparationBehavior : SchoolingBehavior
{
    public override Vector3 CalculateMove(Fish inFish, List<Transform> inNeighbors)
    {
        if (inNeighbors.Count == 0 )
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

        return Vector3.ClampMagnitude(separationMove - inFish.Velocity, inFish.school.MaxAccel);
    }
}
