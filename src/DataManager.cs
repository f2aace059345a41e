/*
 * Holds the game's configuration data (buildings, techs, modules, terraform patterns, terrain,
 * scenarios, sprites, trading, anomalies and UI sounds) as serialized fields on one scene object
 * and answers lookups against them. Most getters scan a list from the start and return the first
 * entry whose type or id matches, or null when nothing does. The sprite getters and GetTerrainData
 * use the enum's integer value as an array index, so array order must follow the enum order.
 * Building queries and GetAllBuildingsInfoInCategory read GameManager.Instance, so that object
 * must exist before they are called. Random pattern selection builds a weighted pool and, if the
 * pool is empty, retries once with broader criteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DataManager : MonoBehaviour
{

    private static DataManager instance;

    /// <summary>
    /// Looks up the first DataManager in the scene on first access and caches it. While none exists
    /// it returns null and searches the scene again on every access.
    /// </summary>
    public static DataManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DataManager>();
            }
            return instance;
        }
    }

    [SerializeField] private List<BuildingInfo> buildingsInfo = new List<BuildingInfo>();
    [SerializeField] private List<TerraformPatternInfo> terraformPatternsInfo = new List<TerraformPatternInfo>();
    [SerializeField] private TerraformInfo[] terraformInfo;
    [SerializeField] private TerraformAnimInfo[] terraformAnimInfos;
    /// <summary>
    /// Indexed directly by non-negative ETerrainType values. Negative values go to
    /// terrainDataNegativeIndex instead (see GetTerrainData).
    /// </summary>
    public TerrainInfo[] terrainData;
    public TerrainInfo[] terrainDataNegativeIndex;
    [SerializeField] private BorderAnimInfo[] borderAnimInfos;
    [SerializeField] private Texture[] lookupTextures;
    [SerializeField] private ScenarioInfo[] scenarioData;
    [SerializeField] private Sprite[] modifierSprites;
    [SerializeField] private Sprite[] resourceSprites;
    [SerializeField] private Sprite[] atlasSritesUI;
    [SerializeField] private Sprite[] bannerSrites;

    /// <summary>
    /// Pairs an effect name with its sprite. GetEffectSprite matches names case-insensitively,
    /// unlike the atlas and banner lookups.
    /// </summary>
    [SerializeField] private Set2<string, Sprite>[] effectSrites;
    
    public string[] ksNamesForStatue;
    
    [SerializeField] public List<TechInfo> technologiesInfo = new List<TechInfo>();
    [SerializeField] public List<BuildingModuleInfo> modulesInfo = new List<BuildingModuleInfo>();
    [SerializeField] public List<TradingInfo> tradingInfo = new List<TradingInfo>();
    [SerializeField] public List<AnomalyInfo> anomalyInfo = new List<AnomalyInfo>();
    [Header("Audio")]
    public SoundInfo mouseDownAudio;
    public SoundInfo mouseUpAudio;
    public SoundInfo mouseEnterAudio;
    public SoundInfo mouseExitAudio;
    [Header("Google sheet syncing")]
    public GoogleSheetInfo googleSheetInfo;
    public Set2<EBuildingOrder, EBuildingType[]>[] orderedBuildings;
    
    public ScenarioInfo[] GetScenarios()
    {
        return scenarioData;
    }
    
    /// <summary>
    /// Returns a new list holding the scenarios whose playType matches. The list is empty, not
    /// null, when none match.
    /// </summary>
    public List<ScenarioInfo> GetScenarios(ScenarioInfo.EPlayType playType)
    {
        List<ScenarioInfo> scenarios = new List<ScenarioInfo>();
        
        foreach (ScenarioInfo scenario in scenarioData)
        {
            if (scenario.playType == playType)
            {
                scenarios.Add(scenario);
            }
        }
        
        return scenarios;
    }

    /// <summary>
    /// A pattern must first pass generator.IsFitting. It is then skipped only if patternsToIgnore
    /// is non-null and contains it, so a null ignore list keeps every fitting pattern.
    /// </summary>
    public List<TerraformPatternInfo> GetTerraformingPatterns(GameEvents.TerraformingScenarioData.Generator generator, List<TerraformPattern> patternsToIgnore = null)
    {
        List<TerraformPatternInfo> infos = new List<TerraformPatternInfo>();
        
        foreach (var patternInfo in terraformPatternsInfo)
        {
            if (generator.IsFitting(patternInfo))
            {
                if (patternsToIgnore?.Contains(patternInfo.pattern) == true) continue;

                infos.Add(patternInfo);
            }
        }

        return infos;
    }

    /// <summary>
    /// The last array entry is reserved for depth -1, and depths at or past the last index clamp to
    /// the second-to-last. With 5 entries, depths 0 to 3 map directly, depth 4 or 9 gives index 3,
    /// and -1 gives index 4.
    /// </summary>
    public BorderAnimInfo GetBorderAnimInfo(int depth)
    {
        if (depth == -1)
        {
            return borderAnimInfos[borderAnimInfos.Length - 1]; 
        }
        if (depth >= borderAnimInfos.Length - 1)
        {
            return borderAnimInfos[borderAnimInfos.Length - 2]; 
        }
        return borderAnimInfos[depth];
    }

    public Texture GetLookupTexture(int id)
    {
        // Ids beyond the array fall back to the last texture.
        if (id >= lookupTextures.Length)
        {
            return lookupTextures[lookupTextures.Length - 1];
        }
        return lookupTextures[id];
    }

    public TechInfo GetTechInfo(string id)
    {
        foreach (TechInfo techInfo in technologiesInfo)
        {
            if (techInfo.id == id)
                return techInfo;
        }

        return null;
    }

    /// <summary>
    /// An unlock whose maxLevel equals the request returns that tech at once. Otherwise, among
    /// unlocks with a higher maxLevel, a later tech replaces the candidate when its level is at or
    /// below the candidate's, so the lowest such level tends to win. Example for request 2: tech A
    /// up to 4 becomes the candidate, then B up to 3 replaces it, and a later C at exactly 2
    /// returns immediately. Returns null when no tech qualifies.
    /// </summary>
    public TechInfo GetRequiredTechnology(EBuildingType buildingType, int maxLevel)
    {
        TechInfo techInfo = null;

        foreach(TechInfo info in technologiesInfo)
        {
            foreach (TechInfo.TechUnlockable unlockable in info.unlockableBuildings)
            {
                if (unlockable.buildingInfo.type == buildingType && unlockable.maxLevel >= maxLevel)
                {
                    if (unlockable.maxLevel == maxLevel)
                    {
                        return info;
                    }
                    
                    if (techInfo == null)
                    {
                        techInfo = info;
                    }
                    else
                    {
                        foreach(TechInfo.TechUnlockable unlockable2 in techInfo.unlockableBuildings)
                        {
                            // unlockable belongs to the tech being examined, while unlockable2 is
                            // the current candidate's entry for the same building type.
                            if (unlockable2.buildingInfo.type == buildingType && unlockable.maxLevel <= unlockable2.maxLevel)
                            {
                                techInfo = info;
                                break;
                            }
                        }
                        
                    }
                }
            }
            
        }

        return techInfo;
    }

    /// <summary>
    /// Returns the first tech whose unlockable modules include the type. Techs with a null module
    /// list are skipped.
    /// </summary>
    public TechInfo GetRequiredTechnology(EModuleType upgradeType)
    {
        foreach (TechInfo info in technologiesInfo)
        {
            if (info.unlockableModules != null)
            {
                foreach (BuildingModuleInfo moduleInfo in info.unlockableModules)
                {
                    if (moduleInfo.type == upgradeType)
                        return info;
                }
            }

        }

        return null;
    }

    public ScenarioInfo GetDefaultScenarioInfo()
    {
        // The default scenario is the first entry of scenarioData.
        return scenarioData[0];
    }

    public ScenarioInfo GetScenarioInfo(string id)
    {
        // Null or empty ids return null before any search. Otherwise ids compare
        // case-insensitively with invariant culture.
        if (string.IsNullOrEmpty(id)) return null;

        foreach (ScenarioInfo scenarioInfo in scenarioData)
        {
            if (scenarioInfo.id.Equals(id, StringComparison.InvariantCultureIgnoreCase))
            {
                return scenarioInfo;
            }
        }

        return null;
    }

    public List<BuildingInfo> GetAllBuildingsInfoInCategory(EBuildingCategoryType category)
    {
        // The None category returns null rather than an empty list. Only buildings that
        // GameManager reports as available are included.
        if (category == EBuildingCategoryType.None) return null;

        List<BuildingInfo> infos = new List<BuildingInfo>();

        foreach (BuildingInfo info in buildingsInfo)
        {
            if (info.categoryType == category)
            {
                if (GameManager.Instance.IsBuildingAvailable(info.type))
                {
                    infos.Add(info);
                }
            }
        }

        return infos;
    }

    /// <summary>
    /// Picks a pattern at random with weighting. Each pattern that passes the filters is added to
    /// the pool as many times as its probability, so probability 3 is three times as likely as 1,
    /// and 0 excludes the pattern. Complexity or value set to Any on either the option or the
    /// pattern matches anything.
    /// </summary>
    public TerraformPattern GetRandomTerraformingPattern(TerraformOption terraformingOption, List<TerraformPattern> ignorePatterns = null, List<ETerraformType> mandatoryTerraforms = null)
    {
        List<TerraformPattern> patterns = new List<TerraformPattern>();

        foreach(TerraformPatternInfo info in terraformPatternsInfo)
        {
            if (info.type != terraformingOption.terraformingCategory) continue;
            if (terraformingOption.terraformingComplexity != EComplexity.Any && info.complexity != EComplexity.Any && info.complexity != terraformingOption.terraformingComplexity) continue;
            if (terraformingOption.terraformingValue != EValue.Any && info.value != EValue.Any && terraformingOption.terraformingValue != info.value) continue;
            if(ignorePatterns!=null && ignorePatterns.Contains(info.pattern)) continue;

            if (mandatoryTerraforms != null)
            {
                // An empty mandatory list accepts every pattern. A non-empty list requires the
                // pattern to contain at least one of the listed terraforms.
                bool hasOneNeededTerraform = mandatoryTerraforms.Count == 0;

                if (!hasOneNeededTerraform)
                {
                    foreach (ETerraformType mandatoryTerraform in mandatoryTerraforms)
                    {
                        if (info.pattern.HasTerraform(mandatoryTerraform))
                        {
                            hasOneNeededTerraform = true;
                            break;
                        }
                    }
                }

                if (!hasOneNeededTerraform)
                {
                    continue;
                }
            }
            
            for (int i = 0; i < info.probability; i++)
            {
                patterns.Add(info.pattern);
            }
        }

        // When nothing matched, the error is logged and the search is retried with only the
        // category kept. The retry drops the ignore and mandatory lists, so an ignored pattern may
        // be returned. If the option was already that broad, null is returned, which also stops
        // the recursion.
        if (patterns.Count == 0)
        {
            Debug.LogError($"Can't find: {terraformingOption.terraformingCategory} {terraformingOption.terraformingComplexity} {terraformingOption.terraformingValue}");
            if (terraformingOption.terraformingComplexity == EComplexity.Any && terraformingOption.terraformingValue == EValue.Any && ignorePatterns == null && mandatoryTerraforms == null)
            {
                return null;
            }
            return GetRandomTerraformingPattern(
                new TerraformOption(terraformingOption.terraformingCategory, EComplexity.Any, EValue.Any));
        }
        
        // The integer Random.Range excludes its upper bound, so every index in the pool is
        // reachable.
        return patterns[UnityEngine.Random.Range(0, patterns.Count)];
    }
    
    /// <summary>
    /// Picks uniformly from all patterns, ignoring category and probability.
    /// </summary>
    public TerraformPattern GetRandomTerraformingPattern()
    {
        return terraformPatternsInfo[UnityEngine.Random.Range(0, terraformPatternsInfo.Count)].pattern;
    }
    
    public List<BuildingInfo> BuildingInfos => buildingsInfo;

    public BuildingInfo GetBuildingInfo(EBuildingType buildingType)
    {
        foreach (BuildingInfo info in buildingsInfo)
        {
            if (info.type == buildingType)
                return info;
        }

        return null;
    }

    public BuildingModuleInfo GetModuleInfo(EModuleType upgradeType)
    {
        foreach (BuildingModuleInfo buildingModuleInfo in modulesInfo)
        {
            if (buildingModuleInfo.type == upgradeType)
                return buildingModuleInfo;
        }

        return null;
    }

    public TerraformInfo GetTerraformInfo(ETerraformType terraformType)
    {
        foreach (TerraformInfo info in terraformInfo)
        {
            if (info.type == terraformType)
                return info;
        }
        return null;
    }

    public TerraformAnimInfo GetTerraformAnimInfo(ETerraformAnim terraformAnimType, bool cave = false)
    {
        // The None anim type returns null. For a matching entry, the cave variant is returned only
        // when cave is requested and the entry has one; otherwise the base entry is returned.
        if (terraformAnimType == ETerraformAnim.None) return null;

        foreach (TerraformAnimInfo info in terraformAnimInfos)
        {
            if (info.AnimType == terraformAnimType)
            {
                if (cave == false || info.HasCaveAnim == false)
                    return info;

                return info.caveAnimInfo;

            }

        }
        return null;
    }

    public TerrainInfo GetTerrainData(ETerrainType terrainType)
    {
        // Values at or below -100 are first remapped to -(v) - 100, so -105 becomes 5 and -100
        // becomes 0.
        if ((int) terrainType <= -100)
            terrainType = (ETerrainType) (-(int) terrainType - 100);

        // Remaining negatives index the second array as -1 - v, so -1 maps to index 0 and -3 to
        // index 2.
        if ((int)terrainType < 0)
            return terrainDataNegativeIndex[-1 - (int) terrainType];
        return terrainData[(int)terrainType];
    }

    public Sprite GetTerrainSprite(ETerrainType terrainType, bool isUnderground = false)
    {
        TerrainInfo info = GetTerrainData(terrainType);

        // Underground lookups use the cave skin when the terrain defines one.
        if (isUnderground && info.hasSkinCaveInfo)
        {
            info = info.skinCaveInfo;
        }

        return info.terrainSprites.GetPreviewSprite();
    }

    public Sprite GetTerrainSpriteTop(ETerrainType terrainType, bool isUnderground = false, int level = 0)
    {
        TerrainInfo info = GetTerrainData(terrainType);

        if (isUnderground && info.hasSkinCaveInfo)
        {
            info = info.skinCaveInfo;
        }

        // Top sprites take priority. Otherwise the level selects a sprite set, clamped to the
        // available range, so level 7 with 3 sets uses index 2. Returns null if neither exists.
        if (!info.topSprites.IsEmpty) return info.topSprites.GetPreviewSprite();
        if (info.terrainSpritesSets != null && info.terrainSpritesSets.Length > 0)
        {
            level = Mathf.Clamp(level, 0, info.terrainSpritesSets.Length - 1);
            return info.terrainSpritesSets[level].GetPreviewSprite();
        }

        return null;
    }

    public List<BuildingInfo> GetBuildingsInfo(EBuildingCategoryType category, ScenarioData scenarioData, bool isBaseEstablished, bool isBaseUpgraded, int depth, bool buildingShouldBeUnlocked = false)
    {
        // The None category returns null.
        if (category == EBuildingCategoryType.None) return null;

        List<BuildingInfo> infos = new List<BuildingInfo>();

        foreach (BuildingInfo info in buildingsInfo)
        {
            if (info.categoryType != category) continue;
            // Before a base is established only Base is offered, and once it is established Base
            // is hidden.
            if (isBaseEstablished && info.type == EBuildingType.Base || isBaseEstablished == false && info.type != EBuildingType.Base) continue;
            if (info.type == EBuildingType.Base2 && isBaseUpgraded) continue;
            if (!info.MatchMapAttribute(scenarioData.mapAttributes)) continue;
            // A building that requires a specialist is listed only while that colony specialist is
            // active.
            if (info.hasRequiredSpecialist && GameManager.Instance.PlayData.IsColonySpecialistActive(info.requiredSpecialist) == false) continue;

            // Buildings that are not yet available are still listed unless
            // buildingShouldBeUnlocked is true.
            if (GameManager.Instance.IsBuildingAvailable(info.type) == false) 
            {
                if (buildingShouldBeUnlocked) continue;
            }

            if (info.IsProperDepth(depth, false, out _) == false) continue;
            // ElevatorBottom is never listed, even when it passes every other filter.
            if (info.type == EBuildingType.ElevatorBottom) continue;

            infos.Add(info);
        }

        return infos;
    }

    /// <summary>
    /// The enum's integer value indexes the sprite array directly, so the array order must match
    /// the enum.
    /// </summary>
    public Sprite GetMapAttributeSprite(EMapAttribute mapAttribute)
    {
        return modifierSprites[(int)mapAttribute];
    }
    
    public Sprite GetResourceSprite(EResourceType resourceType)
    {
        return resourceSprites[(int)resourceType];
    }
    
    /// <summary>
    /// Matches the sprite name exactly and case-sensitively. Returns null when no sprite has that
    /// name.
    /// </summary>
    public Sprite GetSpriteFromAtlasUI(string name)
    {
        return atlasSritesUI.FirstOrDefault(s => s.name == name);
    }
    
    public Sprite GetBannerSprite(string name)
    {
        return bannerSrites.FirstOrDefault(s => s.name == name);
    }
    
    public Sprite GetEffectSprite(string name)
    {
        return effectSrites.FirstOrDefault(s => s.value1.Equals(name, StringComparison.InvariantCultureIgnoreCase)).value2; 
    }

    /// <summary>
    /// Returns the first trading entry for the resource, or null if there is none.
    /// </summary>
    public TradingInfo GetTradingData(EResourceType resourceType)
    { 
        foreach (TradingInfo info in tradingInfo)
        {
            if (info.resourceType == resourceType)
                return info;

        }

        return null;
    }

    /// <summary>
    /// Returns the first anomaly entry of that type, or null if there is none.
    /// </summary>
    public AnomalyInfo GetAnomalyData(EAnomalyType anomalyType)
    {
        foreach (AnomalyInfo info in anomalyInfo)
        {
            if (info.type == anomalyType)
                return info;

        }

        return null;
    }
}
