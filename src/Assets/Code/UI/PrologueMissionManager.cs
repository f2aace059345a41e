/*
 * Shows the campaign's mission buttons and unlocks them from the campaign's current mission index.
 * It also keeps a static replay-story flag, shared by every MissionSelectionUI, in step with a
 * toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PrologueMissionManager : MonoBehaviour
{
    [SerializeField]
    private MissionSelectionUI[] missionSelection;

    [SerializeField]
    private ExtendedToggle forceReplayToggle;

    private Campaign.CampaignData campaignData;

    public void Show(Campaign.CampaignData campaignData)
    {
        this.campaignData = campaignData;

        for (int i = 0; i < missionSelection.Length; i++)
        {
            missionSelection[i].Init(campaignData);
        }

        UpdateData();

        gameObject.SetActive(true);
    }

    public void OnReplayStory(bool forceReplayStory)
    {
        MissionSelectionUI.forceReplayStory = forceReplayStory;
    }

    private void UpdateData()
    {
        // The static flag is synced from the toggle on each Show. OnReplayStory then updates it
        // whenever the toggle changes.
        MissionSelectionUI.forceReplayStory = forceReplayToggle.isOn;

        for (int i = 0; i < missionSelection.Length; i++)
        {
            // Mission i is available in debug mode or when i is at most currentMissionIndex. The
            // second flag is set only for missions before the current one. For example, with index
            // 2, missions 0 to 2 are available and only 0 and 1 get the second flag.
            missionSelection[i].UpdateAvailable(GameManager.debugMode || i <= campaignData.currentMissionIndex, i < campaignData.currentMissionIndex);
        }
    }
}
