/*
 * Starts free-play games from a fixed seed, either as the scenario panel does through GameLoader
 * or through sandbox menu clicks, and checks the maps they generate. The checks cover terrain
 * counts against the generator data, repeatability per seed, board size, underground connectivity,
 * a Base landed by hand, and power and water networks. Map flattens each depth of the current
 * level into an array of terrain types so that two runs compare element by element.
 * AssertUndergroundJoined runs a breadth-first flood fill from a hole opening at each depth below
 * the surface.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A free-play game started as the scenario panel starts it, and a saved one loaded as the load panel loads it.
public static class FreePlay
{
    /// <summary>
    /// Start passes a Copy of this scenario's dataForCloning rather than the object itself.
    /// </summary>
    public static ScenarioInfo Scenario => DataManager.Instance.GetScenarios(ScenarioInfo.EPlayType.Custom)[0];

    public static string Start(string seed)
    {
        // The path from Boot is returned so that Load can later boot a new program on the same
        // saves.
        string path = Play.Boot();
        ScenarioInfo scenario = Scenario;
        // The seed goes to StartNewGame with slot "0", EGameMode.Scenario and this scenario's id.
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.StartNewGame(scenario.dataForCloning.Copy(), seed, false, "0", EGameMode.Scenario, scenario.id));
        Engine.Frames(30);
        return path;
    }

    public static void Load(string path, EGameMode mode, string slot)
    {
        Program.Boot(path);
        // The mode and slot choose which save SaveLoad.LoadGame reads before SetState applies it.
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.SetState(SaveLoad.LoadGame(mode, slot)));
        Engine.Frames(30);
    }
}

// A sandbox game started from the menu in the first slot with a typed seed, after the given clicks on the custom map's controls.
public static class Sandbox
{
    public static PlayData Start(string seed, params string[] controls)
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bSandbox", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew");
        Play.Run("type CustomMapControls.seedInputField " + seed);
        // The control clicks run after the seed is typed and before bAction, so they set the
        // generator or map size of this game.
        Play.Run(controls);
        // Returns the PlayData of the game running after these frames.
        Play.Run("click SandboxPanelUI.bAction", "frames 30", "key Space", "frames 300");
        return GameManager.Instance.PlayData;
    }
}

public class GenerationTests
{
    [Fact]
    public void SameSeedMakesTheSameMapAnotherSeedAnother()
    {
        ETerrainType[][] first = Map("RED SANDS");
        LevelGeneratorData data = GameManager.Instance.ScenarioData.levelGeneratorData;

        // Each listed terrain's count on the surface, first[0], must equal the number the
        // generator data asks for.
        foreach (ETerrainType terrain in new[] { ETerrainType.Mineral, ETerrainType.Geothermal, ETerrainType.Wasteland, ETerrainType.Sand, ETerrainType.Canyon, ETerrainType.Mountain })
        {
            Assert.Equal(data.GetTerrainNumber(terrain), first[0].Count(t => t == terrain));
        }
        // The Water count is met by Water and Ice together, so either may be placed for it.
        Assert.Equal(data.GetTerrainNumber(ETerrainType.Water), first[0].Count(t => t == ETerrainType.Water || t == ETerrainType.Ice));
        // Assert.Equal compares the nested arrays element by element, so the same seed must repeat
        // every depth and another seed must differ somewhere.
        Assert.Equal(first, Map("RED SANDS"));
        Assert.NotEqual(first, Map("BLUE ICE"));
    }

    [Fact]
    public void UndergroundRoomsAreJoinedByPaths()
    {
        FreePlay.Start("RED SANDS");
        AssertUndergroundJoined();
    }

    // The Reworked generator chosen in the sandbox: holes, rooms grown from cellular automata and caves, joined by A* paths; the depth button shows the tiles below.
    [Fact]
    public void UndergroundRoomsOfTheReworkedGeneratorAreJoinedByPaths()
    {
        // One right-arrow click on the first setting control picks the Reworked generator, as the
        // next assertion confirms.
        ETerrainType[][] first = Map("RED SANDS", "click SettingController.rightArrow");
        LevelGeneratorData data = GameManager.Instance.ScenarioData.levelGeneratorData;
        Assert.Equal(LevelGeneratorData.EGeneratorType.Reworked, data.generatorType);
        // first[1] is depth 1, so its solid wall count is checked against GetTerrainNumber for
        // depth 1.
        Assert.Equal(data.GetTerrainNumber(ETerrainType.WallSolid, 1), first[1].Count(t => t == ETerrainType.WallSolid));
        Assert.True(first[0].Contains(ETerrainType.Hole) && first[1].Contains(ETerrainType.Floor) && first[1].Contains(ETerrainType.Wall));
        AssertUndergroundJoined();
        Play.Run("call DepthController.OnClick true");
        Assert.Equal(1, GameManager.Instance.CurrentLevel.SelectedDepth);
        // Reworked maps must also repeat for the same seed.
        Assert.Equal(first, Map("RED SANDS", "click SettingController.rightArrow"));
    }

    [Fact]
    public void TheSandboxMapSizeChoosesTheBoardSize()
    {
        Sandbox.Start("RED SANDS");
        // The default board is 16 by 12 with 2 depths; one right click on the #2 setting control
        // gives 24 by 18.
        Assert.Equal(new Location(16, 12, 2), GameManager.Instance.CurrentLevel.Dimension);
        Sandbox.Start("RED SANDS", "click SettingController#2.rightArrow");
        Assert.Equal(new Location(24, 18, 2), GameManager.Instance.CurrentLevel.Dimension);
    }

    // The Random generator gives no Base location: the sandbox starts without a Base, and the Base is landed from the build menu.
    [Fact]
    public void ARandomSandboxStartsAndTheBaseIsLandedByHand()
    {
        // A left click on the first setting control picks the Random generator.
        PlayData playData = Sandbox.Start("RED SANDS", "click SettingController.leftArrow");
        Assert.Equal(LevelGeneratorData.EGeneratorType.Random, GameManager.Instance.ScenarioData.levelGeneratorData.generatorType);
        // Loading has finished even though no Base was placed.
        Assert.False(GameLoader.Instance.IsLoading);
        Assert.False(playData.isBaseEstablished);

        // The Base lands at tile (8, 6) on the surface, as the Location check below shows.
        Play.Build(EBuildingType.Base, (8, 6));
        Assert.True(playData.isBaseEstablished);
        Assert.Equal(new Location(8, 6, 0), playData.GetBuildings(EBuildingType.Base)[0].Location);
    }

    [Fact]
    public void BuildingsGetPowerAndWaterThroughTheNetworks()
    {
        FreePlay.Start("RED SANDS");
        PlayData playData = GameManager.Instance.PlayData;
        Level level = GameManager.Instance.CurrentLevel;
        Location home = playData.GetBuildings(EBuildingType.Base)[0].Location;
        ETerrainType[] buildable = { ETerrainType.Ground, ETerrainType.Sand, ETerrainType.Wasteland };
        // Tries the directions +x, -x, +y and -y from the Base in that order and keeps the first
        // whose next three tiles exist, are buildable terrain and hold no building; First throws
        // if none qualifies.
        Tile[] line = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }
            .Select(d => Enumerable.Range(1, 3).Select(i => level.GetTile(new Location(home.x + d.Item1 * i, home.y + d.Item2 * i, 0))).ToArray())
            .First(tiles => tiles.All(tile => tile != null && buildable.Contains(tile.TerrainType) && !tile.HasBuilding()));
        // near touches the Base, gap lies between, and far is three tiles out, so far joins a
        // network only through gap.
        Tile near = line[0], gap = line[1], far = line[2];

        near.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.Windmill));
        far.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.House));
        // Penalties are checked only after UpdateColony recomputes the colony.
        playData.UpdateColony();
        Building windmill = near.GetBuilding(EBuildingType.Windmill), house = far.GetBuilding(EBuildingType.House);
        // The windmill beside the Base has wires, while the house two tiles beyond lacks both
        // wires and pipes.
        Assert.False(windmill.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoPipes));

        // A power line in the gap joins the house to the wires but not to the pipes.
        gap.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine));
        playData.UpdateColony();
        Assert.False(house.HasPenalty(Building.EPenalty.NoWires));
        Assert.True(house.HasPenalty(Building.EPenalty.NoPipes));

        // Pipes go on near and gap, which already hold the windmill and the power line; the house
        // then counts as piped.
        near.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe));
        gap.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe));
        playData.UpdateColony();
        Assert.False(house.HasPenalty(Building.EPenalty.NoPipes));
    }

    // Every tile under a surface hole and every room floor is reached from the first of them without crossing solid rock.
    private static void AssertUndergroundJoined()
    {
        Level level = GameManager.Instance.CurrentLevel;
        // At least one underground depth must exist.
        Assert.True(level.Dimension.z > 1);

        for (int z = 1; z < level.Dimension.z; z++)
        {
            // The openings at depth z are the holes of depth z - 1, moved down one level.
            List<Location> openings = GameManager.Instance.PlayData.levelData.holes.Where(h => h.z == z - 1).Select(h => new Location(h.x, h.y, z)).ToList();
            Assert.NotEmpty(openings);
            // Breadth-first fill from the first opening over cross neighbours, stepping onto any
            // terrain but WallSolid; Add returns false for a tile already reached, so each tile is
            // queued once.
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

            // Every opening and every Floor tile at this depth must be reached; other tiles that
            // are not solid may stay unreached.
            Assert.All(openings, o => Assert.Contains(o, reached));
            Assert.All(Tiles(level, z).Where(t => t.TerrainType == ETerrainType.Floor), t => Assert.Contains(t.Location, reached));
        }
    }

    private static ETerrainType[][] Map(string seed, string sandboxControl = null)
    {
        // With no control the scenario route is used; otherwise the sandbox route is used with
        // that single click.
        if (sandboxControl == null) FreePlay.Start(seed); else Sandbox.Start(seed, sandboxControl);
        Level level = GameManager.Instance.CurrentLevel;
        // Entry z is depth z, listed x by x and then y within each x, so on a 16 by 12 board tile
        // (3, 5) sits at 3 * 12 + 5 = 41.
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
