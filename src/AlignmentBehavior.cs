/*
 * Steers a fish toward the average facing of its neighbors, flattened to the horizontal plane;
 * with no neighbors it keeps the fish's own forward direction.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName ="School/Alignment")]
public class AlignmentBehavior : SchoolingBehavior
{
    public override Vector3 CalculateMove(Fish inFish, List<Transform> inNeighbors)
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
        
        return alignMove;
    }
}
