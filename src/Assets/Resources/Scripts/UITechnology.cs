/*
 * One node of the tech tree, showing the title, the unlock cost and icons for the buildings and
 * modules it unlocks, and coloring itself by availability and learned state. Init stores the
 * scenario and makes the toggle interactable only when the scenario allows this tech.
 * GenerateVisuals then rebuilds the unlock icons and the locked look from that state. The
 * IsAvailable and IsLearned setters push every change into the background, cost text and icons.
 * Select and UpdateConnections forward to the connections toward parents.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITechnology : MonoBehaviour
{
    public TechInfo techInfo;

    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private Transform unlockableHolder;
    [SerializeField]
    private GameObject unlockablePrefab;
    [SerializeField]
    private ExtendedToggle toggle;
    [SerializeField]
    private GameObject disabledBorder;
    [SerializeField]
    private UIConnection[] connectionsToParent;
    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private TextMeshProUGUI progressText;

    [Header("Display")]
    [SerializeField]
    private Material monocolorMaterial;
    [SerializeField]
    private Color learnedColor;
    [SerializeField]
    private Color availableColor;
    [SerializeField]
    private Color unavailableColor;
    [SerializeField]
    private Sprite emptyTechnologySprite;
    [SerializeField]
    private Sprite learnedSprite;
    [SerializeField]
    private Sprite availableSprite;
    [SerializeField]
    private Sprite unavailableSprite;


    [SerializeField]
    private List<UIBuildingUnlock> buildingUnlocks = new List<UIBuildingUnlock>();

    private bool isLearned;
    private bool isAvailable;
    private bool showProgress = true;
    private Action<UITechnology, bool> onSelectCallback;
    private ScenarioData scenarioData;

    public bool IsAvailable
    {
        get
        {
            return isAvailable;
        }
        set
        {
            // UpdateCostDisplay also refreshes the background and unlock icons.
            isAvailable = value;
            UpdateBackgroundColor();
            UpdateCostDisplay();
        }
    }

    public bool IsLearned
    {
        get
        {
            return isLearned;
        }
        set
        {
            isLearned = value;
            // Learning goes through UpdateCostDisplay, which hides the cost and then refreshes the
            // background. Unlearning refreshes only the background and leaves the cost text
            // visibility as it was.
            if (isLearned)
            {
                UpdateCostDisplay();
            }
            else
                UpdateBackgroundColor();
        }
    }

    void UpdateBackgroundColor()
    {
        titleText.color = IsLearned ? toggle.defaultFontColor : toggle.disabledFontColor;
        // A tech the scenario does not allow always gets the unavailable look, whatever its flags
        // say.
        if (toggle.interactable)
        {
            backgroundImage.color = IsAvailable ? (isLearned ? learnedColor : availableColor) : unavailableColor;
            backgroundImage.sprite = IsAvailable ? (isLearned ? learnedSprite : availableSprite) : unavailableSprite;
        }
        else
        {
            backgroundImage.color = unavailableColor;
            backgroundImage.sprite = unavailableSprite;
        }

        foreach (var unlock in buildingUnlocks)
        {
            unlock.ToggleDisplay(IsAvailable, IsLearned);
        }
    }

    public void UpdateCostDisplay()
    {
        // Argument {1} comes first, so a price of 50 renders as the science sprite tag, a small
        // space, then 50.
        progressText.text = String.Format("{1}{0}", techInfo.unlockPrice, "<sprite name=science><space=0.2em>");
        progressText.enabled = !IsLearned;
        // Alpha is halved while the tech is not available.
        progressText.color = new Color(1, 1, 1, IsAvailable ? 1 : 0.5f);

        UpdateBackgroundColor();
    }

    public bool HasParents
    {
        get
        {
            return techInfo.parentTechnology != null && techInfo.parentTechnology.Length > 0;
        }
    }

    public void Init(ScenarioData scenarioData, bool isLearned, Action<UITechnology, bool> onSelectTechCallback)
    {
        this.scenarioData = scenarioData;
        // Must be set before IsLearned below, because the background refresh reads
        // toggle.interactable.
        toggle.interactable = scenarioData.IsTechnologyAvailable(techInfo);

        // Uses +=, so every call to Init adds another handler, and all of them run on Select.
        this.onSelectCallback += onSelectTechCallback;
        this.IsLearned = isLearned;
    }

    public void AddConnection(UIConnection[] connections)
    {
        this.connectionsToParent = connections;
    }

    public void GenerateVisuals()
    {
        // Old icons are found among the children, inactive ones included, and the list is emptied
        // so the pool is rebuilt from zero.
        foreach (var unlock in GetComponentsInChildren<UIBuildingUnlock>(true))
        {
            Destroy(unlock.gameObject);
        }

        buildingUnlocks.Clear();

        if (techInfo.isConvertingToMoney)
        {
            HelperTools.NormalizePool(ref buildingUnlocks, unlockablePrefab, unlockableHolder, 1);
            // A money-converting tech shows a single entry with the text 3 until RefreshVisuals
            // replaces it.
            buildingUnlocks[0].Init(3f.ToString(), emptyTechnologySprite);
        }
        else
        {
            TechInfo.TechUnlockable[] unlockableBuildings;
            BuildingModuleInfo[] unlockableModules;

            // During play, the lists are mapped through the current scenario; otherwise the raw
            // lists from techInfo are used.
            if (GameManager.Instance != null && GameManager.Instance.PlayData != null)
            {
                unlockableBuildings = techInfo.mapUnlocableBuildings(GameManager.Instance?.ScenarioData);
                unlockableModules = techInfo.mapUnlocableModules(GameManager.Instance?.ScenarioData);
            }
            else
            {
                unlockableBuildings = techInfo.unlockableBuildings;
                unlockableModules = techInfo.unlockableModules;
            }

            // Buildings fill the first slots and modules follow them. With 2 buildings and 1
            // module, for example, the module goes in slot 2.
            HelperTools.NormalizePool(ref buildingUnlocks, unlockablePrefab, unlockableHolder, unlockableBuildings.Length + unlockableModules.Length);

            // Buildings
            for (int i = 0; i < unlockableBuildings.Length; i++)
            {
                // Uses the scenario stored by Init, so if Init was not called the buildings are
                // treated as not locked.
                buildingUnlocks[i].Init(unlockableBuildings[i], scenarioData, monocolorMaterial);
            }

            // Modules
            for (int i = 0; i < unlockableModules.Length; i++)
            {
                buildingUnlocks[unlockableBuildings.Length + i].Init(unlockableModules[i]);
            }
        }

        
        if (toggle.interactable)
        {
            titleText.text = techInfo.Title;
        }
        else
        {
            titleText.text = "<size=125%><sprite name=lock></size> " + techInfo.Title + "\n\n" +
                "<align=center><size=95%>(" + HelperTools.Localize("UNAVAILABLE_IN_THIS_MISSION") + ")</size>";
        }

        disabledBorder.SetActive(!toggle.interactable);

        // A locked tech hides its parent connections, unlock icons and cost. This loop expects
        // connectionsToParent to be set.
        if (!toggle.interactable)
        {
            foreach (var connection in connectionsToParent)
            {
                connection.gameObject.SetActive(false);
            }

            unlockableHolder.gameObject.SetActive(false);
            progressText.enabled = false;
        }

        UpdateBackgroundColor();
    }

    public void RefreshVisuals(PlayData playData)
    {
        if(techInfo.isConvertingToMoney && GetComponentsInChildren<UIBuildingUnlock>(true).Length > 0)
        {
            // Shows science price times the current science amount with the money sprite, and only
            // when unlock icons exist.
            buildingUnlocks[0].Init((playData.SciencePrice * playData.GetResourceValue(EResourceType.Science)).ToString(), DataManager.Instance?.GetResourceSprite(EResourceType.Money));
            
            showProgress = false;
        }
    }

    public void Learn(bool forceLearn = false)
    {
        // forceLearn skips the availability check.
        if (isAvailable || forceLearn)
        {
            IsLearned = true;
        }
        else
            Debug.LogError("Trying to learn unavailable tech: " + techInfo.id);
    }

    public void Select(bool isSelected)
    {
        // Only an unlearned tech highlights the connections to its parents. Selecting a learned
        // one, or deselecting, clears them.
        if (isSelected && !IsLearned)
        {
            if (connectionsToParent != null)
                foreach (var con in connectionsToParent)
                {
                    con.Select();
                }
        }
        else
        {
            if (connectionsToParent != null)
                foreach (var con in connectionsToParent)
                {
                    con.Deselect();
                }
        }

        onSelectCallback(this, isSelected);
    }

    public void UpdateConnections()
    {
        // The check uses techInfo's parent list, not connectionsToParent, so the two are expected
        // to match.
        if(HasParents)
        {
            foreach(var con in connectionsToParent)
            {
                con.UpdateResearched();
            }
        }
    }
}
