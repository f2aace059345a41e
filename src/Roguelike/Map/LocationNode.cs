/// <summary>
/// Wraps one Location, fixed at construction, as a node for NodeMap.
/// </summary>
public class LocationNode
{
    public Location Location { get; private set; }

    public LocationNode(Location location)
    {
        Location = location;
    }
}
