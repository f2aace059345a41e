/// <summary>
/// Four game modes, with Scenario as zero and so the default.
/// </summary>
public enum EGameMode
{
    Scenario,
    Sandbox,
    Campaign,
    FreePlay
}
