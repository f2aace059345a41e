using System.Linq;
using UnityEngine;
using Xunit;

public class TurnTests
{
    private static readonly EResourceType[] Stocked = { EResourceType.Money, EResourceType.Metal, EResourceType.Glass, EResourceType.Food, EResourceType.Water, EResourceType.Energy };

    // A free-play game started from the main menu at the last difficulty (one star: 60 colonists by turn 21).
    private static PlayData StartFreePlay() => Play.StartFreePlay(5);

    private static void Build(int x, int y, EBuildingType type)
    {
        GameManager.Instance.CurrentLevel.GetTile(new Location(x, y, 0)).Build(DataManager.Instance.GetBuildingInfo(type));
    }

    private static bool Showing<T>() where T : Object => Object.FindObjectOfType<T>() != null;

    // The next-turn button, with a new terraform skipped; the migrants taken as the popup asks, when it comes.
    private static bool EndTurn(int migrationChoice = 0)
    {
        Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton");
        bool asked = Showing<MigrationPopup>();
        if (asked)
        {
            Play.Run($"click MigrationPopup.buttonUIs[{migrationChoice}]");
        }
        return asked;
    }

    // Frames until the turn has been played and the colony's income has landed (or a popup or dialog waits for the player).
    private static void PlayOut(int turn)
    {
        for (int i = 0; i < 3000 && (GameManager.Instance.PlayData.header.turnNumber == turn || GameManager.BlockUserInteraction); i++)
        {
            if (Showing<ColonyLevelUpPopup>() || Showing<VictoryModalDialog>() || UIManager.Instance.modalDialog.IsShowing)
            {
                return;
            }
            Engine.Frame();
        }
        Play.Run("frames 300");
    }

    // The level-up popup: the first specialist offered, then OK.
    private static void PickSpecialist()
    {
        Play.Run("click ColonyLevelUpPopup.itemSpecialist0PlusButton", "click ColonyLevelUpPopup.specialistsButtons[0]", "click ColonyLevelUpPopup.buttonClose");
    }

    private static int[] Stock(PlayData playData) => Stocked.Select(playData.GetResourceValue).ToArray();

    // What each stock will hold once the turn's income has landed: what the buildings produce less what they and the colonists use, up to the storage.
    private static int[] AfterIncome(PlayData playData) => Stocked.Select(r => Mathf.Min(playData.GetResourceValue(r) + playData.GetIncome(r), playData.GetResourceStorage(r))).ToArray();

    [Fact]
    public void ThreeTurnsProduceBringMigrantsAndLevelUpTheColony()
    {
        PlayData playData = StartFreePlay();
        Build(3, 6, EBuildingType.WaterPump);
        Build(5, 6, EBuildingType.Windmill);
        Build(4, 5, EBuildingType.TradePlatform);
        Build(3, 5, EBuildingType.TradePlatform);
        Build(4, 7, EBuildingType.House);
        Build(3, 7, EBuildingType.House);
        Play.Run("frames 10");

        int[] expected = AfterIncome(playData);
        Assert.True(EndTurn(2));
        PlayOut(1);
        Assert.Equal((2, 10), (playData.header.turnNumber, playData.header.population));
        Assert.Equal(expected, Stock(playData));
        Assert.Contains("Population: <color=\"white\">10</color>", Program.Texts());

        expected = AfterIncome(playData);
        Assert.NotEqual(expected, Stock(playData)); // the pump has its workers now
        Assert.False(EndTurn(2));
        PlayOut(2);
        Assert.Equal((3, 10), (playData.header.turnNumber, playData.header.population));
        Assert.Equal(expected, Stock(playData));

        expected = AfterIncome(playData);
        Assert.True(EndTurn(2));
        PlayOut(3);
        Assert.Equal(30, playData.header.population);
        Assert.Contains("tColonyName: Settlement", Program.Texts());
        Play.Run("click ColonyLevelUpPopup.itemSpecialist0PlusButton");
        string specialist = Program.Texts().First(t => t.StartsWith("TextMeshProUGUI0: ") && (t.EndsWith("Builder") || t.EndsWith("Scientist"))).Substring(18);
        Play.Run("click ColonyLevelUpPopup.specialistsButtons[0]", "click ColonyLevelUpPopup.buttonClose");
        PlayOut(3);
        Assert.Equal((4, 1), (playData.header.turnNumber, playData.ColonyLevel));
        Assert.Equal(specialist, playData.GetSpecialistInfo(Assert.Single(playData.ColonySpecislists)).Specialty);
        Assert.True(playData.IsColonyMechanicsActive(EColonyMechanics.Happiness) && playData.IsColonyMechanicsActive(EColonyMechanics.Specialists));
        expected[0] += 500;
        expected[1] += 100;
        Assert.Equal(expected, Stock(playData));
        Assert.True(SaveLoad.HasSaveGame(EGameMode.Scenario, "0", true));
    }

