/*
 * Drives the build panel, the tiles and the selection panel through Play commands and through
 * toggles read by field name with Scenes.FieldOf. It then checks stocks, tiles and building state
 * in the live game. Data, Paid, TileAt and Surface read the current state each time they are used,
 * so they follow whatever FreePlay.Start set up. Button opens a building's category only if it is
 * closed. Build turns the building's toggle on, clicks each tile, then turns it off, so the next
 * Build starts with nothing picked. Several expected values are worked out from the starting stock
 * of 200 metal and 100 glass.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Buildings in a started free-play game ("RED SANDS": the Base at 4,6; ground at 4,7 and row 9; sand at 5,6; ice at 3,6),
// placed, demolished, duplicated and operated through the build panel, the tiles and the selection panel.
public class BuildingTests
{
    /// <summary>
    /// Read through GameManager on each use, so it never holds a game from an earlier test.
    /// </summary>
    private static PlayData Data => GameManager.Instance.PlayData;

    /// <summary>
    /// Despite its name, this is the metal and glass still in stock, not the amount spent. Tests
    /// subtract costs from 200 and 100.
    /// </summary>
    private static (int metal, int glass) Paid => (Data.GetResourceValue(EResourceType.Metal), Data.GetResourceValue(EResourceType.Glass));

    private static Tile TileAt(int x, int y, int z = 0) => GameManager.Instance.CurrentLevel.GetTile(new Location(x, y, z));

    /// <summary>
    /// Null when the tile has no surface building display.
    /// </summary>
    private static Building Surface(int x, int y) => TileAt(x, y).GetBuildingDisplay(ELayerType.Surface)?.Building;

    private static void Click(object owner, string toggle)
    {
        ((Toggle)Scenes.FieldOf(owner, toggle)).Click();
        // Two frames let the UI react to the toggle before the next step.
        Play.Run("frames 2");
    }

    // The building's button in the build panel, its category opened first as the player opens it.
    private static BuildingButton Button(EBuildingType type)
    {
        BuildingInfo info = DataManager.Instance.GetBuildingInfo(type);
        // Category toggles are indexed by the category's enum value. The toggle is only clicked
        // while it is off, so asking twice for the same category leaves it open.
        if (!((Toggle[])Scenes.FieldOf(Object.FindObjectOfType<BuildControllerUI>(), "categoryToggles"))[(int)info.categoryType].isOn)
        {
            Play.Run($"click BuildControllerUI.categoryToggles[{(int)info.categoryType}]");
        }
        // Single throws unless exactly one button in the opened panel shows this building.
        return Object.FindObjectsOfType<BuildingButton>().Single(button => button.BuildingInfo == info);
    }

    // Picks the building, clicks each tile, and puts the building back.
    private static void Build(EBuildingType type, params (int x, int y)[] tiles)
    {
        BuildingButton button = Button(type);
        Click(button, "buildingToggle");
        foreach ((int x, int y) in tiles)
        {
            Play.Run($"tile {x} {y}");
        }
        // The second click turns the toggle off, so no building stays picked for later tile
        // clicks.
        Click(button, "buildingToggle");
    }

    /// <summary>
    /// The named BuildControllerUI field holds an object whose buildingToggle is clicked, such as
    /// demolishButton or duplicateButton.
    /// </summary>
    private static void PanelButton(string field) => Click(Scenes.FieldOf(Object.FindObjectOfType<BuildControllerUI>(), field), "buildingToggle");

    [Fact]
    public void TwoBuildingsOnFittingTilesCostWhatTheyCost()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.House, (4, 7));
        Build(EBuildingType.Windmill, (5, 6));

        // A house costs 30 metal and 10 glass, and a windmill 20 and 5. That leaves 150 metal,
        // which the bar shows, and 85 glass.
        Assert.Equal((200 - 30 - 20, 100 - 10 - 5), Paid);
        Assert.Contains("Metal: 150", Program.Texts());
        foreach ((int x, int y, EBuildingType type) in new[] { (4, 7, EBuildingType.House), (5, 6, EBuildingType.Windmill) })
        {
            BuildingDisplay display = TileAt(x, y).GetBuildingDisplay(ELayerType.Surface);
            Assert.Equal(type, display.Building.BuildingInfo.type);
            // The building must be both visible in the scene and given a skin.
            Assert.True(display.gameObject.activeInHierarchy && display.CurrentSkin != null);
            Assert.Single(Data.GetBuildings(type));
        }
    }

    [Fact]
    public void AWrongTileAndAnUnpaidBuildingAreRefusedAndCostNothing()
    {
        FreePlay.Start("RED SANDS");
        Click(Button(EBuildingType.House), "buildingToggle");
        // 3,6 is ice, so the house is refused and nothing is paid.
        Play.Run("tile 3 6");
        Assert.Contains("textField: <color=#ff6464>Wrong terrain</color>", Program.Texts());
        Assert.False(TileAt(3, 6).HasBuilding());
        Assert.Equal((200, 100), Paid);

        // Six houses take 6 × 30 metal and 6 × 10 glass, leaving 20 and 40.
        Play.Run("tile 0 9", "tile 1 9", "tile 2 9", "tile 3 9", "tile 4 9", "tile 5 9");
        Assert.Equal((20, 40), Paid);
        // A seventh house needs 30 metal with only 20 left, so it is refused and the stock stays
        // put.
        Play.Run("tile 6 9");
        Assert.Contains("textField: <color=#ff6464>Not enough resources</color>", Program.Texts());
        Assert.False(TileAt(6, 9).HasBuilding());
        Assert.Equal((20, 40), Paid);
    }

    [Fact]
    public void DemolishingOnTheBuildTurnRefundsTheCostLessTheLinesThatStay()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.House, (4, 7));
        PanelButton("demolishButton");
        Play.Run("tile 4 7", "frames 60");

        // The house's 30 metal and 10 glass come back. The power line and water pipe stay on the
        // tile at 2 metal each, so metal ends at 196.
        Assert.Equal((200 - 2 - 2, 100), Paid);
        Assert.Null(Surface(4, 7));
        Assert.Empty(Data.GetBuildings(EBuildingType.House));
        Assert.True(TileAt(4, 7).HasBuilding(EBuildingType.PowerLine) && TileAt(4, 7).HasBuilding(EBuildingType.WaterPipe));
    }

    [Fact]
    public void DuplicatingATilePicksItsBuildingToBuildAgain()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.House, (4, 7));
        PanelButton("duplicateButton");
        Play.Run("tile 4 7");
        // Picking a tile in duplicate mode selects its building type and turns that building's
        // toggle on.
        Assert.Equal(EBuildingType.House, GameInputHandler.Instance.SelectedBuilding.type);
        Assert.True(((Toggle)Scenes.FieldOf(Button(EBuildingType.House), "buildingToggle")).isOn);

        Play.Run("tile 3 7");
        Assert.Equal(EBuildingType.House, Surface(3, 7).BuildingInfo.type);
        // Two houses at 30 metal and 10 glass each leave 140 and 80.
        Assert.Equal((140, 80), Paid);
    }

    [Fact]
    public void SwitchingOffStopsTheProductionAndOnOrHalfPowerBringsItBack()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.Windmill, (5, 6));
        Play.Run("tile 5 6");
        // others is the energy income of everything but this windmill, whose output is 4.
        int others = Data.GetIncome(EResourceType.Energy) - 4;
        Assert.Contains("Produces: <sprite name=energy> 4", Program.Texts());

        // controlTurnOn switches the building off here and back on at the next click.
        Play.Run("click SelectionPanelUI.controlTurnOn");
        Assert.Equal(others, Data.GetIncome(EResourceType.Energy));
        Assert.Contains("Produces: <sprite name=energy> 0", Program.Texts());
        Assert.Contains("buildingStateText: Switched off", Program.Texts());

        Play.Run("click SelectionPanelUI.controlTurnOn");
        Assert.Equal(others + 4, Data.GetIncome(EResourceType.Energy));
        Assert.Contains("buildingStateText: Working", Program.Texts());

        Play.Run("click SelectionPanelUI.controlHalfMode");
        // Half power halves the windmill's 4 to 2.
        Assert.Equal(others + 2, Data.GetIncome(EResourceType.Energy));
        Assert.Contains("Produces: <sprite name=energy> 2", Program.Texts());
        Assert.Contains("buildingStateText: Half power", Program.Texts());
    }

    [Fact]
    public void AModuleIsInstalledForItsCostAndUninstalledOnTheSameTurnForItsRefund()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.Farm, (4, 5));
        Play.Run("tile 4 5", "click SelectionPanelUI.moduleToggle");
        Click(Object.FindObjectsOfType<ViewPoolToggleUI>().Single(item => item.transform.parent.name == "ModulesList"), "toggle");
        // The selected module costs 10 metal and 5 glass, as the panel shows.
        Assert.Contains("modulesCost:  <color=white><sprite name=metal>10</color>,  <color=white><sprite name=glass>5</color>", Program.Texts());

        Play.Run("click SelectionPanelUI.modulesAction");
        Assert.True(Surface(4, 5).HasModule(EModuleType.ArtificialLight));
        // The farm left 180 metal and 90 glass, and the module takes 10 and 5 more.
        Assert.Equal((180 - 10, 90 - 5), Paid);
        Assert.Contains("modulesActionText: Uninstall", Program.Texts());

        Play.Run("click SelectionPanelUI.modulesAction");
        Assert.False(Surface(4, 5).HasModule());
        // Uninstalling on the same turn refunds the whole module cost.
        Assert.Equal((180, 90), Paid);
        Assert.Contains("modulesActionText: Install", Program.Texts());
    }

    [Fact]
    public void TheAreaOffsetMovesWhileTheParkStaysInItsAreaAndResets()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.Park, (7, 6));
        Play.Run("tile 7 6");
        Building park = Surface(7, 6);
        // The same button array is kept, so its interactable flags can be checked after later
        // clicks.
        Button[] buttons = (Button[])Scenes.FieldOf(Object.FindObjectOfType<AreaOffsetControlsUI>(), "buttons");

        Play.Run("click AreaOffsetControlsUI.buttons[1]");
        Assert.Equal(new Location(1, 0, 0), park.AreaOffset);
        // The test expects the shifted area to reach 10,6 and no longer reach 5,6.
        Assert.True(park.IsInAreaEffect(new Location(10, 6, 0)) && !park.IsInAreaEffect(new Location(5, 6, 0)));
        Play.Run("click AreaOffsetControlsUI.buttons[1]");
        Assert.Equal(new Location(2, 0, 0), park.AreaOffset);
        // After two steps to 2,0,0, the button for that direction is disabled.
        Assert.False(buttons[1].interactable);

        Play.Run("call AreaOffsetControlsUI.ResetOffset");
        Assert.Equal(Location.Zero, park.AreaOffset);
        // A reset brings the offset back to zero and enables every direction again.
        Assert.All(buttons, button => Assert.True(button.interactable));

        Play.Run("click AreaOffsetControlsUI.buttons[3]", "click SelectionPanelUI.controlHalfMode");
        Assert.Equal(Location.Zero, park.AreaOffset);
        // After a step and half mode, the offset is zero again and the effect radius is 1.
        Assert.Equal(1, park.EffectRadius);
    }

    // What the selection panel shows: a Water tile's effect, a deposit's amount, a Park's effect, and once the colony has the
    // happiness (its first level), the happiness and colonists of the House next to the Park; after the turns, the bar's incomes.
    [Fact]
    public void TheSelectionPanelShowsEffectsTheDepositAndAHousesHappiness()
    {
        FreePlay.Start("RED SANDS");
        // 6,2 is a Water tile, and 5,7 holds a deposit of 20 with no area effect.
        Play.Run("tile 6 2");
        Assert.Contains("AreaEffect: Moistens the ground around it", Program.Texts());
        Play.Run("tile 5 7");
        Assert.Contains("depositText: 20", Program.Texts());
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("AreaEffect"));

        Build(EBuildingType.WaterPump, (3, 6));
        Build(EBuildingType.Windmill, (5, 6));
        Build(EBuildingType.TradePlatform, (4, 5), (3, 5));
        Build(EBuildingType.House, (4, 7), (3, 7));
        Build(EBuildingType.Park, (4, 8));
        Play.Run("tile 4 8");
        Assert.Contains("AreaEffect: Makes neighbours happier <color=yellow>Does not stack</color>", Program.Texts());
        foreach (bool migrants in new[] { true, false, true })
        {
            // Each turn end first skips the terraforming choice. On the first and third turns,
            // migrants are taken with the popup's third button.
            Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton");
            Play.Run(migrants ? new[] { "click MigrationPopup.buttonUIs[2]", "frames 600" } : new[] { "frames 600" });
        }
        // The level-up popup gets one specialist added and picked before it is closed.
        Play.Run("click ColonyLevelUpPopup.itemSpecialist0PlusButton", "click ColonyLevelUpPopup.specialistsButtons[0]", "click ColonyLevelUpPopup.buttonClose", "frames 300");

        Play.Run("tile 4 7");
        Building house = Surface(4, 7);
        // The expected text is formatted the same way as the game's value: "0.#" with the
        // invariant culture, so 1.0 gives "1" and 1.5 gives "1.5".
        Assert.Contains($"Happiness: {house.GetHappiness(Data.header.population, Data.scenarioData).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)}", Program.Texts());
        Assert.Contains($"Happiness: {house.Population}", Program.Texts());
        foreach (EResourceType type in new[] { EResourceType.Money, EResourceType.Food, EResourceType.Water, EResourceType.Energy })
        {
            // The colour follows the income's sign. "+0;-0" puts a sign on the number: 3 gives
            // "+3", -2 gives "-2", and 0 takes the first section and gives "+0".
            Assert.Contains($"{type}Income: <size=80%><color={(Data.GetIncome(type) > 0 ? "green" : Data.GetIncome(type) < 0 ? "red" : "white")}>{Data.GetIncome(type):+0;-0}</color></size>", Program.Texts());
        }
    }

    // The rules of Tile.IsBuildPossible: the terrain, the layer already taken, the discovery (not for lines) and the depth.
    [Fact]
    public void BuildPossibleNeedsAFittingTerrainAFreeLayerAnOpenTileAndAnAllowedDepth()
    {
        FreePlay.Start("RED SANDS");
        BuildingInfo house = DataManager.Instance.GetBuildingInfo(EBuildingType.House);
        BuildingInfo line = DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine);
        // Only the out error is kept; the method's bool result is ignored.
        Tile.EBuildError Error(Tile tile, BuildingInfo info, bool allowDuplicate = false)
        {
            tile.IsBuildPossible(info, false, out Tile.EBuildError error, out _, true, allowDuplicate);
            return error;
        }

        Assert.Equal(Tile.EBuildError.None, Error(TileAt(4, 7), house));
        Assert.Equal(Tile.EBuildError.WrongTerrain, Error(TileAt(3, 6), house));
        // 4,6 holds the Base, so both a house and a line are refused there unless duplicates are
        // allowed.
        Assert.Equal(Tile.EBuildError.HasBuilding, Error(TileAt(4, 6), house));
        Assert.Equal(Tile.EBuildError.HasBuilding, Error(TileAt(4, 6), line));
        Assert.Equal(Tile.EBuildError.None, Error(TileAt(4, 6), line, true));
        // Layer 1 under the Base has not been discovered, so a house is refused there.
        Assert.Equal(Tile.EBuildError.Undiscovered, Error(TileAt(4, 6, 1), house));
        Assert.Equal(Tile.EBuildError.WrongTerrain, Error(TileAt(4, 6, 1), line)); // lines run on the floor below, not through rock

        BuildingInfo undergroundOnly = ScriptableObject.CreateInstance<BuildingInfo>();
        undergroundOnly.maxDepthToBuild = -1;
        // With maxDepthToBuild set to -1, depth 0 gives UndergroundOnly, depth 1 passes, and depth
        // 2 gives TooDeep.
        Assert.Equal(new[] { Tile.EBuildError.UndergroundOnly, Tile.EBuildError.None, Tile.EBuildError.TooDeep },
            new[] { 0, 1, 2 }.Select(depth => { undergroundOnly.IsProperDepth(depth, true, out Tile.EBuildError error); return error; }));
    }

    // What a building costs on a tile leaves out the line already there; what is left must cover it.
    [Fact]
    public void TheCostLeavesOutTheLinesOnTheTileAndMustBeCovered()
    {
        FreePlay.Start("RED SANDS");
        Build(EBuildingType.PowerLine, (7, 6));
        Build(EBuildingType.House, (0, 9), (1, 9), (2, 9), (3, 9), (4, 9), (5, 9));
        // 200 metal minus the line's 2 and six houses' 180 leaves 18. Glass is 100 minus 60.
        Assert.Equal((18, 40), Paid);

        BuildingInfo windmill = DataManager.Instance.GetBuildingInfo(EBuildingType.Windmill);
        Assert.False(TileAt(8, 6).IsBuildPossible(windmill, false, out Tile.EBuildError error, out _, true));
        // A windmill needs 20 metal, but only 18 are left, so the bare tile 8,6 refuses it.
        Assert.Equal(Tile.EBuildError.NoResources, error);
        // On 7,6 the line already there is left out of the cost, so the remaining 18 is enough.
        Assert.True(TileAt(7, 6).IsBuildPossible(windmill, false, true));

        Build(EBuildingType.Windmill, (8, 6), (7, 6));
        Assert.Null(Surface(8, 6));
        Assert.Equal(EBuildingType.Windmill, Surface(7, 6).BuildingInfo.type);
        // The 8,6 click is refused and 7,6 takes the windmill. That leaves 0 metal and 40 - 5 = 35
        // glass.
        Assert.Equal((0, 35), Paid);
    }
}
