using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A free-play game started as the scenario panel starts it, and a saved one loaded as the load panel loads it.
public static class FreePlay
{
    public static ScenarioInfo Scenario => DataManager.Instance.GetScenarios(ScenarioInfo.EPlayType.Custom)[0];

    // levelGeneratorJson overwrites fields of the copied scenario's LevelGeneratorData, as the scenario file would set them
    public static string Start(string seed, string levelGeneratorJson = null)
    {
        string path = Play.Boot();
        ScenarioInfo scenario = Scenario;
        ScenarioData data = scenario.dataForCloning.Copy();
        if (levelGeneratorJson != null)
        {
            JsonUtility.FromJsonOverwrite(levelGeneratorJson, data.levelGeneratorData);
        }
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.StartNewGame(data, seed, false, "0", EGameMode.Scenario, scenario.id));
        Engine.Frames(30);
        return path;
    }

    public static void Load(string path, EGameMode mode, string slot)
    {
        Program.Boot(path);
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.SetState(SaveLoad.LoadGame(mode, slot)));
        Engine.Frames(30);
    }
}

public class GenerationTests
{
    [Fact]
    public void SameSeedMakesTheSameMapAnotherSeedAnother()
    {
        ETerrainType[][] first = Map("RED SANDS");
        LevelGeneratorData data = GameManager.Instance.ScenarioData.levelGeneratorData;

        foreach (ETerrainType terrain in new[] { ETerrainType.Mineral, ETerrainType.Geothermal, ETerrainType.Wasteland, ETerrainType.Sand, ETerrainType.Canyon, ETerrainType.Mountain })
        {
            Assert.Equal(data.GetTerrainNumber(terrain), first[0].Count(t => t == terrain));
        }
        Assert.Equal(data.GetTerrainNumber(ETerrainType.Water), first[0].Count(t => t == ETerrainType.Water || t == ETerrainType.Ice));
        Assert.Equal(first, Map("RED SANDS"));
        Assert.NotEqual(first, Map("BLUE ICE"));
    }

    [Fact]
    public void UndergroundRoomsAreJoinedByPaths()
    {
        FreePlay.Start("RED SANDS");
        AssertUndergroundJoined();
    }