    [Fact]
    public void ReachingThePopulationGoalWinsAndKeepsTheStars()
    {
        PlayData playData = StartFreePlay();
        Build(3, 6, EBuildingType.WaterPump);
        Build(4, 5, EBuildingType.TradePlatform);
        EndTurn(2);
        PlayOut(1);
        EndTurn();
        PlayOut(2);
        Build(4, 7, EBuildingType.House);
        Build(3, 7, EBuildingType.House);
        Build(3, 5, EBuildingType.TradePlatform);
        EndTurn(2);
        PlayOut(3);
        PickSpecialist();
        PlayOut(3);
        EndTurn();
        PlayOut(4);
        Build(2, 7, EBuildingType.House);
        Build(4, 8, EBuildingType.House);
        Build(3, 8, EBuildingType.House);
        Build(5, 5, EBuildingType.TradePlatform);
        Assert.True(playData.GetResourceValue(EResourceType.Metal) >= 0 && playData.GetResourceValue(EResourceType.Glass) >= 0);
        Assert.False(Showing<VictoryModalDialog>());

        EndTurn(2);
        PlayOut(5);
        Play.Run("frames 300");
        Assert.Equal(60, playData.header.population);
        Assert.Contains("titleText: Victory", Program.Texts());
        Assert.Equal(1, PlayerPrefs.GetInt("SCENARIO_STARS_FREEPLAY"));
        Play.Run("click VictoryModalDialog.buttons[0]", "frames 100");
        Assert.Contains("Caption: Scenario", Program.Texts());
        Assert.False(SaveLoad.HasSaveGame(EGameMode.Scenario, "0"));
    }

    [Fact]
    public void PassingTheTurnLimitLosesAndTryAgainStartsOver()
    {
        PlayData playData = StartFreePlay();
        for (int turn = 1; turn <= 21; turn++)
        {
            EndTurn();
            PlayOut(turn);
        }
        Assert.Equal(21, playData.header.turnNumber);
        Assert.Contains("titleText: Game over", Program.Texts());

        GameManager lost = GameManager.Instance;
        Play.Run("click ModalDialog.buttons[0]", "frames 30", "key Space", "frames 300");
        Assert.NotSame(lost, GameManager.Instance);
        PlayData restarted = GameManager.Instance.PlayData;
        Assert.Equal((1, 0, 1), (restarted.header.turnNumber, restarted.header.population, restarted.scenarioData.selectedDifficultyStars));
        Assert.Equal(21, Assert.Single(restarted.scenarioData.mainVictoryConditions).turnLimit);
    }

    [Fact]
    public void ColonistsWithoutAHomeLeaveWhenTheTurnIsEnded()
    {
        PlayData playData = StartFreePlay();
        Build(4, 5, EBuildingType.TradePlatform);
        Build(3, 5, EBuildingType.TradePlatform);
        Build(4, 7, EBuildingType.House);
        Build(3, 7, EBuildingType.House);
        EndTurn(2);
        PlayOut(1);
        EndTurn();
        PlayOut(2);
        EndTurn(2);
        PlayOut(3);
        PickSpecialist();
        PlayOut(3);
        Assert.Equal(30, playData.header.population);

        GameManager.Instance.CurrentLevel.GetTile(new Location(3, 7, 0)).TryDemolish(ELayerType.Surface, GameManager.Instance.CurrentLevel);
        Play.Run("frames 10", "call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton");
        Assert.Contains("titleText: People are leaving", Program.Texts());
        Assert.Contains("descriptionText: There are not enough houses. 10 colonists will leave the colony. Leaving costs 0 credits. Continue?", Program.Texts());
        Play.Run("click ModalDialog.buttons[0]", "frames 600");
        Assert.Equal((4, 20), (playData.header.turnNumber, playData.header.population));
    }

