/*
 * One entry in the building menu, working in one of three modes chosen by which init method ran
 * last: a building, demolish, or duplicate. OnToggleSelect sends the toggle's state to the
 * callback for that mode. Hover passes data, which is null in demolish and duplicate modes, with
 * this button's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingButton : MonoBehaviour
{
    public BuildingInfo BuildingInfo
    {
        get
        {
            return data;
        }
    }

    [SerializeField]
    private ExtendedToggle buildingToggle;
    [SerializeField]
    private Image buildingImage;
    [SerializeField]
    private DoubleImageUI buildingDI;
    [SerializeField]
    private TextMeshProUGUI captionText;
    [SerializeField]
    private GameObject newGO;
    [SerializeField]
    private GameObject lockGO;
    [SerializeField]
    private bool displayCaption;

    private UnityEngine.Events.UnityAction<bool, BuildingInfo, bool> onSelectBuilding;
    private UnityEngine.Events.UnityAction<bool, BuildingInfo, RectTransform> onHoverBuilding;
    private UnityEngine.Events.UnityAction<bool, Image> onSelectDemolish;
    private UnityEngine.Events.UnityAction<bool, Image> onSelectDuplicate;
    private BuildingInfo data;
    private bool isDemolishButton;
    private bool isDuplicateButton;

    public void Init(BuildingInfo data, ToggleGroup toggleGroup, 
        UnityEngine.Events.UnityAction<bool, BuildingInfo, bool> onSelectBuilding, UnityEngine.Events.UnityAction<bool, BuildingInfo, RectTransform> onHoverBuilding,
        bool isBuildingAvailable, bool isNewBuilding, bool isLocked, bool isInteractable)
    {
        isDemolishButton = false;
        isDuplicateButton = false;
        this.onSelectBuilding = onSelectBuilding;
        this.onHoverBuilding = onHoverBuilding;
        this.data = data;
        buildingToggle.group = toggleGroup;
        buildingDI.Display(data.GetSkin(0).GetUISprite(1, true), null, true, false);
        
        captionText.gameObject.SetActive(displayCaption);
        captionText.text = data.Title;
        // The "new" badge shows only on interactable buttons.
        newGO.SetActive(isNewBuilding && isInteractable);

        ToggleEnable(isBuildingAvailable, isLocked, isInteractable);
    }

    /// <summary>
    /// Removes the building from the scenario's new list so the badge stays hidden on the next
    /// Init.
    /// </summary>
    public void OnClick()
    {
        if (GameManager.Instance.ScenarioData.newBuildings.Contains(data.type))
        {
            GameManager.Instance.ScenarioData.newBuildings.Remove(data.type);
        }
        
        newGO.SetActive(false);
    }

    private void ToggleEnable(bool isOn, bool isLocked, bool isInteractable)
    {
        buildingToggle.interactable = isInteractable;
        lockGO.SetActive(isLocked);
        // Full opacity when available and unlocked, or when not interactable; otherwise 0.25. For
        // example, an interactable building with too few resources gets 0.25.
        buildingImage.color = new Color(1f, 1f, 1f, (isOn && !isLocked) || !isInteractable ? 1f : 0.25f);
    }

    public void Select()
    {
        buildingToggle.isOn = true;
        buildingToggle?.DoClickSound();
    }

    #region Demolish button

    /// <summary>
    /// Clears data and sets only the demolish callback; onSelectBuilding is left as it was.
    /// </summary>
    public void InitDemolish(ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<bool, Image> onDemolish)
    {
        isDemolishButton = true;
        isDuplicateButton = false;
        onSelectDemolish = onDemolish;
        data = null;
        buildingToggle.group = toggleGroup;
        buildingImage.color = new Color(1f, 1f, 1f, 1f);
    }

    #endregion Demolish button

    #region Duplicate button

    public void InitDuplicate(ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<bool, Image> onDuplicate)
    {
        isDemolishButton = false;
        isDuplicateButton = true;
        onSelectDuplicate = onDuplicate;
        data = null;
        buildingToggle.group = toggleGroup;
        buildingImage.color = new Color(1f, 1f, 1f, 1f);
    }

    #endregion Duplicate button

    #region Toggle events

    /// <summary>
    /// A building button sends (state, data, true), and the demolish and duplicate buttons send
    /// (state, buildingImage) to their own callbacks.
    /// </summary>
    public void OnToggleSelect(bool isActive)
    {
        if (isActive)
        {
            if (!isDemolishButton && !isDuplicateButton)
            {
                onSelectBuilding.Invoke(true, data, true);
            }

            if (isDemolishButton)
            {
                onSelectDemolish.Invoke(true, buildingImage);
            }

            if (isDuplicateButton)
            {
                onSelectDuplicate.Invoke(true, buildingImage);
            }
        }
        else
        {
            if (isDemolishButton)
            {
                onSelectDemolish(false, buildingImage);
            }
            else if (isDuplicateButton)
            {
                onSelectDuplicate(false, buildingImage);
            }
            else
            {
                onSelectBuilding.Invoke(false, data, true);
            }
        }
    }

    public void OnToggleHover(bool enter)
    {
        onHoverBuilding.Invoke(enter, data, GetComponent<RectTransform>());
    }

    #endregion Toggle events
}
