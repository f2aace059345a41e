/*
 * Runs the in-game pause menu, which sits in front of other UI while it is enabled and closes
 * again on Escape or Continue. Enabling it resets its toggles, raises its canvas sorting order and
 * picks the abandon button label from campaign progress; disabling it restores the saved sorting
 * order. Its buttons show the read-only seed, open settings, save and quit to the main menu, or
 * restart or abandon the run after sending an analytics event.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EscapeMenuUI : MonoBehaviour
{
    [SerializeField]
    private MapAttributesController mapAttributesController;
    [SerializeField]
    private TMP_InputField seedInputField;
    
    // Settings
    [SerializeField]
    private SettingsUI settingsUI;

    [SerializeField]
    private GameObject menuHolder;
    
    [SerializeField]
    private Canvas uiCanvas;
    
    [SerializeField]
    private ExtendedToggle[] toggles;

    [SerializeField] private Localize abandonLocalize;
    
    /// <summary>
    /// Sorting order captured in Awake before OnEnable raises it, so OnDisable can restore it.
    /// </summary>
    private int defaultSortingOrder;

    void Awake()
    {
        if (uiCanvas != null)
        {
            defaultSortingOrder = uiCanvas.sortingOrder;
        }
        settingsUI.Init();
    }

    private void OnEnable()
    {
        foreach (var toggle in toggles)
        {
            toggle.isOn = false;
        }
        
        menuHolder.SetActive(true);
        transform.SetAsLastSibling();

        if (uiCanvas != null)
        {
            // 999 puts this canvas in front of canvases with a lower sorting order while the menu
            // is open.
            uiCanvas.sortingOrder = 999;
        }

        // With no campaign data this counts as not finished, so the label falls back to
        // ABANDON_GAME.
        bool areObjectivesFinished = GameManager.CampaignData?.isObjectivesFinished ?? false;
        abandonLocalize.SetTerm(areObjectivesFinished ? "PROCEED_TO_CAMPAIGN" : "ABANDON_GAME");
    }

    private void OnDisable()
    {
        if (uiCanvas != null)
        {
            uiCanvas.sortingOrder = defaultSortingOrder;
        }
    }

    void Update()
    {
        // Cancels settings pop-up
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape first closes the settings panel and returns to the menu; only a second press
            // closes the menu itself.
            if (settingsUI.gameObject.activeInHierarchy)
            {
                settingsUI.gameObject.SetActive(false);
                menuHolder.SetActive(true);
            }
            else
            {
                Continue();
            }
        }
    }

    public void Init(PlayData playData)
    {
        seedInputField.readOnly = true;
        seedInputField.text = playData.header.seed;
    }

    public void Settings()
    {
        menuHolder.SetActive(false);
        settingsUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// The campaign and the current game are saved, when present, before the main menu loads.
    /// </summary>
    public void Quit()
    {
        if (GameManager.CampaignData != null)
        {
            SaveLoad.SaveCampaign(GameManager.CampaignData);
        }

        if (GameManager.Instance != null)
        {
            SaveLoad.SaveGame((PlayData)GameManager.Instance.GetState());
        }
        
        GameLoader.Instance.LoadMainMenu();
    }

    /// <summary>
    /// The event is sent under the "abandonGame" name with gameOverType "restart" before the run
    /// restarts; the "components" entry reports the Electronics resource.
    /// </summary>
    public void RestartGame()
    {
        // ANALYTICS
        Dictionary<string, object> customData = new Dictionary<string, object>()
            {
                {"gameplayID", GameManager.Instance.PlayData.header.gameplayID},
                {"missionName", GameManager.Instance.PlayData.header.scenarioId},
                {"gameplayTurnNumber", GameManager.Instance.PlayData.header.turnNumber},
                {"gameplayPopulation", GameManager.Instance.PlayData.header.population},
                {"happiness", GameManager.Instance.PlayData.happiness},
                {"energy", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Energy) },
                {"food", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Food) },
                {"water", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Water) },
                {"metal", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Metal) },
                {"glass", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Glass) },
                {"components", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Electronics) },
                {"totalColonyValue", GameManager.Instance.PlayData.GetTotalColonyValue() },
                {"gameOverType", "restart"}
            };
        HelperTools.SendAnalytics("abandonGame", customData);

        GameManager.Instance.RestartRun();
    }

    public void AbandonGame()
    {
        // Sandbox runs send no analytics, but every run is abandoned.
        if (!GameManager.Instance.PlayData.scenarioData.isSandbox)
        {
            // ANALYTICS
            Dictionary<string, object> customData = new Dictionary<string, object>()
            {
                {"gameplayID", GameManager.Instance.PlayData.header.gameplayID},
                {"missionName", GameManager.Instance.PlayData.header.scenarioId},
                {"gameplayTurnNumber", GameManager.Instance.PlayData.header.turnNumber},
                {"gameplayPopulation", GameManager.Instance.PlayData.header.population},
                {"happiness", GameManager.Instance.PlayData.happiness},
                {"energy", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Energy) },
                {"food", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Food) },
                {"water", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Water) },
                {"metal", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Metal) },
                {"glass", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Glass) },
                {"components", GameManager.Instance.PlayData.GetResourceValue(EResourceType.Electronics) },
                {"totalColonyValue", GameManager.Instance.PlayData.GetTotalColonyValue() },
                {"gameOverType", "abandon"}
            };
            HelperTools.SendAnalytics("abandonGame", customData);
        }
        GameManager.Instance.AbandonRun();
    }
    
    public void Continue()
    {
        gameObject.SetActive(false);
    }
}
