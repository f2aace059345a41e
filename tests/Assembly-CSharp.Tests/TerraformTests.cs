/*
 * Checks terraform patterns: offering, rotating and placing them on the RED SANDS map, saving,
 * skipping and recycling them for TerraTech, and buying them from the store. It also checks the
 * pattern's own rotation, flipping and generation without a game. Pattern and Rows turn "r,c/r,c"
 * strings into patterns and back, so results compare as strings. Under and the map placement read
 * cells from the top row down, while map y grows upward from the pattern's bottom-left start tile.
 * OpenGround finds a free, discovered ground area large enough for a pattern.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TerraformTests
{
    /// <summary>
    /// These properties read the singletons on each access, so they follow whatever game is loaded
    /// at the time.
    /// </summary>
    private static TerraformingControllerUI Controller => GameInputHandler.Instance.terraformControllerUi;

    private static Level Map => GameManager.Instance.CurrentLevel;

    private static int TerraTech => GameManager.Instance.PlayData.GetResourceValue(EResourceType.TerraTech);

    /// <summary>
    /// True while any text starts with nextTurnButtonCaption. The tests expect this while patterns
    /// in the main slot await a choice, and not after one is placed, saved or skipped.
    /// </summary>
    private static bool NextTurnBlocked => Program.Texts().Any(text => text.StartsWith("nextTurnButtonCaption"));

    // The next-turn button, the colonists' popup answered (0: none), the turn played out.
    private static void EndTurn(int colonists = 0)
    {
        Play.Run("click NextTurnControlsUI.nextTurnButton");
        if (Object.FindObjectOfType<MigrationPopup>() != null)
        {
            // colonists is the index of the popup button that answers it.
            Play.Run($"click MigrationPopup.buttonUIs[{colonists}]");
        }
        Play.Run("frames 600");
    }

    // Rows top to bottom, "/" between them; 0 None, 1 Water, 2 Mountain, 3 Mineral.
    private static TerraformPattern Pattern(string rows)
    {
        // "1,2/0,0/0,3" gives three rows of two cells. The width comes from the first row, so
        // every row should have the same length.
        int[][] cells = rows.Split('/').Select(row => row.Split(',').Select(int.Parse).ToArray()).ToArray();
        // Vector2Int takes width first, then height.
        TerraformPattern pattern = new TerraformPattern(new Vector2Int(cells[0].Length, cells.Length));
        for (int r = 0; r < cells.Length; r++)
        {
            for (int c = 0; c < cells[r].Length; c++)
            {
                // The ints map straight onto ETerraformType, using the numbering in the comment
                // above.
                pattern.Rows[r].columns[c] = (ETerraformType)cells[r][c];
            }
        }
        return pattern;
    }

    /// <summary>
    /// Rows is the inverse of Pattern: Rows(Pattern(s)) gives back s for a well-formed s.
    /// </summary>
    private static string Rows(TerraformPattern pattern) => string.Join("/", pattern.Rows.Select(row => string.Join(",", row.columns.Select(cell => (int)cell))));

    // The map tile under a pattern cell placed from start: row 0 is the top row, start the bottom-left tile.
    private static Tile Under(TerraformPattern pattern, Location start, int row, int column) => Map.GetTile(new Location(start.x + column, start.y + pattern.Height - 1 - row, start.z));

    /// <summary>
    /// Scans from the bottom-left, rows first, and returns the first corner at depth 0 whose whole
    /// width by height area is open Ground with no building; it throws if the map has none.
    /// </summary>
    private static Location OpenGround(int width, int height)
    {
        for (int y = 0; y + height <= Map.Dimension.y; y++)
        {
            for (int x = 0; x + width <= Map.Dimension.x; x++)
            {
                // Index i maps to column i % width and row i / width; with width 3, i = 4 is tile
                // x+1, y+1.
                if (Enumerable.Range(0, width * height).Select(i => Map.GetTile(new Location(x + i % width, y + i / width, 0)))
                    .All(tile => tile.TerrainType == ETerrainType.Ground && !tile.HasBuilding() && Map.GetDiscoveryState(tile.Location).HasFlag(EDiscovery.Open)))
                {
                    return new Location(x, y, 0);
                }
            }
        }
        throw new System.InvalidOperationException("no open ground");
    }

    [Fact]
    public void PickedPatternRotatedOnceTerraformsTheTilesUnderIt()
    {
        FreePlay.Start("RED SANDS");
        // The first ended turn offers three patterns, and the next turn waits until one is dealt
        // with.
        EndTurn();
        Assert.Equal(3, Controller.MainSlot.SlotData.Length);
        Assert.True(NextTurnBlocked);

        Play.Run("click PatternDisplayUI#1.toggle");
        TerraformPattern pattern = Controller.SelectedSlot.SelectedTerraform;
        // Rotation changes the selected pattern in place, so Rows and Pattern make a separate copy
        // to compare against.
        TerraformPattern before = Pattern(Rows(pattern));
        Play.Run("key E");
        // clockwise: the new row r, column c is the old column r read from the bottom
        Assert.Equal((before.Height, before.Width), (pattern.Width, pattern.Height));
        for (int r = 0; r < pattern.Height; r++)
        {
            for (int c = 0; c < pattern.Width; c++)
            {
                // For example, before "1,2/0,0/0,3" becomes "0,0,1/3,0,2": the new row 0 reads old
                // column 0 from the bottom (0, 0, 1).
                Assert.Equal(before.GetTerraform(before.Height - 1 - c, r), pattern.GetTerraform(r, c));
            }
        }

        Location start = OpenGround(pattern.Width, pattern.Height);
        // The clicked tile is where Under puts the bottom-left cell; 60 frames let the terraform
        // finish.
        Play.Run($"tile {start.x} {start.y}", "frames 60");
        // None cells are skipped below because they leave the tile as it was.
        var made = new Dictionary<ETerraformType, ETerrainType> { [ETerraformType.Water] = ETerrainType.Water, [ETerraformType.Mountain] = ETerrainType.Mountain, [ETerraformType.Mineral] = ETerrainType.Mineral };
        for (int r = 0; r < pattern.Height; r++)
        {
            for (int c = 0; c < pattern.Width; c++)
            {
                if (pattern.GetTerraform(r, c) != ETerraformType.None)
                {
                    Assert.Equal(made[pattern.GetTerraform(r, c)], Under(pattern, start, r, c).TerrainType);
                }
            }
        }
        // Placing a pattern empties the main slot and lets the next turn go ahead.
        Assert.True(Controller.MainSlot.IsEmpty);
        Assert.False(NextTurnBlocked);
    }

    [Fact]
    public void SavedSkippedAndErasedPatternsGoBackForTerraTech()
    {
        FreePlay.Start("RED SANDS");
        EndTurn();
        TerraformPattern[] offered = Controller.MainSlot.SlotData;
        // The erase-save button moves the whole offer into storage slot 0, and the tab toggle
        // shows that storage.
        Play.Run("click TerraformingSlotUI#1.eraseSaveButton", "click TabsManager.tabToggles[1]");
        Assert.True(Controller.MainSlot.IsEmpty);
        // The same pattern objects are found in storage, in the same order.
        Assert.Equal(offered, Controller.GetStorageSlots()[0].SlotData);
        Assert.False(NextTurnBlocked);

        EndTurn();
        EndTurn();
        Assert.Equal(3, Controller.MainSlot.SlotData.Length);
        // The skip toggle is found by name and clicked directly; two frames let the block lift.
        Object.FindObjectsOfType<UnityEngine.UI.Toggle>().Single(toggle => toggle.name == "SkipToggle").Click();
        Play.Run("frames 2");
        Assert.False(NextTurnBlocked);
        EndTurn();
        Assert.True(Controller.MainSlot.IsEmpty);
        // Ending the turn with the skip set drops the offer, and TerraTech then reads 2.
        Assert.Equal(2, TerraTech);

        // the saved ones: their tab, their recycle toggle, and a click that closes their tab to confirm
        Play.Run("click TabsManager.tabToggles[1]", "click TerraformingSlotUI#1.eraseRecycleButton", "click TabsManager.tabToggles[1]");
        Assert.True(Controller.GetStorageSlots()[0].IsEmpty);
        // Recycling the stored patterns adds 2 more, and the resource text shows the new total.
        Assert.Equal(4, TerraTech);
        Assert.Contains("TerraTech: 4", Program.Texts());
    }

    [Fact]
    public void PatternBoughtInTheStoreArrivesAtTheNextTurn()
    {
        FreePlay.Start("RED SANDS");
        BuildingInfo platform = DataManager.Instance.GetBuildingInfo(EBuildingType.TradePlatform);
        Play.Run($"click BuildControllerUI.categoryToggles[{(int)platform.categoryType}]");
        int button = System.Array.FindIndex(Object.FindObjectsOfType<BuildingButton>(), b => b.BuildingInfo == platform) + 1;
        // The trade platform at 4,5 is placed with the same button clicks that Play.Build uses.
        Play.Run($"click BuildingButton#{button}.buildingToggle", "tile 4 5", $"click BuildingButton#{button}.buildingToggle");
        Assert.Equal(1, GameManager.Instance.PlayData.Transit_DepotsTotal());

        // the store's offers come with the colonists, at the 6th turn's refresh
        EndTurn(2);
        // Each new terraform is skipped so the turn can end, until the 6th turn's refresh.
        while (GameManager.Instance.PlayData.header.turnNumber < 6)
        {
            Play.Run("call TerraformingControllerUI.OnSkipSelect true");
            EndTurn();
        }
        Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click TerraformingControllerUI.toggleStore");
        var offer = (TransitOfferTerraform)Object.FindObjectOfType<ReworkedTerraformOffer>().Offer;
        int money = GameManager.Instance.PlayData.GetResourceValue(EResourceType.Money);
        Play.Run("click ReworkedTerraformOffer.extendedButton");
        // The price is paid at once, but the pattern is not in storage until the next turn.
        Assert.Equal(money - offer.Price, GameManager.Instance.PlayData.GetResourceValue(EResourceType.Money));
        Assert.True(Controller.GetStorageSlots()[0].IsEmpty);

        EndTurn();
        // After the turn storage holds exactly the bought pattern, and no money is taken a second
        // time.
        Assert.Equal(new[] { offer.TerraformPattern }, Controller.GetStorageSlots()[0].SlotData);
        Assert.Equal(money - offer.Price, GameManager.Instance.PlayData.GetResourceValue(EResourceType.Money));
    }

    [Fact]
    public void RotationTurnsThePatternAsItLiesOnTheMap()
    {
        TerraformPattern pattern = Pattern("1,2/0,0/0,3");
        pattern.RotateTerraform(false);
        // With false, new row r is old column W-1-r read top to bottom: column 1 (2, 0, 3) then
        // column 0 (1, 0, 0).
        Assert.Equal("2,0,3/1,0,0", Rows(pattern));
        pattern.RotateTerraform(true);
        Assert.Equal("1,2/0,0/0,3", Rows(pattern));
        pattern.RotateTerraform(true);
        // Two true turns from the start give "0,0,1/3,0,2", the same result as three false turns.
        Assert.Equal("0,0,1/3,0,2", Rows(pattern));
        TerraformPattern threeBack = Pattern("1,2/0,0/0,3");
        for (int i = 0; i < 3; i++)
        {
            threeBack.RotateTerraform(false);
        }
        Assert.Equal(Rows(pattern), Rows(threeBack));

        // on the map the top-left water goes to the top-right corner
        Dictionary<Location, ETerraformType> map = pattern.ToMap(new Location(5, 5, 0));
        // The water at row 0, column 2 lands at x 5+2 and y 5+(2-1-0) = 6; the mineral at row 1,
        // column 0 lands on the start tile 5,5.
        Assert.Equal(ETerraformType.Water, map[new Location(7, 6, 0)]);
        Assert.Equal(ETerraformType.Mineral, map[new Location(5, 5, 0)]);
    }

    [Fact]
    public void FlipMirrorsThePatternButNotAlongASingleLine()
    {
        TerraformPattern pattern = Pattern("1,2,0/0,0,3");
        // true mirrors columns: "1,2,0" becomes "0,2,1"; false then swaps the row order.
        Assert.True(pattern.TryFlipTerraform(true));
        Assert.Equal("0,2,1/3,0,0", Rows(pattern));
        Assert.True(pattern.TryFlipTerraform(false));
        Assert.Equal("3,0,0/0,2,1", Rows(pattern));

        TerraformPattern column = Pattern("1/2");
        // A single column cannot be mirrored left to right, nor a single row top to bottom; the
        // call returns false and leaves the cells as they were.
        Assert.False(column.TryFlipTerraform(true));
        Assert.Equal("1/2", Rows(column));
        TerraformPattern row = Pattern("1,2");
        Assert.False(row.TryFlipTerraform(false));
        Assert.Equal("1,2", Rows(row));
    }

    [Fact]
    public void PlacementIsRefusedWhereATileCannotTakeItsTerraformAndClippedAtTheEdge()
    {
        FreePlay.Start("RED SANDS");
        // x stops one short of the last column so the tile to the mountain's right exists.
        Tile mountain = Enumerable.Range(0, Map.Dimension.x - 1).SelectMany(x => Enumerable.Range(0, Map.Dimension.y).Select(y => Map.GetTile(new Location(x, y, 0))))
            .First(tile => tile.TerrainType == ETerrainType.Mountain && !tile.HasBuilding());
        Tile right = Map.GetTile(new Location(mountain.Location.x + 1, mountain.Location.y, 0));
        ETerrainType rightBefore = right.TerrainType;
        GameInputHandler.Instance.ShowTerraforming(new List<TerraformPattern> { Pattern("1,1") });
        // Water cannot go on the mountain, so both tiles keep their terrain and the pattern stays
        // in the main slot.
        Play.Run("click PatternDisplayUI#1.toggle", $"tile {mountain.Location.x} {mountain.Location.y}", "frames 60");
        Assert.Equal((ETerrainType.Mountain, rightBefore), (mountain.TerrainType, right.TerrainType));
        Assert.False(Controller.MainSlot.IsEmpty);

        // partly off the map: the cell on the map is terraformed, the one beyond it is dropped
        Location edge = Enumerable.Range(0, Map.Dimension.y).Select(y => new Location(Map.Dimension.x - 1, y, 0))
            .First(location => Map.GetTile(location).TerrainType == ETerrainType.Ground && !Map.GetTile(location).HasBuilding());
        Play.Run($"tile {edge.x} {edge.y}", "frames 60");
        Assert.Equal(ETerrainType.Water, Map.GetTile(edge).TerrainType);
        Assert.True(Controller.MainSlot.IsEmpty);
    }

    [Fact]
    public void GeneratedPatternsHoldTheirCellsTrimmedAndLyingDown()
    {
        // Each cell count from 1 to 9 seeds Unity's Random with that count, so every run generates
        // the same patterns.
        for (int cells = 1; cells <= 9; cells++)
        {
            Random.InitState(cells);
            TerraformPattern pattern = TerraformPattern.Generate(new Vector2Int(1, 9), cells, ETerraformType.Water, null, 0, true, 0, 0);
            // Exactly cells water cells are kept, and the pattern lies no taller than it is wide.
            Assert.Equal(cells, pattern.GetTerraformElements().Count(cell => cell == ETerraformType.Water));
            Assert.True(pattern.Width >= pattern.Height, Rows(pattern));
            // The first and last rows and columns each hold a non-None cell, so the pattern has no
            // empty border.
            Assert.Contains(pattern.Rows[0].columns, cell => cell != ETerraformType.None);
            Assert.Contains(pattern.Rows[pattern.Height - 1].columns, cell => cell != ETerraformType.None);
            Assert.Contains(pattern.Rows, row => row.columns[0] != ETerraformType.None);
            Assert.Contains(pattern.Rows, row => row.columns[pattern.Width - 1] != ETerraformType.None);
        }
    }
}
