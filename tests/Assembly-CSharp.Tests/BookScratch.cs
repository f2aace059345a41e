using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BookScratch
{
    private readonly ITestOutputHelper output;
    public BookScratch(ITestOutputHelper output) { this.output = output; }

    void R(params string[] cmds) { foreach (var c in cmds) { var sw = new System.IO.StringWriter(); var o = System.Console.Out; System.Console.SetOut(sw); Program.Run(c); System.Console.SetOut(o); var s = sw.ToString(); if (s.Length > 0 && c != "texts") output.WriteLine($"> {c}: {s.Trim()}"); } }

    [Fact]
    public void Look()
    {
        Play.Boot();
        R("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        PlayData pd = GameManager.Instance.PlayData;
        R("frames 100", "click BuildControllerUI.categoryToggles[1]", "click BuildingButton#6.buildingToggle", "tile 4 5", "tile 4 7", "click BuildingButton#6.buildingToggle");
        for (int t = 0; t < 5; t++)
        {
            R("call GameScreen.NextTurn", "frames 60");
            if (Object.FindObjectOfType<MigrationPopup>() != null) { output.WriteLine("popup at " + pd.header.turnNumber); R(t == 0 ? "click MigrationPopup.buttonUIs[2]" : "click MigrationPopup.buttonUIs[0]"); }
            R("frames 700");
            output.WriteLine($"turn {pd.header.turnNumber} pop {pd.header.population} science {pd.sciencePoints} refresh {pd.scenarioData.tradingScenario.refreshTurn}/{pd.scenarioData.tradingScenario.refreshPopulation} money {pd.GetResourceValue(EResourceType.Money)}");
        }
        R("click GameScreen.loansShortcutButton", "click BookUITab#2.toggle", "click UITechnology#3.toggle", "click TechTreePopup.learnButton", "key Escape");
        output.WriteLine("researched " + string.Join(",", pd.researchedTech) + " book open " + Object.FindObjectOfType<BookUIView>(true).IsOpen);
        R("tile 4 7", "click SelectionPanelUI.moduleToggle");
        int mi = System.Array.FindIndex(Object.FindObjectsOfType<ViewPoolToggleUI>(), item => item.transform.parent.name == "ModulesList") + 1;
        output.WriteLine("module item #" + mi);
        R($"click ViewPoolToggleUI#{mi}.toggle");
        output.WriteLine(string.Join("\n", Program.Texts().Where(x => x.StartsWith("module") || x.StartsWith("Module"))));
        R("click SelectionPanelUI.modulesAction");
        output.WriteLine("shuttles " + pd.Transit_DepotsTotal(true) + " platforms " + pd.Transit_DepotsTotal(false));
        R("click GameScreen.loansShortcutButton", "click BookUITab#3.toggle");
        output.WriteLine(string.Join("\n", Program.Texts().Where(x => x.StartsWith("amount") || x.StartsWith("price") || x.StartsWith("tDepot"))));
        var offers = Object.FindObjectsOfType<BookTradeUI_Offer>();
        for (int i = 0; i < offers.Length; i++) output.WriteLine($"#{i + 1} {offers[i].Offer.TradingType} {offers[i].Offer.ResourceType} {offers[i].Offer.Amount} {offers[i].Offer.Price} {offers[i].Offer.State}");
        int buy = System.Array.FindIndex(offers, o => o.Offer.TradingType == ETradingType.Buy && o.Offer.ResourceType == EResourceType.Metal) + 1;
        int sell = System.Array.FindIndex(offers, o => o.Offer.TradingType == ETradingType.Sell && o.Offer.ResourceType == EResourceType.Glass) + 1;
        void Res(string w) => output.WriteLine($"{w}: money {pd.GetResourceValue(EResourceType.Money)} metal {pd.GetResourceValue(EResourceType.Metal)} glass {pd.GetResourceValue(EResourceType.Glass)} food {pd.GetResourceValue(EResourceType.Food)} incomeMoney {pd.GetIncome(EResourceType.Money)} incomeMetal {pd.GetIncome(EResourceType.Metal)} active {string.Join(",", pd.Transit_Offers_Active)}");
        Res("before");
        R($"click BookTradeUI_Offer#{buy}.button", $"click BookTradeUI_Offer#{sell}.button");
        Res("accepted");
        for (int i = 0; i < offers.Length; i++) output.WriteLine($"#{i + 1} {offers[i].Offer?.TradingType} {offers[i].Offer?.State}");
        R("key Escape", "call GameScreen.NextTurn", "frames 60");
        if (Object.FindObjectOfType<MigrationPopup>() != null) R("click MigrationPopup.buttonUIs[0]");
        R("frames 700");
        Res("turn " + pd.header.turnNumber);
    }
}
