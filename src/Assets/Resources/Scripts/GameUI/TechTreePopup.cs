/*
 * Book page for the technology tree. It holds UITechnology nodes joined by generated connection
 * lines, a detail panel for the selected node, a learn button and a ScienceProductionUI strip. In
 * the editor, RefreshWithinEditor collects the nodes into uiTechs and rebuilds the lines; at
 * runtime Init marks learned nodes, computes availability and wires the strip. Node toggles call
 * OnSelectTech, which sets the learn button, the strip and the detail panel. StartResearchTech
 * hands the selected tech to PlayData, and OnResearchTech later marks a node learned and
 * recomputes availability.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Represents a popup displaying the technology tree in the game.
/// </summary>
public class TechTreePopup : BookUIPage
{
    /// <summary>
    /// Editor switches for RefreshWithinEditor. refreshOnlyLines skips regenerating the boxes.
    /// refreshOnlyTechnologyBoxes, with refreshOnlyLines off, keeps the existing lines and adds
    /// none.
    /// </summary>
    [SerializeField]
    private bool refreshOnlyTechnologyBoxes;

    [SerializeField]
    private bool refreshOnlyLines;

    [SerializeField]
    private float verticalOffset;

    /// <summary>
    /// Filled only by RefreshWithinEditor and serialized, so runtime code depends on that refresh
    /// having run after nodes change.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private UITechnology[] uiTechs;

    [SerializeField]
    private Transform connectionsHolder;

    [SerializeField]
    private GameObject connectionPrefab; //use UIConnection

    [SerializeField]
    private ExtendedButton learnButton;

    [SerializeField]
    private ScienceProductionUI scienceProductionUI;

    [SerializeField]
    private RectTransform internalContentHolder;

    [SerializeField]
    private RectTransform externalContentHolder;

    [SerializeField]
    private RectTransform techItemInfoContainer;

    [SerializeField]
    private Material monocolorMaterial;

    [SerializeField]
    private TextMeshProUGUI techItemInfoTitle;

    [SerializeField]
    private TextMeshProUGUI techItemInfoDescription;

    [SerializeField]
    private UITechnology moneyUITechnology;

    [SerializeField]
    private TextMeshProUGUI buttonCaption;

    public int TechnologiesNumber => uiTechs.Length;

    /// <summary>
    /// List of researched technology IDs.
    /// </summary>
    private System.Collections.Generic.List<string> researchedTech;

    /// <summary>
    /// The node whose toggle is on, or null when nothing is selected.
    /// </summary>
    private UITechnology selectedTechUI;

    /// <summary>
    /// Kill actions of the pooled detail-panel items; RefreshAndCear runs them and then clears the
    /// list.
    /// </summary>
    event UnityAction onRefreshAndClear;

    [ContextMenu("Refresh tech tree")]
    public void RefreshWithinEditor()
    {
        uiTechs = GetComponentsInChildren<UITechnology>(true);

        // Old lines are destroyed whenever new ones will be generated, so a rebuild does not
        // duplicate them.
        if (!refreshOnlyTechnologyBoxes || refreshOnlyLines)
        {
            var connections = connectionsHolder.GetComponentsInChildren<UIConnection>(true);
            foreach (var connection in connections)
            {
                DestroyImmediate(connection.gameObject);
            }
        }

        foreach (var uiTech in uiTechs)
        {
            if (!refreshOnlyLines)
            {
                uiTech.GenerateVisuals();
            }

            if (!refreshOnlyTechnologyBoxes || refreshOnlyLines)
            {
                if (uiTech.techInfo.parentTechnology != null && uiTech.techInfo.parentTechnology.Length > 0)
                {
                    // Sized for every parent. Slots for parents missing from the tree stay null,
                    // so 3 parents with one missing leave the last slot empty.
                    var uiConnections = new UIConnection[uiTech.techInfo.parentTechnology.Length];
                    var uiConnecitionIndex = 0;
                    foreach (var parent in uiTech.techInfo.parentTechnology)
                    {
                        if (GetTechUI(parent) == null)
                        {
                            Debug.LogError("Can't find parent tech: " + parent.id);
                            continue;
                        }

                        // The true argument keeps the prefab's world position when it is parented
                        // under connectionsHolder.
                        var connection = Instantiate(connectionPrefab, connectionsHolder, true).GetComponent<UIConnection>();
                        connection.Generate(GetTechUI(parent), uiTech.GetComponent<RectTransform>(), verticalOffset);

                        uiConnections[uiConnecitionIndex] = connection;
                        uiConnecitionIndex++;
                    }

                    uiTech.AddConnection(uiConnections);
                }
            }
        }
    }

    /// <summary>
    /// Initializes the tech tree popup with the provided play data.
    /// </summary>
    /// <param name="playData">The play data for the game.</param>
    public override void Init(PlayData playData)
    {
        base.Init(playData);

        researchedTech = playData.researchedTech;

        //initial data => currently finished tech
        foreach (var uiTech in uiTechs)
        {
            // A node counts as learned when its id is in the researched list, and OnSelectTech
            // becomes its toggle callback.
            uiTech.Init(playData.scenarioData, researchedTech.Contains(uiTech.techInfo.id), OnSelectTech);
        }

        UpdateTreeAvailability();

        scienceProductionUI.Init(playData, OnLinkClick, ConvertToMoney);
        // GetTechUI returns null when DataManager gives null or a tech with no node, which gives
        // the no-selection view.
        scienceProductionUI.OnTechChange(GetTechUI(DataManager.Instance.GetTechInfo(null)));

        RefreshMechanicsViews();

        foreach (var uiTech in this.uiTechs)
        {
            uiTech.GenerateVisuals();
        }
    }

    private void ConvertToMoney()
    {
        // There is nothing to sell at zero points; ToggleConfirmation also refuses to open the
        // panel then.
        if (playData.sciencePoints <= 0)
        {
            return;
        }

        // Selling is started through PlayData as research of the moneyUITechnology entry.
        GameManager.Instance.PlayData.OnStartTechResearch(moneyUITechnology.techInfo);
        SoundPlayer.Instance.PlaySound(EUISoundType.LoanTake);
        Refresh();
    }

    public override void OnOpenBook()
    {
        
    }

    public override void Refresh()
    {
        DeselectTech();
        scienceProductionUI.UpdateDisplay();
        foreach (var tech in this.uiTechs)
        {
            tech.UpdateCostDisplay();
        }
        // The panel stays open only if a selection still remains after the deselect above.
        ShowTechItemInfo(selectedTechUI != null);
        moneyUITechnology.RefreshVisuals(playData);
    }

    private void RefreshAndCear()
    {
        // Kills the pooled items from the last ShowTechItemInfo, then drops the handlers so each
        // one runs once.
        onRefreshAndClear?.Invoke();
        onRefreshAndClear = null;
    }

    private void OnLinkClick(UITechnology techUI)
    {
        DeselectTech();
        techUI.GetComponent<ExtendedToggle>().isOn = true;
        // Scrolls so the node's x sits at the viewport centre, capped at 0. With width 1000, a
        // node at x 800 gives -300 and a node at 200 gives 0.
        LeanTween.moveLocal(internalContentHolder.gameObject, new Vector3(Mathf.Min(externalContentHolder.rect.width / 2 - techUI.transform.localPosition.x, 0.0f), internalContentHolder.transform.localPosition.y), 0.5f).setEase(LeanTweenType.easeOutCubic);
    }

    private void UpdateTreeAvailability()
    {
        foreach (var uiTech in uiTechs)
        {
            //no parents or already learned
            if (!uiTech.HasParents || uiTech.IsLearned)
            {
                uiTech.IsAvailable = true;
            }
            else
            {
                bool allParentsLearned = true;
                foreach (var parent in uiTech.techInfo.parentTechnology)
                {
                    // Each parent must have a node in uiTechs, because GetTechUI returns null
                    // otherwise.
                    if (!GetTechUI(parent).IsLearned)
                    {
                        allParentsLearned = false;
                        break;
                    }
                }
                uiTech.IsAvailable = allParentsLearned;
            }
        }

        foreach (var uiTech in this.uiTechs)
        {
            // Lines update after the whole loop, so each line sees the final availability of both
            // ends.
            uiTech.UpdateConnections();
        }
    }

    /// <summary>
    /// Gets the UITechnology component associated with the specified TechInfo.
    /// </summary>
    /// <param name="techInfo">The TechInfo to search for.</param>
    /// <returns>The UITechnology component associated with the specified TechInfo, or null if it couldn't be found.</returns>
    private UITechnology GetTechUI(TechInfo techInfo)
    {
        if (techInfo == null)
        {
            return null;
        }

        foreach (var item in uiTechs)
        {
            // Matches by reference, unlike OnResearchTech, which matches ids.
            if (item.techInfo == techInfo)
            {
                return item;
            }
        }

        return null;
    }

    public void DeselectTech()
    {
        if (selectedTechUI != null)
        {
            selectedTechUI.GetComponent<ExtendedToggle>().isOn = false;
        }

        // Resets the strip to the no-selection view even when no node was selected.
        scienceProductionUI.OnTechChange(null);
    }

    /// <summary>
    /// Invoked, when selection in UI is changed
    /// </summary>
    /// <param name="newSelectedTechUI">New selected Technology if toggle is on or old selected technology if toggle is off</param>
    /// <param name="selected">Is specified tech now selected or unselected</param>
    private void OnSelectTech(UITechnology newSelectedTechUI, bool selected)
    {
        // Records whether this callback concerns the node already held as selected; below, it
        // keeps an off-toggle of another node from closing the panel.
        var oldIsSelected = selectedTechUI == newSelectedTechUI;

        // True inside a tutorial section that limits research to a list this tech is not on. It
        // disables the learn button and shows the caption when the tech is otherwise learnable.
        var isInSelection = newSelectedTechUI != null && GameManager.Instance.IsTutorial(out GoalsChecklistUI tutorial) && tutorial.TryGetSection(out TutorialSection section) && section.restrictedTechnologiesToResearch.Length > 0 && !section.restrictedTechnologiesToResearch.Contains(newSelectedTechUI.techInfo.id);
        learnButton.gameObject.SetActive(selected && newSelectedTechUI != null && !newSelectedTechUI.IsLearned);
        // Learning needs availability and enough points: 100 points against a price of 100 passes,
        // and 99 fails.
        learnButton.interactable = !isInSelection && newSelectedTechUI != null && newSelectedTechUI.IsAvailable && (this.playData.sciencePoints >= newSelectedTechUI.techInfo.unlockPrice);
        buttonCaption.gameObject.SetActive(isInSelection && newSelectedTechUI != null && newSelectedTechUI.IsAvailable && (this.playData.sciencePoints >= newSelectedTechUI.techInfo.unlockPrice));

        selectedTechUI = selected ? newSelectedTechUI : null;

        scienceProductionUI.OnTechChange(newSelectedTechUI);

        if (!selected && oldIsSelected)
        {
            ShowTechItemInfo(false);
        }
        else if (selected)
        {
            ShowTechItemInfo(true);
        }
    }

    private void ShowTechItemInfo(bool show)
    {
        // Old items are always killed first, so entries never pile up across redraws.
        RefreshAndCear();
        if (!show)
        {
            techItemInfoContainer.gameObject.SetActive(false);
            return;
        }

        var techInfo = selectedTechUI.techInfo;
        
        techItemInfoTitle.text = techInfo.Title;
        techItemInfoDescription.text = $"\"{techInfo.Description}\"";
        
        // Buildings not allowed in this scenario are greyed out. They get the monocolor material,
        // text at 102/255 (40%) alpha, an unavailable note in place of the description, and no
        // preview.
        foreach (var unlockableBuilding in techInfo?.mapUnlocableBuildings(this.playData.scenarioData))
        {
			var details = new ViewPoolItemUI.Detail("TechItemInfo",
			new string[]
            {
                unlockableBuilding.buildingInfo.Title,
                playData.scenarioData.IsBuildingAvailable(unlockableBuilding.buildingInfo.type) ? unlockableBuilding.Description :
                $"({HelperTools.Localize("UNAVAILABLE_IN_THIS_MISSION")})", ""
            });
			

			var item = (ViewPoolTechInfoUI)ViewPoolItemUI.InitNew(details, techItemInfoContainer);
            var isAvailable = this.playData.scenarioData.IsBuildingAvailable(unlockableBuilding.buildingInfo.type);
            item.doubleImageUI.Display(unlockableBuilding.Icon(1), null, true, false);
            item.doubleImageUI.SetMaterial(isAvailable ? null : monocolorMaterial);
            // Expects three text slots, one for each of the three strings in the detail.
            for (int i = 0; i < 3; i++)
            {
                item.TryGetText(i, out var txt);
                txt.color = isAvailable ? Color.white : new Color(1.0f, 1.0f, 1.0f, 102.0f / 255.0f);
            }
            item.InitPreview(isAvailable ? unlockableBuilding.buildingInfo : null);

            // Registering Kill lets RefreshAndCear remove this item on the next redraw.
            onRefreshAndClear += item.Kill;
        }

        foreach (var unlockableModule in techInfo?.mapUnlocableModules(playData.scenarioData))
        {
			var details = new ViewPoolItemUI.Detail("TechItemInfo",
            unlockableModule.icon,
            new string[]
            {
                unlockableModule.Title,
                unlockableModule.Description,
                $"{HelperTools.Localize("MODULE").ToLower()}"
            });

			var item = (ViewPoolTechInfoUI)ViewPoolItemUI.InitNew(details, techItemInfoContainer);
			item.doubleImageUI.Display(unlockableModule.icon, null, false, true);
            item.InitPreview(null);

            onRefreshAndClear += item.Kill;
        }

        if (techInfo.isConvertingToMoney)
        {
            // Same value as the strip's sell text: the unit price times the science stock.
            var price = playData.SciencePrice * playData.GetResourceValue(EResourceType.Science);

			var details = new ViewPoolItemUI.Detail("TechItemInfo", DataManager.Instance?.GetResourceSprite(EResourceType.Money),
            new string[]
            {
                techInfo.Title,
                string.Format(LocalizationManager.GetTranslation("RESEARCHING_MONEY"), price, "money", "science"),
                $"<align=center>{price}"
            });

            onRefreshAndClear += ViewPoolItemUI.InitNewWithKill(details, techItemInfoContainer);
        }

        techItemInfoContainer.gameObject.SetActive(true);
    }

    public void TryStartResearch()
    {
        StartResearchTech();
        GameInputHandler.Instance.UpdateNextTurnButton();
    }

    public void StartResearchTech()
    {
        if (selectedTechUI != null)
        {
            selectedTechUI.UpdateCostDisplay();

			var analyticsDict = new System.Collections.Generic.Dictionary<string, object>
            {
                { "gameplayID", GameManager.Instance.PlayData.header.gameplayID },
                {"missionName", GameManager.Instance.PlayData.header.scenarioId },
                {"gameplayTurnNumber", GameManager.Instance.PlayData.header.turnNumber },
                {"gameplayPopulation", GameManager.Instance.PlayData.header.population },
                { "technology", selectedTechUI.techInfo.id },
            };

            // Analytics are sent before research starts and carry the header fields and the tech
            // id.
            HelperTools.SendAnalytics("technologyResearch", analyticsDict);
            
            // PlayData performs the start; only the money entry's node is refreshed here.
            GameManager.Instance.PlayData.OnStartTechResearch(selectedTechUI.techInfo);
            if (selectedTechUI.techInfo.isConvertingToMoney)
            {
                selectedTechUI.RefreshVisuals(playData);
            }

            var sound = SoundManager.Sound(EUISoundType.TechnologyLearn);
            // The sound plays only when one is configured.
            if ((object)sound != null)
            {
                SoundManager.PlaySeparate(sound, false, 1.0f);
            }
        }
        // Runs even when nothing was selected, resetting the strip.
        DeselectTech();
    }

    /// <summary>
    /// Called when tech is learned
    /// </summary>
    /// <param name="technology"></param>
    /// <param name="forceLearn"></param>
    public void OnResearchTech(TechInfo technology, bool forceLearn = false)
    {
        UITechnology researchedTechnology = null;
        foreach (var uiTech in this.uiTechs)
        {
            // Matches by id, so any TechInfo instance with the same id finds its node. An unknown
            // id skips learning but still updates the next-turn button.
            if (uiTech.techInfo.id == technology.id)
            {
                researchedTechnology = uiTech;
                break;
            }
        }

        if (researchedTechnology != null)
        {
            researchedTechnology.Learn(forceLearn);
            // Availability is recomputed after the learn, so children of this tech can unlock.
            UpdateTreeAvailability();
            scienceProductionUI.OnTechChange(null);

            GameManager.Instance.UpdateAvailableBuildingsLevelsUpgrades();
        }

        GameInputHandler.Instance.UpdateNextTurnButton();
    }
}
