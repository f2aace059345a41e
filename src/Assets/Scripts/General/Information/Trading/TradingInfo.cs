/*
 * Holds trading data for one resource: a base sell cost bound to a sheet's price column,
 * per-building trade capacities, and five price ranges each for buying and selling, with a mood
 * band for each side. GenerateRanges derives the ranges and bands from cost, either on demand from
 * the inspector's context menu or on every validation when autoUpdateRanges is set. GetMoodValue
 * scores a price against the mood band and GetMoodFromPriceRanges scores it against the ranges.
 */
using SIDGIN.GoogleSheets;
using UnityEngine;

[GoogleSheet("BalanceTable")]
[CreateAssetMenu(fileName = "TradingInfo", menuName = "Data/TradingInfo")]
public class TradingInfo : ScriptableObject, IIdentified
{
    [GoogleSheetParam("resource")]
    public EResourceType resourceType;

    [Tooltip("Base cost for trading (Sell)")]
    [GoogleSheetParam("price")]
    public int cost;

    public bool autoUpdateRanges = false;

    [Tooltip("Round final price by this value")]
    public int rounding = 1;

    [Tooltip("Minimum difference in [rounding] between Sell & Buy")]
    public int delta;

    [Tooltip("Extarnal factors that affect trade mood")]
    public TradingFactor[] factors;

    [System.Serializable]
    public struct TradingFactor
    {
        public ETradingFactor type;
        public int value;
    }

    public Vector2Int[] rangesBuy;
    [Tooltip("Index for moodRange")]
    [Range(0, 4)]
    public int normalRangeIndex = 2;
    [Tooltip("Less then X = green, more then Y = red")]
    public Vector2Int moodRangesBuy;

    /// <summary>
    /// Buy
    /// </summary>
    [Header("Buy")]
    [Tooltip("Buying capacity per one building")]
    public int amountPerBuy = 50;

    public Vector2Int[] rangesSell;
    [Tooltip("Less then X = red, more then Y = green")]
    public Vector2Int moodRangesSell;

    /// <summary>
    /// Sell
    /// </summary>
    [Header("Sell")]
    [Tooltip("Selling capacity per one building")]
    public int amountPerSell = 50;

    /// <summary>
    /// Uses the resource type's enum value as the identifier.
    /// </summary>
    public int GetId()
    {
        return (int)resourceType;
    }

    public string Title
    {
        get
        {
            return HelperTools.Localize("TITLE_" + resourceType.ToString().ToUpper(), ELocalizationCategory.Resources);
        }
    }

    public string Description
    {
        get
        {
            return HelperTools.Localize("DESCRIPTION_" + resourceType.ToString().ToUpper(), ELocalizationCategory.Resources);
        }
    }

    [ContextMenu("Generate ranges data")]
    void GenerateRanges()
    {
        // With cost 100, buy ranges are 66-80, 80-100, 100-125, 125-200 and 200-300, and sell
        // ranges 33-50, 50-80, 80-100, 100-125 and 125-150; fractional results are truncated
        // toward zero.
        rangesBuy = new Vector2Int[] {
            new Vector2Int((int)(0.66f * cost), (int)(0.8f * cost)),
            new Vector2Int((int)(0.8f * cost), (int)(1f * cost)),
            new Vector2Int((int)(1f * cost), (int)(1.25f * cost)),
            new Vector2Int((int)(1.25f * cost), (int)(2f * cost)),
            new Vector2Int((int)(2 * cost), (int)(3 * cost))
        };

        // The band runs from the middle of range 1 to the middle of range 3; for cost 100 that is
        // (90, 162) after integer division.
        moodRangesBuy = new Vector2Int((rangesBuy[1].x + rangesBuy[1].y) / 2, (rangesBuy[3].x + rangesBuy[3].y) / 2);

        rangesSell = new Vector2Int[] {
            new Vector2Int((int)(0.33f * cost), (int)(0.5f * cost)),
            new Vector2Int((int)(0.5f * cost), (int)(0.8f * cost)),
            new Vector2Int((int)(0.8f * cost), (int)(1f * cost)),
            new Vector2Int((int)(1f * cost), (int)(1.25f * cost)),
            new Vector2Int((int)(1.25f * cost), (int)(1.5f * cost))
        };

        // For cost 100 the sell band is (65, 112).
        moodRangesSell = new Vector2Int((rangesSell[1].x + rangesSell[1].y) / 2, (rangesSell[3].x + rangesSell[3].y) / 2);
    }

    /// <summary>
    /// Unity calls this when the asset is edited in the inspector, so with autoUpdateRanges set,
    /// hand-edited ranges are overwritten from cost.
    /// </summary>
    public void OnValidate()
    {
        if (autoUpdateRanges)
        {
            GenerateRanges();
        }
    }

    public int AmountPerCapacity(bool buy)
    {
        int result = buy ? amountPerBuy : amountPerSell;
        // With the Logistician specialist active, capacity is scaled by its value2 and rounded,
        // e.g. 50 with 1.5 gives 75; without a GameManager the base value is returned.
        if (GameManager.Instance != null && GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Logistician))
        {
            //logistician specialist buildings multiple 
            result = Mathf.RoundToInt((float)result * GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Logistician).value2);
        }
        return result;
    }

    public Vector2Int[] Ranges(bool buy)
    {
        if (buy)
        {
            return rangesBuy;
        }
        else
        {
            return rangesSell;
        }
    }

    public Vector2Int MoodRanges(bool buy)
    {
        if (buy)
        {
            return moodRangesBuy;
        }
        else
        {
            return moodRangesSell;
        }
    }

    /// <summary>
    /// Buying below the band returns 1 and above it -1, selling is mirrored, and prices inside or
    /// on the band edges return 0; e.g. for cost 100, buying at 85 returns 1.
    /// </summary>
    public int GetMoodValue(bool buy, int price)
    {
        Vector2Int mood = MoodRanges(buy);
        if (price < mood.x)
        {
            return buy ? 1 : -1;
        }
        else if (price > mood.y)
        {
            return !buy ? 1 : -1;
        }
        return 0;
    }

    /// <summary>
    /// Needs at least five ranges. Buying compares with strict greater-than against lower bounds,
    /// so for cost 100 a buy price of exactly 125 scores 0 while 126 scores -1; selling uses
    /// greater-or-equal, so a sell price of 100 scores 1.
    /// </summary>
    public int GetMoodFromPriceRanges(bool buy, int price)
    {
        int index;
        if (buy)
        {
            if (price > rangesBuy[4].x)
            {
                index = -2;
            }
            else if (price > rangesBuy[3].x)
            {
                index = -1;
            }
            else if (price > rangesBuy[2].x)
            {
                index = 0;
            }
            else if (price > rangesBuy[1].x)
            {
                index = 1;
            }
            else //low Price
            {
                index = 2;
            }
        }
        else //Sell
        {
            if (price >= rangesSell[4].x)
            {
                index = 2;
            }
            else if (price >= rangesSell[3].x)
            {
                index = 1;
            }
            else if (price >= rangesSell[2].x)
            {
                index = 0;
            }
            else if (price >= rangesSell[1].x)
            {
                index = -1;
            }
            else // low price
            {
                index = -2;
            }
        }
        return index;
    }
}
