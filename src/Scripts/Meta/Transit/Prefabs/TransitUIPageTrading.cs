/*
 * Trading page that filters its existing offer items by resource type. Each type gets a pooled
 * toggle in one group next to an 'all' toggle. Turning a toggle on shows or hides the items
 * already in offersUI rather than rebuilding them. SortOffers orders offersUI with
 * TransitOfferTrading.Compare and moves the item transforms to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TransitUIPageTrading : TransitUIPage
{
    [SerializeField] private ETradingType tradingType;

    /// <summary>
    /// The toggle at index i in filters maps to filter_types[i].
    /// </summary>
    private readonly EResourceType[] filter_types = {
            EResourceType.Metal, EResourceType.Glass, EResourceType.Electronics,
            EResourceType.Food, EResourceType.Energy, EResourceType.Water, EResourceType.Spices, EResourceType.TerraTech};

    [SerializeField] private RectTransform rtFilters;
    [SerializeField] private ToggleGroup filterGroup;
    [SerializeField] private ViewPoolToggleUI filterAll;

    private List<ViewPoolToggleUI> filters = new List<ViewPoolToggleUI>();

    #region INIT
    public override void Init(PlayData playData, UnityAction onAction)
    {
        base.Init(playData, onAction);

        SetFilters();
        filterAll.SetToggle(true);
    }

    private void SetFilters()
    {
        filterAll.InitToggle(new ViewPoolToggleUI.DetailToggle(-1, filterGroup, OnFilter),
            false, true);

        string poolID = "TransitFilter";
        for (int i = 0; i < filter_types.Length; i++)
        {
            var filter = Pool.Get<ViewPoolToggleUI>(poolID);
            filter.Init(new ViewPoolItemUI.Detail(poolID, DataManager.Instance.GetResourceSprite(filter_types[i])),
                rtFilters, true);
            filter.InitToggle(new ViewPoolToggleUI.DetailToggle(i, filterGroup, OnFilter),
                false, true);

            filters.Add(filter);
        }
    }

    private void OnFilter(int id, bool on)
    {
        // Only the toggle turning on refilters; the one turning off in the same group is ignored.
        if (on)
            FilterRefresh();
    }

    private void FilterRefresh()
    {
        // Get toggled filters
        List<EResourceType> resourceTypes = new List<EResourceType>();
        for (int i = 0; i < filters.Count; i++)
        {
            if (filters[i].IsOn)
                resourceTypes.Add(filter_types[i]);
        }

        // Show all if nothing is toggled
        if (resourceTypes.Count == 0 || resourceTypes.Count == filter_types.Length)
        {
            // With no type on, or all eight types on, every offer item is shown.
            for (int i = 0; i < offersUI.Count; i++)
            {
                offersUI[i].Show(true);
            }
            return;
        }

        for (int i = 0; i < offersUI.Count; i++)
        {
            // Show offers only with toggled filters
            offersUI[i].Show(((TransitOfferTrading)(object)offersUI[i].Offer).ContainsResource(resourceTypes));
        }
    }
    #endregion

    #region PRIVATE METHODS
    protected override void SortOffers()
    {
        offersUI.Sort((a, b) => TransitOfferTrading.Compare((TransitOfferTrading)(object)a.Offer, (TransitOfferTrading)(object)b.Offer));

        for (int i = 0; i < offersUI.Count; i++)
        {
            // Moving each item to the last sibling in sorted order makes the hierarchy order, and
            // so the layout order, follow the sorted list.
            offersUI[i].transform.SetAsLastSibling();
        }
    }
    #endregion
}
