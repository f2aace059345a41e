/*
 * Models one cell of a layered grid (x, y and depth z). It keeps terrain type, deposit value and
 * shadow/storm flags in a TileData, and owns pooled terrain renderers, UI icons and one
 * BuildingDisplay per ELayerType. IsBuildPossible validates a placement; Build and TryDemolish
 * then change a display and refresh the neighbours. SetTerrain applies winter, moisture and
 * factory rules before DisplayTerrain picks sprites from masks of matching neighbours. Hover and
 * selection record the tiles they touch in linkedHoverTiles and linkedSelectTiles, so exit and
 * deselect can undo every preview. Init must run before InitTerrain, because renderer setup reads
 * the sorting values Init computes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A MonoBehaviour on each grid cell. ISerializable is served by GetState, which returns the
/// TileData after refilling its building list.
/// </summary>
public class Tile : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Tile size in world units. Init multiplies grid x and y by these, so cell (3, 2) sits at
    /// local (96, 64) before the depth offset is added.
    /// </summary>
    public const int       TILE_WIDTH          = 32;
    public const int       TILE_HEIGHT         = 32;
    /// <summary>
    /// Half a tile, (16, 16). Init adds it to the corner position to get the centre that
    /// OnCameraMove measures distance to; centred icons use the same offset.
    /// </summary>
    public static readonly Vector3 TILE_HALF  = new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT / 2f);
    /// <summary>
    /// Building types that HasFactoryAround treats as factories. Its GetBuilding call lists the
    /// same three types again, so both places must change together.
    /// </summary>
    private static readonly EBuildingType[] FactoryTypes = { EBuildingType.Factory, EBuildingType.FactoryGlass, EBuildingType.FactoryElectronics };
    
    #region Enums

    /// <summary>
    /// Reasons a build, demolish or terraform is refused. ToggleErrorTileUI upper-cases the member
    /// name and localises it as the tooltip text. Renaming a member therefore changes the lookup
    /// key: NoResources is looked up as NORESOURCES.
    /// </summary>
    public enum EBuildError
    {
        None = 0,
        HasBuilding = 1,
        WrongTerrain = 2,
        NoResources = 3,
        IsUpgrade = 4,
        InStormArea = 5,
        NotEnoughUpgradeLevel = 6,
        RequiresColonyHQ = 7,
        WrongNeighbor = 8,
        HasAnomaly = 9,
        TooDeep = 10,
        Undiscovered = 11,
        UndergroundOnly = 12,
        LowLevelDeposit = 13,
        NoHoleAbove = 14,
        ElevatorConstruction = 15,
        CanUpgrade = 16,
        RequiresWaterSystem = 17,
        RequiresAreaNeighbor = 18,
        UnsuitableBuilding = 19,
        TutorialRestriction = 20,
    }

    /// <summary>
    /// Non-blocking notes that IsBuildPossible reports alongside a success. ToggleWarningTileUI
    /// shows them as yellow tooltips, using the same upper-cased-name lookup.
    /// </summary>
    public enum EBuildWarning
    {
        None = 0,
        HasShadow = 1,
        NoMineralAccess = 2,
        NoWaterAccess = 3,
    }

    #endregion
    
    #region Sprites & Materials

    [SerializeField] private Sprite          copySpriteIcon;
    [SerializeField] private Sprite          unableToUseSprite;
    [SerializeField] private Sprite          upgradableSpriteIcon;
    [SerializeField] private Sprite          scannedTileSpriteIcon;
    /// <summary>
    /// RefreshDiscoveryPoint indexes this array with slots 0 to 5, chosen by discovery mark and
    /// terrain. Every mark can only show if the array has at least six entries.
    /// </summary>
    [SerializeField] private Sprite[]        discoveryPointSprites;
    /// <summary>
    /// DisplayTerrain adds this set on underground tiles whose tile above is a Hole, unless an
    /// ElevatorBottom stands on this tile's surface layer.
    /// </summary>
    [SerializeField] private TerrainSpritesSet spriteSetCaveLight;
    [SerializeField] private Sprite          tutorialBuildSprite;
    [SerializeField] private Color tutorialBuildSpriteColor;
    [SerializeField] private Sprite          tutorialFrame;

    /// <summary>
    /// The main terrain sprite. Init copies its materials into materialsTerrain. UpdateOrder sets
    /// its sortingOrder: walls go above the positive base order, everything else below the negative
    /// one.
    /// </summary>
    [SerializeField] private SpriteRenderer terrainRenderer;
    /// <summary>
    /// Plays the sprite loop on terrainRenderer in DisplayTerrain. Each pooled FrameAnimation below
    /// drives its own renderer instead.
    /// </summary>
    [SerializeField] private FrameAnimation frameAnimation;
    /// <summary>
    /// The same loop is played by both the bad-ground effect near factories and the drill effect.
    /// </summary>
    [SerializeField] private Sprite[]       badGroundEffectSprites;

    /// <summary>
    /// ToggleSpriteOutline draws spriteOutlineTerrain when selectTerrain is set and spriteOutline
    /// otherwise.
    /// </summary>
    [SerializeField] private Sprite spriteOutline;
    [SerializeField] private Sprite spriteOutlineTerrain;
    /// <summary>
    /// Outline colours. A custom colour wins, then the error colour, then green for selection, then
    /// the regular colour.
    /// </summary>
    [SerializeField] private Color  regularOutlineColor;
    [SerializeField] private Color  errorOutlineColor;
    [SerializeField] private Color  demolishOutlineColor;
    /// <summary>
    /// SetSelectedHighlightOn applies this to the selected building display or anomaly.
    /// SetSelectedHighlightOff puts materialsTerrain back.
    /// </summary>
    [SerializeField] private Material[] matsHighlight;
    /// <summary>
    /// Used only by the scanned-tile icon, so terrain and UI material swaps leave that icon
    /// unchanged.
    /// </summary>
    [SerializeField] private Material[] defaultMaterial;
    
    /// <summary>
    /// Plays the terrain's ambient loop and sound collection. OnCameraMove lowers its priority with
    /// distance, and building displays receive the same value.
    /// </summary>
    [SerializeField] private AudioSource audioSource;
    #endregion
    
    /// <summary>
    /// Holds the state this tile saves: location, terrain, deposit value, shadow and storm. Most
    /// properties below read and write straight through it. GetState fills its building list on
    /// demand.
    /// </summary>
    private TileData data = new TileData();
    
    /// <summary>
    /// Local position of the lower-left corner, set once in Init. positionLocalCenter adds
    /// TILE_HALF to it.
    /// </summary>
    private Vector3      positionLocal;
    private Vector3      positionLocalCenter;
    /// <summary>
    /// Level size cached in Init. sortingZ uses its x so that tiles further left get a larger z:
    /// with width 20, x = 5 gives 4.8 and x = 19 gives 0.32.
    /// </summary>
    private Location     dimension;
    /// <summary>
    /// Two base sorting orders computed from the location by HelperTools. Ground strips and
    /// non-wall terrain use the negative one minus x; walls, tops, shadows and effects use the
    /// positive one with small offsets.
    /// </summary>
    private int          sortingOrder_Negative;
    private int          sortingOrder_Positive;
    private float        sortingZ;
    /// <summary>
    /// Set by Init. SetTerrain invokes it with this tile, the new terrain and the old terrain when
    /// affectNeighbors is true.
    /// </summary>
    private Action<Tile, ETerrainType, ETerrainType> onApplyTerrain;

    /// <summary>
    /// While either flag is set, HideUIText does nothing, so tileUIText and its background stay
    /// visible. When layerHoldDisplay is set, any Display call that does not also set it is
    /// ignored, so a layer overlay cannot be replaced by a hover preview.
    /// </summary>
    private bool holdDisplay;
    private bool layerHoldDisplay;
    
    private bool isSelected;
    /// <summary>
    /// Set on affected tiles by DisplayAllBuildingBonuses. While it is true, OnPointerEnter and
    /// OnPointerExit return at once. OnDeselect clears it.
    /// </summary>
    private bool blockHoverActions;
    /// <summary>
    /// Position in possibleDisplayModes and the mode found there. Clicking an already selected tile
    /// advances the index.
    /// </summary>
    private int  displayModeIndex;
    private ELayerType displayMode;

    /// <summary>
    /// Holds the last shake coroutine so a new shake can stop it first. isShaking forces
    /// DisplayTerrain to draw the bottom strip while the tile is lifted.
    /// </summary>
    private Coroutine shakeCoroutine;
    private bool      isShaking;

    /// <summary>
    /// animTileUp records that AnimTileUp lifted the tile, so AnimTileDown runs only once per lift.
    /// </summary>
    private LTDescr tweenTilePos;
    private bool    animTileUp;
    /// <summary>
    /// True after DisplayTerrain ran as a preview, meaning the shown terrain may differ from
    /// TerrainType. Exposed through IsDirty.
    /// </summary>
    private bool    isDirty;
    /// <summary>
    /// Set while a terraform animation plays. DisplayTerrain returns early until the animation's
    /// callback clears the flag and redraws, so the old terrain stays visible meanwhile.
    /// </summary>
    private bool    lockDisplay;
    
    /// <summary>
    /// Each container holds at most one item from the named pool; InitLPCs gives it a parent, an
    /// offset and a per-item setup. The code reads Item even right after HasItem was false, so that
    /// read is what brings the item into use. Activate(false) turns the item off again.
    /// </summary>
    private readonly LevelPoolContainer<FrameAnimation>         topFrameAnimation       = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<SpriteRenderer>         bigShadowRenderer       = new LevelPoolContainer<SpriteRenderer>("TileBigShadow");
    private readonly LevelPoolContainer<FrameAnimation>         bottomFrameAnimation    = new LevelPoolContainer<FrameAnimation>("TileBottom");
    /// <summary>
    /// Uses the same pool as bottomFrameAnimation but is a separate container, so the resource
    /// strip can sort one step above the ground strip.
    /// </summary>
    private readonly LevelPoolContainer<FrameAnimation>         bottomResourceFrameAnimation = new LevelPoolContainer<FrameAnimation>("TileBottom");
    private readonly LevelPoolContainer<AnomalyAnimPI>          anomalyPI               = new LevelPoolContainer<AnomalyAnimPI>("Anomaly");
    private readonly LevelPoolContainer<TerraformAnimPI>        terraformAnimPI         = new LevelPoolContainer<TerraformAnimPI>("TerraformAnim");
    /// <summary>
    /// badGroundEffect and drillEffect come from the same pool as the top layer but are separate
    /// containers, so both can show at once on top of it.
    /// </summary>
    private readonly LevelPoolContainer<FrameAnimation>         badGroundEffect         = new LevelPoolContainer<FrameAnimation>("TileTop");
    private readonly LevelPoolContainer<FrameAnimation>         drillEffect             = new LevelPoolContainer<FrameAnimation>("TileTop");
    /// <summary>
    /// Four quarter-tile renderers for puzzle skins. Judging by the offsets in InitLPCs, index 0 is
    /// top-left, 1 top-right, 2 bottom-left and 3 bottom-right.
    /// </summary>
    private readonly LevelPoolContainer<SpriteRenderer>[]       topPuzzleParts            = {
        new LevelPoolContainer<SpriteRenderer>("TileBigShadow"),
        new LevelPoolContainer<SpriteRenderer>("TileBigShadow"),
        new LevelPoolContainer<SpriteRenderer>("TileBigShadow"),
        new LevelPoolContainer<SpriteRenderer>("TileBigShadow")
    };
    private readonly LevelPoolContainer<SpriteRenderer>         outlineRenderer         = new LevelPoolContainer<SpriteRenderer>("TileOutline");
    private readonly LevelPoolContainer<SpriteRenderer>         uiRenderer              = new LevelPoolContainer<SpriteRenderer>("TileIcon");
    private readonly LevelPoolContainer<SpriteRenderer>         uiRenderer2             = new LevelPoolContainer<SpriteRenderer>("TileIcon2");
    private readonly LevelPoolContainer<SpriteRenderer>         uiBackground            = new LevelPoolContainer<SpriteRenderer>("TileBack");
    private readonly LevelPoolContainer<TMPro.TextMeshPro>      tileUIText              = new LevelPoolContainer<TMPro.TextMeshPro>("TileText");
    /// <summary>
    /// Anchor transform for the tile's error, warning and penalty tooltips, placed at the top
    /// centre of the tile.
    /// </summary>
    private readonly LevelPoolContainer<Transform>              tooltipHolder           = new LevelPoolContainer<Transform>("TileCanvas");
    private readonly LevelPoolContainer<TileInfographics>       tileInfographics        = new LevelPoolContainer<TileInfographics>("TileInfographics");
    /// <summary>
    /// Icons for discovery marks, the scanned state and tutorial hints. All three use centre or
    /// corner offsets set in InitLPCs.
    /// </summary>
    private readonly LevelPoolContainer<SpriteRenderer>         uiDiscoveryPoint        = new LevelPoolContainer<SpriteRenderer>("TileIcon");
    private readonly LevelPoolContainer<SpriteRenderer>         uiScannedIcon           = new LevelPoolContainer<SpriteRenderer>("TileIcon");
    private readonly LevelPoolContainer<SpriteRenderer>         uiTutorial              = new LevelPoolContainer<SpriteRenderer>("TileIcon");
    private readonly LevelPoolContainer<SpriteRenderer>         uiTutorialFrame         = new LevelPoolContainer<SpriteRenderer>("TileOutline");
    
    /// <summary>
    /// Grows on demand in SetExtraRenderers and never shrinks. Containers with no set to show are
    /// turned off, not removed.
    /// </summary>
    private readonly List<LevelPoolContainer<FrameAnimation>>      extraRenderers        = new List<LevelPoolContainer<FrameAnimation>>();
    /// <summary>
    /// One container per layer, created lazily by GetBuildingDisplay. An existing key does not mean
    /// a building exists: callers check HasItem and then HasBuilding.
    /// </summary>
    private readonly Dictionary<ELayerType, LevelPoolContainer<BuildingDisplay>> buildingDisplays     = new Dictionary<ELayerType, LevelPoolContainer<BuildingDisplay>>();
    /// <summary>
    /// Ghost display used while hovering with a building selected. It is always initialised on the
    /// Surface layer.
    /// </summary>
    private readonly LevelPoolContainer<BuildingDisplay>           buildingDisplayPreview = new LevelPoolContainer<BuildingDisplay>("BuildDisplay");

    /// <summary>
    /// Materials currently used for terrain. SetMaterial swaps them, and items set up afterwards
    /// pick them up through the InitLPCs callbacks.
    /// </summary>
    private Material[] materialsTerrain = new Material[] { };
    private Material[] materialsUI      = new Material[] { };

    /// <summary>
    /// Tiles that a preview on this tile changed. OnPointerExit calls each one's OnPointerExit
    /// before clearing the list; OnDeselect does the same for linkedSelectTiles.
    /// </summary>
    private List<Tile>      linkedHoverTiles  = new List<Tile>();
    private List<Tile>      linkedSelectTiles = new List<Tile>();
    /// <summary>
    /// Built on the first OnSelect and cycled through on later clicks. It always ends with None.
    /// </summary>
    private List<ELayerType> possibleDisplayModes = new();
    /// <summary>
    /// Handed to SoundManager's Play and Stop for the terrain's sound collection.
    /// </summary>
    private List<Coroutine> soundCoroutines = new List<Coroutine>();

    /// <summary>
    /// Remembered by HighlightBuildings so that Build can apply the same highlight to a building
    /// added later. Each HighlightBuildings call clears both lists, so at most one of them is
    /// non-empty.
    /// </summary>
    private List<ELayerType>    highlightBuildingLayerTypes = new();
    private List<EBuildingType> highlightBuildingBuildingTypes = new();
    
    #region Properties

    public Location    Location        { get { return data.location; } set { data.location = value; } }
    public ETerrainType TerrainType     { get { return data.terrainType; } set { data.terrainType = value; } }
    /// <summary>
    /// Remaining deposit amount. It is only written here, through RefreshValue, UpdateValue,
    /// SetDepositValueEngineerBonus and the value given to InitTerrain.
    /// </summary>
    public int         Value           { get { return data.value; } private set { data.value = value; } }
    /// <summary>
    /// Also true during a storm, so building displays told IsInShadow react to storms as well.
    /// </summary>
    public bool        IsInShadow      { get { return data.isInShadow || data.isInStorm; } }
    public bool        IsInStorm       { get { return data.isInStorm; } }
    /// <summary>
    /// Set by InitTerrain. It gates extra renderers, discovery points and the lift animations.
    /// </summary>
    public bool        Inited          { get; private set; }
    
    /// <summary>
    /// Returns 2 for PowerLineStrong, 1 for PowerLine and 0 for neither; the strong line wins if
    /// both are present. With topElevator set, the tile underneath answers instead, passing false
    /// so the lookup goes down only one level. If there is no tile below, this tile answers.
    /// </summary>
    public int WireState(bool topElevator)
    {
        if (topElevator)
        {
            Tile tileUnder = GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Under));
            if (tileUnder != null)
                return tileUnder.WireState(false);
        }
        
        if (HasBuilding(EBuildingType.PowerLineStrong))
            return 2;

        return HasBuilding(EBuildingType.PowerLine) ? 1 : 0;
    }
    
    /// <summary>
    /// Same scheme for pipes: 2 for WaterPipeStrong, 1 for WaterPipe, 0 for neither, with the
    /// elevator redirect to the tile below.
    /// </summary>
    public int PipeState(bool topElevator)
    {
        if (topElevator)
        {
            Tile tileUnder = GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Under));
            if (tileUnder != null)
                return tileUnder.PipeState(false);
        }
        
        if (HasBuilding(EBuildingType.WaterPipeStrong))
            return 2;

        return HasBuilding(EBuildingType.WaterPipe) ? 1 : 0;
    }

    /// <summary>
    /// The sprite currently on the main terrain renderer.
    /// </summary>
    public Sprite GetTerrainSpriteOuter
    {
        get { return terrainRenderer.sprite; }
    }
    
    /// <summary>
    /// Prefers the top layer's sprite. Otherwise it returns the sprite of the first extra renderer
    /// that holds an item, or null when there is none.
    /// </summary>
    public Sprite GetTerrainSpriteInner
    {
        get 
        { 
            if (topFrameAnimation.HasItem)
                return topFrameAnimation.Item.SpriteRenderer.sprite;
            
            if (extraRenderers.Count > 0)
            {
                for (int i = 0; i < extraRenderers.Count; i++)
                {
                    if (extraRenderers[i].HasItem)
                        return extraRenderers[i].Item.SpriteRenderer.sprite;
                }
            }

            return null;
        }
    }
    
    #endregion

    /// <summary>
    /// Rebuilds data.buildings on each call from every display that holds a building, then returns
    /// the same TileData instance rather than a separate copy.
    /// </summary>
    public IData GetState()
    {
        data.buildings = new List<BuildingData>();
        foreach (KeyValuePair<ELayerType, LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                data.buildings.Add((BuildingData)kvp.Value.Item.Building.GetState());
        }
        return data;
    }

    public void SetState(IData data)
    {
    }

    #region Init

    /// <summary>
    /// Order matters here. Location is stored first because positions and sorting orders derive
    /// from it. The sorting values are computed before InitLPCs because its setup callbacks read
    /// them. SetAnomaly comes last because it uses anomalyPI. GameManager.Instance.CurrentLevel
    /// must already be set, since Dimension is read from it.
    /// </summary>
    public void Init(Location tileLocation, Action<Tile, ETerrainType, ETerrainType> onApplyTerrain)
    {
        this.onApplyTerrain = onApplyTerrain;
        Location = tileLocation;
        // Example: cell (3, 2) at depth 1 is placed at (96, 64) plus one Config.DEPTH_Y_OFFSET,
        // and its centre is 16 units further along each axis.
        positionLocal       = transform.localPosition = new Vector3(tileLocation.x * TILE_WIDTH, tileLocation.y * TILE_HEIGHT) + Location.z * Config.DEPTH_Y_OFFSET;
        positionLocalCenter = positionLocal + TILE_HALF;
        materialsTerrain = terrainRenderer.materials;
        // Both terrain and UI materials start from the terrain renderer's materials. SetMaterial
        // later changes them independently.
        materialsUI = terrainRenderer.materials;
        dimension           = GameManager.Instance.CurrentLevel.Dimension;
        sortingOrder_Negative = HelperTools.SortingOrderY_Negative(Location, dimension);
        sortingOrder_Positive = HelperTools.SortingOrderY_Positive(Location, dimension);
        // Example: with a level width of 20, x = 5 gives (20 − 5) × 0.32 = 4.8.
        sortingZ = (dimension.x - Location.x) * .32f;
        
        InitLPCs();
        SetAnomaly();
    }
    
    /// <summary>
    /// A null value means the value is derived: deposits get DepositLayerValue (40 without the
    /// Engineer) and other terrain gets 0. Inited is set before SetTerrain so this first draw
    /// already includes extra renderers and discovery points. forceTerrain true skips the moisture
    /// and factory adjustment and the hole scan, and affectNeighbors false keeps the neighbour
    /// callback quiet.
    /// </summary>
    public void InitTerrain(ETerrainType terrainType, int? value)
    {
        TerrainType = terrainType;
        if (value != null)
            Value = value.Value;
        else
            RefreshValue();
        
        Inited = true;
        SetTerrain(terrainType, true, false, false);
        UpdateOrder();
    }

    /// <summary>
    /// Shows or hides the infographic images on every active building display, including empty
    /// ones.
    /// </summary>
    public void ToggleInfographics(bool isDisplayingInfographics)
    {
        foreach (KeyValuePair<ELayerType, LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem)
                kvp.Value.Item.ToggleUIImagesDisplay(isDisplayingInfographics);
        }
    }
    
    /// <summary>
    /// Registers each container's parent, local offset and setup. The setups are lambdas that read
    /// sortingOrder_*, sortingZ, materialsTerrain and materialsUI only when they run, so they see
    /// whatever values the fields hold at that moment.
    /// </summary>
    private void InitLPCs()
    {
        topFrameAnimation.Init(transform, Vector3.zero, item =>
        {
            // A terrain marked topOnTop draws its top at positive+1, with z taken from x alone.
            // Other terrains draw it at positive−2, pushed back to sortingZ + 0.32.
            bool topOnTop = DataManager.Instance.GetTerrainData(data.terrainType).topOnTop;
            item.SpriteRenderer.sortingOrder = topOnTop ? sortingOrder_Positive + 1 : sortingOrder_Positive - 2;
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y, topOnTop ? Location.x * 0.32f : sortingZ + 0.32f);
            item.SpriteRenderer.materials    = materialsTerrain;
            item.SpriteRenderer.enabled      = true;
            item.SpriteRenderer.color = Color.white;
        });
        
        // The big shadow sits 0.01 in z past the topOnTop layer: x = 5 gives z = 1.61.
        bigShadowRenderer.Init(transform, new Vector3(0f, 0f, Location.x*0.32f+0.01f), item =>
        {
            item.sortingOrder = sortingOrder_Positive + 1;
            item.materials    = materialsTerrain;
        });
        
        // The bottom strips hang one tile below (−32 in y) and fill the gap under a lifted or edge
        // tile.
        bottomFrameAnimation.Init(transform, new Vector3(0, -TILE_HEIGHT), item =>
        {
            // Subtracting x makes tiles further right sort below their left neighbours within the
            // same base order.
            item.SpriteRenderer.sortingOrder = sortingOrder_Negative - Location.x;
            item.SpriteRenderer.materials    = materialsTerrain;
            item.SpriteRenderer.enabled      = true;
        });
        
        bottomResourceFrameAnimation.Init(transform, new Vector3(0, -TILE_HEIGHT), item =>
        {
            item.SpriteRenderer.sortingOrder = sortingOrder_Negative + 1 - Location.x;
            item.SpriteRenderer.materials    = materialsTerrain;
            item.SpriteRenderer.enabled      = true;
        });

        anomalyPI.Init(transform, Vector3.zero, item =>
        {
            item.SetMaterial(terrainRenderer.materials);
        });
        
        terraformAnimPI.Init(transform, Vector3.zero, item =>
        {
            item.Init(sortingOrder_Positive + 2, sortingOrder_Negative + 1 - Location.x, terrainRenderer.materials);
        });

        // The bad-ground effect sorts just under the positive base order. The drill effect further
        // down uses positive+3, so it draws above it.
        badGroundEffect.Init(transform, Vector3.zero, item =>
        {
            item.PlayLoop(badGroundEffectSprites, 2f);
            item.SpriteRenderer.sortingOrder = sortingOrder_Positive - 1;
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y, sortingZ + 0.32f);
            item.SpriteRenderer.materials    = materialsTerrain;
            item.SpriteRenderer.enabled      = true;
                item.SpriteRenderer.color = Color.white;
        });
        
        drillEffect.Init(transform, Vector3.zero, item =>
        {
            item.PlayLoop(badGroundEffectSprites, 2f);
            item.SpriteRenderer.sortingOrder = sortingOrder_Positive + 3;
            item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y, sortingZ + 0.32f);
            item.SpriteRenderer.materials    = materialsTerrain;
            item.SpriteRenderer.enabled      = true;
                item.SpriteRenderer.color = Color.white;
        });
        
        // index copies i so each closure keeps its own value. Offsets for indices 0 to 3 are
        // (0,16), (16,16), (0,0) and (16,0). Their z is 0.02 less than the big shadow's.
        for (int i = 0; i < 4; i++)
        {
            int index = i;
            topPuzzleParts[i].Init(transform, new Vector3((index % 2 == 0 ? 0 : 16),(index / 2 == 0 ? 16 : 0), Location.x * 0.32f - 0.01f), item =>
            {
                // Set one above terrainRenderer's order at setup time. UpdateOrder refreshes it
                // when the terrain order changes.
                item.sortingOrder = terrainRenderer.sortingOrder + 1;
                item.materials    = materialsTerrain;
            });
        }
        
        // Moved one unit down and left, so the outline sprite frames the tile edges.
        outlineRenderer.Init(transform, new Vector2(-1, -1), item =>
        {
            item.sortingOrder = sortingOrder_Positive - 1;
        });
        
        uiRenderer.Init(transform, Vector3.zero, item =>
        {
            item.color = Color.white;
            item.materials = materialsUI;
        });
        
        uiRenderer2.Init(transform, Vector3.zero, item =>
        {
            item.materials = materialsUI;
        });
        
        uiBackground.Init(transform, new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT / 2f));
        tileUIText.Init(transform, new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT));
        tooltipHolder.Init(transform, new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT));
        tileInfographics.Init(transform, Vector3.zero);
        uiDiscoveryPoint.Init(transform, new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT / 2f), item =>
        {
            item.materials = materialsUI;
            item.color = Color.white;
        });
        // Fixed sprite at 80% alpha with defaultMaterial. The icon is therefore unaffected by
        // SetMaterial's UI swap.
        uiScannedIcon.Init(transform, new Vector3(TILE_WIDTH / 2f, TILE_HEIGHT / 2f), item =>
        {
            item.materials = defaultMaterial;
            item.color = new Color(1,1,1, .8f);
            item.sprite = scannedTileSpriteIcon;
        });
        uiTutorial.Init(transform, new Vector3(0f, 0f), item =>
        {
            item.materials = materialsUI;
            item.color = Color.white;
        });
        // Drawn on the "Top" sorting layer so the tutorial frame shows above every grid sorting
        // order.
        uiTutorialFrame.Init(transform, new Vector3(0f, 0f), item =>
        {
            item.materials = materialsUI;
            item.color = new Color32(255, 255, 255, 200);
            item.sprite = tutorialFrame;
            item.sortingLayerName = "Top";
            item.sortingOrder = 1;
        });
        
        // Passes the tile's terrain and shadow state, read at setup, to the preview. Its orders
        // match a real building so the ghost overlaps neighbours in the same way.
        buildingDisplayPreview.Init(transform, Vector3.zero, item =>
        {
            item.Init(Location, ELayerType.Surface, TerrainType, IsInShadow, OnBuildingChange);
            item.UpdateOrder(sortingOrder_Negative, sortingOrder_Positive, sortingZ);
        });
    }
    
    /// <summary>
    /// Appends a new container. SetExtraRenderers calls this only when its index equals the current
    /// count, so index i always maps to container i.
    /// </summary>
    private void InitExtraRendererLPC()
    {
        LevelPoolContainer<FrameAnimation> lpc = new LevelPoolContainer<FrameAnimation>("TileTop");
        lpc.Init(transform, Vector3.zero, item =>
        {
            item.SpriteRenderer.materials = materialsTerrain;
            item.SpriteRenderer.enabled = true;
            item.SpriteRenderer.color = Color.white;
        });
        extraRenderers.Add(lpc);
    }
    
    /// <summary>
    /// Pairs sprite set i with extraRenderers[i], looping to the larger of the two counts. Surplus
    /// containers are turned off and missing ones are created. Example: 3 containers and 1 set
    /// leaves container 0 playing and turns off containers 1 and 2. A set with no sprites for this
    /// mask also turns its container off. Called with no sets, it turns every container off.
    /// </summary>
    private void SetExtraRenderers(bool[,] mask, params TerrainSpritesSet[] spritesSets)
    {
        for (int i = 0; i < Mathf.Max(spritesSets.Length, extraRenderers.Count); i++)
        {
            if (i >= spritesSets.Length)
            {
                extraRenderers[i].Activate(false);
            }
            else
            {
                if (i >= extraRenderers.Count)
                    InitExtraRendererLPC();
                
                TerrainSpritesSet spritesSet = spritesSets[i];
                FrameAnimation frameAnimation = extraRenderers[i].Item;
                
                // The sprite set chooses the positive or negative base order and adds its own
                // delta to it.
                frameAnimation.SpriteRenderer.sortingOrder = spritesSet.deltaSortingOrder + (spritesSet.positiveSortingOrder ? sortingOrder_Positive : sortingOrder_Negative);
                // Each later set sits 0.01 lower in z: i = 2 gives sortingZ + 0.30.
                frameAnimation.transform.localPosition     = new Vector3(frameAnimation.transform.localPosition.x, frameAnimation.transform.localPosition.y, sortingZ + .32f - .01f * i);

                Sprite[] sprites = spritesSets[i].GetSprites(Location, mask).sprites;
                if(sprites != null && sprites.Length > 0)
                    frameAnimation.PlayLoop(sprites, spritesSets[i].animationSpeed, Location.OffsetXY());
                else
                    extraRenderers[i].Activate(false);
            }
        }
    }

    #endregion

    #region Building Display

    /// <summary>
    /// Adds the container for one layer. Dictionary.Add throws on an existing key, which is why
    /// only GetBuildingDisplay calls this, after its ContainsKey check. The setup hands the display
    /// the tile's terrain and shadow state and routes building changes to OnBuildingChange.
    /// </summary>
    private void InitBuildingLPC(ELayerType layerType)
    {
        LevelPoolContainer<BuildingDisplay> lpc = new LevelPoolContainer<BuildingDisplay>("BuildDisplay");
        lpc.Init(transform, Vector3.zero, item =>
        {
            item.Init(Location, layerType, TerrainType, IsInShadow, OnBuildingChange);
        });
        buildingDisplays.Add(layerType, lpc);
    }
    
    /// <summary>
    /// Returns the layer's display, or null when none is active and spawnDisplayIfNeeded is false.
    /// A lookup with false still creates the empty container. With true, an empty display is
    /// activated; this is how Build, selection and previews obtain a display to fill.
    /// </summary>
    public BuildingDisplay GetBuildingDisplay(ELayerType layerType, bool spawnDisplayIfNeeded = false)
    {
        if (!buildingDisplays.ContainsKey(layerType))
            InitBuildingLPC(layerType);

        if (buildingDisplays[layerType].HasItem)
        {
            return buildingDisplays[layerType].Item;
        }
        else if (spawnDisplayIfNeeded)
        {
            buildingDisplays[layerType].Activate(true);
            return buildingDisplays[layerType].Item;
        }

        return null;
    }
    
    /// <summary>
    /// Returns at most one building per layer, in dictionary order. Empty displays are skipped.
    /// </summary>
    public List<Building> GetBuildings()
    {
        List<Building> buildings = new List<Building>();
        foreach (KeyValuePair<ELayerType, LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                buildings.Add(kvp.Value.Item.Building);
        }
        return buildings;
    }
    
    /// <summary>
    /// Returns the first building of the given type on any layer, or null.
    /// </summary>
    public Building GetBuilding(EBuildingType buildingType)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem && kvp.Value.Item.HasBuilding && kvp.Value.Item.Building.BuildingInfo.type == buildingType)
                return kvp.Value.Item.Building;
        }
        return null;
    }
    
    /// <summary>
    /// Same search, matching any of the listed types.
    /// </summary>
    public Building GetBuilding(params EBuildingType[] buildingTypes)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem && kvp.Value.Item.HasBuilding && buildingTypes.Contains(kvp.Value.Item.Building.BuildingInfo.type))
                return kvp.Value.Item.Building;
        }
        return null;
    }

    /// <summary>
    /// Checks one layer without creating its container, unlike GetBuildingDisplay.
    /// </summary>
    public bool HasBuilding(ELayerType layerType)
    {
        return buildingDisplays.ContainsKey(layerType) && buildingDisplays[layerType].HasItem &&
               buildingDisplays[layerType].Item.HasBuilding;
    }
    
    public bool HasBuilding()
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Reports the first layer holding a building. When the result is false, layerType is Surface,
    /// so callers must check the return value.
    /// </summary>
    public bool HasBuilding(out ELayerType layerType)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
            {
                layerType = kvp.Key;
                return true;
            }
        }
        layerType = ELayerType.Surface;
        return false;
    }
    
    /// <summary>
    /// Asking for Tunnel matches any passable building, not only tunnels. With enabled true,
    /// disabled buildings are skipped; by default they count.
    /// </summary>
    public bool HasBuilding(EBuildingType buildingType, bool enabled = false)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
            {
                if (kvp.Value.Item.Building.BuildingInfo.type == buildingType || 
                    (buildingType == EBuildingType.Tunnel && kvp.Value.Item.Building.IsPassable))
                {
                    if (!enabled || !kvp.Value.Item.Building.IsDisabled)
                        return true;
                }
            }
        }
            
        return false;
    }

    /// <summary>
    /// True if any listed type is present, with the same Tunnel and enabled rules as the
    /// single-type overload.
    /// </summary>
    public bool HasBuilding(EBuildingType[] buildingTypes, bool enabled = false)
    {
        for (int i = 0; i < buildingTypes.Length; i++)
        {
            foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
            {
                if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                {
                    if (kvp.Value.Item.Building.BuildingInfo.type == buildingTypes[i] || 
                        (buildingTypes[i] == EBuildingType.Tunnel && kvp.Value.Item.Building.IsPassable))
                    {
                        if (!enabled || !kvp.Value.Item.Building.IsDisabled)
                            return true;
                    }
                }
            }
        }
            
        return false;
    }
    
    /// <summary>
    /// Looks only at the given layer's entry and stops after it. Passability counts for Tunnel, and
    /// disabled buildings still count here.
    /// </summary>
    public bool HasBuilding(ELayerType layer, EBuildingType buildingType)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Key == layer)
            {
                if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                {
                    if (kvp.Value.Item.Building.BuildingInfo.type == buildingType ||
                        (buildingType == EBuildingType.Tunnel && kvp.Value.Item.Building.IsPassable))
                    {
                        return true;
                    }
                }
                break;
            }
        }
            
        return false;
    }

    /// <summary>
    /// Scans the tiles that GetCrossTiles returns for this location, reading their buildingDisplays
    /// directly, with the same Tunnel and enabled rules.
    /// </summary>
    public bool HasBuildingNeighbor(EBuildingType buildingType, bool enabled)
    {
        foreach (Tile tile in GameManager.Instance.CurrentLevel.GetCrossTiles(Location))
        {
            foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in tile.buildingDisplays)
            {
                if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                {
                    if (kvp.Value.Item.Building.BuildingInfo.type == buildingType || 
                        (buildingType == EBuildingType.Tunnel && kvp.Value.Item.Building.IsPassable))
                    {
                        if (!enabled || !kvp.Value.Item.Building.IsDisabled)
                            return true;
                    }
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// True if any building on any layer has any of the listed modules.
    /// </summary>
    public bool HasModule(params EModuleType[] moduleTypes)
    {
        for (int i = 0; i < moduleTypes.Length; i++)
        {
            foreach (KeyValuePair<ELayerType, LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
            {
                if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding && kvp.Value.Item.Building.HasModule(moduleTypes[i]))
                    return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Reports the first penalty found on a building whose PlayerEnabledModifier is nonzero.
    /// Displays after the first such match are not examined.
    /// </summary>
    public bool HasBuildingPenalty(out Building.EPenalty firstPenalty)
    {
        firstPenalty = Building.EPenalty.None;
        foreach (LevelPoolContainer<BuildingDisplay> lpc in buildingDisplays.Values)
        {
            if (lpc.HasItem)
            {
                Building.EPenalty penalty = lpc.Item.Building.GetPenalty();
                if (penalty != Building.EPenalty.None &&  lpc.Item.Building.PlayerEnabledModifier != 0)
                {
                    firstPenalty = penalty;
                    break;
                }
            }
        }

        return firstPenalty != Building.EPenalty.None;
    }

    /// <summary>
    /// Water is free when the tile is Water or has a fully enabled WaterRefresher, and no enabled
    /// dry-water-source building stands on it. ignoreBuildings drops both building checks. Example:
    /// a Water tile with an enabled dry source returns false, but true with ignoreBuildings.
    /// </summary>
    public bool HasFreeWater(bool ignoreBuildings = false)
    {
        bool hasDryWaterSource = false;
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding && kvp.Value.Item.Building.BuildingInfo.dryWaterSource && !kvp.Value.Item.Building.IsDisabled)
            {
                hasDryWaterSource = true;
                break;
            }
        }
        return (TerrainType == ETerrainType.Water || (!ignoreBuildings && HasBuilding(EBuildingType.WaterRefresher) && GetBuilding(EBuildingType.WaterRefresher).IsFullyEnabled)) && (ignoreBuildings || !hasDryWaterSource);
    }

    #endregion

    /// <summary>
    /// Called by a BuildingDisplay whenever its building changes.
    /// </summary>
    private void OnBuildingChange(Building building)
    {
        #region Moisturiser

        // A moisturising building that is fully enabled may turn Ground into Soil; otherwise the
        // tile may dry back to Ground. Both go through SetTerrain without forcing, so neighbours
        // are recalculated too.
        if (building.BuildingInfo.moistureGround)
        {
            if (building.IsFullyEnabled)
            {
                if (TryMoisturizeTerrain(false))
                    SetTerrain(ETerrainType.Soil, false, true, true);
            }
            else if (TryDryTerrain())
                SetTerrain(ETerrainType.Ground, false, true, true);
        }

        #endregion

        // Refreshes the radius overlay so a selected tile reflects the changed building.
        if (isSelected)
            TryDisplayEffectRadius(GameManager.Instance.CurrentLevel);

        // In winter, anti-sub-ice buildings decide whether surface water freezes. The same terrain
        // is re-applied, skipping the triggering building so it is not sent OnTerrainChange from
        // inside its own change.
        if (GameManager.Instance.CurrentLevel.WinterIsActive && Config.ANTI_SUBICE_BUILDINGS.Contains(building.BuildingInfo.type))
            SetTerrain(TerrainType, true, true, true, ETerraformAnim.None, new[] { building });

        // Area-effect and terraforming buildings alter how neighbours look, so those neighbours
        // are redrawn.
        if (building.HasAreaEffect || building.BuildingInfo.isTerraforming)
            RefreshNeighbors();
    }

    /// <summary>
    /// Redraws the terrain of each tile returned by GetNeighborsXY for this location.
    /// </summary>
    private void RefreshNeighbors()
    {
        foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
            GameManager.Instance.CurrentLevel.GetTile(location).RefreshDisplayTerrain();
    }
    
    /// <summary>
    /// A ResearchCamp needs an anomaly on a cross neighbour. Any other type needs a constructed
    /// building of a supporting type whose area effect covers this location.
    /// </summary>
    private bool HasAreaNeighborSupport(EBuildingType buildingType)
    {
        Level currentLevel = GameManager.Instance.CurrentLevel;
        
        if (buildingType == EBuildingType.ResearchCamp)
            return currentLevel.GetCrossTiles(Location).Any(t => t.HasAnomaly());
        
        foreach (BuildingInfo buildingInfo in DataManager.Instance.BuildingInfos)
        {
            if (buildingInfo.IsSupportingAreaNeighbor(buildingType))
            {
                foreach (Building building in GameManager.Instance.PlayData.GetBuildings(buildingInfo.type, 1))
                {
                    if (building.IsConstructed && building.IsInAreaEffect(Location))
                        return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Shows the tile's infographic for the chosen layer, using the first relevant building found.
    /// Layers other than Energy, Water and People hide it.
    /// </summary>
    public void OnLayerChange(ELayerType newLayer)
    {
        switch (newLayer)
        {
            case ELayerType.Energy:
                List<Building> buildings = GetBuildings();
                // Total consumption of every wire-using building on the tile. Example: two such
                // buildings using 3 and 2 give 5.
                int energyConsumed = 0;
                foreach (Building building in buildings)
                {
                    if (building.BuildingInfo.IsWireRequired)
                        energyConsumed += building.EnergyConsumption(false);
                }
                foreach (Building building in buildings)
                {
                    if(building.BuildingInfo.IsWireRequired || building.BuildingInfo.IsBase)
                    {
                        // Base and ElevatorBottom show no role. An energy producer shows
                        // Production, a consumer Consumption, and anything else that needs a wire
                        // shows Presence.
                        EProductionType productionType = building.BuildingInfo.IsBase || building.BuildingInfo.type == EBuildingType.ElevatorBottom ? 
                            EProductionType.None : building.BuildingInfo.IsProducing(EResourceType.Energy) ? 
                                EProductionType.Production : building.BuildingInfo.energyConsumption > 0 ? 
                                    EProductionType.Consumption : EProductionType.Presence;
                        // A producer shows its own energy production; any other building shows the
                        // tile's total. The last argument is true when neither wire penalty is
                        // present.
                        tileInfographics.Item.Show(newLayer, productionType, building.BuildingInfo.IsProducing(EResourceType.Energy) ? 
                                                       building.GetProduction(EResourceType.Energy) : energyConsumed, 
                                                   !building.HasPenalty(Building.EPenalty.NoWires, Building.EPenalty.NoStrongWires));
                        // The return keeps the infographic on; the Activate(false) below runs only
                        // when no building qualified.
                        return;
                    }
                }
                tileInfographics.Activate(false);
                break;
            case ELayerType.Water:
                List<Building> buildings2 = GetBuildings();
                int waterConsumed = 0;
                foreach (Building building in buildings2)
                {
                    if (building.BuildingInfo.IsPipeRequired)
                        waterConsumed += building.WaterConsumption(false);
                }
                foreach (Building building in buildings2)
                {
                    if(building.BuildingInfo.IsPipeRequired || building.BuildingInfo.IsBase)
                    {
                        // Same role choice for water: producers, consumers, or pipe presence.
                        EProductionType productionType = building.BuildingInfo.IsBase || building.BuildingInfo.type == EBuildingType.ElevatorBottom ? 
                            EProductionType.None : building.BuildingInfo.IsProducing(EResourceType.Water) ? 
                                EProductionType.Production : building.BuildingInfo.waterConsumption > 0 ? 
                                    EProductionType.Consumption : EProductionType.Presence;
                        tileInfographics.Item.Show(newLayer, productionType, building.BuildingInfo.IsProducing(EResourceType.Water) ? 
                                                       building.GetProduction(EResourceType.Water) : waterConsumed, 
                                                   !building.HasPenalty(Building.EPenalty.NoPipes, Building.EPenalty.NoStrongPipes));
                        return;
                    }
                }
                tileInfographics.Activate(false);
                break;
            case ELayerType.People:
                foreach (Building building in GetBuildings())
                {
                    // People view: worker-using buildings show how many workers they use, and
                    // worker sources show the workers they produce after happiness efficiency.
                    if(building.IsWorkerRequired || building.BuildingInfo.bonusCapacity > 0 || building.BuildingInfo.IsBase || building.BuildingInfo.type == EBuildingType.ElevatorBottom)
                    {
                        EProductionType productionType = building.BuildingInfo.IsBase || building.BuildingInfo.type == EBuildingType.ElevatorBottom ? 
                            EProductionType.None : building.IsWorkerRequired ? EProductionType.Consumption : EProductionType.Production;
                        tileInfographics.Item.Show(newLayer, productionType, building.IsWorkerRequired ? building.WorkersNumber() : 
                                                                                     building.BuildingInfo.GetProduction(EResourceType.Workers, building.EnabledModifier,building.GetHappinessEfficiencyBonus()),
                                                   !building.HasPenalty(Building.EPenalty.NoPassage));
                        return;
                    }
                }
                tileInfographics.Activate(false);
                break;
            default:
                tileInfographics.Activate(false);
                break;
        }
    }

    /// <summary>
    /// Passed to BuildingDisplay.Build as its animation callback, so building changes play the
    /// terraform puff.
    /// </summary>
    private void OnBuildingChangeAnimation()
    {
        PlayTerraformAnimation();
    }

    #region Materials

    /// <summary>
    /// Constructed buildings of a highlighted type get highlight materials. Unconstructed ones of
    /// those types keep their current materials. Every other building gets the plain set, and its
    /// decoration is highlighted only when the building is passable and Tunnel is among the
    /// highlighted types.
    /// </summary>
    public void UpdateBuildingsMaterial(Material[] material, Material[] highlightMaterial, List<EBuildingType> highlightBuildingTypes, bool includeNewBuildings)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
            {
                if (highlightBuildingTypes.Contains(kvp.Value.Item.Building.BuildingInfo.type))
                {
                    if (kvp.Value.Item.Building.IsConstructed)
                        kvp.Value.Item.SetMaterial(highlightMaterial, true, true);
                }
                else
                {
                    kvp.Value.Item.UpdateMaterial(material);
                    if (kvp.Value.Item.decorationBuildingDisplay.HasItem)
                        kvp.Value.Item.decorationBuildingDisplay.Item.SetMaterial(kvp.Value.Item.Building.BuildingInfo.isPassable && highlightBuildingTypes.Contains(EBuildingType.Tunnel) ? highlightMaterial : material, true, true);
                }
            }
        }
        
        // Also recolours active displays that hold no building, such as hover ghosts.
        if(includeNewBuildings)
        {
            foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
            {
                if (kvp.Value.HasItem && !kvp.Value.Item.HasBuilding)
                    kvp.Value.Item.SetMaterial(material, true, true);
            }
        }
    }
    
    /// <summary>
    /// Same scheme keyed by layer. Here empty displays fall into the plain branch too.
    /// </summary>
    public void UpdateBuildingsMaterial(Material[] material, Material[] highlightMaterial, List<ELayerType> highlightBuildingLayers, bool includeNewBuildings)
    {
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
            {
                if (kvp.Value.Item.HasBuilding && highlightBuildingLayers.Contains(kvp.Key))
                {
                    if (kvp.Value.Item.Building.IsConstructed)
                        kvp.Value.Item.SetMaterial(highlightMaterial, true, true);
                }
                else
                {
                    kvp.Value.Item.UpdateMaterial(material);
                    if (kvp.Value.Item.decorationBuildingDisplay.HasItem)
                        kvp.Value.Item.decorationBuildingDisplay.Item.SetMaterial(material, true, true);
                }
            }
        }
        
        if(includeNewBuildings)
        {
            foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
            {
                if (kvp.Value.HasItem && !kvp.Value.Item.HasBuilding)
                    kvp.Value.Item.SetMaterial(material, true, true);
            }
        }
    }

    /// <summary>
    /// Stores the materials so items set up later use them, then updates every renderer that is
    /// currently active. The UI part covers only uiRenderer and uiRenderer2.
    /// </summary>
    public void SetMaterial(Material[] material, bool includeTerrain, bool includeUI)
    {
        if (includeTerrain)
        {
            materialsTerrain                                            = material;
            terrainRenderer.materials                                   = material;
            if(topFrameAnimation.HasItem)
                topFrameAnimation.Item.SpriteRenderer.materials         = material;
            if(bigShadowRenderer.HasItem)
                bigShadowRenderer.Item.materials = material;
            if(bottomFrameAnimation.HasItem)
                bottomFrameAnimation.Item.SpriteRenderer.materials      = material;
            if(bottomResourceFrameAnimation.HasItem)
                bottomResourceFrameAnimation.Item.SpriteRenderer.materials = material;
            foreach (LevelPoolContainer<FrameAnimation> lpc in extraRenderers)
            {
                if(lpc.HasItem)
                    lpc.Item.SpriteRenderer.materials = material;
            }

            for (int i = 0; i < 4; i++)
            {
                if (topPuzzleParts[i].HasItem)
                    topPuzzleParts[i].Item.materials = material;
            }
            
            if(anomalyPI.HasItem)
                anomalyPI.Item.SetMaterial(material);
        }

        if (includeUI)
        {
            materialsUI                                                 = material;
            if(uiRenderer.HasItem)
                uiRenderer.Item.materials                                   = material;    
            if(uiRenderer2.HasItem)
                uiRenderer2.Item.materials                                  = material; 
        }
    }

    #endregion

    #region Terrain Effect Logic
    
    /// <summary>
    /// Decides whether Soil should turn to Ground without changing anything; callers apply the
    /// change through SetTerrain. A customTerrainType other than None stands in for TerrainType, so
    /// previews can test a terrain not yet applied. Soil dries when forced, when no water is around
    /// (ignoring ignoreWaterTile), or when a working factory is adjacent.
    /// </summary>
    public bool TryDryTerrain(Tile ignoreWaterTile = null, bool forceFactoryDry = false, ETerrainType customTerrainType = ETerrainType.None)
    {
        if ((customTerrainType == ETerrainType.None && TerrainType == ETerrainType.Soil) || (customTerrainType != ETerrainType.None && customTerrainType == ETerrainType.Soil))
        {
            if (forceFactoryDry || (!HasWaterAround(false, ignoreWaterTile) || HasFactoryAround(null)))
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Ground becomes Soil only when no working factory is adjacent (ignoring the tile of
    /// ignoreFactoryBuilding) and there is water around or hasWaterByDefaullt is set.
    /// customTerrainType works as in TryDryTerrain.
    /// </summary>
    public bool TryMoisturizeTerrain(bool ignoreWaterBuilding, Building ignoreFactoryBuilding = null, bool hasWaterByDefaullt = false, ETerrainType customTerrainType = ETerrainType.None)
    {
        if ((customTerrainType == ETerrainType.None && TerrainType == ETerrainType.Ground) || (customTerrainType != ETerrainType.None && customTerrainType == ETerrainType.Ground))
        {
            if (!HasFactoryAround(ignoreFactoryBuilding) && (HasWaterAround(ignoreWaterBuilding) || hasWaterByDefaullt))
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Checks neighbours from GetNeighborsXY, skipping missing tiles and the tile holding
    /// ignoreBuilding. A factory counts unless it is disabled or has a NoiseFilter module.
    /// </summary>
    public bool HasFactoryAround(Building ignoreBuilding = null)
    {
        foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if(tile == null) continue;
            
            if (ignoreBuilding != null && ignoreBuilding.Location == tile.Location)
                continue;
            
            if (tile.HasBuilding(FactoryTypes))
            {
                Building building = tile.GetBuilding(EBuildingType.Factory, EBuildingType.FactoryGlass, EBuildingType.FactoryElectronics);
                if(!building.IsDisabled && !building.HasModule(EModuleType.NoiseFilter))
                    return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// A fully enabled moisturising building on this tile counts as water unless this tile is the
    /// one to ignore; TryDemolish passes this tile so the building being removed stops counting.
    /// Then any neighbour, other than ignoreTile, with free water counts.
    /// </summary>
    public bool HasWaterAround(bool ignoreWaterBuilding, Tile ignoreTile = null)
    {
        List<Location> locations = Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension);
        
        if (ignoreTile == null || ignoreTile.Location != Location)
        {
            foreach (Building building in GetBuildings())
            {
                if (building.BuildingInfo.moistureGround && building.IsFullyEnabled)
                    return true;
            }
        }
        
        foreach (Location location in locations)
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if(tile == null) continue;

            if (ignoreTile != null && ignoreTile.Location == tile.Location)
                continue;

            if (tile.HasFreeWater(ignoreWaterBuilding))
                return true;
        }

        return false;
    }
    
    #region Preview Generation Functions
    /// <summary>
    /// Previews drying on each neighbour and records the affected ones for OnPointerExit to
    /// restore.
    /// </summary>
    private void DisplayDryWaterAreaPreview(Tile ignoreWaterDry, bool forceFactoryDry)
    {
        foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (tile != null && tile.DisplayDryWaterPreview(ignoreWaterDry, forceFactoryDry))
                linkedHoverTiles.Add(tile);
        }
    }

    /// <summary>
    /// Builds a map from the terraform output grid, whose rows are y and columns x. Example: start
    /// (4,6) with a 2×3 array covers x 4..6 and y 6..7. A neighbour inside the area is tested as
    /// its future terrain; others use their current terrain.
    /// </summary>
    public void DisplayDryWaterAreaPreview(Tile ignoreWaterDry, bool forceFactoryDry, Location startingTerraformingLocation, ETerrainType[,] terraformingOutputTerrains)
    {
        Dictionary<Location, ETerrainType> terrainOverrides = new();
        for (int y = 0; y < terraformingOutputTerrains.GetLength(0); y++)
        {
            for (int x = 0; x < terraformingOutputTerrains.GetLength(1); x++)
            {
                terrainOverrides.Add(startingTerraformingLocation + new Location(x, y, 0), terraformingOutputTerrains[y, x]);
            }
        }

        foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (tile != null && tile.DisplayDryWaterPreview(ignoreWaterDry, forceFactoryDry, terrainOverrides.ContainsKey(tile.Location) ? terrainOverrides[tile.Location] : ETerrainType.None))
                linkedHoverTiles.Add(tile);
        }
    }

    /// <summary>
    /// If the tile would dry, a Farm on it is shown in its preview state and the terrain is drawn
    /// as Ground without changing TerrainType.
    /// </summary>
    private bool DisplayDryWaterPreview(Tile ignoreWaterDry, bool forceFactoryDry, ETerrainType customTerrainType = ETerrainType.None)
    {
        if (TryDryTerrain(ignoreWaterDry, forceFactoryDry, customTerrainType))
        {
            if (HasBuilding(EBuildingType.Farm))
                GetBuildingDisplay(ELayerType.Surface, true).ShowDisplay(GetBuildingDisplay(ELayerType.Surface, true).Building.BuildingInfo, GetBuildingDisplay(ELayerType.Surface, true).Building.IsConstructed, 1, 0, true);
            DisplayTerrain(ETerrainType.Ground);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Previews moisturising on neighbours, optionally ignoring water buildings or one factory.
    /// </summary>
    private void DisplayMoisturizeAreaPreview(bool ignoreWaterBuilding, Building ignoreFactoryBuilding)
    {
        foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (tile != null && tile.DisplayMoisturizePreview(ignoreWaterBuilding, ignoreFactoryBuilding))
                linkedHoverTiles.Add(tile);
        }
    }
    
    /// <summary>
    /// Like the dry preview with overrides, but the neighbours come from aroundTile and water is
    /// assumed present, so only terrain and factories decide.
    /// </summary>
    public void DisplayMoisturizeAreaPreview(Tile aroundTile, Location startingTerraformingLocation, ETerrainType[,] terraformingOutputTerrains)
    {
        Dictionary<Location, ETerrainType> terrainOverrides = new();
        for (int y = 0; y < terraformingOutputTerrains.GetLength(0); y++)
        {
            for (int x = 0; x < terraformingOutputTerrains.GetLength(1); x++)
            {
                terrainOverrides.Add(startingTerraformingLocation + new Location(x, y, 0), terraformingOutputTerrains[y, x]);
            }
        }
        
        foreach (Location location in aroundTile.Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (tile != null && tile.DisplayMoisturizePreview(false, null, true, terrainOverrides.ContainsKey(tile.Location) ? terrainOverrides[tile.Location] : ETerrainType.None))
                linkedHoverTiles.Add(tile);
        }
    }
    
    private void DisplayMoisturizeAreaPreview(Tile aroundTile)
    {
        foreach (Location location in aroundTile.Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
        {
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
            if (tile != null && tile.DisplayMoisturizePreview(false, null, true))
                linkedHoverTiles.Add(tile);
        }
    }

    /// <summary>
    /// Draws Soil in preview mode (marking the tile dirty) when moisturising would succeed.
    /// </summary>
    private bool DisplayMoisturizePreview(bool ignoreWaterBuilding, Building ignoreFactoryBuilding, bool hasWaterByDefault = false, ETerrainType customTerrainType = ETerrainType.None)
    {
        if (TryMoisturizeTerrain(ignoreWaterBuilding, ignoreFactoryBuilding, hasWaterByDefault, customTerrainType))
        {
            DisplayTerrain(ETerrainType.Soil, true);
            return true;
        }
        return false;
    }

    #endregion
    
    #endregion
    
    #region Building & Demolish Logic

    /// <summary>
    /// Same selection as IsDemolishSelectable, but a storm blocks it unless Config allows building
    /// during dust storms.
    /// </summary>
    private bool IsDemolishPossible(ELayerType layer, bool checkAnomaly, out ELayerType demolishLayer, out EBuildError errorType)
    {
        bool demolishSelectable = IsDemolishSelectable(layer, checkAnomaly, out demolishLayer);
        errorType = EBuildError.None;
        if (demolishSelectable && IsInStorm && !Config.ALLOW_BUILD_DURING_DUST_STORM)
        {
            errorType = EBuildError.InStormArea;
            return false;
        }

        return demolishSelectable;
    }
    
    /// <summary>
    /// A building on the requested layer is demolishable unless it is Base or Base2. On an empty
    /// Surface the choice falls back to Utility, then Energy, then, when checkAnomaly is set, an
    /// open anomaly. demolishLayer reports which layer was chosen.
    /// </summary>
    private bool IsDemolishSelectable(ELayerType layer, bool checkAnomaly, out ELayerType demolishLayer)
    {
        demolishLayer = layer;
        if (HasBuilding(layer) && !HasBuilding(layer, EBuildingType.Base) && !HasBuilding(layer, EBuildingType.Base2))
            return true;
        
        
        if (layer == ELayerType.Surface && !HasBuilding(ELayerType.Surface))
        {
            if (HasBuilding(ELayerType.Utility))
            {
                demolishLayer = ELayerType.Utility;
                return true;
            }
            if (HasBuilding(ELayerType.Energy))
            {
                demolishLayer = ELayerType.Energy;
                return true;
            }
        }
        
        if (checkAnomaly && layer == ELayerType.Surface && HasAnomaly())
        {
            demolishLayer = ELayerType.Anomaly;
            return true; 
        }

        return false;
    }

    /// <summary>
    /// Demolishes the chosen layer, or closes the anomaly, then redraws this tile and its
    /// neighbours. additionalBuilding stops the elevator pair from bouncing back, and
    /// additionalLayer limits the cascade below to one level.
    /// </summary>
    public bool TryDemolish(ELayerType layer, Level level, bool additionalLayer = false, bool additionalBuilding = false)
    {
        if (IsDemolishPossible(layer, true, out ELayerType demolishLayer, out EBuildError buildError))
        {
            if (demolishLayer == ELayerType.Anomaly)
            {
                SetAnomalyState(EAnomalyState.Closed, true);
            }
            else
            {
                BuildingDisplay buildingDisplay = GetBuildingDisplay(demolishLayer, false);
                if (buildingDisplay)
                {
                    EBuildingType demolishedType = buildingDisplay.Building.BuildingInfo.type;
                    if (!additionalBuilding)
                    {
                        // Elevators come in pairs: removing a top also removes the bottom on the
                        // tile underneath, and the reverse. The partner call passes
                        // additionalBuilding so it does not recurse back.
                        if (buildingDisplay.Building.BuildingInfo.type == EBuildingType.ElevatorTop)
                            level.GetTile(Location.GetNeighbor(EDirection.Under)).TryDemolish(layer, level, additionalLayer, true);
                        else if (buildingDisplay.Building.BuildingInfo.type == EBuildingType.ElevatorBottom)
                            level.GetTile(Location.GetNeighbor(EDirection.Above)).TryDemolish(layer, level, additionalLayer, true);
                    }
                    
                    // Read before deconstruction, because the callback below runs after the
                    // building is gone.
                    bool moistureGround = buildingDisplay.Building.BuildingInfo.moistureGround;
                    bool updateNeighbors = buildingDisplay.Building.BuildingInfo.IsDisplayDependsOnNeighbors(Location.z);

                    if (buildingDisplay.Building.BuildingInfo.layerType == ELayerType.Surface)
                        GameManager.Instance.SoftShake();
                    
                    BuildingInfo demolishedBuilding = buildingDisplay.Building.BuildingInfo;
                    BuildingInfo tunnelInfo = DataManager.Instance.GetBuildingInfo(EBuildingType.Tunnel);
                    // A passable building other than Tunnel or an elevator leaves a Tunnel behind,
                    // provided a tunnel can be built on this terrain.
                    bool canTunnelStay = demolishedBuilding.isPassable 
                                         && demolishedBuilding.type != EBuildingType.Tunnel 
                                         && !demolishedBuilding.type.IsElevator() 
                                         && tunnelInfo.IsBuildPossible(this, TerrainType, false);
                    
                    if (buildingDisplay.Building.BuildingInfo.type == EBuildingType.WaterPipe || buildingDisplay.Building.BuildingInfo.type == EBuildingType.WaterPipeStrong)
                        HelperTools.Set(ESteamAchievement.DemolishWaterPipe, 1);
                    
                    buildingDisplay.Deconstruct(true, canTunnelStay, false, false, delegate
                    {
                        // Removing a moisturiser may dry the soil. Otherwise the ambient sound is
                        // refreshed, because an empty surface plays terrain sound again.
                        if (moistureGround && TryDryTerrain(this))
                            SetTerrain(ETerrainType.Ground, false, true, true);
                        else
                            UpdateSounds();
                        
                        if (updateNeighbors)
                        {
                            foreach (Tile tile in level.GetCrossTiles(Location))
                            {
                                BuildingDisplay display = tile.GetBuildingDisplay(demolishLayer, false);
                                if (display != null)
                                    display.UpdateDisplay();
                            }
                        }
                        
                        if (buildingDisplays.ContainsKey(layer))
                            buildingDisplays[layer].Activate(false);
                        
                        // Rebuilds the tunnel without consuming resources.
                        if(canTunnelStay)
                            Build(tunnelInfo, false, true);
                    });

                    // Any other layer's building that is no longer buildable once this one is gone
                    // is demolished as well, with additionalLayer so the cascade goes only one
                    // level deep.
                    if (!additionalLayer)
                    {
                        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
                        {
                            if (kvp.Key != demolishLayer && kvp.Value.HasItem && !IsBuildPossible(kvp.Value.Item.Building.BuildingInfo, GameManager.Instance.PlayData.isBaseUpgraded, false, true))
                                TryDemolish(kvp.Key, level, true);
                        }
                    }

                    // Removing an anti-sub-ice building from Water in winter re-applies the
                    // terrain, which can freeze it.
                    if (TerrainType == ETerrainType.Water && Config.ANTI_SUBICE_BUILDINGS.Contains(demolishedType) && GameManager.Instance.CurrentLevel.WinterIsActive)
                        SetTerrain(TerrainType, true, true, true);
                }
            }
            RefreshDisplayTerrain();
            RefreshTopRenderer();
            RefreshNeighbors();
            
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same layer choice as demolishing, without anomalies, to pick the display to copy.
    /// </summary>
    public bool TryDuplicateBuilding(ELayerType layer, out BuildingDisplay buildingDisplay)
    {
        if (IsDemolishSelectable(layer, false, out ELayerType output))
        {
            buildingDisplay = GetBuildingDisplay(output, false);
            return true;
        }
        
        buildingDisplay = null;
        return false;
    }
    
    /// <summary>
    /// Convenience overload that drops the error and warning outputs.
    /// </summary>
    public bool IsBuildPossible(BuildingInfo buildingData, bool hasBase2, bool consumeResources, bool allowDuplicate = false, bool allowRecursion = false, bool checkTutorial = true)
    {
        return IsBuildPossible(buildingData, hasBase2, out EBuildError errorType, out EBuildWarning warningType, consumeResources, allowDuplicate, allowRecursion, checkTutorial);
    }

    /// <summary>
    /// Runs every check in order, and a later failure overwrites an earlier errorType, so the
    /// reported error is the last failing check. Only the tutorial, undiscovered and elevator-pair
    /// checks return at once. Warnings come only from buildingInfo.IsBuildPossible and the Base
    /// access check. The result is true only when errorType ends as None.
    /// </summary>
    public bool IsBuildPossible(BuildingInfo buildingInfo, bool hasBase2, out EBuildError errorType, out EBuildWarning warningType, bool consumeResources, bool allowDuplicate = false, bool allowRecursion = false, bool checkTutorial = true)
    {
        errorType   = EBuildError.None;
        warningType = EBuildWarning.None;

        if (checkTutorial && GameManager.Instance.IsTutorial(out GoalsChecklistUI tutorialWindow))
        {
            if (!tutorialWindow.IsBuildPossible(buildingInfo, Location))
            {
                errorType = EBuildError.TutorialRestriction;
                return false;
            }
        }

        #region Errors

        // Utilities and ElevatorBottom may be built on cells that are not yet open.
        if (buildingInfo.type != EBuildingType.ElevatorBottom && !buildingInfo.type.IsUtility() && !GameManager.Instance.CurrentLevel.GetDiscoveryState(Location).HasFlag(EDiscovery.Open))
        {
            errorType = EBuildError.Undiscovered;
            return false;
        }
        
        buildingInfo.IsBuildPossible(this, TerrainType, ref errorType, ref warningType);
        
        // A Statue needs at least one full deposit layer: with the default 40, a Value of 30
        // fails.
        if (errorType != EBuildError.WrongTerrain && buildingInfo.type == EBuildingType.Statue && Value < DepositLayerValue)
            errorType = EBuildError.LowLevelDeposit;
        
        // Warns about missing mineral access first, and about water only when minerals are
        // reachable.
        if (buildingInfo.type == EBuildingType.Base)
        {
            if (!checkTutorial || !GameManager.Instance.IsTutorial(out GoalsChecklistUI tutorial) || !tutorial.HasBuildRestriction(buildingInfo))
            {
                if (!NetworkBuilder.HasTerrainAccesible(ETerrainType.Mineral, Location, GameManager.Instance.CurrentLevel, buildingInfo.allowedConstructionTerrain.ToArray()))
                    warningType = EBuildWarning.NoMineralAccess;
                else if (!NetworkBuilder.HasTerrainAccesible(ETerrainType.Water, Location, GameManager.Instance.CurrentLevel, buildingInfo.allowedConstructionTerrain.ToArray()))
                    warningType = EBuildWarning.NoWaterAccess;
            }
        }

        bool upgradedBuildingExists = false;
        // For an upgrade, at least one listed base building must be present, at or above its
        // minimum level. The break leaves only the inner loop, so another building on the tile can
        // still set NotEnoughUpgradeLevel.
        if (buildingInfo.IsBuildingUpgrade)
        {
            foreach (Building building in GetBuildings())
            {
                foreach (BuildingInfo.UpgradedBuilding ub in buildingInfo.upgradedBuildings)
                {
                    if (ub.buildingType == building.BuildingInfo.type)
                    {
                        upgradedBuildingExists = true;
                            
                        if (building.Level >= ub.minimumUpgradedBuildingLevel)
                            break;
                        else
                            errorType = EBuildError.NotEnoughUpgradeLevel;
                    }
                }
            }
            // IsUpgrade means upgrade-only with nothing to upgrade. CanUpgrade means the layer is
            // taken by something this could not upgrade.
            if (!upgradedBuildingExists && buildingInfo.upgradedBuildingsOnly)
                errorType = EBuildError.IsUpgrade;
            else if (!upgradedBuildingExists && !buildingInfo.upgradedBuildingsOnly && HasBuilding(buildingInfo.layerType))
                errorType = EBuildError.CanUpgrade;
        }
        else
        {
            // An occupied layer normally blocks building, with three exceptions: PowerLineStrong
            // over PowerLine, WaterPipeStrong over WaterPipe, and a passable non-tunnel building
            // over a surface Tunnel.
            if (!allowDuplicate && HasBuilding(buildingInfo.layerType))
            {
                if (buildingInfo.type != EBuildingType.PowerLineStrong || GetBuildingDisplay(buildingInfo.layerType, false).Building.BuildingInfo.type != EBuildingType.PowerLine)
                {
                    if (buildingInfo.type != EBuildingType.WaterPipeStrong || GetBuildingDisplay(buildingInfo.layerType, false).Building.BuildingInfo.type != EBuildingType.WaterPipe)
                    {
                        if (!buildingInfo.isPassable || buildingInfo.type == EBuildingType.Tunnel || GetBuildingDisplay(ELayerType.Surface, false).Building.BuildingInfo.type != EBuildingType.Tunnel)
                            errorType = EBuildError.HasBuilding;
                    }
                }
            }
        }

        if (IsInStorm && !Config.ALLOW_BUILD_DURING_DUST_STORM)
            errorType = EBuildError.InStormArea;
        
        // Workers are excluded from the affordability check.
        if (consumeResources && !GameManager.Instance.PlayData.IsEnoughResources(this, buildingInfo, new List<EResourceType> { EResourceType.Workers }))
        {
            errorType = EBuildError.NoResources;
        }

        // Anomalies block non-utility buildings unless the building lists this anomaly type as
        // allowed.
        if (HasAnomaly(out EAnomalyType anomalyType) && !buildingInfo.type.IsUtility() && !buildingInfo.allowedConstructionAnomalies.Contains(anomalyType))
        {
            errorType = EBuildError.HasAnomaly;
        }
        
        if (!buildingInfo.IsProperDepth(Location.z, true, out EBuildError properDepthError))
        {
            errorType = properDepthError;
        }
        
        // When paying for a non-utility build, an elevator directly above or below blocks it. The
        // depth checks keep GetTile within the level.
        if (consumeResources && !buildingInfo.type.IsUtility())
        {
            if ((Location.z < GameManager.Instance.CurrentLevel.Dimension.z-1 && GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Under)).HasBuilding(EBuildingType.ElevatorBottom))
                || (Location.z > 0 && GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Above)).HasBuilding(EBuildingType.ElevatorTop)))
                errorType = EBuildError.ElevatorConstruction;
        }
        
        // Pipes on an elevator top need the WaterSystem module.
        if (buildingInfo.type == EBuildingType.WaterPipeStrong || buildingInfo.type == EBuildingType.WaterPipe)
        {
            if (HasBuilding(EBuildingType.ElevatorTop) && !HasModule(EModuleType.WaterSystem))
                errorType = EBuildError.RequiresWaterSystem;
        }
        
        if (buildingInfo.IsNeghborRequiredToBuild && !HasAreaNeighborSupport(buildingInfo.type))
            errorType = EBuildError.RequiresAreaNeighbor;

        // The elevator pair is checked only if nothing has failed yet. The partner check passes
        // allowRecursion false, so it does not recurse back.
        if (errorType == EBuildError.None & allowRecursion)
        {
            if (buildingInfo.type == EBuildingType.ElevatorTop)
            {
                // A top on the deepest layer has nowhere to go. Otherwise the tile below must
                // accept a bottom, and a failure there copies that tile's error and warning out.
                if (Location.z >= GameManager.Instance.CurrentLevel.Dimension.z-1)
                    errorType = EBuildError.TooDeep;
                else if (!GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Under)).IsBuildPossible(DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorBottom), GameManager.Instance.PlayData.isBaseUpgraded, out errorType, out warningType, false, false, false, true))
                    return false;
            }
            if (buildingInfo.type == EBuildingType.ElevatorBottom)
            {
                // A bottom needs a layer above it, and the tile above must be a Hole that accepts
                // a top.
                if (Location.z == 0)
                    errorType = EBuildError.UndergroundOnly;
                else if (GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Above)).TerrainType != ETerrainType.Hole)
                    errorType = EBuildError.NoHoleAbove;
                else if (!GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Above)).IsBuildPossible(DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorTop), GameManager.Instance.PlayData.isBaseUpgraded, out errorType, out warningType, false, false, false, true))
                    return false;
            }
        }
        
        #endregion
        
        return errorType == EBuildError.None;
    }
    
    /// <summary>
    /// Places a building on its layer's display, then refreshes this tile, the cross neighbours'
    /// displays and the surrounding terrain. IsBuildPossible is not called here.
    /// </summary>
    public void Build(BuildingInfo buildingInfo, bool consumeResources = true, bool allowRecursion = true)
    {
        BuildingDisplay mainBuildingDisplay = GetBuildingDisplay(buildingInfo.layerType, true);
        mainBuildingDisplay.ToggleBuildTooltip(false);
        
        // A Base whose skin has a special animation starts hidden. A landing animation plays, and
        // OnLandingFinished reveals it.
        if (buildingInfo.type == EBuildingType.Base && buildingInfo.GetSkin(0).hasSpecialAnimation)
        {
            mainBuildingDisplay.isLanding = true;
            mainBuildingDisplay.HideDisplay(true);
            Instantiate(GameManager.Instance.landingAnimation).GetComponent<LandingAnimation>().PlayAnimation(Location, OnLandingFinished, buildingInfo.GetSkin(Location.z).deltaPosition); 
        }
        
        mainBuildingDisplay.Build(this, buildingInfo, OnBuildingChangeAnimation, false, consumeResources, Vector2.zero);

        // The Base's decoration, energy and water displays also stay hidden until landing ends.
        if (buildingInfo.type == EBuildingType.Base)
        {
            if (mainBuildingDisplay.decorationBuildingDisplay.HasItem)
            {
                mainBuildingDisplay.decorationBuildingDisplay.Item.isLanding = true;
                mainBuildingDisplay.decorationBuildingDisplay.Item.HideDisplay(false);
            }
            
            BuildingDisplay decoDisplayEnergy = GetBuildingDisplay(ELayerType.Energy, false);
            if (decoDisplayEnergy)
            {
                decoDisplayEnergy.isLanding = true;
                decoDisplayEnergy.HideDisplay(false);
            }
            
            BuildingDisplay decoDisplayWater = GetBuildingDisplay(ELayerType.Water, false);
            if (decoDisplayWater)
            {
                decoDisplayWater.isLanding = true;
                decoDisplayWater.HideDisplay(false);
            }
        }
        
        // Automatically moisture the terrain if the building has moistureGround attribute and there is no factory nearby.
        if (buildingInfo.moistureGround && TryMoisturizeTerrain(false))
            SetTerrain(ETerrainType.Soil, false, true, true);
        
        // Update the order of buildings to highlight them above the others.
        if (highlightBuildingBuildingTypes.Count > 0)
            mainBuildingDisplay.ToggleHighlightOrder(highlightBuildingBuildingTypes);
        
        // Update the sorting layer of buildings to highlight them above the others.
        if (highlightBuildingLayerTypes.Count > 0)
            mainBuildingDisplay.UpdateSortingLayer(highlightBuildingLayerTypes.Contains(buildingInfo.layerType), false);
        
        // Every building except a Base is shown in its current state at once.
        if (buildingInfo.type != EBuildingType.Base)
            mainBuildingDisplay.ShowDisplay(buildingInfo, mainBuildingDisplay.Building.IsConstructed, mainBuildingDisplay.Building.Level, mainBuildingDisplay.Building.EnabledModifier, false);
        
        // Update the neighbors to properly display the new building. This should be made if the building can change neighbors views.
        foreach (Tile tile in GameManager.Instance.CurrentLevel.GetCrossTiles(Location))
        {
            // Only neighbours with a building on the same layer are redrawn, such as lines and
            // pipes whose shape depends on the new piece.
            if(tile.HasBuilding(buildingInfo.layerType))
            {
                BuildingDisplay display = tile.GetBuildingDisplay(buildingInfo.layerType, true);
                display.ShowDisplay(display.Building.BuildingInfo, display.Building.IsConstructed, display.Building.Level, display.Building.EnabledModifier, false);
            }
        }
        
        // Hide highlighting frame
        outlineRenderer.Activate(false);
        // The refreshes run after the building exists, so terrain tops, sorting, sounds and
        // neighbour masks see it.
        RefreshDisplayTerrain();
        RefreshTopRenderer();
        UpdateOrder();
        UpdateSounds();
        RefreshNeighbors();

        // An anti-sub-ice building placed on SubIce re-applies the terrain, which turns it back to
        // Water.
        if(TerrainType == ETerrainType.SubIce && Config.ANTI_SUBICE_BUILDINGS.Contains(buildingInfo.type))
            SetTerrain(TerrainType, true, true, true);
    }
    
    /// <summary>
    /// Restores a saved building together with its penalties. Nothing is validated or paid, and
    /// neighbours are not redrawn.
    /// </summary>
    public void SpawnBuilding(BuildingData buildingData, List<Building.EPenalty> penalties)
    {
        BuildingInfo buildingInfo = DataManager.Instance.GetBuildingInfo(buildingData.type);
        BuildingDisplay mainBuildingDisplay = GetBuildingDisplay(buildingInfo.layerType, true);
        Building building = mainBuildingDisplay.Build(this, buildingData, buildingInfo, OnBuildingChangeAnimation);
        foreach (Building.EPenalty penalty in penalties)
            mainBuildingDisplay.Building.AddPenalty(penalty, false);
        
        // In winter, an enabled anti-sub-ice building re-applies the terrain, skipping itself.
        if (GameManager.Instance.CurrentLevel.WinterIsActive && !mainBuildingDisplay.Building.IsDisabled && Config.ANTI_SUBICE_BUILDINGS.Contains(building.BuildingInfo.type))
            SetTerrain(TerrainType, true, true, true, ETerraformAnim.None, new[] { building });
        
        RefreshDisplayTerrain();
        RefreshTopRenderer();
    }

    #endregion

    #region Displaying

    public void SetBlockHoverActions(bool enable)
    {
        blockHoverActions = enable;
    }
    
    /// <summary>
    /// Ignored while a layer overlay holds the text and this call is not itself a layer overlay.
    /// Example: workersValue 3 shows the workers sprite followed by 3.
    /// </summary>
    public void DisplayWorkers(int workersValue, bool holdDisplay, bool layerHoldDisplay)
    {
        if (this.layerHoldDisplay && !layerHoldDisplay)
            return;
        
        this.layerHoldDisplay = layerHoldDisplay; 
        this.holdDisplay = holdDisplay;
        tileUIText.Item.text =
            string.Format("<size=120%><sprite name=workers></size><space=0.1ew>{0}", workersValue);
        tileUIText.Item.fontSize        = 95;
        tileUIText.Item.color           = Color.white;
        if(layerHoldDisplay) 
            uiBackground.Activate(true);
    }
    
    public void DisplayHappiness(float happinessValue, bool holdDisplay, bool layerHoldDisplay, bool showNormal = true, string population = null)
    {
        if (this.layerHoldDisplay && !layerHoldDisplay)
            return;
        
        this.layerHoldDisplay = layerHoldDisplay; 
        this.holdDisplay = holdDisplay;
        
        string happinessKey;
        // With showNormal false, a value mapped to index 1 is named as if it were 2, so that band
        // shows the next icon instead.
        if (!showNormal && HelperTools.HappinessValueToIndex(happinessValue, false) == 1)
            happinessKey = HelperTools.HappinessValueToName(2f, false);
        else
            happinessKey = HelperTools.HappinessValueToName(happinessValue, false);
        
        // Formatted with one decimal in invariant culture, so 2 shows as 2.0 on every locale.
        tileUIText.Item.text            = string.Format("<sprite name={0}><space=0.1ew>{1}", happinessKey, happinessValue.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        
        // decorating happiness icon when tile is under the boost influence area
        bool doesBaseActive = false;
        foreach (Building building in GetBuildings())
            if (building.BuildingInfo.IsHouse && building.IsConstructed)
            {
                doesBaseActive = true;
                break;
            }
        tileUIText.Item.fontSize        = 95; 
        // Green from 2 upward, red below 0, yellow in between. The colour is faded to 60% when the
        // tile has no constructed house.
        Color color                     = happinessValue >= 2f ? Color.green : (happinessValue < 0f ? Color.red : Color.yellow);
        if (!doesBaseActive)
            color.a                     = 0.6f;
        tileUIText.Item.color           = color; 
        if(layerHoldDisplay) 
            uiBackground.Activate(true);
        
        if (!string.IsNullOrEmpty(population))
        {
            // With happiness turned off, only the population text is shown; otherwise it is added
            // on a smaller second line.
            tileUIText.Item.text = GameManager.Instance.DisableHappiness ? population : tileUIText.Item.text + "\n<size=70%>" + population + "</size>";
        }
    }
    
    public void HideHappiness()
    {
        layerHoldDisplay = false;
        holdDisplay = false;
        HideUIText();
    } 
    
    /// <summary>
    /// Marks the tile as a layer overlay and shows the scanned icon.
    /// </summary>
    public void DisplayScannerLayer()
    {
        if (layerHoldDisplay && !layerHoldDisplay)
            return;
        
        layerHoldDisplay = true;
        holdDisplay = false;
        uiScannedIcon.Activate(true);
    }
    
    public void HideScannerLayer()
    {
        layerHoldDisplay = false;
        holdDisplay = false;
        uiScannedIcon.Activate(false);
    }

    /// <summary>
    /// Larger and opaque (180) when hardAffected or a constructed supported building is on the
    /// tile; otherwise 140 at 60% alpha.
    /// </summary>
    public void DisplaySupportedNeighbor(bool holdDisplay, bool layerHoldDisplay, List<EBuildingType> supportedBuildings, string spriteName, bool hardAffected = false)
    {
        if (this.layerHoldDisplay && !layerHoldDisplay)
            return;
        
        this.layerHoldDisplay = layerHoldDisplay; 
        this.holdDisplay = holdDisplay;
        tileUIText.Item.text            = "<sprite name=" + spriteName + ">";
        
        bool andSupports = hardAffected;
        if(!andSupports && supportedBuildings != null)
            foreach (Building building in GetBuildings())
            {
                if (supportedBuildings.Contains(building.BuildingInfo.type) && building.IsConstructed)
                {
                    andSupports = true;
                    break;
                }
            }

        tileUIText.Item.fontSize        = andSupports ? 180 : 140;
        tileUIText.Item.color           = new Color(1f, 1f, 1f, andSupports ? 1f : 0.6f);
    }
    
    /// <summary>
    /// Kept while either hold flag is set; OnDeselect and HideHappiness clear the flags first.
    /// </summary>
    public void HideUIText()
    {
        if(holdDisplay || layerHoldDisplay)
            return;
        
        tileUIText.Activate(false);
        uiBackground.Activate(false);
    }
    
    /// <summary>
    /// Reading Item brings the secondary icon into use and sets its sprite and alpha.
    /// </summary>
    public void DisplaySecondaryUI(Sprite sprite, float alpha = 1f)
    {
        uiRenderer2.Item.sprite = sprite;
        uiRenderer2.Item.color = new Color(1, 1, 1, alpha);
    }
    
    public void HideSecondaryUI()
    {
        uiRenderer2.Activate(false);
    }

    /// <summary>
    /// Hover entry for the current tool. With a building to place, it previews or explains the
    /// build. In demolish or duplicate mode it marks what would be removed or copied. Otherwise it
    /// outlines the tile and reports any penalty. Blocked tiles ignore hover.
    /// </summary>
    public void OnPointerEnter(Level currentLevel, PlayData playData, BuildingInfo buildingInfo, ELayerType layer, bool isDemolish, bool isDuplicate)
    {
        if (blockHoverActions)
            return;
        
        uiRenderer.Activate(false);
        
        if (buildingInfo != null)
        {
            // Hovering an elevator top on a tile below a Hole previews the matching bottom
            // instead.
            if (buildingInfo.type == EBuildingType.ElevatorTop && Location.z > 0)
            {
                if (GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Above)).TerrainType == ETerrainType.Hole)
                    buildingInfo = DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorBottom);
            }
            // Passes allowRecursion only for elevators, so the partner tile is checked too.
            if(IsBuildPossible(buildingInfo, playData.isBaseUpgraded, out EBuildError buildError, out EBuildWarning buildWarning, true, false, buildingInfo.type.IsElevator()))
            {
                bool isTop = buildingInfo.type == EBuildingType.ElevatorTop;
                // Cost depends on the turn, any existing display and building on the layer, and
                // the wire and pipe state. An empty cost shows no tooltip.
                Dictionary<EResourceType, int>  cost = buildingInfo.BuildingCost(playData.header.turnNumber, GetBuildingDisplay(buildingInfo.layerType, false), WireState(isTop), PipeState(isTop), GetBuildingDisplay(buildingInfo.layerType, false)?.Building);
                if(cost.Count > 0)
                    buildingDisplayPreview.Item.ToggleBuildTooltip(true, cost, buildingInfo);
                buildingDisplayPreview.Item.ShowDisplay(buildingInfo, true, 1, 1f, true);
                // When a layer view sets a material for new buildings, the ghost uses it.
                if (LayersController.NewBuildingsMaterial != null)
                    buildingDisplayPreview.Item.SetMaterial(LayersController.NewBuildingsMaterial, true, true);
                
                // Highlight
                ToggleSpriteOutline(true);
                // Display Buildings Bonuses
                DisplayAllBuildingBonuses(currentLevel, buildingInfo, playData.GetRelevantAreaEffectsBuildings(Location), currentLevel.GetHostTiles(Location, buildingInfo, playData), false);
                // Preview Dry Area
                if (buildingInfo.dryGroundAround)
                    DisplayDryWaterAreaPreview(null, true);
                // Preview Dry Ground
                if (buildingInfo.dryWaterSource)
                    DisplayDryWaterAreaPreview(this, false);
                if (buildingInfo.moistureGroundAround)
                    DisplayMoisturizeAreaPreview(this);
                if (buildingInfo.moistureGround)
                    DisplayMoisturizePreview(false, null, true);
                if (buildWarning != EBuildWarning.None)
                    ToggleWarningTileUI(true, buildWarning);
                UpdateOrder();
            }
            else if (buildError == EBuildError.RequiresColonyHQ)
            {
                // The tooltip names Base2 as its argument.
                ToggleErrorTileUI(true, buildError, DataManager.Instance.GetBuildingInfo(EBuildingType.Base2).Title);
            }
            else if (buildingInfo.IsBuildingUpgrade)
            {
                // For upgrade errors, the tooltip lists the non-tunnel buildings this can upgrade,
                // or names the building present and the level it needs.
                string title = string.Empty;
                string levelValue = string.Empty;
                if (buildError == EBuildError.IsUpgrade || buildError == EBuildError.CanUpgrade)
                {
                    for (int i = 0; i < buildingInfo.upgradedBuildings.Count; i++)
                    {
                        if(buildingInfo.upgradedBuildings[i].buildingType != EBuildingType.Tunnel)
                        {
                            if (i > 0)
                                title += ", ";
                            title += DataManager.Instance.GetBuildingInfo(buildingInfo.upgradedBuildings[i].buildingType).Title;
                        }
                    }
                }
                else if (buildError == EBuildError.NotEnoughUpgradeLevel)
                {
                    foreach (Building building in GetBuildings())
                    {
                        if (buildingInfo.upgradedBuildings.Any(ub => ub.buildingType == building.BuildingInfo.type))
                        {
                            title = building.BuildingInfo.Title;
                            BuildingInfo.UpgradedBuilding upgradedBuilding = buildingInfo.upgradedBuildings.FirstOrDefault(ub => ub.buildingType == building.BuildingInfo.type);
                            levelValue = upgradedBuilding.minimumUpgradedBuildingLevel.ToString();
                            break;
                        }
                    }
                }
                ToggleErrorTileUI(true, buildError, title, levelValue);
            }
            else
                ToggleErrorTileUI(true, buildError);

            // The radius preview shows whether or not the build is possible.
            if (buildingInfo.HasAreaEffect || buildingInfo.type == EBuildingType.Scanner)
                DisplayEffectRadius(currentLevel, buildingInfo.effectRadius, buildingInfo, false, global::Location.Zero);
        }
        else
        {
            if (isDemolish)
            {
                if (IsDemolishPossible(layer, true, out ELayerType demolishLayer, out EBuildError buildError))
                {
                    if (demolishLayer == ELayerType.Anomaly)
                    {
                        // Closing an anomaly is previewed by fading it to half alpha;
                        // OnPointerExit restores it.
                        ToggleSpriteOutline(true, false, false, demolishOutlineColor);
                        if (anomalyPI.HasItem)
                        {
                            anomalyPI.Item.SetColorAlpha(.5f);
                        }
                        return;
                    }
                    BuildingDisplay buildingDisplay = GetBuildingDisplay(demolishLayer, true);
                    if(buildingDisplay != null)
                    {
                        buildingDisplay.ToggleDemolishTooltip(true);
                        ToggleSpriteOutline(true, false, false, demolishOutlineColor);
                        // Removing a leveled-up building also outlines the synergy tiles it
                        // affects.
                        if (buildingDisplay.Building.BuildingInfo.IsLeveledUp)
                        {
                            List<Tile> additionalTile = GameManager.Instance.CurrentLevel.GetNeighborSynergyTiles(Location, buildingDisplay.Building.BuildingInfo, false);
                            if (additionalTile.Count > 0)
                            {
                                linkedHoverTiles.AddRange(additionalTile);
                                foreach (Tile dt in additionalTile)
                                {
                                    dt.ToggleSpriteOutline(true);
                                }
                            }
                        }

                        Building building = buildingDisplay.Building;
                        // Removal previews are the reverse of placement: removing a drying
                        // building previews moisturising, and removing a moisturiser previews
                        // drying.
                        if (building.BuildingInfo.dryGroundAround)
                            DisplayMoisturizeAreaPreview(false, building);
                        if(building.BuildingInfo.dryWaterSource)
                            DisplayMoisturizeAreaPreview(true, null);
                        if(building.BuildingInfo.moistureGroundAround)
                            DisplayDryWaterAreaPreview(this, false);
                        if(building.BuildingInfo.moistureGround)
                            DisplayDryWaterPreview(this, false);
                    }
                }
                else
                    ToggleErrorTileUI(true, buildError);
            }
            else if (isDuplicate)
            {
                if (IsDemolishSelectable(layer, false, out ELayerType output))
                {
                    ToggleCopyTileUI(true);
                }
                else
                {
                    ToggleErrorTileUI(true, EBuildError.None);
                }
            }
            else
            {
                uiRenderer.Activate(false);
                bool show = true;
                bool error = false;
                bool warning = false;
                // The terrain outline is used only when the tile is selected with no layer view.
                bool drawName = isSelected && displayMode == ELayerType.None;
                ToggleSpriteOutline(show, error, warning, null, drawName);
                
                if (HasBuildingPenalty(out Building.EPenalty penalty))
                {
                    string pen = HelperTools.LocalizeUpper(penalty.ToString(), ELocalizationCategory.Tooltips);
                    UIManager.Instance.Tooltip.Show("tileerror", tooltipHolder.Item, new Vector2(.5f, 0), "<color=#ff6464>" + pen + "</color>");
                }
            }
        }
    }
    
    /// <summary>
    /// Undoes everything OnPointerEnter drew. Linked tiles are reset first, then the outline,
    /// tooltips, terrain, building displays, the ghost and the anomaly alpha.
    /// </summary>
    public void OnPointerExit(ELayerType layer)
    {
        if (blockHoverActions)
            return;
        
        foreach (Tile linkedTile in linkedHoverTiles)
            linkedTile.OnPointerExit(layer);
        linkedHoverTiles.Clear();
        
        HideUIText();
        ToggleSpriteOutline(false);
        // A selected tile keeps its green selection outline after the hover ends.
        if (isSelected)
        {
            bool drawName = displayMode == ELayerType.None;
            ToggleSpriteOutline(true, false, true, null, drawName);
        }
        ToggleErrorTileUI(false, EBuildError.None);
        ToggleWarningTileUI(false, EBuildWarning.None);
        DisplayTerrain(TerrainType);

        // Displays are hidden first; only the current layer's display is redrawn, and only when
        // the UI is not blocking.
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if(kvp.Value.HasItem)
                kvp.Value.Item.HideDisplay(true);
        }

        BuildingDisplay buildingDisplayLayer = GetBuildingDisplay(layer, false);
        if(buildingDisplayLayer && !UIManager.Instance.IsBlocked)
            buildingDisplayLayer.UpdateDisplay();
        
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
            {
                kvp.Value.Item.ToggleDemolishTooltip(false);
                kvp.Value.Item.ToggleBuildTooltip(false);
                // Empty displays were only previews, so they are turned off.
                if (!kvp.Value.Item.HasBuilding)
                {
                    kvp.Value.Activate(false);
                }
            }
        }
        
        if(buildingDisplayPreview.HasItem)
            buildingDisplayPreview.Activate(false);

        if (anomalyPI.HasItem)
        {
            anomalyPI.Item.SetColorAlpha(1);
        }
    }
    #region Selection
    
    /// <summary>
    /// The first click builds the list of modes: the layer's building, an anomaly, Utility or
    /// Energy when viewing Surface, and always None. Later clicks cycle through it. Example:
    /// [Surface, Anomaly, None] goes 0, 1, 2, 0.
    /// </summary>
    public void OnSelect(out ELayerType displayMode, ELayerType layerType, Level currentLevel)
    {
        if (!isSelected)
        {
            possibleDisplayModes.Clear();
            if (HasBuilding(layerType))
                possibleDisplayModes.Add(layerType);
            if (HasAnomaly())
                possibleDisplayModes.Add(ELayerType.Anomaly);
            if (layerType == ELayerType.Surface && HasBuilding(ELayerType.Utility))
                possibleDisplayModes.Add(ELayerType.Utility);
            if (layerType == ELayerType.Surface && HasBuilding(ELayerType.Energy))
                possibleDisplayModes.Add(ELayerType.Energy);
            possibleDisplayModes.Add(ELayerType.None);
            
            displayModeIndex = 0;
        }
        else
        {
            displayModeIndex = (displayModeIndex + 1) % possibleDisplayModes.Count;
        }
        
        displayMode = possibleDisplayModes[displayModeIndex];
        // The chosen mode is both returned and kept for TryDisplayEffectRadius and hover.
        this.displayMode = displayMode;
        TryDisplayEffectRadius(currentLevel);
        
        SetSelectedHighlightOn(displayMode);
        isSelected = true;
    }

    /// <summary>
    /// Clears earlier highlights without lowering the tile, outlines it, then highlights the
    /// anomaly or the chosen layer's display and raises its positive order by one.
    /// </summary>
    private void SetSelectedHighlightOn(ELayerType displayMode)
    {
        SetSelectedHighlightOff(false);
        ToggleSpriteOutline(true, false, true, null, displayMode == ELayerType.None);
        // слой руин
        if (displayMode == ELayerType.Anomaly)
        {
            SetAnomalyMaterial(matsHighlight);
        }
        // слой зданий
        else if (displayMode != ELayerType.None)
        {
            BuildingDisplay display = GetBuildingDisplay(displayMode, true);
            display.SetSelectedHighlightOn(matsHighlight);
            display.UpdateOrder(sortingOrder_Negative, sortingOrder_Positive + 1, sortingZ);
        }

        if(Inited)
            AnimTileUp();
    }

    /// <summary>
    /// Restores terrain materials and normal sorting order on every display, and lowers the tile
    /// unless told not to.
    /// </summary>
    private void SetSelectedHighlightOff(bool animDown = true)
    {
        SetAnomalyMaterial(materialsTerrain);

        foreach (LevelPoolContainer<BuildingDisplay> lpc in buildingDisplays.Values)
        {
            if (lpc.HasItem)
            {
                lpc.Item.SetSelectedHighlightOff(materialsTerrain);
                lpc.Item.UpdateOrder(sortingOrder_Negative, sortingOrder_Positive, sortingZ);
            }
        }

        if (Inited && animDown)
            AnimTileDown();
    }
    
    /// <summary>
    /// Shows the radius for a Scanner, or for an area-effect building without a NoiseFilter module.
    /// Otherwise it clears linked highlights while keeping the selection outline.
    /// </summary>
    public void TryDisplayEffectRadius(Level currentLevel)
    {
        BuildingDisplay display = GetBuildingDisplay(displayMode, false);
        if (display != null && display.HasBuilding && (display.Building.BuildingInfo.type == EBuildingType.Scanner || 
            (display.Building.HasAreaEffect && !display.Building.HasModule(EModuleType.NoiseFilter))))
        {
            DisplayEffectRadius(currentLevel, display.Building.EffectRadius, display.Building.BuildingInfo, true, display.Building.AreaOffset);
        }
        else
        {
            bool flag = isSelected;
            OnDeselect();
            if (flag)
            {
                ToggleSpriteOutline(true, false, true);
                isSelected = true;
            }
        }
    }

    /// <summary>
    /// Clears linked selection tiles recursively, the hold flags and the outline, and lowers the
    /// tile.
    /// </summary>
    public void OnDeselect()
    {
        foreach (Tile linkedTile in linkedSelectTiles)
            linkedTile.OnDeselect();
        linkedSelectTiles.Clear();
        
        isSelected = false;
        blockHoverActions = false;
        ToggleSpriteOutline(false);
        SetSelectedHighlightOff();
        holdDisplay = false;
        HideUIText();
    }
    
    /// <summary>
    /// Draws a scanner or area-effect overlay on the affected tiles. It clears the previous overlay
    /// first while keeping the selection. Nothing is drawn for happiness bonuses when the scenario
    /// lacks the Happiness mechanic.
    /// </summary>
    private void DisplayEffectRadius(Level currentLevel, float effectRadius, BuildingInfo buildingInfo, bool holdDisplay, Location areaOffset)
    {
        if (buildingInfo.areaBonusHappiness != 0 && !GameManager.Instance.PlayData.scenarioData.IsMechanicAvailable(EColonyMechanics.Happiness))
            return;

        bool flag = isSelected;
        OnDeselect();
        if (flag)
        {
            ToggleSpriteOutline(true, false, true);
            isSelected = true;
        }

        List<Location> locations;
        List<Location> scannedLocations = null;
        List<Tile> tiles;
        if (buildingInfo.type == EBuildingType.Scanner)
        {
            // A scanner that is only being previewed (none built here) uses 0 steps. Steps above 4
            // are capped at 4.
            int steps = GetBuilding(buildingInfo.type) == null ? 0 : GameManager.Instance.PlayData.GetScanSteps(Location);
            scannedLocations = currentLevel.GetScannedLocations(Location, Mathf.Min(steps, 4), 10, 49);
            // Below 4 steps, the range also includes the cross neighbours of the tile and of every
            // scanned location, using a set to drop duplicates.
            if (steps < 4)
            {
                HashSet<Location> rangeLocationsSet = new HashSet<Location>();
                Location dimension = GameManager.Instance.CurrentLevel.Dimension;
                foreach (Location neighbor in Location.GetCrossNeighbors(dimension))
                    rangeLocationsSet.Add(neighbor);

                foreach (Location l in scannedLocations)
                {
                    foreach (Location neighbor in l.GetCrossNeighbors(dimension))
                        rangeLocationsSet.Add(neighbor);
                }

                locations = rangeLocationsSet.ToList();
            }
            else
            {
                locations = scannedLocations;
            }
        }
        else
        {
            // Other buildings cover a radius around their location shifted by the area offset.
            locations = (Location + areaOffset).GetLocationsInRadius(effectRadius, currentLevel.Dimension);
        }

        // The building's own tile is never decorated.
        locations.Remove(Location);
        tiles = new List<Tile>();
        foreach (Location l in locations)
            tiles.Add(currentLevel.GetTile(l));

        if (tiles.Count > 0)
        {
            // Held overlays are linked to selection, hover ones to hover, so the matching exit
            // path clears them.
            if (holdDisplay)
                linkedSelectTiles.AddRange(tiles);
            else
                linkedHoverTiles.AddRange(tiles);
            foreach (Tile tile in tiles)
            {
                BuildingDisplay lpcDisplay = tile.GetBuildingDisplay(ELayerType.Surface, false);
                Building building = lpcDisplay?.Building;
                
                // Scanner
                if (buildingInfo.type == EBuildingType.Scanner)
                {
                    string spriteName = scannedLocations.Contains(tile.Location) ? "scanned" : "scanning";
                    tile.DisplaySupportedNeighbor(holdDisplay, false, null, spriteName, true);
                }
                // Base
                else if (buildingInfo.areaBonusHappiness != 0)
                {
                    // Apartments may have higher happiness (gives bonus), Shelters have lower (Less happiness provided)
                    if (tile.layerHoldDisplay && building.BuildingInfo.IsHouse)
                        tile.DisplayHappiness(building.LocalHappiness + buildingInfo.areaBonusHappiness, holdDisplay, false, false);
                    else
                        tile.DisplayHappiness(buildingInfo.areaBonusHappiness, holdDisplay, false, false);
                }
                // Other buildings
                else if (buildingInfo.supportedAreaNeighbor.Count > 0)
                {
                    tile.DisplaySupportedNeighbor(holdDisplay, false, buildingInfo.supportedAreaNeighbor, "neighbor");
                }
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Zero shows nothing. The number is rounded to a whole value, so 2.6 shows as 3, green for
    /// gains and red for losses.
    /// </summary>
    public void DisplayTileBonusProgress(float bonusValue)
    {
        if (bonusValue == 0)
            return;

        tileUIText.Item.text =
            string.Format("<size=100%><sprite name={0}></size>{1}{2:0}", bonusValue > 0 ? "bonusUp" : "bonusDown", "",
                          bonusValue);
        tileUIText.Item.fontSize = 90;
        tileUIText.Item.color    = bonusValue > 0 ? Color.green : Color.red;
        uiBackground.Activate(true);
        uiRenderer.Activate(false);
    }
    
    /// <summary>
    /// Same layout for an integer happiness bonus, with happy or unhappy icons.
    /// </summary>
    public void DisplayTileBonusHappiness(int bonusValue)
    {
        if (bonusValue == 0)
            return;

        tileUIText.Item.text =
            string.Format("<size=100%><sprite name={0}></size>{1}{2}", bonusValue > 0 ? "happy" : "unhappy", "",
                          bonusValue);
        tileUIText.Item.fontSize = 90;
        tileUIText.Item.color    = bonusValue > 0 ? Color.green : Color.red;
        uiBackground.Activate(true);
        uiRenderer.Activate(false);
    }

    /// <summary>
    /// Two lines, each coloured by its own sign. Zero counts as a loss here.
    /// </summary>
    public void DisplayTileBonusProgressAndHappiness(float progressValue, int happinessValue)
    {
        bool progressUp = progressValue > 0;
        bool happinesssUp = happinessValue > 0;
        
        string progress  = string.Format("<size=100%><sprite name={0}></size><color={1}>{2}{3:0}</color>", progressUp ? "bonusUp" : "bonusDown", progressUp ? "green" : "red", "", progressValue);
        string happiness = string.Format("<size=100%><sprite name={0}></size><color={1}>{2}{3}</color>", happinesssUp ? "happy" : "unhappy", happinesssUp ? "green" : "red", "", happinessValue);

        tileUIText.Item.text = progress + "\n" + happiness;
        tileUIText.Item.fontSize = 90;
        tileUIText.Item.color    = Color.white;
        uiBackground.Activate(true);
        uiRenderer.Activate(false);
    }
    
    /// <summary>
    /// Appends a neighbour icon when text is already shown; otherwise it writes a larger icon
    /// alone.
    /// </summary>
    public void DisplayHostIcon()
    {
        if (tileUIText.HasItem)
            tileUIText.Item.text += "\n<size=150%><sprite name=neighbor>";
        else
        {
            tileUIText.Item.text = "<size=200%><sprite name=neighbor>";
            tileUIText.Item.fontSize = 90;
            tileUIText.Item.color    = Color.white;
        }
    }
    
    /// <summary>
    /// Sums the bonus this building would get from this tile. The terrain bonus applies when the
    /// terrain matches. A unique bonus adds progressBonusFromTerrain again when the surface is
    /// empty. Otherwise the first matching neighbour-building bonus is added. Example: matching
    /// terrain 2 plus an empty surface with a unique bonus gives 4.
    /// </summary>
    public float GetDisplayTileNeighborBonus(BuildingInfo buildingInfo)
    {
        float neighborBonus = 0;
        if (buildingInfo.neighborBonusFromTerrain != ETerrainType.None)
        {
            if (TerrainType == buildingInfo.neighborBonusFromTerrain)
            {
                neighborBonus += buildingInfo.progressBonusFromTerrain;
            }
        }

        if (buildingInfo.uniqueBonusFrom != EUniqueBonusType.None && !HasBuilding(ELayerType.Surface))
        {
            neighborBonus += buildingInfo.progressBonusFromTerrain;
        }
        else
        {
            foreach (BuildingInfo.Bonus bfn in buildingInfo.bonusFromNeighbors)
            {
                if (GetBuildings().Any(b => b.BuildingInfo.type == bfn.buildingType))
                {
                    neighborBonus += bfn.value;
                    break;
                }
            }
        }

        return neighborBonus;
    }

    /// <summary>
    /// Marks tiles affected by placing buildingInfo here. Synergy neighbours show progress,
    /// combined with happiness when they hold an area-effect building. Leftover area-effect
    /// buildings show happiness only. Host tiles get an icon. holdSelection decides whether these
    /// stay linked to selection or hover.
    /// </summary>
    public void DisplayAllBuildingBonuses(Level currentLevel, BuildingInfo buildingInfo, List<Building> areaEffectsBuildings, List<Tile> hostTiles, bool holdSelection)
    {
        blockHoverActions = holdSelection;
        HashSet<Tile> processedTiles = new HashSet<Tile>();

        // For non-houses the caller's list is emptied, so only houses show area-effect happiness.
        if (!buildingInfo.IsHouse)
            areaEffectsBuildings.Clear();
        
        List<Tile> neighborSynergyTiles = currentLevel.GetNeighborSynergyTiles(Location, buildingInfo, true);
        // display building bonus
        if (neighborSynergyTiles.Count > 0)
        {
            if (holdSelection)
                linkedSelectTiles.AddRange(neighborSynergyTiles);
            else
                linkedHoverTiles.AddRange(neighborSynergyTiles);
            foreach (Tile tile in neighborSynergyTiles)
            {
                int i;
                // Finds the area-effect building on this tile. Removing it keeps it from being
                // shown again in the leftover loop.
                for (i = 0; i < areaEffectsBuildings.Count; i++)
                {
                    if (tile.Location == areaEffectsBuildings[i].Location)
                        break;
                }
                float progressBonus = tile.GetDisplayTileNeighborBonus(buildingInfo);
                if (i < areaEffectsBuildings.Count)
                {
                    int happinessBonus = areaEffectsBuildings[i].BuildingInfo.areaBonusHappiness;
                    areaEffectsBuildings.RemoveAt(i);
                    tile.DisplayTileBonusProgressAndHappiness(progressBonus, happinessBonus);
                }
                else
                    tile.DisplayTileBonusProgress(progressBonus);

                tile.SetBlockHoverActions(holdSelection);
                // A negative bonus gets the error outline colour.
                tile.ToggleSpriteOutline(true, progressBonus < 0);
                processedTiles.Add(tile);
            }
        }
        // display other extra bonus
        for (int i = 0; i < areaEffectsBuildings.Count; i++)
        {
            Tile tile = currentLevel.GetTile(areaEffectsBuildings[i].Location);
            if (holdSelection)
                linkedSelectTiles.Add(tile);
            else
                linkedHoverTiles.Add(tile);
            int happinessBonus = areaEffectsBuildings[i].BuildingInfo.areaBonusHappiness;
            tile.DisplayTileBonusHappiness(happinessBonus);
            tile.SetBlockHoverActions(holdSelection);
            tile.ToggleSpriteOutline(true, happinessBonus < 0);
            processedTiles.Add(tile);
        }

        foreach (Tile hostTile in hostTiles)
        {
            if (!processedTiles.Contains(hostTile))
            {
                // Host tiles already marked above are not linked or outlined twice, but they all
                // receive the host icon.
                if (holdSelection && !linkedSelectTiles.Contains(hostTile))
                    linkedSelectTiles.Add(hostTile);
                else if (!linkedHoverTiles.Contains(hostTile))
                    linkedHoverTiles.Add(hostTile);
                hostTile.SetBlockHoverActions(holdSelection);
                hostTile.ToggleSpriteOutline(true);
            }
            hostTile.DisplayHostIcon();
        }
    }
    
    public void DisplayUpgradableBuildingIcon(bool show)
    {
        if (show)
            uiRenderer.Item.sprite = upgradableSpriteIcon;
        else
            uiRenderer.Activate(false);
    }
    
    /// <summary>
    /// Terraform type None clears the icon. Otherwise errors show the disabled icon, and a
    /// special-level icon wins over the normal one.
    /// </summary>
    public void DisplayTerraformIcon(TerraformInfo terraformInfo, bool isError = false)
    {
        if (terraformInfo.type == ETerraformType.None)
        {
            uiRenderer.Activate(false);
            return;
        }
        uiRenderer.Item.sprite = isError ? terraformInfo.disabledIcon : terraformInfo.specialLevelIcon == null ? terraformInfo.icon : terraformInfo.specialLevelIcon;
    }
    
    /// <summary>
    /// With active true, the outline is put on the Top sorting layer, with selection drawn over
    /// hover (4 above 2). An unselected, initialised tile also rises or sinks with the outline.
    /// </summary>
    public void ToggleSpriteOutline(bool active, bool errorColor = false, bool selectColor = false, Color? customColor = null, bool selectTerrain = false)
    {
        if (active)
        {
            outlineRenderer.Item.sortingLayerName = "Top";
            outlineRenderer.Item.sortingOrder     = selectColor ? 4 : 2;
            
            if(customColor != null)
                outlineRenderer.Item.color = customColor.Value;
            else
                outlineRenderer.Item.color = errorColor ? errorOutlineColor : selectColor ? Color.green : regularOutlineColor;
            outlineRenderer.Item.sprite           = selectTerrain ? spriteOutlineTerrain : spriteOutline;
        }
        else
            outlineRenderer.Activate(false);
        
        if (Inited && !isSelected)
        {
            if (active)
                AnimTileUp();
            else
                AnimTileDown();
        }
    }
    
    /// <summary>
    /// Shows the copy icon and recolours the outline green.
    /// </summary>
    public void ToggleCopyTileUI(bool active)
    {
        if (active)
        {
            uiRenderer.Item.sprite        = copySpriteIcon;
            outlineRenderer.Item.color    = Color.green;
        }
        else
        {
            uiRenderer.Activate(false);
            outlineRenderer.Activate(false);
        }
    }

    /// <summary>
    /// Only a real warning shows the tooltip. Any other call hides it and turns off the tooltip
    /// anchor.
    /// </summary>
    public void ToggleWarningTileUI(bool active, EBuildWarning warningType = EBuildWarning.None, params string[] tooltipArguments)
    {
        if (active && warningType != EBuildWarning.None)
        {
            UIManager.Instance.Tooltip.Show("tilewarning", tooltipHolder.Item, new Vector2(.5f, 0), "<color=yellow>" + string.Format(warningType.ToString().ToUpper().Localize(ELocalizationCategory.Tooltips), tooltipArguments) + "</color>");
        }
        else
        {
            UIManager.Instance.Tooltip.Hide("tilewarning");
            tooltipHolder.Activate(false);
        }
    }
    
    /// <summary>
    /// A null argument array is replaced with an empty one before formatting. The blocked icon
    /// follows active even when errorType is None, which is how a plain "not possible" is shown.
    /// </summary>
    public void ToggleErrorTileUI(bool active, EBuildError errorType = EBuildError.None, params string[] tooltipArguments)
    {
        if (tooltipArguments == null)
            tooltipArguments = new string[]{};
        
        if (active && errorType != EBuildError.None)
        {
            UIManager.Instance.Tooltip.Show("tileerror", tooltipHolder.Item, new Vector2(.5f, 0), "<color=#ff6464>" + string.Format(errorType.ToString().ToUpper().Localize(ELocalizationCategory.Tooltips), tooltipArguments) + "</color>");
        }
        else
        {
            UIManager.Instance.Tooltip.Hide("tileerror");
            tooltipHolder.Activate(false);
        }
        
        if(active)
            uiRenderer.Item.sprite        = unableToUseSprite;
        else
            uiRenderer.Activate(false);
    }
    
    /// <summary>
    /// Same as the overload above, but the blocked icon is changed only when showBlockSprite is
    /// set.
    /// </summary>
    public void ToggleErrorTileUI(bool active, bool showBlockSprite, EBuildError errorType = EBuildError.None, params string[] tooltipArguments)
    {
        if (tooltipArguments == null)
            tooltipArguments = new string[]{};
        
        if (active && errorType != EBuildError.None)
        {
            UIManager.Instance.Tooltip.Show("tileerror", tooltipHolder.Item, new Vector2(.5f, 0), "<color=#ff6464>" + string.Format(errorType.ToString().ToUpper().Localize(ELocalizationCategory.Tooltips), tooltipArguments) + "</color>");
        }
        else
        {
            UIManager.Instance.Tooltip.Hide("tileerror");
            tooltipHolder.Activate(false);
        }

        if (showBlockSprite)
        {
            if (active)
                uiRenderer.Item.sprite = unableToUseSprite;
            else
                uiRenderer.Activate(false);
        }
    }

    #region Animations
    
    /// <summary>
    /// Skipped while the level is spawning or when this tile's depth is not the one on screen. The
    /// effect is a one-shot pooled smoke.
    /// </summary>
    public void PlayTerraformAnimation()
    {
        if(Level.isSpawningLevel)
            return;
        
        if(GameManager.Instance.CurrentLevel.SelectedDepth != Location.z)
            return;
        
        TileFXAnimPI animPI = Pool.Get<TileFXAnimPI>("TileFX");
        animPI.Init(Location, terrainRenderer.materials);
        animPI.Anim_Smoke(0);
        animPI.Anim_Kill(0);
    }

    #region Shaking

    /// <summary>
    /// Restarts the shake, stopping any shake still running on this tile.
    /// </summary>
    public void ShakeAnimation(float delay)
    {
        GameManager.Instance.CoroutineStop(shakeCoroutine);
        shakeCoroutine = GameManager.Instance.CoroutineStart(ShakeAnimationCoroutine(delay));
    }

    /// <summary>
    /// After the delay, lifts the tile 4 units over 0.2 s and drops it back over 0.2 s. The bottom
    /// strip covers the gap meanwhile.
    /// </summary>
    private IEnumerator ShakeAnimationCoroutine(float delay)
    {
        isShaking = true;
        AnimBottomShow();
        
        yield return new WaitForSeconds(delay);
        Vector3 startPosition = Location.ToWorldCoordinates();
        LeanTween.move(gameObject, startPosition + new Vector3(0f, 4f), 0.2f)
                 .setEase(LeanTweenType.easeSpring);
        yield return new WaitForSeconds(0.2f);
        LeanTween.move(gameObject, startPosition, 0.2f)
                 .setEase(LeanTweenType.easeSpring);
        yield return new WaitForSeconds(0.2f);
        AnimBottomHide();
        isShaking = false;
    }

    #endregion

    /// <summary>
    /// Jumps, then times the smoke so it plays timeOffsetForBuildingChange before the landing.
    /// Example: up 0.3, down 0.4 and offset 0.1 play the smoke at 0.6 s and hide the bottom at 0.7
    /// s.
    /// </summary>
    public IEnumerator LevelUpAnimation(int jumpAmount, LeanTweenType upEaseType, float upTime, LeanTweenType downEaseType,
                                        float downTime, float timeOffsetForBuildingChange)
    {
        AnimBottomShow();
        LeanTween.cancel(gameObject);
        Vector3 startPosition = Location.ToWorldCoordinates();
        LeanTween.move(gameObject, startPosition + new Vector3(0, jumpAmount), upTime)
                 .setEase(upEaseType);
        yield return new WaitForSeconds(upTime);
        LeanTween.move(gameObject, startPosition, downTime)
                 .setEase(downEaseType);

        yield return new WaitForSeconds(downTime - timeOffsetForBuildingChange);
        PlayTerraformAnimation();
        yield return new WaitForSeconds(timeOffsetForBuildingChange);
        AnimBottomHide();
    }
    
    /// <summary>
    /// Cancels running tweens on the tile, shows the bottom strip, and raises the tile 4 units from
    /// its grid position.
    /// </summary>
    public void AnimTileUp()
    {
        AnimBottomShow();
        LeanTween.cancel(gameObject);
        Vector3 startPosition = Location.ToWorldCoordinates();
        tweenTilePos = LeanTween.move(gameObject, startPosition + new Vector3(0, 4), .2f);
        tweenTilePos.setEase(LeanTweenType.easeSpring);
        animTileUp = true;
    }
    
    /// <summary>
    /// Does nothing unless AnimTileUp raised the tile. The bottom strip is hidden only when the
    /// tween completes.
    /// </summary>
    public void AnimTileDown()
    {
        if(!animTileUp)
            return;
        
        Vector3 startPosition = Location.ToWorldCoordinates();
        LeanTween.cancel(gameObject);
        tweenTilePos = LeanTween.move(gameObject, startPosition, .2f);
        tweenTilePos.setEase(LeanTweenType.easeSpring);
        tweenTilePos.setOnComplete(AnimBottomHide);
        animTileUp = false;
    }

    /// <summary>
    /// Fills only empty bottom containers, using a mask with just the centre set, so the strip is
    /// drawn as an isolated tile. A cave skin replaces the terrain info underground.
    /// </summary>
    private void AnimBottomShow()
    {
        TerrainInfo terrainInfo = DataManager.Instance.GetTerrainData(TerrainType);
        if (Location.z > 0 && terrainInfo.hasSkinCaveInfo)
            terrainInfo = terrainInfo.skinCaveInfo;

        if (!bottomFrameAnimation.HasItem)
        {
            bool[,] mask = {{false, false, false},
                            {false, true,  false},
                            {false, false, false}};
            bottomFrameAnimation.Item.PlayLoop(terrainInfo.bottomSprites.GetSprites(Location, mask).sprites);
        }

        if (!bottomResourceFrameAnimation.HasItem)
        {
            bool[,] mask = {{false, false, false},
                            {false, true,  false},
                            {false, false, false}};
            if(terrainInfo.bottomResourceSprites.GetSprites(Location, mask) != null)
                bottomResourceFrameAnimation.Item.PlayLoop(terrainInfo.bottomResourceSprites.GetSprites(Location, mask).sprites, terrainInfo.animationSpeed, Location.OffsetXY());
        }
    }

    /// <summary>
    /// Keeps the strips on tiles with no row below, where they stay visible as the grid edge.
    /// </summary>
    private void AnimBottomHide()
    {
        if (GameManager.Instance.CurrentLevel.GetTile(new Location(Location.x, Location.y - 1, Location.z)) != null)
        {
            bottomFrameAnimation.Activate(false);
            bottomResourceFrameAnimation.Activate(false);
        }
    }

    /// <summary>
    /// Reveals the Base and its decorations when the landing ends, and plays the smoke.
    /// </summary>
    private void OnLandingFinished()
    {
        BuildingDisplay display = GetBuildingDisplay(ELayerType.Surface, true);
        display.isLanding = false;
        if (display.decorationBuildingDisplay.HasItem)
        {
            display.decorationBuildingDisplay.Item.isLanding = false;
            display.decorationBuildingDisplay.Item.UpdateDisplay();
        }
        display.ShowDisplay(DataManager.Instance.GetBuildingInfo(EBuildingType.Base), true, GetBuildingDisplay(ELayerType.Surface, true).Building.Level, 1f, false);
        PlayTerraformAnimation();
        
        BuildingDisplay decoDisplayEnergy = GetBuildingDisplay(ELayerType.Energy, false);
        if (decoDisplayEnergy)
        {
            decoDisplayEnergy.isLanding = false;
            decoDisplayEnergy.ShowDisplay(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine), true, 1, 1f, false);
        }
        
        BuildingDisplay decoDisplayWater = GetBuildingDisplay(ELayerType.Water, false);
        if (decoDisplayWater)
        {
            decoDisplayWater.isLanding = false;
            decoDisplayWater.ShowDisplay(DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine), true, 1, 1f, false);
        }
    }

    #endregion

    #endregion

    #region Actual Terrain Display

    /// <summary>
    /// Stores the flag and passes the combined shadow state to every active display.
    /// </summary>
    public void SetInShadow(bool active)
    {
        data.isInShadow = active;
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
                kvp.Value.Item.OnTerrainChange(this, TerrainType, IsInShadow);
        }
    }

    /// <summary>
    /// Storms feed into IsInShadow, so displays get the same update as for shadow.
    /// </summary>
    public void SetInStorm(bool active)
    {
        data.isInStorm = active;
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
                kvp.Value.Item.OnTerrainChange(this, TerrainType, IsInShadow);
        }
    }
    
    /// <summary>
    /// Ground next to water becomes Soil unless a working factory is adjacent. Soil with no water
    /// around, or with such a factory adjacent, becomes Ground. Other terrains pass through
    /// unchanged.
    /// </summary>
    private ETerrainType ApplySurroundingEffects(ETerrainType inputTerrainType)
    {
        if (inputTerrainType == ETerrainType.Ground && HasWaterAround(false))
        {
            if (!HasFactoryAround(null))
            {
                return ETerrainType.Soil;
            }
        }
        else if (inputTerrainType == ETerrainType.Soil)
        {
            if (!HasWaterAround(false) || HasFactoryAround(null))
            {
                return ETerrainType.Ground;
            }
        }

        return inputTerrainType;
    }

    /// <summary>
    /// Predicts the result of a terraform without applying it. It returns the output terrain and
    /// animation, or an error with parameters. Winter sub-ice swaps are applied. Optionally the
    /// surrounding moisture rules are applied. The terraform fails if a building without a
    /// WrongTerrain penalty could not stand on the result.
    /// </summary>
    public bool TryTerraformTerrain(ETerraformType terraformType, out ETerrainType outputTerrain, out ETerraformAnim terraformAnim, out EBuildError errorType, out string[] errorParams, bool includeSurroundingEffects)
    {
        terraformAnim = ETerraformAnim.None;
        errorType = EBuildError.None;
        errorParams = null;
        if (terraformType == ETerraformType.None)
        {
            outputTerrain = TerrainType;
            return true;
        }

        if (!GameManager.Instance.CurrentLevel.GetDiscoveryState(Location).HasFlag(EDiscovery.Open))
        {
            outputTerrain = ETerrainType.None;
            errorType = EBuildError.Undiscovered;
            return false;
        }

        TerraformInfo terraformInfo = DataManager.Instance.GetTerraformInfo(terraformType);
        outputTerrain = terraformInfo.GetTerraformedTerrain(TerrainType, GameManager.Instance.CurrentLevel.HasFloorSolid(Location), Location.z != 0, true, GameManager.Instance.CurrentLevel.GetDiscoveryState(Location).HasFlag(EDiscovery.Scanned)
                                                                                                                                                                     || GameManager.Instance.CurrentLevel.GetDiscoveryState(Location).HasFlag(EDiscovery.Mark_FloorSolid));

        // TerrainUpgrade means the current terrain's upgraded form.
        if (outputTerrain == ETerrainType.TerrainUpgrade)
            outputTerrain = TerrainType.UpgradedType();

        // Surface water freezes to SubIce in winter, and SubIce melts outside winter. SubIce gets
        // no transform animation.
        if (Location.z == 0 && outputTerrain == ETerrainType.Water && GameManager.Instance.CurrentLevel.WinterIsActive)
            outputTerrain = ETerrainType.SubIce;
        else if (outputTerrain == ETerrainType.SubIce && !GameManager.Instance.CurrentLevel.WinterIsActive)
            outputTerrain = ETerrainType.Water;

        if (outputTerrain == ETerrainType.SubIce)
            terraformAnim = ETerraformAnim.None;
        else
            terraformAnim = terraformInfo.GetTerraformAnim(TerrainType);

        if(includeSurroundingEffects)
            outputTerrain = ApplySurroundingEffects(outputTerrain);
        
        if (outputTerrain != ETerrainType.None)
        {
            if (HasBuilding())
            {
                List<string> disabledBuildingTitles = new List<string>();
                foreach (Building building in GetBuildings())
                {
                    // Buildings that already carry a WrongTerrain penalty are ignored.
                    if (!building.HasPenalty(Building.EPenalty.WrongTerrain) && !building.BuildingInfo.IsBuildPossible(this, outputTerrain))
                        disabledBuildingTitles.Add(building.BuildingInfo.Title);
                }
                
                // errorParams holds the blocking titles joined in yellow; it is set even when
                // there are none.
                errorParams = new[] { disabledBuildingTitles.CombineWith(", ", "yellow")};

                if (disabledBuildingTitles.Count > 0)
                {
                    outputTerrain = ETerrainType.None;
                    errorType = EBuildError.UnsuitableBuilding;
                }
                
                return disabledBuildingTitles.Count == 0;
            }
            return true;
        }
        
        errorType = EBuildError.WrongTerrain;
        return false;
    }

    /// <summary>
    /// Applies a terrain change: it resolves special target values and winter and hole rules,
    /// updates floor and deposit bookkeeping, optionally applies moisture rules, notifies displays,
    /// redraws this tile and its neighbours (after an animation when one is given), calls
    /// onApplyTerrain, and handles sounds and achievements.
    /// </summary>
    public void SetTerrain(ETerrainType newTerrainType, bool forceTerrain, bool affectNeighbors, bool playEffectAnimation = true, ETerraformAnim terraformAnim = ETerraformAnim.None, Building[] buildingsToSkip = null)
    {
        // FloorUndefined becomes FloorSolid or Floor depending on the level's solid-floor flag.
        if (newTerrainType == ETerrainType.FloorUndefined)
            newTerrainType = GameManager.Instance.CurrentLevel.HasFloorSolid(Location) ? ETerrainType.FloorSolid : ETerrainType.Floor;

        // Values at or below −100 set forcedUpgrade and are mapped through UpgradedType.
        bool forcedUpgrade = newTerrainType <= (ETerrainType)(-100);
        if (forcedUpgrade)
            newTerrainType = newTerrainType.UpgradedType();

        // A Canyon over a level hole is stored as a Hole.
        if (newTerrainType == ETerrainType.Canyon && GameManager.Instance.CurrentLevel.HasHole(Location))
            newTerrainType = ETerrainType.Hole;

        // Winter freezes surface water unless an enabled anti-sub-ice building stands here, and
        // the freeze is not animated. SubIce melts outside winter or when such a building is
        // present.
        if (Location.z == 0 && newTerrainType == ETerrainType.Water &&
            GameManager.Instance.CurrentLevel.WinterIsActive && !HasBuilding(Config.ANTI_SUBICE_BUILDINGS, true))
        {
            newTerrainType = ETerrainType.SubIce;
            terraformAnim = ETerraformAnim.None;
        }
        else if (newTerrainType == ETerrainType.SubIce)
        {
            if (!GameManager.Instance.CurrentLevel.WinterIsActive || HasBuilding(Config.ANTI_SUBICE_BUILDINGS, true))
                newTerrainType = ETerrainType.Water;
        }
        
        // A Hole created without forcing is scanned into the level's hole data.
        if (!forceTerrain && newTerrainType == ETerrainType.Hole)
            GameManager.Instance.CurrentLevel.ScanHole(Location);
        
        if (playEffectAnimation)
        {
            // The puff plays on any real change, and also on a deposit re-applied to the same
            // type, such as a forced upgrade.
            if(TerrainType != newTerrainType || TerrainType.IsDeposit())
                PlayTerraformAnimation();
        }

        ETerrainType oldTerrainType = TerrainType;
        TerrainType = newTerrainType;
        
        // Read before the floor flag is rewritten, so the solid-floor achievement can tell a new
        // solid floor from an existing one.
        bool wasFloorSolid = GameManager.Instance.CurrentLevel.HasFloorSolid(Location);
        if (TerrainType == ETerrainType.Floor)
        {
            GameManager.Instance.CurrentLevel.SetFloorSolid(Location, false);
        }
        else if (TerrainType == ETerrainType.FloorSolid)
        {
            GameManager.Instance.CurrentLevel.SetFloorSolid(Location, true);
        }
        else if (TerrainType != oldTerrainType && TerrainType == ETerrainType.Wall && GameManager.Instance.CurrentLevel.HasFloorSolid(Location))
        {
            GameManager.Instance.CurrentLevel.SetDiscoveryState(Location, EDiscovery.Mark_FloorSolid, true);
            RefreshDiscoveryPoint();
        }
        
        if (!forceTerrain)
        {
            // Forcing a deposit upgrade onto the same deposit adds one layer of value; any other
            // change re-derives the value.
            if (TerrainType == oldTerrainType && forcedUpgrade && TerrainType.IsDeposit())
                UpdateValue(DepositLayerValue);
            else if (TerrainType != oldTerrainType)
                RefreshValue();
            
            // Moisture rules run only on non-forced changes, so loading and spawning keep the
            // stored terrain.
            TerrainType = ApplySurroundingEffects(TerrainType);
        }

        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            // Buildings listed in buildingsToSkip are not told about the change; the winter
            // refreshes use this.
            if (kvp.Value.HasItem && (buildingsToSkip == null || !buildingsToSkip.Contains(kvp.Value.Item.Building)))
                kvp.Value.Item.OnTerrainChange(this, TerrainType, IsInShadow);
        }

        Building changedBuilding = null;

        // A neighbour whose bonus comes from the terrain: the data, the UI and the win check are refreshed once it is shown.
        void RefreshChangedBuilding()
        {
            if (changedBuilding == null)
                return;
            changedBuilding = null;
            GameManager.Instance.PlayData.UpdateData();
            UIManager.Instance.UpdateData();
            if (GameManager.Instance.PlayData.CheckWinCondition())
                GameManager.Instance.Victory();
        }

        // terrain transform animation depends on old terrain type display -> display old terrain now
        if (terraformAnim != ETerraformAnim.None)
        {
            DisplayTerrain(oldTerrainType);
            // The display is locked so other redraws cannot replace the old terrain before the
            // animation's callback draws the new one.
            lockDisplay = true;
            terraformAnimPI.Item.Anim_Terraform(DataManager.Instance.GetTerraformAnimInfo(terraformAnim, Location.z > 0), delegate
            {
                lockDisplay = false;
                DisplayTerrain(TerrainType);
                foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
                {
                    Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
                    // Only the last matching neighbour is kept; the refresh it triggers is global,
                    // so one is enough.
                    if (tile.HasBuilding(ELayerType.Surface) && tile.GetBuildingDisplay(ELayerType.Surface, false).Building.BuildingInfo.neighborBonusFromTerrain != ETerrainType.None)
                        changedBuilding = tile.GetBuildingDisplay(ELayerType.Surface, false).Building;
                    tile.DisplayTerrain(tile.TerrainType);
                }
                RefreshChangedBuilding();
            });
            
            // The pooled animator is turned off when its action ends.
            terraformAnimPI.Item.Anim_Action(delegate
            {
                terraformAnimPI.Activate(false);
            });
        }
        else
        {
            lockDisplay = false;
            DisplayTerrain(TerrainType);
            foreach (Location location in Location.GetNeighborsXY(GameManager.Instance.CurrentLevel.Dimension))
            {
                Tile tile = GameManager.Instance.CurrentLevel.GetTile(location);
                if (tile.HasBuilding(ELayerType.Surface) && tile.GetBuildingDisplay(ELayerType.Surface, false).Building.BuildingInfo.neighborBonusFromTerrain != ETerrainType.None)
                    changedBuilding = tile.GetBuildingDisplay(ELayerType.Surface, false).Building;
                tile.DisplayTerrain(tile.TerrainType);
            }
        }

        // Callers pass false during setup so the level's neighbour handling does not run.
        if(affectNeighbors)
            onApplyTerrain(this, TerrainType, oldTerrainType);

        // With an animation pending, changedBuilding is still null here, and the animation's
        // callback does the refresh later.
        RefreshChangedBuilding();

        RefreshTopRenderer();

        // Freeze and melt sounds and achievements fire only outside level spawn and only when the
        // terrain actually changed. Achievements test the requested type, before the moisture
        // adjustment.
        if (!Level.isSpawningLevel && oldTerrainType != TerrainType)
        {
            if (TerrainType == ETerrainType.SubIce)
            {
                SoundInfo frozenSound = SoundManager.Sound(EWorldSfxType.FrozenWater);
                if (frozenSound != null)
                    SoundManager.PlaySeparate(frozenSound, Location, false, -1);
            }
            if (TerrainType == ETerrainType.Water && oldTerrainType == ETerrainType.SubIce)
            {
                SoundInfo meltSound = SoundManager.Sound(EWorldSfxType.MeltIce);
                if (meltSound != null)
                    SoundManager.PlaySeparate(meltSound, Location, false, -1);
            }
            
            if (newTerrainType == ETerrainType.Water)
                HelperTools.Add(ESteamAchievement.CreateWater, 1);
            else if(newTerrainType == ETerrainType.Silicon)
                HelperTools.Add(ESteamAchievement.CreateSilliconDeposit, 1);
            else if(newTerrainType == ETerrainType.Stalactite)
                HelperTools.Add(ESteamAchievement.CreateStalagmiteWithTerraforming, 1);
            else if(newTerrainType == ETerrainType.Soil && oldTerrainType == ETerrainType.Sand)
                HelperTools.Add(ESteamAchievement.CreateFertileSoil, 1);
            else if(newTerrainType == ETerrainType.FloorSolid && !wasFloorSolid)
                HelperTools.Add(ESteamAchievement.CreateSolidFloorWithTerraforming, 1);
            else if(oldTerrainType == ETerrainType.WallSolid)
                HelperTools.Add(ESteamAchievement.GetRidOfSolidWallWithTerraforming, 1);
        }

        UpdateSounds();
    }
    
    /// <summary>
    /// The cave skin is used underground. A surface building silences both the loop and the sound
    /// collection. The loop restarts only if it is stopped or the clip differs.
    /// </summary>
    private void UpdateSounds()
    {
        TerrainInfo terrainInfo = DataManager.Instance.GetTerrainData(TerrainType);
        if (Location.z > 0 && terrainInfo.hasSkinCaveInfo)
            terrainInfo = terrainInfo.skinCaveInfo;
        
        bool noSound = HasBuilding(ELayerType.Surface);
        audioSource.minDistance = terrainInfo.minSoundDistance;
        audioSource.maxDistance = terrainInfo.maxSoundDistance;
        
        if (terrainInfo.soundLoop == null || noSound)
                audioSource.Stop();
        else if (!audioSource.isPlaying ||  terrainInfo.soundLoop != audioSource.clip)
            SoundManager.PlayLooping(audioSource, terrainInfo.soundLoop);
        
        if (terrainInfo.soundsCollection != null)
        {
            if(noSound)
                SoundManager.Stop(terrainInfo.soundsCollection, audioSource, soundCoroutines);
            else
                SoundManager.Play(terrainInfo.soundsCollection, audioSource, soundCoroutines);
        }
    }

    public bool IsDirty
    {
        get { return isDirty; }
    }

    /// <summary>
    /// Draws a terrain type, which may differ from TerrainType when previewing. It builds a mask of
    /// matching neighbours and picks base, bottom, top, shadow, extra, puzzle and resource sprites,
    /// then updates effects, the anomaly alpha, the discovery point and tutorial icons. Nothing is
    /// drawn while a terraform animation holds the display.
    /// </summary>
    public void DisplayTerrain(ETerrainType terrainType, bool isPreview = false)
    {
        bool forcedUpgrade = terrainType <= (ETerrainType)(-100);
        if (forcedUpgrade)
            terrainType = terrainType.UpgradedType();
        
        if(lockDisplay)
            return;

        // Any normal draw clears the dirty mark that a preview set.
        isDirty = isPreview;
        
        // The bottom strip is drawn while shaking or when no tile exists at y − 1.
        bool noSurfaceBuilding = isShaking || GameManager.Instance.CurrentLevel.GetTile(new Location(Location.x, Location.y - 1, Location.z)) == null;
        bool[,] mask;
        
        // Cells without the OpenVisual discovery flag hide their real terrain behind Floor, except
        // walls.
        bool hideTerrain = !HelperTools.IsWall(terrainType) && (GameManager.Instance.CurrentLevel.GetDiscoveryState(Location) & EDiscovery.OpenVisual) == 0;
        if (hideTerrain)
            terrainType = ETerrainType.Floor;
        
        // Wall and WallSolid count as one terrain for the mask, so they join seamlessly.
        if (terrainType == ETerrainType.Wall || terrainType == ETerrainType.WallSolid)
            mask = GameManager.Instance.CurrentLevel.GetFullMask(Location, new[] { ETerrainType.Wall, ETerrainType.WallSolid }, false, false);
        else
            mask = GameManager.Instance.CurrentLevel.GetFullMask(Location, new[] { terrainType }, false, false);

        TerrainInfo terrainInfo = DataManager.Instance.GetTerrainData(terrainType);
        if (Location.z > 0 && terrainInfo.hasSkinCaveInfo)
            terrainInfo = terrainInfo.skinCaveInfo;
        
        // Multilayer terrain draws a base from another terrain's sprites and its own top on top.
        if (terrainInfo.IsMultilayer)
        {
            TerrainInfo bottomTerrainInfo;
            // Ground and Wasteland use themselves as the base. Other underground terrain uses
            // Floor or FloorSolid, and other surface terrain uses the most common neighbour type.
            if (terrainType == ETerrainType.Ground || terrainType == ETerrainType.Wasteland)
                bottomTerrainInfo = DataManager.Instance.GetTerrainData(terrainType);
            else if (Location.z > 0)
            {
                // cave tiles layering fix
                ETerrainType chosenType = ETerrainType.Floor;
                // The base becomes FloorSolid when the level marks this cell solid and the terrain
                // is not hidden, except when Floor is being drawn over a real FloorSolid.
                if (chosenType == ETerrainType.Floor && !hideTerrain && GameManager.Instance.CurrentLevel.HasFloorSolid(Location) && (terrainType != ETerrainType.Floor || TerrainType != ETerrainType.FloorSolid))
                   chosenType = ETerrainType.FloorSolid;

                bottomTerrainInfo = DataManager.Instance.GetTerrainData(chosenType);
            }
            else
            {
                bottomTerrainInfo = DataManager.Instance.GetTerrainData(terrainInfo.type.IsDeposit() || terrainInfo.type == ETerrainType.Water || terrainInfo.type == ETerrainType.Ice ? GameManager.Instance.CurrentLevel.GetMostCommonNeighborType(Location, new [,] {{(int)ETerrainType.Mineral, 0}, {(int)ETerrainType.Wasteland, 0}, {(int)ETerrainType.Ice, 0}}) : GameManager.Instance.CurrentLevel.GetMostCommonNeighborType(Location));
            }
            if (Location.z > 0 && bottomTerrainInfo.hasSkinCaveInfo)
                bottomTerrainInfo = bottomTerrainInfo.skinCaveInfo;
            
            Sprite[] sprites = bottomTerrainInfo.terrainSprites.GetSprites(Location, mask).sprites;
            // no animations, regular tiles
            if (sprites.Length > 1 && terrainInfo.animationSpeed == 0)
            {
                // Without animation, one variant is chosen by location: 4 variants give a fixed
                // index from 0 to 3 per cell.
                sprites = new[] { sprites[Location.OffsetXY(sprites.Length)] };
            }
            frameAnimation.PlayLoop(terrainRenderer, sprites, bottomTerrainInfo.animationSpeed, Location.OffsetXY());
            if (noSurfaceBuilding)
                bottomFrameAnimation.Item.PlayLoop(bottomTerrainInfo.bottomSprites.GetSprites(Location, mask).sprites);

            if (!terrainInfo.topSprites.IsEmpty)
            {
                // Mountain tops are static: one variant is chosen by location.
                if (terrainType == ETerrainType.Mountain)
                {
                    Sprite[] sprites2 = terrainInfo.topSprites.GetSprites(Location, mask).sprites;

                    topFrameAnimation.Item.SpriteRenderer.sprite = sprites2[Location.OffsetXY(sprites2.Length)];
                }
                else
                {
                    Sprite[] sprites2 = terrainInfo.topSprites.GetSprites(Location, mask).sprites;
                    if(sprites2 != null && sprites2.Length > 0)
                        topFrameAnimation.Item.PlayLoop(sprites2, terrainInfo.animationSpeed, Location.OffsetXY());
                    else
                        topFrameAnimation.Activate(false);
                }
            }
            else
                topFrameAnimation.Activate(false);
            
            Sprite[] sprites3 = terrainInfo.shadowSprites.GetSprites(Location, mask)?.sprites;
            // The last column gets no big shadow.
            if (sprites3 != null && sprites3.Length > 0 && Location.x + 1 < GameManager.Instance.CurrentLevel.Dimension.x)
                bigShadowRenderer.Item.sprite = sprites3[Location.OffsetXY(sprites3.Length)];
            else
                bigShadowRenderer.Activate(false);
        }
        else
        {
            Sprite[] sprites = terrainInfo.terrainSprites.GetSprites(Location, mask).sprites;
            // no animations, regular tiles
            if (sprites.Length > 1 && terrainInfo.animationSpeed == 0)
            {
                sprites = new[] { sprites[Location.OffsetXY(sprites.Length)] };
            }
            frameAnimation.PlayLoop(terrainRenderer, sprites, terrainInfo.animationSpeed, Location.OffsetXY());
            if (noSurfaceBuilding)
                bottomFrameAnimation.Item.PlayLoop(terrainInfo.bottomSprites.GetSprites(Location, mask).sprites);

            if (topFrameAnimation.HasItem)
                topFrameAnimation.Item.StopLoop();
            topFrameAnimation.Activate(false);
            bigShadowRenderer.Activate(false);
        }

        // extra renderers
        if (Inited)
        {
            // Sprite sets with a blank id always apply. For deposits, the rest apply only if their
            // id contains "deposit_N" for the current level. Example: Value 50 gives deposit_1,
            // and a forced-upgrade preview (+40) gives deposit_2.
            List<TerrainSpritesSet> extraSpritesSets = new List<TerrainSpritesSet>();
            if (terrainInfo.terrainSpritesSets != null && terrainInfo.terrainSpritesSets.Length > 0)
            {
                string depositId = null;
                if (terrainType.IsDeposit())
                {
                    depositId = GetDepositIdWithValue(forcedUpgrade ? DepositLayerValue : 0);
                }
            
                foreach (TerrainSpritesSet set in terrainInfo.terrainSpritesSets)
                {
                    if (string.IsNullOrWhiteSpace(set.id) || (depositId != null && set.id.Contains(depositId)))
                        extraSpritesSets.Add(set);
                }
            }

            if (Location.z > 0)
            {
                // Underground cells below a Hole get the cave light, unless an ElevatorBottom
                // stands on the surface layer here.
                if (GameManager.Instance.CurrentLevel.GetTile(Location.GetNeighbor(EDirection.Above)).TerrainType == ETerrainType.Hole)
                {
                    if (!HasBuilding(ELayerType.Surface) || (HasBuilding(ELayerType.Surface) && GetBuildingDisplay(ELayerType.Surface, false).Building.BuildingInfo.type != EBuildingType.ElevatorBottom))
                        extraSpritesSets.Add(spriteSetCaveLight);
                }
            }

            SetExtraRenderers(mask, extraSpritesSets.ToArray());
        }
        else
            SetExtraRenderers(mask);

        // bad ground effect
        if (Location.z == 0 && Config.BADTERRAINEFFECT_TERRAINS.Contains(terrainType) && HasFactoryAround(null))
            badGroundEffect.Activate(true);
        else
            badGroundEffect.Activate(false);
        
        // drill effect
        if (Config.DRILL_TERRAINS.Contains(terrainType) && HasBuildingNeighbor(EBuildingType.Drill, true))
            drillEffect.Activate(true);
        else
            drillEffect.Activate(false);
        
        // puzzle top renderer
        if (terrainInfo.hasSkinPuzzleInfo)
        {
            ETerrainType[] terrainEnumArray;
            switch (terrainType)
            {
                case ETerrainType.Wall:
                case ETerrainType.WallSolid:
                    terrainEnumArray = new[] {ETerrainType.Wall, ETerrainType.WallSolid};
                    break;
                default:
                    terrainEnumArray = new[] {terrainType};
                    break;
            }
            // The puzzle mask treats walls as one type and is built with the other mask flag set.
            // Missing or null parts turn their quarter off.
            bool[,] puzzleMask = GameManager.Instance.CurrentLevel.GetFullMask(Location, terrainEnumArray, true, false);
            Sprite[] sprites4;
            if (SkinPuzzleInfo.TryTakeParts(terrainInfo.skinPuzzleInfo, Location, puzzleMask, out sprites4))
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i >= sprites4.Length || !sprites4[i])
                        topPuzzleParts[i].Activate(false);
                    else
                        topPuzzleParts[i].Item.sprite = sprites4[i];
                }
            }
            else
            {
                foreach (LevelPoolContainer<SpriteRenderer> lpc in topPuzzleParts)
                    lpc.Activate(false);
            }
        }
        else
        {
            foreach (LevelPoolContainer<SpriteRenderer> lpc in topPuzzleParts)
                lpc.Activate(false);
        }
        
        // bottom resource below buildings [change visual from certain deposit type]
        if (noSurfaceBuilding && terrainInfo.bottomResourceSprites.GetSprites(Location, mask) != null)
            bottomResourceFrameAnimation.Item.PlayLoop(terrainInfo.bottomResourceSprites.GetSprites(Location, mask).sprites, terrainInfo.animationSpeed, Location.OffsetXY());
        else
            bottomResourceFrameAnimation.Activate(false);

        // update anomalies alpha
        if (anomalyPI.HasItem)
        {
            // A preview of a different terrain hides the anomaly; any other draw shows it fully.
            anomalyPI.Item.SetColorAlpha(isPreview && terrainType != TerrainType ? 0 : 1);
        }

        RefreshDiscoveryPoint();
        
        // In the tutorial, build spots get the build sprite and terraform spots get the terraform
        // icon with a frame; other cells clear both.
        if (GameManager.Instance.IsTutorial(out GoalsChecklistUI tutorial))
        {
            if (tutorial.IsBuildLocation(Location))
            {
                uiTutorial.Item.sprite = tutorialBuildSprite;
                uiTutorial.Item.color = tutorialBuildSpriteColor;
            } else if (tutorial.IsTerraformLocation(Location, out var terraformType))
            {
                uiTutorial.Item.sprite = DataManager.Instance.GetTerraformInfo(terraformType).icon;
                uiTutorialFrame.Activate(true);
            }
            else
            {
                uiTutorial.Activate(false);
                uiTutorialFrame.Activate(false);
            }
        }
        else
        {
            uiTutorial.Activate(false);
            uiTutorialFrame.Activate(false);
        }
    }
    
    #region Sorting Actions

    /// <summary>
    /// Farther tiles get a larger priority value. Example: 330.7 units away gives 128 + 330 / 32 =
    /// 138. Displays are updated only when the value changes.
    /// </summary>
    public void OnCameraMove(Vector3 posXY)
    {
        int gainerPriority = 128 + (int) Vector3.Distance(posXY, positionLocalCenter) / 32;
        if (audioSource.priority != gainerPriority)
        {
            audioSource.priority = gainerPriority;    
            foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
            {
                if (kvp.Value.HasItem)
                    kvp.Value.Item.SetSoundPriority(audioSource.priority);
            }   
        }
    }
    
    /// <summary>
    /// Re-evaluates the ambient sound and lets each display refresh for the new depth.
    /// </summary>
    public void OnRefreshDepth()
    {
        UpdateSounds();
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
                kvp.Value.Item.OnRefreshDepth();
        }
    }

    #endregion
    
    public void RefreshDisplayTerrain()
    {
        DisplayTerrain(TerrainType);
    }
    
    /// <summary>
    /// Clears marks that are no longer needed: an open Hole, a present anomaly, or an open non-wall
    /// cell for solid floor. Then it shows a point when a dark-point flag and a discovery flag are
    /// both set. The sprite is picked by mark, and resource marks are split further by terrain.
    /// </summary>
    public void RefreshDiscoveryPoint()
    {
        if (!Inited)
            return;
        
        EDiscovery discoveryState = GameManager.Instance.CurrentLevel.GetDiscoveryState(Location);
        if (discoveryState.HasFlag(EDiscovery.Mark_Hole) && TerrainType == ETerrainType.Hole && discoveryState.HasFlag(EDiscovery.Open))
            discoveryState = GameManager.Instance.CurrentLevel.SetDiscoveryState(Location, EDiscovery.Mark_Hole, false);
        if (discoveryState.HasFlag(EDiscovery.Mark_Anomaly) && HasAnomaly())
            discoveryState = GameManager.Instance.CurrentLevel.SetDiscoveryState(Location, EDiscovery.Mark_Anomaly, false);
        if (discoveryState.HasFlag(EDiscovery.Mark_FloorSolid) && !HelperTools.IsWall(TerrainType) && discoveryState.HasFlag(EDiscovery.Open))
            discoveryState = GameManager.Instance.CurrentLevel.SetDiscoveryState(Location, EDiscovery.Mark_FloorSolid, false);
        bool show = (discoveryState & EDiscovery.Mask_DarkDiscoveryPoints) > 0 && (int)(discoveryState & EDiscovery.Mask_Discovery) > 0;
        uiDiscoveryPoint.Activate(show);
        if (show)
        {
            if (discoveryState.HasFlag(EDiscovery.Mark_Hole))
            {
                uiDiscoveryPoint.Item.sprite = discoveryPointSprites[0];
            }
            else if (discoveryState.HasFlag(EDiscovery.Mark_Anomaly))
            {
                uiDiscoveryPoint.Item.sprite = discoveryPointSprites[1];
            }
            else if (discoveryState.HasFlag(EDiscovery.Mark_Resource))
            {
                if (TerrainType == ETerrainType.Geothermal || TerrainType == ETerrainType.RareMetal)
                    uiDiscoveryPoint.Item.sprite = discoveryPointSprites[2];
                else if (TerrainType == ETerrainType.Water || TerrainType == ETerrainType.Ice)
                    uiDiscoveryPoint.Item.sprite = discoveryPointSprites[3];
                else
                    uiDiscoveryPoint.Item.sprite = discoveryPointSprites[4];
            }
            else if (discoveryState.HasFlag(EDiscovery.Mark_FloorSolid))
            {
                uiDiscoveryPoint.Item.sprite = discoveryPointSprites[5];
            }
        }
    }

    /// <summary>
    /// Tops of terrains marked hideTopUnderBuilding are hidden under any non-utility building or an
    /// anomaly.
    /// </summary>
    public void RefreshTopRenderer()
    {
        bool IsShow()
        {
            if (!DataManager.Instance.GetTerrainData(TerrainType).hideTopUnderBuilding)
                return true;
            
            foreach (Building building in GetBuildings())
            {
                if (!building.BuildingInfo.type.IsUtility())
                    return false;
            }

            if (HasAnomaly())
                return false;
            
            return true;
        }

        if (topFrameAnimation.HasItem)
            topFrameAnimation.Item.SpriteRenderer.enabled = IsShow();
    }
    
    /// <summary>
    /// Re-applies every sorting order and z after terrain or layout changes, using the same offsets
    /// as InitLPCs.
    /// </summary>
    public void UpdateOrder()
    {
        TerrainInfo terrainInfo = DataManager.Instance.GetTerrainData(data.terrainType);
        if (TerrainType == ETerrainType.Wall || TerrainType == ETerrainType.WallSolid)
            terrainRenderer.sortingOrder                       = sortingOrder_Positive + 1;
        else
            terrainRenderer.sortingOrder                       = sortingOrder_Negative - Location.x;
        if (bottomFrameAnimation.HasItem)
            bottomFrameAnimation.Item.SpriteRenderer.sortingOrder = sortingOrder_Negative - Location.x;
        if (bottomResourceFrameAnimation.HasItem)
            bottomResourceFrameAnimation.Item.SpriteRenderer.sortingOrder = sortingOrder_Negative + 1 - Location.x;

        for (int i = 0; i < 4; i++)
        {
            if(topPuzzleParts[i].HasItem)
                topPuzzleParts[i].Item.sortingOrder = terrainRenderer.sortingOrder + 1;
        }
        
        if (topFrameAnimation.HasItem)
        {
            topFrameAnimation.Item.SpriteRenderer.sortingOrder = terrainInfo.topOnTop ? sortingOrder_Positive + 1 : sortingOrder_Positive - 2;
            topFrameAnimation.Item.transform.localPosition = new Vector3(topFrameAnimation.Item.transform.localPosition.x,
                                                                         topFrameAnimation.Item.transform.localPosition.y,
                                                                         terrainInfo.topOnTop ? Location.x*0.32f : sortingZ + 0.32f);
        }

        if (bigShadowRenderer.HasItem)
        {
            bigShadowRenderer.Item.sortingOrder = terrainInfo.topOnTop ? sortingOrder_Positive + 1 : sortingOrder_Positive - 2;
            bigShadowRenderer.Item.transform.localPosition = new Vector3(bigShadowRenderer.Item.transform.localPosition.x, bigShadowRenderer.Item.transform.localPosition.y, Location.x*0.32f+0.01f);
        }
        
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>>  kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
                kvp.Value.Item.UpdateOrder(sortingOrder_Negative, sortingOrder_Positive, sortingZ);
        }
    }

    /// <summary>
    /// Remembers the layers and moves their active displays to the highlight sorting layer.
    /// </summary>
    public void HighlightBuildings(List<ELayerType> layerTypes)
    {
        highlightBuildingLayerTypes.Clear();
        highlightBuildingBuildingTypes.Clear();
        highlightBuildingLayerTypes.AddRange(layerTypes);
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && layerTypes.Contains(kvp.Key))
                kvp.Value.Item.UpdateSortingLayer(true, false);
        }
    }
    
    /// <summary>
    /// Remembers the types and reorders the displays that hold a building.
    /// </summary>
    public void HighlightBuildings(List<EBuildingType> buildingTypes)
    {
        highlightBuildingLayerTypes.Clear();
        highlightBuildingBuildingTypes.Clear();
        highlightBuildingBuildingTypes.AddRange(buildingTypes);
        
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem && kvp.Value.Item.HasBuilding)
                kvp.Value.Item.ToggleHighlightOrder(buildingTypes);
        }
    }
    
    /// <summary>
    /// Clears both highlight lists and returns every active display to its normal sorting layer.
    /// </summary>
    public void DehighlightBuildings()
    {
        highlightBuildingLayerTypes.Clear();
        highlightBuildingBuildingTypes.Clear();
        foreach (KeyValuePair<ELayerType,LevelPoolContainer<BuildingDisplay>> kvp in buildingDisplays)
        {
            if (kvp.Value.HasItem)
                kvp.Value.Item.UpdateSortingLayer(false, true);
        }
    }
    #endregion

    #region Deposit Value

    /// <summary>
    /// Deposits start with one layer of value and every other terrain with 0.
    /// </summary>
    private void RefreshValue()
    {
        Value = 0;
        if (TerrainType.IsDeposit())
            Value = DepositLayerValue;
    }
    
    /// <summary>
    /// Adds delta, capped at MaxDepositValue. When a deposit reaches 0, it turns into another
    /// terrain: mineral-type deposits become Sand on the surface and Floor or FloorSolid
    /// underground, and others take the most common neighbour type. Example: 30 − 40 gives −10,
    /// which converts the tile.
    /// </summary>
    public void UpdateValue(int delta)
    {
        if (TerrainType.IsDeposit())
        {
            Value = Mathf.Min(Value + delta, MaxDepositValue);
            if (Value <= 0)
            {
                if(TerrainType == ETerrainType.Mineral || TerrainType == ETerrainType.Silicon || TerrainType == ETerrainType.RareMetal)
                    HelperTools.Set(ESteamAchievement.ExhaustMineralDeposit, 1);
                ETerrainType terrain = TerrainType == ETerrainType.Mineral || TerrainType == ETerrainType.Silicon || TerrainType == ETerrainType.RareMetal
                                           ? Location.z == 0 ? ETerrainType.Sand : GameManager.Instance.CurrentLevel.HasFloorSolid(Location) ? ETerrainType.FloorSolid : ETerrainType.Floor
                                           : GameManager.Instance.CurrentLevel.GetMostCommonNeighborType(Location);
                SetTerrain(terrain, false, true, true);
            }
        }
    }

    /// <summary>
    /// Builds the sprite set id for the level the value would have after delta.
    /// </summary>
    private string GetDepositIdWithValue(int delta = 0)
    {
        return $"deposit_{GetDepositLevelWithValue(delta)}";
    }

    /// <summary>
    /// Zero value is level 0. Otherwise the clamped value minus 1 is divided by the layer size:
    /// with 40, values 1–40 give 0, 41–80 give 1 and 81–120 give 2.
    /// </summary>
    private int GetDepositLevelWithValue(int delta = 0)
    {
        if (Value == 0)
            return 0;
        
        return (Mathf.Clamp(Value + delta, 0, MaxDepositValue) - 1) / DepositLayerValue;
    }
    
    /// <summary>
    /// 120 by default, scaled by the Engineer's value2 and rounded: a value2 of 1.5 would give 180.
    /// </summary>
    private int MaxDepositValue
    {
        get
        {
            int max = 120;
            
            if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Engineer))
                max = Mathf.RoundToInt(max * GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Engineer).value2);

            return max;
        }
    }

    /// <summary>
    /// One deposit layer is 40, or 40 × value2 rounded when the Engineer is active.
    /// </summary>
    private int DepositLayerValue
    {
        get
        {
            if(!GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Engineer))
                return 40;
            
            return Mathf.RoundToInt(40 * GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Engineer).value2);
        }
    }
        
    /// <summary>
    /// Example: 60 of 120 gives 0.5.
    /// </summary>
    public float DepositNormalizedValue { get { return (float)Value / (float)MaxDepositValue; } }
    public int DepostiCurrentLevel { get { return GetDepositLevelWithValue(); } }

    /// <summary>
    /// Scales the deposit and caps it: 80 × 1.5 = 120 fits a 120 cap.
    /// </summary>
    public void SetDepositValueEngineerBonus(float valueCoef)
    {
        if (TerrainType.IsDeposit())
            Value = Mathf.Min(Mathf.RoundToInt(Value * valueCoef), MaxDepositValue);
    }
    #endregion

    #region Anomalies

    #region Info

    /// <summary>
    /// With open set, only anomalies whose state is not the enum's default count.
    /// </summary>
    public bool HasAnomaly(bool open = true)
    {
        return GameManager.Instance.CurrentLevel.TryGetAnomaly(Location, out AnomalyData data) && (!open || (open && data.state != default(EAnomalyState)));
    }
    
    public bool HasAnomaly(out EAnomalyType anomalyType, bool open = true)
    {
        if (GameManager.Instance.CurrentLevel.TryGetAnomaly(Location, out AnomalyData data))
        {
            anomalyType = data.type;
            return !open || (open && data.state != default(EAnomalyState));
        }
        anomalyType = default;
        return false;
    }

    /// <summary>
    /// Restores the stored anomaly's look; Init calls it once the containers exist.
    /// </summary>
    public void SetAnomaly()
    {
        if (GameManager.Instance.CurrentLevel.TryGetAnomaly(Location, out AnomalyData data))
        {
            SetAnomalyState(data, data.state);
        }
    }

    #endregion

    #region Display

    public void SetAnomalyState(EAnomalyState state, bool animate = false)
    {
        if (GameManager.Instance.CurrentLevel.TryGetAnomaly(Location, out AnomalyData data))
        {
            SetAnomalyState(data, state, animate);
        }
    }

    /// <summary>
    /// Open and InResearch first make sure the animator exists and is set up for this anomaly.
    /// Closed plays the completion animation when animate is set, then turns the animator off. A
    /// real state change schedules a colony update before the new state is stored on the anomaly
    /// data.
    /// </summary>
    public void SetAnomalyState(AnomalyData anomaly, EAnomalyState state, bool animate = false, float delay = 0)
    {
        if (state == EAnomalyState.Open || state == EAnomalyState.InResearch)
        {
            if(!anomalyPI.HasItem)
                anomalyPI.Item.Init(anomaly);
        }
        
        if (state == EAnomalyState.Open)
        {
            if (animate)
                anomalyPI.Item.Anim_Reveal(delay);
            anomalyPI.Item.Anim_Idle(0);
        }
        else if (state == EAnomalyState.InResearch)
        {
            anomalyPI.Item.Anim_InResearch(0);
        }
        else if(state == EAnomalyState.Closed)
        {
            if (anomalyPI.HasItem)
            {
                if (animate)
                    anomalyPI.Item.Anim_ResearchComplete(delay);
                anomalyPI.Item.Anim_Action(() =>
                {
                    anomalyPI.Activate(false);
                });
            }
        }
        
        if (anomaly.state != state)
            GameManager.Instance.ScheduledUpdateColony();
        
        anomaly.state = state;
    }
    
    /// <summary>
    /// Does nothing when no anomaly animator is active.
    /// </summary>
    private void SetAnomalyMaterial(Material[] materials)
    {
        if (anomalyPI.HasItem)
            anomalyPI.Item.SetMaterial(materials);
    }

    #endregion

    #endregion
}
