/*
 * Shows one save slot in a toggle group. Init first registers the toggle and id through the base
 * class, then looks for a saved campaign or saved game under that id and fills the preview, title
 * and time from it. Free is true only when nothing was found or loading threw. A campaign with an
 * active mission is shown from its mission's play header; otherwise it is shown from the chapter
 * at currentMissionIndex. Exceptions are logged and the slot is then shown as empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SlotItemUI : ToggleItemUI
{
    [SerializeField] private Image previewImage;
    [SerializeField] private Sprite emptySlotSprite;
    [SerializeField] private TextMeshProUGUI tFree;
    [SerializeField] private GameObject goSave;
    [SerializeField] private TextMeshProUGUI tTitle;
    [SerializeField] private TextMeshProUGUI tTime;
    
    /// <summary>
    /// Supplies the chapter sprites, offsets and missions used to show a campaign that has no
    /// active mission.
    /// </summary>
    [SerializeField] private Campaign.CampaignInfo campaignInfo;
    
    public EGameMode Mode { get; private set; }
    public bool Free { get; private set; }

    private Campaign.CampaignData campaign;
    private PlayDataHeader header;

    public void Init(int id, EGameMode mode, ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<int> onSelect, UnityEngine.Events.UnityAction<int> onDeselect)
    {
        // The base Init sets Id, and every save lookup below uses that Id.
        Init(id, toggleGroup, onSelect, onDeselect);

        Mode = mode;
        // In Campaign mode with no saved campaign, control falls through to the plain save-game
        // check for the same mode.
        if (mode == EGameMode.Campaign && SaveLoad.HasSavedCampaign(Id.ToString()))
        {
            try
            {
                campaign = SaveLoad.LoadCampaign(Id.ToString());
                if (campaign.isMissionActive)
                {
                    var (playHeader, sprite) = MainMenuScreen.LoadSlotPlayHeader(EGameMode.Campaign, Id.ToString());
                    tTitle.text = DataManager.Instance.GetScenarioInfo(playHeader.scenarioId).MissionName;
                    previewImage.sprite = sprite;
                    // Resets the offset, which the chapter branch may have moved, so a reused item
                    // does not keep it.
                    previewImage.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
                else
                {
                    // The clamped index is written back into the loaded campaign. For example,
                    // index 7 with 5 chapters becomes 4, and a negative index becomes 0.
                    campaign.currentMissionIndex = Mathf.Clamp(campaign.currentMissionIndex, 0, campaignInfo.chapters.Length - 1);
                    previewImage.sprite = campaignInfo.chapters[campaign.currentMissionIndex].backgroundSprite;
                    previewImage.GetComponent<RectTransform>().anchoredPosition = campaignInfo.chapters[campaign.currentMissionIndex].backgroundOffset;                    
                    // Uses the scenario's mission name when scenarioInfo exists, and falls back to
                    // the mission's GetTitle otherwise.
                    tTitle.text = campaignInfo.chapters[campaign.currentMissionIndex].Mission.scenarioInfo?.MissionName ?? campaignInfo.chapters[campaign.currentMissionIndex].Mission.GetTitle(campaignInfo);
                }
                // The date shows the full month name from the current culture, followed by a
                // 24-hour time.
                tTime.text = $"{campaign.dateTime.ToString("dd MMMM yyyy")} {campaign.dateTime.ToString("HH:mm")}";        

                Free = false;
            }
            catch (System.Exception e)
            {
                previewImage.sprite = emptySlotSprite;
                Free = true;
                Debug.LogError($"Can't load campaign id {id}:\n{e}");
            }
        }
        else if (SaveLoad.HasSaveGame(mode, Id.ToString()))
        {
            try
            {
                // Clears any campaign kept from an earlier Init of this reused item.
                campaign = null;
                var (playHeader, sprite) = MainMenuScreen.LoadSlotPlayHeader(mode, Id.ToString());
                header = playHeader;
                previewImage.sprite = sprite;
                tTitle.text = DataManager.Instance.GetScenarioInfo(header.scenarioId).MissionName;
                tTime.text = $"{header.dateTime.ToString("dd MMMM yyyy")} {header.dateTime.ToString("HH:mm")}";        

                Free = false;
            }
            catch (System.Exception e)
            {
                previewImage.sprite = emptySlotSprite;
                Free = true;
                Debug.LogError($"Can't load save game id {id}:\n{e}");
            }
        }
        else
        {
            previewImage.sprite = emptySlotSprite;
            Free = true;
        }
        
        // Exactly one of the "free" label and the save details is visible.
        tFree.gameObject.SetActive(Free);
        goSave.SetActive(!Free);
        
        gameObject.SetActive(true);
    }
}
