/*
 * Serializable record of one tile: its location, buildings, terrain type, value, and shadow and
 * storm flags.
 */
using System.Collections.Generic;

[System.Serializable]
public class TileData : IData
{
    public Location location;
    public List<BuildingData> buildings;
    public ETerrainType terrainType;
    public int value;
    public bool isInShadow;

    public bool isInStorm;
}
