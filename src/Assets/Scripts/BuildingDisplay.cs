/*
 * Draws one building on one tile and layer of the level and keeps that picture in step with the
 * Building object it creates and holds. Build either places a new building, deconstructing any
 * existing one first, or restores one from saved BuildingData. Both hand OnBuildingChanged to the
 * Building, so later state changes flow back into UpdateDisplay, UpdateModulesDisplay and a
 * staggered level-change coroutine. Overlay sprites, icons, tooltips, a grow timer and a nested
 * tunnel decoration live in pooled containers that Init sets up. Sorting, material, highlight and
 * selection state are pushed down to those overlays, the module displays and the decoration child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LeTai.Asset.TranslucentImage;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Implements ILevelPoolItem; OnDeactivateLPC resets an instance to an empty state so it can show
/// another building.
/// </summary>
public class BuildingDisplay : MonoBehaviour, ILevelPoolItem
{
    /// <summary>
    /// Step of the grid stagger in GetUpgradeDelay, whose result is 0 to 7 of these steps, so 0 to
    /// 0.35 seconds.
    /// </summary>
    private const float UPGRADE_DELAY_OFFSET = 0.05f;
    
    [SerializeField] private SpriteRenderer buildingRenderer;
    [SerializeField] private FrameAnimation buildingFrameAnimation;
    /// <summary>
    /// StatusSprite reads only element 0, while the half-enabled overlay loops the whole array.
    /// </summary>
    [SerializeField] private Sprite[] halfEnabledSprites;
    [SerializeField] private Sprite[] disabledSprites;
    [SerializeField] private Vector3 levelUpAnimationOffset;
    [SerializeField] private float levelUpAnimationSpeeed;
    /// <summary>
    /// x and y are the bounds of a random wait added before each level-change sequence starts.
    /// </summary>
    [SerializeField] private Vector2 preDelay;
    /// <summary>
    /// Passed in full to the tile jump for a level up and halved by integer division for a level
    /// down, so 5 becomes 2.
    /// </summary>
    [SerializeField] private int tileJumpAmount;
    [SerializeField] private LeanTweenType upEaseType;
    [SerializeField] private float upTime;
    [SerializeField] private LeanTweenType downEaseType;
    [SerializeField] private float downTime;
    /// <summary>
    /// Lets the sprite swap happen this many seconds before the tile jump ends; see
    /// DispalyLevelChangeCor.
    /// </summary>
    [SerializeField] private float timeOffsetForBuildingChange;
    [SerializeField] private Sprite[] levelUpSprites;
    [SerializeField] private Sprite[] levelDownSprites;
    [SerializeField] private SoundInfo levelUpSound;
    [SerializeField] private SoundInfo levelDownSound;
    [SerializeField] private GameObject decorationDisplayPrefab;

    [SerializeField] private AudioSource audioSource;
    
    public Color disabledColor = new Color(0.65f, 0.65f, 0.65f, 1f);
    public Color halfEnabledColor = new Color(0.9f, 0.9f, 0.6f, 1f);
    /// <summary>
    /// Module overlays drawn over the building. UpdateModulesDisplay resizes them, PreDeconstruct
    /// destroys them, and sorting and material changes are forwarded to each one.
    /// </summary>
    private List<DecorationDisplay> modulesDisplays = new List<DecorationDisplay>();
    
    /// <summary>
    /// Shadow, status and level-change overlays each sit in their own container; InitLPCs later
    /// supplies the parent, offset and setup callback for every container.
    /// </summary>
    private readonly LevelPoolContainer<FrameAnimation> shadowFrameAnimation = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<FrameAnimation> halfEnabledAnimation = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<FrameAnimation> disabledAnimation = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<SpriteRenderer> uiImageRenderer = new LevelPoolContainer<SpriteRenderer>("TileIcon");
    private readonly LevelPoolContainer<Transform> tooltipHolder = new LevelPoolContainer<Transform>("TileCanvas");
    private readonly LevelPoolContainer<FrameAnimation> levelChangeAnimation = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<TextMeshPro> uiGrowTimer = new LevelPoolContainer<TextMeshPro>("TileTextJumping");
    /// <summary>
    /// Nested BuildingDisplay that holds the tunnel drawn under passable buildings; many calls here
    /// forward to it when HasItem is true.
    /// </summary>
    public readonly LevelPoolContainer<BuildingDisplay> decorationBuildingDisplay = new LevelPoolContainer<BuildingDisplay>("BuildDisplay");
    
    /// <summary>
    /// Handed to SoundManager together with the sounds collection, so play and stop calls from
    /// UpdateSoundLoop share it.
    /// </summary>
    private List<Coroutine> soundCoroutines = new List<Coroutine>();

    private ELayerType layerType;
    
    /// <summary>
    /// Static, so shared by every BuildingDisplay: current counts level-change sounds in one burst
    /// and time is when the last one played; a gap of more than 3 seconds restarts the count at 0.
    /// </summary>
    private static (int current, float time) levelUpSoundInfo = (0, 0);
    private static (int current, float time) levelDownSoundInfo = (0, 0);

    /// <summary>
    /// Both start as empty arrays, so the pooled setup callbacks never assign null before
    /// SetMaterial first runs. materialsBase is the saved regular set that selection highlighting
    /// returns to.
    /// </summary>
    private Material[] materialsBase = new Material[0];
    /// <summary>
    /// Last set passed with includeUI; the penalty icon container applies it when it sets up an
    /// icon.
    /// </summary>
    private Material[] materialsUI = new Material[0];
    
    /// <summary>
    /// Set by either Build overload and invoked without a null check by AddModule, RemoveModule,
    /// Deconstruct and PostDeconstruct, so one of the Build overloads must run before them.
    /// </summary>
    private UnityAction onBuildingChangeAnimation;
    
    // departely from decoration to allow befeore building initialization on first preview
    public BuildingSkinInfo CurrentSkin => currentSkin;
    
    private Building building;
    private BuildingSkinInfo currentSkin;
    private Location location;
    private ETerrainType terrainType;
    private UnityAction<Building> onBuildingChanged;
    /// <summary>
    /// While true, ShowDisplay returns before touching sprites, colors or sound.
    /// </summary>
    [HideInInspector] public bool isLanding;
    private bool isInShadow;
    private bool isSelected;
    /// <summary>
    /// Level currently drawn. It may lag building.Level while DispalyLevelChangeCor steps toward it
    /// one level at a time.
    /// </summary>
    private int displayLevel;
    /// <summary>
    /// Non-null while the level-change coroutine runs, so OnBuildingChanged starts at most one at a
    /// time.
    /// </summary>
    private Coroutine displayLevelCor;
    /// <summary>
    /// Set while a surface building shows its faded demolition look. It blocks
    /// ToggleDemolishTooltip, stops ShowDisplay from hiding when given no info, and keeps
    /// ToggleBuildTooltip from recoloring the building and its overlays.
    /// </summary>
    private bool isDemolishing;
    /// <summary>
    /// Cached by UpdateOrder and reused when UpdateModulesDisplay places module overlays.
    /// </summary>
    private int sortingOrder;
    private float sortingZ;
    /// <summary>
    /// True after UpdateSortingLayer(true, ...) moved the renderer to the Top layer; it decides the
    /// highlight color and whether deltaSortingOrder shifts z.
    /// </summary>
    private bool isOnTop;
    

    /// <summary>
    /// Reads building without a null check, so callers need HasBuilding first. Disabled wins over
    /// half mode, and a fully enabled building gives null.
    /// </summary>
    public Sprite StatusSprite => building.IsDisabled ? disabledSprites[0] : (building.IsHalfMode ? halfEnabledSprites[0] : null);
    
    public Building Building => building;
    
    public bool HasBuilding => building != null;            
    

    /// <summary>
    /// A later Init without a callback keeps the one stored earlier. Init ends by calling InitLPCs,
    /// which gives every container its parent, offset and setup callback.
    /// </summary>
    public void Init(Location location, ELayerType layerType, ETerrainType terrainType, bool isInShadow, UnityAction<Building> onBuildingChanged = null)
    {
        if (onBuildingChanged != null)
        {
            this.onBuildingChanged = onBuildingChanged;
        }

        this.layerType = layerType;
        this.location = location;
        this.terrainType = terrainType;
        this.isInShadow = isInShadow;

        // Default sorting layer; UpdateSortingLayer switches between this and Top.
        buildingRenderer.sortingLayerName = "Building";
        
        InitLPCs();
    }
    
    private void InitLPCs()
    {

        // The shadow sits 0.02 further along z than the building and copies its sorting order and
        // current materials, so it draws together with the building.
        shadowFrameAnimation.Init(transform, Vector3.zero, item =>
        {
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y,
                buildingRenderer.transform.localPosition.z + 0.02f);
            item.SpriteRenderer.sortingOrder = buildingRenderer.sortingOrder;
            item.SpriteRenderer.materials = buildingRenderer.materials;
            item.SpriteRenderer.enabled = true;

        });
        // The status overlays loop their sprites at speed 2 and sit 0.02 nearer along z than the
        // building. They use the saved base materials rather than whatever the building renderer
        // holds at that moment.
        halfEnabledAnimation.Init(transform, Vector3.zero, item =>
        {
            item.PlayLoop(halfEnabledSprites, 2);
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y,
                buildingRenderer.transform.localPosition.z - 0.02f);
            item.SpriteRenderer.sortingOrder = buildingRenderer.sortingOrder;
            item.SpriteRenderer.materials = materialsBase;
            item.SpriteRenderer.color = Color.white;
            item.SpriteRenderer.enabled = true;

        });
        disabledAnimation.Init(transform, Vector3.zero, item =>
        {
            item.PlayLoop(disabledSprites, 2);
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y,
                buildingRenderer.transform.localPosition.z - 0.02f);
            item.SpriteRenderer.sortingOrder = buildingRenderer.sortingOrder;
            item.SpriteRenderer.materials = materialsBase;
            item.SpriteRenderer.color = Color.white;
            item.SpriteRenderer.enabled = true;

        });
        // The penalty icon is offset 16 upward and uses materialsUI, so an icon set up after
        // SetMaterial with includeUI true picks up those materials.
        uiImageRenderer.Init(transform, new Vector3(0f, 16f), item =>
        {
            item.color = Color.white;
            item.materials = materialsUI;
        });        
        tooltipHolder.Init(transform, new Vector3(16f, 32f));        

        // The level-change flash sits at levelUpAnimationOffset, two sorting orders above the
        // building, so it draws over the building and its status overlays, which share the
        // building's order.
        levelChangeAnimation.Init(transform, levelUpAnimationOffset, item =>
        {
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y,
                buildingRenderer.transform.localPosition.z - 0.02f);
            item.SpriteRenderer.sortingOrder = buildingRenderer.sortingOrder + 2;
            item.SpriteRenderer.materials = materialsBase;
            item.SpriteRenderer.color = Color.white;
            item.SpriteRenderer.enabled = true;
        });
        // The first callback restarts the timer's JumpingAnimation from its awake position. The
        // second one undoes this: it clears StartOnAwake and stops the animation at once.
        uiGrowTimer.Init(transform, new Vector3(16f, 30f), item =>
        {
            if (item.TryGetComponent<JumpingAnimation>(out JumpingAnimation jumpingAnimation))
            {
                jumpingAnimation.ResetAwakeLocation();
                jumpingAnimation.StartAnimation();
                jumpingAnimation.StartOnAwake = true;
            }
        }, item =>
        {
            if (item.TryGetComponent<JumpingAnimation>(out JumpingAnimation jumpingAnimation))
            {
                jumpingAnimation.StartOnAwake = false;
                jumpingAnimation.StopAnimationImmediate();
            }
        });
        // The lambda reads this display's fields when it runs, not when it is registered, so the
        // decoration gets the current location, layer, terrain and shadow flag. It is then shifted
        // back by the parent skin's deltaPosition.
        decorationBuildingDisplay.Init(transform, Vector3.zero, item =>
        {
            item.Init(location, layerType, terrainType, isInShadow);
            if (CurrentSkin)
            {
                item.transform.localPosition -= new Vector3(CurrentSkin.deltaPosition.x, CurrentSkin.deltaPosition.y);
            }
        });
    }

    /// <summary>
    /// Clears building and skin before deactivating the pooled parts. displayLevelCor is set to
    /// null so a later OnBuildingChanged may start a new coroutine.
    /// </summary>
    public void OnDeactivateLPC()
    {
        building = null;
        currentSkin = null;
        
        shadowFrameAnimation.Activate(false);
        halfEnabledAnimation.Activate(false);
        disabledAnimation.Activate(false);
        uiImageRenderer.Activate(false);
        tooltipHolder.Activate(false);
        levelChangeAnimation.Activate(false);
        decorationBuildingDisplay.Activate(false);
        displayLevelCor = null;
    }
    
    /// <summary>
    /// Records the module on the Building with the current turn, updates play data, redraws the
    /// modules and fires the change animation. Elevators come as top and bottom halves on
    /// vertically adjacent tiles, so the module is mirrored to the partner once. The partner call
    /// passes allowRecursion false, which only refreshes play data and returns before mirroring
    /// back.
    /// </summary>
    public void AddModule(BuildingModuleInfo moduleInfo, bool allowRecursion = true)
    {
        var playData = GameManager.Instance.PlayData;
        Building.AddModule(moduleInfo.type, playData.header.turnNumber);
        if (allowRecursion)
        {
            playData.OnModuleBuilt(Building, moduleInfo);
        }
        else
        {
            playData.UpdateData();
        }
        
        UpdateModulesDisplay();
        onBuildingChangeAnimation();
        
        if (!allowRecursion)
        {
            return;
        }

        // A Top's partner is the tile under it and a Bottom's is the tile above; a partner tile
        // with no display in this layer is skipped by the null-conditional call.
        if (Building.BuildingInfo.type == EBuildingType.ElevatorTop)
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Under)).GetBuildingDisplay(layerType)?.AddModule(moduleInfo, false);
        }
        else if (Building.BuildingInfo.type == EBuildingType.ElevatorBottom)
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Above)).GetBuildingDisplay(layerType)?.AddModule(moduleInfo, false);
        }
    }
    
    /// <summary>
    /// Mirror of AddModule. The out value from Building.RemoveModule reaches
    /// PlayData.OnModuleRemove only on the first, recursive call.
    /// </summary>
    public void RemoveModule(BuildingModuleInfo moduleInfo, bool allowRecursion = true)
    {
        Building.RemoveModule(moduleInfo.type, out int eloph);
        if (allowRecursion)
        {
            GameManager.Instance.PlayData.OnModuleRemove(Building,  moduleInfo,  eloph);
        }
        else
        {
            GameManager.Instance.PlayData.UpdateData();
        }
        
        UpdateModulesDisplay();
        onBuildingChangeAnimation();
        
        if (!allowRecursion)
        {
            return;
        }

        if (Building.BuildingInfo.type == EBuildingType.ElevatorTop)
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Under)).GetBuildingDisplay(layerType)?.RemoveModule(moduleInfo, false);
        }
        else if (Building.BuildingInfo.type == EBuildingType.ElevatorBottom)
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Above)).GetBuildingDisplay(layerType)?.RemoveModule(moduleInfo, false);
        }
    }
    
    /// <summary>
    /// Chooses the skin the building itself uses and which module overlays exist. A module whose
    /// skin has displayOnTop gets its own DecorationDisplay over the building; any other module's
    /// skin replaces the building's skin. With no module, or with an on-top module, the building's
    /// own skin for its depth is used.
    /// </summary>
    private void UpdateModulesDisplay()
    {
        if (Building == null)
        {
            return;
        }
        
        // Existing OnModuleShow subscribers are cleared before the code below subscribes the
        // current module display again.
        Building.OnModuleShowClear();
        
        // Target count is one slot when a module exists, minus UpgradeSkinsNumber. With one module
        // and 0 extra skins the pool is normalized to 1 entry, which is the entry written at index
        // 0 below.
        HelperTools.NormalizePool(ref modulesDisplays, decorationDisplayPrefab, transform, (Building.HasModule() ? 1 : 0) - Building.UpgradeSkinsNumber);    // - extra skins

        int index = 0;
        bool wasFound = false;
        if (building.HasModule(out var module))
        {
            var moduleInfo = DataManager.Instance.GetModuleInfo(module);
            // The second argument is true for any tile at nonzero z.
            if (moduleInfo.GetSkin(Building.BuildingInfo.type, Building.Location.z != 0 ).displayOnTop) // level change is not added so module display will be on a regular level
            {
                modulesDisplays[index].Init(moduleInfo, location, Building.BuildingInfo.type, moduleInfo.type, CurrentSkin.deltaPosition);
                // The module shows as used (1) or unused (0), depending on IsModuleUsed with this
                // tile's shadow flag.
                modulesDisplays[index].UpdateDisplay(Building.EnabledModifier, Building.IsModuleUsed(moduleInfo.type, isInShadow) ? 1f : 0f, false);
                modulesDisplays[index].UpdateOrder(sortingOrder, sortingZ);
                // Subscribed so that the Building can trigger this overlay's ShowDispay.
                Building.OnModuleShow += modulesDisplays[index].ShowDispay;

                index += 1;
            }
            else
            {
                // module display doesn't exist so display parent building
                currentSkin = moduleInfo.GetSkin(Building.BuildingInfo.type, Building.Location.z != 0 );
                wasFound = true;
                
                UpdateDisplay();
            }
        }
        
        if (!wasFound)
        {
            // display parent building as all modules hide or display on top
            currentSkin = Building.BuildingInfo.GetSkin(location.z);
            UpdateDisplay();
        }
    }
    
    
    /// <summary>
    /// Shows the penalty icon only when the building has a penalty, has a nonzero
    /// PlayerEnabledModifier, and GameManager returns an icon for that penalty. Every other case,
    /// including an empty display, deactivates the icon.
    /// </summary>
    private void UpdateUIImage()
    {
        if (building == null)
        {
            uiImageRenderer.Activate(false);
        }
        else
        {
            var penalty = building.GetPenalty();
            if (penalty != Building.EPenalty.None && building.PlayerEnabledModifier != 0f)  // player disabled building doesn't require special sprite
            {
                Sprite sprite = GameManager.Instance.GetPenaltyIcon(penalty, true);
                if (sprite != null)
                {
                    uiImageRenderer.Item.sprite = sprite;
                }
                else
                {
                    uiImageRenderer.Activate(false);
                }
            }
            else
            {
                uiImageRenderer.Activate(false);
            }
        }
    }
    
    /// <summary>
    /// Acts only when the container reports an item; otherwise it does nothing.
    /// </summary>
    public void ToggleUIImagesDisplay(bool isOn)
    {
        if (uiImageRenderer.HasItem)
        {
            uiImageRenderer.Item.enabled = isOn;
        }
    }

    /// <summary>
    /// The timer appears only for a building that is not disabled, has extraLevelProgressionTime
    /// above 0, and has a drawn level equal to efficiencyBonusValues.Length, and only while the
    /// Surface layer is selected. With three bonus values, for example, it shows once displayLevel
    /// reaches 3.
    /// </summary>
    private void UpdateUIGrowTimer()
    {
        if (building == null || building.IsDisabled)
        {
            uiGrowTimer.Activate(false);
        }
        else
        {
            BuildingInfo bInfo = building.BuildingInfo;
            if (bInfo.extraLevelProgressionTime <= 0 || displayLevel != bInfo.efficiencyBonusValues.Length)
            {
                uiGrowTimer.Activate(false);
            }
            else if (GameManager.Instance.LayerController.SelectedLayer != ELayerType.Surface)
            {
                uiGrowTimer.Activate(false);
            }
            else
            {
                // TextMeshPro rich text: a sprite tag from the sprite asset, drawn at 120% size.
                uiGrowTimer.Item.text = "<size=120%><sprite name=time></size>";
            }
        }
    }

    /// <summary>
    /// Visits the XY neighbors inside the level's dimensions. A neighbor becomes Soil only when its
    /// TryMoisturizeTerrain returns true, and missing tiles are skipped.
    /// </summary>
    private void MoistureTerrainAround(bool hasWater = false)
    {
        foreach (var location in location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            var neighborTile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (neighborTile != null && neighborTile.TryMoisturizeTerrain(false, null, hasWater))
            {
                neighborTile.SetTerrain(ETerrainType.Soil, false, true);
            }
        }
    }
    
    /// <summary>
    /// Counterpart of MoistureTerrainAround: neighbors whose TryDryTerrain returns true become
    /// Ground. forceFactoryDry is passed on to that check.
    /// </summary>
    private void DryTerrainAround(bool forceFactoryDry)
    {
        foreach (var location in location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            var neighborTile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (neighborTile != null && neighborTile.TryDryTerrain(null, forceFactoryDry))
            {
                neighborTile.SetTerrain(ETerrainType.Ground, false, true);
            }
        }
    }

    /// <summary>
    /// Ignored on an empty display. After the penalty is recorded, the icon and then the whole
    /// display are refreshed.
    /// </summary>
    public void AddPenalty(Building.EPenalty penalty)
    {
        if (HasBuilding)
        {
            building.AddPenalty(penalty);
            UpdateUIImage();
            OnBuildingChanged();
        }
    }
    
    /// <summary>
    /// Skipped when the building is already fully enabled, so no redraw happens in that case.
    /// </summary>
    public void RemovePenalty(Building.EPenalty penalty)
    {
        if (HasBuilding && !building.IsFullyEnabled)
        {
            building.RemovePenalty(penalty);
            UpdateUIImage();
            OnBuildingChanged();
        }
    }
    
    /// <summary>
    /// Places a new building, or a tunnel decoration when isDecoration is true. A normal build
    /// deconstructs any existing building as an upgrade, informs play data, adds required pipes and
    /// wires on the tile, and dries or moistens the terrain around. Decoration builds skip the
    /// change animation, play data, area effects, the nested tunnel and terrain effects.
    /// </summary>
    public void Build(Tile tile, BuildingInfo buildingInfo, UnityAction onBuildingChangeAnimation, bool isDecoration, bool consumeResources, Vector2 offset)
    {
        this.onBuildingChangeAnimation = onBuildingChangeAnimation;
        if (!isDecoration)
        {
            onBuildingChangeAnimation();
        }
        
        var level = GameManager.Instance.CurrentLevel;

        // Keep buiding data for deconstructed building firstly
        var replacedBuildigDisplay = tile.GetBuildingDisplay(buildingInfo.layerType);
        // Read before Deconstruct below clears building, so the new Building can take over the old
        // construction turn and any module it held.
        var replacedBuilding = replacedBuildigDisplay?.Building;
        // Only a default for the out parameter; it matters only when removedModule is true.
        var consumedModule = EModuleType.ArtificialLight;
        // False when there is no replaced building.
        var removedModule = replacedBuilding?.HasModule(out consumedModule) ?? false;
        var removedModuleTurn = replacedBuilding?.ModuleInstallTurn ?? 0;

        // destroy existing building
        bool isUpgrade = HasBuilding && !isDecoration;
        if (isUpgrade)
        {
            // With isUpgrade and canTunnelStay both true, Deconstruct runs PostDeconstruct and
            // hides the old sprites instead of leaving a faded demolition picture.
            Deconstruct(false, true, true, false);
        }
        
        // The Building created next starts at level 1; its construction turn comes from the
        // replaced building when there is one, otherwise it is the current turn.
        UnityAction onUpdateProductionBonus = null;
        
        // build new building
        building = new Building(location, buildingInfo, 1, isInShadow, OnBuildingChanged, onBuildingChangeAnimation, onUpdateProductionBonus, replacedBuilding != null ? replacedBuilding.TurnConstructed : GameManager.Instance.PlayData.header.turnNumber, 1, removedModule, consumedModule, removedModuleTurn);

        // Buildings whose depth-0 skin has a visiting sound join activeNewBuildings; Deconstruct
        // removes them again.
        if (buildingInfo.GetSkin(0).soundVisiting != null)
        {
            GameManager.Instance.activeNewBuildings.Add(building);
        } 
        
        // The drawn level starts equal to the real level, so the build itself plays no
        // level-change animation.
        displayLevel = building.Level;

        // update building build data
        if (!isDecoration)
        {
            GameManager.Instance.PlayData.OnBuildingBuilt(tile, building, replacedBuilding, consumeResources, false);
        }
        
        // Provisional skin; UpdateModulesDisplay below may replace it with a module skin.
        currentSkin = buildingInfo.GetSkin(location.z);
        
        // build pipes and wires if needed
        if (buildingInfo.IsPipeRequired)
        {
            // A building that needs a strong pipe gets one unless the tile already has it. Other
            // pipe users get a plain pipe only when no connected pipe type is on the tile. A
            // strong requirement that is already met adds nothing.
            if (buildingInfo.requiresStrongWaterPipe && !tile.HasBuilding(EBuildingType.WaterPipeStrong))
            {
                tile.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipeStrong), false, true);
            }
            else if(!buildingInfo.requiresStrongWaterPipe && !tile.HasBuilding(HelperTools.ConnectedTypes(EBuildingType.WaterPipe)))
            {
                tile.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe), false, true);
            }
        }
        // Same rule for power lines.
        if (buildingInfo.IsWireRequired)
        {
            if (buildingInfo.requiresStrongPowerLine && !tile.HasBuilding(EBuildingType.PowerLineStrong))
            {
                tile.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLineStrong), false, true);
            }
            else if(!buildingInfo.requiresStrongPowerLine && !tile.HasBuilding(HelperTools.ConnectedTypes(EBuildingType.PowerLine)))
            {
                tile.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine), false, true);
            }
        }
        
        UpdateModulesDisplay();
        GameManager.Instance.ScheduledUpdateColony();
        
        //spawn offset
        transform.localPosition = (Vector3)(CurrentSkin.deltaPosition + offset);
        // A zero localScale in the skin leaves the current scale unchanged.
        if (CurrentSkin.localScale != Vector3.zero)
        {
            transform.localScale = CurrentSkin.localScale;
        }

        
        if (!isDecoration)
        {
            TryBuildDecorationTunnel(tile, building);
            // The new-building material becomes the saved base set and is also applied to the UI
            // icon.
            SetMaterial(LayersController.NewBuildingsMaterial, true);
            if (building.BuildingInfo.HasAreaEffect)
            {
                GameManager.Instance.PlayData.AddAreaEffectBuilding(building);
            }
            
            GameManager.Instance.DelayMethod(level.UpdateLayer);
            // Terrain effects run here only for a building that does not start disabled; later
            // enable changes are handled in OnBuildingChanged.
            if (buildingInfo.dryGroundAround && !building.IsDisabled)
            {
                DryTerrainAround(true);
            }            
            if (buildingInfo.dryWaterSource && !building.IsDisabled)
            {
                DryTerrainAround(false);
            }            
            if (buildingInfo.moistureGroundAround && !building.IsDisabled)
            {
                MoistureTerrainAround();

                // Marks this location for the fertile-soil achievement check in play data.
                GameManager.Instance.PlayData.CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil = true;
                GameManager.Instance.PlayData.CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil_Location = location;
            }
        }

        // A paid elevator builds its partner half at once. A saved elevator at level 0 instead
        // gets a callback in the other Build overload.
        if (consumeResources && buildingInfo.type.IsElevator())
        {
            OnElevatorConstuctionFinish(buildingInfo.type == EBuildingType.ElevatorTop);
        }
    }
    
    /// <summary>
    /// Restores a saved building. There is no deconstruction, change animation, resource use or
    /// terrain effect, and the renderer returns to the Building sorting layer. Returns the created
    /// Building.
    /// </summary>
    public Building Build(Tile tile, BuildingData data, BuildingInfo info, UnityAction onBuildingChangeAnimation)
    {
        this.onBuildingChangeAnimation = onBuildingChangeAnimation;
        
        UnityAction onBaseProductionChanged = null;
        // A saved elevator still at level 0 gets a callback that builds its partner; the Building
        // receives it as its base-production callback.
        if (data.level == 0)
        {
            if (data.type == EBuildingType.ElevatorTop || data.type == EBuildingType.ElevatorBottom)
            {
                onBaseProductionChanged = () =>
                {
                    OnElevatorConstuctionFinish(data.type == EBuildingType.ElevatorTop);
                };
            }
        }
        building = new Building(data, info, tile.IsInShadow, OnBuildingChanged, onBuildingChangeAnimation, onBaseProductionChanged);

        displayLevel = building.Level;
        
        //spawn offset
        currentSkin = info.GetSkin(location.z);
        transform.localPosition = CurrentSkin.deltaPosition;
        if (CurrentSkin.localScale != Vector3.zero)
        {
            transform.localScale = CurrentSkin.localScale;
        }

        TryBuildDecorationTunnel(tile, building);
        UpdateSortingLayer(false, true);
        
        GameManager.Instance.PlayData.OnBuildingBuilt(tile, building, null, false, false);
        if (building.BuildingInfo.HasAreaEffect)
        {
            GameManager.Instance.PlayData.AddAreaEffectBuilding(building);
        }
        UpdateModulesDisplay();
        return building;
    }

    /// <summary>
    /// Builds the other half one tile under a top or one tile above a bottom.
    /// </summary>
    private void OnElevatorConstuctionFinish(bool top)
    {
        if (top)
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Under)).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorBottom), false, false);            
        }
        else
        {
            GameManager.Instance.CurrentLevel.GetTile(location.GetNeighbor(EDirection.Above)).Build(DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorTop), false, false);  
        }
    }

    /// <summary>
    /// Passable buildings other than the tunnel get a tunnel drawn in the nested display.
    /// HideDisplay(true) hides it when it holds no building and HideDisplay(false) when it holds
    /// one, so the pair clears it in either state. The nested Build passes isDecoration true, which
    /// skips this method there.
    /// </summary>
    private void TryBuildDecorationTunnel(Tile tile, Building building)
    {
        if (building.IsPassable && building.BuildingInfo.type != EBuildingType.Tunnel)
        {
            decorationBuildingDisplay.Item.HideDisplay(true);
            decorationBuildingDisplay.Item.HideDisplay(false);
            // At unit scale, a parent delta of (0,8) and a tunnel delta of (0,2) give the tunnel a
            // local position of (0,-6), which places it 2 above the tile origin.
            decorationBuildingDisplay.Item.Build(tile, DataManager.Instance.GetBuildingInfo(EBuildingType.Tunnel), onBuildingChangeAnimation, true, false, -CurrentSkin.deltaPosition);
            // Reapplies the nested display's own saved base materials to its renderer and shadow.
            decorationBuildingDisplay.Item.UpdateMaterial();
        }
    }

    /// <summary>
    /// Callback handed to Building. It reapplies terrain effects for the current enabled state,
    /// redraws, and rebuilds module overlays. If the real level has moved away from the drawn one,
    /// it animates the change, or jumps straight to it when the object is inactive.
    /// </summary>
    private void OnBuildingChanged()
    {
        if (building == null)
        {
            return;
        }
        
        onBuildingChanged?.Invoke(building);
        // Buildings that moisten the ground do so, with water, only while fully enabled, and dry
        // it otherwise.
        if (building.BuildingInfo.moistureGroundAround)
        {
            if (building.IsFullyEnabled)
            {
                MoistureTerrainAround(true);
            }
            else
            {
                DryTerrainAround(false);
            }
        }

        // Ground-drying buildings moisten the ground again while disabled or fitted with a
        // NoiseFilter module, and dry it with force otherwise.
        if (building.BuildingInfo.dryGroundAround)
        {
            if (building.IsDisabled || building.HasModule(EModuleType.NoiseFilter))
            {
                MoistureTerrainAround();
            }
            else
            {
                DryTerrainAround(true);
            }
        }  
        
        // Buildings that dry water sources restore water while disabled.
        if (building.BuildingInfo.dryWaterSource)
        {
            if (building.IsDisabled)
            {
                MoistureTerrainAround(true);
            }
            else
            {
                DryTerrainAround(false);
            }
        }
        UpdateDisplay();
        
        UpdateModulesDisplay();
        if (displayLevel != building.Level)
        {
            // While a coroutine already runs nothing new is started; its loop rereads
            // building.Level on each step and so follows the new target.
            if (gameObject.activeInHierarchy && displayLevelCor == null)
            {
                displayLevelCor = StartCoroutine(DispalyLevelChangeCor());
            }
            else if(!gameObject.activeInHierarchy)
            {
                displayLevel = building.Level;
                UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Spreads level-change animations over the grid so that neighbors do not jump together. For
    /// (4,0), x+y is even, (4-0)/2=2 is even and y is even, which gives 0.05*(2*(2+1)+1)=0.35 s.
    /// For (3,1) only x+y is even, which gives 0.05 s. C# remainder keeps the sign, so for x&lt;y
    /// an odd (x-y)/2 such as -1 counts as not outer.
    /// </summary>
    private float GetUpgradeDelay()
    {
        bool isLightColumn       = ((location.x + location.y) % 2) == 0;
        bool isOuterColumn       = (location.x - location.y)/2 % 2 == 0;
        bool isLightOuterRow     = location.y % 2 == 0;

        return UPGRADE_DELAY_OFFSET * (2 * ((isOuterColumn ? 2 : 0) + (isLightOuterRow ? 1 : 0)) + (isLightColumn ? 1 : 0));
    }
    
    /// <summary>
    /// Moves displayLevel one step per iteration toward building.Level after a random pre-delay
    /// plus the grid delay. Each step plays a sound, the level-change sprites and the tile jump,
    /// swaps the drawn level during the jump, then waits out the sprite animation before hiding it.
    /// The loop stops when the levels match or the building is cleared.
    /// </summary>
    private IEnumerator DispalyLevelChangeCor()
    {
        var tile = GameManager.Instance.CurrentLevel.GetTile(location);

        var delay = UnityEngine.Random.Range(preDelay.x, preDelay.y) + GetUpgradeDelay();
        yield return new WaitForSeconds(delay);
        while (building != null && displayLevel != building.Level)
        {
            var isUp = building.Level > displayLevel;
            var nextLevel = isUp ? displayLevel + 1 : displayLevel - 1;
            if (isUp)
            {
                // Burst counter: a gap of more than 3 seconds since the last level-up sound
                // restarts it, so a wave of upgrades passes 0, 1, 2 and so on to SoundManager.
                if (Time.time - levelUpSoundInfo.time > 3)
                {
                    levelUpSoundInfo.current = 0;
                }
                if (levelUpSound is not null)
                {
                    SoundManager.PlaySeparate(levelUpSound, location, false, levelUpSoundInfo.current);
                }
                levelUpSoundInfo.current += 1;
                levelUpSoundInfo.time = Time.time;
            }
            else
            {            
                if (Time.time - levelDownSoundInfo.time > 3)
                {
                    levelDownSoundInfo.current = 0;
                }
                if (levelDownSound is not null)
                {
                    SoundManager.PlaySeparate(levelDownSound, location, false, levelDownSoundInfo.current);
                }
                levelDownSoundInfo.current += 1;
                levelDownSoundInfo.time = Time.time;
            }
            // The same speed applies to both the up and the down sprite sets.
            levelChangeAnimation.Item.PlaySingle(isUp ? levelUpSprites : levelDownSprites, levelUpAnimationSpeeed);
            StartCoroutine(tile.LevelUpAnimation(isUp ?  tileJumpAmount : tileJumpAmount / 2, upEaseType, upTime, downEaseType, downTime, timeOffsetForBuildingChange));
            // First wait: upTime 0.2, downTime 0.2 and an offset of 0.1 give 0.3 s, so the sprite
            // swaps 0.1 s before the jump lands.
            yield return new WaitForSeconds(upTime + downTime -  timeOffsetForBuildingChange);
            
            displayLevel = nextLevel;
            UpdateDisplay();
            // The second wait brings each step to levelUpSprites.Length / levelUpAnimationSpeeed
            // in total. For 10 sprites at speed 20 that is 0.5 s, so with the numbers above it
            // adds 0.2 s. Length is an int, but the division is done in float.
            yield return new WaitForSeconds(levelUpSprites.Length / levelUpAnimationSpeeed - (upTime + downTime) + timeOffsetForBuildingChange);

            levelChangeAnimation.Activate(false);

        }            
        displayLevelCor = null;
    }

    /// <summary>
    /// Removes the building, refunding minerals only when asked and never for an ElevatorBottom.
    /// Any module is removed first through RemoveModule, which also mirrors the removal to an
    /// elevator partner. A surface building other than a tunnel stays drawn at half alpha with
    /// isDemolishing set, unless this is an upgrade or a tunnel may stay; in those cases
    /// PostDeconstruct hides it. Tunnels and buildings in other layers are hidden at once. An empty
    /// display only logs an error.
    /// </summary>
    public void Deconstruct(bool mineralsRefund, bool canTunnelStay, bool isUpgrade, bool ignoreDataUpdate = false, UnityAction onDeconstructCallback = null)
    {
        if (HasBuilding)
        {
            GameManager.Instance.activeNewBuildings.Remove(building);
            
            if (building.HasModule(out EModuleType module))
            {
                RemoveModule(DataManager.Instance.GetModuleInfo(module));
            }
            {
                mineralsRefund = mineralsRefund && (Building.BuildingInfo.type != EBuildingType.ElevatorBottom);
                onBuildingChangeAnimation();
                // PreDeconstruct clears building, so HasBuilding is false from here on.
                var deconstructedBuilding = PreDeconstruct(mineralsRefund, canTunnelStay, ignoreDataUpdate);
                
                // Runs after the data teardown and before any sprite changes.
                if (onDeconstructCallback != null)
                {
                    onDeconstructCallback();
                }
                
                //deconstruct with animation
                if (deconstructedBuilding.BuildingInfo.type != EBuildingType.Tunnel && deconstructedBuilding.BuildingInfo.layerType == ELayerType.Surface)
                {
                    var decoColor = new Color(1, 1, 1, 0.5f);
                    if (shadowFrameAnimation.HasItem)
                    {
                        shadowFrameAnimation.Item.SpriteRenderer.color = decoColor;
                    }
                    if (halfEnabledAnimation.HasItem)
                    {
                        halfEnabledAnimation.Item.SpriteRenderer.color = decoColor;
                    }
                    if (disabledAnimation.HasItem)
                    {
                        disabledAnimation.Item.SpriteRenderer.color = decoColor;
                    }
                    // Building is already null here, so no cave tint applies; the result is white
                    // at alpha 0.5.
                    RefreshBuildingColor(false, 1f, true);
                    isDemolishing = true;
                    //hack for elevator / upgrading
                    if (!isUpgrade && !canTunnelStay)
                    {
                        return;
                    }
                }
                else
                {
                    HideDisplay(false);
                    return;
                }

                PostDeconstruct(deconstructedBuilding);
            }
        }
        else
        {
            Debug.LogError("Trying deconstructing empty tile.");
        }
    }
    
    /// <summary>
    /// Ends the demolition look and hides the sprites; passable buildings fire the change animation
    /// a second time.
    /// </summary>
    private void PostDeconstruct(Building deconstructedBuilding)
    {
        isDemolishing = false;
        HideDisplay(false);
        if (deconstructedBuilding.BuildingInfo.isPassable)
        {
            onBuildingChangeAnimation();
        }
    }
    
    /// <summary>
    /// Detaches the Building from this display before telling it to deconstruct, so a call back
    /// into OnBuildingChanged during that teardown returns at its null check. It then reverses the
    /// terrain effects that Build applied and destroys every module overlay. Returns the old
    /// Building so the caller can choose the animation.
    /// </summary>
    private Building PreDeconstruct(bool mineralsRefund, bool canTunnelStay, bool ignoreDataUpdate = false)
    {
        // Area-effect removal runs while building is still set.
        if (building.BuildingInfo.HasAreaEffect)
        {
            GameManager.Instance.PlayData.RemoveAreaEffectBuilding(building);
        }

        var previousBuilding = building;
        var previousBuildingInfo = building.BuildingInfo;
        building = null;
        currentSkin = null;
        previousBuilding.Deconstruct(mineralsRefund, canTunnelStay, ignoreDataUpdate);

        UpdateUIImage();
        if (previousBuildingInfo.dryGroundAround)
        {
            MoistureTerrainAround();
        }
        if (previousBuildingInfo.dryWaterSource)
        {
            MoistureTerrainAround(true);
        }
        if (previousBuildingInfo.moistureGroundAround)
        {
            DryTerrainAround(false);
        }

        foreach (var moduleDisplay in modulesDisplays)
        {
            DestroyImmediate(moduleDisplay.gameObject);
        }
        modulesDisplays.Clear();
        
        return previousBuilding;
    }
    
    
    /// <summary>
    /// Draws displayLevel rather than building.Level, so a running level-change coroutine controls
    /// which level is visible.
    /// </summary>
    public void UpdateDisplay()
    {
        if (HasBuilding)
        {
            ShowDisplay(building.BuildingInfo, building.IsConstructed, displayLevel, building.EnabledModifier, false);
        }
        else
        {
            ShowDisplay(null, false, 1, 0f, false);
        }
    }

    /// <summary>
    /// Preview mode hides only an empty display, so clearing a preview leaves a real building
    /// visible. Normal mode hides only when a building exists, and also stops its sound and
    /// animation loop.
    /// </summary>
    public void HideDisplay(bool isPreview)
    {
        if (isPreview)
        {
            if (!HasBuilding)
            {
                buildingRenderer.enabled = false;
                //current loop tile in Level case
                shadowFrameAnimation.Activate(false);
                halfEnabledAnimation.Activate(false);
                disabledAnimation.Activate(false);
            }
        }
        else
        {
            if (HasBuilding)
            {
                buildingRenderer.enabled = false;
                //current loop tile in Level case
                shadowFrameAnimation.Activate(false);
                halfEnabledAnimation.Activate(false);
                disabledAnimation.Activate(false);

                audioSource.Stop();
                buildingFrameAnimation.StopLoop();
            }
        }
    }

    /// <summary>
    /// Shows the demolish cost tooltip and fades the building and its overlays to half alpha, or
    /// hides the tooltip and restores full alpha. It does nothing while isDemolishing. Showing
    /// needs a building, because the costs are read from it.
    /// </summary>
    public void ToggleDemolishTooltip(bool active)
    {
        if (isDemolishing)
        {
            return;
        }

        if (active)
        {
            var tunnelInfo = DataManager.Instance.GetBuildingInfo(EBuildingType.Tunnel);
            var tile = GameManager.Instance.CurrentLevel.GetTile(location);
            // The tunnel counts as staying when the building is passable, is not itself a tunnel,
            // and a tunnel could be built on this tile's terrain; the flag is passed to
            // DemolishCost.
            var isTunnelStay = building.BuildingInfo.isPassable && building.BuildingInfo.type != EBuildingType.Tunnel && tunnelInfo.IsBuildPossible(tile, tile.TerrainType, false);
            var playData = GameManager.Instance.PlayData;
            int currentTurn = playData.header.turnNumber;
            string tooltipText = "";
            foreach (var type in BuildingInfo.CostTypes)
            {
                // Each cost type adds the module's demolish cost when a module is installed, and
                // zero totals are left out. A cost of 5 adds a 150% sprite tag named after the
                // lowercase type, a small space, then 5 and a trailing space.
                int cost = building.DemolishCost(type, false, isTunnelStay, currentTurn, false, true);
                if (building.HasModule(out var module))
                {
                    var moduleInfo = DataManager.Instance.GetModuleInfo(module);
                    cost += moduleInfo.GetDemolishCost(type, building.ModuleInstallTurn, currentTurn, building, true);
                }
                if (cost > 0)
                {
                    tooltipText += $"<size=150%><sprite name={type.ToString().ToLower()}></size><space=0.2em>{cost} ";
                }
            }
            UIManager.Instance.Tooltip.Show("demolish", tooltipHolder.Item, new Vector2(0.5f, 1f), tooltipText);
        }
        else
        {
            UIManager.Instance.Tooltip.Hide("demolish");
            tooltipHolder.Activate(false);
        }
        // Building may be null here; the modifier then defaults to 1 and no highlight is
        // requested.
        RefreshBuildingColor(isOnTop && HasBuilding, Building == null ? 1f: Building.EnabledModifier, active);
        var decoColor = new Color(1, 1, 1, active ? 0.5f : 1);
        if (shadowFrameAnimation.HasItem)
        {
            shadowFrameAnimation.Item.SpriteRenderer.color = decoColor;
        }
        if (halfEnabledAnimation.HasItem)
        {
            halfEnabledAnimation.Item.SpriteRenderer.color = decoColor;
        }
        if (disabledAnimation.HasItem)
        {
            disabledAnimation.Item.SpriteRenderer.color = decoColor;
        }
        if (uiImageRenderer.HasItem)
        {
            uiImageRenderer.Item.color = decoColor;
        }
        
        // The tunnel decoration is hidden while the tooltip shows and redrawn when it goes away.
        if (decorationBuildingDisplay.HasItem)
        {
            if (active)
            {
                decorationBuildingDisplay.Item.HideDisplay(false);
            }
            else
            {
                decorationBuildingDisplay.Item.UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Builds a price tooltip from buildPrices. When a production name and a nonzero value are
    /// given, the production line is appended after every price entry. With no prices the text
    /// stays empty.
    /// </summary>
    public void ToggleBuildTooltip(bool active, Dictionary<EResourceType, int> buildPrices = null, BuildingInfo buildingInfo = null, string productionName = null, int productionValue = 0)
    {
        if (active)
        {
            var tooltipText = "";
            if (string.IsNullOrEmpty(productionName) || productionValue == 0)
            {
                if (buildPrices != null && buildPrices.Count > 0)
                {
                    foreach (var price in buildPrices)
                    {
                        tooltipText += $"<size=150%><sprite name={price.Key.ToString().ToLower()}></size><space=0.2em>{price.Value}";
                    }
                }
            }
            else
            {
                if (buildPrices != null && buildPrices.Count > 0)
                {
                    foreach (var price in buildPrices)
                    {
                        tooltipText += $"<size=150%><sprite name={price.Key.ToString().ToLower()}></size><space=0.2em>{price.Value}\n<size=150%><sprite name={productionName}></size><space=0.2em>{productionValue}";
                    }
                }
            }
            
            UIManager.Instance.Tooltip.Show("building", tooltipHolder.Item, new Vector2(0.5f, 1f), tooltipText);
        }
        else
        {
            UIManager.Instance.Tooltip.Hide("building");
            tooltipHolder.Activate(false);
        }

        var decoColor = new Color(1, 1, 1, active ? 0.5f : 1);
        // Building and overlay colors are left alone while demolishing, so the faded look stays;
        // the icon alpha still changes.
        if (!isDemolishing)
        {
            RefreshBuildingColor(isOnTop && HasBuilding, Building == null ? 1f : Building.EnabledModifier, active);
            
            if (shadowFrameAnimation.HasItem)
            {
                shadowFrameAnimation.Item.SpriteRenderer.color = decoColor;
            }
            if (halfEnabledAnimation.HasItem)
            {
                halfEnabledAnimation.Item.SpriteRenderer.color = decoColor;
            }
            if (disabledAnimation.HasItem)
            {
                disabledAnimation.Item.SpriteRenderer.color = decoColor;
            }   
        }
        if (uiImageRenderer.HasItem)
        {
            uiImageRenderer.Item.color = decoColor;
        }

        
        if (decorationBuildingDisplay.HasItem)
        {
            if (active)
            {
                decorationBuildingDisplay.Item.HideDisplay(false);
            }
            else
            {
                decorationBuildingDisplay.Item.UpdateDisplay();
            }
        }
    }
    
    /// <summary>
    /// Drives the looping sound and the sounds collection from the enabled modifier: 0 stops them
    /// and any positive value plays them. An unfinished building or an empty house counts as 0;
    /// Building is read only when the building is constructed.
    /// </summary>
    private void UpdateSoundLoop(BuildingSkinInfo buildingInfo, float enabledModifier, bool isBuildingConstructed, float offset)
    {
        if (audioSource != null)
        {
            offset = offset % 1f;
            if (!isBuildingConstructed || Building.IsEmptyHouse)
            {
                enabledModifier = 0f;
            }

            audioSource.minDistance = buildingInfo.minSoundDistance;
            audioSource.maxDistance = buildingInfo.maxSoundDistance;

            if (buildingInfo.soundLoop != null)
            {
                if (enabledModifier == 0f) //disable
                {
                    audioSource.Stop();
                }

                // Restart when the volume does not fit the modifier: still at the full volumeScale
                // while the modifier is 0.5, or off volumeScale while it is not 0.5. A stopped
                // source also starts whenever the modifier is positive.
                bool isModifierRestart = ((audioSource.volume == buildingInfo.soundLoop.volumeScale && enabledModifier == 0.5f) || (audioSource.volume != buildingInfo.soundLoop.volumeScale && enabledModifier != 0.5f));
                if (enabledModifier > 0f && (!audioSource.isPlaying || isModifierRestart))
                {
                    // Starts at the clip time that matches the building animation's progress: a 4
                    // s clip at normalized time 0.25 starts at 1 s, which keeps sound and frames
                    // aligned. The last argument is true only at modifier 0.5.
                    SoundManager.PlayLooping(audioSource, buildingInfo.soundLoop, buildingInfo.soundLoop.FirstClip.length * buildingFrameAnimation.CurrentAnimationNormilizedTime, enabledModifier == 0.5f);
                }
            }
            if (buildingInfo.soundsCollection != null)
            {
                if (enabledModifier == 0)
                {
                    SoundManager.Stop(buildingInfo.soundsCollection, audioSource, soundCoroutines);
                }
                else
                {
                    SoundManager.Play(buildingInfo.soundsCollection, audioSource, soundCoroutines);
                }
            }
        }
    }

    /// <summary>
    /// Reapplies the sound for the current skin and snaps the drawn level to the real one without
    /// animating. Needs a building.
    /// </summary>
    public void OnRefreshDepth()
    {
        var buildingInfo = currentSkin == null ? Building.BuildingInfo.GetSkin(location.z) : currentSkin;
        UpdateSoundLoop(buildingInfo, building.EnabledModifier, Building.IsConstructed, 0f);
        if (displayLevel != building.Level)
        {
            displayLevel = building.Level;
            UpdateDisplay();
        }
    }

    public void SetSoundPriority(int priority)
    {
        audioSource.priority = priority;
    }
    
    /// <summary>
    /// Draws a building from the given info, or hides when info is null unless demolishing. Sprites
    /// come from the current skin, or else from the info's skin for this depth, chosen by level, on
    /// or off state and the cross mask of connected neighbors. Speed is scaled by 0.7 at half
    /// power, by 0 when off without a disabled sprite, and by 0 for an unfinished building outside
    /// preview, so speed 10 at modifier 0.5 runs at 7.
    /// </summary>
    public void ShowDisplay(BuildingInfo buildingInfo, bool isBuildingConstructed, int level, float buildingEnabledModifier, bool isPreview)
    {
        if (decorationBuildingDisplay.HasItem)
        {
            decorationBuildingDisplay.Item.UpdateDisplay();
        }

        if (buildingInfo == null)
        {
            if (!isDemolishing)
            {
                HideDisplay(isPreview);
            }
            return;
        }

        // The landing state leaves the current picture as it is, although the decoration was
        // already refreshed above.
        if (isLanding)
        {
            return;
        }

        // Empty houses count as off for sprites and speed; the status overlays below still use the
        // raw modifier.
        float enabledModifier = Building?.IsEmptyHouse ?? false ? 0f : buildingEnabledModifier;
        
        var buildingInfo1 = currentSkin == null ? buildingInfo.GetSkin(location.z) : currentSkin;
        buildingFrameAnimation.PlayLoop(buildingRenderer, buildingInfo1.GetSprites(location, level, enabledModifier > 0, GameManager.Instance.CurrentLevel.GetCrossMaskWithConnectedTypes(location, buildingInfo.type)),
            buildingInfo1.animationSpeed * (enabledModifier == 0.5f ? 0.7f : (enabledModifier == 0f && !buildingInfo1.HasDisabledSprite ? 0f : 1f)) * (isPreview || Building.IsConstructed ? 1:0), isPreview ? 0 : location.OffsetXY(0));

        RefreshBuildingColor(!isPreview && isOnTop, enabledModifier, isPreview);

        buildingRenderer.enabled = true;

        // Sound uses building.EnabledModifier, so a building must exist whenever isPreview is
        // false.
        if (!isPreview)
        {
            //sound loop
            UpdateSoundLoop(buildingInfo1, building.EnabledModifier, isBuildingConstructed, 0f);
        }

        //shadow & enabledModifier & isBuildingConstructed
        if ((buildingInfo1.GetShadowSprites(level)?.Length ?? 0) > 0)
        {
            // Shadow speed follows the modifier directly, so 0 freezes it and 1 runs it at full
            // speed, except that 0.5 becomes 0.8. Previews draw the shadow at half alpha and
            // without the per-location phase offset.
            shadowFrameAnimation.Item.PlayLoop(buildingInfo1.GetShadowSprites(level),
                buildingInfo1.animationSpeed * (enabledModifier == 0.5f ? 0.8f : enabledModifier) *
                (isPreview || Building.IsConstructed ? 1 : 0),
                isPreview
                    ? buildingInfo1.GetShadowOffset(level)
                    : buildingInfo1.GetShadowOffset(level) +
                      location.OffsetXY(0));
            shadowFrameAnimation.Item.SpriteRenderer.color = isPreview
                ? new Color(1f, 1f, 1f, 0.5f)
                : Color.white;
        }
        else
        {
            shadowFrameAnimation.Activate(false);
        }

        //halfenabled & isBuildingConstructed
        if (!buildingInfo.hideHalfEnabledFlagAnim && isBuildingConstructed && buildingEnabledModifier > 0f && buildingEnabledModifier < 1f)
        {
            // Shown for a finished building whose modifier is strictly between 0 and 1, unless the
            // building info hides this flag.
            halfEnabledAnimation.Activate(true);
        }
        else
        {
            halfEnabledAnimation.Activate(false);
        }

        //disabled 
        if (!buildingInfo.hideDisabledFlagAnim && isBuildingConstructed && buildingEnabledModifier == 0f)
        {
            // Shown for a finished building whose modifier is exactly 0, unless the building info
            // hides this flag.
            disabledAnimation.Activate(true);
        }
        else
        {
            disabledAnimation.Activate(false);
        }


        // The icon and the grow timer are refreshed only for real buildings, not previews.
        if (!isPreview)
        {
            UpdateUIImage();
            UpdateUIGrowTimer();
        }
    }
    
    /// <summary>
    /// A highlighted building takes HelperTools' color for its type as returned, so isTransparent
    /// has no effect then and a building must exist. Otherwise the color is white, multiplied by
    /// caveTint for a building at z above 0, with alpha 0.5 when transparent.
    /// </summary>
    private void RefreshBuildingColor(bool isHighlighted, float enabledModifier, bool isTransparent)
    {
        Color color;
        var withBuilding = HasBuilding;
        if (isHighlighted)
        {
            color = HelperTools.GetHighlightedColor(building.BuildingInfo.type);
        }
        else
        {
            color = Color.white;
            if (location.z > 0 & withBuilding) 
            {
                color *= Building.BuildingInfo.caveTint;
            }
            color.a = isTransparent ? 0.5f : 1;
        }
        
        buildingRenderer.color = color;
    }
    
    /// <summary>
    /// Sets the sorting order and z. A selected display moves 2 toward lower z. zOffset is 0.24 for
    /// low buildings and -0.16 otherwise, and off the Top layer it shifts by
    /// deltaSortingOrder*0.01, so delta 5 on a regular building gives -0.21. A delta below -99
    /// replaces the order with groundOrder + delta, so 1000 and -150 give 850.
    /// </summary>
    public void UpdateOrder(int groundOrder, int sortingOrderNew, float sortingZNew)
    {   
        sortingOrder = sortingOrderNew;
        sortingZ = isSelected ? sortingZNew - 2 : sortingZNew;
        float zOffset = 0f;
        if (HasBuilding)
        {
            zOffset = Building.BuildingInfo.GetSkin(location.z).lowBuilding ? 0.24f : -0.16f;
            if (!isOnTop) //if building mask is visible don't use custom order, It will be overriden by structure mask
            {
                zOffset -= Building.BuildingInfo.deltaSortingOrder * 0.01f;
            }
            //move front objects in Z dimensions
            if (Building.BuildingInfo.deltaSortingOrder < -99)
            {
                sortingOrder = groundOrder + Building.BuildingInfo.deltaSortingOrder;
            }
        }

        var z = sortingZ + zOffset;
        
        // Module overlays get the cached order and z without the building's zOffset.
        foreach (var moduleDisplay in modulesDisplays)
        {
            // use precise order including current building skin
            moduleDisplay.UpdateOrder(sortingOrder, sortingZ);
        }

        // An empty display is pushed 100 orders higher.
        var bSortingOrder = sortingOrder + (HasBuilding ? 0 : 100);
        buildingRenderer.sortingOrder = bSortingOrder;
        if (shadowFrameAnimation.HasItem)
        {
            shadowFrameAnimation.Item.SpriteRenderer.sortingOrder = bSortingOrder;
        }
        if (halfEnabledAnimation.HasItem)
        {
            halfEnabledAnimation.Item.SpriteRenderer.sortingOrder = bSortingOrder;
        }
        if (disabledAnimation.HasItem)
        {
            disabledAnimation.Item.SpriteRenderer.sortingOrder = bSortingOrder;
        }
        
        // The overlays keep the same 0.02 z spacing that InitLPCs set.
        buildingRenderer.transform.localPosition = new Vector3(0, 0, z);
        if (shadowFrameAnimation.HasItem)
        {
            shadowFrameAnimation.Item.transform.localPosition = new Vector3(0, 0, z + 0.02f);
        }
        if (halfEnabledAnimation.HasItem)
        {
            halfEnabledAnimation.Item.transform.localPosition = new Vector3(0, 0, z - 0.02f);
        }
        if (disabledAnimation.HasItem)
        {
            disabledAnimation.Item.transform.localPosition = new Vector3(0, 0, z - 0.02f); 
        }

        if (decorationBuildingDisplay.HasItem)
        {
            // The tunnel decoration sits 0.02 further along z than this display's base z.
            decorationBuildingDisplay.Item.UpdateOrder(groundOrder, sortingOrder, sortingZ + 0.02f);
        }
    }
    
    /// <summary>
    /// Moves this building, its tunnel decoration or both to the Top layer when their types are
    /// listed; it only ever passes true. Needs a building, and the decoration needs one too.
    /// </summary>
    public void ToggleHighlightOrder(List<EBuildingType> buildingTypes)
    {
        if (buildingTypes.Contains(building.BuildingInfo.type))
        {
            UpdateSortingLayer(true, false);
        }
        if (decorationBuildingDisplay.HasItem && buildingTypes.Contains(decorationBuildingDisplay.Item.Building.BuildingInfo.type))
        {
            decorationBuildingDisplay.Item.UpdateSortingLayer(true, false);
        }
    }

    /// <summary>
    /// Switches between the Top and Building sorting layers and recolors. On Top, utility buildings
    /// and tunnels get the highlight color and the others go half transparent. Reads building
    /// without a null check.
    /// </summary>
    public void UpdateSortingLayer(bool active, bool includeDecoration)
    {
        isOnTop = active;
        var nLayerName = active ? "Top" : "Building";
        buildingRenderer.sortingLayerName = nLayerName;
        
        RefreshBuildingColor(active && (building.BuildingInfo.type.IsUtility() || building.BuildingInfo.type == EBuildingType.Tunnel), Building == null ? 1f : Building.EnabledModifier, active);
        
        if (includeDecoration && decorationBuildingDisplay.HasItem)
        {
            decorationBuildingDisplay.Item.UpdateSortingLayer(active, includeDecoration);
        }
    }

    /// <summary>
    /// Re-evaluates the terrain and light penalties. Wrong terrain becomes NoDeposit for buildings
    /// that need a deposit and WrongTerrain for the others, and proper terrain clears both. Terrain
    /// and shadow are stored even for an empty display, and module overlays are refreshed.
    /// </summary>
    public void OnTerrainChange(Tile tile, ETerrainType terrainType, bool isInShadow)
    {
        if (HasBuilding)
        {
            if (building.BuildingInfo.IsProperTerrain(tile, terrainType))
            {
                RemovePenalty(Building.EPenalty.NoDeposit); 
                RemovePenalty(Building.EPenalty.WrongTerrain); 
            }
            else
            {
                if (building.BuildingInfo.IsDepositRequired)
                {
                    AddPenalty(Building.EPenalty.NoDeposit);
                }
                else
                {
                    AddPenalty(Building.EPenalty.WrongTerrain);
                }
            }
            
            if (building.BuildingInfo.IsHavingProperLight(tile))
            {
                RemovePenalty(Building.EPenalty.NoLight);
            }
            else
            {
                AddPenalty(Building.EPenalty.NoLight);
            }
            building.OnTerrainChange(terrainType, isInShadow);
        }
        
        this.terrainType = terrainType;
        this.isInShadow = isInShadow;
        UpdateModulesDisplay();
    }

    /// <summary>
    /// Applies a material set to the building, its overlays, module displays and tunnel decoration;
    /// null is ignored. With saveMaterials the set becomes the base, and while selected a saved set
    /// is stored but not applied, so the highlight stays. Selection highlighting passes
    /// saveMaterials false to apply a set without replacing the base.
    /// </summary>
    public void SetMaterial(Material[] material, bool includeUI, bool saveMaterials = true)
    {
        if (material == null)
        {
            return;
        }

        if (saveMaterials)
        {
            materialsBase = material;
        }
        if (isSelected && saveMaterials) return; // display updater has higher priority
        
        buildingRenderer.materials = material;
        if (shadowFrameAnimation.HasItem)
        {
            shadowFrameAnimation.Item.SpriteRenderer.materials = material;
        }
        if (decorationBuildingDisplay.HasItem)
        {
            decorationBuildingDisplay.Item.SetMaterial(material, includeUI, saveMaterials);
        }
        if (halfEnabledAnimation.HasItem)
        {
            halfEnabledAnimation.Item.SpriteRenderer.materials = material;
        }
        if (disabledAnimation.HasItem)
        {
            disabledAnimation.Item.SpriteRenderer.materials = material;
        }
        if (levelChangeAnimation.HasItem)
        {
            levelChangeAnimation.Item.SpriteRenderer.materials = material;
        }

        foreach (var modulesDisplay in modulesDisplays)
        {
            modulesDisplay.SetMaterial(material);
        }

        // includeUI also remembers the set for icons that are set up later.
        if (includeUI)
        {
            materialsUI = material;
            if (uiImageRenderer.HasItem)
            {
                uiImageRenderer.Item.materials = material;
            }
        }
        // Grow timer visibility is refreshed after every material change.
        UpdateUIGrowTimer();
    }

    /// <summary>
    /// Finished buildings take the regular set as their new base, while unfinished ones reapply
    /// their current base.
    /// </summary>
    public void UpdateMaterial(Material[] regularMaterials)
    {
        if (Building == null)
        {
            return;
        }
        if (Building.IsConstructed)
        {
            SetMaterial(regularMaterials, true);
        }
        else if (HasBuilding)
        {
            UpdateMaterial();
        }
    }

    /// <summary>
    /// Reapplies materialsBase to the building renderer and the shadow only.
    /// </summary>
    private void UpdateMaterial()
    {        
        var material = materialsBase;

        buildingRenderer.materials = material;
        if (shadowFrameAnimation.HasItem)
        {
            shadowFrameAnimation.Item.SpriteRenderer.materials = material;
        }
    }
    /// <summary>
    /// Only sets the flag; it takes effect at the next UpdateOrder or SetMaterial.
    /// </summary>
    public void SetSelected(bool selected)
    {
        isSelected = selected;
    }
    /// <summary>
    /// Applies the highlight materials without saving them as the base.
    /// </summary>
    public void SetSelectedHighlightOn(Material[] matsHighlight)
    {
        isSelected = true;
        SetMaterial(matsHighlight, false, false);
    }
    /// <summary>
    /// isSelected is cleared first, so SetMaterial applies the base set again instead of only
    /// storing it.
    /// </summary>
    public void SetSelectedHighlightOff(Material[] mats)
    {
        isSelected = false;
        SetMaterial(materialsBase, false, true);
    }
}
