/*
 * Shows one mission entry in a selection list. Awake copies the mission image from the serialized
 * scenario info, Init stores the campaign data, and UpdateAvailable sets the button state, fading,
 * checkmark and label text from the availability and completion flags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class MissionSelectionUI : MonoBehaviour
{
    private void Awake()
    {
        scenarioImage.sprite = scenarioInfo.missionImage;
    }

    public void Init(Campaign.CampaignData campaignData)
    {
        this.campaignData = campaignData;
    }

    public void UpdateAvailable(bool isAvailable, bool isComplete)
    {
        extendedButton.interactable = isAvailable;
        // Alpha is 1 when available and not complete, 0.85 when available and complete, and 0.2
        // for the image or 0.5 for the text when unavailable.
        scenarioImage.color = new Color(1f, 1f, 1f, isAvailable ? (isComplete ? 0.85f : 1f) : 0.2f);
        descriptionText.color = new Color(1f, 1f, 1f, isAvailable ? (isComplete ? 0.85f : 1f) : 0.5f);
        checkmarkImage.enabled = isComplete;
        this.isComplete = isComplete;
        // When unavailable, the name and short description go through ToQuestions instead of being
        // shown as is; the description sits on a second line wrapped in a size tag set to
        // subtitlyFontSize.
        descriptionText.text = $"{(isAvailable ? scenarioInfo.MissionName : scenarioInfo.MissionName.ToQuestions())}:\n<size={subtitlyFontSize}>{(isAvailable ? scenarioInfo.MissionShortDescription : scenarioInfo.MissionShortDescription.ToQuestions())}</size>";
    }

    [SerializeField]
    private Image scenarioImage;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private ExtendedButton extendedButton;
    [SerializeField]
    private ScenarioInfo scenarioInfo;
    [SerializeField]
    private Image checkmarkImage;
    [SerializeField]
    private string dialogueTitle;
    [SerializeField]
    private int subtitlyFontSize;

    private Campaign.CampaignData campaignData;
    private bool isComplete;
    public static bool forceReplayStory;
}
