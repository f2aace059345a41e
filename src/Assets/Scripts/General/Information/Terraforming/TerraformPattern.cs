/*
 * Stores a rectangular grid of terraform types, one row object per grid row, with None marking
 * empty cells. Generate builds a random pattern: it picks a grid size, places the main type, one
 * secondary type and condition types in distinct cells, then trims empty border rows and columns
 * and rotates so width is at least height. GenerateTerraformPrice turns the non-empty cells into
 * one money amount using each type's TerraformInfo. The rotate and flip helpers convert the rows
 * to a column-first 2D array, transform it and rebuild the rows, while ToMap lays the grid onto
 * world locations with row 0 at the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TerraformPattern
{
    [SerializeField]
    private TerraformPatternRow[] _rows;
    public TerraformPatternRow[] Rows
    {
        get
        {
            return this._rows;
        }
    }

    /// <summary>
    /// dimension.y is the row count and dimension.x the column count; cells start at the enum's
    /// default value.
    /// </summary>
    public TerraformPattern(Vector2Int dimension)
    {
        this._rows = new TerraformPatternRow[dimension.y];
        for (int i = 0; i < this._rows.Length; i++)
        {
            this._rows[i] = new TerraformPatternRow(new ETerraformType[dimension.x]);
        }
    }

    public static TerraformPattern Generate(Vector2Int patternSize, int mainTypeNum, ETerraformType terraformType, ETerraformType[] secondaryTypes, int secondaryTypesNum, bool disableConditionsIfHasSecondaryTypes, int conditionNum, int uniqueConditions)
    {
        List<Vector2Int> sizes = new List<Vector2Int>();
        // patternSize.x works as a lower bound and patternSize.y as an upper bound on the cell
        // count, and the grid must also hold mainTypeNum cells; e.g. patternSize (2,4) with
        // mainTypeNum 3 allows only 1x3 and 2x2.
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 1 && 1 <= patternSize.y) { sizes.Add(new Vector2Int(1, 1)); }
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 2 && 2 <= patternSize.y) { sizes.Add(new Vector2Int(1, 2)); }
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 3 && 3 <= patternSize.y) { sizes.Add(new Vector2Int(1, 3)); }
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 4 && 4 <= patternSize.y) { sizes.Add(new Vector2Int(2, 2)); }
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 6 && 6 <= patternSize.y) { sizes.Add(new Vector2Int(2, 3)); }
        if (Mathf.Max(mainTypeNum, patternSize.x) <= 9 && 9 <= patternSize.y)
        {
            sizes.Add(new Vector2Int(3, 3));
            sizes.Add(new Vector2Int(3, 3)); //more probability for 3x3
        }

        // Each list entry is equally likely, so 3x3, added twice, is picked twice as often as any
        // other size.
        Vector2Int size = sizes[UnityEngine.Random.Range(0, sizes.Count)];

        int elementsNum = size.x * size.y;
        TerraformPattern pattern = new TerraformPattern(size);

        // Every cell starts free and each placement below removes its cell, so no cell is written
        // twice.
        List<Vector2Int> availableLocations = new List<Vector2Int>();
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                availableLocations.Add(new Vector2Int(x, y));
            }
        }
        for (int creationNum = 0; creationNum < mainTypeNum; creationNum++)
        {
            Vector2Int location = availableLocations[UnityEngine.Random.Range(0, availableLocations.Count)];
            availableLocations.Remove(location);
            pattern.SetTile(terraformType, location);
        }

        // Secondary cells are capped by the cells left after the main type; one secondary type is
        // chosen for all of them, or None when no types are given, which leaves those cells
        // counted as empty.
        int actualSecondaryTypeNum = Mathf.Min(elementsNum - mainTypeNum, secondaryTypesNum);
        ETerraformType secondaryType = secondaryTypes == null || secondaryTypes.Length == 0 ? ETerraformType.None : secondaryTypes[UnityEngine.Random.Range(0, secondaryTypes.Length)];
        for (int creationNum = 0; creationNum < actualSecondaryTypeNum; creationNum++)
        {
            Vector2Int location = availableLocations[UnityEngine.Random.Range(0, availableLocations.Count)];
            availableLocations.Remove(location);
            pattern.SetTile(secondaryType, location);
        }

        // Conditions fill only what remains after main and secondary cells, e.g. a 2x3 grid with 3
        // main and 2 secondary cells leaves room for 1 condition.
        int actualConditionsNum = Mathf.Min(elementsNum - mainTypeNum - actualSecondaryTypeNum, conditionNum);
        //Do not add conditions if have secondary
        if (disableConditionsIfHasSecondaryTypes && actualSecondaryTypeNum > 0)
        {
            actualConditionsNum = 0;
        }

        if (actualConditionsNum > 0)
        {
            List<ETerraformType> conditionTypes = new List<ETerraformType>(new[] { ETerraformType.HasCanyon, ETerraformType.HasFlat, ETerraformType.HasMountain });

            // Randomly drops types until uniqueConditions of the three remain; a value of 3 or
            // more keeps all three.
            int toRemove = conditionTypes.Count - uniqueConditions;
            for (int i = 0; i < toRemove; i++)
            {
                conditionTypes.RemoveAt(UnityEngine.Random.Range(0, conditionTypes.Count));
            }

            for (int creationNum = 0; creationNum < actualConditionsNum; creationNum++)
            {
                Vector2Int location = availableLocations[UnityEngine.Random.Range(0, availableLocations.Count)];
                availableLocations.Remove(location);
                // Each condition cell draws independently from the kept types, so fewer distinct
                // types may appear than were kept.
                pattern.SetTile(conditionTypes[UnityEngine.Random.Range(0, conditionTypes.Count)], location);
            }
        }

        // Trimming comes before the orientation check so the rotation sees the final width and
        // height.
        pattern.Shrink();
        if (pattern.Height > pattern.Width)
        {
            pattern.RotateTerraform(true);
        }
        return pattern;
    }

    /// <summary>
    /// Location x is the column and y the row.
    /// </summary>
    private void SetTile(ETerraformType terraformType, Vector2Int location)
    {
        _rows[location.y].columns[location.x] = terraformType;
    }

    /// <summary>
    /// Repeats until a full pass removes nothing, since erasing one border can expose another empty
    /// one; e.g. a 3x3 grid with only the centre set ends as 1x1.
    /// </summary>
    private void Shrink()
    {
        bool loopAgain = true;
        while (loopAgain)
        {
            loopAgain = false;

            if (TryEraseRow(0))
            {
                loopAgain = true;
            }

            if (TryEraseRow(Height - 1))
            {
                loopAgain = true;
            }

            if (TryEraseColumn(0))
            {
                loopAgain = true;
            }

            if (TryEraseColumn(Width - 1))
            {
                loopAgain = true;
            }
        }
    }

    /// <summary>
    /// Tryes the erase row.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <returns>True if erased</returns>
    private bool TryEraseRow(int index)
    {
        // The row's IsEmpty decides; the array is rebuilt one shorter with the other rows kept in
        // order.
        if (this._rows[index].IsEmpty)
        {
            TerraformPatternRow[] temp = new TerraformPatternRow[this._rows.Length - 1];

            int targetRow = 0;
            for (int r = 0; r < this._rows.Length; r++)
            {
                if (r != index)
                {
                    temp[targetRow] = this._rows[r];
                    targetRow++;
                }
            }
            this._rows = temp;
            return true;
        }
        return false;
    }
    private bool TryEraseColumn(int index)
    {
        // A column counts as empty only if every row has None at that index.
        bool isEmpty = true;
        foreach (var row in _rows)
        {
            if (row.columns[index] != ETerraformType.None)
            {
                isEmpty = false;
                break;
            }
        }

        if (isEmpty)
        {
            foreach (var item in _rows)
            {
                item.RemoveColumn(index);
            }

            return true;
        }

        return false;
    }

    public List<Transit.TerraformOffer.ResourceAmount> GenerateTerraformPrice(DataManager dataManager, PlayData playData, int terratechPrice)
    {
        // Only non-empty cells are priced; the list is consumed as each type is applied.
        List<ETerraformType> conditions = new List<ETerraformType>(GetTerraformElements().Where(e => e != ETerraformType.None));

        int totalElementsNum = conditions.Count();
        // Variety counts distinct non-condition types, while condition cells still add to the size
        // count.
        int uniqueTypesNum = conditions.Where(e => !HelperTools.IsCondition(e)).Distinct().Count();

        float price = 0;

        // Pass one adds the flat price of every type without a multiplier; the loops run backwards
        // so RemoveAt does not skip entries.
        for (int i = conditions.Count() - 1; i >= 0; i--)
        {
            TerraformInfo info = dataManager.GetTerraformInfo(conditions[i]);
            if (!info.HasModifier)
            {
                price += info.price;
                conditions.RemoveAt(i);
            }
        }

        // Pass two sums the flat prices of the multiplier types and adds them only if that sum
        // beats the flat total; e.g. a flat 10 against 5 keeps those types for pass three, while
        // with no flat types a 5 is added and those types then skip multiplication.
        float priceByElementPrices = 0;
        for (int i = conditions.Count() - 1; i >= 0; i--)
        {
            TerraformInfo info = dataManager.GetTerraformInfo(conditions[i]);
            if (info.HasPrice)
            {
                priceByElementPrices += info.price;
            }
        }

        if (priceByElementPrices > price) //Using elements with biggest price in terraform
        {
            for (int i = conditions.Count() - 1; i >= 0; i--)
            {
                TerraformInfo info = dataManager.GetTerraformInfo(conditions[i]);
                if (info.HasPrice)
                {
                    price += info.price;
                    conditions.RemoveAt(i);
                }
            }
        }

        // Pass three multiplies by each remaining multiplier in turn, e.g. a total of 10 with a
        // 1.5 modifier becomes 15.
        for (int i = conditions.Count() - 1; i >= 0; i--)
        {
            TerraformInfo info = dataManager.GetTerraformInfo(conditions[i]);
            if (info.HasModifier)
            {
                price *= info.priceModifier;
                conditions.RemoveAt(i);
            }
        }

        //After calculations
        price *= Config.TERRAFORMING_SIZE_MODIFIERS[totalElementsNum - 1];
        // Both modifier tables are indexed by count minus one, so at least one element and one
        // non-condition type are needed, and each count must lie within its table.
        price *= Config.TERRAFORMING_VARIETY_MODIFIERS[uniqueTypesNum - 1];

        //- min price
        price = Mathf.Max(Config.TerraformingMinPrice(terratechPrice), price);

        // This random factor from 0.8 to 1.2 comes after the minimum is applied, so two calls on
        // the same pattern usually differ.
        price *= UnityEngine.Random.Range(0.8f, 1.2f);

        // Colony inflation for the current real population scales the price before it is truncated
        // to int and rounded with RoundSmart.
        int finalPrice = HelperTools.RoundSmart((int)(price * playData.scenarioData.colonyInfo.GetCurrentTerraformPriceInflation(playData.RealPopulation)), 1);

        List<Transit.TerraformOffer.ResourceAmount> result = new List<Transit.TerraformOffer.ResourceAmount>();
        // The result holds a single Money entry.
        result.Add(new Transit.TerraformOffer.ResourceAmount(EResourceType.Money, finalPrice));
        return result;
    }

    //Utilities
    public int Height => Rows.Length;
    public int Width
    {
        get
        {
            if (Rows.Length == 0)
            {
                return 0;
            }
            // Takes row 0's length as the width of every row.
            return Rows[0].columns.Length;
        }
    }
    public Location Size => new Location(Width, Height, 0);
    public ETerraformType GetTerraform(int rowIndex, int columnIndex)
    {
        return Rows[rowIndex].columns[columnIndex];
    }
    /// <summary>
    /// Alias of GetTerraform with the same row-then-column argument order.
    /// </summary>
    public ETerraformType GetTerraformElement(int rowIndex, int columnIndex)
    {
        return GetTerraform(rowIndex, columnIndex);
    }
    /// <summary>
    /// Flattens row by row, None cells included.
    /// </summary>
    public List<ETerraformType> GetTerraformElements()
    {
        List<ETerraformType> elementsList = new List<ETerraformType>();
        foreach (var row in Rows)
        {
            elementsList.AddRange(row.columns);
        }
        return elementsList;
    }
    /// <summary>
    /// Replaces the rows with new ones; width and height swap.
    /// </summary>
    public void RotateTerraform(bool clockwise)
    {
        ETerraformType[,] array = ToArray(this);
        if (clockwise)
        {
            array = HelperTools.RotateMatrixClockwise(array);
        }
        else
        {
            array = HelperTools.RotateMatrixCounterClockwise(array);
        }
        this._rows = ToPattern(array);
    }
    public bool TryFlipTerraform(bool horizontal)
    {
        // Flipping along an axis with a single cell would change nothing, so it returns false and
        // leaves the rows untouched.
        if ((horizontal && Width <= 1) || (!horizontal && Height <= 1))
        {
            return false;
        }

        ETerraformType[,] array = ToArray(this);
        if (horizontal)
        {
            array = HelperTools.FlipMatrixHorizontally(array);
        }
        else
        {
            array = HelperTools.FlipMatrixVertically(array);
        }
        this._rows = ToPattern(array);
        return true;
    }

    private static ETerraformType[,] ToArray(TerraformPattern pattern)
    {
        int height = pattern.Height;
        int width = pattern.Width;
        // The array is indexed [column, row], so GetLength(0) is the width; ToPattern reads it
        // back the same way.
        ETerraformType[,] result = new ETerraformType[width, height];
        for (int r = 0; r < height; r++)
        {
            for (int c = 0; c < width; c++)
            {
                result[c, r] = pattern.GetTerraformElement(r, c);
            }
        }
        return result;
    }
    private static TerraformPatternRow[] ToPattern(ETerraformType[,] array)
    {
        TerraformPatternRow[] result = new TerraformPatternRow[array.GetLength(1)];

        for (int r = 0; r < array.GetLength(1); r++)
        {
            result[r] = new TerraformPatternRow(array.GetLength(0));
            for (int c = 0; c < array.GetLength(0); c++)
            {
                result[r].columns[c] = array[c, r];
            }
        }

        return result;
    }

    public Dictionary<Location, ETerraformType> ToMap(Location startLocation)
    {
        Dictionary<Location, ETerraformType> map = new Dictionary<Location, ETerraformType>();
        for (int r = 0; r < Height; r++)
        {
            for (int c = 0; c < Width; c++)
            {
                // Row 0 lands at the highest y, so rows run top to bottom while y grows upward;
                // e.g. with Height 2, row 0 goes to startLocation.y + 1 and row 1 to
                // startLocation.y. None cells are included.
                map.Add(new Location(startLocation.x + c, startLocation.y + (Height - 1 - r), startLocation.z), GetTerraformElement(r, c));
            }
        }
        return map;
    }

    public bool HasTerraform(ETerraformType eTerraformType)
    {
        foreach (var row in Rows)
        {
            foreach (var type in row.columns)
            {
                if (type == eTerraformType)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
