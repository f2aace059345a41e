/*
 * Indexes location nodes by their location, and the first node added for each location is kept.
 */
using System.Collections.Generic;

public class NodeMap
{
    public void AddNode(LocationNode node) 
    {
        if (!map.ContainsKey(node.Location))
        {
            map.Add(node.Location, node);
        }
    }

    public bool HasNode(Location location) 
    {
        return map.ContainsKey(location);
    }

    public LocationNode GetNode(Location location) 
    {
        // Throws KeyNotFoundException for an unknown location, so call HasNode first.
        return map[location];
    }

    Dictionary<Location, LocationNode> map = new Dictionary<Location, LocationNode>();
}
