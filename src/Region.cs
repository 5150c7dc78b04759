using System;

/// <summary>
/// Areas of the map. A wander point lies in one region; a shark's ValidRegions mask may hold several.
/// </summary>
[Flags]
public enum Region
{
    None = 0,
    North = 1,
    South = 2,
    East = 4,
    West = 8
}
