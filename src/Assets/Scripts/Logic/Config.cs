using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple static container class that has no logic but holds constants that are used throughout the game
/// </summary>
public static class Config
{
    #region Various

    public const int HAPPINESS_ROUNDING_DIGITS_NUM = 2;
    public const int GLOBAL_HAPPINESS_ROUNDING_DIGITS_NUM = 1;
    /// <summary>If happiness rise, but drops below this limit, lose the border type</summary>
    public static float happinessGrowthTopThreshold = 0.50f;

    /// <summary>To regain this border type, drop from top value must be better than this</summary>
    public static float happinessGrowthBottomThreshold = 0.25f;

    /// <summary>When type is bad, don't drop unless the bonus is lower than this limit</summary>
    public static float happinessDecayTopThreshold = -1f;

    /// <summary>If happiness raise above this limit, change the bad border type</summary>
    public static float happinessDecayBottomThreshold = -0.5f;

    public static float undergroundHappiness = 0.00f;

    /// <summary>How many resources get refunded when destroying building</summary>
    public static float percentOfResourcesRefunded = .333f;

    /// <summary> Play visit sound for all buildings that are turned on </summary>
    public const bool PLAY_VISITSOUNDS_ONACTIVEBUILD = true;

    /// <summary> When true Huge Resource icons (60 px) will be used</summary>
    public static bool displayHugeResourceIcons = true;
    
	/// <summary> Turn Title displayed It will have more input in the future</summary>
	public static bool displayNewTurnTitle = false;

    public static int numberOfVisibleUndegroundLayersEdges = 0;

    /// <summary>
    /// Chasm never gets gray landscape decorations.
    /// </summary>
    public static ETerrainType[] BADTERRAINEFFECT_TERRAINS = new ETerrainType[] {
        ETerrainType.Ground,
        ETerrainType.Soil,
        ETerrainType.Sand,
        ETerrainType.Wasteland,
        ETerrainType.Geothermal,
        ETerrainType.Mineral,
        ETerrainType.Silicon,
        ETerrainType.RareMetal
    };

    /// <summary>
    /// How a Y coordinate is translated in Z coordinates.
    /// </summary>
    public static readonly Vector3 DEPTH_Y_OFFSET = new Vector3(0, -64f);

    #endregion

    #region Mining and Terraforming

    public static bool GENERATE_RANDOM_TEERRAFORMS = true;

    /// <summary>
    /// When there is a Modal Error and Terraforming is being Canceled, after undoing the terrain's change, should tiles still display as changed.
    /// Example: not enough terratech to terraform, but tile should display as terraformed.
    /// </summary>
    public static bool TERRAFORMING_DISPLAY_CHANGED_TERRAIN_DURING_ERROR = true;
    public const int DEPOSIT_LAYER_VALUE = 40;
    public const int DEPOSIT_MAXVALUE = 120;

    public static readonly ETerrainType[] DRILL_TERRAINS = new ETerrainType[] {
        ETerrainType.Mountain,
        ETerrainType.Wall,
        ETerrainType.Stalactite };

    public const float TERRAFORMING_MIN_MODIFIER = 0.8f;
    public const float TERRAFORMING_MAX_MODIFIER = 1.2f;

    public static float[] TERRAFORMING_SIZE_MODIFIERS =
        new float[] { 1.25f, 1.1f, 1f, 1f, 0.9f, 0.9f,
            TERRAFORMING_MIN_MODIFIER, TERRAFORMING_MIN_MODIFIER,
            TERRAFORMING_MIN_MODIFIER, TERRAFORMING_MIN_MODIFIER };

    public static int TerraformingMinPrice(int terratechPrice) => terratechPrice;

    public static float[] TERRAFORMING_VARIETY_MODIFIERS =
        new float[] { 1.25f, 1f, TERRAFORMING_MIN_MODIFIER, 0.7f, 0.6f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };

    // Happiness based on sustenance supply
    public static float[] HAPPINESS_VALUES = new float[] { float.MinValue, 0.00f, 2f, 3f };

    public static float[] HAPPINESS_VALUES_EXTRA = new float[] { float.MinValue, -1f, 0f, 1f, 2f, 3f };

    public static int[] MONEY_PER_COLONIST = new int[] { 0, 5, 10, 13, 16, 20 };

    /// <summary>Money spent to maintain a worker</summary>
    public const int MONEY_PER_WORKER = -10;

