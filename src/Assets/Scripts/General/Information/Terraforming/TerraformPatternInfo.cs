/*
 * Wraps a hand-made terraform pattern asset with its category, complexity, value and selection
 * weight, plus derived fields that RecalculateProperties fills from the pattern. The derived
 * fields depend on each type's price in TerraformInfo and on TerraformPattern's element list and
 * pricing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Unknown Pattern", menuName = "Terraforming/Pattern")]
public class TerraformPatternInfo : ScriptableObject
{
    public ETerraformingCategory type;
    public EComplexity complexity;
    public EValue value;

    public TerraformPattern pattern;

    /// <summary>
    /// 权重
    /// </summary>
    [Range(1, 4)]
    //1（低）2（中）3（高）4（稀有）
    public int probability = 1;

    [Header("Calculated parameters")]
    public ETerraformType mainType;
    public ETerraformType secondaryType;

    public int price;

    public int size;
    public int elementsNum;
    public int mainTypeNum;
    public int uniqueTerraformsNum;
    public int uniqueConditionsNum;

    //计算地形成分
    public void RecalculateProperties(DataManager dataManager, PlayData playData)
    {
        // Sums each type's price per occurrence instead of counting cells, so the main type is the
        // one adding the most cost, e.g. two cells priced 10 beat three cells priced 5.
        Dictionary<ETerraformType, int> counter = new Dictionary<ETerraformType, int>();
        List<ETerraformType> terraforms = pattern.GetTerraformElements();
        foreach (ETerraformType type in terraforms)
        {
            if (type != ETerraformType.None)
            {
                if (counter.ContainsKey(type))
                {
                    counter[type] += dataManager.GetTerraformInfo(type).price;
                }
                else
                {
                    counter.Add(type, dataManager.GetTerraformInfo(type).price);
                }
            }
        }

        var orderedCounter = counter.OrderByDescending(o => o.Value);

        mainType = orderedCounter.ElementAt(0).Key;

        // size counts all cells including None; elementsNum counts only non-empty ones.
        size = terraforms.Count();
        elementsNum = terraforms.Where(e => e != ETerraformType.None).Count();
        mainTypeNum = terraforms.Where(e => e == mainType).Count();
        uniqueTerraformsNum = terraforms.Where(e => !HelperTools.IsCondition(e) && e != ETerraformType.None).Distinct().Count();
        uniqueConditionsNum = terraforms.Where(e => HelperTools.IsCondition(e)).Distinct().Count();

        // A secondary type is set only when the runner-up's total is at least half the top total;
        // otherwise secondaryType keeps whatever value it already had.
        if (orderedCounter.Count() >= 2)
        {
            if (((float)orderedCounter.ElementAt(1).Value / (float)orderedCounter.ElementAt(0).Value) >= 0.5f)
            {
                secondaryType = orderedCounter.ElementAt(1).Key;
            }
        }

        // Priced with a terratech price of 0 for the minimum, and the pricing applies a random
        // factor, so repeated recalculation can store different prices.
        price = pattern.GenerateTerraformPrice(dataManager, playData, 0)[0].amount;
    }


    public int UniqueElementsNum
    {
        get
        {
            // Counts distinct cell values including None, unlike uniqueTerraformsNum.
            List<ETerraformType> elements = new List<ETerraformType>();

            if (pattern.GetTerraformElements() == null)
            {
                return 0;
            }

            foreach (var element in pattern.GetTerraformElements())
            {
                if (!elements.Contains((element)))
                {
                    elements.Add(element);
                }
            }
            return elements.Count();
        }
    }

    public string GetPersistentHashCode()
    {
        // Concatenates each cell's enum integer row by row without separators, e.g. cells valued
        // 1, 0 and 2 give "102".
        string hash = "";
        foreach (var row in pattern.Rows)
        {
            foreach (var type in row.columns)
            {
                hash += ((int)type);
            }
        }
        return hash;
    }
}
