/*
 * Routes mouse and keyboard input over the tile grid into building, demolishing, duplicating,
 * terraforming and tile selection, and keeps the in-game panels in step with the result. Init must
 * run first: it stores the play data and level and registers this component's callbacks with the
 * building, terraforming, layer and depth controllers. After that, Update turns each frame's mouse
 * position into a Location, sends hover changes to OnPointerEnter/OnPointerExit, and treats a
 * short, nearly stationary left click as a "fast click" that reaches TrySelectTile. The shared
 * flags (selectedBuilding, isDemolishing, isDuplicating, isTileSelected,
 * designatedTerraformingArea) decide which branch a click takes and how hovered tiles are drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Location;

public class GameInputHandler : MonoBehaviour
{
    /// <summary>
    /// Backing field for the singleton. It is filled either by Awake or lazily by the Instance
    /// getter.
    /// </summary>
    private static GameInputHandler instance;
    public static GameInputHandler Instance
    {
        get
        {
            // Lazy lookup, so callers that run before this object's Awake still get the scene
            // instance. Later calls reuse the cached reference.
            if (instance == null)
            {
                instance = FindObjectOfType<GameInputHandler>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        // Only the first instance to wake registers itself. A second instance leaves the cached
        // one in place.
        if (instance == null)
            instance = this;
    }

    public CameraBehavior CameraBehavior => cameraBehavior;

    public bool IsTileSelected => isTileSelected;

    public ELayerType SelectedDisplayMode { get; private set; }

    /// <summary>
    /// Building mode is on while a building is chosen for placement or a demolish/duplicate tool is
    /// active. TrySelectTile and right-click use this to decide between acting on a tile and
    /// selecting it.
    /// </summary>
    public bool IsBuildingMode => selectedBuilding != null || isDemolishing || isDuplicating;

    public BuildingInfo SelectedBuilding => selectedBuilding;

    public TerraformInfo SelectedTerraform => selectedTerraform;

    /// <summary>
    /// Linear search by id that returns the first matching panel, or null when no serialized panel
    /// has that id.
    /// </summary>
    public ContentPanelUI ContentPanel(EContentPanelUI id)
    {
        for (int i = 0; i < contentPanels.Length; i++)
        {
            if (contentPanels[i].Id == id)
                return contentPanels[i];
        }

        return null;
    }

    /// <summary>
    /// Squared screen-pixel distance, so the mouse may drift up to 10 pixels between press and
    /// release and still count as a click rather than a drag.
    /// </summary>
    private const float MAX_SQUARE_DISTANCE_FOR_FAST_CLICK = 100f;
    /// <summary>
    /// Seconds after the press during which a release still counts as a fast click.
    /// </summary>
    private const float FAST_CLICK_TIME = 0.2f;

    private bool isTileSelected;
    /// <summary>
    /// Starts at an impossible coordinate so the first real tile under the mouse differs from it
    /// and triggers OnPointerEnter.
    /// </summary>
    private Location currentTile = new Location(int.MinValue, int.MinValue, 0);
    private Location selectedTile = new Location(int.MinValue, int.MinValue, 0);
    private float timeFromLastClick;
    private bool clickWasMade;
    private Vector3 clickPosition;

    private ColonyInfoControllerUI resourcePanelUI;
    private BuildControllerUI buildingsPanel;
    [SerializeField] private ContentPanelUI[] contentPanels;
    [SerializeField] private SelectionPanelUI infoPanel;
    [SerializeField] private PreviewPanelUI previewPanel;
    [SerializeField] public NextTurnControlsUI nextTurnControls;
    public TerraformingControllerUI terraformControllerUi;
    [SerializeField] public LayersController layerController;
    [SerializeField] public DepthController depthController;

    [SerializeField] private ExtendedButton techTreeToggle;
    [SerializeField] private Image techTreeImage;

    [SerializeField] private ExtendedButton tradingToggle;
    [SerializeField] private TooltipArea tradingTooltip;

    [SerializeField] private TooltipArea terraformStoreTooltip;
    [SerializeField] private GameObject terraformingHelpHolder;
    [SerializeField] private CameraBehavior cameraBehavior;
    public GoalsChecklistUI goalsChecklistUI;

    /// <summary>
    /// Tiles currently showing the upgrade/neighbor icon. The set is kept so that
    /// ClearUpgradableBuilding can hide exactly those icons again, and so that duplicate locations
    /// are stored once.
    /// </summary>
    private HashSet<Location> allowedToBuild = new HashSet<Location>();

    /// <summary>
    /// Last value reported by the terraforming UI. UpdateNextTurnButton replays it each frame,
    /// because the other next-turn checks can change without the terraform state changing.
    /// </summary>
    private bool isTerraformingUsed = true;

    public Campaign.DialogueDisplay dialogueDisplay;

    [SerializeField] private SoundInfo selectSound;
    [SerializeField] private SoundInfo deselectSound;
    [SerializeField] private SoundInfo buildSound;
    [SerializeField] private SoundInfo undergroundBuildSound;

    [SerializeField] private GameObject highlightArrow;

    [SerializeField] private GameObject[] blockingObjects;

    [HideInInspector] public bool isDemolishing;
    [HideInInspector] public bool isDuplicating;
    /// <summary>
    /// Set when the current building selection came from the duplicate tool. Placing that building
    /// then reports the duplicate achievement, and any new selection through OnBuildingSelect
    /// clears the flag.
    /// </summary>
    private bool selectedWithDuplicating;

    private BuildingInfo selectedBuilding;

    private Level currentLevel;
    private PlayData playData;
    private TerraformInfo selectedTerraform;
    /// <summary>
    /// Static copy of the depth chosen through the depth controller, readable without an instance.
    /// </summary>
    public static int currentDepth;

    /// <summary>
    /// When set, terraforming is directed at a scenario-chosen spot. It is passed to the preview
    /// and apply calls, and it is cleared after one successful terraform.
    /// </summary>
    private ScenarioData.DesignatedTerraformingArea designatedTerraformingArea = null;

    /// <summary>
    /// Works out how many migrants the next migration would place by trying tiers in order and
    /// returning the first that fits: the HR-manager-boosted amount, then the full scenario amount,
    /// then half of it, and otherwise 0. A tier fits only when free housing (House minus
    /// Population) and free transit depots both cover it.
    /// </summary>
    private int pw()
    {
        //---------REGULAR
        var migration = playData.scenarioData.migrationScenario.GetNextMigration(playData.header.turnNumber - 1, playData.RealPopulation);

        //---------HRMANAGER 100%
        int given = 0;
        int depot = 0;
        if (playData.IsColonySpecialistActive(ESpecialist.HRManager))
        {
            // The boosted amount is computed from the scenario's base amount. If it does not fit,
            // the code falls through to the regular tiers instead of returning 0.
            given = MigrationPopup.GetMorePeople(playData, migration.value2);
            // Ceiling division for a positive count: a count equal to the units per depot needs 1
            // depot, and one more unit needs 2.
            depot = (given - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
            // The full tiers need happiness at or above the third threshold, unless happiness is
            // disabled for this game.
            if (GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[2])
            {
                if (playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= given && playData.Transit_DepotsTotal(false) - playData.Transit_DepotsInUse(false) >= depot)
                {
                    return given;
                }
            }
        }

        //---------REGULAR 100%
        given = migration.value2;
        depot = (given - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
        if (GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[2])
        {
            if (playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= given && playData.Transit_DepotsTotal(false) - playData.Transit_DepotsInUse(false) >= depot)
            {
                return given;
            }
        }

        //---------REGULAR 50%
        given = migration.value2 / 2;
        depot = (given - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
        // The half tier accepts the lower, second threshold, and an active HR manager skips the
        // happiness check entirely.
        if (GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[1] || playData.IsColonySpecialistActive(ESpecialist.HRManager))
        {
            if (playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= given && playData.Transit_DepotsTotal(false) - playData.Transit_DepotsInUse(false) >= depot)
            {
                return given;
            }
        }

        //---------NONE
        return 0;
    }

    /// <summary>
    /// Location is the last selected tile even when nothing is selected now, so callers should
    /// trust it only when this returns true.
    /// </summary>
    public bool TryGetSelectedTile(out Location location)
    {
        location = selectedTile;
        return isTileSelected;
    }

    public void Init(PlayData playData, Level currentLevel, ColonyInfoControllerUI resourcePanelUI, BuildControllerUI buildingsPanel)
    {
        this.currentLevel = currentLevel;
        this.resourcePanelUI = resourcePanelUI;
        this.buildingsPanel = buildingsPanel;
        this.playData = playData;
        // Registers the four tool callbacks. Building, demolish and duplicate selection from the
        // panel all come back through this component.
        buildingsPanel.Init(OnDemolishSelect, OnDuplicateSelect, OnBuildingSelect, OnBuildingHover);
        terraformControllerUi.Init(currentLevel, playData.terraformingData, OnTerraformSelect, OnToggleNextTurnButton, OnTerraformModification);
        layerController.Init(OnLayerChange, !GameManager.Instance.DisableHappiness);
        depthController.Init(playData, OnDepthChange);

        // With a base, the camera starts centred on it. Without one, it falls back to the level's
        // default view.
        if (playData.isBaseEstablished)
        {
            cameraBehavior.SetCamera(playData.baseBuilding.Location);
        }
        else
        {
            cameraBehavior.ResetCamera(currentLevel.Dimension);
        }
        cameraBehavior.ResetZoom();
        // Sets up the terraform storage slots and layer controller for the mechanics already
        // unlocked in this save.
        RefreshMechanicsViews();

        // Delegate tooltips build their text each time they are shown, so the depot figures
        // reflect the play data at hover time rather than at Init.
        tradingTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
        tradingTooltip.Init(() => TransitUIView.GetDepotsTooltip(playData));

        terraformStoreTooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
        terraformStoreTooltip.Init(() => TransitUIView.GetDepotsTooltip(playData));

        // Starts with no info panel, matching isTileSelected being false.
        infoPanel.Hide();
        for (int i = 0; i < contentPanels.Length; i++)
        {
            contentPanels[i].Init();
        }
    }

    public void RefreshMechanicsViews()
    {
        // Counts unlocked terraform save mechanics, which gives 0, 1 or 2 storage slots.
        var storageSlot = 0;
        if (playData.IsColonyMechanicsActive(EColonyMechanics.TerraformSave)) { storageSlot++; }
        if (playData.IsColonyMechanicsActive(EColonyMechanics.TerraformSave2)) { storageSlot++; }

        terraformControllerUi.RefreshMechanicsViews(storageSlot, playData.IsColonyMechanicsActive(EColonyMechanics.Recycling), playData.IsColonyMechanicsActive(EColonyMechanics.TradeTerraform));
        // Re-initialises the layer controller as well, so a change to the happiness setting or the
        // unlocked mechanics is reflected in the available layers.
        layerController.Init(OnLayerChange, !GameManager.Instance.DisableHappiness);
    }

    /// <summary>
    /// Decides whether the next-turn button is enabled. The checks run in priority order and only
    /// the first failing one is shown: an unused terraform, too few trade depots, too few shuttles,
    /// terraform income above free slots, and a blocking objective.
    /// </summary>
    private void OnToggleNextTurnButton(bool isTerraformingUsed)
    {
        this.isTerraformingUsed = isTerraformingUsed;

        // The trade and tech-tree toggles are refreshed before the null check, so they are
        // disabled while no play data exists.
        tradingToggle.interactable = playData != null && playData.isBaseEstablished && playData.IsColonyMechanicsActive(EColonyMechanics.TradeBuy);
        techTreeToggle.interactable = playData != null && playData.isBaseEstablished && playData.IsColonyMechanicsActive(EColonyMechanics.TechTree);

        if (playData == null) { return; }

        var isTurnActive = false;
        if (!isTerraformingUsed)
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.SELECT_TERRAFORM);
        }
        else if (!playData.Transit_IsEnoughDepots(false))
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.NOT_ENOUGH_TRADEDEPOTS);
        }
        else if (!playData.Transit_IsEnoughDepots(true))
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.NOT_ENOUGH_SHUTTLES);
        }
        else if (playData.Transit_GetTerraformIncome() > terraformControllerUi.FreeSlots)
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.NOT_ENOUGH_TERRAFORMSLOTS);
        }
        else if (goalsChecklistUI.IsBlockingNextTurn)
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.COMPLETE_OBJECTIVE);
        }
        else
        {
            nextTurnControls.DisplayError(NextTurnControlsUI.ENextTurnErrors.None);
            isTurnActive = true;
        }

        nextTurnControls.ToggleNextTurnButton(isTurnActive);
    }

    /// <summary>
    /// Re-runs the terraform preview at a location after the pattern is rotated or flipped, and
    /// marks every tile that the level reports as invalid with its error UI.
    /// </summary>
    private void OnTerraformModification(Location location)
    {
        currentLevel.DisplayTerraform(terraformControllerUi.SelectedSlot.SelectedTerraform, location, out _, out _, out var errors, designatedTerraformingArea);

        foreach (var error in errors)
        {
            error.Key.ToggleErrorTileUI(true, false, error.Value.Item1, error.Value.Item2);
        }
    }

    public void UpdateResourcePanelUI()
    {
        resourcePanelUI.UpdateData(playData);
    }

    public void UpdateNextTurnButton()
    {
        OnToggleNextTurnButton(isTerraformingUsed);
    }

    /// <summary>
    /// A building that cannot live on the new layer is dropped, and the hover visuals under the
    /// mouse are cleared because they were drawn for the old layer.
    /// </summary>
    private void OnLayerChange(ELayerType newLayer)
    {
        if (SelectedBuilding != null && SelectedBuilding.layerType != newLayer)
        {
            buildingsPanel.DeselectBuildings();
        }
        OnPointerExit(WorldpositionToTile(UIManager.MouseToWorldPosition));
    }

    /// <summary>
    /// Moves the camera and stored depth to the new underground level, then clears hover, tile
    /// selection and building choice, because those all refer to tiles on the previous depth.
    /// </summary>
    private void OnDepthChange(int depth)
    {
        cameraBehavior.SetLevelDepthLayer(depth);
        currentDepth = depth;

        if (!IsBuildingMode)
        {
            if (SelectedBuilding != null)
            {
                buildingsPanel.DeselectBuildings();
            }
        }

        OnPointerExit(WorldpositionToTile(UIManager.MouseToWorldPosition));
        DeselectTile();
        buildingsPanel.DeselectBuildings();
        // Refreshes the building list for the new depth.
        buildingsPanel.Refresh(true);
    }

    private void Update()
    {
        // Any active blocking object, such as a modal window, suspends all world input for the
        // frame, including the hotkeys and the next-turn refresh.
        if (blockingObjects != null)
        {
            foreach (var obj in blockingObjects)
            {
                if (obj.activeInHierarchy)
                {
                    return;
                }
            }
        }

        // The fast-click window is checked before the timer advances, so a release in the frame
        // just past the limit can still register.
        if (clickWasMade)
        {
            if (timeFromLastClick > FAST_CLICK_TIME)
            {
                clickWasMade = false;
            }

            timeFromLastClick += Time.deltaTime;
        }

        // F9 resets the camera to the level overview. F10 jumps to the base, but only once a base
        // building exists.
        if (Input.GetKeyDown(KeyCode.F9))
        {
            cameraBehavior.ResetCamera(currentLevel.Dimension);
        }
        if (Input.GetKeyDown(KeyCode.F10) && playData.baseBuilding != null)
        {
            cameraBehavior.SetCamera(playData.baseBuilding.Location);
        }

        var location = WorldpositionToTile(UIManager.MouseToWorldPosition);

        // While a terraform pattern is held, E or scrolling up rotates one way, Q or scrolling
        // down rotates the other, and F or keypad period flips it. This runs even when the pointer
        // is over UI.
        if (terraformControllerUi.IsTerraforming)
        {
            if (Input.GetKeyDown(KeyCode.E) || Input.mouseScrollDelta.y > 0)
            {
                terraformControllerUi.RotateTerraform(location, true);
            }
            else if (Input.GetKeyDown(KeyCode.Q) || Input.mouseScrollDelta.y < 0)
            {
                terraformControllerUi.RotateTerraform(location, false);
            }
            else if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.KeypadPeriod))
            {
                terraformControllerUi.FlipTerraform(location, true);
            }
        }

        if (!GameManager.BlockUserInteraction)
        {
            if (HelperTools.GetAlphaKeyDown(out var alphaNumber))
            {
                OnAlphaButtonDown(alphaNumber);
            }
        }

        // Hover and click handling stop while the pointer is over UI, so clicks on panels do not
        // reach tiles under them. In that case the next-turn refresh at the end of Update is
        // skipped too.
        if (UIManager.IsPointerOverUI)
        {
            return;
        }

        // Hover changes are sent only when the tile under the mouse changes: the old tile is
        // cleared before the new one is drawn.
        if (location != currentTile)
        {
            OnPointerExit(currentTile);

            currentTile = location;
            OnPointerEnter(location);
        }

        // A press only records time and position. The action runs on release through OnFastClick,
        // which lets a drag to pan the camera pass without selecting anything.
        if (Input.GetMouseButtonDown(0))
        {
            OnPointerClick(location);
        }

        if (clickWasMade && Input.GetMouseButtonUp(0))
        {
            OnFastClick(location);
        }

        if (Input.GetMouseButtonDown(1))
        {
            OnPointerRightClick(location);
        }

        // Re-evaluated every frame, because depots, slots and objectives can change outside this
        // component.
        UpdateNextTurnButton();
    }

    private void OnAlphaButtonDown(int number)
    {

    }

    /// <summary>
    /// Right-click cancels the current action: it clears a terraform footprint preview, tells the
    /// terraform UI to cancel, and drops the building tool. In building mode it only redraws the
    /// hovered tile. Otherwise it also clears the selected tile.
    /// </summary>
    private void OnPointerRightClick(Location location)
    {
        if (terraformControllerUi.IsTerraforming)
        {
            OnPointerExit(location);
        }

        terraformControllerUi.OnRightClick();
        SoundManager.Play(deselectSound);

        if (IsBuildingMode)
        {
            buildingsPanel.DeselectBuildings();
            ResetCurrentTile();
        }
        else
        {
            buildingsPanel.DeselectBuildings();
            DeselectTile();
        }
    }

    /// <summary>
    /// Runs on a mouse release inside the fast-click window. It ignores releases more than 10
    /// pixels from the press point, or made while user interaction is blocked, before trying the
    /// tile action.
    /// </summary>
    private void OnFastClick(Location location)
    {
        clickWasMade = false;

        if ((clickPosition - Input.mousePosition).sqrMagnitude > MAX_SQUARE_DISTANCE_FOR_FAST_CLICK)
        {
            return;
        }

        if (GameManager.BlockUserInteraction)
        {
            return;
        }

        //point is fast clicked action
        TrySelectTile(location);
    }

    private void OnPointerClick(Location location)
    {
        // Starts a new fast-click window, timed from 0 and measured in screen pixels from this
        // position.
        timeFromLastClick = 0f;
        clickPosition = Input.mousePosition;
        clickWasMade = true;
    }

    /// <summary>
    /// Does nothing when no tile is selected. Otherwise it hides the info panel, clears the
    /// selected tile's highlight, redraws the hovered tile, and clears the flag.
    /// </summary>
    public void DeselectTile()
    {
        if (isTileSelected)
        {
            infoPanel.Hide();
            currentLevel.GetTile(selectedTile).OnDeselect();
            ResetCurrentTile();
            isTileSelected = false;
        }
    }

    /// <summary>
    /// Resolves a confirmed click. With a terraform held, it places it. On a discovered tile in
    /// building mode, it duplicates, demolishes or builds. On a discovered tile otherwise, it
    /// selects the tile and fills the info panel. Clicks on undiscovered or missing tiles act like
    /// a right-click.
    /// </summary>
    private void TrySelectTile(Location location)
    {
        if (terraformControllerUi.IsTerraforming)
        {
            //Right click because terraform is out of level dimensions
            if (!location.IsIntersectedXY(terraformControllerUi.SelectedSlot.SelectedTerraform.Size - Location.OneXY, Location.Zero, currentLevel.Dimension))
            {
                OnPointerRightClick(location);
                return;
            }

            // A successful terraform consumes the designated area, if any, by hiding its arrow and
            // seed icon and clearing it, then notifies the game manager.
            if (terraformControllerUi.TryTerraform(location, designatedTerraformingArea))
            {
                if (designatedTerraformingArea != null)
                {
                    highlightArrow.gameObject.SetActive(false);
                    currentLevel.GetTile(designatedTerraformingArea.GetLocation(designatedTerraformingArea.lastSeedIndex)).HideSecondaryUI();

                    designatedTerraformingArea = null;
                }

                GameManager.Instance.OnTerraform(location);
            }

            return;
        }

        var tile = currentLevel.GetTile(location);

        // Discovery flags other than Ghost must be set, so ghost-only tiles are treated like
        // undiscovered ones.
        if (tile != null && currentLevel.GetDiscoveryState(location).GetFlagExcluding(EDiscoveryState.Ghost) > 0)
        {
            if (IsBuildingMode)
            {
                if (isDuplicating)
                {
                    // Duplication turns the clicked building into the current selection through
                    // the building panel and leaves duplicate mode to the panel. A tile with
                    // nothing to duplicate cancels as a right-click.
                    if (tile.HasBuilding() && tile.TryDuplicateBuilding(layerController.SelectedLayer, out var buildingDisplay))
                    {
                        buildingsPanel.SelectBuilding(buildingDisplay.Building.BuildingInfo);
                        selectedWithDuplicating = true;
                    }
                    else
                    {
                        OnPointerRightClick(location);
                    }

                    return;
                }
                else if (tile.HasBuilding() || tile.HasAnomaly(true))
                {
                    if (isDemolishing)
                    {
                        // The demolish sound depends on the selected layer: the surface and
                        // utility layers use the surface sound, and other layers use the
                        // underground one.
                        if (tile.TryDemolish(layerController.SelectedLayer, currentLevel))
                        {
                            var demolishSound = layerController.SelectedLayer is ELayerType.Surface or ELayerType.Utility
                                ? SoundManager.Sound(ESfxType.SurfaceDemolish)
                                : SoundManager.Sound(ESfxType.UndergroundDemolish);

                            if (demolishSound != null)
                                SoundManager.PlaySeparate(demolishSound);
                        }

                        resourcePanelUI.UpdateData(GameManager.Instance.PlayData);
                    }
                }

                // The building actually placed may differ from the one chosen in the panel. Below
                // the surface, an elevator top under a hole becomes an elevator bottom.
                var actualBuildingInfo = selectedBuilding;

                // If this is Elevator Top and the level above has a hole, then build the bottom part of the elevator
                if (actualBuildingInfo && actualBuildingInfo.type == EBuildingType.ElevatorTop && tile.Location.z > 0)
                {
                    if (GameManager.Instance.CurrentLevel.GetTile(tile.Location.GetNeighbor(EDirection.Above)).TerrainType == ETerrainType.Hole)
                    {
                        actualBuildingInfo = DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorBottom);
                    }
                }

                // Placement happens only with no demolish or duplicate tool active and when the
                // tile accepts the building. This block runs even when the demolish branch above
                // already acted, but the flag check keeps it from also building.
                if (!isDemolishing && !isDuplicating && tile.IsBuildPossible(actualBuildingInfo, GameManager.Instance.PlayData.isBaseEstablished, true, false, false, true))
                {
                    if (selectedBuilding.IsBase)
                    {
                        // Placing a base or its upgrade flips the save-wide flag before Build,
                        // then recomputes which buildings, levels and upgrades are available.
                        GameManager.Instance.PlayData.isBaseEstablished = true;
                        GameManager.Instance.UpdateAvailableBuildingsLevelsUpgrades();
                    }

                    if (selectedBuilding.type == EBuildingType.Base2)
                    {
                        GameManager.Instance.PlayData.isBaseUpgraded = true;
                        GameManager.Instance.UpdateAvailableBuildingsLevelsUpgrades();
                    }

                    var buildSfx = actualBuildingInfo.layerType is ELayerType.Surface or ELayerType.Utility
                        ? SoundManager.Sound(ESfxType.SurfaceBuild)
                        : SoundManager.Sound(ESfxType.UndergroundBuild);

                    if (buildSfx != null)
                        SoundManager.PlaySeparate(buildSfx);

                    tile.Build(actualBuildingInfo);

                    // After the base is placed, every selection is cleared, because the available
                    // building list changes. Other buildings stay selected so the player can place
                    // more.
                    if (actualBuildingInfo.IsBase)
                    {
                        DeselectTile();
                        buildingsPanel.DeselectBuildings();
                        buildingsPanel.Refresh();
                    }
                    else
                    {
                        buildingsPanel.Refresh();
                    }

                    resourcePanelUI.UpdateData(GameManager.Instance.PlayData);

                    if (selectedWithDuplicating) HelperTools.Set(ESteamAchievement.DuplicateBuilding, check: false);
                }

                // Redraws the hover preview so it reflects the tile's new contents.
                ResetCurrentTile();
            }
            else
            {
                // Selecting another tile first clears the previous highlight and panel. Clicking
                // the same tile again keeps it selected and reinitialises the panel.
                if (selectedTile != location)
                {
                    DeselectTile();
                }

                selectedTile = location;
                isTileSelected = true;
                // The tile reports which layer's content it is showing. None means the panel shows
                // the bare tile, Anomaly means an anomaly, and any other value means a building on
                // that layer.
                tile.OnSelect(out var displayMode, layerController.SelectedLayer, currentLevel);
                SelectedDisplayMode = displayMode;
                SoundManager.Play(selectSound);

                if (displayMode == ELayerType.None)
                {
                    infoPanel.Init(tile);
                }
                else if (displayMode == ELayerType.Anomaly && currentLevel.TryGetAnomaly(location, out var anomaly))
                {
                    // Anomaly research is looked up against every research camp, as found by
                    // GetBuildings with a minimum level of 1.
                    infoPanel.Init(anomaly, currentLevel.GetAnomalyResearches(playData.GetBuildings(EBuildingType.ResearchCamp, 1), anomaly));
                }
                else
                {
                    var buildingDisplay = tile.GetBuildingDisplay(displayMode, true);
                    // Bonus overlays are drawn only for buildings that are fully enabled.
                    if (buildingDisplay.Building.IsFullyEnabled)
                    {
                        tile.DisplayAllBuildingBonuses(currentLevel, buildingDisplay.Building.BuildingInfo, playData.GetRelevantAreaEffectsBuildings(tile.Location), currentLevel.GetHostTiles(tile.Location, buildingDisplay.Building.BuildingInfo, playData), true);
                    }

                    // The callback passed to the panel redraws the effect radius and refreshes
                    // play data and UI after the panel changes the building.
                    infoPanel.Init(buildingDisplay, () =>
                    {
                        tile.TryDisplayEffectRadius(currentLevel);
                        GameManager.Instance.PlayData.UpdateData();
                        UIManager.Instance.UpdateData(false);
                    }, true);
                }
            }
        }
        else
        {
            OnPointerRightClick(location);
        }
    }

    /// <summary>
    /// Drops any chosen building and closes the building menu.
    /// </summary>
    public void DisableBuildingMode()
    {
        buildingsPanel.DeselectBuildings();
        buildingsPanel.HideMenu(true);
    }

    /// <summary>
    /// Draws hover feedback. With a terraform held, it previews the pattern anchored at this tile
    /// and marks invalid tiles. Otherwise it refreshes upgrade icons and lets a discovered tile
    /// show its build, demolish or duplicate preview for the current layer.
    /// </summary>
    private void OnPointerEnter(Location location)
    {
        if (currentLevel == null)
        {
            return;
        }

        if (terraformControllerUi.IsTerraforming)
        {
            currentLevel.DisplayTerraform(terraformControllerUi.SelectedSlot.SelectedTerraform, location, out _, out _, out var errors, designatedTerraformingArea);

            foreach (var error in errors)
            {
                error.Key.ToggleErrorTileUI(true, false, error.Value.Item1, error.Value.Item2);
            }
        }
        else
        {
            // Null makes the upgrade icons follow the building selected for placement, rather than
            // one merely hovered in the panel.
            ShowUpgradableBuildings(null);

            var tile = currentLevel.GetTile(location);

            if (tile != null && currentLevel.GetDiscoveryState(location).GetFlagExcluding(EDiscoveryState.Ghost) > 0)
            {
                tile.OnPointerEnter(currentLevel, playData, selectedBuilding, layerController.SelectedLayer, isDemolishing, isDuplicating);
            }
        }
    }

    /// <summary>
    /// Clears hover feedback. For a held terraform, it clears every tile in the pattern's
    /// width-by-height footprint from this anchor, skipping cells outside the level, and then
    /// resets the level's tile UI.
    /// </summary>
    private void OnPointerExit(Location location)
    {
        if (currentLevel == null)
        {
            return;
        }
        var tile = currentLevel.GetTile(location);
        if (tile != null)
        {
            if (terraformControllerUi.IsTerraforming && terraformControllerUi.SelectedSlot.SelectedTerraform != null)
            {
                var terraform = terraformControllerUi.SelectedSlot.SelectedTerraform;
                for (int x = 0; x < terraform.Width; x++)
                {
                    for (int y = 0; y < terraform.Height; y++)
                    {
                        currentLevel.GetTile(tile.Location + new Location(x, y, 0))?.OnPointerExit(layerController.SelectedLayer);
                    }
                }

                currentLevel.ResetTilesUI();
            }
            else
            {
                tile.OnPointerExit(layerController.SelectedLayer);
            }
        }
    }

    /// <summary>
    /// Converts world position to grid coordinates on the selected depth, with each tile spanning
    /// 32 world units. Each depth is shifted by DEPTH_Y_OFFSET.y, so that shift is removed before
    /// dividing.
    /// </summary>
    public Location WorldpositionToTile(Vector3 mouseToWorldPosition)
    {
        if (currentLevel == null)
        {
            return Location.Zero;
        }

        // The +32 and -1 shift values before the truncating division. With x = 70 the result is
        // 102/32 - 1 = 2. With x = -10 it is 22/32 - 1 = -1, where plain -10/32 would give 0.
        int xCoor = ((int)mouseToWorldPosition.x + 32) / 32 - 1;

        int yCoor = ((int)(mouseToWorldPosition.y - Config.DEPTH_Y_OFFSET.y * currentLevel.SelectedDepth) + 32) / 32 - 1;

        int zCoor = currentLevel.SelectedDepth;

        return new Location(xCoor, yCoor, zCoor);
    }

    /// <summary>
    /// Clears and redraws the hovered tile so that its preview matches the current tool state.
    /// </summary>
    public void ResetCurrentTile()
    {
        OnPointerExit(currentTile);
        OnPointerEnter(currentTile);
    }

    /// <summary>
    /// Toggles the demolish tool. Any selected tile and the info panel are cleared. Without a
    /// selected tile, the hover is redrawn instead so that the demolish preview appears or
    /// disappears.
    /// </summary>
    public void OnDemolishSelect(bool isSelect, Image buildingImage)
    {
        infoPanel.Hide();
        isDemolishing = isSelect;

        if (isTileSelected)
        {
            DeselectTile();
        }
        else
        {
            ResetCurrentTile();
        }
    }

    /// <summary>
    /// Same flow as the demolish toggle, but for the duplicate tool.
    /// </summary>
    public void OnDuplicateSelect(bool isSelect, Image buildingImage)
    {
        infoPanel.Hide();
        isDuplicating = isSelect;

        if (isTileSelected)
        {
            DeselectTile();
        }
        else
        {
            ResetCurrentTile();
        }
    }

    /// <summary>
    /// Receives the panel's building choice. A choice that cannot be built keeps selectedBuilding
    /// null, so building mode stays off, while upgrade icons are still shown for it. The layer
    /// changes to the building's main layer unless the current layer is one it also supports.
    /// </summary>
    public void OnBuildingSelect(bool isSelect, BuildingInfo buildingData, bool isBuildPossible)
    {
        if (isSelect)
        {
            selectedBuilding = isBuildPossible ? DataManager.Instance.GetBuildingInfo(buildingData.type) : null;

            if (isTileSelected)
            {
                DeselectTile();
            }
            else
            {
                ResetCurrentTile();
            }

            if (layerController.SelectedLayer != buildingData.layerType && !buildingData.additionalLayerTypes.Contains(layerController.SelectedLayer))
            {
                layerController.ChangeLayer(buildingData.layerType);
            }

            ShowUpgradableBuildings(buildingData);
        }
        else
        {
            selectedBuilding = null;
            infoPanel.Hide();

            // Deselecting returns the view to the surface layer if the building lived elsewhere.
            if (buildingData.layerType != ELayerType.Surface)
            {
                layerController.ChangeLayer(ELayerType.Surface);
            }

            ClearUpgradableBuilding();
        }

        selectedWithDuplicating = false;
    }

    /// <summary>
    /// Hovering a panel entry previews it and shows where it could be placed. Leaving the entry
    /// falls back to the icons for the building selected for placement.
    /// </summary>
    public void OnBuildingHover(bool enter, BuildingInfo buildingData, RectTransform posRect)
    {
        if (enter)
        {
            previewPanel.Show(buildingData, posRect, true);
            ShowUpgradableBuildings(buildingData);
        }
        else
        {
            previewPanel.Hide();
            ShowUpgradableBuildings(null);
        }
    }

    /// <summary>
    /// Hides the icon on every recorded tile before forgetting them. Clearing the set without
    /// hiding the icons would leave them on screen.
    /// </summary>
    private void ClearUpgradableBuilding()
    {
        foreach (var pos in allowedToBuild)
        {
            currentLevel.GetTile(pos).DisplayUpgradableBuildingIcon(false);
        }

        allowedToBuild.Clear();
    }

    /// <summary>
    /// Rebuilds the set of highlighted tiles for a building. An upgrade-only building highlights
    /// existing buildings it can upgrade. A building that needs a neighbor highlights buildable
    /// tiles in the areas of buildings that support it, plus buildable tiles beside active
    /// anomalies for research camps.
    /// </summary>
    private void ShowUpgradableBuildings(BuildingInfo buildingData)
    {
        ClearUpgradableBuilding();

        var buildingType = buildingData;

        if (buildingType == null)
        {
            buildingType = selectedBuilding;
        }

        if (buildingType == null)
        {
            return;
        }

        if (buildingType.upgradedBuildings.Count > 0 && buildingType.upgradedBuildingsOnly)
        {
            foreach (var upgrade in buildingType.upgradedBuildings)
            {
                // Lists existing buildings of each upgradeable type at or above the required
                // level.
                foreach (var buildingToUpgrade in playData.GetBuildings(upgrade.buildingType, upgrade.minimumUpgradedBuildingLevel))
                {
                    allowedToBuild.Add(buildingToUpgrade.Location);
                }
            }
        }
        else if (buildingType.IsNeghborRequired)
        {
            if (buildingType.requiresAreaNeighbor)
            {
                foreach (var buildingToNeighbor in DataManager.Instance.BuildingInfos)
                {
                    if (buildingToNeighbor.IsSupportingAreaNeighbor(buildingType.type))
                    {
                        foreach (var building in playData.GetBuildings(buildingToNeighbor.type, 1))
                        {
                            foreach (var tilePos in building.EffectedArea())
                            {
                                // The HashSet already drops duplicates. Checking first skips the
                                // more expensive build test for tiles that overlapping areas have
                                // already added.
                                if (!allowedToBuild.Contains(tilePos))
                                {
                                    // The null-conditional comparison skips area tiles that fall
                                    // outside the level.
                                    if (currentLevel.GetTile(tilePos)?.IsBuildPossible(buildingType, GameManager.Instance.PlayData.isBaseEstablished, true, false, false, true) == true)
                                    {
                                        allowedToBuild.Add(tilePos);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (buildingType.type == EBuildingType.ResearchCamp)
            {
                foreach (var anomaly in currentLevel.ActiveAnomalies)
                {
                    // Research camps are allowed on the cross-shaped neighbors of each active
                    // anomaly.
                    foreach (var tile in currentLevel.GetCrossTiles(anomaly.location))
                    {
                        if (tile.IsBuildPossible(buildingType, GameManager.Instance.PlayData.isBaseEstablished, true, false, false, true))
                        {
                            allowedToBuild.Add(tile.Location);
                        }
                    }
                }
            }
        }

        foreach (var pos in allowedToBuild)
        {
            currentLevel.GetTile(pos).DisplayUpgradableBuildingIcon(true);
        }
    }

    public void ChangeLayer(ELayerType layerType)
    {
        layerController.ChangeLayer(layerType);
    }

    /// <summary>
    /// Picking a terraform shows the help panel, drops any building tool, and clears the tile
    /// selection. Deselecting it only hides the help panel.
    /// </summary>
    private void OnTerraformSelect(bool isSelected)
    {
        terraformingHelpHolder.SetActive(isSelected);

        if (IsBuildingMode)
        {
            buildingsPanel.DeselectBuildings();
            ResetCurrentTile();
        }

        if (isSelected)
            DeselectTile();
    }

    /// <summary>
    /// Empties the main terraform slot. If it held a pattern, TerraTech is refunded by the amount
    /// derived from the slot's data length. The slot's own visibility decides whether EmptySlot
    /// animates.
    /// </summary>
    public void ResetTerraforming()
    {
        if (terraformControllerUi.MainSlot != null)
        {
            if (!terraformControllerUi.MainSlot.IsEmpty)
            {
                var newTTs = TerraformingControllerUI.EraseTerraTechAmount(terraformControllerUi.MainSlot.SlotData.Length);
                GameManager.Instance.PlayData.AddResource(EResourceType.TerraTech, newTTs);
            }

            terraformControllerUi.MainSlot.EmptySlot(null, terraformControllerUi.MainSlot.gameObject.activeInHierarchy);
            terraformControllerUi.UpdateTabsVisibility();
        }
    }

    /// <summary>
    /// Empties every occupied storage slot, without the visible flag that ResetTerraforming passes.
    /// The tabs are refreshed only when storage slots exist.
    /// </summary>
    public void EraseTerraformingStorage()
    {
        if (terraformControllerUi.SavedSlots > 0)
        {
            foreach (var slot in terraformControllerUi.GetStorageSlots())
            {
                if (!slot.IsEmpty)
                {
                    slot.EmptySlot(null, false);
                }
            }

            terraformControllerUi.UpdateTabsVisibility();
        }
    }

    /// <summary>
    /// Passes the incoming patterns to the terraform UI. With a designated area, it also records
    /// that area and marks its current seed tile with an arrow and the terraform's icon until a
    /// terraform succeeds.
    /// </summary>
    public void ShowTerraforming(List<TerraformPattern> patterns, ScenarioData.DesignatedTerraformingArea designatedArea = null)
    {
        terraformControllerUi.IncomingTerraform(patterns.ToArray());

        if (designatedArea != null)
        {
            designatedTerraformingArea = designatedArea;
            Location selectedTile = designatedArea.GetLocation(designatedTerraformingArea.lastSeedIndex);

            // The arrow sits at the tile's horizontal centre and top edge. For tile (3, 5) it is
            // placed at (112, 192).
            highlightArrow.transform.position = new Vector3(
                (selectedTile.x + 0.5f) * 32f,
                (selectedTile.y + 1f) * 32f
                );

            highlightArrow.gameObject.SetActive(true);

            currentLevel.GetTile(selectedTile).DisplaySecondaryUI(DataManager.Instance.GetTerraformInfo(designatedArea.terraformType).icon);
        }
    }

    /// <summary>
    /// Plays one appear or hide sound, then shows or hides only the listed panels. Every other
    /// panel just refreshes whether it can be interacted with.
    /// </summary>
    public void ShowContentPanels(bool show, params EContentPanelUI[] ids)
    {
        if (show)
        {
            SoundPlayer.Instance.PlaySound(EUISoundType.UIAppears);
        }
        else
        {
            SoundPlayer.Instance.PlaySound(EUISoundType.UIHides);
        }

        foreach (var panel in contentPanels)
        {
            if (ids.Contains(panel.Id))
                panel.Show(show);
            else
                panel.RefreshInteractable();
        }
    }

    /// <summary>
    /// Shows or hides every content panel. Hiding also clears the tile selection, the building tool
    /// and the hover, and closes the building menu, so no world interaction stays active behind the
    /// hidden UI.
    /// </summary>
    public void ShowContentPanelsAll(bool show)
    {
        if (show)
        {
            SoundPlayer.Instance.PlaySound(EUISoundType.UIAppears);
        }
        else
        {
            SoundPlayer.Instance.PlaySound(EUISoundType.UIHides);
        }

        foreach (var panel in contentPanels)
        {
            panel.Show(show);
        }

        if (!show)
        {
            DeselectTile();
            DisableBuildingMode();
            ResetCurrentTile();
            buildingsPanel.HideMenu(true);
        }
    }
}
