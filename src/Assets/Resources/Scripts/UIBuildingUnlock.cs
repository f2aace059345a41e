/*
 * Shows one icon under a technology: a building with its level, a building module labelled as a
 * module, or a plain title and sprite. The building and module Init overloads also register a
 * delegate tooltip, and its text depends on which of techInfo or moduleInfo is set. ToggleDisplay
 * later tints the icon and level text from the owning technology's availability and learned state.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBuildingUnlock : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private DoubleImageUI doubleImage;
    [SerializeField]
    private bool displayBuildingMaxLevel;
    [SerializeField]
    private TMPro.TextMeshProUGUI levelText;
    [SerializeField]
    private Color[] textColors;
    [SerializeField]
    private Sprite[] borderSprites;
    [SerializeField]
    private TooltipArea tooltip;

    /// <summary>
    /// Set only by the building Init. It is true when the scenario says the building is unavailable
    /// in this mission, which applies the mono material and forces the second text color.
    /// </summary>
    private bool isBuildingLocked;
    private TechInfo.TechUnlockable techInfo;
    private BuildingModuleInfo moduleInfo;

    public void Init(TechInfo.TechUnlockable unlockable, ScenarioData scenarioData, Material monoMaterial)
    {
        techInfo = unlockable;
        moduleInfo = null;
        levelText.text = "";

        // When scenarioData is null, the negated null-conditional gives null and ?? turns it into
        // false, so the building counts as not locked.
        isBuildingLocked = !scenarioData?.IsBuildingAvailable(unlockable.buildingInfo.type) ?? false;
        if (isBuildingLocked)
        {
            doubleImage.SetMaterial(monoMaterial);
        }

        // With displayBuildingMaxLevel off, the icon always shows level 1 instead of the
        // unlockable's max level.
        doubleImage.Display(unlockable.buildingInfo, displayBuildingMaxLevel ? unlockable.maxLevel : 1);
        tooltip.Init(OnTooltip);
        tooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
    }

    public void ToggleDisplay(bool isAvailable, bool isLearned)
    {
        doubleImage.SetColor(isAvailable ? Color.white : Color.grey);
        // Index 0 is used only for a learned tech whose building is not locked, and every other
        // case uses index 1. textColors therefore needs at least two entries.
        levelText.color = textColors[isLearned && !isBuildingLocked ? 0 : 1];
    }

    void ResizeWidth()
    {
        GetComponent<RectTransform>().sizeDelta = new Vector2(doubleImage.OuterImage.GetComponent<RectTransform>().rect.width * doubleImage.Scale, GetComponent<RectTransform>().sizeDelta.y);
    }

    public void Init(BuildingModuleInfo buildingModuleInfo)
    {
        if (buildingModuleInfo == null)
        {
            Debug.LogError("Passing an empty building module info.");
            return;
        }

        // Clearing techInfo makes OnTooltip take the module branch.
        techInfo = null;
        moduleInfo = buildingModuleInfo;
        levelText.text = HelperTools.Localize("MODULE").ToUpper();

        doubleImage.Display(buildingModuleInfo.icon, null, false, true);
        tooltip.Init(OnTooltip);
        tooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
    }

    /// <summary>
    /// This overload registers no tooltip and leaves techInfo and moduleInfo as they were. A null
    /// sprite keeps the image already shown.
    /// </summary>
    public void Init(string title, Sprite sprite)
    {
        levelText.text = title;
        if (sprite)
        {
            doubleImage.Display(sprite);
        }
    }

    string OnTooltip()
    {
        if (techInfo != null)
        {
            // Availability is read from the game manager's current scenario at hover time, not
            // from the scenario data passed to Init.
            bool isAvailable = GameManager.Instance.PlayData.scenarioData.IsBuildingAvailable(techInfo.buildingInfo.type);

            return string.Format("<size=120%>{0}</size>\n{1}", techInfo.buildingInfo.Title,
                isAvailable ? techInfo.Description : "(" + HelperTools.Localize("UNAVAILABLE_IN_THIS_MISSION") + ")");
        }
        else if (moduleInfo != null)
        {
            return string.Format("<size=120%>{0}</size>\n{1}", moduleInfo.Title, moduleInfo.Description);
        }

        return string.Empty;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        
    }
}
