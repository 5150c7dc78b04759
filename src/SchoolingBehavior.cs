/*
 * An abstract asset type that computes a fish's move from its neighbors' transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SchoolingBehavior : ScriptableObject
{

    public abstract Vector3 CalculateMove(Fish inFish, List<Transform> inNeighbors);

}