    /// <summary>Cost of refunds.</summary>
    public const int PEOPLE_LEAVING_FINE = 50;

    /// <summary> 1 terratech per 1 recycled item </summary>
    public const int TERRATECH_PER_RECYCLE = 1;

    /// <summary>Classic: Financing subsidy reduces income pay by a multiplier.  Disabled for original game compatibility.</summary>
    public const bool APPLY_SUBSIDY_MULTIPLIER = false;

    public static bool ALLOW_BUILD_DURING_DUST_STORM = false;

    public static bool ALLOW_TRADE_DURING_DUST_STORM = false;

    #endregion  

    #region Science

    public static readonly int[] SCIENCE_PRODUCTION_STEPS = { 3, 6, 10, 12, 15, 17, 20, 24, 28, 30 };
    public static readonly int[] SCIENCE_REQUIRED_RESEARCH = { 1, 3, 5, 7, 9, 11, 13, 17, 21, 25 };

    public const float MONEY_REWARD_PER_SCIENCE_PER_POPULATION = 3;

    #endregion

    #region Hydrology

    public const int SCANNER_STEPEFFORT = 10;   //takes 10 steps with 1 power to search 1 depth of water from anywhere
    public const int SCANNER_MAXSQRDISTANCE = 49;
    public const int SCANNER_MAXSTEPS = 4; //limits scan propagation above 4 steps
    public const int SCANNER_SPEED_REGULAR = 5;
    public const int SCANNER_SPEED_WALL = 7;
    public const int SCANNER_SPEED_STRONG_WALL = 7;
    public const int SCANNER_SPEED_MOUNTAIN = 10;

    //The amount of water available per depth when a water building is built
    public const int HYDROLOGIST_WATERPERDEPTH = 3;

    //How deep the tile needs to be to be recognized by a statue for uncovering cc rewards.  Buildings can no longer be built on this depth.
    public const int STATUE_DEPOSITMINLEVEL = 1;

    #endregion  

    #region Special Effects

    /// <summary>
    /// Buildings that cause quark production to increase by factor N
    /// </summary>
    public static Dictionary<EBuildingType, float> STABLEQUARK_PRODUCTION_MULTIPLIER = new Dictionary<EBuildingType, float>
    {
        { EBuildingType.SpicesFarm, 1.5f },
        { EBuildingType.Factory, 2f },
        { EBuildingType.FactoryGlass, 2 },
        { EBuildingType.FactoryElectronics, 2 },
        { EBuildingType.WaterPump, 2 },
        { EBuildingType.GeothermalPlant, 2 },
        { EBuildingType.Farm, 2 },
        { EBuildingType.UndergroundFarm, 2 }
    };

    public const float UNSTABLEQUARK_PRODUCTION_MULTIPLIER = 5;

    /// <summary>
    /// Buildings that have the anti-frost effect
    /// </summary>
    public readonly static EBuildingType[] ANTI_SUBICE_BUILDINGS =
    {
        EBuildingType.SubIceDome,
        EBuildingType.WaterPump,
        EBuildingType.SwimmingPool
    };

    #endregion

    #region Migration

    public const int MIGRATION_UNITSPERDEPOT = 10;

    #endregion

    #region Trade

    public const int TRADE_REFRESH_FREQUENCY = 5;
    public const int TRADE_MAXOFFERSPERTYPE_BUY = 7;
    public const int TRADE_MAXOFFERSPERTYPE_SELL = 5;
    /// <summary>
    /// Will not generate terraform trade if population is larger than this limit
    /// </summary>
    public const int MAX_TERRAFORM_TRADE_GENERATOR_POPULATION = 200;

    #endregion

    #region Anomalies
    /// <summary>Anomaly Terratech reward is random between these limits</summary>
    public readonly static int[] ANOMALY_REWARD_TERRATECH = new[] { 5, 10 };
    /// <summary>Anomaly Science reward is random between these limits</summary>
    public readonly static int[] ANOMALY_REWARD_SCIENCE = new[] { 10, 20, 30 };

    #endregion

    #region Soft Camera Movement
    public static bool moveCameraOnScreenEdges = false;
    public static bool showTilesEdges = false;
    public static bool pixelPerfectCamera = false;

    public const int POST_DUSTSTORM_FACTOR_TURNS = 3;

    #endregion  

    #region UI

    public const bool SOFT_CAMERA_MOUSE_MOVEMENT = false;
    public const bool DISPLAY_EMOTION_NAME = false;

