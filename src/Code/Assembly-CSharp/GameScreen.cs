/*
 * Drives the main in-game screen: once a game has started it wires the input handler and side
 * panels, then keeps colony resources, colony level progress and the objective up to date. A
 * finished turn flows through OnTurnFinished and ProceedDayEvents to the caller's callback and
 * OnNewTurnStarted, which clears building selection, refreshes the view and adds any terraforms
 * scheduled for the new turn. Pressing next turn with fewer survivors than colonists opens a
 * confirmation dialog; accepting it drops the lost colonists, blocks input for a delay and then
 * updates the colony. Music starts once per screen, seeded from a hash of the save's seed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameScreen : UIScreen {
	[SerializeField]
	private ObjectiveUI objectiveUI;

	[SerializeField] private ColonyInfoControllerUI resourcePanelUI;
	[SerializeField] public Announcer eventAnnouncer;
	[SerializeField] private BuildControllerUI buildingsPanel;
	[SerializeField] private TurnTitleDisplay turnTitleDisplay;
	[SerializeField] private SoundCollectionInfo musicData;
	[SerializeField] private SoundInfo ambientData;
	[SerializeField] private EscapeMenuUI escapeMenu;
	[SerializeField] private Image colonyLevelProgressImage;
	[SerializeField] private TMPro.TextMeshProUGUI colonyLevelText;
	[SerializeField] private TooltipArea colonyLevelTooltip;

	public TransitUIView transitView;
	public BookUIView bookView;

	public GoalsChecklistUI tutorialDisplay;

	public GameInputHandler gameInputHandler;
	public AnimationsController animationController;

	[Header("Plus shortcuts")]
	[SerializeField]
	private ExtendedButton loansShortcutButton;
	[SerializeField]
	private ExtendedButton partyShortcutButton;

	/// <summary>
	/// Set on the first UpdateData(PlayData) call so the music track is started only once for this
	/// screen instance.
	/// </summary>
	private bool isMusicPlaying;

	public override void UpdateData(bool immediateUpdate = false) {
		if (immediateUpdate) {
			var playData = GameManager.Instance.PlayData;

			loansShortcutButton.gameObject.SetActive(playData.IsColonyMechanicsActive(EColonyMechanics.Loans));
			partyShortcutButton.gameObject.SetActive(playData.IsColonyMechanicsActive(EColonyMechanics.Parties));

			resourcePanelUI.UpdateData(playData);
			buildingsPanel.Refresh(setAllTogglesOff: false);
			tutorialDisplay.UpdateTutorial(false);
			colonyLevelText.text = playData.ColonyLevel.ToString();
			var colonyInfo = playData.scenarioData.colonyInfo;
			// Fraction of the way from the current level's population threshold to the next one;
			// e.g. thresholds 100 and 200 with 150 real population give 0.5. At or above the
			// scenario's max level the bar is simply full and no next level is looked up.
			colonyLevelProgressImage.fillAmount = playData.ColonyLevel >= playData.scenarioData.MaxColonyLevel ? 1 : 
                (float) (playData.RealPopulation - colonyInfo.GetLevelInfo(playData.ColonyLevel).units) / 
                (colonyInfo.GetLevelInfo(playData.ColonyLevel + 1).units -
                 colonyInfo.GetLevelInfo(playData.ColonyLevel).units);
			UpdateObjective(playData);
			GameManager.Instance.UpdateEventTriggers();
			// A second checklist refresh, through the input handler's own checklist reference, is
			// scheduled half a second after the immediate one.
			GameManager.Instance.DelayMethod(() => {
				gameInputHandler.goalsChecklistUI.UpdateTutorial(false);
			}, 0.5f);
		}
		else {
			triggerUpdate = true;
		}
	}

	/// <summary>
	/// Per-turn refresh: starts the music on the first call, shows the turn title when the config
	/// enables it, and updates the objective and event triggers; unlike the override it does not
	/// touch the resource or building panels.
	/// </summary>
	public void UpdateData(PlayData playData) {
		if (!isMusicPlaying) {
			isMusicPlaying = true;
			SoundManager.Play(musicData, SoundPlayer.Instance.musicSource, new List<Coroutine>(),
				playData.header.seed.GetStableHashCode());
		}

		if (Config.displayNewTurnTitle) turnTitleDisplay.DisplayTurn(playData.header.turnNumber);

		UpdateObjective(playData);
		GameManager.Instance.UpdateEventTriggers();
	}


	public override ScreenType GetScreenType() {
		return ScreenType.Game;
	}

	public override void OnTurnFinished(int turnNumber, ScenarioData scenarioData, PlayData playData, int freeHouseSpaces,
		UnityAction callback) {
		// OnNewTurn runs before the day events and the new-turn handling, so both see its effects
		// on the play data.
		playData.OnNewTurn();

		// The caller's callback runs before OnNewTurnStarted refreshes this screen.
		ProceedDayEvents(playData, delegate {
			callback?.Invoke();
			OnNewTurnStarted(scenarioData, playData);
		});
	}

	private void Start() {
		SoundManager.Play(ambientData);
	}

	private void Update() {
		// Escape closes the book view if it is open; otherwise it opens the escape menu, and does
		// nothing more if that menu is already shown.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (bookView.IsOpen) {
				bookView.Hide();
			}
			else {
				if (!escapeMenu.gameObject.activeSelf) escapeMenu.gameObject.SetActive(value: true);
			}
		}
	}

	private void OnNewTurnStarted(ScenarioData scenarioData, PlayData playData) {
		buildingsPanel.DeselectBuildings();
		if (gameInputHandler.IsBuildingMode)
			gameInputHandler.ResetCurrentTile();
		// Both overloads are needed: the parameterless one only flags a deferred full refresh,
		// while the PlayData one handles music, turn title and objective at once.
		UpdateData();
		UpdateData(playData);
		GenerateTerraforms(scenarioData, playData);
	}

	private void GenerateTerraforms(ScenarioData scenarioData, PlayData playData) {
		// Terraforms are generated only on turns the terraforming scenario lists.
		if (!scenarioData.terraformingScenario.HasTerraform(playData.header.turnNumber)) return;
		// The global Unity random state is swapped for the one kept in the play data, so terraform
		// patterns follow their own sequence; the advanced state is written back before the
		// caller's state is restored, so the next terraform continues from where this one stopped.
		var state = UnityEngine.Random.state;
		UnityEngine.Random.state = playData.terraformingData.terraformationState;
		var terraformPatterns = scenarioData.terraformingScenario.GetRandomTerraformPatterns(playData);
		SoundPlayer.Instance.PlaySound(EUISoundType.TerraformingAdded);
		gameInputHandler.ShowTerraforming(terraformPatterns);
		playData.terraformingData.terraformationState = UnityEngine.Random.state;
		UnityEngine.Random.state = state;
	}

	public override void Init() {
		base.Init();
		// Init retries one frame later until the game manager reports the game started, since the
		// input handler and views need the play data and level; base.Init runs again on each
		// retry.
		if (!GameManager.Instance.GameStarted) {
			DelayTools.Instance.DelayByFrame(Init);
			return;
		}

		gameInputHandler.Init(GameManager.Instance.PlayData, GameManager.Instance.CurrentLevel, resourcePanelUI,
			buildingsPanel);
		UpdateObjective(GameManager.Instance.PlayData);
		resourcePanelUI.Init(!GameManager.Instance.DisableHappiness);
		escapeMenu.Init(GameManager.Instance.PlayData);
		transitView.Init(GameManager.Instance.PlayData);
		bookView.Init(GameManager.Instance.PlayData);

		// This repeats the resource panel Init with the same happiness flag and also refreshes the
		// book view's mechanics.
		RefreshMechanicsViews();
		colonyLevelTooltip.Init(OnColonyLevelTooltip);
		// With the Delegate type the tooltip text comes from OnColonyLevelTooltip, registered just
		// above.
		colonyLevelTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
	}

	public void RefreshMechanicsViews() {
		resourcePanelUI.Init(!GameManager.Instance.DisableHappiness);
		bookView.RefreshMechanicsViews();
	}

	public void UpdateObjective(PlayData playData = null) {
		// A null play data or a sandbox scenario hides the objective panel instead of showing it.
		if (playData == null || playData.scenarioData.isSandbox) {
			objectiveUI.Hide();
			return;
		}

		objectiveUI.Show(playData);
	}

	public void NextTurn() {
		// When every colonist survives, the turn proceeds at once; otherwise the difference is
		// passed on, e.g. population 20 with 17 surviving asks about 3 leaving.
		if (GameManager.Instance.PlayData.header.population == GameManager.Instance.PlayData.SurvivedPopulation) {
			GameManager.Instance.ProceedNextTurn();
		}
		else {
			TryLosePopulation(GameManager.Instance.PlayData.header.population -
			                  GameManager.Instance.PlayData.SurvivedPopulation);
		}
	}

	private void TryLosePopulation(int numberOfPeopleLeft) {
		var playData = GameManager.Instance.PlayData;
		// The dialog text lists each shortage found (houses, then food, then water when stock plus
		// income would drop below zero), then the leaving count and a fine of 50 per person when
		// the fine mechanic is active, else 0; e.g. 3 leaving gives a fine of 150.
		var description = "";
		if (playData.FreeHousePlaces < 0)
			description += LocalizationManager.GetTranslation("DESCRIPTION_NOT_ENOUGH_HOUSES") + " ";

		if (playData.GetResourceValue(EResourceType.Food) + playData.GetIncome(EResourceType.Food) < 0)
			description += LocalizationManager.GetTranslation("DESCRIPTION_NOT_ENOUGH_FOOD") + " ";

		if (playData.GetResourceValue(EResourceType.Water) + playData.GetIncome(EResourceType.Water) < 0)
			description += LocalizationManager.GetTranslation("DESCRIPTION_NOT_ENOUGH_WATER") + " ";

		description += string.Format(LocalizationManager.GetTranslation("DESCRIPTION_PEOPLE_ARE_LEAVING"), numberOfPeopleLeft, playData.IsColonyMechanicsActive(EColonyMechanics.PeopleLeaveFine) ? numberOfPeopleLeft * 50 : 0);

		// Yes confirms through OnLosePopulation; No only hides the dialog, so the turn does not
		// advance.
		UIManager.Instance.modalDialog.Show(LocalizationManager.GetTranslation("TITLE_PEOPLE_ARE_LEAVING"),
			description, LocalizationManager.GetTranslation("YES"), OnLosePopulation,
			LocalizationManager.GetTranslation("NO"), UIManager.Instance.modalDialog.Hide,
			"colonists-are-leaving");
	}

	private void OnLosePopulation() {
		// RefreshSurvivedPopulation hands back the delay for which the coroutine keeps input
		// blocked; the coroutine runs on the game manager rather than on this screen.
		GameManager.Instance.PlayData.RefreshSurvivedPopulation(out var delay);
		GameManager.Instance.CoroutineStart(ProceedNextTurnWithNotSurvivedColonists(delay));
		UIManager.Instance.modalDialog.Hide();
	}

	private void ProceedDayEvents(PlayData playData, UnityAction onCompletedCallback) {
		// EnableControls is appended so it runs after the given callback; when the callback is
		// null nothing is invoked, not even EnableControls.
		var noCallback = onCompletedCallback == null;
		onCompletedCallback += EnableControls;
		if (!noCallback)
			onCompletedCallback();
	}

	private void EnableControls() {
		gameInputHandler.ShowContentPanels(true, EContentPanelUI.NextTurn, EContentPanelUI.Buildings,
			EContentPanelUI.Terraform);
	}

	public void HideTransitPanel() {
		transitView.Hide();
	}

	/// <summary>
	/// At max level the tooltip shows level and population; otherwise it shows level, the next
	/// level's population threshold and current population, read from the game manager's
	/// ScenarioData rather than the play data's.
	/// </summary>
	private string OnColonyLevelTooltip() {
		var playData = GameManager.Instance.PlayData;
		var colonyLevel = playData.ColonyLevel;
		var isMax = colonyLevel >= GameManager.Instance.ScenarioData.MaxColonyLevel;
		var currentUnits = playData.RealPopulation;
		if (isMax)
			return string.Format(HelperTools.Localize("COLONYLEVELMAX", ELocalizationCategory.Tooltips), colonyLevel,
				currentUnits);
		var goalUnits = GameManager.Instance.ScenarioData.colonyInfo.GetLevelInfo(colonyLevel + 1).units;
		return string.Format(HelperTools.Localize("COLONYLEVEL", ELocalizationCategory.Tooltips), colonyLevel,
			goalUnits, currentUnits);
	}

	/// <summary>
	/// Resets terraforming, layer, tile selection and building mode and hides the action panels
	/// while input stays blocked for the delay, then shows the panels again and updates the colony
	/// with null.
	/// </summary>
	IEnumerator ProceedNextTurnWithNotSurvivedColonists(float delay) {
		GameManager.BlockUserInteraction = true;
		HideTransitPanel();
		gameInputHandler.ResetTerraforming();
		gameInputHandler.ChangeLayer(ELayerType.Surface);
		gameInputHandler.ResetCurrentTile();
		gameInputHandler.DeselectTile();
		gameInputHandler.DisableBuildingMode();
		gameInputHandler.ShowContentPanels(false, EContentPanelUI.NextTurn, EContentPanelUI.Buildings,
			EContentPanelUI.Terraform);
		yield return new WaitForSeconds(delay);
		GameManager.BlockUserInteraction = false;
		gameInputHandler.ShowContentPanels(true, EContentPanelUI.NextTurn, EContentPanelUI.Buildings,
			EContentPanelUI.Terraform);
		GameManager.Instance.PlayData.UpdateColony(null);
	}
}
