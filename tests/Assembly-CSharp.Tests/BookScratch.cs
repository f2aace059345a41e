using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BookScratch
{
    private readonly ITestOutputHelper output;
    public BookScratch(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Look()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        PlayData pd = GameManager.Instance.PlayData;
        Level level = GameManager.Instance.CurrentLevel;
        Location home = pd.baseBuilding.Location;
        output.WriteLine($"base {home}");
        foreach (var l in new[] { new Location(home.x, home.y + 1, 0), new Location(home.x, home.y - 1, 0), new Location(home.x + 1, home.y, 0) })
        {
            output.WriteLine($"{l} terrain {level.GetTile(l).TerrainType}");
        }
        level.GetTile(new Location(home.x, home.y - 1, 0)).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.TradePlatform));
        level.GetTile(new Location(home.x, home.y + 1, 0)).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.House));
        level.GetTile(new Location(home.x + 1, home.y, 0)).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.Windmill));
        Play.Run("frames 60");
        foreach (Building b in pd.Buildings) output.WriteLine($"  {b.BuildingInfo.type} {b.Location} pen {string.Join("|", b.GetPenalties())}");
        output.WriteLine($"depots {pd.Transit_DepotsTotal(false)}");
        for (int t = 0; t < 3; t++)
        {
            Play.Run("call GameScreen.NextTurn", "frames 60");
            if (Object.FindObjectOfType<MigrationPopup>() != null) { output.WriteLine(string.Join("\n", Program.Texts().Where(x => x.Contains("Migration") || x.Contains("popul")))); Play.Run("click MigrationPopup.buttonUIs[2]"); }
            Play.Run("frames 700");
            output.WriteLine($"turn {pd.header.turnNumber} pop {pd.header.population} refresh {pd.scenarioData.tradingScenario.refreshTurn}/{pd.scenarioData.tradingScenario.refreshPopulation} money {pd.GetResourceValue(EResourceType.Money)}");
        }
        foreach (int pop in new[] { 10, 20, 40 })
        {
            var ts = pd.scenarioData.tradingScenario;
            ts.refreshTurn = 2; ts.refreshPopulation = pop;
            Transit.Init(pd.header.seed, ts, DataManager.Instance.tradingInfo, null, new List<int>(), pd.Transit_Demands);
            Transit.SetTurn(pd, pd.header.turnNumber - 1, TransitUIView.GetFactors(pd));
            output.WriteLine($"pop {pop}: " + string.Join(" | ", Transit.TransitOpenOffers.Select(o => $"{o.id} {o.tradingType} {o.depots} " + string.Join(",", o.resources.Select(r => $"{r.type}:{r.amount}:{r.price}")))));
        }
    }
}
