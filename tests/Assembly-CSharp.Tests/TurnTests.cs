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
        B(4, 7, EBuildingType.House);
        B(4, 5, EBuildingType.TradePlatform);
        B(5, 6, EBuildingType.Windmill);
        Play.Run("frames 60");
        void Dump(string what)
        {
            output.WriteLine($"== {what} turn {pd.header.turnNumber} pop {pd.header.population} lvl {pd.ColonyLevel} stars {pd.scenarioData.selectedDifficultyStars}");
            foreach (EResourceType r in new[] { EResourceType.Money, EResourceType.Metal, EResourceType.Glass, EResourceType.Food, EResourceType.Water, EResourceType.Energy, EResourceType.House, EResourceType.Workers })
                output.WriteLine($"  {r}: {pd.GetResourceValue(r)} income {pd.GetIncome(r)} storage {pd.GetResourceStorage(r)}");
            foreach (Building b in pd.Buildings) output.WriteLine($"  {b.BuildingInfo.type} {b.Location} lvl {b.Level} pen {string.Join("|", b.GetPenalties())}");
        }
        Dump("start");
        for (int i = 0; i < 4; i++)
        {
            Play.Run("click NextTurnControlsUI.nextTurnButton", "frames 10");
            output.WriteLine(string.Join("\n", Program.Texts().Where(t => !t.StartsWith("turnsNumber"))));
            if (Object.FindObjectOfType<MigrationPopup>() != null) Play.Run("click MigrationPopup.buttonUIs[2]");
            Play.Run("frames 600");
            Dump("after " + i);
        }
        output.WriteLine(string.Join("\n", Program.Texts()));
    }
}
