/*
 * Plays a started free-play game through Play command strings (calls, clicks, keys, tile picks and
 * frame waits), then checks the result in the PlayData and in the GameManager and DataManager
 * singletons. Each test calls StartFreePlay first, because every helper reads the level, PlayData
 * or scene objects that the started game leaves in place. EndTurn, OpenBook and Research act as
 * the player would. Build picks tiles through FreeTilesNearBase and places buildings with
 * Play.Build. Offer turns a trade offer into the object name that the commands use. The tests
 * cover research and its science price, a loan, a party, and trade offers settled when the turn
 * ends.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BookTests
{
    // A free-play game started from the main menu, past its loading screen.
    private static PlayData StartFreePlay() => Play.StartFreePlay(4);

    // The turn ended through the game's own call; no migrants are taken when the migration popup asks.
    private static void EndTurn(int migrationChoice = 0)
    {
        // The 60 frames let a migration popup appear before the code looks for it. The 700 frames
        // afterwards give the turn time to finish before the test reads PlayData.
        Play.Run("call GameScreen.NextTurn", "frames 60");
        if (UnityEngine.Object.FindObjectOfType<MigrationPopup>() != null)
        {
            // The choice is an index into the popup's buttons.
            // BoughtAndSoldGoodsChangeHandsAtTheTurnsEnd passes 2 here.
            Play.Run($"click MigrationPopup.buttonUIs[{migrationChoice}]");
        }
        Play.Run("frames 700");
    }

    // The book's pages: the colony page's loans shortcut opens it; its tabs are the colony, tech tree, trade and handbook.
    private static void OpenBook(int page)
    {
        // The shortcut is clicked only while no book is open, so a second OpenBook call just
        // switches tabs. Tab object names count from 1: OpenBook(2) clicks BookUITab#3, the trade
        // page.
        if (UnityEngine.Object.FindObjectOfType<BookUIView>() == null)
        {
            Play.Run("click GameScreen.loansShortcutButton");
        }
        Play.Run($"click BookUITab#{page + 1}.toggle");
    }

    private static void Research(string id)
    {
        OpenBook(1);
        // Play.Nth gives the command name of the first tech node whose id matches. Escape then
        // closes the book, so the next OpenBook opens it again.
        Play.Run($"click {Play.Nth<UITechnology>(tech => tech.techInfo.id == id)}.toggle", "click TechTreePopup.learnButton", "key Escape");
    }

    // The tiles beside the Base (then further out) where the building can stand.
    private static Location[] FreeTilesNearBase(BuildingInfo info, int count)
    {
        // Reads the level and Base in use at call time, so this must run after the game has
        // started.
        Level level = GameManager.Instance.CurrentLevel;
        Location home = GameManager.Instance.PlayData.baseBuilding.Location;
        // Range(-3, 7) yields -3 to 3, giving a 7 by 7 square of 49 locations on layer 0. OrderBy
        // is stable, so locations at equal Manhattan distance keep their row order. Locations off
        // the map give a null tile and count as not buildable. Take may return fewer than count
        // tiles.
        return Enumerable.Range(-3, 7).SelectMany(dx => Enumerable.Range(-3, 7).Select(dy => new Location(home.x + dx, home.y + dy, 0)))
            .OrderBy(location => Math.Abs(location.x - home.x) + Math.Abs(location.y - home.y))
            .Where(location => level.GetTile(location)?.IsBuildPossible(info, true, false) ?? false).Take(count).ToArray();
    }

    // Built from the build menu on the free tiles nearest the Base.
    private static Location[] Build(EBuildingType type, int count)
    {
        BuildingInfo info = DataManager.Instance.GetBuildingInfo(type);
        Location[] tiles = FreeTilesNearBase(info, count);
        // Only x and y are passed on, since every tile from FreeTilesNearBase is on layer 0.
        Play.Build(type, tiles.Select(tile => (tile.x, tile.y)).ToArray());
        return tiles;
    }

    // An offer on the trade page: its item as the player's commands name it, and the offer.
    private static (string item, TransitOfferTrading offer) Offer(ETradingType trading, EResourceType resource)
    {
        // The item name is the offer's 1-based position in this same array. The test expects that
        // position to match the numbering that Play uses for the objects.
        BookTradeUI_Offer[] items = UnityEngine.Object.FindObjectsOfType<BookTradeUI_Offer>();
        int index = Array.FindIndex(items, o => o.Offer.TradingType == trading && o.Offer.ResourceType == resource);
        return ($"BookTradeUI_Offer#{index + 1}", items[index].Offer);
    }

    [Fact]
    public void ResearchedTechnologyPutsItsBuildingInTheBuildMenu()
    {
        PlayData playData = StartFreePlay();
        EndTurn();
        EndTurn();
        // The test expects 6 science points after two turn ends, with nothing spent yet.
        Assert.Equal(6, playData.sciencePoints);
        BuildingInfo depot = DataManager.Instance.GetBuildingInfo(EBuildingType.TradeDepot);
        // Before research, the Trade Depot is not offered in the build menu.
        Assert.False(GameManager.Instance.IsBuildingAvailable(depot.type));

        Research("trading");
        Assert.Contains("trading", playData.researchedTech);
        // Science drops from 6 to 0, so learning trading spent all 6 points.
        Assert.Equal(0, playData.sciencePoints);

        int metal = playData.GetResourceValue(EResourceType.Metal);
        Location tile = Build(EBuildingType.TradeDepot, 1)[0];
        Assert.True(GameManager.Instance.CurrentLevel.GetTile(tile).HasBuilding(EBuildingType.TradeDepot));
        // The depot is paid for in metal, and exactly depot.metalCost leaves the stock.
        Assert.Equal(metal - depot.metalCost, playData.GetResourceValue(EResourceType.Metal));
    }

    [Fact]
    public void TechnologyIsLearnedOnlyWithItsPriceInScience()
    {
        PlayData playData = StartFreePlay();
        TechInfo trading = DataManager.Instance.GetTechInfo("trading");
        OpenBook(1);
        string node = Play.Nth<UITechnology>(tech => tech.techInfo == trading);

        // One point below the price: the learn button must neither learn the tech nor take any
        // points.
        playData.sciencePoints = trading.unlockPrice - 1;
        Play.Run($"click {node}.toggle", "click TechTreePopup.learnButton");
        Assert.DoesNotContain("trading", playData.researchedTech);
        Assert.Equal(trading.unlockPrice - 1, playData.sciencePoints);

        playData.sciencePoints = trading.unlockPrice + 2;
        // The node's toggle is clicked twice before the second attempt. After learning,
        // unlockPrice + 2 minus unlockPrice leaves the 2 points asserted below.
        Play.Run($"click {node}.toggle", $"click {node}.toggle", "click TechTreePopup.learnButton");
        Assert.Contains("trading", playData.researchedTech);
        Assert.Equal(2, playData.sciencePoints);
        Assert.True(GameManager.Instance.IsBuildingAvailable(EBuildingType.TradeDepot));
    }

    [Fact]
    public void LoanPaysNowAndIsRepaidEachTurn()
    {
        PlayData playData = StartFreePlay();
        PlayData.Loan loan = playData.GetLoan(0);
        int money = playData.GetResourceValue(EResourceType.Money);
        // The colony page's first loan is taken at once, and the book is closed with Escape.
        Play.Run("click GameScreen.loansShortcutButton", "click BookColonyUI_Loan.button", "key Escape");
        Assert.True(loan.Active);
        Assert.Equal(money + 500, playData.GetResourceValue(EResourceType.Money));

        EndTurn();
        EndTurn();
        // Two turn ends each take 130, so the balance is money + 500 - 260.
        Assert.Equal(money + 500 - 2 * 130, playData.GetResourceValue(EResourceType.Money));
        Play.Run("click GameScreen.loansShortcutButton");
        // After the two repayments, the reopened colony page shows a duration of 8 and a repay
        // amount of 400.
        Assert.Contains("tDurationValue: <sprite name=time> 8", Program.Texts());
        Assert.Contains("tButton: Repay <color=white><sprite name=money> 400", Program.Texts());
    }

    [Fact]
    public void PartyCheersTheColonyAndRestsBeforeTheNext()
    {
        PlayData playData = StartFreePlay();
        float happiness = playData.happiness;
        Play.Run("click GameScreen.partyShortcutButton", "click BookColonyUI_Party.button");
        // One party adds exactly 1 to happiness, and the button then shows a five-turn wait.
        Assert.Equal(happiness + 1, playData.happiness);
        Assert.Contains("tButton: Reset in 5 <sprite name=time>", Program.Texts());

        Play.Run("click BookColonyUI_Party.button");
        // A click during the wait leaves happiness unchanged.
        Assert.Equal(happiness + 1, playData.happiness);
    }

    [Fact]
    public void BoughtAndSoldGoodsChangeHandsAtTheTurnsEnd()
    {
        PlayData playData = StartFreePlay();
        // Two platforms are built. The second one later gets the module that makes it a depot.
        Location[] platforms = Build(EBuildingType.TradePlatform, 2);
        EndTurn(migrationChoice: 2);
        // Turns are ended until the header's turn number reaches 6. The first turn end takes
        // migrants through the popup's third button.
        while (playData.header.turnNumber < 6)
        {
            EndTurn();
        }
        Research("trading");
        // The second platform is selected and its module list opened. The one item under
        // ModulesList is then picked and installed.
        Play.Run($"tile {platforms[1].x} {platforms[1].y}", "click SelectionPanelUI.moduleToggle");
        Play.Run($"click {Play.Nth<ViewPoolToggleUI>(item => item.transform.parent.name == "ModulesList")}.toggle", "click SelectionPanelUI.modulesAction");
        // Both depot totals, with false and with true, must be 1 after the install.
        Assert.Equal((1, 1), (playData.Transit_DepotsTotal(false), playData.Transit_DepotsTotal(true)));

        OpenBook(2);
        (string buy, TransitOfferTrading bought) = Offer(ETradingType.Buy, EResourceType.Metal);
        (string sell, TransitOfferTrading sold) = Offer(ETradingType.Sell, EResourceType.Glass);
        (int money, int metal, int glass) = (playData.GetResourceValue(EResourceType.Money), playData.GetResourceValue(EResourceType.Metal), playData.GetResourceValue(EResourceType.Glass));
        // A buy and a sell are placed, then the book is closed.
        Play.Run($"click {buy}.button", $"click {sell}.button", "key Escape");
        // Placing the offers takes the purchase price and the sold glass at once. The bought metal
        // has not arrived yet.
        Assert.Equal((money - bought.Price, metal, glass - sold.Amount), (playData.GetResourceValue(EResourceType.Money), playData.GetResourceValue(EResourceType.Metal), playData.GetResourceValue(EResourceType.Glass)));

        EndTurn();
        // At the turn's end, the sale's price and the bought metal arrive, and neither offer stays
        // active.
        Assert.Equal((money - bought.Price + sold.Price, metal + bought.Amount, glass - sold.Amount), (playData.GetResourceValue(EResourceType.Money), playData.GetResourceValue(EResourceType.Metal), playData.GetResourceValue(EResourceType.Glass)));
        Assert.Empty(playData.Transit_Offers_Active);
    }

    [Fact]
    public void OfferReservesItsPriceTillTakenBackAndIsRefusedWithoutMoneyOrPlatform()
    {
        PlayData playData = StartFreePlay();
        Build(EBuildingType.TradePlatform, 1);
        // The scenario's offers are refreshed so that the trade page has a metal and a food
        // purchase to show.
        playData.scenarioData.tradingScenario.TryRefresh(6, 10);
        OpenBook(2);
        (string metal, TransitOfferTrading metalOffer) = Offer(ETradingType.Buy, EResourceType.Metal);
        string food = Offer(ETradingType.Buy, EResourceType.Food).item;
        int money = playData.GetResourceValue(EResourceType.Money);

        Play.Run($"click {metal}.button");
        Assert.Equal(money - metalOffer.Price, playData.GetResourceValue(EResourceType.Money));
        Assert.Equal(EOfferState.Active, metalOffer.State);
        // With one platform and the metal purchase active, the food purchase is refused, so only
        // one offer is active.
        Play.Run($"click {food}.button");
        Assert.Single(playData.Transit_Offers_Active);
        // A second click on the active metal purchase takes it back and returns its full price.
        Play.Run($"click {metal}.button");
        Assert.Equal(money, playData.GetResourceValue(EResourceType.Money));
        Assert.Empty(playData.Transit_Offers_Active);

        // Money equals its starting value here, so adding Price - 1 - money leaves exactly Price -
        // 1. For example, 300 money and a price of 100 add -201, leaving 99.
        playData.AddResource(EResourceType.Money, metalOffer.Price - 1 - money);
        // Switching to the colony page and back draws the trade page again, so the offer's item
        // name is looked up afresh below.
        OpenBook(0);
        OpenBook(2);
        Play.Run($"click {Offer(ETradingType.Buy, EResourceType.Metal).item}.button");
        Assert.Empty(playData.Transit_Offers_Active);
        // Without the full price, the purchase is refused and the money stays at Price - 1.
        Assert.Equal(metalOffer.Price - 1, playData.GetResourceValue(EResourceType.Money));
    }
}
