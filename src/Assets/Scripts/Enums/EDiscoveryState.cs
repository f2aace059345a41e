/// <summary>
/// Holds Ghost as a constant alias of the EDiscovery Hidden flag, 1.
/// </summary>
public static class EDiscoveryState
{
    public const EDiscovery Ghost = EDiscovery.Hidden;
}
