/*
 * Scene-wide list of wander points, filtered by region; the first instance to wake becomes
 * SharedInstance.
 */
using System.Collections.Generic;
using UnityEngine;

public class WanderPointManager : MonoBehaviour
{
  public static WanderPointManager SharedInstance;
  public List<WanderPoint> WanderPoints;

  private void Awake()
  {
    if (SharedInstance == null)
    {
      SharedInstance = this;
    }
  }
  
  public List<WanderPoint> GetPointsBasedOnValidRegions(Region validRegions)
  {
    List<WanderPoint> validPointsToChoose = new List<WanderPoint>();
    foreach (WanderPoint wanderPoint in WanderPoints)
    {
      // HasFlag keeps a point only when all of its region bits are set in validRegions.
      if (validRegions.HasFlag(wanderPoint.RegionOfLocation))
      {
        validPointsToChoose.Add(wanderPoint);
      }
    }

    return validPointsToChoose;
  }
}
