/*
 * Holds the design data for one kind of building as a Unity asset: how it looks, where it may be
 * placed, what it costs, consumes, produces and stores, its area effects and its per-level
 * bonuses. Fields tagged with GoogleSheetParam are filled from columns of the balance sheet, and
 * the rest are set in the inspector. The methods only read these fields and answer per-resource
 * questions through switches: placement checks run from IsBuildPossible into the light and terrain
 * tests, and IsProperDepth applies any depth override set by the current scenario objective.
 * BuildingCost reads other buildings' assets through DataManager to subtract discounts, and
 * GetSkin caches the unlocked skin codes on GameManager the first time it needs them.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Video;
using System.Collections.Generic;
using SIDGIN.GoogleSheets;
using System;
using System.Linq;

/// <summary>
/// CreateAssetMenu adds this asset to Unity's Create menu, and the GoogleSheet attribute binds the
/// class to the "BalanceTable" sheet so that the tagged fields below can be imported from it.
/// </summary>
[CreateAssetMenu(fileName = "Building", menuName = "Building/Building")]
[GoogleSheet("BalanceTable")]
public class BuildingInfo : ScriptableObject, IIdentified
{
    /// <summary>
    /// BuildingCost walks these keys in this order, so a resource that is missing here never
    /// appears in a cost. Workers, for example, is priced by GetResourceCost through
    /// constructionWorkers, but it is never part of BuildingCost's result.
    /// </summary>
    public static readonly EResourceType[] CostTypes = new[] { 
        EResourceType.Metal, EResourceType.Glass, EResourceType.Electronics, EResourceType.Spices, EResourceType.TerraTech, EResourceType.Quarks};

    /// <summary>
    /// Pairs a building type with a float value and is stored in bonusFromNeighbors.
    /// </summary>
    [System.Serializable]
    public struct Bonus
    {
        public EBuildingType buildingType;
        public float value;
    }

    /// <summary>
    /// Names a building that this one upgrades, together with a minimum level for it.
    /// IsBuildingUpgrade and IsProperTerrainForUpgrade read the list of these entries.
    /// </summary>
    [System.Serializable]
    public struct UpgradedBuilding
    {
        public EBuildingType buildingType;
        public int minimumUpgradedBuildingLevel;
    }
    
    [Header("Display")]
    public BuildingSkinInfo defaultSkin;
    /// <summary>
    /// GetSkin returns overrideSkin only when this flag is set and the stored skin-code list
    /// contains overrideCode. The override takes priority over the cave skin.
    /// </summary>
    public bool           hasSkinOverride = false;
    public string         overrideCode;
    public BuildingSkinInfo overrideSkin;
    /// <summary>
    /// GetSkin uses caveSkin at any depth above zero when this flag is set.
    /// </summary>
    public bool hasCaveSkin = false;
    public BuildingSkinInfo caveSkin;
    public Color          caveTint = Color.white;
    public int            deltaSortingOrder = 0;
    public bool           hideHalfEnabledFlagAnim = false;
    public bool           hideDisabledFlagAnim = false;
    public int            categoryOrder = int.MaxValue;
    public EBuildingCategoryType categoryType;
    public bool           hasSpecialEffectDescription = false;

    [Header("Data")]
    [GoogleSheetParam("type")]
    public EBuildingType  type;
    /// <summary>
    /// The sign marks an underground-only building and the absolute value is the deepest allowed
    /// depth. A value of -2 allows depths 1 and 2 and rejects depth 0 with UndergroundOnly. A value
    /// of 0 allows only depth 0.
    /// </summary>
    [Tooltip("With minus if only underground")]
    public int            maxDepthToBuild;
    public List<EMapAttribute> requiredMapAttributes;
    public bool hasRequiredSpecialist;
    public ESpecialist requiredSpecialist;

    public List<UpgradedBuilding> upgradedBuildings;
    /// <summary>
    /// IsProperTerrain accepts the terrains allowed for the buildings in upgradedBuildings only
    /// when this flag is set.
    /// </summary>
    public bool upgradedBuildingsOnly = false;

    public ELayerType     layerType;
    public List<ELayerType>     additionalLayerTypes;
    [FormerlySerializedAs("allowedTerrain")]
    public List<ETerrainType> allowedConstructionTerrain;
    [FormerlySerializedAs("allowedBuildings")]
    public List<EBuildingType> allowedConstructionBuildings;
    [FormerlySerializedAs("allowedModules")]
    public List<EModuleType>   allowedConstructionModules;
    public List<EAnomalyType>  allowedConstructionAnomalies;
    public bool isShadowAllowed = false;
    public bool isPassable = false;
    public bool isSwitchOffable;
    public bool requiresStrongPowerLine = false;
    public bool requiresStrongWaterPipe = false;
    public bool requiresAreaNeighbor = false;
    public bool constructionAllowedOnlyIfHasParent = false;

    [Header("Construction")]
    [GoogleSheetParam("metal_cost")]
    public int metalCost;
    [GoogleSheetParam("glass_cost")]
    public int glassCost;
    [GoogleSheetParam("spices_cost")]
    public int spicesCost;
    [GoogleSheetParam("components_cost")]
    public int componentsCost;
    [GoogleSheetParam("terratech_cost")]
    public int terraTechCost;
    [HideInInspector]
    public int constructionTime;
    /// <summary>
    /// GetResourceCost returns this value for Workers.
    /// </summary>
    [HideInInspector]
    public int constructionWorkers;
    public int superquarkCost;

    [Header("Efficiency")]
    [FormerlySerializedAs("bonusType")]
    [GoogleSheetParam("bonus_type")]
    public EBonusType neighborBonusType = EBonusType.None;
    public EUniqueBonusType uniqueBonusFrom;
    [FormerlySerializedAs("bonusFromTerrain")]
    public ETerrainType neighborBonusFromTerrain = ETerrainType.None;
    [FormerlySerializedAs("progressBonusFromNeighbors")]
    public float progressBonusFromTerrain;
    [FormerlySerializedAs("efficiencySteps")]
    [GoogleSheetParam("bonus_values")]
    public int[] efficiencyBonusValues;
    public Bonus[] bonusFromNeighbors;

    public bool isHalfPowerPossible = true;
    public float[] levelBonusValues;
    /// <summary>
    /// A value above zero adds one extra level beyond efficiencyBonusValues. That level pays
    /// extraLevelProgressionEfficiencyBonus and adds the "GROWING" effect line.
    /// </summary>
    public int extraLevelProgressionTime = 0;
    public int extraLevelProgressionEfficiencyBonus = 0;
    public bool IsLeveledUp => neighborBonusType != EBonusType.None;
    public bool IsSpecialBonusType => neighborBonusType == EBonusType.Happiness;

    [Header("Consumption")]
    [GoogleSheetParam("workers_per_turn")]
    public int workersCost;
    [GoogleSheetParam("energy_per_turn")]
    public int energyConsumption;
    [GoogleSheetParam("water_per_turn")]
    public int waterConsumption;
    [GoogleSheetParam("spices_per_turn")]
    public int spicesConsumption;

    [Header("Terraforming")]
    public bool           isTerraforming = false;
    public float          terraformingSpeed;
    /// <summary>
    /// Entry i is the result of terraforming the terrain at index i of allowedConstructionTerrain.
    /// </summary>
    public ETerrainType[] terraformTo;
    public ETerraformAnim terraformAnim;
    public bool              selfDestructOnTerraform = false;

    [Header("Production")]
    [GoogleSheetParam("living_space")]
    public int            bonusCapacity;
    [GoogleSheetParam("energy_prod")]
    public int            bonusEnergy;
    [GoogleSheetParam("research_prod")]
    public int            bonusResearch = 0;
    [GoogleSheetParam("food_prod")]
    public int            bonusFoodPerTurn;
    [GoogleSheetParam("water_prod")]
    public int            bonusWaterPerTurn;
    [GoogleSheetParam("metal_prod")]
    public int            bonusMetalPerTurn;
    [GoogleSheetParam("money_prod")]
    public int            bonusMoneyPerTurn;
    [GoogleSheetParam("spices_prod")]
    public int            bonusSpicesPerTurn;
    [GoogleSheetParam("glass_prod")]
    public int            bonusGlassPerTurn;
    [GoogleSheetParam("components_prod")]
    public int            bonusElectronicsPerTurn;
    /// <summary>
    /// When this list is non-empty, HasProductionBonus is true only for the listed resources.
    /// IsProducing treats a listed resource as produced even if its per-turn field is zero.
    /// </summary>
    public EResourceType[] specialProduction;

    [Header("Effects")]
    [FormerlySerializedAs("bonusHappiness")]
    public int areaBonusHappiness;
    public bool hasAreaOffsetControls = false;
    /// <summary>
    /// When either radius is above zero, HasAreaEffect is true, and that gates the happiness lines
    /// in TryGetEffects.
    /// </summary>
    public float          effectRadius;
    public float          effectHalfRadius;
    public bool moistureGround;
    public bool moistureGroundAround;
    public bool dryGroundAround;
    public bool dryWaterSource;
    public List<EBuildingType> supportedAreaNeighbor;
    public VideoClip      effectVideoClip;

    [Header("Upgrades")]
    [FormerlySerializedAs("buildingUpgrades")]
    public BuildingModuleInfo[] buildingModules;
    
    [Header("Stockpile")]
    [GoogleSheetParam("energy_store")]
    public int energyStockpile;
    /// <summary>
    /// GetStorage, IsStorage and ResourceType all map this field to EResourceType.Metal.
    /// </summary>
    [GoogleSheetParam("metal_store")]
    public int mineralsStockpile;
    [GoogleSheetParam("water_store")]
    public int waterStockpile;
    [GoogleSheetParam("food_store")]
    public int foodStockpile;
    [GoogleSheetParam("glass_store")]
    public int glassStockpile;
    
    public int GetId()
    {
        // The enum value of type is the ID, so two assets that share a type share an ID.
        return (int)type;
    }

    /// <summary>
    /// Finds the position of terraformFrom in allowedConstructionTerrain and returns terraformTo at
    /// that same position. With allowed [Sand, Rock] and terraformTo [Soil, Sand], Rock gives index
    /// 1 and so returns Sand. If terraformFrom is absent, the index ends equal to the list's count,
    /// so terraformTo must hold an entry there for the lookup to succeed.
    /// </summary>
    public ETerrainType TerraformTo(ETerrainType terraformFrom)
    {
        int index = 0;
        foreach (ETerrainType type in allowedConstructionTerrain)
        {
            if (type == terraformFrom)
                break;
            index += 1;
        }
        return terraformTo[index];
    }

    public bool SupportsModule(EModuleType moduleType)
    {
        foreach (BuildingModuleInfo upgrade in buildingModules)
            if (upgrade.type == moduleType)
                return true;

        return false;
    }
    
    /// <summary>
    /// Picks a skin in priority order: the unlocked override, then the cave skin for any depth
    /// above zero, then the default. The code list is read once from the comma-separated
    /// PlayerPrefs key "SKIN_CODES" and stored on GameManager with a flag. All assets share that
    /// copy, so codes saved after the first read are not seen here.
    /// </summary>
    public BuildingSkinInfo GetSkin(int depth = 0)
    {
        if (hasSkinOverride)
        {
            if (!GameManager.Instance.skinCodesInitiated)
            {
                GameManager.Instance.skinCodes = PlayerPrefs.GetString("SKIN_CODES", "").Split(",");
                GameManager.Instance.skinCodesInitiated = true;
            }
            
            if (GameManager.Instance.skinCodes?.Length > 0 && GameManager.Instance.skinCodes.Contains(overrideCode))
            {
                return overrideSkin;
            }
        }

        if (depth > 0 && hasCaveSkin)
        {
            return caveSkin;
        }
        
        return defaultSkin;
    }

    public int SelfBonusHappiness(float efficiencyBonus)
    {
        if (neighborBonusType == EBonusType.Happiness) {
            // The cast truncates toward zero, so a bonus of 2.7 gives 2 happiness.
            return (int) efficiencyBonus;
        }
        else {
            return 0;
        }
    }

    public bool IsDisplayDependsOnNeighbors(int depth)
    {
        // The skin is chosen for the given depth, so a cave skin and a default skin can answer
        // differently for the same building.
        BuildingSkinInfo skin = GetSkin(depth);
        return isPassable || (skin.directionOrientedSprites != null && skin.directionOrientedSprites.Length > 0);
    }

    /// <summary>
    /// Counts one level per bonus value plus one for extra progression, and never returns less than
    /// 1. For example, three values with extraLevelProgressionTime above zero give 4, and an empty
    /// array with no extra progression gives 1.
    /// </summary>
    public int MaxLevel => Mathf.Max(1, efficiencyBonusValues.Length + (extraLevelProgressionTime > 0 ? 1 : 0));

    public bool HasUpgrades => buildingModules != null && buildingModules.Length > 0;
    
    public bool HasAreaEffect => effectRadius > 0 || effectHalfRadius > 0;

    public bool IsBase => type == EBuildingType.Base || type == EBuildingType.Base2;
    public bool IsBuildingUpgrade => (upgradedBuildings.Count > 0);
    public bool IsHouse => bonusCapacity > 0;
    /// <summary>
    /// True when any allowed terrain is a deposit according to HelperTools.IsDeposit.
    /// </summary>
    public bool IsDepositRequired => allowedConstructionTerrain.Any(t => HelperTools.IsDeposit(t));
    public bool IsDemolishCostReducedOnBuilt => HelperTools.IsElevator(type);
    /// <summary>
    /// ResearchCamp always counts as needing a neighbor, both here and for construction on the next
    /// line, whatever its flags say.
    /// </summary>
    public bool IsNeghborRequired => requiresAreaNeighbor || type == EBuildingType.ResearchCamp;
    public bool IsNeghborRequiredToBuild => constructionAllowedOnlyIfHasParent || type == EBuildingType.ResearchCamp;
    public bool IsSupportingAreaNeighbor(EBuildingType type) => supportedAreaNeighbor.Count > 0 && supportedAreaNeighbor.Contains(type);

    /// <summary>
    /// Only these four resources have a consumption field, so every other resource returns 0.
    /// </summary>
    public int GetConsumption(EResourceType resource)
    {
        switch (resource)
        {
            case EResourceType.Workers :
                return workersCost;
            case EResourceType.Energy:
                return energyConsumption;
            case EResourceType.Water:
                return waterConsumption;
            case EResourceType.Spices:
                return spicesConsumption;
            default:
                return 0;
        }
    }

    public bool HasConsumption()
    {
        return workersCost > 0 || energyConsumption > 0 || waterConsumption > 0 || spicesConsumption > 0;
    }

    /// <summary>
    /// Elevator ends need wires even with no energy figures, and a house needs pipes through
    /// bonusCapacity. GetConditions and the discounts in BuildingCost both depend on these two
    /// properties.
    /// </summary>
    public bool IsWireRequired => energyConsumption > 0 || bonusEnergy > 0 || energyStockpile > 0 || type == EBuildingType.ElevatorTop || type == EBuildingType.ElevatorBottom;
    public bool IsPipeRequired => waterConsumption > 0 || bonusWaterPerTurn > 0 || bonusCapacity > 0 || waterStockpile > 0;
    

    public bool IsProducing(EResourceType resource)
    {
        // The special list is checked first, so a listed resource counts as produced regardless of
        // the switch below. Workers has no case here and returns false unless it is listed.
        if(specialProduction.Contains(resource))
            return true;
        switch (resource)
        {
            case EResourceType.Energy:
                return bonusEnergy > 0;
            case EResourceType.Food:
                return bonusFoodPerTurn > 0;
            case EResourceType.Metal:
                return bonusMetalPerTurn > 0;
            case EResourceType.Water:
                return bonusWaterPerTurn > 0;
            case EResourceType.House:
                return bonusCapacity > 0;
            case EResourceType.Research:
                return bonusResearch > 0;
            case EResourceType.Money:
                return bonusMoneyPerTurn > 0;
            case EResourceType.Spices:
                return bonusSpicesPerTurn > 0;
            case EResourceType.Glass:
                return bonusGlassPerTurn > 0;
            case EResourceType.Electronics:
                return bonusElectronicsPerTurn > 0;
            default:
                return false;
        }
    }

    internal bool HasSpecificProduction(EResourceType type) => specialProduction.Contains(type);

    /// <summary>
    /// Only the five resources that have a stockpile field can be stored, and all others return
    /// false.
    /// </summary>
    public bool IsStorage(EResourceType resource)
    {
        switch (resource)
        {
            case EResourceType.Energy:
                return energyStockpile > 0;
            case EResourceType.Food:
                return foodStockpile > 0;
            case EResourceType.Metal:
                return mineralsStockpile > 0;
            case EResourceType.Water:
                return waterStockpile > 0;
            case EResourceType.Glass:
                return glassStockpile > 0;
            default:
                return false;
        }
    }

    public bool HasProductionBonus(EResourceType type)
    {
        // An unset or empty specialProduction grants the bonus to every resource. With [Food] set,
        // only Food returns true.
        return (specialProduction?.Length ?? 0) == 0 || HasSpecificProduction(type);
    }

    /// <summary>
    /// Returns the first match in a fixed order, so a building that yields both energy and water
    /// reports Energy. A building that matches none of the tests reports House.
    /// </summary>
    public EResourceType ResourceType()
    {
        if (bonusEnergy > 0 || energyStockpile > 0)
            return EResourceType.Energy;
        if (bonusWaterPerTurn > 0 || waterStockpile > 0)
            return EResourceType.Water;
        if (bonusMetalPerTurn > 0 || mineralsStockpile > 0)
            return EResourceType.Metal;
        if (bonusFoodPerTurn > 0 || foodStockpile > 0)
            return EResourceType.Food;
        if (bonusGlassPerTurn > 0 || glassStockpile > 0)
            return EResourceType.Glass;
        if (bonusResearch > 0)
            return EResourceType.Research;
        if (bonusMoneyPerTurn > 0)
            return EResourceType.Money;
        if (bonusSpicesPerTurn > 0)
            return EResourceType.Spices;
        return EResourceType.House;
    }

    /// <summary>
    /// The localization key comes from the upper-cased type name, so ResearchCamp looks up
    /// "TITLE_RESEARCHCAMP".
    /// </summary>
    public string Title => HelperTools.Localize("TITLE_" + type.ToString().ToUpper(), ELocalizationCategory.Buildings);

    public string Description
    {
        get
        {
            if (type == EBuildingType.Statue)
            {
                // The start index is random on every read, so the statue text can change each time
                // the property is read.
                int randomIndex = UnityEngine.Random.Range(0, DataManager.Instance.ksNamesForStatue.Length);
                string names = "";
                for (int i = 0; i < 5; i++)
                {
                    // The modulo wraps around the name list. With seven names and a start of 5,
                    // the indices are 5, 6, 0, 1, 2. A list shorter than five names repeats some
                    // of them.
                    int index = (randomIndex + i) % DataManager.Instance.ksNamesForStatue.Length;
                    names += "<color=yellow>" + DataManager.Instance.ksNamesForStatue[index] + "</color>" + (i == 4 ? "" : ", ");
                }                        
                string suffix = " " + string.Format(HelperTools.Localize("STATUE_SUFFIX", ELocalizationCategory.Buildings), names); 
                return HelperTools.LocalizeUpper(string.Format("DESCRIPTION_{0}", type), ELocalizationCategory.Buildings) + suffix;
            }
            return HelperTools.LocalizeUpper(string.Format("DESCRIPTION_{0}", type), ELocalizationCategory.Buildings);
        }
    }

    /// <summary>
    /// Scales the base value by the enabled modifier, rounds it, and adds the efficiency bonus only
    /// when the modifier is at least 1. With bonusEnergy 10 and a bonus of 3, a modifier of 0.5
    /// gives 5 and a modifier of 1 gives 13. Mathf.RoundToInt rounds halves to even, so 0.5 × 5 =
    /// 2.5 gives 2. Workers and House both read bonusCapacity.
    /// </summary>
    public int GetProduction(EResourceType type, float buildingEnabledModifier, int efficiencyBonus)
    {
        switch (type)
        {
            case EResourceType.Energy:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusEnergy) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Workers:
            case EResourceType.House:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusCapacity) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Food:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusFoodPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Spices:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusSpicesPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Water:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusWaterPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Metal:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusMetalPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Research:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusResearch) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Money:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusMoneyPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Glass:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusGlassPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Electronics:
                return Mathf.RoundToInt(buildingEnabledModifier * bonusElectronicsPerTurn) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            default:
                break;
        }
        return 0;
    }

    /// <summary>
    /// Uses the same formula as GetProduction, applied to the stockpile fields. Resources without a
    /// stockpile field return 0.
    /// </summary>
    public int GetStorage(EResourceType type, float buildingEnabledModifier, int efficiencyBonus)
    {
        switch (type)
        {
            case EResourceType.Energy:
                return Mathf.RoundToInt(buildingEnabledModifier * energyStockpile) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Food:
                return Mathf.RoundToInt(buildingEnabledModifier * foodStockpile) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Water:
                return Mathf.RoundToInt(buildingEnabledModifier * waterStockpile) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Metal:
                return Mathf.RoundToInt(buildingEnabledModifier * mineralsStockpile) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            case EResourceType.Glass:
                return Mathf.RoundToInt(buildingEnabledModifier * glassStockpile) + (buildingEnabledModifier >= 1 ? efficiencyBonus : 0);
            default:
                break;
        }
        return 0;
    }
    
    /// <summary>
    /// Checks depth against maxDepthToBuild, which the current scenario objective may tighten when
    /// canOverride is set.
    /// </summary>
    public bool IsProperDepth(int depth, bool canOverride, out Tile.EBuildError error)
    {
        int maxDepth = maxDepthToBuild;
        if (canOverride)
        {
            if (GameManager.Instance != null)
            {
                PlayData playData = GameManager.Instance.PlayData;
                // The range check skips the override when there is no current objective, for
                // example when the index is -1 or past the last condition.
                if (playData.ProgressionCurrentObjectiveIndex >= 0 && playData.ProgressionCurrentObjectiveIndex < playData.scenarioData.mainVictoryConditions.Length)
                {
                    ScenarioData.VictoryCondition condition = playData.scenarioData.mainVictoryConditions[playData.ProgressionCurrentObjectiveIndex];
                    if (condition.overriddenMaxDepthToBuild > 0)
                    {
                        if (type == EBuildingType.ElevatorTop)
                        {
                            // to keep achievable by one elevator
                            maxDepth = condition.overriddenMaxDepthToBuild - 1;
                        }
                        else
                        {
                            // 2 different behavior: whole map vs separate depths
                            if (maxDepthToBuild > 0)
                                maxDepth = Mathf.Min(maxDepth, condition.overriddenMaxDepthToBuild);
                            else
                                maxDepth = Mathf.Max(maxDepth, -condition.overriddenMaxDepthToBuild);
                        }
                    }
                }
            }
        }

        // The depth test uses the absolute value, and the separate depth-0 test below enforces the
        // underground-only sign.
        if (depth > Mathf.Abs(maxDepth))
        {
            error = Tile.EBuildError.TooDeep;
            return false;
        }
        else if (depth == 0 && maxDepth < 0)
        {
            error = Tile.EBuildError.UndergroundOnly;
            return false;
        }
        else
        {
            error = Tile.EBuildError.None;
            return true;
        }
    }

    public bool IsBuildPossible(Tile tile, ETerrainType terrainType, bool includeWarnings = false)
    {
        Tile.EBuildError errorType = Tile.EBuildError.None;
        Tile.EBuildWarning warningType = Tile.EBuildWarning.None;
        // Wraps the full overload for callers that only need the yes-or-no answer.
        return IsBuildPossible(tile, terrainType, ref errorType, ref warningType, includeWarnings);
    }

    public bool IsBuildPossible(Tile tile, ETerrainType terrainType, ref Tile.EBuildError errorType, ref Tile.EBuildWarning warningType, bool includeWarnings = false)
    {
        // A terrain value of -100 or below is mapped to the value's negation minus 100, so -103
        // becomes 3.
        if ((int)terrainType <= -100)
            terrainType = (ETerrainType)((int)terrainType * -1 - 100);

        if (!IsHavingProperLight(tile))
        {
            // A shadow problem only sets a warning, and it affects the result only when
            // includeWarnings is true.
            warningType = Tile.EBuildWarning.HasShadow;
        }

        if (!IsProperTerrain(tile, terrainType))
        {
            errorType = Tile.EBuildError.WrongTerrain;
        }
        // errorType is set here but never reset, so a caller who passes in an error other than
        // None always gets false.
        return errorType == Tile.EBuildError.None && (!includeWarnings || warningType == Tile.EBuildWarning.None);
    }

    public bool IsHavingProperLight(Tile tile)
    {
        // A shaded tile is still accepted if the building allows shadow or if the tile holds the
        // module with the enum's default value.
        if (tile.IsInShadow && !isShadowAllowed && !tile.HasModule(new EModuleType[] { default(EModuleType) }))
            return false;
        return true;
    }

    /// <summary>
    /// Accepts listed terrain first. Otherwise it accepts an upgrade-only building whose upgraded
    /// buildings allow the terrain. Failing that, it accepts the tile if it already holds an
    /// allowed building or module, or an allowed anomaly found with HasAnomaly's flag set to true.
    /// </summary>
    public bool IsProperTerrain(Tile tile, ETerrainType terrainType)
    {
        if (!allowedConstructionTerrain.Contains(terrainType))
        {
            if (!IsBuildingUpgrade || !upgradedBuildingsOnly || !IsProperTerrainForUpgrade(terrainType))
            {
                if (tile.HasBuilding(allowedConstructionBuildings.ToArray()) || tile.HasModule(allowedConstructionModules.ToArray()))
                    return true;
                if (tile.HasAnomaly(out EAnomalyType anomalyType, true) && allowedConstructionAnomalies.Contains(anomalyType))
                    return true;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Looks up each upgraded building's asset through DataManager and returns true on the first
    /// one whose allowed terrains include terrainType.
    /// </summary>
    bool IsProperTerrainForUpgrade(ETerrainType terrainType)
    {
        foreach (UpgradedBuilding building in upgradedBuildings)
        {
            if (DataManager.Instance.GetBuildingInfo(building.buildingType).allowedConstructionTerrain.Contains(terrainType))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Levels are numbered from 1. Take values [2, 4, 6] with extra progression and an extra bonus
    /// of 9: level 4 or 5 gives 9, and level 0 is clamped to 1 and gives 2. Without extra
    /// progression, level 5 is clamped to 3 and gives 6.
    /// </summary>
    public int GetEfficiencyBonus(int level)
    {
        if (!IsLeveledUp)
            return 0;
        if (extraLevelProgressionTime > 0 && level > efficiencyBonusValues.Length) {
            return extraLevelProgressionEfficiencyBonus;
        }
        else {
            level = Mathf.Clamp(level, 1, efficiencyBonusValues.Length);
            return efficiencyBonusValues[level - 1];
        }
    }
    
    /// <summary>
    /// Electronics is priced by componentsCost, and any resource without a case costs 0.
    /// </summary>
    public int GetResourceCost(EResourceType type)
    {
        switch (type)
        {
            case EResourceType.Metal:
                return metalCost;
            case EResourceType.Glass:
                return glassCost;
            case EResourceType.Electronics:
                return componentsCost;
            case EResourceType.Spices:
                return spicesCost;
            case EResourceType.TerraTech:
                return terraTechCost;
            case EResourceType.Workers:
                return constructionWorkers;
            case EResourceType.Quarks:
                return superquarkCost;
        }
        return 0;
    }

    /// <summary>
    /// For each key in CostTypes, takes the price and subtracts what is already on the tile and any
    /// wire or pipe that is already laid. Only positive remainders are kept, so a key disappears
    /// when discounts cover it. For example, metal 10 minus a demolish refund of 3 minus a pipe
    /// price of 2 gives 5, while 3 minus 5 drops the key. A state of 0 means nothing is laid, and 2
    /// means a strong line or pipe.
    /// </summary>
    public Dictionary<EResourceType, int> BuildingCost(int currentTurnNumber, bool upgrading, int wiresState, int pipesState, Building existingBuilding = null)
    {
        BuildingInfo elevatorTopInfo = DataManager.Instance.GetBuildingInfo(EBuildingType.ElevatorTop);

        Dictionary<EResourceType, int> cost = new Dictionary<EResourceType, int>();
        foreach (EResourceType key in CostTypes)
        {
            int buildingCost;
            // The bottom elevator is priced from the top elevator's asset, not from its own
            // fields.
            if (type == EBuildingType.ElevatorBottom) 
                buildingCost = elevatorTopInfo.GetResourceCost(key);
            else
                buildingCost = GetResourceCost(key);
            
            // Bases pay their full listed price, with no discounts applied.
            if (IsBase)
            {
                if (buildingCost > 0)
                {
                    cost.Add(key, buildingCost);
                }
                continue;
            }
            
            if (existingBuilding != null)
            {
                // A passable building placed on a tunnel is discounted by the tunnel's full build
                // price, not by its demolish value.
                if (isPassable && existingBuilding.BuildingInfo.type == EBuildingType.Tunnel)
                {
                    // if new passage on tunnel then discount all tunnel price
                    buildingCost -= existingBuilding.BuildingInfo.GetResourceCost(key);
                }
                else
                {
                    buildingCost -= existingBuilding.DemolishCost(key, upgrading, false, currentTurnNumber);
                }
            }
                
            if (IsPipeRequired && pipesState > 0)
            {
                // The strong pipe's price is subtracted only when this building needs strong pipes
                // and a strong pipe is present. Otherwise the regular pipe's price is used even
                // when state is 2. Wires on the next check follow the same rule.
                if (requiresStrongWaterPipe && pipesState == 2)
                    buildingCost -= DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipeStrong).GetResourceCost(key);
                else
                    buildingCost -= DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe).GetResourceCost(key);
            }
            if (IsWireRequired && wiresState > 0)
            {
                if (requiresStrongPowerLine && wiresState == 2)
                    buildingCost -= DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLineStrong).GetResourceCost(key);
                else
                    buildingCost -= DataManager.Instance.GetBuildingInfo(EBuildingType.PowerLine).GetResourceCost(key);
            }
                
            if (buildingCost > 0)
            {
                cost.Add(key, buildingCost);
            }
        }
        return cost;
    }

    /// <summary>
    /// Builds the localized effect lines and their icons in a fixed order and returns whether any
    /// were added. When hasNoiseFilter is set, the negative lines for unhappiness and dry ground
    /// are left out.
    /// </summary>
    public bool TryGetEffects(out List<(string, Sprite)> effects, bool hasNoiseFilter = false)
    {
        (string, Sprite) LocalizeWithFormat(string subKey, bool effectNoStuck)
        {
            // The localized string receives areaBonusHappiness as argument {0} and the neighbor
            // list as {1}. The icon is looked up with the same subKey, and the flag appends the
            // yellow no-stack note.
            string result = string.Format( 
                HelperTools.LocalizeUpper("EFFECT_DESCRIPTION_" + subKey, ELocalizationCategory.Buildings),
                areaBonusHappiness, GetParam_Neighbors());            
            if(effectNoStuck)
                result += " <color=yellow>" + HelperTools.Localize("EFFECT_NO_STACK", ELocalizationCategory.Buildings) + "</color>";
            
            Sprite effectSprite = DataManager.Instance.GetEffectSprite(subKey);
            return (result, effectSprite);
        }

        // Joins the localized titles of supportedAreaNeighbor with ", ", wraps each in yellow
        // color tags, and uses the same TITLE_ key scheme as Title.
        string GetParam_Neighbors()
        {
            string result = "";
            for (int i = 0; i < supportedAreaNeighbor.Count; i++)
            {
                if (i > 0)
                    result += ", ";
                result += "<color=yellow>" + HelperTools.Localize("TITLE_" + supportedAreaNeighbor[i].ToString().ToUpper(), ELocalizationCategory.Buildings) + "</color>";
            }
            return result;
        }
        
        effects = new List<(string, Sprite)>();
        
        if (HasAreaEffect && areaBonusHappiness > 0)
            effects.Add( LocalizeWithFormat("HAPPINESS", true) );
        
        if (HasAreaEffect && areaBonusHappiness < 0 && !hasNoiseFilter)
            effects.Add( LocalizeWithFormat("UNHAPPINESS", false) );

        if (supportedAreaNeighbor.Count > 0)
        {
            // The in-area wording is used when the effect can be offset or reaches beyond a radius
            // of 1.
            if (hasAreaOffsetControls || effectRadius > 1)
                effects.Add(LocalizeWithFormat("supportedAreaNeighbor_IN_AREA", false));
            else
                effects.Add(LocalizeWithFormat("supportedAreaNeighbor", false));
        }
        if (moistureGround)
            effects.Add( LocalizeWithFormat("moistureGround", false) );
        if (moistureGroundAround)
            effects.Add( LocalizeWithFormat("moistureGroundAround", false) );

        if (dryGroundAround && !hasNoiseFilter)
            effects.Add( LocalizeWithFormat("dryGroundAround", false) );

        if (dryWaterSource)
            effects.Add( LocalizeWithFormat("dryWaterSource", false) );
        if (neighborBonusType == EBonusType.Happiness)
            effects.Add( LocalizeWithFormat("DEVELOPMENT_INCREASES_HAPPINESS", false) );
        if (hasSpecialEffectDescription)
            effects.Add( LocalizeWithFormat(type.ToString(), false) );
        if(isTerraforming)
            effects.Add( LocalizeWithFormat("DISPOSABLE", false) );
        if (extraLevelProgressionTime > 0)
            effects.Add( LocalizeWithFormat("GROWING", false) );
            
        return effects.Count > 0;
    }

    /// <summary>
    /// Lists the penalties this building can suffer. For wires and for pipes, the strong and
    /// regular penalties exclude each other because each pair tests the same flag both ways.
    /// </summary>
    public List<Building.EPenalty> GetConditions()
    {
        List<Building.EPenalty> penalties = new List<Building.EPenalty>();

        if(!isShadowAllowed)
            penalties.Add(Building.EPenalty.NoLight);
        if(IsWireRequired && requiresStrongPowerLine)
            penalties.Add(Building.EPenalty.NoStrongWires);
        if(IsWireRequired && !requiresStrongPowerLine)
            penalties.Add(Building.EPenalty.NoWires);
        if(IsPipeRequired && requiresStrongWaterPipe)
            penalties.Add(Building.EPenalty.NoStrongPipes);
        if(IsPipeRequired && !requiresStrongWaterPipe)
            penalties.Add(Building.EPenalty.NoPipes);
        if(isPassable)
            penalties.Add(Building.EPenalty.NoPassage);
        if(IsNeghborRequired)
            penalties.Add(Building.EPenalty.NoNeighbor);
        
        return penalties;
    }

    public bool MatchMapAttribute(EMapAttribute[] attributes)
    {
        // No requirements, or a null input, always match. Otherwise a single shared attribute is
        // enough: required [A] and given [B, A] match, while an empty given array does not.
        if (requiredMapAttributes == null || requiredMapAttributes.Count == 0 || attributes == null)
            return true;
        
        foreach (EMapAttribute attribute in attributes)
            if (requiredMapAttributes.Contains(attribute))
                return true;
        return false;
    }

    /// <summary>
    /// The first group in DataManager.orderedBuildings that contains type decides the order, and
    /// its type array is handed back. A type found in no group falls back to the Other group's
    /// array.
    /// </summary>
    public static EBuildingOrder GetOrder(EBuildingType type, out EBuildingType[] orderedTypes)
    {
        var ogs = DataManager.Instance.orderedBuildings;
        for (int i = 0; i < ogs.Length; i++)
        {
            if (ogs[i].value2.Contains(type))
            {
                orderedTypes = ogs[i].value2;
                return ogs[i].value1;
            }
        }
        orderedTypes = ogs.GetByValue1(EBuildingOrder.Other);
        return EBuildingOrder.Other;
    }
}
