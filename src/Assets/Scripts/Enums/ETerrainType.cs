// Non-negative values index DataManager.terrainData, negative ones terrainDataNegativeIndex; -(t) - 100 encodes a forced upgrade to t.
public enum ETerrainType
{
    FloorHidden = -4,
    FloorUndefined = -3,
    TerrainUpgrade = -2,
    None = -1,
    Water = 0,
    Mountain = 1,
    Canyon = 2,
    Soil = 3,
    Ground = 4,
    Sand = 5,
    Wasteland = 6,
    Mineral = 7,
    Silicon = 8,
    RareMetal = 9,
    Geothermal = 10,
    Floor = 11,
    FloorSolid = 12,
    Wall = 13,
    WallSolid = 14,
    Stalactite = 15,
    Hole = 16,
    Ice = 17,
    SubIce = 18,
    OreVein = Mineral
}
