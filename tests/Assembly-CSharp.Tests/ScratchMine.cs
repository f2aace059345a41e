using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ScratchMine
{
    private readonly ITestOutputHelper output;
    public ScratchMine(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Look()
    {
        FreePlay.Start("RED SANDS");
        Level level = GameManager.Instance.CurrentLevel;
        var pd = GameManager.Instance.PlayData;
        output.WriteLine($"dim {level.Dimension} holes {string.Join(",", pd.levelData.holes)} started {GameManager.Instance.GameStarted} turn {pd.header.turnNumber} seed {pd.header.seed}");
        output.WriteLine("buildings " + string.Join(",", pd.GetBuildings(EBuildingType.Base).Select(b => b.Location + " " + string.Join("|", b.GetPenalties()))));
        for (int z = 0; z < level.Dimension.z; z++)
            for (int y = 0; y < level.Dimension.y; y++)
                output.WriteLine(string.Concat(Enumerable.Range(0, level.Dimension.x).Select(x => ((int)level.GetTile(new Location(x, y, z)).TerrainType).ToString("X").PadLeft(2))));
        var ti = ScriptableObject.CreateInstance<TradingInfo>(); JsonUtility.FromJsonOverwrite("{\"name\":\"TradeTerraTech\",\"resourceType\":9,\"cost\":20,\"rounding\":1,\"delta\":1,\"rangesBuy\":[{\"x\":0,\"y\":50}],\"rangesSell\":[{\"x\":0,\"y\":50}],\"amountPerBuy\":1,\"amountPerSell\":1}", ti);
        DataManager.Instance.tradingInfo.Add(ti);
        pd.scenarioData.tradingScenario.TryRefresh(6, 60);
        Transit.Init("RED SANDS", pd.scenarioData.tradingScenario, DataManager.Instance.tradingInfo, null, new System.Collections.Generic.List<int>(), pd.Transit_Demands);
        Transit.SetTurn(pd, pd.header.turnNumber - 1, TransitUIView.GetFactors(pd));
        output.WriteLine("trade " + Transit.TransitOpenOffers.Count + " terra " + Transit.TerraformOpenOffers.Count);
        foreach (var o in Transit.TransitOpenOffers) output.WriteLine($"{o.id} {o.tradingType} " + string.Join(",", o.resources.Select(r => $"{r.type}:{r.amount}:{r.price}")));
        foreach (var o in Transit.TerraformOpenOffers) output.WriteLine($"{o.id} " + string.Join("/", o.terraformPattern.Rows.Select(r => string.Join(",", r.columns))) + " " + string.Join(",", o.resourcesPrices.Select(p => $"{p.type}:{p.amount}")));
    }
}
