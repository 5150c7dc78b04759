/// <summary>
/// Kinds of submarine upgrade sold in the shop; Invalid marks a shop button with no upgrade table entry.
/// </summary>
public enum UpgradeType
{
    Invalid,
    NetLength,
    TurnSpeed,
    SpeedUp
}
