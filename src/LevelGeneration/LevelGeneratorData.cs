using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable settings for one level generation run. The per-depth arrays are read through
/// HelperTools.GetElement with the depth as the index, so entry 0 is the surface.
/// </summary>
[Serializable]
public class LevelGeneratorData
{
    public enum EGeneratorType
    {
        Random,
        Smart,
        Reworked
    }

    public enum EMapSize
    {
        Small,
        Medium,
        Large
    }

    [Serializable]
    public class PredefinedRoom
    {
        public int depth;
        public int roomSize;
        public bool spawnExtraResources;
        public bool forceSolidFloor;
        public bool definePassage;
        public bool hasCavesPassage;
        public bool hasPassageAbove;
        public bool passageVisible;
        public List<Set2<ETerrainType, int>> resources;
        public Set2<EAnomalyType, int>[] anomalies;
    }

    public EGeneratorType generatorType;
    public EMapSize mapSize;
    [SerializeField] private int width;
    [SerializeField] private int height;
    [SerializeField] private int maxDepth;
    [SerializeField] private long dateCreatedTicks;

    // value1 = depth, value2 = terrain or anomaly, value3 = number
    [SerializeField] private Set3<int, ETerrainType, int>[] terrainToGenerate;
    public Set3<int, EAnomalyType, int>[] anomalyToGenerate;
    [SerializeField] private float minAnomalyRadius;

    [SerializeField] private int safeAreasNumber;
    [SerializeField] private int safeAreaRadius;
    [SerializeField] private int minMineralRadius;
    [SerializeField] private int minWaterRadius;

    [SerializeField] private int[] randomHolesNumber;
    [SerializeField] private int[] hiddenHolesPercent;
    [SerializeField] private float minHolesRadiusToMapSide;

    [SerializeField] private float[] roomsPer100Tiles;
    [SerializeField] private float[] roomsFillPercent;
    [SerializeField] private float[] minDistanceBetweenRooms;
    public int[] doubleRoomsPercent;
    public int[] tripleRoomsPercent;
    public int[] solidFloorPercentRandomized;
    public int[] percentOfRoomsWithGroupedSolidFloor;
    [SerializeField] private PredefinedRoom[] predefinedRooms;
    public int minNeighborsForRoomsExpansion;
    public bool spawnRoomCentersInsideCellularAutomata;
    public CellularAutomata.Configuration roomsCellularAutomataConfig;

    public int roomEdgesFillPercent;
    public bool randomlyCutoutRoomEdge;
    public int middleTerrainPercentOnRoomEdges;
    public ETerrainType roomEdgesMiddleTerrainType;
    public float perlinNoiseCoordinateMultiplier;
    public int minResourceDepositSize;
    public bool randomlyFillRoomsWithResources;
    public int surfaceResourcesPercentOutsideOfRooms;
    public int sandWastelandPercentOutsideOfRooms;
    public CellularAutomata.Configuration sandWastelandCellularAutomataConfig;
    public CellularAutomata.Configuration solidFloorCellularAutomataConfig;

    // A scenario gives its board's size, or its map size chooses it: Small is the shipped scenarios' 16x12, each size up adds half of Small (24x18, 32x24).
    public int Width => width > 0 ? width : 16 + 8 * (int)mapSize;
    /// <summary>
    /// Same fallback rule as Width. A stored height of zero or less falls back to the map size: 12,
    /// 18 or 24 rows.
    /// </summary>
    public int Height => height > 0 ? height : 12 + 6 * (int)mapSize;
    public int MaxDepth => maxDepth;
    public Location MaxLocation => new Location(Width, Height, 0);
    public Vector2Int Bounds => new Vector2Int(Width, Height);
    /// <summary>
    /// Stored as ticks so it serializes as a plain long. Zero ticks gives DateTime.MinValue.
    /// </summary>
    public DateTime DateCreated => new DateTime(dateCreatedTicks);
    public int SafeAreaRadius => safeAreaRadius;
    public float MinAnomalyRadius => minAnomalyRadius;
    /// <summary>
    /// Squared so callers can compare against squared distances without a square root. A radius of
    /// 3 gives 9.
    /// </summary>
    public int MinMineralSquareRadius => minMineralRadius * minMineralRadius;
    public int MinWaterSquareRadius => minWaterRadius * minWaterRadius;

    public int GetTerrainNumber(ETerrainType terrainType, int depth = 0)
    {
        // Adds up every entry for this depth and terrain, so duplicate rows add together. No
        // matching row gives 0. The default depth 0 asks about the surface.
        return terrainToGenerate.Where(t => t.value1 == depth && t.value2 == terrainType).Sum(t => t.value3);
    }

    public int GetSafeAreasNumber()
    {
        return safeAreasNumber;
    }

    public int GetRandomHolesNumber(int depth)
    {
        return HelperTools.GetElement(randomHolesNumber, depth);
    }

    public int GetHiddenHolesNumber(int holesNumber, int depth)
    {
        // Integer arithmetic truncates: 7 holes at 30% gives 210 / 100 = 2 hidden holes.
        return holesNumber * HelperTools.GetElement(hiddenHolesPercent, depth) / 100;
    }

    public float GetMinHolesRadius(int area)
    {
        // Scales with the side of a square of the same area. Area 192 (16x12) gives about 13.86,
        // so a ratio of 0.25 gives about 3.46.
        return (float)Math.Sqrt(area) * minHolesRadiusToMapSide;
    }

    public int GetRoomsNumber(int depth, int width, int height)
    {
        // The density is per 100 tiles. For example, 1.5 rooms per 100 tiles on 24x18 (432 tiles)
        // gives 6.48, which rounds to 6.
        return Mathf.RoundToInt(HelperTools.GetElement(roomsPer100Tiles, depth) * width * height / 100f);
    }

    public float GetRoomsFillPercent(int depth)
    {
        return HelperTools.GetElement(roomsFillPercent, depth);
    }

    public float GetMinDistanceBetweenRooms(int depth)
    {
        return HelperTools.GetElement(minDistanceBetweenRooms, depth);
    }

    public List<PredefinedRoom> GetPredefinedRooms(int depth)
    {
        // Builds a new list on each call. It is empty when no predefined room has this depth.
        return predefinedRooms.Where(room => room.depth == depth).ToList();
    }
}
