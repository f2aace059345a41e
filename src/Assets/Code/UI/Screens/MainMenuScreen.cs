/*
 * Runs the main menu: it replaces the music, wires the mode toggles to their panels, and shows a
 * continue entry for the newest save among campaign and scenario slots. Behind the menu it loads a
 * randomly chosen preview save into GameManager and moves the camera through that save's stored
 * locations and zoom levels, one every waitTimeBetweenScenes seconds. A static cache keyed by game
 * mode and slot string holds each slot's header and preview sprite. LoadSlotPlayHeader fills the
 * cache, while DeleteSlotPlayHeader and OnDestroy empty it. RefreshContinue and Continue pick the
 * newest save the same way: campaign slots are scanned first, so a scenario save wins only with a
 * strictly later date.
 */
using Sirenix.Serialization;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Unity.Services.Analytics;
using Unity.Services.Core.Environments;

public class MainMenuScreen : UIScreen
{
    private const bool GENERATE_PREVIEW_LEVEL = true;

    /// <summary>
    /// Passed to SteamFriends.OpenStoreOverlay by OpenSteamPage.
    /// </summary>
    private const uint STEAM_APP_ID = 0u;

    [SerializeField]
    private float waitTimeBetweenScenes = 30f;

    [SerializeField]
    private TextMeshProUGUI versionText;

    [SerializeField]
    private SoundInfo[] musicData;

    [Header("Level preview")]
    [SerializeField]
    private Image fadeImage;
    /// <summary>
    /// Each entry pairs a save file, parsed as PlayData JSON, with camera locations and zoom
    /// values. The zoom array is indexed in step with the locations array, so it needs at least as
    /// many elements.
    /// </summary>
    [SerializeField]
    private Set2<TextAsset, Set2<Location[], int[]>>[] previewHeaderSaves;
    [SerializeField]
    private DepthController depthController;
    [SerializeField]
    private CameraBehavior cameraBehaviour;

    [Header("Intro")]

    [SerializeField]
    private bool messageOnlyInDemo;

    [SerializeField]
    private string introMessageKey;

    [SerializeField]
    private string steamPageLink;

    [Header("Menu Buttons")]

    [SerializeField]
    private TextMeshProUGUI tLastSave;

    [SerializeField]
    private TextMeshProUGUI[] tLockedCaptions;

    [SerializeField]
    private ExtendedToggle bContinue;
    [SerializeField]
    private ExtendedButton bWishlist;
    [SerializeField]
    private ExtendedToggle bCampaign;
    [SerializeField]
    private ExtendedToggle bScenario;
    [SerializeField]
    private ExtendedToggle bSandbox;
    [SerializeField]
    private ExtendedToggle bDailyChallenge;
    [SerializeField]
    private ExtendedToggle bSettings;
    [SerializeField]
    private ExtendedToggle bCredits;
    [SerializeField]
    private ExtendedToggle bQuit;

    [Header("Panels")]
    [SerializeField]
    private SlotsPanelUI pSlots;
    [SerializeField]
    private CampaignPanelUI pCampaign;
    [SerializeField]
    private ScenarioPanelUI pScenario;
    [SerializeField]
    private SettingsUI pSettings;
    [SerializeField]
    private SandboxPanelUI pSandbox;

    /// <summary>
    /// The panel last opened through SelectPanel, or null. It decides whether closing a toggle also
    /// hides the slots panel.
    /// </summary>
    private PanelUI activePanel;

    /// <summary>
    /// Static, so the welcome dialog is shown at most once per run, even when the menu scene is
    /// loaded again.
    /// </summary>
    private static bool displayedIntro;
    /// <summary>
    /// Shared by every instance and by the static helpers below. Slot numbers are strings, in the
    /// same form passed to SaveLoad.
    /// </summary>
    private static readonly Dictionary<(EGameMode, string slotNumber), (PlayDataHeader header, Sprite previewImage)> CachedSlotsInfo = new Dictionary<(EGameMode, string), (PlayDataHeader header, Sprite previewImage)>();

    public override void UpdateData(bool immediateUpdate = false)
    {
    }

    public override ScreenType GetScreenType() => ScreenType.MainMenu;

    public override void Init()
    {
        base.Init();
    }

