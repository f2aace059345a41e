/// <summary>
/// Holds Scouted as a constant alias of the EDiscovery Scanned flag.
/// </summary>
public static class EDiscoveryLocationState
{
    public const EDiscovery Scouted = EDiscovery.Scanned;
}
