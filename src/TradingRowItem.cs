/*
 * Displays one resource row of the trading screen: its icon, name and stock line, plus a buy panel
 * and a sell panel that share the row's id. SetPrice pushes the buy and sell prices and the row's
 * order into the two panels, and Refresh turns the player's data and the available depot counts
 * into the three caps each panel enforces.
 */
using I2.Loc;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TradingRowItem : MonoBehaviour
{
    [SerializeField]
    private EResourceType resourceType;
    [SerializeField]
    private Image resourceImage;
    [SerializeField]
    private TextMeshProUGUI resourceAmount;
    [SerializeField]
    private TextMeshProUGUI resourceName;
    [SerializeField]
    private TradingBlockItem buy;
    [SerializeField]
    private TradingBlockItem sell;

    private PlayData playData;
    private TradingPrice priceBuy;
    private TradingPrice priceSell;

    public EResourceType ResourceType => resourceType;
    public TradingBlockItem Buy => buy;
    public int Id { get; private set; }

    public void Init(int id, PlayData playData, Color[] moodColors, UnityEngine.Events.UnityAction<int, int> onBuy, UnityEngine.Events.UnityAction<int, int> onSell,
        UnityEngine.Events.UnityAction<int, TradingOrder> onValueChange)
    {
        Id = id;
        this.playData = playData;
        // Both panels get the same id; the bool picks buy (true) or sell (false) behavior.
        buy.Init(Id, true, resourceType, playData, moodColors, onBuy, onValueChange);
        sell.Init(Id, false, resourceType, playData, moodColors, onSell, onValueChange);

        resourceImage.sprite = DataManager.Instance.GetResourceSprite(resourceType);
        resourceName.text = LocalizationManager.GetTranslation(resourceType.ToString().ToUpper());
    }

    public void SetPrice(TradingPrice priceBuy, TradingPrice priceSell, bool[] factorsValue, TradingOrder order)
    {
        this.priceBuy = priceBuy;
        this.priceSell = priceSell;

        // Both panels start from the same stored order.
        buy.Set(priceBuy, factorsValue, order);
        sell.Set(priceSell, factorsValue, order);
    }

    public void Refresh(int depotsForBuy, int depotsForSell)
    {
        RefreshResourceAmount();

        // Buy caps: depots times units per buy depot, money divided by buy price with integer
        // division (250 money at price 30 allows 8), and free storage space.
        buy.Refresh(depotsForBuy * DataManager.Instance.GetTradingData(resourceType).amountPerBuy,
            playData.GetResourceValue(EResourceType.Money) / priceBuy.Value,
            playData.GetResourceStorage(resourceType) - playData.GetResourceValue(resourceType));

        // Sell caps: depots times units per sell depot, no money limit, and the units currently
        // held.
        sell.Refresh(depotsForSell * DataManager.Instance.GetTradingData(resourceType).amountPerSell,
            int.MaxValue,
            playData.GetResourceValue(resourceType));
    }

    private void RefreshResourceAmount()
    {
        // These two resources show only the held count, with no storage or income.
        if (resourceType == EResourceType.TerraTech || resourceType == EResourceType.Spices)
        {
            resourceAmount.text = playData.GetResourceValue(resourceType).ToString();
        }
        else
        {
            var amount = playData.GetResourceValue(resourceType).ToString();
            var storage = " / " + playData.GetResourceStorage(resourceType).ToString();

            var income = playData.GetIncome(resourceType);
            var incomeColor = income > 0 ? "green" : income == 0 ? "white" : "red";
            // Negative income already prints its minus sign, so only zero and positive values get
            // a "+".
            var incomeSign = income >= 0 ? "+" : "";
            // Invariant culture keeps the number's format independent of the device locale.
            var move = string.Format(CultureInfo.InvariantCulture, " <color={0}><size=80%>{1}{2}</size></color>", incomeColor, incomeSign, income);
            resourceAmount.text = amount + storage + move;
        }
    }
}
