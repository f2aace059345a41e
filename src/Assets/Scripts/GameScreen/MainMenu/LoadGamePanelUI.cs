/*
 * Shows the saved state of an occupied slot and loads it. RefreshPanel records the slot's mode and
 * id and fills in the screenshot, seed, turn and population from the slot header. The action
 * button uses those recorded values. Campaign slots with an active mission and a saved game resume
 * that game. Other campaign slots reopen the campaign screen. Non-campaign slots load their saved
 * game.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadGamePanelUI : PanelUI
{
    [SerializeField]
    protected GameObject mainPanel;

    [SerializeField]
    protected GameObject content;

    [SerializeField]
    protected ExtendedButton bAction;


    [Header("Save info")]
    [SerializeField]
    private Image imScreenshot;

    [SerializeField]
    private TextMeshProUGUI turnText;

    [SerializeField]
    private TextMeshProUGUI populationText;

    [SerializeField]
    private TMP_InputField seedInputField;


    public EGameMode Mode { get; private set; }

    public int Id { get; private set; }


    public override void Init()
    {
        // Removing existing listeners first means repeated Init calls leave exactly one handler.
        bAction.onClick.RemoveAllListeners();
        bAction.onClick.AddListener(OnActionButton);
        bAction.buttonText.text = HelperTools.Localize("LOAD");
        mainPanel.SetActive(true);
    }

    public void RefreshPanel(EGameMode mode, int id, bool free)
    {
        // A free slot returns early, so Mode, Id and the shown content keep the values from the
        // previous occupied slot.
        if (free) return;
        Mode = mode;
        Id = id;
        if (mode == EGameMode.Campaign)
        {
            // A campaign between missions has no play header to show, so the details are hidden.
            if (!SaveLoad.LoadCampaign(Id.ToString()).isMissionActive) 
            {
                content.SetActive(false);
                return;
            }
        } 
        content.SetActive(true);
        var slotHeader = MainMenuScreen.LoadSlotPlayHeader(mode, id.ToString());

        // Item1 is the header data and Item2 its sprite; the image stays visible only when a
        // sprite exists.
        if (slotHeader.Item1.previewImage != null)
            imScreenshot.sprite = slotHeader.Item2;
        imScreenshot.enabled = slotHeader.Item2 != null;
        seedInputField.text = slotHeader.Item1.seed;
        turnText.text = slotHeader.Item1.turnNumber.ToString();
        populationText.text = slotHeader.Item1.population.ToString();
    }

    protected void OnActionButton()
    {
        if(Mode == EGameMode.Campaign)
        {
            Campaign.CampaignData campaign = SaveLoad.LoadCampaign(Id.ToString());
            GameManager.CampaignData = campaign;
            if (campaign.isMissionActive && SaveLoad.HasSaveGame(Mode, Id.ToString()))
            {
                GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.SetState(SaveLoad.LoadGame(Mode, Id.ToString())));
            }
            else
            {
                GameLoader.Instance.LoadCampaign(() => Campaign.CampaignUI.Instance.Init(campaign));
            }
        }
        else
        {
            // Clearing the campaign keeps a scenario or sandbox load from inheriting a campaign
            // loaded earlier.
            GameManager.CampaignData = null;
            GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.SetState(SaveLoad.LoadGame(Mode, Id.ToString())));
        }
    }
}
