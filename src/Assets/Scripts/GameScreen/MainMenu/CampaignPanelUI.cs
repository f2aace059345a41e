/*
 * Sets up a new campaign in a save slot. The player picks a slot from the shared slot panel, then
 * one of two campaign-type toggles, which shows the START button. Pressing START builds fresh
 * campaign data, saves it, stores it as the current campaign and loads the campaign screen with
 * it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampaignPanelUI : PanelWithSlotsUI
{
    [SerializeField]
    private ToggleGroup campaignToggleGroup;
    private int selectedSlotId;

    public override EGameMode GameMode => EGameMode.Campaign;
    public override int SlotsCount => 4;


    public override void Init()
    {
        base.Init();
        bAction.buttonText.text = HelperTools.Localize("START");
    }

    public void OnToggleCasualCampaign(bool isOn)
    {
        // Values 0 and 1 are cast to ECampaign when the campaign is created; turning a toggle off
        // leaves the last value in place.
        if (isOn) selectedSlotId = 0;
        bAction.gameObject.SetActive(isOn);
    }
    public void OnToggleNormalCampaign(bool isOn)
    {
        if (isOn) selectedSlotId = 1;
        bAction.gameObject.SetActive(isOn);
    }

    protected override void RefreshPanel(bool freeSlot) { }

    protected override void OnSelectSlot(int id, bool free)
    {
        base.OnSelectSlot(id, free);

        // Clearing the toggles hides START until a campaign type is chosen for the new slot.
        campaignToggleGroup.SetAllTogglesOff(true);
        bAction.gameObject.SetActive(false);
    }

    protected override void OnActionButton()
    {
        Campaign.CampaignData campaign = new Campaign.CampaignData();
        campaign.gameVersion = Application.version;
        campaign.slotNumber = slotsPanel.SelectedSlot.ToString();
        campaign.dateTime = System.DateTime.Now;
        campaign.type = (ECampaign)selectedSlotId;
        SaveLoad.SaveCampaign(campaign);
        GameManager.CampaignData = campaign;
        GameLoader.Instance.LoadCampaign(() => Campaign.CampaignUI.Instance.Init(campaign));
    }
}
