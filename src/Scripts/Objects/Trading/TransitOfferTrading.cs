/*
 * Wraps one Transit trading offer, buy or sell, and keeps its state in line with the play data.
 * RefreshState picks Active, Close or Open from the active-offer list, the storm rule, available
 * money or resources, and free depots. Activate toggles the offer in the active list and moves
 * money or resources at the same time. The text builders read State, so RefreshState must run
 * before them; the constructor runs it once. Compare gives the sort order the trading page uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TransitOfferTrading : TransitOffer
{
    private Transit.TransitOffer data;

    #region INIT
    public TransitOfferTrading(Transit.TransitOffer data, PlayData playData)
    {
        this.data = data;
        RefreshState(playData);
    }
    #endregion

    #region GET / SET
    public override int Id => data.id;
    public ETradingType TradingType => data.tradingType;
    public override int Round => data.round;
    public override int Depots => data.depots;
    /// <summary>
    /// Amount and ResourceType read only the first resource entry.
    /// </summary>
    public int Amount => data.resources[0].amount;
    public EResourceType ResourceType => data.resources[0].type;

    public int Price => data.TotalPrice;
    /// <summary>
    /// Mood is the average of the resource moods, rounded to an int. For example, moods 1 and 2
    /// average 1.5, which rounds to 2.
    /// </summary>
    public int Mood => Mathf.RoundToInt((float)data.resources.Sum(r => r.mood) / data.resources.Count);
    public override string Description => !string.IsNullOrEmpty(data.descriptionKey) ? HelperTools.Localize(data.descriptionKey) : string.Empty;
    #endregion

    #region PUBLIC METHODS
    public override void Activate(PlayData playData)
    {
        // dir is the sign of the change: activating reserves by subtracting, and deactivating
        // returns by adding.
        int dir = 0;
        if (playData.Transit_Offers_Active.Contains(data.id))
        {
            // Deactivate
            dir = 1;
            playData.Transit_Offers_Active.Remove(data.id);
        }
        else
        {
            // Activate
            dir = -1;
            playData.Transit_Offers_Active.Add(data.id);
        }

        // A buy reserves its total price in money, and a sell reserves each listed resource
        // amount. For example, activating a buy with a total of 120 adds -120 money, and
        // deactivating it adds +120.
        if (data.tradingType == ETradingType.Buy)
        {
            playData.AddResource(EResourceType.Money, dir * data.TotalPrice, false);
        }
        else if (data.tradingType == ETradingType.Sell)
        {
            for (int i = 0; i < data.resources.Count; i++)
            {
                playData.AddResource(data.resources[i].type, dir * data.resources[i].amount, false);
            }
        }
    }

    public override void RefreshState(PlayData playData)
    {
        // The Active check comes first, so an active offer stays Active even if resources or
        // depots have since run short.
        if (playData.Transit_Offers_Active.Contains(data.id))
        {
            State = EOfferState.Active;
            return;
        }

        // Not enough resources
        if ((playData.levelData.dustStormEvent?.isActive ?? false) && !Config.ALLOW_TRADE_DURING_DUST_STORM)
        {
            State = EOfferState.Close;
            return;
        }
        else if (data.tradingType == ETradingType.Buy)
        {
            if (playData.GetResourceValue(EResourceType.Money) < data.TotalPrice)
            {
                State = EOfferState.Close;
                return;
            }
        }
        else if (data.tradingType == ETradingType.Sell)
        {
            for (int i = 0; i < data.resources.Count; i++)
            {
                if (playData.GetResourceValue(data.resources[i].type) < data.resources[i].amount)
                {
                    State = EOfferState.Close;
                    return;
                }
            }
        }

        // Not enough depots free
        if (playData.Transit_DepotsFree(data.tradingType == ETradingType.Sell) < data.depots)
        {
            State = EOfferState.Close;
            return;
        }

        State = EOfferState.Open;
    }

    public override string GetUnitActionText()
    {
        return data.tradingType != ETradingType.Buy ? HelperTools.Localize("SELL") : HelperTools.Localize("BUY");
    }

    public override void GetUnitsDetails(PlayData playData, out ViewPoolItemUI.Detail[] detailsUp, out ViewPoolItemUI.Detail[] detailsDown, out ViewPoolItemUI.Detail detailPlatform)
    {
        bool isBuying = data.tradingType == ETradingType.Buy;

        detailsUp = new ViewPoolItemUI.Detail[data.resources.Count];
        for (int i = 0; i < data.resources.Count; i++)
        {
            // An amount is marked red only for a sell whose stock is short, and NewDetail applies
            // the red only when State is Close.
            detailsUp[i] = NewDetail(
                DataManager.Instance.GetResourceSprite(data.resources[i].type),
                !isBuying && playData.GetResourceValue(data.resources[i].type) < data.resources[i].amount,
                new string[] { data.resources[i].amount.ToString(), $"/<sprite name=money><color={MoodColor(data.resources[i].mood)}>{data.resources[i].PricePerUnit}</color>" });
        }

        detailsDown = new ViewPoolItemUI.Detail[1];
        detailsDown[0] = NewDetail(DataManager.Instance.GetResourceSprite(EResourceType.Money),
            isBuying && playData.GetResourceValue(EResourceType.Money) < data.TotalPrice,
            new string[] { data.TotalPrice.ToString() });

        // Depots
        int depotsFree = playData.Transit_DepotsTotal(!isBuying) - playData.Transit_DepotsInUse(!isBuying);
        string colorDepots = "white";
        // Red means an inactive offer while depots are already over-used. Yellow means an active
        // offer with depots over-used, or an inactive offer needing more depots than remain; for
        // example, 2 free and 3 needed gives yellow.
        if (State != EOfferState.Active && depotsFree < 0)
            colorDepots = "red";
        else if (State == EOfferState.Active && depotsFree < 0 || State != EOfferState.Active && data.depots > depotsFree)
            colorDepots = "yellow";
        string textDepots = $"<color={colorDepots}>{data.depots}</color>";

        detailPlatform = isBuying ? new ViewPoolItemUI.Detail(
            string.Empty,
            DataManager.Instance.GetSpriteFromAtlasUI("platform"),
            new string[] { textDepots })
            : new ViewPoolItemUI.Detail(
            string.Empty,
            DataManager.Instance.GetSpriteFromAtlasUI("shuttle"),
            new string[] { textDepots });

        #region LOCAL METHODS
        string MoodColor(int value)
        {
            if (value < 0)
                return "red";
            if (value > 0)
                return "green";
            return "white";
        }

        ViewPoolItemUI.Detail NewDetail(Sprite sprite, bool red, string[] texts)
        {
            // texts[0] is the amount string, so only the quantity turns red, not the price part.
            if (State == EOfferState.Close && red)
                texts[0] = HelperTools.ToRed(texts[0]);
            return new ViewPoolItemUI.Detail(string.Empty, sprite, texts);
        }
        #endregion
    }

    public override string GetBookOfferText()
    {
        bool isBuying = data.tradingType == ETradingType.Buy;
        string text = string.Empty;
        // Buy text shows only the first resource, while sell text lists every resource.
        if (isBuying)
        {
            // Resources
            text += $"<sprite name={data.resources[0].type.ToString().ToLower()}><color=green>+{data.resources[0].amount}</color>";
            text += $"<size=80%> <sprite name=money><color=red>-{data.TotalPrice}</color>";
        }
        else
        {
            // Resources
            text += $"<sprite name=money><color=green>+{data.TotalPrice}</color>";
            for (int i = 0; i < data.resources.Count; i++)
                text += $"<size=80%> <sprite name={data.resources[i].type.ToString().ToLower()}><color=red>-{data.resources[i].amount}</color></size>";
        }

        return text;
    }

    public string GetBookOfferTooltip(PlayData playData)
    {
        bool isBuying = data.tradingType == ETradingType.Buy;
        int depotsFree = playData.Transit_DepotsFree(!isBuying);
        // The depot colour is red only for an inactive offer that needs more depots than are free.
        string colorDepots = (State != EOfferState.Active && data.depots > depotsFree) ? "red" : "white";

        string text = string.Empty;
        if (isBuying)
        {
            // Resources
            text += string.Format(HelperTools.Localize("Tooltips/OFFER_BUY"),
                data.resources[0].type.ToString().ToLower(), data.resources[0].amount,
                (State != EOfferState.Active && playData.GetResourceValue(EResourceType.Money) < data.TotalPrice) ? "red" : "white", data.TotalPrice,
                colorDepots, data.depots,
                data.resources[0].PricePerUnit);
        }
        else
        {
            // Resources
            text += string.Format(HelperTools.Localize("Tooltips/OFFER_SELL"),
                data.resources[0].type.ToString().ToLower(), data.resources[0].amount,
                (State != EOfferState.Active && playData.GetResourceValue(data.resources[0].type) < data.resources[0].amount) ? "red" : "white", data.TotalPrice,
                colorDepots, data.depots,
                data.resources[0].PricePerUnit);
        }

        if ((playData.levelData.dustStormEvent?.isActive ?? false) && !Config.ALLOW_TRADE_DURING_DUST_STORM)
            text += "\n<color=red>" + HelperTools.Localize("INSTORMAREA", ELocalizationCategory.Tooltips) + "</color>";

        return text;
    }

    public bool ContainsResource(List<EResourceType> resourceTypes)
    {
        return data.resources.Any(r => resourceTypes.Contains(r.type));
    }

    public bool IsCompatibleWithType(EResourceType type)
    {
        // Only the first resource is compared.
        return data.resources[0].type == type;
    }

    /// <summary>
    /// Sort order: trading type ascending by enum value, then State descending, then resource
    /// signature, then per-unit price.
    /// </summary>
    public static int Compare(TransitOfferTrading a, TransitOfferTrading b)
    {
        if (a.Id == b.Id)
            return 0;

        // Trading type check
        if (a.data.tradingType != b.data.tradingType)
            return a.data.tradingType - b.data.tradingType;

        // State check
        int sa = b.State - a.State;
        if (sa != 0)
            return sa;

        // Shuffle params
        int ra = 0;
        for (int i = 0; i < a.data.resources.Count; i++)
        {
            // Each resource type is packed into 5 bits by position. For example, types 3 then 2
            // give 3 + (2 << 5) = 67, so offers with the same resources in the same order get the
            // same signature.
            ra += (int)a.data.resources[i].type << (5 * i);
        }
        int rb = 0;
        for (int i = 0; i < b.data.resources.Count; i++)
        {
            rb += (int)b.data.resources[i].type << (5 * i);
        }

        // Resource type check
        if (ra != rb)
            return ra - rb;

        int pa = 0;
        for (int i = 0; i < a.data.resources.Count; i++)
        {
            // The per-unit price uses integer division and is summed over the resources; price 100
            // for amount 30 gives 3.
            pa += a.data.resources[i].price / a.data.resources[i].amount;
        }
        int pb = 0;
        for (int i = 0; i < b.data.resources.Count; i++)
        {
            pb += b.data.resources[i].price / b.data.resources[i].amount;
        }

        // Price check
        if (pa != pb)
            return a.data.tradingType == ETradingType.Buy ? pa - pb : pb - pa;

        return 0;
    }
    #endregion
}
