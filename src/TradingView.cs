/*
 * Runs the trading screen: it builds each row, decides which trading factors are active this turn,
 * counts the usable trade platforms and keeps one pending order per resource type. Rows are
 * initialized with their array index as id, and their callbacks report order changes, buys and
 * sells back here by that id. On enable the random generator is temporarily seeded from the save
 * seed and turn number, and the previous generator state is restored afterwards.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Price of one unit plus a mood index used to pick the price's display color.
/// </summary>
public struct TradingPrice
{
    public int Value;
    public int Mood;

    public TradingPrice(int value, int mood)
    {
        this.Value = value;
        this.Mood = mood;
    }
}

/// <summary>
/// A pending trade: units, total price and depots needed for one resource.
/// </summary>
[System.Serializable]
public struct TradingOrder
{
    public EResourceType Type;
    public int Amount;
    public int Price;
    public int Depots;

    public TradingOrder(EResourceType type)
    {
        this.Type = type;
        this.Amount = 0;
        this.Price = 0;
        this.Depots = 0;
    }

    public TradingOrder(EResourceType type, int amount, int price, int depots)
    {
        this.Type = type;
        this.Amount = amount;
        this.Price = price;
        this.Depots = depots;
    }
}

public class TradingView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI tMoneyValue;
    [SerializeField]
    private TextMeshProUGUI tMoneyTitle;
    [SerializeField]
    private TextMeshProUGUI tCapacityBuyValue;
    [SerializeField]
    private TextMeshProUGUI tCapacityBuyTitle;
    [SerializeField]
    private TextMeshProUGUI tCapacitySellValue;
    [SerializeField]
    private TextMeshProUGUI tCapacitySellTitle;
    [SerializeField]
    private TradingRowItem[] tradingRows;
    [SerializeField]
    private Color[] moodColors;

    private List<Building> depotsBuy = new List<Building>();
    private List<Location> depotsInUse = new List<Location>();
    private PlayData playData;
    private TradingPrice[] pricesBuy;
    private TradingPrice[] pricesSell;
    private bool[] factorsValue;
    /// <summary>
    /// Pending orders keyed by resource type.
    /// </summary>
    private Dictionary<EResourceType, TradingOrder> orders = new Dictionary<EResourceType, TradingOrder>();
    private int depotsToAnimateBuy;
    private int totalAvailableDepots;
    private List<Building> depotsSell = new List<Building>();
    private int depotsToAnimateSell;

    private int TotalOrderPrice => orders.Sum(o => o.Value.Price);
    private int TotalOrderDepots => orders.Sum(o => o.Value.Depots);

    public void Init(PlayData playData)
    {
        this.playData = playData;

        for (int i = 0; i < tradingRows.Length; i++)
        {
            tradingRows[i].Init(i, playData, moodColors, OnBuy, OnSell, OnOrderChange);
        }

        pricesBuy = new TradingPrice[tradingRows.Length];
        pricesSell = new TradingPrice[tradingRows.Length];
        // One flag per ETradingFactor value; index i holds the state of (ETradingFactor)i.
        factorsValue = new bool[System.Enum.GetValues(typeof(ETradingFactor)).Length];

        tMoneyTitle.text = LocalizationManager.GetTranslation(EResourceType.Money.ToString().ToUpper());
        tCapacityBuyTitle.text = LocalizationManager.GetTranslation("RESOURCE_IMPORT_CAPACITY");
        tCapacitySellTitle.text = LocalizationManager.GetTranslation("RESOURCE_EXPORT_CAPACITY");
    }

    public void OnNewTurn()
    {
    }

    public void OnEnable()
    {
        // Saves the global random state so seeding here does not change random results elsewhere.
        var state = UnityEngine.Random.state;
        // Seed from the save seed plus the turn number, so reopening the screen in the same turn
        // reproduces the same random values.
        UnityEngine.Random.InitState(playData.header.seed.GetStableHashCode() + playData.header.turnNumber);
        RecalculateFactors();
        RecalculateDepots();
        RecalculateOrders();
        SetRows();
        Refresh();
        RefreshOrderUI();
        UnityEngine.Random.state = state;
    }

    public void OnDisable()
    {
        AnimateBuy();
        AnimateSell();
        SaveOrders();
    }

    private void RecalculateFactors()
    {
        for (int i = 0; i < factorsValue.Length; i++)
        {
            factorsValue[i] = IsActiveFactor((ETradingFactor)i);
        }
    }

    private bool IsActiveFactor(ETradingFactor factor)
    {
        return factor switch
        {
            ETradingFactor.DustStorm => GameManager.Instance.CurrentLevel.IsDustStorm,
            ETradingFactor.Winter => playData.header.turnNumber / 10 % 4 == 3,
            _ => false,
        };
    }

    private void SetRows()
    {
        for (int i = 0; i < tradingRows.Length; i++)
        {
            // Resources with no stored order start from an empty one.
            tradingRows[i].SetPrice(pricesBuy[i], pricesSell[i], factorsValue, orders.TryGetValue(tradingRows[i].ResourceType, out var order) ? order : new TradingOrder(tradingRows[i].ResourceType));
        }
    }

    private void RecalculateDepots()
    {
        // Only constructed, fully enabled trade platforms count as buy depots.
        depotsBuy = playData.Buildings.Where(b => b.BuildingInfo.type == EBuildingType.TradePlatform && b.IsConstructed && b.IsFullyEnabled).ToList();
        depotsToAnimateBuy = 0;
        totalAvailableDepots = depotsBuy.Count;

        depotsSell = new List<Building>();
        depotsToAnimateSell = 0;
    }

    private void RecalculateOrders()
    {
    }

    private void Refresh()
    {
    }

    private void RefreshOrderUI()
    {
    }

    private void OnOrderChange(int id, TradingOrder order)
    {
        // Buy and sell panels of one row share an id, so whichever changed last replaces the order
        // for that resource.
        orders[tradingRows[id].ResourceType] = order;
        RefreshOrderUI();
    }

    private void SaveOrders()
    {
    }

    private void OnBuy(int id, int amount)
    {
    }

    private void AnimateBuy()
    {
    }

    private void OnSell(int id, int amount)
    {
        // Removes the sold units, then credits the sell price times the amount.
        playData.AddResource(tradingRows[id].ResourceType, -amount);
        playData.AddResource(EResourceType.Money, pricesSell[id].Value * amount);
        playData.UpdateData();
        Refresh();
    }

    private void AnimateSell()
    {
    }
}
