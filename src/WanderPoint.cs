/*
 * Marks a wander destination and the region it lies in.
 */
using UnityEngine;

[System.Serializable]
public class WanderPoint : MonoBehaviour
{
  public Region RegionOfLocation;
}