    // The scenario's data switched to the Reworked generator: rooms grown from cellular automata, joined by A* paths.
    private const string ReworkedGenerator = @"{
        ""generatorType"": 2,
        ""terrainToGenerate"": [
            { ""value1"": 0, ""value2"": 7, ""value3"": 4 }, { ""value1"": 0, ""value2"": 0, ""value3"": 4 }, { ""value1"": 0, ""value2"": 10, ""value3"": 2 },
            { ""value1"": 0, ""value2"": 6, ""value3"": 6 }, { ""value1"": 0, ""value2"": 5, ""value3"": 8 }, { ""value1"": 0, ""value2"": 2, ""value3"": 5 },
            { ""value1"": 0, ""value2"": 1, ""value3"": 5 },
            { ""value1"": 1, ""value2"": 14, ""value3"": 70 }, { ""value1"": 1, ""value2"": 7, ""value3"": 3 }, { ""value1"": 1, ""value2"": 0, ""value3"": 2 },
            { ""value1"": 1, ""value2"": 2, ""value3"": 3 }, { ""value1"": 1, ""value2"": 15, ""value3"": 2 }, { ""value1"": 1, ""value2"": 12, ""value3"": 4 }
        ],
        ""randomHolesNumber"": [2],
        ""anomalyToGenerate"": [],
        ""roomsPer100Tiles"": [3],
        ""roomsFillPercent"": [25],
        ""minDistanceBetweenRooms"": [3],
        ""doubleRoomsPercent"": [20],
        ""tripleRoomsPercent"": [0],
        ""solidFloorPercentRandomized"": [50],
        ""percentOfRoomsWithGroupedSolidFloor"": [50],
        ""minNeighborsForRoomsExpansion"": 3,
        ""roomsCellularAutomataConfig"": { ""fillPercent"": 45, ""neighborsThreshold"": 4 },
        ""sandWastelandCellularAutomataConfig"": { ""fillPercent"": 50, ""neighborsThreshold"": 4 },
        ""solidFloorCellularAutomataConfig"": { ""fillPercent"": 40, ""neighborsThreshold"": 4 },
        ""roomEdgesFillPercent"": 50,
        ""middleTerrainPercentOnRoomEdges"": 0,
        ""roomEdgesMiddleTerrainType"": 6,
        ""perlinNoiseCoordinateMultiplier"": 0.2,
        ""minResourceDepositSize"": 1,
        ""surfaceResourcesPercentOutsideOfRooms"": 25,
        ""sandWastelandPercentOutsideOfRooms"": 50
    }";

    [Fact]
    public void UndergroundRoomsOfTheReworkedGeneratorAreJoinedByPaths()
    {
        ETerrainType[][] first = Map("RED SANDS", ReworkedGenerator);
        LevelGeneratorData data = GameManager.Instance.ScenarioData.levelGeneratorData;
        Assert.Equal(LevelGeneratorData.EGeneratorType.Reworked, data.generatorType);
        Assert.Equal(data.GetTerrainNumber(ETerrainType.WallSolid, 1), first[1].Count(t => t == ETerrainType.WallSolid));
        AssertUndergroundJoined();
        Assert.Equal(first, Map("RED SANDS", ReworkedGenerator));
    }

    [Fact]
    public void BuildingsGetPowerAndWaterThroughTheNetworks()
    {
        FreePlay.Start("RED SANDS");
        PlayData playData = GameManager.Instance.PlayData;
        Level level = GameManager.Instance.CurrentLevel;
        Location home = playData.GetBuildings(EBuildingType.Base)[0].Location;
        ETerrainType[] buildable = { ETerrainType.Ground, ETerrainType.Sand, ETerrainType.Wasteland };
        Tile[] line = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }
            .Select(d => Enumerable.Range(1, 3).Select(i => level.GetTile(new Location(home.x + d.Item1 * i, home.y + d.Item2 * i, 0))).ToArray())
            .First(tiles => tiles.All(tile => tile != null && buildable.Contains(tile.TerrainType) && !tile.HasBuilding()));
        Tile near = line[0], gap = line[1], far = line[2];

        near.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.Windmill));
        far.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.House));
        playData.UpdateColony();
        Building windmill = near.GetBuilding(EBuildingType.Windmill), house = far.GetBuilding(EBuildingType.House);
        Assert.False(windmill.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoPipes));

        gap.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine));
        playData.UpdateColony();
        Assert.False(house.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoPipes));

        near.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe));
        gap.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe));
        playData.UpdateColony();
        Assert.False(house.HasPenalty(Building.EPenalty.NoPipes));
    }

    // Every tile under a surface hole and every room floor is reached from the first of them without crossing solid rock.
    private static void AssertUndergroundJoined()
    {
        Level level = GameManager.Instance.CurrentLevel;
        Assert.True(level.Dimension.z > 1);

        for (int z = 1; z < level.Dimension.z; z++)
        {
            List<Location> openings = GameManager.Instance.PlayData.levelData.holes.Where(h => h.z == z - 1).Select(h => new Location(h.x, h.y, z)).ToList();
            Assert.NotEmpty(openings);
            HashSet<Location> reached = new HashSet<Location> { openings[0] };
            Queue<Location> open = new Queue<Location>(reached);
            while (open.Count > 0)
            {
                foreach (Location next in open.Dequeue().GetCrossNeighbors(level.Dimension))
                {
                    if (level.GetTile(next).TerrainType != ETerrainType.WallSolid && reached.Add(next))
                    {
                        open.Enqueue(next);
                    }
                }
            }

            Assert.All(openings, o => Assert.Contains(o, reached));
            Assert.All(Tiles(level, z).Where(t => t.TerrainType == ETerrainType.Floor), t => Assert.Contains(t.Location, reached));
        }
    }

    private static ETerrainType[][] Map(string seed, string levelGeneratorJson = null)
    {
        FreePlay.Start(seed, levelGeneratorJson);
        Level level = GameManager.Instance.CurrentLevel;
        return Enumerable.Range(0, level.Dimension.z).Select(z => Tiles(level, z).Select(t => t.TerrainType).ToArray()).ToArray();
    }

    private static IEnumerable<Tile> Tiles(Level level, int z)
    {
        for (int x = 0; x < level.Dimension.x; x++)
        {
            for (int y = 0; y < level.Dimension.y; y++)
            {
                yield return level.GetTile(new Location(x, y, z));
            }
        }
    }
}
