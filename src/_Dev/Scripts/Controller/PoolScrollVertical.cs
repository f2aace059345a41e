/*
 * Virtualizes a vertical ScrollRect: only a few pooled items exist, and the layout group's top and
 * bottom padding stand in for the items that are off screen. Init sizes the pool and the total
 * height. OnScroll then runs on each scroll change, picks the first shown index and sets the
 * padding. Pooled items are refilled through itemSetter only when the owner calls
 * TryLateUpdateRefresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[Serializable]
public class PoolScrollVertical<T> where T: Component
{
    [SerializeField] ScrollRect scroll;
    [SerializeField] VerticalLayoutGroup grid;

    [SerializeField] PoolList<T> itemsList;

    bool selfInited;
    /// <summary>
    /// Padding from the editor, captured once so OnScroll can add it back without compounding.
    /// </summary>
    Vector2Int selfVPadding;

    Action<int, T> itemSetter;
    Func<int, int> itemHeight;

    int itemsTotal;
    int itemsCount;
    int sizeTotal;

    int itemMinHeight;

    int lastIndexShow;
    bool sheduleRefresh;

    void SelfInit()
    {
        if (selfInited)
        {
            return;
        }

        selfInited= true;
        selfVPadding = new Vector2Int(grid.padding.top, grid.padding.bottom);
    }

    public void Init(int itemsTotal, int itemMinHeight, Action<int, T> itemSetter, Func<int, int> itemHeight)
    {
        SelfInit();

        this.itemSetter = itemSetter;
        this.itemHeight = itemHeight;
        this.itemMinHeight = itemMinHeight;

        // Enough items to cover the viewport at minimum height, plus two; e.g. 500 high, 90 min
        // and 10 spacing give 2 + 5 = 7.
        int meanItemsCountShow = 2 + Mathf.CeilToInt(scroll.transform.ToRect().rect.height / (itemMinHeight + grid.spacing));
        int itemsCount = Mathf.Min(meanItemsCountShow, itemsTotal);

        itemsList.Normalize(itemsCount);

        this.itemsTotal = itemsTotal;
        this.itemsCount = itemsCount;

        for (int i = 0; i < itemsList.Count; i++)
        {
            itemSetter(i, itemsList[i]);
        }

        float sizeTotal = 0;
        for (int i = 0; i < itemsTotal; i++)
        {
            sizeTotal += itemHeight(i);
        }
        sizeTotal += grid.spacing * Mathf.Max(itemsTotal - 1, 0);
        this.sizeTotal = Mathf.RoundToInt(sizeTotal);

        scroll.onValueChanged.AddListener(OnScroll);
        OnScroll(Vector2Int.zero);
    }

    int SizeShowMin()
    {
        // Height the pool spans if every item had the minimum height; 7 items of 90 with 10
        // spacing give 690.
        return Mathf.RoundToInt(itemsCount * (itemMinHeight + grid.spacing) - grid.spacing);
    }

    /// <summary>
    /// Height of the trailing items, summed from the end until it reaches SizeShowMin; OnScroll
    /// uses it to keep the first shown index from passing the list's tail.
    /// </summary>
    int SizeShowFromLast()
    {
        float size = 0;
        for (int i = itemsTotal - 1; i >= 0; i--)
        {
            int height = itemHeight(i);

            size += height;
            if (i < itemsTotal - 1)
            {
                size += grid.spacing;
            }
            if (size >= SizeShowMin())
            {
                break;
            }
        }

        return Mathf.RoundToInt(size);
    }

    public VerticalLayoutGroup Grid => grid;

    public IEnumerable<T> ItemsAll => itemsList.All;

    public void Refresh()
    {
        for (int i = 0; i < itemsList.Count; i++)
        {
            itemSetter(i + lastIndexShow, itemsList[i]);
        }
    }

    public void TryLateUpdateRefresh()
    {
        if (!sheduleRefresh)
        {
            return;
        }

        sheduleRefresh = false;
        Refresh();
    }

    private void OnScroll(Vector2 pos)
    {
        if (itemsTotal == 0)
        {
            return;
        }

        float scrollY = grid.transform.ToRect().anchoredPosition.y;

        float firstItemSize = 0;
        if (itemsTotal > 0)
        {
            firstItemSize = itemHeight(0) + grid.spacing;
        }

        // Subtracting the first item keeps one extra item above the view, and the cap keeps the
        // window from running past the end. E.g. 20 items of 100 with 10 spacing and scrollY 550
        // give 440, and the loop stops at index 4 with 440 above it.
        float scrollYFix = Mathf.Min(scrollY - firstItemSize, sizeTotal - SizeShowFromLast()); 

        int index = 0;
        int i;
        float sizeShow = 0;

        for (i = 0; i < itemsTotal - itemsCount + 1; i++)
        {
            int height = itemHeight(i);
            if (sizeShow + height > scrollYFix || i == itemsTotal - itemsCount)
            {
                index = i;
                break;
            }

            sizeShow += height;
            if (i < itemsTotal - 1)
            {
                sizeShow += grid.spacing;
            }
        }

        int sizeShowMin = SizeShowMin();

        float height0 = 0;
        for (int j = Mathf.Min(i + itemsCount, itemsTotal); i < j; i++)
        {
            int height = itemHeight(i);

            height0 += height;
            if (i < itemsTotal - 1)
            {
                height0 += grid.spacing;
            }
        }

        // Top padding fills the space of the skipped items; bottom padding fills what is left of
        // sizeTotal below the shown items and is never negative.
        grid.padding.top = Mathf.RoundToInt(sizeShow) + selfVPadding.x;
        grid.padding.bottom = Mathf.Max(0, sizeTotal - grid.padding.top - Mathf.RoundToInt(height0) + Mathf.RoundToInt(grid.spacing)) + selfVPadding.y;

        // Marks the layout for rebuild so the layout group applies the new padding.
        LayoutRebuilder.MarkLayoutForRebuild(grid.transform.ToRect());

        TryUpdateGridItems(index);
    }

    void TryUpdateGridItems(int indexShow)
    {
        // Pooled items are shifted once in the scroll direction; their data is set later by
        // Refresh, through the scheduled flag.
        if (lastIndexShow < indexShow)
        {
            itemsList.FirstToLast();
        }
        else if (lastIndexShow > indexShow)
        {
            itemsList.LastToFirst();
        }

        lastIndexShow = indexShow;
        sheduleRefresh = true;
    }
}
