/*
 * Drives the science panel. Init stores the play data and callbacks, OnTechChange records the
 * selected technology and restyles its label, and UpdateDisplay rewrites the research, science and
 * cost texts from the play data. Whether the ScienceToMoney colony mechanic is active decides if
 * the money button or the tooltip is shown. UpdateDisplay and ToggleConfirmation read playData
 * without a null check, so Init must run before either of them.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Manages the display and interaction of science production in the UI.
/// </summary>
public class ScienceProductionUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI totalResearchText;

    [SerializeField]
    private TextMeshProUGUI totalScienceOutputText;

    [SerializeField]
    private TextMeshProUGUI targetTechnologyText;

    [SerializeField]
    private TextMeshProUGUI progressTechnologyText;

    [SerializeField]
    private TextMeshProUGUI tooltipText;

    [SerializeField]
    private GameObject moneyButtonHolder;

    [SerializeField]
    private ExtendedButton confirmationButton;

    [SerializeField]
    private GameObject confirmationButtonHolder;

    [SerializeField]
    private TextMeshProUGUI moneyText;

    private UITechnology selectedTech;

    private UnityEngine.Events.UnityAction<UITechnology> onLickClickCallback;
    private PlayData playData;

    public void UpdateDisplay()
    {
        totalResearchText.text = $"<sprite name=research><space=0.2ew>{playData.GetResourceValue(EResourceType.Research).ToString("0")}";
        var incomeResearch = playData.GetIncome(EResourceType.Science);
        totalScienceOutputText.text = $"<sprite name=science><space=0.1ew>{playData.sciencePoints}";
        // With no selected tech, or one that is converting to money, the line shows the current
        // science points instead of a cost.
        if (selectedTech == null || selectedTech.techInfo.isConvertingToMoney)
        {
            progressTechnologyText.text = $"(<sprite name=science>{playData.sciencePoints})";
            progressTechnologyText.enabled = true;
        }
        else
        {
            // The cost turns red when it exceeds the science points: a price of 50 with 30 points
            // shows a red 50.
            progressTechnologyText.text = $"(<sprite name=science><color={(selectedTech.techInfo.unlockPrice > playData.sciencePoints ? "red" : "white")}>{selectedTech.techInfo.unlockPrice}</color>)";
            progressTechnologyText.enabled = true;
        }

        RefreshMoneyText();
    }

    public void Init(PlayData playData, UnityAction<UITechnology> onLickClickCallback, UnityAction convertToMoneyCallback)
    {
        this.playData = playData;
        this.onLickClickCallback = onLickClickCallback;
        // Each Init call adds another listener, so the conversion callback runs once per Init
        // call.
        confirmationButton.onClick.AddListener(convertToMoneyCallback);
    }

    public void OnTechLinkClick()
    {
        // With nothing selected, a click on the link does nothing.
        if (selectedTech != null)
        {
            this.onLickClickCallback.Invoke(selectedTech);
        }
    }

    public void OnTechChange(UITechnology techDisplay)
    {
        targetTechnologyText.text = techDisplay == null ? LocalizationManager.GetTranslation("NONE") : techDisplay.techInfo.Title;
        targetTechnologyText.color = techDisplay == null ? new Color(1.0f, 1.0f, 1.0f, 0.5f) : new Color(0.64705882352941176470588235294118f, 0.64705882352941176470588235294118f, 1.0f, 1.0f);
        targetTechnologyText.fontStyle = techDisplay == null ? FontStyles.Normal : FontStyles.Underline;
        targetTechnologyText.enabled = true;

        // The cost line is hidden only while a selected tech is converting to money.
        progressTechnologyText.enabled = (object)techDisplay == null || !techDisplay.techInfo.isConvertingToMoney;
        selectedTech = techDisplay;

        // OnTechChange may run before Init; in that case only the label and the selection are
        // updated.
        if (playData != null)
        {
            UpdateDisplay();

            moneyButtonHolder.SetActive(playData.IsColonyMechanicsActive(EColonyMechanics.ScienceToMoney));
            // Any tech change closes an open confirmation.
            confirmationButtonHolder.SetActive(false);
            tooltipText.gameObject.SetActive(!playData.IsColonyMechanicsActive(EColonyMechanics.ScienceToMoney));
        }
    }

    public void ToggleConfirmation()
    {
        // Closing always works, but opening also needs more than zero science points.
        confirmationButtonHolder.SetActive(!confirmationButtonHolder.activeSelf && playData.sciencePoints > 0);
    }

    private void RefreshMoneyText()
    {
        // The sale price is SciencePrice times the stored Science resource value, so 2 × 15 gives
        // 30.
        var price = playData.SciencePrice * playData.GetResourceValue(EResourceType.Science);
        moneyText.text = $"{HelperTools.Localize("SELL_FOR")} <size=120%><sprite name=money>{price}</size>";
    }
}
