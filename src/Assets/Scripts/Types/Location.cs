/*
 * An integer grid coordinate with x and y on the map plane and z as depth, used as a value type
 * with component-wise arithmetic and equality. Neighbour, radius and bounds helpers stay on the
 * same z and treat a dimension as an exclusive upper bound starting at zero. GetNeighbor maps each
 * direction to a unit step, with Above lowering z and any direction it does not list raising it;
 * GetCrossNeighbors takes the first four EDirection values. ToIndex flattens with x fastest, then
 * y, then z, and ToWorldCoordinates places a tile by its size plus a per-depth offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct Location : IEquatable<Location>
{
    public int x;
    public int y;
    public int z;

    public static readonly Location Zero = new Location(0, 0, 0);
    public static readonly Location OneXY = new Location(1, 1, 0);

    public Location(int x, int y, int z = 0)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Location XY0 => new Location(x, y, 0);
    public int SqrMagnitudeXY => x * x + y * y;
    public float MagnitudeXY => (float)Math.Sqrt(SqrMagnitudeXY);

    public Location GetNeighbor(EDirection direction)
    {
        switch (direction)
        {
            case EDirection.Top: return new Location(x, y + 1, z);
            case EDirection.Right: return new Location(x + 1, y, z);
            case EDirection.Bottom: return new Location(x, y - 1, z);
            case EDirection.Left: return new Location(x - 1, y, z);
            // Above is one level shallower, z - 1; the default branch goes one level deeper.
            case EDirection.Above: return new Location(x, y, z - 1);
            default: return new Location(x, y, z + 1);
        }
    }

    public int ToIndex(Location dimension)
    {
        // Example: dimension (10, 5) and location (3, 2, 1) give 1 * 50 + 2 * 10 + 3 = 73.
        return z * dimension.x * dimension.y + y * dimension.x + x;
    }

    public List<Location> GetCrossNeighbors(Location dimension)
    {
        List<Location> neighbors = new List<Location>();
        // Casts 0 to 3 to EDirection; near the map edge fewer than four neighbours are returned.
        for (int i = 0; i < 4; i++)
        {
            Location neighbor = GetNeighbor((EDirection)i);
            if (neighbor.IsInSquareXY(dimension))
                neighbors.Add(neighbor);
        }
        return neighbors;
    }

    public List<Location> GetNeighborsXY(Location dimension)
    {
        List<Location> neighbors = new List<Location>();
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                Location neighbor = new Location(x + dx, y + dy, z);
                // Skips the centre, so up to eight neighbours, diagonals included.
                if ((dx != 0 || dy != 0) && neighbor.IsInSquareXY(dimension))
                    neighbors.Add(neighbor);
            }
        }
        return neighbors;
    }

    public List<Location> GetLocationsInRadius(float radius, Location max)
    {
        List<Location> locations = new List<Location>();
        int r = Mathf.FloorToInt(radius);
        for (int dx = -r; dx <= r; dx++)
        {
            for (int dy = -r; dy <= r; dy++)
            {
                Location location = new Location(x + dx, y + dy, z);
                // Squared offsets are compared with the real radius: radius 1.5 keeps the centre
                // and all eight neighbours (2 <= 2.25), radius 1 only the centre and the four
                // straight ones.
                if (dx * dx + dy * dy <= radius * radius && location.IsInSquareXY(max))
                    locations.Add(location);
            }
        }
        return locations;
    }

    public bool IsInSquareXY(Location dimension)
    {
        return IsInSquareXY(Zero, dimension);
    }

    public bool IsInSquareXY(Location min, Location max)
    {
        return x >= min.x && y >= min.y && x < max.x && y < max.y;
    }

    public bool IsInCube(Location min, Location max)
    {
        return IsInSquareXY(min, max) && z >= min.z && z < max.z;
    }

    public bool IsInCircleXY(Location center, float radius)
    {
        // The z difference is ignored, since SqrMagnitudeXY uses x and y only.
        return (this - center).SqrMagnitudeXY <= radius * radius;
    }

    public bool IsIntersectedXY(Location size, Location offset, Location dimension)
    {
        Location min = this + offset;
        // Tests whether a rectangle of size placed at this + offset overlaps the map; min.x of -2
        // with size.x 2 still passes, since -2 + 2 >= 0.
        return min.x + size.x >= 0 && min.y + size.y >= 0 && min.x < dimension.x && min.y < dimension.y;
    }

    // A fixed pseudo-random number per tile, for sprite variants and animation offsets.
    public int OffsetXY(int modulo = 0)
    {
        // The masked result lies in 0 to 32767, and the same x and y always give the same value; a
        // modulo of 0 or less returns it unreduced.
        int offset = ((x * 73856093) ^ (y * 19349663)) & 0x7FFF;
        return modulo > 0 ? offset % modulo : offset;
    }

    public Vector3 ToWorldCoordinates()
    {
        return ToWorldCoordinates(z);
    }

    public Vector3 ToWorldCoordinates(int depth)
    {
        // depth scales Config.DEPTH_Y_OFFSET, so each deeper level shifts by one more whole
        // offset.
        return new Vector3(x * Tile.TILE_WIDTH, y * Tile.TILE_HEIGHT) + depth * Config.DEPTH_Y_OFFSET;
    }

    public Vector2Int ToVector2Int()
    {
        return new Vector2Int(x, y);
    }

    public static Location operator +(Location a, Location b) => new Location(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Location operator -(Location a, Location b) => new Location(a.x - b.x, a.y - b.y, a.z - b.z);
    public static bool operator ==(Location a, Location b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Location a, Location b) => !(a == b);
    /// <summary>
    /// Lets a Vector3Int be passed wherever a Location is expected.
    /// </summary>
    public static implicit operator Location(Vector3Int v) => new Location(v.x, v.y, v.z);

    public bool Equals(Location other) => this == other;
    public override bool Equals(object obj) => obj is Location other && this == other;
    /// <summary>
    /// Distinct locations can share a hash, e.g. (0, 1000, 0) and (1, 0, 0) both give 1000; Equals
    /// still tells them apart.
    /// </summary>
    public override int GetHashCode() => z * 1000000 + x * 1000 + y;
    public override string ToString() => $"({x}, {y}, {z})";
}
