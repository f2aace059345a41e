/*
 * Wraps a generated terraform offer for the offer views. It derives an open, closed or active
 * state from the player's data, toggles activation by paying or refunding the prices, and supplies
 * detail rows and a sort order. State is computed in the constructor and on each RefreshState. The
 * detail and slot texts read that state to colour their values, so refresh before building them.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class TransitOfferTerraform : TransitOffer
{
    private Transit.TerraformOffer data;

    public TransitOfferTerraform(Transit.TerraformOffer data, PlayData playData)
    {
        this.data = data;
        RefreshState(playData);
    }

    public override int Id => data.id;
    public override int Round => data.round;
    public override int Depots => data.depots;
    /// <summary>
    /// Only the first price entry's amount.
    /// </summary>
    public int Price => data.resourcesPrices[0].amount;
    public TerraformPattern TerraformPattern => data.terraformPattern;
    public override string Description => !string.IsNullOrEmpty(data.descriptionKey) ? HelperTools.Localize(data.descriptionKey) : string.Empty;

    public override void Activate(PlayData playData)
    {
        // Activation is a toggle. An active id is removed and its prices refunded (sign 1);
        // otherwise the id is added and the prices deducted (sign -1).
        int sign = 0;
        if (playData.Transit_Offers_Active.Contains(data.id))
        {
            sign = 1;
            playData.Transit_Offers_Active.Remove(data.id);
        }
        else
        {
            sign = -1;
            playData.Transit_Offers_Active.Add(data.id);
        }

        for (int i = 0; i < data.resourcesPrices.Count; i++)
        {
            playData.AddResource(data.resourcesPrices[i].type, sign * data.resourcesPrices[i].amount, false);
        }
    }

    public override void RefreshState(PlayData playData)
    {
        // Checks run in order, and the first failing one closes the offer. An offer that is
        // already active stays Active whatever the resources or slots.
        if (playData.Transit_Offers_Active.Contains(data.id))
        {
            State = EOfferState.Active;
            return;
        }

        if (playData.levelData.dustStormEvent?.isActive == true && !Config.ALLOW_TRADE_DURING_DUST_STORM)
        {
            State = EOfferState.Close;
            return;
        }

        for (int i = 0; i < data.resourcesPrices.Count; i++)
        {
            if (playData.GetResourceValue(data.resourcesPrices[i].type) < data.resourcesPrices[i].amount)
            {
                State = EOfferState.Close;
                return;
            }
        }

        // Needs at least one terraform slot free after the slots already in use.
        if (GameInputHandler.Instance.terraformControllerUi.FreeSlots - playData.Transit_TerraformSlotsInUse < 1)
        {
            State = EOfferState.Close;
            return;
        }

        if (ReworkedTerraformOffer.FreeDepots < data.depots)
        {
            State = EOfferState.Close;
            return;
        }

        State = EOfferState.Open;
    }

    public override string GetUnitActionText()
    {
        return $"{HelperTools.Localize("BUY")} {HelperTools.Localize("TERRAFORM").ToLower()}";
    }

    public override void GetUnitsDetails(PlayData playData, out ViewPoolItemUI.Detail[] detailsUp, out ViewPoolItemUI.Detail[] detailsDown, out ViewPoolItemUI.Detail detailPlatform)
    {
        ViewPoolItemUI.Detail NewDetail(Sprite sprite, bool red, params string[] texts)
        {
            // Only the first text turns red, and only when the offer is closed and the row is
            // flagged as unaffordable.
            if (State == EOfferState.Close & red) texts[0] = texts[0].ToRed();

            return new ViewPoolItemUI.Detail(string.Empty, sprite, texts);
        }

        detailsUp = new ViewPoolItemUI.Detail[0];

        detailsDown = new ViewPoolItemUI.Detail[data.resourcesPrices.Count];
        for (int i = 0; i < data.resourcesPrices.Count; i++)
        {
            detailsDown[i] = NewDetail(DataManager.Instance.GetResourceSprite(data.resourcesPrices[i].type), playData.GetResourceValue(data.resourcesPrices[i].type) < data.resourcesPrices[i].amount, $"{data.resourcesPrices[i].amount}");
        }

        var freeDepots = ReworkedTerraformOffer.FreeDepots;
        // Red when an inactive offer needs more depots than are free, or when an active offer has
        // already taken its depot and left the free count negative.
        var colorStringDepots = State != EOfferState.Active && data.depots > freeDepots || State == EOfferState.Active && freeDepots < 0 ? "red" : "white"; // special case if we already spent depot on active offer

        detailPlatform = new ViewPoolItemUI.Detail(string.Empty, DataManager.Instance.GetSpriteFromAtlasUI("platform"), $"<color={colorStringDepots}>{data.depots}</color>");
    }

    public string GetSlotsText(PlayData playData)
    {
        var free = GameInputHandler.Instance.terraformControllerUi.FreeSlots - playData.Transit_TerraformSlotsInUse;
        // Same rule as the depot colour, applied to free terraform slots. The number shown is
        // always 1.
        var colorStringSlots = State != EOfferState.Active && data.depots > free || State == EOfferState.Active && free < 0 ? "red" : "white"; // special case if we already spent depot on active offer
        return $"<color={colorStringSlots}>{1}</color>";
    }

    public override string GetBookOfferText()
    {
        return string.Empty;
    }

    public void GetPatternDetail(out TerraformPattern pattern)
    {
        pattern = data.terraformPattern;
    }

    public bool ContainsTerraformType(List<ETerraformType> terraformTypes) => terraformTypes.Any(p => data.terraformPattern.HasTerraform(p));

    public static int Compare(TransitOfferTerraform a, TransitOfferTerraform b)
    {
        // Sorts by state with higher enum values first, then by lower total value, then by
        // resource types.
        var stateCompare = b.State - a.State;
        if (stateCompare != 0)
            return stateCompare;

        var priceValueA = 0;
        for (int i = 0; i < a.data.resourcesPrices.Count; i++)
        {
            // Money counts at face value. Other resources are multiplied by their trading cost, so
            // 3 units at cost 50 add 150.
            if (a.data.resourcesPrices[i].type == EResourceType.Money)
                priceValueA += a.data.resourcesPrices[i].amount;
            else
                priceValueA += a.data.resourcesPrices[i].amount * DataManager.Instance.GetTradingData(a.data.resourcesPrices[i].type).cost;
        }

        var priceValueB = 0;
        for (int i = 0; i < b.data.resourcesPrices.Count; i++)
        {
            if (b.data.resourcesPrices[i].type == EResourceType.Money)
                priceValueB += b.data.resourcesPrices[i].amount;
            else
                priceValueB += b.data.resourcesPrices[i].amount * DataManager.Instance.GetTradingData(b.data.resourcesPrices[i].type).cost;
        }

        if (priceValueA != priceValueB)
            return priceValueA - priceValueB;

        var typesValueA = 0;
        // Packs each type into 5 bits per position; the shift binds looser than multiplication.
        // Types 2 then 3 give 2 + (3 << 5) = 98.
        for (int i = 0; i < a.data.resourcesPrices.Count; i++)
            typesValueA += ((int)a.data.resourcesPrices[i].type) << 5 * i;

        var typesValueB = 0;
        for (int i = 0; i < b.data.resourcesPrices.Count; i++)
            typesValueB += ((int)b.data.resourcesPrices[i].type) << 5 * i;

        if (typesValueA != typesValueB)
            return typesValueA - typesValueB;

        return 0;
    }
}
