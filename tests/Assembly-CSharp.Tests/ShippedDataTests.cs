using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs that the shipped data makes reachable in a free-play game started from the menu ("RED SANDS": the Base at 4,6,
// an abandoned base at 8,5, a hole at 4,3 with floor under it, silicon one depth down at 2,2 behind a stalactite at 3,2).
public class ShippedDataTests
{
    private static PlayData Data => GameManager.Instance.PlayData;

    private static Tile TileAt(int x, int y, int z = 0) => GameManager.Instance.CurrentLevel.GetTile(new Location(x, y, z));

    // The next-turn button, a new terraform skipped and no migrants taken; then the turn played out.
    private static void NextTurn()
    {
        // Skipping the new terraform first keeps the offered pattern from holding back the
        // next-turn button.
        Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton");
        if (UnityEngine.Object.FindObjectOfType<MigrationPopup>() != null)
        {
            Play.Run("click MigrationPopup.buttonUIs[0]");
        }
    }

    private static void EndTurn()
    {
        NextTurn();
        Play.Run("frames 600");
    }

    // Learned in the book's tech tree, with the science it costs.
    private static void Research(string id)
    {
        TechInfo tech = DataManager.Instance.GetTechInfo(id);
        // The science is added first, so the research never waits on income.
        Data.sciencePoints += tech.unlockPrice;
        Play.Run("click GameScreen.loansShortcutButton", "click BookUITab#2.toggle");
        // The tech's widget is named by its place among the active technology widgets.
        Play.Run($"click {Play.Nth<UITechnology>(t => t.techInfo == tech)}.toggle", "click TechTreePopup.learnButton", "key Escape");
        Assert.Contains(id, Data.researchedTech);
    }

    // Turns are ended till an Explosion pattern comes; laid with an Explosion on the hole, its Canyon opens the hole. Then an
    // elevator, powered from the Base, goes down and opens the cave below, which is shown.
    private static void GoDown()
    {
        TerraformingControllerUI controller = GameInputHandler.Instance.terraformControllerUi;
        int index;
        // An empty main slot gives -1, so turns keep being ended until an offer with an Explosion
        // comes.
        while ((index = controller.MainSlot.IsEmpty ? -1 : Array.FindIndex(controller.MainSlot.SlotData, p => p.HasTerraform(ETerraformType.Explosion))) < 0)
        {
            EndTurn();
        }
        Play.Run($"click PatternDisplayUI#{index + 1}.toggle");
        TerraformPattern pattern = controller.SelectedSlot.SelectedTerraform;
        // Cell i is read row by row: row i / Width, column i % Width.
        int cell = Enumerable.Range(0, pattern.Width * pattern.Height).First(i => pattern.GetTerraform(i / pattern.Width, i % pattern.Width) == ETerraformType.Explosion);
        // The clicked tile is the pattern's bottom-left corner, with row 0 on top. So the
        // Explosion lands on 4,3 when the click is moved back by its column and down by its
        // distance from the bottom row. For a pattern 3 wide and 2 high, cell 4 is row 1, column
        // 1, and the click goes on tile 3 3.
        Play.Run($"tile {4 - cell % pattern.Width} {3 - (pattern.Height - 1 - cell / pattern.Width)}", "frames 60");
        Assert.Equal(ETerrainType.Hole, TileAt(4, 3).TerrainType);

        // The line runs from the Base at 4,6 down to the hole.
        Play.Build(EBuildingType.PowerLine, (4, 5), (4, 4));
        Play.Build(EBuildingType.ElevatorTop, (4, 3));
        // OnClick true goes one depth down.
        Play.Run("frames 10", "call DepthController.OnClick true");
        Assert.True(TileAt(4, 3, 1).HasBuilding(EBuildingType.ElevatorBottom));
        Assert.Equal(1, GameManager.Instance.CurrentLevel.SelectedDepth);
        Assert.True(GameManager.Instance.CurrentLevel.GetDiscoveryState(new Location(2, 2, 1)).HasFlag(EDiscovery.Open));
    }

    // Two turns of a working camp (2 points each) complete the research: the popup shows the anomaly's reward, then it is paid.
    [Fact]
    public void AResearchCampByAnAnomalyShowsAndPaysItsRewardAfterItsTurns()
    {
        Play.StartFreePlay(4);
        AnomalyData anomaly = Data.levelData.anomalies.Single(a => a.state == EAnomalyState.Open);
        Assert.Equal((EAnomalyType.AbandonedBase, new Location(8, 5, 0)), (anomaly.type, anomaly.location));
        Play.Build(EBuildingType.ResearchCamp, (8, 4));
        Assert.Single(Data.GetBuildings(EBuildingType.ResearchCamp));

        EndTurn();
        // After one turn the research is not done, so no dialog is up yet.
        Assert.False(UIManager.Instance.modalDialog.IsShowing);
        NextTurn();
        Play.Run("frames 300");
        Assert.Contains($"<sprite name={anomaly.reward.resourceType.ToString().ToLower()}> {anomaly.reward.amount}", string.Join("\n", Program.Texts()));
        int before = Data.GetResourceValue(anomaly.reward.resourceType);
        // The reward is paid only when the dialog's button is clicked, so the stock is read before
        // that.
        Play.Run("click ModalDialog.buttons[0]", "frames 600");
        Assert.Equal(EAnomalyState.Closed, anomaly.state);
        Assert.Equal(before + anomaly.reward.amount, Data.GetResourceValue(anomaly.reward.resourceType));
    }

    [Fact]
    public void AnExplosionOpensTheHoleAndAnElevatorAndATunnelLeadToAFarmBelow()
    {
        Play.StartFreePlay(4);
        Research("underground");
        GoDown();
        // the passage runs from the Base: tunnels on both ends of the elevator; the power along a line
        Play.Build(EBuildingType.Tunnel, (3, 3));
        Play.Build(EBuildingType.PowerLine, (3, 3));
        Play.Build(EBuildingType.UndergroundFarm, (3, 4));
        Play.Run("call DepthController.OnClick false");
        // Back on the surface, tunnels join the Base to the elevator top.
        Play.Build(EBuildingType.Tunnel, (4, 5), (4, 4));
        Play.Run("frames 10");
        Building farm = Assert.Single(Data.GetBuildings(EBuildingType.UndergroundFarm));
        Assert.True(TileAt(3, 3, 1).HasBuilding(EBuildingType.Tunnel));
        Assert.True(farm.IsFullyEnabled, string.Join(",", Enum.GetValues<Building.EPenalty>().Where(p => farm.HasPenalty(p))));
        Assert.Equal(new Location(3, 4, 1), farm.Location);
    }

    [Fact]
    public void AGlassFactoryOnSiliconMakesGlassFromItsDepositAndPower()
    {
        Play.StartFreePlay(4);
        Research("underground");
        Research("industry");
        GoDown();
        Play.Build(EBuildingType.PowerLine, (3, 3), (3, 2));
        Play.Build(EBuildingType.FactoryGlass, (2, 2));
        Building factory = Assert.Single(Data.GetBuildings(EBuildingType.FactoryGlass));
        Assert.True(factory.IsFullyEnabled);
        int glass = Data.GetResourceValue(EResourceType.Glass);
        int deposit = TileAt(2, 2, 1).Value;

        EndTurn();
        // A turn makes 6 glass and takes 2 from the deposit under the factory.
        Assert.Equal(glass + 6, Data.GetResourceValue(EResourceType.Glass));
        Assert.Equal(deposit - 2, TileAt(2, 2, 1).Value);
    }

    // Comfort lets a House reach level 2: a Park placed beside it raises it, and its residents gain the level's happiness.
    [Fact]
    public void AHouseBesideAParkRisesALevelAndGainsItsHappiness()
    {
        Play.StartFreePlay(4);
        Research("comfort");
        Play.Build(EBuildingType.House, (4, 7));
        Building house = Assert.Single(Data.GetBuildings(EBuildingType.House));
        Assert.Equal((1, 0f), (house.Level, house.SelfBonusHappiness));

        Play.Build(EBuildingType.Park, (4, 8));
        Assert.Equal((2, 1f), (house.Level, house.SelfBonusHappiness));
    }

    [Fact]
    public void TheColonyLevelThatGrantsScienceToMoneySellsTheScience()
    {
        Play.StartFreePlay(4);
        Play.Build(EBuildingType.House, (4, 7));
        // The population is set straight, so the next turn brings the colony level-up popup.
        Data.header.population = 20;
        NextTurn();
        Play.Run("frames 300", "click ColonyLevelUpPopup.itemSpecialist0PlusButton", "click ColonyLevelUpPopup.specialistsButtons[0]", "click ColonyLevelUpPopup.buttonClose", "frames 600");
        Assert.True(Data.IsColonyMechanicsActive(EColonyMechanics.ScienceToMoney));

        int science = Data.sciencePoints;
        int money = Data.GetResourceValue(EResourceType.Money);
        Assert.True(science > 0);
        Play.Run("click GameScreen.loansShortcutButton", "click BookUITab#2.toggle", "call ScienceProductionUI.ToggleConfirmation", "click ScienceProductionUI.confirmationButton");
        // All the science is sold, at SciencePrice each.
        Assert.Equal((0, money + science * Data.SciencePrice), (Data.sciencePoints, Data.GetResourceValue(EResourceType.Money)));
    }
}