    private void Start()
    {
        // Music is stopped first so the previous scene's track does not keep playing under the
        // menu tracks.
        SoundManager.Stop(ESoundType.Music);

        bWishlist.gameObject.SetActive(false);

        versionText.text = Application.version;

        foreach (SoundInfo sound in musicData)
        {
            SoundManager.Play(sound, forcePlay: false);
        }

        //Localize "Locked" texts
        foreach (TextMeshProUGUI text in tLockedCaptions)
        {
            text.text = HelperTools.Localize("PATCH_LOCKED");
        }

        // Panels are initialised before RefreshContinue reads slot counts and game modes from the
        // campaign and scenario panels.
        InitButtons();
        InitPanels();
        RefreshContinue();

        if (previewHeaderSaves.Length > 0)
        {
            // The integer overload of Random.Range excludes its upper bound, so with 3 preview
            // saves the index is 0, 1 or 2.
            var step = HelperTools.GetElement(previewHeaderSaves, UnityEngine.Random.Range(0, previewHeaderSaves.Length));
            PlayData data = JsonUtility.FromJson<PlayData>(step.value1.text);
            GameManager.Instance.SetState(data);
            // The tour starts at the first stored location of the chosen save.
            StartCoroutine(PlayNextPreviewScene(step.value2, 0));
        }
        else
        {
            Debug.LogError("No savefiles for preview in the main menu");
        }

        if (!displayedIntro && !string.IsNullOrEmpty(introMessageKey) && !messageOnlyInDemo)
        {
            displayedIntro = true;
            UIManager.Instance.modalDialog.Show(HelperTools.Localize("WELCOME"), HelperTools.Localize(introMessageKey.ToUpper()));
        }

        CheckAchievements();
    }

    /// <summary>
    /// allStars starts true, so the achievement is also set when there are no Custom scenarios.
    /// PlayerPrefs.GetInt returns 0 for a missing key, so a scenario with no stored stars counts as
    /// below 5.
    /// </summary>
    private void CheckAchievements()
    {
        bool allStars = true;
        foreach (var scenario in DataManager.Instance.GetScenarios())
        {
            if (scenario.playType == ScenarioInfo.EPlayType.Custom && PlayerPrefs.GetInt("SCENARIO_STARS_" + scenario.id.ToUpper()) < 5)
            {
                allStars = false;
                break;
            }
        }
        if (allStars)
            HelperTools.Set(ESteamAchievement.HaveAllFreePlayMissions5Stars);
    }

    /// <summary>
    /// Rather than looping, each run starts a new coroutine for the next index after the wait. With
    /// 4 locations, index 3 is followed by (3 + 1) % 4 = 0, so the tour wraps around.
    /// </summary>
    private IEnumerator PlayNextPreviewScene(Set2<Location[], int[]> locationsZoomPairs, int nextIndex)
    {
        depthController.ChangeDepth(locationsZoomPairs.value1[nextIndex].z, false);
        cameraBehaviour.SetCamera(locationsZoomPairs.value1[nextIndex]);
        cameraBehaviour.SetHardZoom(locationsZoomPairs.value2[nextIndex]);

        // The overlay is darker when the location's z is 0 and lighter at any other depth.
        fadeImage.color = locationsZoomPairs.value1[nextIndex].z == 0 ? 
            new Color(0f, 0f, 0f, 0.15686275f) : 
            new Color(0f, 0f, 0f, 0.05882353f);

        yield return new WaitForSeconds(waitTimeBetweenScenes);
        StartCoroutine(PlayNextPreviewScene(locationsZoomPairs, (nextIndex + 1) % locationsZoomPairs.value1.Length));
    }

    private void OnDestroy()
    {
        // Clearing the static cache makes the next menu instance reread headers and sprites from
        // disk.
        CachedSlotsInfo.Clear();
    }

    /// <summary>
    /// Init buttons on main page with settings, results and credits actions
    /// </summary>
    private void InitButtons()
    {
        // Continue runs on every value change, whether the toggle turns on or off.
        bContinue.onValueChanged.AddListener((bool b) => Continue());

        bCampaign.onValueChanged.AddListener((bool b) => SelectPanel(b, true, pCampaign));
        bCampaign.interactable = true;
        bScenario.onValueChanged.AddListener((bool b) => SelectPanel(b, true, pScenario));
        bSettings.onValueChanged.AddListener((bool b) => SelectPanel(b, false, pSettings));
        bSandbox.onValueChanged.AddListener((bool b) => SelectPanel(b, true, pSandbox));
        bQuit.onValueChanged.AddListener((bool b) => QuitGame());
    }

