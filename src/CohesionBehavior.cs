using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName ="School/Cohesion")]
public class CohesionBehavior : SchoolingBehavior
{
    private Vector3 currentVelocity;

    /// <summary>
    /// Returns the flat offset to the neighbors' centroid; its length grows with distance, unlike
    /// CompositeBehavior's normalized pull.
    /// </summary>
    public override Vector3 CalculateMove(Fish inFish, List<Transform> inNeighbors)
    {
        // No neighbors means no pull.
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
        Vector3 centerMove = centerOfNeighborhood - inFish.transform.position;
        centerMove.y = 0.0f; //no going up and down

        return centerMove;
    }
}