    [Fact]
    public void ProductionNeedsPower()
    {
        PlayData playData = StartFreePlay();
        Build(5, 6, EBuildingType.Windmill);
        Build(4, 5, EBuildingType.TradePlatform);
        Build(5, 7, EBuildingType.Drill);
        Build(1, 8, EBuildingType.Drill);
        EndTurn(2);
        PlayOut(1);
        Building far = playData.GetBuildings(EBuildingType.Drill).Single(drill => drill.Location.x == 1);
        Assert.True(far.HasPenalty(Building.EPenalty.NoWires));
        Assert.Equal(10, playData.GetIncome(EResourceType.Metal));
        int metal = playData.GetResourceValue(EResourceType.Metal);
        EndTurn();
        PlayOut(2);
        Assert.Equal(metal + 10, playData.GetResourceValue(EResourceType.Metal));

        foreach (int x in new[] { 4, 3, 2, 1 })
        {
            Build(x, 7, EBuildingType.PowerLine);
        }
        Play.Run("frames 10");
        Assert.False(far.HasPenalty(Building.EPenalty.NoWires));
        Assert.Equal(20, playData.GetIncome(EResourceType.Metal));
        metal = playData.GetResourceValue(EResourceType.Metal);
        EndTurn();
        PlayOut(3);
        Assert.Equal(metal + 20, playData.GetResourceValue(EResourceType.Metal));
    }

    [Fact]
    public void MigrantsComeAsChosenWhereHousesAndPlatformsAllow()
    {
        PlayData playData = StartFreePlay();
        Build(4, 5, EBuildingType.TradePlatform);
        Assert.True(EndTurn(1));
        PlayOut(1);
        Assert.Equal(5, playData.header.population);
        Assert.False(EndTurn());
        PlayOut(2);

        // Ten more, five beds free: all of them cannot be taken; and there is no HR manager to bring more.
        Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton", "click MigrationPopup.buttonUIs[2]");
        Assert.True(Showing<MigrationPopup>());
        Assert.DoesNotContain("TextMeshProUGUI0: <sprite name=population> 15", Program.Texts());
        Play.Run("click MigrationPopup.buttonUIs[0]");
        PlayOut(3);
        Assert.Equal(5, playData.header.population);
        EndTurn();
        PlayOut(4);

        Build(4, 7, EBuildingType.House);
        Build(3, 5, EBuildingType.TradePlatform);
        playData.AddSpecialist(ESpecialist.HRManager);
        Assert.True(EndTurn(3));
        PlayOut(5);
        // The HR manager brings half as many again: 15 for a wave of 10.
        Assert.Equal(20, playData.header.population);
    }

    [Fact]
    public void NoMigrantsLandDuringADustStorm()
    {
        PlayData playData = StartFreePlay();
        playData.scenarioData.AddMapAttributes(new[] { EMapAttribute.DustStorms });
        playData.scenarioData.dustStormInfo.first_storm_turn = 2;
        Build(4, 5, EBuildingType.TradePlatform);
        EndTurn(2);
        PlayOut(1);
        Assert.True(GameManager.Instance.CurrentLevel.IsDustStorm);
        Assert.True(Showing<StormTile>() && Showing<HurricaneController>());
        EndTurn();
        PlayOut(2);

        Assert.Equal(4, playData.scenarioData.migrationScenario.nextMigrationTurn);
        Assert.False(EndTurn(2));
        PlayOut(3);
        Assert.Equal(10, playData.header.population);
    }

    [Fact]
    public void TheColonyLevelsUpOnceItsPopulationIsReached()
    {
        PlayData playData = StartFreePlay();
        playData.header.population = 19;
        Assert.False(playData.TryColonyLevelUp(out _, out _));

        playData.header.population = 20;
        Assert.True(playData.TryColonyLevelUp(out ColonyInfo.Level level, out ColonyInfo.Specialist[][] offered));
        Assert.Equal((1, 20), (playData.ColonyLevel, level.units));
        ColonyInfo.Specialist first = Assert.Single(offered[0]);
        Assert.Contains(first.specialty, new[] { ESpecialist.Builder, ESpecialist.Scientist });
        Assert.Equal(first.specialty == ESpecialist.Scientist ? 2 : 1, offered.Length);

        playData.header.population = 99;
        Assert.False(playData.TryColonyLevelUp(out _, out _));
        Assert.Equal(1, playData.ColonyLevel);
    }

    [Fact]
    public void TheTurnLimitAndBankruptcyLoseThePopulationGoalWins()
    {
        PlayData playData = StartFreePlay();
        playData.header.turnNumber = 20;
        Assert.False(playData.CheckLoseCondition(out _));
        playData.header.turnNumber = 21;
        Assert.True(playData.CheckLoseCondition(out int code) && code == 0);

        playData.header.turnNumber = 5;
        playData.AddResource(EResourceType.Money, playData.BankruptcyLimit - 1 - playData.GetResourceValue(EResourceType.Money));
        Assert.True(playData.CheckLoseCondition(out code) && code == 3);

        playData.header.population = 59;
        Assert.False(playData.CheckWinCondition());
        playData.header.population = 60;
        playData.header.turnNumber = 22;
        Assert.False(playData.CheckWinCondition());
        playData.header.turnNumber = 21;
        Assert.True(playData.CheckWinCondition());
    }
}
