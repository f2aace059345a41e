/*
 * Runs the book's trade page. On opening, it sets the transit turn with the current factor flags,
 * then wraps every open offer for this player. It gives each column the offers compatible with its
 * resource type, sorted, along with its factor text, and shows how many turns remain until offers
 * next refresh. Refresh runs after any row click through each column's callback. It redraws the
 * columns, the money display, the summaries of active buy and sell offers, and the depot counts.
 * Whether the "trading" tech is researched decides if the sell side is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.SceneManagement;
using System.Linq;

public class BookUIPageTrade : BookUIPage
{
    [SerializeField]
    BookTradeUI_Column[] columns;
    [SerializeField]
    TextMeshProUGUI tDepotPlatforms;
    [SerializeField]
    TextMeshProUGUI tDepotShuttles;
    [SerializeField]
    TooltipArea tooltipDepots;
    [SerializeField]
    TextMeshProUGUI tRefreshTitle;
    [SerializeField]
    TextMeshProUGUI tRefreshTurns;
    [SerializeField]
    ResourceDisplayUI moneyResourceDisplay;
    [SerializeField]
    GameObject summaryHolder;
    [SerializeField]
    Image summaryBuyImage;
    [SerializeField]
    Image summarySellImage;
    [SerializeField]
    GameObject summaryBuyHolder;
    [SerializeField]
    TextMeshProUGUI tSummaryBuy;
    [SerializeField]
    TextMeshProUGUI tSummarySell;
    [SerializeField]
    TextMeshProUGUI tNoShuttles;
    public override void Init(PlayData playData)
    {
        base.Init(playData);
        foreach (var ui in columns)
            ui.Init(playData, OnAction);
        tRefreshTitle.text = HelperTools.Localize("TRADE_REFRESH");
        tNoShuttles.text = HelperTools.Localize("PAGE_TRADE_NOSHUTTLES");
        tooltipDepots.tooltipType = TooltipArea.ETooltipType.Delegate;
        // The depot tooltip text is built on demand, so it reflects the data when it is shown.
        tooltipDepots.Init(() => TransitUIView.GetDepotsTooltip(playData));
    }
    public override void OnOpenBook()
    {
        bool[] factors = GetFactors();

        // This runs before the open offers are read below, with the turn number minus one and the
        // same flags the columns later use for their factor text.
        Transit.SetTurn(playData, playData.header.turnNumber - 1, factors);

        moneyResourceDisplay.UpdateDisplay(playData);
        // Each open offer is wrapped once. An offer that passes the compatibility test for several
        // column types appears in each of those columns.
        var ALLOFFERS = Transit.TransitOpenOffers.Select(o => new TransitOfferTrading(o, playData)).ToList();
        for (int i = 0; i < columns.Length; i++)
        {
            var columnOffers = ALLOFFERS.Where(o => o.IsCompatibleWithType(columns[i].Type)).ToList();
            columnOffers.Sort(TransitOfferTrading.Compare);
            columns[i].SetOffers(columnOffers);
            columns[i].RefreshFactorsUI(factors);
        }
        // Looks ahead at turns t+1 to t+5. The first turn with a refresh round sets the text to
        // its distance; for example, turn 10 with a refresh at 13 shows "3". If none is found, the
        // text keeps its previous value.
        for (int i = playData.header.turnNumber + 1; i < playData.header.turnNumber + 6; i++)
        {
            if (Transit.TransitHasRefreshRound(i,playData.RealPopulation))
            {
                tRefreshTurns.text = $"{i - playData.header.turnNumber}";
                break;
            }
        }
        // The new-trade notice is cleared here only if the page is already visible. Show clears it
        // when the page appears later.
        if (showing && playData.Transit_NotifyNewTrade)
        {
            playData.Transit_NotifyNewTrade = false;
            GameInputHandler.Instance.UpdateResourcePanelUI();
        }
    }
    public override void Show(bool show)
    {
        base.Show(show);
        if (show && playData.Transit_NotifyNewTrade)
        {
            playData.Transit_NotifyNewTrade = false;
            GameInputHandler.Instance.UpdateResourcePanelUI();
        }
    }
    void OnAction()
    {
        Refresh();
    }
    public override void Refresh()
    {
        bool hasShuttleTech = playData.researchedTech.Contains("trading");

        for (int i = 0; i < columns.Length; i++)
            columns[i].Refresh(hasShuttleTech);
        tSummarySell.transform.parent.gameObject.SetActive(hasShuttleTech);
        tNoShuttles.gameObject.SetActive(!hasShuttleTech);
        moneyResourceDisplay.UpdateDisplay(playData);


        RefreshSummary();
        RefreshDepotsCount();
    }
    public static string GetBuySummary(PlayData playData, IEnumerable<Transit.TransitOffer> offersBuy = null)
    {
        // By default, the active buy offers are the open buy offers whose id is in
        // Transit_Offers_Active. With none, the result is null instead of a string.
        if (offersBuy == null) offersBuy = Transit.TransitOpenOffers
            .Where(o => o.tradingType == ETradingType.Buy && playData.Transit_Offers_Active.Contains(o.id));
        if (offersBuy.Count() == 0) return null;
        var rbuy = new Dictionary<EResourceType, int>();
        var stringBuy = string.Empty;
        // Amounts are summed per resource using only each offer's first resource entry. For
        // example, two offers of 5 and 3 of the same resource give 8.
        foreach (var o in offersBuy)
        {
            if (!rbuy.ContainsKey(o.resources[0].type))
                rbuy.Add(o.resources[0].type, 0);
            rbuy[o.resources[0].type] += o.resources[0].amount;
        }
        // Walking the enum values gives a fixed order by declaration, whatever order the offers
        // come in.
        foreach (EResourceType r in System.Enum.GetValues(typeof(EResourceType)))
        {
            if (rbuy.ContainsKey(r))
            {
                stringBuy += $"<sprite name={r.ToString().ToLower()}>{rbuy[r]} ";
            }
        }
        stringBuy.Remove(stringBuy.Length - 1);
        // The localized template receives the resource icons, the summed total price and the
        // summed depots.
        return string.Format(HelperTools.Localize("PAGE_TRADE_SUMMARY_BUY"), stringBuy, offersBuy.Sum(o => o.TotalPrice), offersBuy.Sum(o => o.depots));
    }
    public static string GetSellSummary(PlayData playData, IEnumerable<Transit.TransitOffer> offersSell = null)
    {
        // This mirrors the buy summary but for active sell offers, and it also returns null when
        // there are none.
        if (offersSell == null) offersSell = Transit.TransitOpenOffers.Where(o => o.tradingType == ETradingType.Sell
            && playData.Transit_Offers_Active.Contains(o.id));
        if (offersSell.Count() == 0) return null;
        //RESOURCE SUMMARY OF THE DAY
        var rsell = new Dictionary<EResourceType, int>();
        string stringSell = string.Empty;
        foreach (var o in offersSell)
        {
            if (!rsell.ContainsKey(o.resources[0].type))
                rsell.Add(o.resources[0].type, 0);
            rsell[o.resources[0].type] += o.resources[0].amount;
        }
        foreach (EResourceType r in System.Enum.GetValues(typeof(EResourceType)))
        {
            if (rsell.ContainsKey(r))
            {
                stringSell += $"<sprite name={r.ToString().ToLower()}>{rsell[r]} ";
            }
        }
        return string.Format(HelperTools.Localize("PAGE_TRADE_SUMMARY_SELL"), stringSell, offersSell.Sum(o => o.TotalPrice), offersSell.Sum(o => o.depots));
    }
    void RefreshSummary()
    {
        // These queries are deferred, so every Count() and every use inside the summary builders
        // walks the open offers again.
        var offersBuy = Transit.TransitOpenOffers.Where(o => o.tradingType == ETradingType.Buy && playData.Transit_Offers_Active.Contains(o.id));
        var offersSell = Transit.TransitOpenOffers.Where(o => o.tradingType == ETradingType.Sell && playData.Transit_Offers_Active.Contains(o.id));
        // The whole summary block is shown if either side has active offers. The sell side only
        // clears its image and text, because Refresh sets its parent's visibility from the shuttle
        // tech.
        summaryHolder.SetActive(offersBuy.Count() > 0 || offersSell.Count() > 0);
        if (offersBuy.Count() == 0)
        {
            summaryBuyImage.enabled = false;
            tSummaryBuy.text = string.Empty;
            summaryBuyHolder.SetActive(false);
        }
        else
        {
            summaryBuyHolder.SetActive(true);
            summaryBuyImage.enabled = true;
            tSummaryBuy.text = GetBuySummary(playData, offersBuy);
        }
        if (offersSell.Count() == 0)
        {
            summarySellImage.enabled = false;
            tSummarySell.text = string.Empty;
        }
        else
        {
            summarySellImage.enabled = true;
            tSummarySell.text = GetSellSummary(playData, offersSell);
        }
    }
    bool[] GetFactors()
    {
        return TransitUIView.GetFactors(playData);
    }
    void RefreshDepotsCount()
    {
        TransitUIView.RefreshDepotsCountUI(playData, tDepotPlatforms,tDepotShuttles, false,true);
    }
}