    private void InitPanels()
    {
        pSlots.Init();
        pCampaign.Init();
        pScenario.Init();
        pSettings.Init();
        pSandbox.Init();

        SetConnectedPanels(pCampaign);
        SetConnectedPanels(pScenario);
        SetConnectedPanels(pSandbox);

        pSlots.OnDeleteSlot += (id) => RefreshContinue();
    }

    private void SetConnectedPanels(PanelWithSlotsUI panel)
    {
        panel.SetSlot(pSlots);
    }

    /// <summary>
    /// Turning a panel on shows the slots panel only if showSlots is set, and makes that panel
    /// active. Turning off the active panel hides the slots panel and clears activePanel. Turning
    /// off a panel that is not active leaves both untouched, so the slots panel shown for a newer
    /// active panel stays visible.
    /// </summary>
    private void SelectPanel(bool active, bool showSlots, PanelUI panel)
    {
        if (active || activePanel == panel)
        {
            pSlots.Show(active && showSlots);
        }
        if (!active && activePanel == panel)
        {
            activePanel = null;
        }
        else if (active)
        {
            activePanel = panel;
        }
        panel.Show(active);
    }

    public void OpenSteamPage()
    {
        SteamFriends.OpenStoreOverlay(STEAM_APP_ID);
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// With no save, the continue button and last-save label are hidden. Otherwise the newest save
    /// is found and written into the label.
    /// </summary>
    public void RefreshContinue()
    {
        bool canContinue = CanContinue();
        bContinue.interactable = canContinue;
        tLastSave.gameObject.SetActive(canContinue);
        bContinue.gameObject.SetActive(canContinue);

        if (canContinue)
        {
            // Because the scan starts at MinValue and compares with <=, a tie keeps the slot
            // scanned first, and a save dated exactly MinValue never wins.
            DateTime lastDateTime = DateTime.MinValue;
            EGameMode mode = EGameMode.Campaign;
            int slot = 0;

            for (int i = 0; i < pCampaign.SlotsCount; i++)
            {
                if (SaveLoad.HasSavedCampaign(i.ToString()))
                {
                    try
                    {
                        var campaign = SaveLoad.LoadCampaign(i.ToString());
                        var dateTime = campaign.dateTime;
                        if (dateTime <= lastDateTime) continue;

                        lastDateTime = dateTime;
                        mode = pCampaign.GameMode;
                        slot = i;

                        // When a campaign has a mission in progress, its game header is loaded
                        // into the cache ahead of use.
                        if (campaign.isMissionActive)
                        {
                            LoadSlotPlayHeader(pCampaign.GameMode, i.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // A slot that fails to load is logged with a 1-based number and skipped.
                        Debug.LogError($"Can't load campaign slot {i + 1}:\n" + ex);
                    }
                }
            }

            for (int i = 0; i < pScenario.SlotsCount; i++)
            {
                if (SaveLoad.HasSaveGame(pScenario.GameMode, i.ToString()))
                {
                    try
                    {
                        // Scenario dates come from the cached header, so repeated refreshes do not
                        // reread the file.
                        var header = LoadSlotPlayHeader(pScenario.GameMode, i.ToString()).header;
                        if (header.dateTime <= lastDateTime) continue;

                        lastDateTime = header.dateTime;
                        mode = pScenario.GameMode;
                        slot = i;
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"Can't load scenario slot {i + 1}:\n" + ex);
                    }
                }
            }

            // If every slot failed to load, the mode is still Campaign and the date is still
            // MinValue, so no label text is written.
            if (mode == EGameMode.Campaign && lastDateTime > DateTime.MinValue)
            {
                Campaign.CampaignData campaignData = SaveLoad.LoadCampaign(slot.ToString());
                // The "MMMM" format writes the month name in the current culture.
                tLastSave.text = $"{HelperTools.Localize("CAMPAIGN")} [{campaignData.dateTime.ToString("dd MMMM yyyy")} {campaignData.dateTime:HH:mm}]";
            }
            else if (mode == pScenario.GameMode)
            {
                var header = LoadSlotPlayHeader(mode, slot.ToString()).header;
                tLastSave.text = $"{HelperTools.Localize("FREEPLAY")} [{header.dateTime.ToString("dd MMMM yyyy")} {header.dateTime:HH:mm}]";
            }
        }
    }

    /// <summary>
    /// Only checks that a save exists without loading it, so an unreadable save still enables the
    /// button.
    /// </summary>
    private bool CanContinue()
    {
        for (int i = 0; i < pCampaign.SlotsCount; i++)
        {
            if (SaveLoad.HasSavedCampaign(i.ToString()))
                return true;
        }

        for (int i = 0; i < pScenario.SlotsCount; i++)
        {
            if (SaveLoad.HasSaveGame(pScenario.GameMode, i.ToString())) 
                return true;
        }

        return false;
    }

    /// <summary>
    /// Repeats RefreshContinue's newest-save scan. hasSlot records whether any slot won.
    /// </summary>
    private void Continue()
    {
        bool hasSlot = false;
        DateTime lastDateTime = DateTime.MinValue;
        EGameMode mode = EGameMode.Campaign;
        int slot = 0;

        for (int i = 0; i < pCampaign.SlotsCount; i++)
        {
            if (SaveLoad.HasSavedCampaign(i.ToString()))
            {
                var dateTime = SaveLoad.LoadCampaign(i.ToString()).dateTime;
                if (dateTime <= lastDateTime) continue;

                hasSlot = true;
                lastDateTime = dateTime;
                mode = pCampaign.GameMode;
                slot = i;
            }
        }

        for (int i = 0; i < pScenario.SlotsCount; i++)
        {
            if (SaveLoad.HasSaveGame(pScenario.GameMode, i.ToString()))
            {
                var header = LoadSlotPlayHeader(pScenario.GameMode, i.ToString()).header;
                if (header.dateTime <= lastDateTime) continue;

                hasSlot = true;
                lastDateTime = header.dateTime;
                mode = pScenario.GameMode;
                slot = i;
            }
        }
        
        if (!hasSlot) return;

        if (mode == EGameMode.Campaign)
        {
            var campaign = SaveLoad.LoadCampaign(slot.ToString());
            GameManager.CampaignData = campaign;

            // A campaign with an active mission and a stored game loads that game. Any other
            // campaign opens the campaign screen with the loaded data. The callbacks run once
            // loading finishes.
            if (campaign.isMissionActive && SaveLoad.HasSaveGame(mode, slot.ToString()))
            {
                GameLoader.Instance.LoadGameFromMenu(() =>
                {
                    if (!GameManager.Instance.SetState(SaveLoad.LoadGame(mode, slot.ToString())))
                    {
                        // If SetState reports failure, the slot is handed to
                        // HelperTools.HandleLoadGameException.
                        HelperTools.HandleLoadGameException(mode, slot.ToString());
                    }
                });
            }
            else
            {
                GameLoader.Instance.LoadCampaign(() =>
                {
                    Campaign.CampaignUI.Instance.Init(campaign);
                });
            }
        }
        else
        {
            // Campaign data is cleared so the scenario game runs without a campaign attached.
            GameManager.CampaignData = null;
            GameLoader.Instance.LoadGameFromMenu(() =>
            {
                if (!GameManager.Instance.SetState(SaveLoad.LoadGame(mode, slot.ToString())))
                {
                    HelperTools.HandleLoadGameException(mode, slot.ToString());
                }
            });
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A cached entry is returned only while its save still exists. Otherwise the entry is dropped
    /// and the header is reloaded. Add cannot meet an existing key, because any earlier entry
    /// either returned above or was removed.
    /// </summary>
    public static (PlayDataHeader header, Sprite previewImage) LoadSlotPlayHeader(EGameMode mode, string slotNumber)
    {
        var id = (mode, slotNumber);

        if (CachedSlotsInfo.ContainsKey(id))
        {
            if (!SaveLoad.HasSaveGame(mode, slotNumber)) 
                CachedSlotsInfo.Remove(id);
            else 
                return CachedSlotsInfo[id];
        }

        var header = SaveLoad.LoadHeader(mode, slotNumber);
        var cachedData = (header, HelperTools.CreateSprite(header.previewImage));
        CachedSlotsInfo.Add(id, cachedData);

        return cachedData;
    }

    /// <summary>
    /// The cache entry is removed before the save is deleted, so a later LoadSlotPlayHeader does
    /// not return the deleted slot.
    /// </summary>
    public static void DeleteSlotPlayHeader(EGameMode mode, string slotNumber)
    {
        var id = (mode, slotNumber);
        if (CachedSlotsInfo.ContainsKey(id)) CachedSlotsInfo.Remove(id);

        SaveLoad.DeleteGame(mode, slotNumber);
    }
}
