using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class TurnTests
{
    private readonly ITestOutputHelper output;
    public TurnTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Scratch()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#5.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        PlayData pd = GameManager.Instance.PlayData;
        Level level = GameManager.Instance.CurrentLevel;
        void B(int x, int y, EBuildingType t) => level.GetTile(new Location(x, y, 0)).Build(DataManager.Instance.GetBuildingInfo(t));
        B(3, 6, EBuildingType.WaterPump);
        B(5, 6, EBuildingType.Windmill);
        B(4, 5, EBuildingType.TradePlatform);
        Play.Run("frames 60");
        void Dump(string what)
        {
            output.WriteLine($"== {what} t {Time.time:F1} turn {pd.header.turnNumber} pop {pd.header.population} lvl {pd.ColonyLevel} happy {pd.happiness} spec {string.Join(",", pd.ColonySpecislists)} next {pd.scenarioData.migrationScenario.nextMigrationTurn}/{pd.scenarioData.migrationScenario.nextMigrationSize}");
            output.WriteLine("  " + string.Join(" ", new[] { EResourceType.Money, EResourceType.Metal, EResourceType.Glass, EResourceType.Food, EResourceType.Water, EResourceType.Energy, EResourceType.House, EResourceType.Workers }.Select(r => $"{r}:{pd.GetResourceValue(r)}({pd.GetIncome(r)})")));
            output.WriteLine("  " + string.Join(" | ", Program.Texts().Where(t => !t.StartsWith("turnsNumber") && !t.StartsWith("Goal") && !t.StartsWith("objective") && !t.StartsWith("- Reach") && !t.Contains("Display") )));
        }
        Dump("start");
        int[] choices = { 2, 2, 2, 2, 2, 2 };
        for (int i = 0; i < 8 && !Object.FindObjectOfType<VictoryModalDialog>(); i++)
        {
            int turn = pd.header.turnNumber;
            if (turn == 3) { B(4, 7, EBuildingType.House); B(3, 7, EBuildingType.House); B(3, 5, EBuildingType.TradePlatform); }
            if (turn == 5) { B(2, 7, EBuildingType.House); B(4, 8, EBuildingType.House); B(3, 8, EBuildingType.House); B(2, 8, EBuildingType.House); B(5, 5, EBuildingType.TradePlatform); B(4, 4, EBuildingType.TradePlatform); B(2, 6, EBuildingType.Windmill); }
            Play.Run("call TerraformingControllerUI.OnSkipSelect true", "click NextTurnControlsUI.nextTurnButton", "frames 10");
            if (Object.FindObjectOfType<MigrationPopup>() != null) { Dump("popup"); Play.Run($"click MigrationPopup.buttonUIs[{choices[i]}]"); }
            int f = 0;
            for (; f < 2000; f++)
            {
                Engine.Frame();
                if (Object.FindObjectOfType<ColonyLevelUpPopup>() != null)
                {
                    Dump("levelup");
                    Play.Run("click ColonyLevelUpPopup.itemSpecialist0PlusButton");
                    Dump("specialists");
                    Play.Run("click ColonyLevelUpPopup.specialistsButtons[0]", "click ColonyLevelUpPopup.buttonClose");
                }
                if (Object.FindObjectOfType<VictoryModalDialog>() || (pd.header.turnNumber > turn && !GameManager.BlockUserInteraction)) break;
            }
            Dump($"after {i} ({f} frames)");
        }
        Play.Run("frames 600");
        Dump("end");
        output.WriteLine("stars " + PlayerPrefs.GetInt("SCENARIO_STARS_FREEPLAY", -1));
    }
}
