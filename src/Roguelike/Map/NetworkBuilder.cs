/*
 * Two breadth-first floods over a Level, each using a NodeMap as its set of visited locations and
 * a queue of locations still to expand. ExpandNetwork returns the whole connected network it
 * reaches. HasTerrainAccesible stops at the first tile of the terrain it is looking for. Both step
 * only to cross neighbours within level.Dimension and skip locations whose tile is null.
 */
using System.Collections.Generic;
using System.Linq;

public static class NetworkBuilder
{
    // Locations reached from start through tiles holding one of connectingTypes; an elevator top and the bottom under it join two depths.
    public static NodeMap ExpandNetwork(Location start, Level level, List<Location> elevatorsTop, List<Location> elevatorsBottom, EBuildingType[] connectingTypes)
    {
        NodeMap map = new NodeMap();
        Queue<Location> open = new Queue<Location>();
        // The start is added without checking its tile, so it is in the map even if it holds no
        // connecting building.
        map.AddNode(new LocationNode(start));
        open.Enqueue(start);
        while (open.Count > 0)
        {
            Location location = open.Dequeue();
            List<Location> neighbors = location.GetCrossNeighbors(level.Dimension);
            // An elevator link needs both ends listed: a top whose location under it is not a
            // listed bottom adds no neighbour.
            if (elevatorsTop.Contains(location) && elevatorsBottom.Contains(location.GetNeighbor(EDirection.Under)))
            {
                neighbors.Add(location.GetNeighbor(EDirection.Under));
            }
            if (elevatorsBottom.Contains(location) && elevatorsTop.Contains(location.GetNeighbor(EDirection.Above)))
            {
                neighbors.Add(location.GetNeighbor(EDirection.Above));
            }
            foreach (Location neighbor in neighbors)
            {
                // Nodes are added when they are queued, so each location is expanded at most once.
                if (map.HasNode(neighbor))
                {
                    continue;
                }
                Tile tile = level.GetTile(neighbor);
                // Listed elevator locations connect even when their tile has none of the
                // connecting building types.
                if (tile == null || (!tile.HasBuilding(connectingTypes) && !elevatorsTop.Contains(neighbor) && !elevatorsBottom.Contains(neighbor)))
                {
                    continue;
                }
                map.AddNode(new LocationNode(neighbor));
                open.Enqueue(neighbor);
            }
        }
        return map;
    }

    // Whether a tile of terrain can be reached from location over tiles of the allowed terrains on the same depth.
    public static bool HasTerrainAccesible(ETerrainType terrain, Location location, Level level, ETerrainType[] allowedTerrains)
    {
        NodeMap map = new NodeMap();
        Queue<Location> open = new Queue<Location>();
        // The start is marked visited without checking its terrain, so the start itself never
        // counts as a find.
        map.AddNode(new LocationNode(location));
        open.Enqueue(location);
        while (open.Count > 0)
        {
            foreach (Location neighbor in open.Dequeue().GetCrossNeighbors(level.Dimension))
            {
                Tile tile = level.GetTile(neighbor);
                if (tile == null || map.HasNode(neighbor))
                {
                    continue;
                }
                // This is checked before the allowed test, so the target terrain is found even if
                // it is not among allowedTerrains; other rejected tiles are not marked and may be
                // tested again from another side, with the same outcome.
                if (tile.TerrainType == terrain)
                {
                    return true;
                }
                if (allowedTerrains.Contains(tile.TerrainType))
                {
                    map.AddNode(new LocationNode(neighbor));
                    open.Enqueue(neighbor);
                }
            }
        }
        return false;
    }
}
