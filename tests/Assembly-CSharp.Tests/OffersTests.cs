/*
 * Checks that the transit store's trade and terraform offers follow from the map seed and the
 * scenario's trading data, and stay the same after a save and load. Each test starts a RED SANDS
 * free-play game and refreshes the trading scenario as a new turn would. Offers then rebuilds
 * Transit's offers for a seed and flattens every open offer into a string, so two runs can be
 * compared by value.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class OffersTests
{
    [Fact]
    public void OffersComeFromTheSeedAndTheTradingData()
    {
        FreePlay.Start("RED SANDS");
        PlayData playData = GameManager.Instance.PlayData;
        // as a new turn refreshes them, the 6th with 60 inhabitants
        playData.scenarioData.tradingScenario.TryRefresh(6, 60);

        string[] offers = Offers(playData, "RED SANDS");
        // The generator trade for 60 inhabitants holds the ranges that each offer's first resource
        // must come from: the buy ranges for buy offers, the sell ranges for sell offers.
        GameEvents.TradingScenarioData.GeneratorTrade generator = playData.scenarioData.tradingScenario.GetRelevantGeneratorTrade(60);
        Assert.NotEmpty(Transit.TransitOpenOffers);
        Assert.All(Transit.TransitOpenOffers, o => Assert.Contains(o.resources[0].type, (o.tradingType == ETradingType.Buy ? generator.rangesBuy : generator.rangesSell).Select(r => r.value1)));
        Assert.NotEmpty(Transit.TerraformOpenOffers);
        // Offers calls Init again, so an equal array shows that the same seed regenerates the same
        // offers.
        Assert.Equal(offers, Offers(playData, "RED SANDS"));
        Assert.NotEqual(offers, Offers(playData, "BLUE ICE"));
    }

    [Fact]
    public void OffersStayTheSameAfterSaveAndLoad()
    {
        string path = FreePlay.Start("RED SANDS");
        PlayData playData = GameManager.Instance.PlayData;
        playData.scenarioData.tradingScenario.TryRefresh(6, 60);
        // The header's seed is used so that the same value can be read again after the load.
        string[] before = Offers(playData, playData.header.seed);
        SaveLoad.SaveGame(GameManager.Instance.GetState() as PlayData);

        FreePlay.Load(path, playData.header.gameMode, playData.header.slotNumber);

        // PlayData is read again so the offers are built from what the load put in place.
        playData = GameManager.Instance.PlayData;
        Assert.Equal(before, Offers(playData, playData.header.seed));
    }

    // As the game's transit view and book trade page make them: Init with the map seed, then SetTurn.
    private static string[] Offers(PlayData playData, string seed)
    {
        Transit.Init(seed, playData.scenarioData.tradingScenario, DataManager.Instance.tradingInfo, null, new List<int>(), playData.Transit_Demands);
        Transit.SetTurn(playData, playData.header.turnNumber - 1, TransitUIView.GetFactors(playData));
        // A trade offer becomes, for example, "trade 3 Buy Water:10:5". A terraform offer lists
        // its rows joined by "/" and its cells joined by ",", then its prices.
        return Transit.TransitOpenOffers.Select(o => $"trade {o.id} {o.tradingType} " + string.Join(",", o.resources.Select(r => $"{r.type}:{r.amount}:{r.price}")))
            .Concat(Transit.TerraformOpenOffers.Select(o => $"terraform {o.id} " + string.Join("/", o.terraformPattern.Rows.Select(r => string.Join(",", r.columns)))
                + " " + string.Join(",", o.resourcesPrices.Select(p => $"{p.type}:{p.amount}")))).ToArray();
    }
}
