/*
 * Drives one colony run in the game scene: it builds or restores the run state (PlayData) and the
 * tile Level from a scenario or a save, steps turns, checks win and loss, and leaves to the
 * campaign or the main menu. A turn starts at ProceedNextTurn, which may first ask about migration
 * and then runs NextTurnCoroutine. That coroutine locks input, computes the turn, shows anomaly
 * and colony level-up popups one after another, updates deposits and map events, and saves. Other
 * scripts reach the manager through the static Instance and ask for recomputation with
 * ScheduleUpdateData or ScheduledUpdateColony, which LateUpdate applies once per frame. The static
 * BlockUserInteraction and CampaignData are shared with other code. SetState or a StartNewGame
 * overload must run before members that dereference playData or currentLevel are used.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using LeTai.TranslucentImage;
using AeLa.EasyFeedback;
using Campaign;
using EZCameraShake;
using LevelGeneration;
using Steamworks;
using Unity.Services.Analytics;

public class GameManager : MonoBehaviour
{
    public static class CampaignType
    {
        /// <summary>
        /// Exposes ECampaign.Casual under the name Type1.
        /// </summary>
        public const ECampaign Type1 = ECampaign.Casual;
    }

    /// <summary>
    /// Whole state of the running game, replaced by SetState or StartNewGame; it is null before
    /// either runs, and most members here dereference it without a check.
    /// </summary>
    private PlayData playData;

    /// <summary>
    /// When set, the scene only shows a level: SetState skips all game UI, Awake skips the popups,
    /// TrySave skips saving, and LayerController returns the serialized controller instead of the
    /// game screen's.
    /// </summary>
    [SerializeField] private bool isLevelPreview;
    [SerializeField] private LayersController layerController;
    [SerializeField] private GameObject uiHolder;
    [SerializeField] private ScreenRecorder screenRecorder;
    [SerializeField] private GameObject tilePrefab;
    [SerializeField] private GameObject linePrefab;
    [SerializeField] private GameObject discoveryPrefab;
    [SerializeField] private GameObject borderTilePrefab;
    [SerializeField] private GameObject stormTilePrefab;
    [SerializeField] private GameObject hurricanePrefab;

    [Header("Campaign")]
    [SerializeField] private Campaign.DialogueDisplay dialogueDisplay;
    [SerializeField] private CampaignInfo campaignInfo;
    [SerializeField] private IngameDialogueBridge[] dialogueBridges;

    [Header("Game victory/over")]
    [SerializeField] private VictoryModalDialog victoryDialogue;
    [SerializeField] private string demoWishlistLink;

    [Header("Icons")]
    [SerializeField] private Sprite[] penaltyIcons;
    [SerializeField] private Sprite[] conditionIcons;

    [SerializeField] private GameScreen gameScreen;
    [SerializeField] private SpriteArray[] alphaMaskSprites;
    [SerializeField] private Camera cameraComponent;
    [SerializeField] private Transform shadowMask;
    [SerializeField] private MigrationPopup migrationPopup;
    [SerializeField] private ColonyLevelUpPopup colonyLevelUpPopup;

    public ShaderController shaderController;

    /// <summary>
    /// Colour lookup texture used on the surface layer while winter is active; OnSelectDepth and
    /// SetWinterLUTCor swap it in.
    /// </summary>
    [SerializeField] private Texture winterLookupTextures;
    [SerializeField] private Volume renderVolume;
    /// <summary>
    /// Colour lookup override taken from renderVolume in Awake; it stays null when the profile has
    /// none.
    /// </summary>
    private ColorLookup renderColorLookup;

    [HideInInspector] public string[] skinCodes;
    [HideInInspector] public bool skinCodesInitiated;

    /// <summary>
    /// Static input lock, set while a turn is processed and cleared when play can resume;
    /// BlockedContentPanels reads it for other UI code.
    /// </summary>
    public static bool BlockUserInteraction;

    public GameObject landingAnimation;

    private Level currentLevel;
    private bool gameStarted;

    /// <summary>
    /// Progress of the active campaign, or null outside one; AbandonRun, ProgressCampaign and
    /// Victory branch on null to tell campaign runs from other runs.
    /// </summary>
    public static CampaignData CampaignData;

    // ------------------------------------------------------------------------

    #region IState implementation

    public IData GetState()
    {
        // Called before the header is stamped; unlike in StartNewGame, its return value is not
        // stored here.
        CurrentLevel.GetState();

        // Each capture stamps the local time, a fresh screenshot and the running build version, so
        // every save written from GetState carries an up-to-date header and preview.
        playData.header.dateTime = DateTime.Now;
        playData.header.previewImage = this.screenRecorder.MakeScreenshot();
        playData.header.gameVersion = Application.version;

        return playData;
    }

    public bool SetState(IData data)
    {
        // The explicit cast throws for an object that is not PlayData; a null argument is stored
        // in playData and makes the method return false.
        playData = (PlayData)data;
        if (playData == null)
            return false;

        // Runs before everything below that reads scenarioData; the lookup uses the scenario id
        // saved in the header.
        playData.scenarioData.SetReferences(DataManager.Instance.GetScenarioInfo(playData.header.scenarioId));

        if (!IsPreview)
        {
            // Preview levels skip the repair of tutorial research ids.
            FixOldSaveFiles(playData);
        }

        // Static flag shared by all buildings, set from the loaded scenario before the level is
        // rebuilt.
        Building.hasBadSoil = playData.scenarioData.HasAttribute(EMapAttribute.BadSoil);

        // The level is constructed from the saved levelData and then restored from the same data;
        // gameStarted is raised only after both steps.
        currentLevel = new Level(playData.levelData, tilePrefab, linePrefab, discoveryPrefab, borderTilePrefab, stormTilePrefab, hurricanePrefab);
        currentLevel.SetState(playData.levelData);
        gameStarted = true;

        shadowMask.localScale = new Vector3(playData.levelData.width + 0.375f, playData.levelData.height + 0.25f, 1); // 0.375, 0.25 - extra edges to cover the sides
        shadowMask.position = new Vector3(-6.0f, -3.0f);

        // Preview mode stops here: no screen switch, checklist, dialogue or turn announcement.
        if (!isLevelPreview)
        {
            UIManager.Instance.SetScreen(ScreenType.Game);

            // The goals checklist is set up only when the scenario has at least one small
            // objective; each completion calls back into OnCompleteMiniObjective.
            if (playData.scenarioData.smallObjectives != null && playData.scenarioData.smallObjectives.Length > 0)
                gameScreen.gameInputHandler.goalsChecklistUI.Init(PlayData, playData.scenarioData.smallObjectives, OnCompleteMiniObjective);

            if (playData.storyData != null && !String.IsNullOrEmpty(playData.storyData.localizationPrefix))
            {
                CampaignInfo.File missionFile = null;
                // missionNumber is one-based, so mission 3 reads chapters[2]; a missing scenario
                // or a number past the last chapter only logs a warning, and the dialogue then
                // opens with a null mission file.
                if (DataManager.Instance.GetScenarioInfo(playData.header.scenarioId) != null && DataManager.Instance.GetScenarioInfo(playData.header.scenarioId).missionNumber <= campaignInfo.chapters.Length)
                    missionFile = campaignInfo.chapters[DataManager.Instance.GetScenarioInfo(playData.header.scenarioId).missionNumber - 1].Mission;
                else
                    Debug.LogWarning("Can't find a chapter for scenario id: " + playData.header.scenarioId);

                // The dialogue bridge is matched to the story's localization prefix by
                // GetDialogueBridge, which returns null when none matches.
                gameScreen.gameInputHandler.dialogueDisplay.Open(playData.storyData, missionFile, campaignInfo.GetCharacters(playData.storyData.characters), GetDialogueBridge(playData.storyData.localizationPrefix));
            }
            
            // Refresh the screen, then recompute the colony, then announce the current turn's
            // events.
            gameScreen.UpdateData(playData);
            playData.UpdateColony();
            gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);
        }

        return true;
    }

    /// <summary>
    /// Repairs tutorial points whose custom type is TechnologyResearch but whose
    /// technologyToResearchID is empty, copying the ids from the scenario's dataForCloning. It
    /// scans small objectives first and then event triggers, and stops at the first broken point it
    /// finds; when there is none it returns without logging.
    /// </summary>
    private void FixOldSaveFiles(PlayData playData)
    {
        bool hasProblem = false;
        foreach (var small in playData.scenarioData.smallObjectives)
        {
            foreach (var point in small.tutorialPoints)
            {
                if (point.customTutorialType == TutorialPoint.ECustomTutorialType.TechnologyResearch && point.tutorialType == TutorialPoint.ETutorialType.Custom && string.IsNullOrEmpty(point.technologyToResearchID))
                {
                    hasProblem = true;
                    break;
                }
            }

            if (hasProblem) break;
        }

        if (!hasProblem)
        {
            foreach (var trigger in playData.scenarioData.eventTriggers)
            {
                foreach (var point in trigger.tutorialPoints)
                {
                    if (point.customTutorialType == TutorialPoint.ECustomTutorialType.TechnologyResearch && point.tutorialType == TutorialPoint.ETutorialType.Custom && string.IsNullOrEmpty(point.technologyToResearchID))
                    {
                        hasProblem = true;
                        break;
                    }
                }

                if (hasProblem) break;
            }
        }

        if (hasProblem)
        {
            Debug.LogWarning($"Has problems with save file. Fixing.");
        }
        else
        {
            return;
        }

        // The repair needs the scenario template; without it the save stays as loaded.
        var scenario = DataManager.Instance.GetScenarioInfo(playData.header.scenarioId);
        if (scenario == null)
        {
            Debug.LogWarning($"Can't fix. Scenario is not found.");
            return;
        }

        // Ids are copied by index, so the counts of objectives and triggers must match the
        // template exactly; otherwise nothing is changed.
        bool sizeProblem = false;
        if (playData.scenarioData.smallObjectives.Length != scenario.dataForCloning.smallObjectives.Length)
        {
            sizeProblem = true;
        }

        if (playData.scenarioData.eventTriggers.Length != scenario.dataForCloning.eventTriggers.Length)
        {
            sizeProblem = true;
        }

        if (sizeProblem)
        {
            Debug.LogWarning($"Can't fix. Tutorial size are different.");
            return;
        }

        // Same index check one level deeper: every objective and trigger must have as many
        // tutorial points as its template counterpart.
        for (int i = 0; i < playData.scenarioData.smallObjectives.Length; i++)
        {
            if (playData.scenarioData.smallObjectives[i].tutorialPoints.Length != scenario.dataForCloning.smallObjectives[i].tutorialPoints.Length)
            {
                sizeProblem = true;
                break;
            }
        }

        for (int i = 0; i < playData.scenarioData.eventTriggers.Length; i++)
        {
            if (playData.scenarioData.eventTriggers[i].tutorialPoints.Length != scenario.dataForCloning.eventTriggers[i].tutorialPoints.Length)
            {
                sizeProblem = true;
                break;
            }
        }

        if (sizeProblem)
        {
            Debug.LogWarning($"Can't fix. Tutorial size are different.");
            return;
        }

        // Every point's research id is overwritten from the template, not only the empty ones;
        // with 2 objectives of 3 points each, all 6 ids are copied.
        for (int j = 0; j < playData.scenarioData.smallObjectives.Length; j++)
        {
            for (int i = 0; i < playData.scenarioData.smallObjectives[j].tutorialPoints.Length; i++)
            {
                playData.scenarioData.smallObjectives[j].tutorialPoints[i].technologyToResearchID = scenario.dataForCloning.smallObjectives[j].tutorialPoints[i].technologyToResearchID;
            }
        }

        for (int j = 0; j < playData.scenarioData.eventTriggers.Length; j++)
        {
            for (int i = 0; i < playData.scenarioData.eventTriggers[j].tutorialPoints.Length; i++)
            {
                playData.scenarioData.eventTriggers[j].tutorialPoints[i].technologyToResearchID = scenario.dataForCloning.eventTriggers[j].tutorialPoints[i].technologyToResearchID;
            }
        }
        
        Debug.LogWarning($"Fixed.");
    }

    /// <summary>
    /// Deletes the slot's save first, so the abandoned run cannot be continued.
    /// </summary>
    public void AbandonRun()
    {
        SaveLoad.DeleteGame(this.PlayData.header.gameMode, this.PlayData.header.slotNumber);
        
        // In a campaign, the mission is marked neither active nor finished and saved before the
        // campaign scene loads; the campaign UI is initialised in the callback passed to
        // LoadCampaign.
        if (CampaignData != null)
        {
            CampaignData.isMissionActive = false;
            CampaignData.isObjectivesFinished = false;
            SaveLoad.SaveCampaign(CampaignData);

            GameLoader.Instance.LoadCampaign(() => { Campaign.CampaignUI.Instance.Init(CampaignData); });
        }
        else
        {
            GameLoader.Instance.LoadMainMenu();
        }
    }

    #endregion

    // ------------------------------------------------------------------------

    public AnimationsController AnimationController
    {
        get { return gameScreen.animationController; }
    }

    /// <summary>
    /// Attaches four saves to the bug report. Two are the files already on disk for this mode and
    /// slot, with an old_ prefix, and two are serialised from the current state, one for each value
    /// of the save flag. GetState runs twice here, so two screenshots are taken.
    /// </summary>
    public void AttachSavefileToFeedbackForm(FeedbackForm feedbackForm)
    {
        var report = feedbackForm.CurrentReport;
        var gameMode = playData.header.gameMode;
        var slotNumber = playData.header.slotNumber;

        report.AttachFile("old_" + playData.SaveName(true), SaveLoad.GetSaveFile(gameMode, slotNumber, true));
        report.AttachFile("old_" + playData.SaveName(false), SaveLoad.GetSaveFile(gameMode, slotNumber, false));
        report.AttachFile(playData.SaveName(true), SaveLoad.GetSaveFile(GetState() as PlayData, true));
        report.AttachFile(playData.SaveName(false), SaveLoad.GetSaveFile(GetState() as PlayData, false));

        // The campaign save is attached only when the slot has one.
        if (SaveLoad.HasSavedCampaign(slotNumber))
            report.AttachFile(Campaign.CampaignData.SaveName(slotNumber), SaveLoad.GetSaveFile(CampaignData));
    }

    public void ToggleBlockUI(bool isOn)
    {
        BlockUserInteraction = isOn;
    }

    #region UI overlap prevention methods

    /// <summary>
    /// A new array is built on every read: it is empty when input is not blocked, and otherwise
    /// holds the five resource, colony and book panels listed below.
    /// </summary>
    public static EContentPanelUI[] BlockedContentPanels
    {
        get
        {
            if(!BlockUserInteraction)
                return new EContentPanelUI[0];

            return new[]
            {
                EContentPanelUI.ResTopLeft, EContentPanelUI.ResTopRight, EContentPanelUI.ResBottom, EContentPanelUI.Colony, EContentPanelUI.Book
            };
        }
        
    }

    #endregion

    /// <summary>
    /// Passes int.MinValue, the most negative int, as the energy change, so the stock drops as far
    /// as AddResource allows; derived data is then recomputed.
    /// </summary>
    public void ForceBlackout()
    {
        playData.AddResource(EResourceType.Energy, int.MinValue, false);
        playData.UpdateData();
    }
    
    // ------------------------------------------------------------------------
    
    #region singleton initialization
    
    private static GameManager instance;
    /// <summary>
    /// Found lazily with FindObjectOfType and cached; while no GameManager exists in the scene it
    /// returns null and searches again on each access.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<GameManager>();
            
            return instance;
        }
    }

    #endregion

    // ------------------------------------------------------------------------

    #region unity callbacks
    
    private void Awake()
    {
        // Caps the frame rate at the monitor's current refresh rate.
        Application.targetFrameRate = Screen.currentResolution.refreshRate;

        // The colour lookup override is optional; OnSelectDepth tests renderColorLookup before
        // using it.
        if (renderVolume.profile.TryGet(out ColorLookup lut))
        {
            renderColorLookup = lut;
        }

        // The popups are initialised and then hidden so they start closed; preview scenes skip
        // both steps.
        if(!isLevelPreview)
        {
            migrationPopup.Init();
            migrationPopup.gameObject.SetActive(false);

            colonyLevelUpPopup.Init();
            colonyLevelUpPopup.gameObject.SetActive(false);
        }
    }
    #endregion

    #region triggers and tutorials updates

    /// <summary>
    /// Fires each event trigger at most once. A trigger whose index is not yet in
    /// triggeredEventsIndexes and that is both available and complete gets its index recorded, and
    /// its post-dialogue message, if it has one, is sent two seconds later.
    /// </summary>
    public void UpdateEventTriggers()
    {
        if (playData.scenarioData.eventTriggers == null || playData.scenarioData.eventTriggers.Length == 0)
            return;

        for (int i = 0; i < playData.scenarioData.eventTriggers.Length; i++)
        {
            if (!playData.triggeredEventsIndexes.Contains(i) && playData.scenarioData.eventTriggers[i].IsAvailable(playData) && playData.scenarioData.eventTriggers[i].IsComplete(playData))
            {
                playData.triggeredEventsIndexes.Add(i);

                if (!string.IsNullOrEmpty(playData.scenarioData.eventTriggers[i].postDialogueMessage))
                {
                    // The loop variable is copied because a C# for-loop variable is shared across
                    // iterations; without the copy, the delayed lambda would read i after the loop
                    // had ended, which is past the last trigger.
                    var messageIndex = i;
                    DelayMethod(() => dialogueDisplay.OnMessageSent(playData.scenarioData.eventTriggers[messageIndex].postDialogueMessage), 2f);
                }
            }
        }
    }

    /// <summary>
    /// Listeners run first; the tutorial checklist is then refreshed outside preview mode.
    /// </summary>
    public void RefreshUI()
    {
        OnRefreshUI?.Invoke();
        if(!isLevelPreview)
            gameScreen.gameInputHandler.goalsChecklistUI.UpdateTutorial();
    }
    #endregion

    // ------------------------------------------------------------------------
    #region resources animation

    public void PlayBuildingsResourceAnimation(EResourceType resourceType, int resourceNum, float delayTime)
    {
        StartCoroutine(PlayResourceBuildingsAnimationCoroutine(resourceType, resourceNum, delayTime));
    }
    
    /// <summary>
    /// Splits a gain across the producing buildings, so that each animation starts at its source.
    /// Example: 10 food with sorted buildings producing 4 and 3 spawns 4 and 3 from those tiles,
    /// and the remaining 3 fly from the base. Resources are added only when each animation's
    /// callback fires. A loss is applied at once and plays only the loss effect; zero does nothing.
    /// </summary>
    IEnumerator PlayResourceBuildingsAnimationCoroutine(EResourceType resourceType, int resourceNum, float delayTime)
    {
        yield return new WaitForSeconds(delayTime); /* update after end turn animation */

        if(resourceNum > 0) // adding resources
        {
            var buildings = playData.SortedBuildings(resourceType);
            foreach (var building in buildings)
            {
                var resourceToAdd = Mathf.Min(resourceNum, building.GetProduction(resourceType));
                resourceNum -= resourceToAdd;

                var bl = building.Location;
                AnimationController.SpawnResourceAnimation(currentLevel.GetTile(bl).transform.position + new Vector3(16, 16)/* cell size / 2 */, resourceType, resourceToAdd, (num) =>
                {
                    playData.AddResource(resourceType, num);
                });

                if (resourceNum == 0)
                    break;
            }

            // Whatever the buildings' production did not cover comes from the base tile; when the
            // sorted list is empty, that is the whole amount.
            if(resourceNum > 0)
            {
                AnimationController.SpawnResourceAnimation(currentLevel.GetTile(playData.baseBuilding.Location).transform.position + new Vector3(16, 16)/* cell size / 2 */, resourceType, resourceNum, (num) =>
                {
                    playData.AddResource(resourceType, num);
                });
            }
        }
        else if (resourceNum < 0)
        {
            playData.AddResource(resourceType, resourceNum);
            AnimationController.LoseResourceAnimation(resourceType);
        }
    }
    #endregion

    // ------------------------------------------------------------------------

    public Sprite GetAlphaMask(int x, int y)
    {
        // x selects the sprite array and y the sprite within it; neither is range-checked, so
        // out-of-range values throw.
        return alphaMaskSprites[x].sprites[y];
    }

    /// <summary>
    /// Penalty values are one-based against the icon arrays, so value 1 maps to index 0. Zero means
    /// no penalty and returns null; isPenalty chooses penaltyIcons over conditionIcons.
    /// </summary>
    public Sprite GetPenaltyIcon(Building.EPenalty penalty, bool isPenalty)
    {
        if (penalty == 0)
            return null;

        return isPenalty ? penaltyIcons[(int)penalty - 1] : conditionIcons[(int)penalty - 1];
    }

    #region accessors

    public Level CurrentLevel
    {
        get { return currentLevel; }
    }

    public PlayData PlayData
    {
        get { return playData; }
    }

    public ScenarioData ScenarioData
    {
        get { return playData.scenarioData; }
    }

    public bool IsPreview
    {
        get { return isLevelPreview; }
    }

    public bool DisableHappiness
    {
        // True when the colony's happiness mechanic is not active.
        get { return playData.IsColonyMechanicsActive(EColonyMechanics.Happiness) == false; }
    }

    public bool GameStarted
    {
        get { return gameStarted; }
    }

    public LayersController LayerController
    {
        get
        {
            // Preview scenes have no game screen, so they use the serialized controller.
            if (isLevelPreview)
                return layerController;

            return gameScreen.gameInputHandler.layerController;
        }
    }

    public Campaign.DialogueDisplay DialogueDisplay
    {
        get { return dialogueDisplay; }
    } 
    #endregion

    // ------------------------------------------------------------------------

    public bool IsTutorial(out GoalsChecklistUI tutorial)
    {
        // Preview scenes never report a tutorial and return a null display.
        if(isLevelPreview)
        {
            tutorial = null;
            return false;
        }

        tutorial = gameScreen.tutorialDisplay;
        return PlayData.isTutorialActive;
    }

    public Vector3 ScreenToWorld(Vector3 screen)
    {
        return cameraComponent.ScreenToWorldPoint(screen);
    }

    public Vector3 WorldToScreen(Vector3 screen)
    {
        return cameraComponent.WorldToScreenPoint(screen);
    }

    /// <summary>
    /// Returns the first bridge whose prefix equals the given one, ignoring case under the
    /// invariant culture, or null when none matches.
    /// </summary>
    private IngameDialogueBridge GetDialogueBridge(string prefix)
    {
        foreach (var item in dialogueBridges)
            if (item.localizationPrefix.Equals(prefix, StringComparison.InvariantCultureIgnoreCase))
                return item;

        return null;
    }

    /// <summary>
    /// A completed objective can finish the scenario, so the win check runs first; the objective's
    /// follow-up message is sent two seconds later only if the game goes on.
    /// </summary>
    public void OnCompleteMiniObjective(TutorialSection objectiveSection)
    {
        gameScreen.UpdateObjective(playData);

        if (playData.CheckWinCondition())
        {
            Victory();
        }
        else
        {
            if(!String.IsNullOrEmpty(objectiveSection.postDialogueMessage))
                DelayMethod(() => dialogueDisplay.OnMessageSent(objectiveSection.postDialogueMessage), 2f);
        }
    }

    /// <summary>
    /// Counts the terraformation for the tutorials, refreshes the checklist and defers the colony
    /// recomputation to LateUpdate through the scheduled flag.
    /// </summary>
    public void OnTerraform(Location location)
    {
        playData.tutorialTerraformationsCount++;

        gameScreen.gameInputHandler.goalsChecklistUI.UpdateTutorial(false);
        ScheduledUpdateColony();
    }

    /// <summary>
    /// Looks up the ScenarioInfo for the id and hands it to the overload below.
    /// </summary>
    public void StartNewGame(string scenarioId, string slotNumber, EGameMode gameMode, PlayData.StoryData storyData = null)
    {
        StartNewGame(DataManager.Instance.GetScenarioInfo(scenarioId), slotNumber, gameMode, storyData);
    }

    /// <summary>
    /// In a campaign, the mission is marked active with objectives unfinished and saved before the
    /// run starts, so AbandonRun and ProgressCampaign later find it in that state.
    /// </summary>
    public void StartNewGame(ScenarioInfo scenarioInfo, string slotNumber, EGameMode gameMode, PlayData.StoryData storyData = null)
    {
        if (CampaignData != null)
        {
            CampaignData.isMissionActive = true;
            CampaignData.isObjectivesFinished = false;
            SaveLoad.SaveCampaign(CampaignData);
        }

        // The run works on the object returned by dataForCloning.Copy(), with sandbox mode turned
        // off, and takes its seed settings from the scenario.
        var copy = scenarioInfo.dataForCloning.Copy();
        copy.isSandbox = false;
        StartNewGame(copy, scenarioInfo.GetSeed(), scenarioInfo.randomSeed, slotNumber, gameMode, scenarioInfo.id, storyData);
        BlockUserInteraction = false;
    }

    /// <summary>
    /// Builds a fresh run in this order: PlayData, then the generated level, the base and the
    /// starting colony rewards, then the UI, objectives and dialogue, and finally a delayed
    /// autosave and a missionStart analytics event. mainVictoryCondition, when given, replaces the
    /// scenario's main victory conditions.
    /// </summary>
    public void StartNewGame(ScenarioData scenarioDataCopy, string seed, bool isSeedRandom, string slotNumber, EGameMode gameMode, string scenarioId, PlayData.StoryData storyData = null, ScenarioData.VictoryCondition[] mainVictoryCondition = null)
    {
        playData = new PlayData(scenarioDataCopy, seed, isSeedRandom, slotNumber, gameMode, scenarioId);
        if(mainVictoryCondition != null)
        {
            playData.scenarioData.mainVictoryConditions = mainVictoryCondition;
        }
        playData.storyData = storyData;

        // Set before the level is generated, as in SetState.
        Building.hasBadSoil = scenarioDataCopy.HasAttribute(EMapAttribute.BadSoil);

        currentLevel = new Level(playData.levelData, tilePrefab, linePrefab, discoveryPrefab, borderTilePrefab, stormTilePrefab, hurricanePrefab);

        Location landingTile;
        // Generation also fills the rooms field and reports the landing tile used for the base
        // below.
        currentLevel.LoadRandomLevel(scenarioDataCopy, out landingTile, out rooms, seed);

        if (scenarioDataCopy.HasAttribute(EMapAttribute.Winter) && scenarioDataCopy.winterInfo.activeOnStart)
        {
            CurrentLevel.WinterShow();
        }

        // The terraforming sequence is derived from the header seed.
        playData.scenarioData.terraformingScenario.GenerateTerraformingSequence(playData.header.seed);

        gameStarted = true;

        shadowMask.localScale = new Vector3(playData.levelData.width + 0.375f, playData.levelData.height + 0.25f, 1); // 0.375, 0.25 - extra edges to cover the sides
        shadowMask.position = new Vector3(-6.0f, -3.0f);

        // With autoPlaceBase, the base is built on the landing tile and marked as established;
        // this also makes UpdateAvailableBuildingsLevelsUpgrades offer researched buildings
        // instead of only the base.
        if (scenarioDataCopy.autoPlaceBase)
        {
            playData.isBaseEstablished = true;
            currentLevel.GetTile(landingTile).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.Base));
        }

        // The level state is captured only after the base is placed, so the stored levelData
        // includes it; the colony's level-0 rewards are then applied with no specialists.
        playData.levelData = (LevelData)currentLevel.GetState();
        playData.ColonyRewardApply(this.ScenarioData, this.ScenarioData.colonyInfo.GetLevelInfo(0), new List<ColonyInfo.Specialist>());

        UIManager.Instance.SetScreen(ScreenType.Game);

        if (scenarioDataCopy.smallObjectives != null && scenarioDataCopy.smallObjectives.Length > 0)
            gameScreen.gameInputHandler.goalsChecklistUI.Init(PlayData, scenarioDataCopy.smallObjectives, OnCompleteMiniObjective);

        if (playData.storyData != null && !String.IsNullOrEmpty(playData.storyData.localizationPrefix))
        {
            CampaignInfo.File missionFile = null;
            if (DataManager.Instance.GetScenarioInfo(playData.header.scenarioId) != null && DataManager.Instance.GetScenarioInfo(playData.header.scenarioId).missionNumber <= campaignInfo.chapters.Length)
                missionFile = campaignInfo.chapters[DataManager.Instance.GetScenarioInfo(playData.header.scenarioId).missionNumber - 1].Mission;
            else
                Debug.LogWarning("Can't find a chapter for scenario id: " + playData.header.scenarioId);

            gameScreen.gameInputHandler.dialogueDisplay.Open(playData.storyData, missionFile, campaignInfo.GetCharacters(playData.storyData.characters), GetDialogueBridge(playData.storyData.localizationPrefix));
        }

        // ----------------------------
        BlockUserInteraction = false;
        // Calls the same turn-finished and turn-started hooks that run after each turn, so the
        // first turn is presented like any other.
        UIManager.Instance.OnTurnFinished(playData);
        gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);

        scenarioDataCopy.tradingScenario.TryRefresh(1, 0);

        // Starts on depth 0 with a hard ambient change and saves four seconds later through
        // AutoSave.
        OnSelectDepth(0, true);
        DelayMethod(AutoSave, 4f);

        var pData = new Dictionary<string, object>();

        pData.Add("gameplayID", playData.header.gameplayID);
        pData.Add("missionName", playData.header.scenarioId);
        HelperTools.SendAnalytics("missionStart", pData);
    }
    
    /// <summary>
    /// Writes both kinds of save: TrySave stores the regular save, which preview mode skips, and
    /// the state is then saved again with the flag set, which is the copy UndoTurn reloads.
    /// </summary>
    void AutoSave()
    {
        TrySave();
        SaveLoad.SaveGame(GetState() as PlayData, true);
    }

    /// <summary>
    /// None returns null rather than an empty list. Any other category's buildings are filtered to
    /// those present in availableBuildingLevels, and the cache is built first if needed.
    /// </summary>
    public List<BuildingInfo> GetAvailableBuildingsInfoInCategory(EBuildingCategoryType category)
    {
        if (category == EBuildingCategoryType.None)
            return null;

        if (!isBuildingsAvailabilityInitialized)
        {
            UpdateAvailableBuildingsLevelsUpgrades();
        }

        List<BuildingInfo> allBuildings = DataManager.Instance.GetAllBuildingsInfoInCategory(category);
        List<BuildingInfo> result = new List<BuildingInfo>();
        foreach (var building in allBuildings)
        {
            if (availableBuildingLevels.ContainsKey(building.type))
                result.Add(building);
        }
        return result;
    }

    /// <summary>
    /// Reads the cached module list, building the cache first if it has never been built.
    /// </summary>
    public bool IsUpgradeAvailable(EModuleType upgradeType)
    {
        if (!isBuildingsAvailabilityInitialized)
        {
            UpdateAvailableBuildingsLevelsUpgrades();
        }

        return availableBuildingUpgrades.Contains(upgradeType);
    }

    /// <summary>
    /// Reads the cached levels, building the cache first if it has never been built.
    /// </summary>
    public bool IsBuildingAvailable(EBuildingType buildingType)
    {
        if (!isBuildingsAvailabilityInitialized)
        {
            UpdateAvailableBuildingsLevelsUpgrades();
        }

        return availableBuildingLevels.ContainsKey(buildingType);
    }

    /// <summary>
    /// Reads the cached level, building the cache first if it has never been built.
    /// </summary>
    public int GetAvailableBuildingLevel(EBuildingType buildingType)
    {
        if (!isBuildingsAvailabilityInitialized)
        {
            UpdateAvailableBuildingsLevelsUpgrades();
        }

        // An unavailable building reports level 0.
        return IsBuildingAvailable(buildingType) ? availableBuildingLevels[buildingType] : 0;
    }

    /// <summary>
    /// Rebuilds the available building levels from the researched technologies. Before the base is
    /// established, only Base at level 1 is offered. Each building the scenario allows keeps the
    /// highest maxLevel across techs: one tech unlocking Factory at 1 and another at 3 gives 3.
    /// Module upgrades are appended without duplicates, and that list is not cleared here.
    /// </summary>
    public void UpdateAvailableBuildingsLevelsUpgrades()
    {
        isBuildingsAvailabilityInitialized = true;

        availableBuildingLevels.Clear();
        if (!playData.isBaseEstablished)
        {
            availableBuildingLevels.Add(EBuildingType.Base, 1);
            return;
        }

        foreach (var techID in playData.researchedTech)
        {
            TechInfo techInfo = DataManager.Instance.GetTechInfo(techID);
            // An unknown tech id is logged and skipped, so the other techs still count.
            if (techInfo == null)
            {
                Debug.LogWarning("Can't find technology with " + techID + " id");
                continue;
            }

            if (techInfo.unlockableBuildings != null)
            {
                foreach (var building in techInfo.unlockableBuildings)
                {
                    if (playData.scenarioData.IsBuildingAvailable(building.buildingInfo.type))
                    {

                        if (availableBuildingLevels.ContainsKey(building.buildingInfo.type))
                        {
                            availableBuildingLevels[building.buildingInfo.type] = Mathf.Max(availableBuildingLevels[building.buildingInfo.type], building.maxLevel);
                        }
                        else
                        {
                            availableBuildingLevels.Add(building.buildingInfo.type, building.maxLevel);
                        }
                    }
                }
            }

            if (techInfo.unlockableModules != null)
            {
                foreach (var unlock in techInfo.unlockableModules)
                {
                    if (!availableBuildingUpgrades.Contains(unlock.type))
                    {
                        availableBuildingUpgrades.Add(unlock.type);
                    }
                }
            }
        }

        // Once the base is upgraded, Base2 is no longer offered.
        if (playData.isBaseUpgraded && availableBuildingLevels.ContainsKey(EBuildingType.Base2))
            availableBuildingLevels.Remove(EBuildingType.Base2);
    }

    #region dust storm

    /// <summary>
    /// Updates the visual storm layer first, then the game data.
    /// </summary>
    public void OnDustStorm(bool isActive)
    {
        gameScreen.gameInputHandler.layerController.SetStorm(isActive);
        playData.OnDustStorm(isActive);
    }

    #endregion

    #region autosave and cheats
    
    /// <summary>
    /// Seconds left until the next timed autosave; Update counts it down by frame time.
    /// </summary>
    private float autoSaveTime = AUTO_SAVE_PERIOD;

    private const float AUTO_SAVE_PERIOD = 600f; // 10 minutes

    public static bool debugMode = false;

    #region update

    /// <summary>
    /// Filled by LoadRandomLevel in StartNewGame.
    /// </summary>
    private List<LevelGeneration.Room> rooms = new List<LevelGeneration.Room>();
    
    #region cheat hotkeys    

    /// <summary>
    /// Cache mapping each building type to its highest unlocked level, rebuilt by
    /// UpdateAvailableBuildingsLevelsUpgrades; the accessors build it on first use.
    /// </summary>
    private Dictionary<EBuildingType, int> availableBuildingLevels = new Dictionary<EBuildingType, int>();
    private List<EModuleType> availableBuildingUpgrades = new List<EModuleType>();

    private bool isBuildingsAvailabilityInitialized = false;

    /// <summary>
    /// Each frame this applies the tile-edge setting, toggles the UI holder on F9 and runs the
    /// timed autosave. Once the timer drops below zero it resets to 600 seconds and saves, so timed
    /// saves fall about ten minutes apart.
    /// </summary>
    void Update()
    {
        // currentLevel is null until a run starts, so the null-conditional call skips it.
        currentLevel?.ToggleLinesDisplay(Config.showTilesEdges);

        if(Input.GetKeyDown(KeyCode.F9))
        {
            uiHolder.SetActive(!uiHolder.activeSelf);
        }

        if (autoSaveTime < 0)
        {
            autoSaveTime = AUTO_SAVE_PERIOD;
            TrySave();
        }
        else
        {
            autoSaveTime -= Time.deltaTime;
        }
    }

    private void TrySave()
    {
        if (!isLevelPreview)
        {
            Debug.Log("Auto save.");
            SaveLoad.SaveGame(GetState() as PlayData, false);
        }
    }

    /// <summary>
    /// Reloads the save written with the flag set, if one exists; the callback looks up the manager
    /// through Instance when the loader runs it.
    /// </summary>
    public void UndoTurn()
    {
        if (SaveLoad.HasSaveGame(playData.header.gameMode, playData.header.slotNumber, true))
        {
            GameLoader.Instance.LoadGameFromGame(() => Instance.SetState(SaveLoad.LoadGame(playData.header.gameMode, playData.header.slotNumber, true)));
        }
    }

    #endregion
    #endregion

    public void ProceedNextTurn()
    {
        // value1 is the turn of the next migration and value2 is its size. The popup appears only
        // when the migration falls on the very next turn and no dust storm is active; for example,
        // at turn 7 a migration due at turn 8 asks the player.
        var migrationUnits = playData.scenarioData.migrationScenario.GetNextMigration(playData.header.turnNumber, playData.RealPopulation);
        if (!CurrentLevel.IsDustStorm && migrationUnits.value1 - playData.header.turnNumber == 1)
        {
            // Button ids map to the number of arrivals: 3 asks GetMorePeople, 2 takes all, 1 takes
            // half with integer division (7 gives 3), and any other id takes none.
            migrationPopup.Open(playData, migrationUnits.value2, (id) =>
            {
                if(id == 3)
                    StartCoroutine(NextTurnCoroutine(MigrationPopup.GetMorePeople(playData, migrationUnits.value2)));
                else if (id == 2)
                    StartCoroutine(NextTurnCoroutine(migrationUnits.value2));
                else if (id == 1)
                    StartCoroutine(NextTurnCoroutine(migrationUnits.value2 / 2));
                else
                    StartCoroutine(NextTurnCoroutine(0));
            });
        }
        else
        {
            StartCoroutine(NextTurnCoroutine(0));
        }
    }

    /// <summary>
    /// Runs one turn. Input is locked and the board reset, then the turn is computed. Anomaly
    /// results and a colony level-up follow one at a time, each waiting for its popup or dialogue
    /// to close. Deposits, transit, analytics and the win or loss check come next; storms, winter,
    /// the event announcement and a delayed undo save run in every case.
    /// </summary>
    IEnumerator NextTurnCoroutine(int migrationUnits)
    {
        BlockUserInteraction = true;

        gameScreen.HideTransitPanel();
        gameScreen.gameInputHandler.ResetTerraforming();
        gameScreen.gameInputHandler.ChangeLayer(ELayerType.Surface);
        gameScreen.gameInputHandler.ResetCurrentTile();
        gameScreen.gameInputHandler.DeselectTile();
        gameScreen.gameInputHandler.DisableBuildingMode();
        gameScreen.gameInputHandler.ShowContentPanels(false, EContentPanelUI.NextTurn, EContentPanelUI.Buildings, EContentPanelUI.Terraform);
        currentLevel.ResetTilesUI();

        gameScreen.eventAnnouncer.OnTurnFinished(playData.header.turnNumber, playData.scenarioData);

        // CalculateTurn returns a time to wait; half a second is added and the wait lasts at least
        // one second, so 0.2 gives a one-second wait and 1.5 gives two seconds.
        float waitTime = playData.CalculateTurn(migrationUnits) + 0.5f;
        yield return new WaitForSeconds(Mathf.Max(waitTime, 1f));

        List<AnomalyData> anomalyData;
        // Each anomaly returned here is announced, closed on its tile, animated and narrated
        // before the next one, and counted for the tutorials.
        CurrentLevel.CalculateAnomalyResearch(playData.GetBuildings(EBuildingType.ResearchCamp, 1), out anomalyData);
        foreach (var anomaly in anomalyData)
        {
            var info = DataManager.Instance.GetAnomalyData(anomaly.type);

            var title = HelperTools.Localize("ANOMALIES", ELocalizationCategory.Anomalies);
            var description = HelperTools.Localize("POPUPDESCRIPTION", ELocalizationCategory.Anomalies);
            var sameDescription = $"{HelperTools.Localize("COMPLETIONREWARD", ELocalizationCategory.Anomalies)} <sprite name={anomaly.reward.resourceType.ToString().ToLower()}> {anomaly.reward.amount}";

            UIManager.Instance.modalDialog.Show(title, description, new[] { new ModalDialog.ViewItemDetail("ModalDialogView", info.animInfos.IconSprite, info.Title, sameDescription) }, new[] { new CustomButtonDetails("Ok") }, (string)null);
            // The coroutine waits until the player closes the dialog.
            yield return new WaitWhile(() => UIManager.Instance.modalDialog.IsShowing);

            CurrentLevel.GetTile(anomaly.location).SetAnomalyState(anomaly, EAnomalyState.Closed, true, 0);
            yield return new WaitForSeconds(AnomalyAnimPI.AnimTime_ResearchComplete(anomaly.type));

            dialogueDisplay.OnMessageSent(info.dialogueMessageId);
            yield return new WaitWhile(() => dialogueDisplay.isActiveAndEnabled);

            Instance.PlayData.tutorialAnomalyResearched.AddTo(anomaly.type, 1);
        }

        // The popup reports the chosen specialists through its callback; if it closes without
        // calling back, selectedSpecialists stays null, is passed to ColonyRewardApply, and the
        // specialist steps below are skipped.
        if (playData.TryColonyLevelUp(out var level, out var specialistsInLevel))
        {
            System.Collections.Generic.List<ColonyInfo.Specialist> selectedSpecialists = null;

            colonyLevelUpPopup.Open(playData.ColonyLevel, playData.scenarioData, level, specialistsInLevel, s => selectedSpecialists = s);
            yield return new WaitWhile(() => colonyLevelUpPopup.gameObject.activeSelf);

            playData.ColonyRewardApply(ScenarioData, level, selectedSpecialists);

            // A Hydrologist marks WaterCondenser3 as a new building.
            if (selectedSpecialists != null)
                foreach (var s in selectedSpecialists)
                    if (s.specialty == ESpecialist.Hydrologist)
                        playData.scenarioData.newBuildings.Add(EBuildingType.WaterCondenser3);

            if (selectedSpecialists != null)
                OnSelectSpecialists(selectedSpecialists);

            // Each resource reward flies from the camera position, one second apart, and is added
            // when its animation calls back.
            for (int i = 0; i < level.resourceRewards.Count; i++)
            {
                var pos = Camera.main.transform.position;
                var rewardType = level.resourceRewards[i].value1;
                var rewardAmount = level.resourceRewards[i].value2;

                AnimationController.SpawnResourceAnimation(pos, rewardType, rewardAmount, num =>
                {
                    playData.AddResource(rewardType, num);
                    SoundPlayer.Instance.PlaySound(EUISoundType.GotResource);
                });

                yield return new WaitForSeconds(1f);
            }

            // After the rewards, the mechanics views on both the input handler and the screen are
            // refreshed and the data is recomputed.
            yield return new WaitForSeconds(1f);

            GameInputHandler.Instance.RefreshMechanicsViews();
            gameScreen.RefreshMechanicsViews();
            playData.UpdateData();
        }

        PlayData.BuildingsTerraformProgress(CurrentLevel);
        RefreshDeposits();

        // Flags new trade and terraform offers when the next turn is a transit refresh round.
        if (Transit.TransitHasRefreshRound(playData.header.turnNumber + 1, playData.RealPopulation))
        {
            playData.Transit_NotifyNewTrade = true;
            playData.Transit_NotifyNewTerraform = true;
        }

        var data = new Dictionary<string, object>();

        data.Add("gameplayID", playData.header.gameplayID);
        data.Add("missionName", playData.header.scenarioId);
        data.Add("gameplayTurnNumber", playData.header.turnNumber + 1);
        data.Add("gameplayPopulation", playData.header.population);
        data.Add("happiness", playData.happiness);
        data.Add("energy", playData.GetResourceValue(EResourceType.Energy));
        data.Add("food", playData.GetResourceValue(EResourceType.Food));
        data.Add("water", playData.GetResourceValue(EResourceType.Water));
        data.Add("metal", playData.GetResourceValue(EResourceType.Metal));
        data.Add("glass", playData.GetResourceValue(EResourceType.Glass));
        data.Add("components", playData.GetResourceValue(EResourceType.Electronics));
        data.Add("totalColonyValue", playData.GetTotalColonyValue());
        HelperTools.SendAnalytics("newTurn", data);

        // Loss is checked before victory, so a turn that meets both ends in game over. In either
        // ending BlockUserInteraction stays set, and the dialog that opens decides what happens
        // next.
        if (playData.CheckLoseCondition(out var loseType))
        {
            GameOver(loseType);
        }
        else if (playData.CheckWinCondition())
        {
            Victory();
        }
        else
        {
            // Play resumes: input is unlocked, the turn UI is updated, and after a quarter second
            // OnNewTurn fires once. Its listeners are then dropped, so they must subscribe again
            // for later turns. A regular save follows.
            BlockUserInteraction = false;

            UIManager.Instance.OnTurnFinished(playData);

            yield return new WaitForSeconds(0.25f);

            OnNewTurn?.Invoke();
            OnNewTurn = null;

            SaveLoad.SaveGame(GetState() as PlayData, false);
        }

        // An active storm moves each turn; otherwise DustStormTurn may start a new one, which is
        // stored in levelData and shown.
        if (playData.scenarioData.HasAttribute(EMapAttribute.DustStorms))
        {
            if (playData.levelData.dustStormEvent != null)
            {
                CurrentLevel.MoveDustStorm(playData.levelData.dustStormEvent);
            }
            else
            {
                Level.DustStormTurn(playData, playData.header.turnNumber, out var newStorm);
                if (newStorm != null)
                {
                    playData.levelData.dustStormEvent = newStorm;
                    CurrentLevel.DisplayDustStorm(newStorm);
                }
            }
        }

        if (playData.scenarioData.HasAttribute(EMapAttribute.Winter))
        {
            // WinterTurn reports a change of season; when neither flag is set, the display stays
            // as it is.
            Level.WinterTurn(playData, playData.header.turnNumber, out var turnOn, out var turnOff);

            if (turnOn)
            {
                CurrentLevel.WinterShow();
            }
            else if (turnOff)
            {
                CurrentLevel.WinterHide();
            }
        }

        gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);

        // Four seconds later the state is saved with the flag set, and that save becomes the point
        // UndoTurn returns to.
        DelayMethod(() => SaveLoad.SaveGame(GetState() as PlayData, true), 4);
    }

    /// <summary>
    /// Removing the map attribute makes the per-turn storm code and ForceDustStorm skip storms from
    /// now on.
    /// </summary>
    public void DisableDustStormForever()
    {
        CurrentLevel.DisableDustStorm();
        this.playData.scenarioData.RemoveMapAttribute(EMapAttribute.DustStorms);
        gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);
    }

    /// <summary>
    /// Starts a storm at once only when storms are enabled and none is active; a running storm is
    /// left alone.
    /// </summary>
    public void ForceDustStorm()
    {
        if (playData.scenarioData.HasAttribute(EMapAttribute.DustStorms))
        {
            if (playData.levelData.dustStormEvent == null)
            {
                DustStormEvent dustStormEvent = new DustStormEvent(0, playData.header.turnNumber, playData);
                playData.levelData.dustStormEvent = dustStormEvent;
                CurrentLevel.DisplayDustStorm(dustStormEvent);
                gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);
            }
        }
        else
        {
            Debug.LogWarning("No dust storm attribute to force a dust storm");
        }
    }

    /// <summary>
    /// Applies each chosen specialist's effect and records it in PlayerPrefs as the bit (1 &lt;&lt;
    /// specialty), so the set of specialists ever obtained builds up across runs.
    /// </summary>
    public void OnSelectSpecialists(System.Collections.Generic.List<ColonyInfo.Specialist> selectedSpecialists)
    {
        foreach (var specialist in selectedSpecialists)
        {
            if (specialist.specialty == ESpecialist.Engineer)
            {
                CurrentLevel.SetDepositValueEngineerBonus(playData.GetSpecialistInfo(ESpecialist.Engineer).value2);
            }

            if (specialist.specialty == ESpecialist.Speleologist)
                CurrentLevel.ScanForAllHoles();

            if (specialist.specialty == ESpecialist.Scientist)
                playData.AddResource(EResourceType.Science, Mathf.RoundToInt(specialist.value1), false);

            if (specialist.specialty == ESpecialist.Hydrologist)
                CurrentLevel.DiscoverWaterSources();

            PlayerPrefs.SetInt("AllObtainedSpecialists", PlayerPrefs.GetInt("AllObtainedSpecialists", 0) | (1 << (int)specialist.specialty));
        }

        // Mask with one bit per enum value: with 5 specialties it is 31, binary 11111. It lines up
        // with the stored bits only when the specialty values run from 0 without gaps.
        int all = (1 << Enum.GetValues(typeof(ESpecialist)).Length) - 1;
        if ((PlayerPrefs.GetInt("AllObtainedSpecialists", 0) & all) == all)
        {
            HelperTools.Set(ESteamAchievement.HaveEverySpecialist);
        }
    }

    /// <summary>
    /// Lowers the deposit value under each constructed, enabled factory of the three extracting
    /// types.
    /// </summary>
    private void RefreshDeposits()
    {
        void RefreshDeposit(ETerrainType terrainType, EBuildingType buildingType)
        {
            foreach (var building in PlayData.GetBuildings(buildingType))
            {
                if (building.IsConstructed == false || building.IsDisabled)
                    continue;

                // The base drain is 2 when the enabled modifier is exactly 1, and 1 otherwise.
                // StableQuark scales it by its configured multiplier, or by 2 when none is
                // configured, and UnstableQuark scales it by 5, each result rounded: -2 with both
                // modules at the default gives -4 and then -20.
                var change = building.EnabledModifier == 1f ? -2 : -1;

                if (building.HasModule(EModuleType.StableQuark))
                {
                    float value = 2f;
                    if (Config.STABLEQUARK_PRODUCTION_MULTIPLIER.ContainsKey(building.BuildingInfo.type))
                        value = Config.STABLEQUARK_PRODUCTION_MULTIPLIER[building.BuildingInfo.type];
                    else
                        Debug.LogWarning("Can't find a superquark production modifier for: " + building.BuildingInfo.type.ToString());

                    change = Mathf.RoundToInt(change * value);
                }

                if (building.HasModule(EModuleType.UnstableQuark))
                    change = Mathf.RoundToInt(change * 5f);


                CurrentLevel.GetTile(building.Location).UpdateValue(change);
            }
        }

        RefreshDeposit(ETerrainType.Mineral, EBuildingType.Factory);
        RefreshDeposit(ETerrainType.Silicon, EBuildingType.FactoryGlass);
        RefreshDeposit(ETerrainType.RareMetal, EBuildingType.FactoryElectronics);

        // Recomputes the data after all deposits have changed.
        PlayData.UpdateData();
    }

    #region engineers and scientists

    /// <summary>
    /// Notifies the tech tree page if the book has one, marks the buildings and modules this tech
    /// unlocks in the scenario as new, and refreshes the layer toggles.
    /// </summary>
    public void OnResearchComplete(TechInfo technologyInProgress, bool forceLearn = false)
    {
        var tech = gameScreen.bookView.GetPage<TechTreePopup>();
        tech?.OnResearchTech(technologyInProgress, forceLearn);

        foreach (var building in technologyInProgress.mapUnlocableBuildings(ScenarioData))
        {
            ScenarioData.newBuildings.Add(building.buildingInfo.type);
        }

        foreach (var module in technologyInProgress.mapUnlocableModules(ScenarioData))
        {
            ScenarioData.newModules.Add(module.type);
        }

        LayerController.RefreshToggles(PlayData);
    }

    /// <summary>
    /// Returns 0 when the book has no tech tree page.
    /// </summary>
    public int TechnologiesNumber
    {
        get
        {
            var tech = gameScreen.bookView.GetPage<TechTreePopup>();
            if (tech != null)
                return tech.TechnologiesNumber;

            return 0;
        }
    }

    #endregion

    /// <summary>
    /// One-shot event: invoked and cleared at the end of each turn on which the game continues.
    /// </summary>
    public event UnityAction OnNewTurn;
    public event UnityAction OnRefreshUI;

    #region coroutines

    /// <summary>
    /// Runs the callback after the delay, or at the end of the frame in the overload below; null
    /// callbacks are ignored. The coroutine belongs to this component, so it stops if the
    /// GameObject is deactivated or the component is destroyed.
    /// </summary>
    public void DelayMethod(UnityAction callback, float delayTime)
    {
        if(callback != null)
        {
            StartCoroutine(DelayMethodCoroutine(callback, delayTime));
        }
    }

    public void DelayMethod(UnityAction callback)
    {
        if(callback != null)
        {
            StartCoroutine(DelayMethodByFrame(callback));
        }
    }

    IEnumerator DelayMethodCoroutine(UnityAction callback, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        callback();
    }

    IEnumerator DelayMethodByFrame(UnityAction callback)
    {
        // Waits until the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        callback();
    }

    #endregion

    /// <summary>
    /// Switches the run to sandbox mode. Campaign progress may be recorded, but the mission stays
    /// active; objectives are cleared from the screen, input and all panels come back, and the
    /// state is saved at once.
    /// </summary>
    public void ContinueInSandbox(bool progressCampaign = false)
    {
        ProgressCampaign(progressCampaign, false);
        playData.scenarioData.isSandbox = true;
        gameScreen.UpdateObjective(null);
        BlockUserInteraction = false;
        GameInputHandler.Instance.ShowContentPanelsAll(true);
        UIManager.Instance.OnTurnFinished(playData);
        gameScreen.eventAnnouncer.OnTurnStarted(playData.scenarioData, playData);
        SaveLoad.SaveGame(GetState() as PlayData, false); // From this point it counts as a sandbox.
    }

    /// <summary>
    /// Restarting on turn 1 counts toward an achievement before the loader restarts the run with
    /// the same campaign data.
    /// </summary>
    public void RestartRun()
    {
        if (this.PlayData.header.turnNumber == 1)
        {
            HelperTools.Add(ESteamAchievement.RestartMapAtTheBeginning3);
        }

        GameLoader.Instance.RestartRun(playData, CampaignData);
    }

    /// <summary>
    /// loseType selects the text: 0 is a regular loss, 1 food, 2 water and 3 bankruptcy, which also
    /// grants an achievement and passes an extra tag. Any other value leaves the text empty.
    /// </summary>
    private void GameOver(int loseType)
    {
        string main = "";
        string extraText = "";

        if (loseType == 0)
        {
            main = HelperTools.Localize("GAME_OVER_DESCRIPTION_REGULAR");
        }
        else if (loseType == 1) // food gone
        { 
            main = "Sadly, our colony is out of food.\n\nYou lost.";
        }
        else if (loseType == 2) // water gone
        {
            main = "Sadly, our colony is out of water.\n\nYou lost.";
        }
        else if (loseType == 3) // bankrupt
        {
            main = HelperTools.Localize("GAME_OVER_DESCRIPTION_REGULAR_BANKRUPT");
            extraText = "colony-bankrupt";
            HelperTools.Set(ESteamAchievement.BecomeBunkrupt, 1);
        }
        
        var data = new Dictionary<string, object>();

        data.Add("gameplayID", playData.header.gameplayID);
        data.Add("missionName", playData.header.scenarioId);
        data.Add("gameplayTurnNumber", playData.header.turnNumber);
        data.Add("gameplayPopulation", playData.header.population);
        data.Add("happiness", playData.happiness);
        data.Add("energy", playData.GetResourceValue(EResourceType.Energy));
        data.Add("food", playData.GetResourceValue(EResourceType.Food));
        data.Add("water", playData.GetResourceValue(EResourceType.Water));
        data.Add("metal", playData.GetResourceValue(EResourceType.Metal));
        data.Add("glass", playData.GetResourceValue(EResourceType.Glass));
        data.Add("components", playData.GetResourceValue(EResourceType.Electronics));
        data.Add("totalColonyValue", playData.GetTotalColonyValue());
        data.Add("gameOverType", loseType == 3 ? "lost-bankrupt" : "lost");
        HelperTools.SendAnalytics("gameOver", data);

        SoundManager.StopWithFade(SoundPlayer.Instance.musicSource, 1);
        SoundManager.PlaySeparate(SoundManager.Sound(EUISoundType.GameOver), false, 1);

        // Only the regular loss offers to keep playing in sandbox mode; the other losses offer
        // retry or quit.
        if (loseType == 0)
        {
            UIManager.Instance.modalDialog.Show(
                HelperTools.Localize("GAME_OVER"),
                main,
                HelperTools.Localize("TRY_AGAIN"), RestartRun,
                HelperTools.Localize("QUIT"), () =>
                {
                    FinilizeGame();
                },
                HelperTools.Localize("KEEP_PLAYING"), () =>
                {
                    ContinueInSandbox();
                }
            );
        }
        else
        {
            UIManager.Instance.modalDialog.Show(
                HelperTools.Localize("GAME_OVER"),
                main,
                HelperTools.Localize("TRY_AGAIN"), RestartRun,
                HelperTools.Localize("QUIT"), () =>
                {
                    FinilizeGame();
                },
                extraText);
        }
    }

    /// <summary>
    /// Can be reached from the end of a turn, from objective completion and from LateUpdate, so it
    /// returns while the victory dialog is already showing.
    /// </summary>
    public void Victory()
    {
        if (victoryDialogue.IsShowing)
        {
            return;
        }

        var data = new Dictionary<string, object>();

        data.Add("gameplayID", playData.header.gameplayID);
        data.Add("missionName", playData.header.scenarioId);
        data.Add("gameplayTurnNumber", playData.header.turnNumber);
        data.Add("gameplayPopulation", playData.header.population);
        data.Add("happiness", playData.happiness);
        data.Add("energy", playData.GetResourceValue(EResourceType.Energy));
        data.Add("food", playData.GetResourceValue(EResourceType.Food));
        data.Add("water", playData.GetResourceValue(EResourceType.Water));
        data.Add("metal", playData.GetResourceValue(EResourceType.Metal));
        data.Add("glass", playData.GetResourceValue(EResourceType.Glass));
        data.Add("components", playData.GetResourceValue(EResourceType.Electronics));
        data.Add("totalColonyValue", playData.GetTotalColonyValue());
        data.Add("gameOverType", "victory");
        HelperTools.SendAnalytics("gameOver", data);

        // Stores the chosen difficulty stars under the scenario id in upper case, overwriting any
        // earlier value. It then grants the all-challenges achievement when every Custom scenario
        // has at least 5 stars.
        if(ScenarioData.selectedDifficultyStars > 0)
        {
            PlayerPrefs.SetInt("SCENARIO_STARS_" + playData.header.scenarioId.ToUpper(), ScenarioData.selectedDifficultyStars);

            bool haveEveryChallenge = true;
            var scenarios = DataManager.Instance.GetScenarios();
            foreach (var item in scenarios)
            {
                if (item.playType != ScenarioInfo.EPlayType.Custom)
                    continue;

                if (PlayerPrefs.GetInt("SCENARIO_STARS_" + item.id.ToUpper(), 0) < 5)
                {
                    haveEveryChallenge = false;
                    break;
                }
            }

            if (haveEveryChallenge)
            {
                HelperTools.Set(ESteamAchievement.HaveAllFreePlayMissions5Stars, 1, true);
            }
        }

        var scenario = DataManager.Instance.GetScenarioInfo(playData.header.scenarioId);

        // Outside a campaign, the victory text uses ECampaign value 1. Proceed finishes the game
        // and moves the campaign forward only in campaign mode; Keep playing records progress and
        // continues as a sandbox. The last argument is a predicate that is true while either
        // dialogue display is active.
        victoryDialogue.ShowVictory(new[] { new ModalDialog.ViewItemDetail("ModalDialog_ScenarioVictory", scenario.missionImage, scenario.MissionName, HelperTools.Localize("VICTORY_DESCRIPTION") + ScenarioData.GetFullVictoryConditionsText((ECampaign)(CampaignData != null ? (int)CampaignData.type : 1), true))}, 
            new[] {new CustomButtonDetails("<b><u>" + HelperTools.Localize("PROCEED") + "</u></b>", () =>
                {
                    FinilizeGame(playData.header.gameMode == EGameMode.Campaign);
                }), 
                
                new CustomButtonDetails("<size=80%><i>" + HelperTools.Localize("KEEP_PLAYING") + "</i></size>", () =>
                {
                    ContinueInSandbox(true);
                })
            },
            () => dialogueDisplay.isActiveAndEnabled || (dialogueDisplay.cutsceneDialogueDisplay != null && dialogueDisplay.cutsceneDialogueDisplay.isActiveAndEnabled));
        
        // Campaign achievement progress is set to the current mission index.
        if(CampaignData != null)
            HelperTools.Set(ESteamAchievement.Complete7CampaignMissions, CampaignData.currentMissionIndex);
    }

    private const uint STORE_APP_ID = 0; // placeholder for the store app id

    private void OpenWishlist()
    {
        SteamFriends.OpenStoreOverlay((Steamworks.AppId)STORE_APP_ID);
    }

    /// <summary>
    /// Campaign progress is stored before the run's save is deleted; afterwards the campaign scene
    /// or the main menu loads.
    /// </summary>
    private void FinilizeGame(bool progressCampaign = false)
    {
        ProgressCampaign(progressCampaign, true);
        SaveLoad.DeleteGame(playData.header.gameMode, playData.header.slotNumber);

        if (progressCampaign)
        {
            GameLoader.Instance.LoadCampaign(() => CampaignUI.Instance.Init(CampaignData));
        }
        else
        {
            GameLoader.Instance.LoadMainMenu();
        }
    }

    /// <summary>
    /// Records the end or pause of a campaign mission and, when asked, its experience. Experience
    /// is awarded only once per mission, because isObjectivesFinished is set afterwards in every
    /// case; endMission false keeps the mission active.
    /// </summary>
    private void ProgressCampaign(bool progressCampaign = false, bool endMission = true)
    {
        if (CampaignData == null)
        {
            return;
        }
        CampaignData.isMissionActive = !endMission;

        if (progressCampaign && !CampaignData.isObjectivesFinished)
        {
            // Progress XP

            ScenarioInfo scenarioInfo = DataManager.Instance.GetScenarioInfo(playData.header.scenarioId);
            // currentMissionIndex only grows: replaying mission 2 after reaching 4 keeps 4.
            CampaignData.currentMissionIndex = Mathf.Max(CampaignData.currentMissionIndex, scenarioInfo.missionNumber);

            var missionData = CampaignData.GetMissionData(scenarioInfo.missionNumber - 1);

            // Main XP is the sum of the rewards of all main conditions; for example, 100 and 50
            // give 150.
            missionData.mainXP = 0;
            foreach (var item in ScenarioData.mainVictoryConditions)
            {
                missionData.mainXP += item.experienceReward;
            }

            // The bonus and timed XP lists are padded with zeros to match the number of
            // conditions. Only conditions met now set their slot, and unmet ones keep any earlier
            // value.
            for (int i = 0; i < ScenarioData.bonusVictoryConditions.Length; i++)
            {
                if (missionData.bonusXP.Count <= i)
                    missionData.bonusXP.Add(0);

                if (ScenarioData.bonusVictoryConditions[i].IsConditionMet(PlayData))
                {
                    missionData.bonusXP[i] = ScenarioData.bonusVictoryConditions[i].experienceReward;
                }
            }

            for (int i = 0; i < ScenarioData.timedVictoryConditions.Length; i++)
            {
                if (missionData.timedXP.Count <= i)
                    missionData.timedXP.Add(0);

                if (ScenarioData.timedVictoryConditions[i].IsConditionMet(PlayData))
                {
                    missionData.timedXP[i] = ScenarioData.timedVictoryConditions[i].experienceReward;
                }
            }
        }

        CampaignData.isObjectivesFinished = true;
        SaveLoad.SaveCampaign(CampaignData);
    }

    /// <summary>
    /// Selects the visible depth and its colour grading: the surface uses the winter lookup while
    /// winter is active, and other depths use their own texture, always at full contribution.
    /// </summary>
    public void OnSelectDepth(int depth, bool hard = false)
    {
        LayerController.RefreshAmbient(depth, hard);
        CurrentLevel.SelectDepth(depth);

        if (renderColorLookup)
        {
            if (depth == 0 && CurrentLevel.WinterIsActive)
                renderColorLookup.texture.value = winterLookupTextures;
            else
                renderColorLookup.texture.value = DataManager.Instance.GetLookupTexture(depth);

            renderColorLookup.contribution.value = 1;
        }

        if (!isLevelPreview)
            LayerController.ForceUpdateLayers();
    }

    public void SetWinterLUT(bool on)
    {
        StartCoroutine(SetWinterLUTCor(on));
    }

    /// <summary>
    /// Fades the winter grading in or out over about one second, as f drops by frame time from 1 to
    /// 0, which is about 60 steps at 60 fps. Below the surface the contribution stays at 1. At the
    /// end, on the surface, it is 1 with the winter texture when on, or 0 with the surface texture
    /// when off.
    /// </summary>
    IEnumerator SetWinterLUTCor(bool on)
    {
        if (CurrentLevel.SelectedDepth == 0 && on)
            renderColorLookup.texture.value = winterLookupTextures;

        for (float f = 1; f > 0; f -= Time.deltaTime)
        {
            if (CurrentLevel.SelectedDepth == 0)
                renderColorLookup.contribution.value = on ? (1 - f) : f;
            else
                renderColorLookup.contribution.value = 1;

            yield return new WaitForEndOfFrame();
        }

        if (CurrentLevel.SelectedDepth == 0)
        {
            renderColorLookup.contribution.value = on ? 1 : 0;

            if (CurrentLevel.SelectedDepth == 0 && on)
                renderColorLookup.texture.value = winterLookupTextures;
            else
                renderColorLookup.texture.value = DataManager.Instance.GetLookupTexture(CurrentLevel.SelectedDepth);
        }
    }

    public void SoftShake()
    {
        // The constructor arguments are magnitude, roughness, fade-in time and fade-out time;
        // HardShake uses larger values.
        CameraShakeInstance shake = new CameraShakeInstance(7, 3, 0.3f, 0.7f);
        shake.PositionInfluence = new Vector3(1, 0.8f);
        shake.RotationInfluence = new Vector3(0, 0, 0.1f);

        CameraShaker.Instance.Shake(shake);
    }

    public void HardShake()
    {
        CameraShakeInstance shake = new CameraShakeInstance(12, 5, 0.5f, 1f);
        shake.PositionInfluence = new Vector3(1, 0.8f);
        shake.RotationInfluence = new Vector3(0, 0, 0.1f);

        CameraShaker.Instance.Shake(shake);
    }

    #region Coroutine

    /// <summary>
    /// Lets other code start and stop coroutines on this component; stopping a null handle is
    /// ignored.
    /// </summary>
    public Coroutine CoroutineStart(IEnumerator enumerator)
    {
        return StartCoroutine(enumerator);
    }

    public void CoroutineStop(Coroutine coroutine)
    {
        if(coroutine != null)
            StopCoroutine(coroutine);
    }

    #endregion

    #region Update

    /// <summary>
    /// One-shot listeners run by the next LateUpdate and then cleared.
    /// </summary>
    public static event System.Action OnLateUpdate;

    /// <summary>
    /// Buildings waiting to play their visit sound; LateUpdate removes each one once
    /// TryPlayVisitSound returns true.
    /// </summary>
    public HashSet<Building> activeNewBuildings = new HashSet<Building>();

    /// <summary>
    /// Requests that LateUpdate merges into at most one recomputation per frame.
    /// </summary>
    private bool scheduledUpdateData;
    private bool scheduledUpdateColony;
    public void ScheduleUpdateData()
    {
        scheduledUpdateData = true;
    }
    public void ScheduledUpdateColony()
    {
        scheduledUpdateColony = true;
    }

    /// <summary>
    /// When both flags are set, only UpdateColony runs and both flags are cleared. Either path
    /// checks for victory afterwards.
    /// </summary>
    void LateUpdate()
    {
        if (scheduledUpdateColony)
        {
            playData.UpdateColony();
            if (playData.CheckWinCondition())
            {
                Victory();
            }
            scheduledUpdateColony = false;
            scheduledUpdateData = false;
        }
        else if (scheduledUpdateData)
        {
            playData.UpdateData();
            if (playData.CheckWinCondition())
            {
                Victory();
            }
            scheduledUpdateData = false;
        }

        if(activeNewBuildings.Count > 0)
        {
            // Iterates over a copy, because removing from the set while enumerating it would
            // throw.
            foreach (var building in activeNewBuildings.ToArray())
            {
                if (building.TryPlayVisitSound())
                    activeNewBuildings.Remove(building);
            }
        }

        if(OnLateUpdate != null)
        {
            OnLateUpdate();
            OnLateUpdate = null;
        }
    }

    #endregion
    #endregion
}
