/*
 * One column of the trade page, tied to a single resource type, shows that resource's trade offers
 * and a summary of what is pushing its prices. The page calls Init once, then SetOffers to rebuild
 * the offer rows, RefreshFactorsUI to build the price text, and Refresh to update the resource
 * display and every row's state. Rows are taken from a shared pool and placed in a buy or a sell
 * container. A click on any row runs the row's own action first and then the callback given to
 * Init, so the page can redraw every column.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using TMPro;
using System.Linq;
using UnityEngine.Events;

public class BookTradeUI_Column : MonoBehaviour
{
    /// <summary>
    /// Rows currently on screen. SetOffers hands every one back to the pool before filling the list
    /// again, so it never holds rows from an older offer list.
    /// </summary>
    private List<BookTradeUI_Offer> offersUI = new List<BookTradeUI_Offer>();
    private List<ViewPoolItemUI> factorsUI = new List<ViewPoolItemUI>();
    //---------------------------------------------
    [SerializeField]
    EResourceType type;
    public EResourceType Type => type;
    //---------------------------------------------
    [SerializeField]
    ResourceDisplayUI resourceDisplay;
    [SerializeField]
    Transform contentBuy;
    [SerializeField]
    Transform contentSell;
    [SerializeField]
    TooltipArea tooltipInfo;
    [SerializeField]
    TextMeshProUGUI factorText;
    //---------------------------------------------------
    PlayData playData;
    UnityAction onAction;
    //--------------------------------------------------
    List<TransitOfferTrading> offers;
    public void Init(PlayData playData, UnityAction onAction)
    {
        this.playData = playData;
        this.onAction = onAction;
        // The tooltip category is derived from the column's resource type, so hovering shows
        // information for that resource.
        tooltipInfo.tooltipType = HelperTools.ToETooltipType(type);
        // The factor text's parent stays hidden until RefreshFactorsUI finds something to show.
        factorText.transform.parent.gameObject.SetActive(false);
    }
    public void SetOffers(List<TransitOfferTrading> offers)
    {
        this.offers = offers;
        //KILL CURRENT UI
        foreach (var item in offersUI)
            item.Kill();
        // Clearing after Kill keeps references to pooled rows, which may already be reused
        // elsewhere, out of RefreshStates.
        offersUI.Clear();
        //CREATE NEW ELEMENTS
        for (int i = 0; i < offers.Count; i++)
        {
            // Rows are fetched under the same pool id that a row's Kill returns them to. They are
            // added in list order, so the sort done by the caller sets the display order inside
            // each container.
            BookTradeUI_Offer tOffer = Pool.Get<BookTradeUI_Offer>("BookTrade_Offer");
            Transform p = offers[i].TradingType== ETradingType.Buy ? contentBuy: contentSell;
            // The row gets OnAction rather than the stored callback directly, so a null callback
            // is tolerated at click time.
            tOffer.Init(playData, offers[i], p, OnAction);
            offersUI.Add(tOffer);
        }
    }
    public void RefreshFactorsUI(bool[] factors)
    {
        // Turns a signed mood into a sized run of plus or minus signs in parentheses. For example,
        // -2 with size 125 gives "<size=125%>(--)</size>", and 0 gives an empty string.
        string MoodToSign(int value, bool addSpace, int textSize)
        {
            if (value == 0)
                return string.Empty;
            string s = value > 0 ? "+" : "-";
            if (value < 0)
                value = -value;
            string r = $"<size={textSize}%>(";
            for (int i = 0; i < value; i++)
                r += s;
            r += ")</size>";
            if (addSpace)
                r += " ";
            return r;
        }
        // Maps a mood to dollar marks: above 1 gives four, exactly 1 gives three, any negative
        // value gives one, and 0 gives an empty string.
        string MoodToDollar(int value, bool addSpace)
        {
            if (value == 0)
                return string.Empty;
            string s = value > 0 ? (value > 1 ? "$$$$" : "$$$") : "$";
            if (addSpace)
                s += " ";
            return s;
        }
        // The base mood comes from the resource's demand converted to mood points. Each flagged
        // factor then adds its own value.
        int demandFactor = Transit.DemandToMoodPoints(Transit.DemandFactor(type));
        int mood = demandFactor;
        Dictionary<ETradingFactor, int> pairs = new Dictionary<ETradingFactor, int>();
        // The flags are indexed by the integer value of ETradingFactor. A set flag counts only if
        // this resource's trading data lists a factor of that type. Since each index matches one
        // type, pairs gets at most one entry per type. Example: demand +1 and Winter +1 give a
        // mood of 2.
        for (int i = 0; i < factors.Length; i++)
        {
            if (factors[i])
            {
                var trading = DataManager.Instance.GetTradingData(type);
                var f = trading.factors;
                if (f.Any(f => (int)f.type == i))
                {
                    var factor = f.First(f => (int)f.type == i);
                    mood += factor.value;
                    pairs.Add(factor.type, factor.value);
                }
            }
        }
        // The block is hidden only when the mood is 0 and no factor is active. Factors that cancel
        // to 0 still show the text, under the normal-prices heading.
        if (mood == 0 && pairs.Count == 0)
        {
            factorText.transform.parent.gameObject.SetActive(false);
            return;
        }
        // The bold heading is the dollar marks plus a high, low or normal price label chosen by
        // the sign of the mood. The causes follow in smaller text.
        string text = $"<line-height=140%><b>{MoodToDollar(mood, true)}{(mood > 0 ? HelperTools.Localize("HIGH_PRICES") : mood < 0 ? HelperTools.Localize("LOW_PRICES") : HelperTools.Localize("NORMAL_PRICES"))}:</b>\n<size=90%> <line-height=100%>";
        // Records whether a comma must precede the next cause.
        bool GOTFACTORS = false;
        // Only DustStorm and Winter get named entries. Other factor types still change the mood,
        // but they are not listed.
        if (pairs.ContainsKey(ETradingFactor.DustStorm))
        {
            text += $"{$"<sprite name=dust-storm>"} {HelperTools.Localize("DUSTSTORMS")} {MoodToSign(pairs[ETradingFactor.DustStorm], false, 125)}";
            GOTFACTORS = true;
        }
        if (pairs.ContainsKey(ETradingFactor.Winter))
        {
            if (GOTFACTORS)
                text += ", ";
            text += $"{$"<sprite name=snowflake>"} {HelperTools.Localize("WINTER")} {MoodToSign(pairs[ETradingFactor.Winter], false, 125)}";
            GOTFACTORS = true;
        }
        // Demand is listed last. A positive value reads as high demand and a negative one as high
        // supply, each followed by its sign run.
        if (demandFactor != 0)
        {
            if (GOTFACTORS)
                text += ", ";
            if (demandFactor > 0)
                text += $"{HelperTools.Localize("HIGH_DEMAND")} {MoodToSign(demandFactor, false, 125)}";
            else text += $"{HelperTools.Localize("HIGH_SUPPLY")} {MoodToSign(demandFactor, false, 125)}";
            GOTFACTORS = true;
        }
        factorText.text = text;
        factorText.transform.parent.gameObject.SetActive(true);
    }
    void OnAction()
    {
        onAction?.Invoke();
    }
    //--------------------------------------------------------------
    public void Refresh(bool hasShuttleTech = true)
    {
        //SET RESOURCE
        resourceDisplay.UpdateDisplay(playData);
        // Row states are refreshed whether or not the sell container is shown.
        RefreshStates();
        // Without shuttle tech the sell container's parent is hidden, but its rows stay alive.
        contentSell.parent.gameObject.SetActive(hasShuttleTech);
    }
    protected void RefreshStates()
    {
        for (int i = 0; i < offersUI.Count; i++)
            offersUI[i].RefreshState();
    }
}
