/*
 * Runs the building menu: category toggles, a pooled list of BuildingButtons for the selected
 * category, and demolish and duplicate buttons that share the buildings ToggleGroup. Init stores
 * the four callbacks, gives two to the special buttons, then calls Refresh. A category's value is
 * the toggle's position in categoryToggles cast to EBuildingCategoryType, so the toggle order must
 * follow the enum values. Refresh recomputes which categories can be used, then either rebuilds
 * the buttons of the selected category or hides the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildControllerUI : MonoBehaviour
{
    [SerializeField]
    private GameObject buildingButtonPrefab;
    [SerializeField]
    private ToggleGroup buildingsToggleGroup;
    [SerializeField]
    private ToggleGroup categoriesToggleGroup;
    [SerializeField]
    private BuildingButton demolishButton;
    [SerializeField]
    private BuildingButton duplicateButton;
    [SerializeField]
    private ExtendedToggle[] categoryToggles;
    [SerializeField]
    private GameObject selectedCategoryHolder;

    private List<BuildingButton> buildingButtons = new List<BuildingButton>();
    /// <summary>
    /// None means no category panel is open.
    /// </summary>
    private EBuildingCategoryType selectedCategory = EBuildingCategoryType.None; 
    private UnityEngine.Events.UnityAction<bool, Image> onDemolish;
    private UnityEngine.Events.UnityAction<bool, Image> onDuplicate;
    private UnityEngine.Events.UnityAction<bool, BuildingInfo, bool> onSelectBuiding;
    private UnityEngine.Events.UnityAction<bool, BuildingInfo, RectTransform> onHoverBuilding;

    public void Init(
        UnityEngine.Events.UnityAction<bool, Image> onDemolish, UnityEngine.Events.UnityAction<bool, Image> onDuplicate,
        UnityEngine.Events.UnityAction<bool, BuildingInfo, bool> onSelectBuiding, UnityEngine.Events.UnityAction<bool, BuildingInfo, RectTransform> onHoverBuilding)
    {
        this.onDemolish = onDemolish;
        this.onDuplicate = onDuplicate;
        this.onSelectBuiding = onSelectBuiding;
        this.onHoverBuilding = onHoverBuilding;

        demolishButton.InitDemolish(buildingsToggleGroup, onDemolish);
        duplicateButton.InitDuplicate(buildingsToggleGroup, onDuplicate);
        Refresh();
    }

    /// <summary>
    /// Finds the toggle's index by position; a toggle not in the array yields
    /// categoryToggles.Length. Changing category clears any building selection.
    /// </summary>
    public void OnCategoryChange(ExtendedToggle categoryToggle)
    {
        int i = 0;
        foreach (ExtendedToggle toggle in categoryToggles)
        {
            if (toggle == categoryToggle)
            {
                break;
            }

            i++;
        }

        EBuildingCategoryType oldCategory = selectedCategory;

        if (categoryToggle.isOn)
        {
            selectedCategory = (EBuildingCategoryType)i;
        }
        else
        {
            selectedCategory = EBuildingCategoryType.None;
        }

        if (oldCategory != selectedCategory)
        {
            DeselectBuildings();
        }

        Refresh();
    }

    public void Refresh(bool setAllTogglesOff = false)
    {
        PlayData playData = GameManager.Instance.PlayData;

        for (int i = 0; i < categoryToggles.Length; i++)
        {
            // Index 1 is usable before the base is established, and the others need
            // isBaseEstablished. Every category also needs at least one building returned by
            // GetBuildingsInfo.
            categoryToggles[i].interactable = (i == 1 || playData.isBaseEstablished) && DataManager.Instance.GetBuildingsInfo(
                (EBuildingCategoryType)i, GameManager.Instance.ScenarioData, playData.isBaseEstablished, playData.isBaseUpgraded, 
                GameManager.Instance.CurrentLevel.SelectedDepth, true).Count > 0;
        }

        // A selected category that has become unusable closes the menu, with setAllTogglesOff
        // passed through.
        if (selectedCategory == EBuildingCategoryType.None || !categoryToggles[(int)selectedCategory].interactable)
        {
            HideMenu(setAllTogglesOff);
            return;
        }

        List<BuildingInfo> buildings = DataManager.Instance.GetBuildingsInfo(
                selectedCategory, GameManager.Instance.ScenarioData, playData.isBaseEstablished, playData.isBaseUpgraded, 
                GameManager.Instance.CurrentLevel.SelectedDepth, false);
        
        // An empty list closes the menu and turns every category toggle off.
        if (buildings == null || buildings.Count == 0)
        {
            HideMenu(true);
            return;
        }

        int index = 0;
        // The loop below uses one pooled button per building, so after this call the pool must
        // hold at least buildings.Count entries.
        HelperTools.NormalizePool(ref buildingButtons, buildingButtonPrefab, selectedCategoryHolder.transform, buildings.Count);
        // LINQ OrderBy is a stable sort, so buildings with equal categoryOrder keep their order.
        buildings = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(buildings, x => x.categoryOrder));

        foreach (BuildingInfo building in buildings)
        {
            // Arguments in order: whether resources are enough (the isBuildingAvailable
            // parameter), whether the building is marked new, isLocked set to false, and
            // GameManager's availability as isInteractable.
            buildingButtons[index].Init(building, buildingsToggleGroup, onSelectBuiding, onHoverBuilding, 
                playData.IsEnoughResources(building, new List<EResourceType> { EResourceType.Workers }),
                GameManager.Instance.ScenarioData.newBuildings.Contains(building.type),
                false,
                GameManager.Instance.IsBuildingAvailable(building.type));
            index++;
        }

        selectedCategoryHolder.SetActive(true);
    }

    public void DeselectBuildings()
    {
        // sendCallback is true, so each toggle's onValueChanged listeners run as it turns off.
        buildingsToggleGroup.SetAllTogglesOff(true);
    }

    public void SelectBuilding(BuildingInfo info)
    {
        // ElevatorBottom is treated as ElevatorTop here.
        if (info.type == EBuildingType.ElevatorBottom)
        {
            // Replace building with top elevator info
            info = DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorTop);
        }

        EBuildingCategoryType category = info.categoryType;
        categoryToggles[(int)category].isOn = true;

        // Buttons are compared to info by reference, and only the current pool is searched; with
        // no match nothing is selected.
        foreach (BuildingButton button in buildingButtons)
        {
            if (button.BuildingInfo == info)
            {
                button.Select();
                return;
            }
        }
    }

    public void HideMenu(bool setAllTogglesOff = true)
    {
        if (setAllTogglesOff)
        {
            // sendCallback is false, so the category toggles' listeners do not run.
            categoriesToggleGroup.SetAllTogglesOff(false);
        }

        selectedCategory = EBuildingCategoryType.None;
        DeselectBuildings();
        selectedCategoryHolder.SetActive(false);
    }
}
