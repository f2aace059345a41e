/*
 * Loads the main menu, campaign, game and dialogue scenes additively on top of the scene holding
 * this loader, unloading the previous one first, and shows a loading screen while they load. Each
 * public load method stores a callback in the static gameLoadCallback and starts
 * DisplayLoadingProgress, which drives the progress bar and then either fades the screen out or
 * waits for a key press. OnSceneLoaded and OnSceneUnloaded swap the loader's audio listener,
 * camera and mixer snapshots and run the callback when no tip is shown. In tip mode, Update
 * finishes the load once the player clicks or presses a key, restoring the mixer volumes saved
 * earlier.
 */
using System.Collections;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameLoader : MonoBehaviour
{
    public const string MAIN_MENU_SCENE = "ReworkedMainMenu";
    public const string CAMPAIGN_SCENE = "Campaign";

    private static GameLoader instance;

    public static GameLoader Instance
    {
        get
        {
            // Lazy lookup on first access; returns null if no GameLoader exists in any loaded
            // scene.
            if (instance == null)
            {
                instance = FindObjectOfType<GameLoader>();
            }

            return instance;
        }
    }

    private static string MainMenuSceneName => MAIN_MENU_SCENE;

    [SerializeField] private Image loadingImage;

    [SerializeField] private ExtendedButton nextTipButton;

    [SerializeField] private GameObject loadingGO;

    [SerializeField] private TMPro.TextMeshProUGUI pressAnyKeyText;

    [SerializeField] private TMPro.TextMeshProUGUI tipText;

    [SerializeField] private int numberOfTips;

    [SerializeField] private AudioListener audioListener;

    [SerializeField] private AudioMixer audioMixer;

    [SerializeField] private AudioMixerSnapshot normalAudioSnapshot;

    [SerializeField] private AudioMixerSnapshot muteAudioSnapshot;

    [SerializeField] private CanvasGroup loadingCanvasGroup;

    [SerializeField] private Camera loaderCamera;

    private float volumeSound, volumeUI;

    private static UnityAction gameLoadCallback;

    public static bool proceedToChapterSelection;

    /// <summary>
    /// True whenever more than one scene is loaded; Awake and Start use it to skip setup when the
    /// loader starts while another scene is already present.
    /// </summary>
    public static bool IsGameLoaded => SceneManager.sceneCount > 1;

    public static void RestartGame()
    {
        SceneManager.LoadScene("Loader");
    }

    private bool isWaitingForClick;

    private bool displayingTip;

    private float deltaTime;

    public bool IsLoading => loadingGO.activeInHierarchy;

    private int tipIndex;

    public void LoadMainMenu(bool proceedToChapterSelection = false)
    {
        SoundManager.Stop(ESoundType.SFX);
        SoundManager.Stop(ESoundType.WorldSFX);
        // The flag is set before the early return, so it changes even when the menu is already
        // active.
        GameLoader.proceedToChapterSelection = proceedToChapterSelection;
        var currentSceneName = SceneManager.GetActiveScene().name;
        if (currentSceneName == MainMenuSceneName)
        {
            return;
        }

        // The "Loader" scene is never unloaded here; only a different active scene is replaced.
        if (currentSceneName != "Loader")
        {
            SceneManager.UnloadSceneAsync(currentSceneName);
        }

        InputController.Instance.Reset();
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync(MainMenuSceneName, LoadSceneMode.Additive)));
    }

    private async void Awake()
    {
        if (IsGameLoaded)
        {
            return;
        }

        InitializationOptions serviceOptions = new InitializationOptions();
        serviceOptions.SetEnvironmentName("production");
        await UnityServices.InitializeAsync(serviceOptions);
    }

    private void Start()
    {
        if (IsGameLoaded)
        {
            return;
        }

        // Initialises LeanTween before any tween runs.
        LeanTween.init(3200);
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        // The events are subscribed first, so OnSceneLoaded also fires for this first menu load.
        SceneManager.LoadScene(MainMenuSceneName, LoadSceneMode.Additive);
    }

    private void OnDestroy()
    {
        // The scene events are static, so the handlers must be removed or they would keep pointing
        // at a destroyed loader.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    public void RestartRun(PlayData playData, Campaign.CampaignData campaignData)
    {
        SoundManager.Stop(ESoundType.UI);
        SoundManager.Stop(ESoundType.SFX);
        SoundManager.Stop(ESoundType.WorldSFX);
        InputController.Instance.Reset();
        var scenarioInfo = DataManager.Instance.GetScenarioInfo(playData.header.scenarioId);
        // The restart starts from a copy of the scenario template, carrying over only the chosen
        // difficulty.
        var copiedData = scenarioInfo.dataForCloning.Copy();
        copiedData.selectedDifficultyStars = playData.scenarioData.selectedDifficultyStars;
        gameLoadCallback = delegate
        {
            // A random-seed run gets a fresh seed, otherwise the saved seed is reused; story data
            // is rebuilt only if present, and victory conditions are passed only for Custom
            // scenarios.
            GameManager.Instance.StartNewGame(copiedData, playData.header.isSeedRandom ? ScenarioInfo.GetRandomSeed() : playData.header.seed, playData.header.isSeedRandom, playData.header.slotNumber, playData.header.gameMode, playData.header.scenarioId, playData.storyData == null ? null : new PlayData.StoryData(playData.storyData.localizationPrefix, playData.storyData.characters), scenarioInfo.playType == ScenarioInfo.EPlayType.Custom ? playData.scenarioData.mainVictoryConditions : null);
        };
        SceneManager.UnloadSceneAsync("Game");
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive), true));
    }

    public void LoadCampaign(UnityAction callback)
    {
        SoundManager.Stop(ESoundType.UI);
        SoundManager.Stop(ESoundType.SFX);
        SoundManager.Stop(ESoundType.WorldSFX);
        var currentSceneName = SceneManager.GetActiveScene().name;
        // Returning here leaves gameLoadCallback unchanged and the callback is never run, though
        // sounds are already stopped.
        if (currentSceneName == CAMPAIGN_SCENE)
        {
            return;
        }

        if (currentSceneName != "Loader")
        {
            SceneManager.UnloadSceneAsync(currentSceneName);
        }

        gameLoadCallback = callback;
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync(CAMPAIGN_SCENE, LoadSceneMode.Additive)));
    }

    public void LoadGameFromMenu(UnityAction callback)
    {
        gameLoadCallback = callback;
        SceneManager.UnloadSceneAsync(MainMenuSceneName);
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive), true));
    }

    public void LoadGameFromGame(UnityAction callback)
    {
        gameLoadCallback = callback;
        SceneManager.UnloadSceneAsync("Game");
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive), true));
    }

    public void LoadDialogueDirectly(UnityAction callback)
    {
        gameLoadCallback = callback;
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Dialogue", LoadSceneMode.Additive)));
    }

    public void LoadGameFromCampaign(UnityAction callback)
    {
        gameLoadCallback = callback;
        SceneManager.UnloadSceneAsync(CAMPAIGN_SCENE);
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive), true));
    }

    public void LoadGameFromDialogue(UnityAction callback)
    {
        gameLoadCallback = callback;
        SceneManager.UnloadSceneAsync("Dialogue");
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive), true));
    }

    public void LoadDialogueFromMenu(UnityAction callback)
    {
        gameLoadCallback = callback;
        SceneManager.UnloadSceneAsync(MainMenuSceneName);
        StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync("Dialogue", LoadSceneMode.Additive)));
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Making the new scene active is what lets LoadMainMenu and LoadCampaign later find it
        // through GetActiveScene.
        SceneManager.SetActiveScene(scene);
        // OnSceneUnloaded turns this listener back on, so it is only active between an unload and
        // the next load.
        audioListener.enabled = false;
        // In tip mode the callback is left for DisplayLoadingProgress, and audio and camera are
        // restored by Update after the player continues.
        if (!displayingTip)
        {
            gameLoadCallback?.Invoke();
            gameLoadCallback = null;
            normalAudioSnapshot.TransitionTo(0.1f);
            loaderCamera.enabled = false;
        }
    }

    private void OnSceneUnloaded(Scene scene)
    {
        audioListener.enabled = true;
        muteAudioSnapshot.TransitionTo(0.1f);
    }

    public bool IsWaitingForClick => isWaitingForClick;

    public void NextTip()
    {
        // Cycles through 1..numberOfTips, which must be positive; with 5 tips, index 5 gives 5 % 5
        // + 1 = 1 and index 3 gives 4.
        tipIndex = (tipIndex % numberOfTips) + 1;
        tipText.text = string.Format("<color=#FEE328><b>{0}:</b></color> {1}", HelperTools.Localize("TIP", ELocalizationCategory.Loading_tips).ToUpper(), HelperTools.Localize("TIP_" + tipIndex, ELocalizationCategory.Loading_tips));
    }

    private IEnumerator DisplayLoadingProgress(AsyncOperation async, bool displayTip = false)
    {
        nextTipButton.gameObject.SetActive(displayTip);
        displayingTip = displayTip;
        tipText.enabled = displayTip;
        // The integer overload of Random.Range excludes its upper bound, so the result is
        // 1..numberOfTips.
        tipIndex = UnityEngine.Random.Range(1, numberOfTips + 1);
        tipText.text = string.Format("<color=#FEE328><b>{0}:</b></color> {1}", HelperTools.Localize("TIP", ELocalizationCategory.Loading_tips).ToUpper(), HelperTools.Localize("TIP_" + tipIndex, ELocalizationCategory.Loading_tips));
        isWaitingForClick = false;
        pressAnyKeyText.enabled = false;
        loadingCanvasGroup.alpha = 1f;
        loadingGO.SetActive(true);
        loaderCamera.enabled = true;
        while (!async.isDone)
        {
            // The bar is held below 95% while loading; a progress of 0.5 shows 0.475.
            loadingImage.fillAmount = 0.95f * async.progress;
            yield return null;
        }

        loadingImage.fillAmount = 0.95f;
        if (displayTip)
        {
            // The current volumes are saved and then set to -100 dB so the loaded scene stays
            // silent until Update restores them.
            audioMixer.GetFloat("SoundVolume", out volumeSound);
            audioMixer.GetFloat("UIVolume", out volumeUI);
            audioMixer.SetFloat("SoundVolume", -100);
            audioMixer.SetFloat("UIVolume", -100);
        }

        // In tip mode the callback first runs here; otherwise OnSceneLoaded has usually already
        // run and cleared it, making this a no-op.
        gameLoadCallback?.Invoke();
        gameLoadCallback = null;
        // Two frames end after the callback before the bar is shown full.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        loadingImage.fillAmount = 1f;
        if (displayTip)
        {
            isWaitingForClick = true;
            clickWasMade = false;
            pressAnyKeyText.enabled = true;
            deltaTime = 0;
        }
        else
        {
            // Fades out over one second, then hides the screen and resets alpha so the next load
            // starts opaque.
            LeanTween.alphaCanvas(loadingCanvasGroup, 0f, 1f).setEase(LeanTweenType.easeOutCubic).setOnComplete(delegate
            {
                loadingGO.SetActive(false);
                loadingCanvasGroup.alpha = 1f;
            });
        }
    }

    public void DisableLoadingScreen()
    {
        // Stops every coroutine on this component, including a running DisplayLoadingProgress;
        // tweens already started and muted mixer volumes are not undone.
        StopAllCoroutines();
        isWaitingForClick = false;
        loadingGO.SetActive(false);
        loadingCanvasGroup.alpha = 1f;
    }

    private bool clickWasMade;

    public void OnClick()
    {
        clickWasMade = true;
    }

    private void Update()
    {
        if (isWaitingForClick)
        {
            deltaTime += Time.deltaTime;
            // Mouse clicks count only through OnClick; any other key press continues directly.
            if (clickWasMade || (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Mouse0)))
            {
                clickWasMade = false;
                SoundPlayer.Instance.PlaySound(EUISoundType.MouseDown);
                SoundPlayer.Instance.PlaySound(EUISoundType.UIHides);
                normalAudioSnapshot.TransitionTo(0.1f);
                loaderCamera.enabled = false;
                isWaitingForClick = false;
                pressAnyKeyText.enabled = false;
                LeanTween.alphaCanvas(loadingCanvasGroup, 0f, 1f).setEase(LeanTweenType.easeOutCubic).setOnComplete(delegate
                {
                    loadingGO.SetActive(false);
                    loadingCanvasGroup.alpha = 1f;
                });
                // Restores the volumes saved in DisplayLoadingProgress.
                audioMixer.SetFloat("SoundVolume", volumeSound);
                audioMixer.SetFloat("UIVolume", volumeUI);
            }
            else
            {
                // Blinks the prompt once per second: at deltaTime 2.4 the whole part is 2, so it
                // shows, and at 3.1 it hides.
                pressAnyKeyText.enabled = (int)deltaTime % 2 == 0;
            }
        }
    }
}