    public readonly static Building.EPenalty[] SortedConditions = new Building.EPenalty[] {
        Building.EPenalty.IsComplete,
        Building.EPenalty.NoNeighbor,
        Building.EPenalty.NoLight,
        Building.EPenalty.NoWires,
        Building.EPenalty.NoStrongWires,
        Building.EPenalty.NoPipes,
        Building.EPenalty.NoStrongPipes,
        Building.EPenalty.NoPassage,
        Building.EPenalty.NoWorkers
    };

    public readonly static ETerrainType[] SortedTerrains = new ETerrainType[] {
         ETerrainType.Ground,
         ETerrainType.Sand,
         ETerrainType.Wasteland,
         ETerrainType.Soil,
         ETerrainType.Floor,
         ETerrainType.FloorSolid,
         ETerrainType.Stalactite,
         ETerrainType.Canyon,
         ETerrainType.Mountain,
         ETerrainType.Wall,
         ETerrainType.WallSolid,
         ETerrainType.Water,
         ETerrainType.SubIce,
         ETerrainType.Ice,
         ETerrainType.Mineral,
         ETerrainType.Silicon,
         ETerrainType.RareMetal
     };

    public readonly static EBuildingType[] SortedBuildings = new EBuildingType[] {
       EBuildingType.Tunnel,
       EBuildingType.BasicHouse,
       EBuildingType.House,
       EBuildingType.LuxuryHouse,
       EBuildingType.UndergroundHouse,
       EBuildingType.PublicSpace,
       EBuildingType.Restaurant,
       EBuildingType.Park,
       EBuildingType.UndergroundLanterns,
       EBuildingType.SwimmingPool,
       EBuildingType.Statue,
       EBuildingType.Farm,
       EBuildingType.SpicesFarm,
       EBuildingType.UndergroundFarm,
       EBuildingType.Factory,
       EBuildingType.MineralStorage,
       EBuildingType.FactoryGlass,
       EBuildingType.GlassStorage,
       EBuildingType.FactoryElectronics,
       EBuildingType.Gardening,
       EBuildingType.AquaticEcosystem,
       EBuildingType.Bacteria,
       EBuildingType.Moss,
       EBuildingType.Grass,
       EBuildingType.Mushrooms,
       EBuildingType.TradePlatform,
       EBuildingType.TradeDepot
    };

    public readonly static EResourceType[] SortedResources = new EResourceType[] {
        EResourceType.Workers,
        EResourceType.Money,
        EResourceType.Energy,
        EResourceType.Water,
        EResourceType.Food,
        EResourceType.Metal,
        EResourceType.Glass,
        EResourceType.TerraTech,
        EResourceType.Spices,
        EResourceType.Electronics,
        EResourceType.Quarks
    };

    public const int BANKER_MAX_INCOME = 3000;

    #endregion  

    #region Settings

    public const string SETTING_DEBUG = nameof(SETTING_DEBUG);
    public const string SETTING_CAMERA_EDGE = nameof(SETTING_CAMERA_EDGE);
    public const string SETTING_PIXEL_PERFECT = nameof(SETTING_PIXEL_PERFECT);
    public const string SETTING_FPS = nameof(SETTING_FPS);
    public const string SETTING_BULLETS = nameof(SETTING_BULLETS);
    public const string SETTING_FULLSCREEN = nameof(SETTING_FULLSCREEN);
    public const string SETTING_VSYNC = nameof(SETTING_VSYNC);
    public const string SETTING_LINES = nameof(SETTING_LINES);
    public const string SETTING_RESOLUTION_WIDTH = nameof(SETTING_RESOLUTION_WIDTH);
    public const string SETTING_RESOLUTION_HEIGHT = nameof(SETTING_RESOLUTION_HEIGHT);
    public const string SETTING_MASTER_VOLUME = nameof(SETTING_MASTER_VOLUME);
    public const string SETTING_MUSIC_VOLUME = nameof(SETTING_MUSIC_VOLUME);
    public const string SETTING_SOUND_VOLUME = nameof(SETTING_SOUND_VOLUME);
    public const string SETTING_UI_VOLUME = nameof(SETTING_UI_VOLUME);
    public const string SETTING_LANGUAGE = nameof(SETTING_LANGUAGE);
    public const string SETTING_GUI_SCALE = nameof(SETTING_GUI_SCALE);

    #endregion  
}
