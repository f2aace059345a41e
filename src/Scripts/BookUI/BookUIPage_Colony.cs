/*
 * Runs the book's colony page: the current level's banner, name and progress toward the next
 * level, the current objective, the specialist slots, a timeline of levels with link tooltips, and
 * loan, party and tab widgets. Init sizes the loan and party item lists to the play data's counts
 * and binds each item to its index, with Refresh as the callback. It then sets up the tabs,
 * refreshes and selects the first tab. OnOpenBook rebuilds the level view and timeline each time
 * the book opens, while Refresh only updates loans, parties and tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BookUIPage_Colony:BookUIPage
{
    [SerializeField]
    Image imBanner;
    [SerializeField]
    TextMeshProUGUI tLevel;
    [SerializeField]
    TextMeshProUGUI tColony;
    [SerializeField]
    Slider progressSlider;
    [SerializeField]
    TextMeshProUGUI progressValueNow;
    [SerializeField]
    TextMeshProUGUI progressValueGoal;
    [SerializeField]
    TextMeshProUGUI targetDescription;
    [SerializeField]
    ObjectiveUI targetObjective;
    [SerializeField]
    ViewPoolItemUI[] specialistsItems;
    [SerializeField]
    BookColonyUI_Loan loanItem;
    [SerializeField]
    BookColonyUI_Party partyItem;
    //PAGES
    [SerializeField]
    ToggleGroup toggleGroup;
    [SerializeField]
    BookUITab[] tabs;
    //Timeline
    [Header("Timeline")]
    [SerializeField]
    GameObject timelineBlockPrefab;
    [SerializeField]
    Transform timelineBlocksHolder;
    [SerializeField]
    TextMeshProUGUI timelineTitle;
    [SerializeField]
    TooltipArea timelineTooltip;
    [SerializeField]
    RectTransform timelineTooltipHolder;
    /// <summary>
    /// Timeline blocks are kept between openings and resized on each RefreshTimeline.
    /// </summary>
    private List<TimelineBlock> timelineBlocks = new List<TimelineBlock>();
    List<BookColonyUI_Loan> loanItems;
    List<BookColonyUI_Party> partyItems;
    public override void Init(PlayData playData)
    {
        base.Init(playData);
        targetDescription.text = DataManager.Instance.GetScenarioInfo(playData.header.scenarioId).MissionDescription;
        timelineTitle.text = HelperTools.Localize("TIMELINE");
        HelperTools.NormalizePool(ref loanItems, loanItem.gameObject, loanItem.transform.parent, playData.LoansCount);
        int i = 0;
        foreach (var item in loanItems)
        {
            // Item i is bound to index i, and Refresh is its callback, so a change on one item
            // redraws all loans, parties and tabs.
            item.Init(i, playData, Refresh);
            i++;
        }
        HelperTools.NormalizePool(ref partyItems, partyItem.gameObject, partyItem.transform.parent, playData.PartiesCount);
        i = 0;
        foreach (var item in partyItems)
        {
            item.Init(i, playData, Refresh);
            i++;
        }
        //PAGES
        foreach (var tab in tabs)
            tab.Init(playData, toggleGroup, null);
        // Refresh runs before the first tab is selected, so tab contents are current when it
        // shows.
        Refresh();
        tabs[0].Select();
    }
    public override void OnOpenBook()
    {
        // The level and its info are read once and shared by both local functions below.
        int level = playData.ColonyLevel;
        ColonyInfo info = playData.scenarioData.colonyInfo;
        ColonyInfo.Level levelInfo = info.GetLevelInfo(level);
        RefreshMain();
        RefreshTimeline();
        void RefreshMain()
        {
            imBanner.sprite = levelInfo.banner;
            tLevel.text = $"{HelperTools.Localize("LEVEL")} {level}";
            tColony.text = HelperTools.Localize($"Colony info/NAME_{level}");
            // At the maximum level the slider is hidden, and the info for level + 1 is never
            // requested.
            bool last = (level >= playData.scenarioData.MaxColonyLevel);
            progressSlider.gameObject.SetActive(!last);
            if (!last)
            {
                // The slider spans from this level's unit threshold to the next one's. For
                // example, with 100 and 250 and a population of 180, it sits at 80 of 150, a
                // little past halfway.
                progressSlider.minValue = levelInfo.units;
                progressSlider.maxValue = info.GetLevelInfo(level + 1).units;
                progressSlider.value = playData.RealPopulation;
                progressValueNow.text = $"{playData.RealPopulation}";
                progressValueGoal.text = $"{progressSlider.maxValue}";
            }
            targetObjective.Show(playData.scenarioData, playData.ProgressionCurrentObjectiveIndex);
            var specs = playData.ColonySpecislists;
            for (int i = 0; i < specialistsItems.Length; i++)
            {
                // Slots beyond the number of specialists are hidden.
                if (i >= specs.Length)
                {
                    specialistsItems[i].gameObject.SetActive(false);
                    continue;
                }
                var specInfo = info.GetSpecialist(specs[i]);
                // A specialist with no info leaves its slot untouched, both content and
                // visibility.
                if (specInfo != null)
                {
                    specialistsItems[i].Init(new ViewPoolItemUI.Detail(string.Empty, specInfo.sprite, new string[] { specInfo.Specialty }));
                    // specInfo is declared inside the loop, so each slot's tooltip shows its own
                    // specialist's description.
                    specialistsItems[i].InitTooltip(() => specInfo.Description);
                }
            }
        }
        void RefreshTimeline()
        {
            // There is one block per level still ahead, plus one for the current level when it is
            // above 0. For example, max 5 at level 2 gives 3 + 1 = 4 blocks, and level 0 gives 5.
            HelperTools.NormalizePool(ref timelineBlocks, timelineBlockPrefab, timelineBlocksHolder, (playData.scenarioData.colonyInfo.MaxColonyLevel - level) + (level > 0 ? 1 : 0));
            if (level > 0)
            {
                // Block 0 shows the current level, marked by the true flag.
                timelineBlocks[0].Set(playData.scenarioData, level, true, OnTimelineLinkEnter, OnTimelineLinkExit, 0);
            }
            for (int i = 0; i < playData.scenarioData.colonyInfo.MaxColonyLevel - level; i++)
            {
                // Later blocks get levels level+1 upward. At level 2 with max 5, blocks 1 to 3 get
                // levels 3, 4 and 5.
                timelineBlocks[i + (level > 0 ? 1 : 0)].Set(playData.scenarioData, level, false, OnTimelineLinkEnter, OnTimelineLinkExit, i + level + 1);
            }
        }
    }
    void OnTimelineLinkEnter(string link, Vector2 pos)
    {
        // The tooltip is placed at the mouse pointer rather than at the pos argument.
        timelineTooltipHolder.position = Input.mousePosition;
        timelineTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
        // The tooltip text is a localized key built from the link id, resolved when the tooltip
        // shows.
        timelineTooltip.Init(() => HelperTools.Localize($"Colony info/MECH_D_{link}"));
        timelineTooltip.ShowTooltip();
    }
    void OnTimelineLinkExit(string link, Vector2 pos)
    {
        timelineTooltip.HideTooltip();
    }
    /// <summary>
    /// The level view and timeline are left alone here; only OnOpenBook rebuilds them.
    /// </summary>
    public override void Refresh()
    {
        RefreshLoans();
        RefreshParties();
        foreach (var tab in tabs)
            tab.Refresh();
    }
    void RefreshLoans()
    {
        foreach (var item in loanItems)
            item.Refresh();
    }
    void RefreshParties()
    {
        foreach (var item in partyItems)
            item.Refresh();
    }
}
