/*
 * Lists the open terraform offers in a pooled vertical scroll that can be filtered by terraform
 * type. Refresh rebuilds offersAll from the open offers and sorts it. RefreshUI then updates each
 * offer's state and reruns the filter, which copies the matching offers into offersActive and
 * re-initialises the scroll from that list. Rows are bound by index through GetActiveOffer, and
 * each row's height comes from its offer's pattern height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TransitUIPageTerraform : TransitUIPage
{
    /// <summary>
    /// The toggle at index i in filters stands for filter_types[i]; the 'all' toggle uses id -1 and
    /// is not in filters.
    /// </summary>
    private readonly ETerraformType[] filter_types = {
            ETerraformType.Curse, ETerraformType.Explosion, ETerraformType.Fire,
            ETerraformType.Mineral, ETerraformType.Mountain, ETerraformType.Steam, ETerraformType.Water };

    [SerializeField] private RectTransform rtFilters;
    [SerializeField] private ToggleGroup filterGroup;
    [SerializeField] private ViewPoolToggleUI filterAll;

    private List<ViewPoolToggleUI> filters = new List<ViewPoolToggleUI>();

    protected List<TransitOfferTerraform> offersAll = new List<TransitOfferTerraform>();
    protected List<TransitOfferTerraform> offersActive = new List<TransitOfferTerraform>();

    #region INIT
    public override void Init(PlayData playData, UnityAction onAction)
    {
        base.Init(playData, onAction);

        SetFilters();
        // The page starts with 'all' selected, so no type toggle is on and FilterRefresh treats
        // the list as unfiltered.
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
            filter.Init(new ViewPoolItemUI.Detail(poolID, DataManager.Instance.GetTerraformInfo(filter_types[i]).icon),
                rtFilters, true);
            filter.InitToggle(new ViewPoolToggleUI.DetailToggle(i, filterGroup, OnFilter),
                false, true);

            filters.Add(filter);
        }
    }

    private void OnFilter(int id, bool on)
    {
        // Only the toggle that turns on triggers a refilter, so one selection change in the group
        // filters once.
        if (on)
            FilterRefresh();
    }

    private void FilterRefresh()
    {
        // Get toggled filters
        List<ETerraformType> terraformTypes = new List<ETerraformType>();
        for (int i = 0; i < filters.Count; i++)
        {
            if (filters[i].IsOn)
                terraformTypes.Add(filter_types[i]);
        }

        // Show all if nothing is toggled
        if (terraformTypes.Count == 0 || terraformTypes.Count == filter_types.Length)
        {
            offersActive.Clear();
            offersActive.AddRange(offersAll);
        }
        else
        {
            offersActive.Clear();
            for (int i = 0; i < offersAll.Count; i++)
            {
                if (offersAll[i].ContainsTerraformType(terraformTypes))
                {
                    offersActive.Add(offersAll[i]);
                }
            }
        }

        // The scroll is re-initialised because offersActive may now hold a different number of
        // offers.
        InitPoolScroll();
    }
    #endregion

    #region PUBLIC METHODS
    public override void Refresh()
    {
        base.Refresh();
        // The static free-depot count is set first and counts only depots without shuttles
        // (withShuttle false).
        ReworkedTerraformOffer.FreeDepots = playData.Transit_DepotsFree(withShuttle: false);

        List<TransitOfferTerraform> curOffers = Transit.TerraformOpenOffers
            .Select((o) => new TransitOfferTerraform(o, playData)).ToList();

        curOffers.Sort(TransitOfferTerraform.Compare);

        this.offersAll = curOffers;
        RefreshUI();
    }

    public void RefreshUI()
    {
        RefreshStates();
        FilterRefresh();
    }
    #endregion

    #region PRIVATE METHODS
    private void LateUpdate()
    {
        poolScroll.TryLateUpdateRefresh();
    }

    protected override void RefreshStates()
    {
        ReworkedTerraformOffer.FreeDepots = playData.Transit_DepotsFree(withShuttle: false);

        foreach (TransitOfferTerraform offerData in offersAll)
        {
            offerData.RefreshState(playData);
        }

        poolScroll.Refresh();
    }

    protected void InitPoolScroll()
    {
        poolScroll.Init(offersActive.Count, 74, (i, item) =>
        {
            item.Init(playData, GetActiveOffer(i), rtContent, OnAction);
        }, GetOfferHeight);
    }

    private TransitOfferTerraform GetActiveOffer(int index)
    {
        if (offersActive.Count == 0)
            return null;
        // An index out of range falls back to the first offer instead of throwing.
        if (index < 0 || index >= offersActive.Count)
            return offersActive[0];

        return offersActive[index];
    }

    int GetOfferHeight(int i)
    {
        int min = 74;
        int delta = 32;

        TransitOfferTerraform offer = GetActiveOffer(i);
        // Each pattern row after the first adds delta. A height of 3 gives 74 + 32 * 2 = 138, and
        // a missing offer gives 74.
        int height = offer == null ? 0 : offer.TerraformPattern.Height - 1;

        return min + delta * height;
    }
    #endregion
}
