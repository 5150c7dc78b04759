/// <summary>
/// What the shark is doing; Shark's Update switches on it.
/// </summary>
public enum SharkState
{
    wandering,
    hunting,
    striking,
    stunned
}
