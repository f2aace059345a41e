/*
 * Holds one scenario's settings: starting resources, blocked mechanics, buildings and techs, map
 * attributes, and three lists of VictoryCondition (main, timed and bonus). Each condition is
 * checked against a PlayData. GetFullVictoryConditionsText and GetTotalVictoryXP share one
 * progress rule: main objectives below PlayData.ProgressionCurrentObjectiveIndex count as done,
 * timed objectives fail once their turn limit passes, and bonus objectives count while met. Casual
 * campaigns fold the timed rewards into the main objectives. Copy deep-copies through JsonUtility
 * and then points the copy's colonyInfo at the original's object, which SetReferences also
 * assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ScenarioData : IData
{
    /// <summary>
    /// PopulationGoalIndex returns a goal's position in this table, so reordering entries changes
    /// stored indices; CampaignPopulationGoal reads index 4, which is 240.
    /// </summary>
    public static readonly int[] POPULATION_GOAL = {60, 100, 150, 200, 240, 300, 360, int.MaxValue};
    /// <summary>
    /// Read by TurnLimitIndex in the same way; a turn limit not listed here maps to index 8, the
    /// array length.
    /// </summary>
    public static readonly int[] TURN_LIMIT = { 21, 31, 38, 44, 50, 57, 70, int.MaxValue };
    public static readonly int[] CAMPAIGN_TURN_LIMIT = { int.MaxValue, 60, 60, 60 };
    public static int CampaignPopulationGoal => POPULATION_GOAL[4];

    [HideInInspector] public bool isSandbox;
    public bool loansShouldBeRepayed;

    [HideInInspector] public VictoryCondition victoryCondition;
    public VictoryCondition[] mainVictoryConditions;
    public VictoryCondition[] bonusVictoryConditions;
    public VictoryCondition[] timedVictoryConditions;
    [HideInInspector] public int selectedDifficultyStars = 0;
    public TutorialSection[] smallObjectives;
    public TutorialSection[] eventTriggers;

    public LevelGeneratorData levelGeneratorData;
    public int startMoney  = 2000;
    public int startElectricity;
    public int startMetal = 200;
    public int startGlass = 100;
    public int startComponents = 4;
    public int startFood = 100;
    public int startWater = 50;

    public bool autoPlaceBase;
    [HideInInspector] public List<EBuildingType> newBuildings = new();
    [HideInInspector] public List<EModuleType> newModules = new() { EModuleType.UnstableQuark, EModuleType.StableQuark };
    public EMapAttribute[] mapAttributes;
    [SerializeField] EColonyMechanics[] blockedMechanics;
    public TechInfo[] blockedTechs;
    /// <summary>
    /// IsTechnologyAvailable checks only these ids; the blockedTechs array above is not consulted
    /// by it.
    /// </summary>
    [HideInInspector][SerializeField] public string[] blockedTechsIDs;
    [SerializeField] EBuildingType[] blockedBuildings;

    /// <summary>
    /// maxColonyLevel only takes effect while this is true; MaxColonyLevel then uses the lower of
    /// the two limits.
    /// </summary>
    [SerializeField] bool limitMaxLevel;
    [SerializeField, Range(0, 6)] int maxColonyLevel;

    public GameEvents.MigrationScenarioData migrationScenario;
    public GameEvents.TerraformingScenarioData terraformingScenario;
    public GameEvents.TradingScenarioData tradingScenario;

    public Level.DustStormInfo dustStormInfo;
    public Level.WinterInfo winterInfo;
    /// <summary>
    /// Copy and SetReferences both assign this, so copies share one colonyInfo object with their
    /// source.
    /// </summary>
    public ColonyInfo colonyInfo;

    /// <summary>
    /// An empty or null list, or an index past the end, counts as met, so callers may step past the
    /// last objective; the index must not be negative.
    /// </summary>
    public bool IsMainConditionMet(int index, PlayData playData)
    {
        int mainConditionNum = mainVictoryConditions?.Length ?? 0;
        
        if (mainConditionNum == 0 || index >= mainConditionNum)
        {
            return true;
        }

        return mainVictoryConditions[index].IsConditionMet(playData);
    }

    /// <summary>
    /// Builds the rich-text objective panel in up to four parts: an XP line (victory view only),
    /// the main objectives, a timed section and a bonus section. The last two are added only when
    /// they produce text. With isVictory false it is the in-game view: later main objectives stay
    /// hidden and met entries are struck through.
    /// </summary>
    public string GetFullVictoryConditionsText(ECampaign campaignMode, bool isVictory = false)
    {
        // With no GameManager instance playData is null, and the main loop then treats the
        // objective index as 0.
        PlayData playData = GameManager.Instance?.PlayData;
        string conditionText = string.Empty;

        if (isVictory && GetTotalVictoryXP(campaignMode, playData) > 0)
        {
            conditionText += $"\n<size=120%><color=green>+{GetTotalVictoryXP(campaignMode, playData)} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}</color></size>";
        }
       
        if (isVictory)
        {
            conditionText += "\n\n";
        }

        conditionText += $"<b>{HelperTools.Localize("OBJECTIVE")}</b>:\n";

        string mainText;
        bool conditionMet;
        // Unlike the other loops in this class, this one needs mainVictoryConditions to be
        // non-null.
        for (int i = 0; i < mainVictoryConditions.Length; i++)
        {
            // In the in-game view only objectives up to the current one are listed; with index 1,
            // objectives 0 and 1 are shown and the loop stops at 2.
            if (!isVictory && (playData?.ProgressionCurrentObjectiveIndex ?? 0) < i)
            {
                break;
            }

            mainText = mainVictoryConditions[i].GetDescription();

            // Objectives before the current index show as met even if their condition no longer
            // holds, such as a population goal after the population dropped.
            conditionMet = (playData?.ProgressionCurrentObjectiveIndex ?? 0) > i || mainVictoryConditions[i].IsConditionMet(playData);
            
            if (conditionMet)
            {
                mainText = isVictory ? $"<sprite name=checkmark> {mainText}" : $"<sprite name=checkmark> <s>{mainText}</s>";
            }
            else if (isVictory && !conditionMet)
            {
                mainText = $"<sprite name=cross> {mainText}";
            }
            else
            {
                // Only the in-game view reaches here with an unmet objective, so a dash marks it
                // as pending.
                mainText = $"- {mainText}";
            }

            if (mainVictoryConditions[i].experienceReward > 0)
            {
                int totalRxp = mainVictoryConditions[i].experienceReward;
                // Casual hides the timed section, and GetTotalVictoryXP pays timed rewards
                // unconditionally there, so their XP is added to this label instead. For example,
                // main 100 plus timed 50 and 30 shows [+180]. The sum is added to every main
                // objective that has a positive reward.
                if (campaignMode == ECampaign.Casual && timedVictoryConditions != null && timedVictoryConditions.Length > 0)
                {
                    for (int j = 0; j < timedVictoryConditions.Length; j++)
                    {
                        totalRxp += timedVictoryConditions[j].experienceReward;
                    }
                }
                mainText += $" <color=green><size=80%>[+{totalRxp} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
            }

            // Adds a newline only between entries, so the list follows the heading with no blank
            // line.
            if (i > 0)
            {
                conditionText += "\n";
            }
            conditionText += mainText;
        }       


        // Each entry starts with a newline, so the section heading is added only if at least one
        // entry was produced; the same variable is reset for the bonus section.
        string sideText = string.Empty;
        if (campaignMode != ECampaign.Casual && timedVictoryConditions != null && timedVictoryConditions.Length > 0)
        {
            for (int i = 0; i < timedVictoryConditions.Length; i++)
            {
                VictoryCondition condition = timedVictoryConditions[i];
                mainText = condition.GetDescription();
                // Failure here means only that the turn limit has passed; the in-game view shows
                // it crossed and struck through.
                if (condition.IsConditionFailed(playData))
                {
                    mainText = isVictory ? $"<sprite name=cross> {mainText}" : $"<sprite name=cross> <s>{mainText}</s>";
                }
                else if (isVictory && condition.IsConditionMet(playData))
                {
                    mainText = $"<sprite name=checkmark> {mainText}";
                }
                else
                {
                    mainText = $"- {mainText}";
                }

                // Hides the reward once failed, matching GetTotalVictoryXP, which skips failed
                // timed conditions outside Casual.
                if (condition.experienceReward > 0 && !condition.IsConditionFailed(playData))
                {
                    mainText += $" <color=green><size=80%>[+{condition.experienceReward} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                }

                sideText += "\n" + mainText;
            }
        }

        if (sideText.Length > 0)
        {
            conditionText += $"\n\n<b>{HelperTools.Localize("TIMED_OBJECTIVE")}</b>:";
            conditionText += sideText;
        }


        sideText = string.Empty;
        if (bonusVictoryConditions != null && bonusVictoryConditions.Length > 0)
        {
            for (int i = 0; i < bonusVictoryConditions.Length; i++)
            {
                VictoryCondition condition = bonusVictoryConditions[i];
                mainText = condition.GetDescription();
                conditionMet = condition.IsConditionMet(playData);
                if (conditionMet)
                {
                    mainText = isVictory ? $"<sprite name=checkmark> {mainText}" : $"<sprite name=checkmark> <s>{mainText}</s>";
                }
                else if (isVictory && !conditionMet)
                {
                    mainText = $"<sprite name=cross> {mainText}";
                }
                else
                {
                    mainText = $"- {mainText}";
                }
                
                if (condition.experienceReward > 0)
                {
                    // The in-game view always shows the possible reward; the victory view shows it
                    // only for bonuses actually met.
                    if (!isVictory || conditionMet)
                    {
                        mainText += $" <color=green><size=80%>[+{condition.experienceReward} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                    }
                }

                sideText += "\n" + mainText;
            }           
        }

        if (sideText.Length > 0)
        {
            conditionText += $"\n\n<b>{HelperTools.Localize("SIDE_OBJECTIVE")}</b>:";
            conditionText += sideText;
        }

        return conditionText;
    }

    /// <summary>
    /// Adds main rewards for objectives before the current index, timed rewards for every timed
    /// condition in Casual or any timed condition whose limit has not passed (met or not), and
    /// bonus rewards for met bonuses. For example, index 2 with main rewards 100, 50 and 80 gives
    /// 150 from the main list. playData must be non-null when main objectives exist.
    /// </summary>
    public int GetTotalVictoryXP(ECampaign campaignMode, PlayData playData)
    {
        int totalRewardXP = 0;

        if (mainVictoryConditions != null && mainVictoryConditions.Length > 0)
        {
            for (int i = 0; i < mainVictoryConditions.Length; i++)
            {
                if (playData.ProgressionCurrentObjectiveIndex > i)
                {
                    totalRewardXP += mainVictoryConditions[i].experienceReward;
                }
            }
        }

        if (timedVictoryConditions != null && timedVictoryConditions.Length > 0)
        {
            for (int i = 0; i < timedVictoryConditions.Length; i++)
            {
                if (campaignMode == ECampaign.Casual || !timedVictoryConditions[i].IsConditionFailed(playData))
                {
                    totalRewardXP += timedVictoryConditions[i].experienceReward;
                }
            }
        }

        if (bonusVictoryConditions != null && bonusVictoryConditions.Length > 0)
        {
            for (int i = 0; i < bonusVictoryConditions.Length; i++)
            {
                if (bonusVictoryConditions[i].IsConditionMet(playData))
                {
                    totalRewardXP += bonusVictoryConditions[i].experienceReward;
                }
            }
        }

        return totalRewardXP;
    }

    /// <summary>
    /// Total count of tutorialPoints across all smallObjectives; it needs smallObjectives and each
    /// tutorialPoints array to be non-null.
    /// </summary>
    public int TutorialGoalValue
    {
        get
        {
            int num = 0;
            for (int i = 0; i < smallObjectives.Length; i++)
            {
                num += smallObjectives[i].tutorialPoints.Length;
            }
            return num;
        }
    }

    /// <summary>
    /// A null blocked list leaves every mechanic available; the same rule holds for buildings and
    /// techs below.
    /// </summary>
    public bool IsMechanicAvailable(EColonyMechanics colonyMechanic)
    {
        return blockedMechanics == null || !blockedMechanics.Contains(colonyMechanic);
    }

    public bool IsBuildingAvailable(EBuildingType buildingType)
    {
        return blockedBuildings == null || !blockedBuildings.Contains(buildingType);
    }

    public bool IsTechnologyAvailable(TechInfo techInfo)
    {
        return blockedTechsIDs == null || !blockedTechsIDs.Contains(techInfo.id);
    }

    /// <summary>
    /// For example, a colony maximum of 6 and a limit of 4 give 4; with limitMaxLevel off the
    /// result is 6.
    /// </summary>
    public int MaxColonyLevel => limitMaxLevel ? Mathf.Min(colonyInfo.MaxColonyLevel, maxColonyLevel) : colonyInfo.MaxColonyLevel;

    /// <summary>
    /// Merges the new attributes without duplicates; element order after ToArray follows the
    /// HashSet and is not guaranteed. Both mapAttributes and the argument must be non-null, or the
    /// HashSet calls throw.
    /// </summary>
    public void AddMapAttributes(EMapAttribute[] newMapAttributes)
    {
        HashSet<EMapAttribute> updatedAttributes = new(mapAttributes);
        updatedAttributes.UnionWith(newMapAttributes);
        mapAttributes = updatedAttributes.ToArray();
    }

    public void RemoveMapAttribute(EMapAttribute attributeToRemove)
    {
        // HasAttribute returns false for a null array, so this early return also keeps a null
        // mapAttributes away from the HashSet constructor.
        if (!HasAttribute(attributeToRemove))
        {
            return;
        }

        HashSet<EMapAttribute> newMapAttributes = new(mapAttributes);
        newMapAttributes.Remove(attributeToRemove);
        mapAttributes = newMapAttributes.ToArray();
    }

    public bool HasAttribute(EMapAttribute attribute)
    {
        if (mapAttributes == null)
        {
            return false;
        }

        for (int i = 0; i < mapAttributes.Length; i++)
        {
            if (mapAttributes[i] == attribute)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the first happiness event whose inclusive population range contains the value,
    /// otherwise the last event, and rounds to one decimal, for example 3.46 to 3.5.
    /// happinessEvents must be non-empty for the fallback.
    /// </summary>
    public float GetCurrentHappiness(int population)
    {
        foreach (var happinessEvent in colonyInfo.happinessEvents)
        {
            if (happinessEvent.populationFromTo.x <= population && happinessEvent.populationFromTo.y >= population)
            {
                return (float)Math.Round(happinessEvent.GetHappiness(population), 1);
            }
        }

        return (float)Math.Round(colonyInfo.happinessEvents[colonyInfo.happinessEvents.Count - 1].GetHappiness(population), 1);
    }

    /// <summary>
    /// Same range lookup and fallback as GetCurrentHappiness, so the caption matches the value
    /// shown with it.
    /// </summary>
    public string GetCurrentHappinessKey(int population)
    {
        foreach (var happinessEvent in colonyInfo.happinessEvents)
        {
            if (happinessEvent.populationFromTo.x <= population && happinessEvent.populationFromTo.y >= population)
            {
                return happinessEvent.captionKey;
            }
        }
        return colonyInfo.happinessEvents[colonyInfo.happinessEvents.Count - 1].captionKey;
    }

    /// <summary>
    /// Shares the colonyInfo object held by the scenario info's dataForCloning instead of keeping a
    /// separate one.
    /// </summary>
    public void SetReferences(ScenarioInfo scenarioInfo)
    {
        colonyInfo = scenarioInfo.dataForCloning.colonyInfo;
    }

    /// <summary>
    /// A scenario without level generator data is treated as having no gameplay.
    /// </summary>
    public bool HasGameplay => levelGeneratorData != null;

    /// <summary>
    /// The JSON round trip gives the copy its own instances of the serialized fields, so editing
    /// lists such as mapAttributes on the copy leaves the original alone; colonyInfo is then
    /// pointed back at the original's object.
    /// </summary>
    public ScenarioData Copy()
    {
        ScenarioData copy = JsonUtility.FromJson<ScenarioData>(JsonUtility.ToJson(this));
        copy.colonyInfo = colonyInfo;
        return copy;
    }

    [Serializable]
    public class DesignatedTerraformingArea
    {
        public string id;
        public ETerraformType terraformType;
        public Location[] seedSpecificLocations;
        public TerraformPatternInfo[] terraformingPatterns;

        /// <summary>
        /// GetLocation() without an argument reads this index.
        /// </summary>
        [HideInInspector] public int lastSeedIndex;

        /// <summary>
        /// Returns every pattern in list order; this method makes no random choice itself.
        /// </summary>
        public List<TerraformPattern> GetRandomTerraformOptions()
        {
            List<TerraformPattern> terraformPatterns = new();
            foreach (var pattern in terraformingPatterns)
            {
                terraformPatterns.Add(pattern.pattern);
            }
            return terraformPatterns;
        }

        public Location GetLocation(int index)
        {
            // A single location serves every seed index; otherwise the index must fall inside the
            // array.
            if (seedSpecificLocations.Length == 1)
            {
                return seedSpecificLocations[0];
            }
            else
            {
                return seedSpecificLocations[index];
            }
        }

        /// <summary>
        /// Unlike GetLocation(int) this does not fall back to the single entry, so lastSeedIndex
        /// must be a valid index.
        /// </summary>
        public Location GetLocation()
        {
            return seedSpecificLocations[lastSeedIndex];
        }
    }

    [Serializable]
    public struct VictoryCondition
    {
        public enum EVictoryType
        {
            None,
            Population,
            Building,
            Depth,
            Terraforming,
            TutorialComplete,
            OrganizeParty,
            Happiness,
            Resource,
            Modules,
            TerraformWithBuilding
        }

        public string customDescriptionKey;
        public bool hasTimeLimit;
        public int turnLimit;
        [Min(0)]
        public bool overrideMapAttributes;
        public EMapAttribute[] mapAttributes;
        public bool addMapAttributes;
        public EMapAttribute[] mapAttributesToAdd;
        public int overriddenMaxDepthToBuild;
        public bool customWeight;
        public float weight;
        public int experienceReward;
        public bool isLockedDifficulty;

        /// <summary>
        /// Casual campaigns ignore turn limits; with no CampaignData the comparison is false, so
        /// the limit applies.
        /// </summary>
        public bool HasTimeLimit => !(GameManager.CampaignData?.type == ECampaign.Casual) && hasTimeLimit;

        /// <summary>
        /// When false, VictoryType reads None, and IsConditionMet passes as long as the turn limit
        /// holds.
        /// </summary>
        public bool hasVictoryCondition;
        public EVictoryType victoryType;
        public int populationGoal;
        public bool requireHappiness;
        public float minimumRequiredHappiness;
        public EResourceType resourceType;
        public int resourceNum;

        public EVictoryType VictoryType 
        {
            get
            {
                if (!hasVictoryCondition)
                {
                    return EVictoryType.None;
                }
                return victoryType;
            }
        }

        public int buildingsNumGoal;
        public bool buildingRequireMaxLevel;
        public EBuildingType buildingTypeGoal;
        public bool buildingCouldBeDisabled;

        public int depthGoal;

        public int createTerrainWithTerraformNumGoal;
        public ETerrainType createTerrainWithTerraform;

        public int terraformBuildingNumGoal;
        public EBuildingType terraformBuildingType;

        public int minHappiness;

        public int modulesNumGoal;
        public EModuleType modulesTypeGoal;

        public int partiesNumGoal;

        /// <summary>
        /// Returns the target number for the typed goals; Happiness, Terraforming, TutorialComplete
        /// and None give 0. A depth goal of -5 gives 5.
        /// </summary>
        public int GoalValue
        {
            get
            {
                int returnValue = 0;
                if (VictoryType == EVictoryType.Depth)
                {
                    returnValue = Mathf.Abs(depthGoal);
                }
                else if (VictoryType == EVictoryType.Building)
                {
                    returnValue = buildingsNumGoal;
                }
                else if (VictoryType == EVictoryType.Resource)
                {
                    returnValue = resourceNum;
                }
                else if (VictoryType == EVictoryType.Modules)
                {
                    returnValue = modulesNumGoal;
                }
                else if (VictoryType == EVictoryType.Population)
                {
                    returnValue = populationGoal;
                }
                else if (VictoryType == EVictoryType.TerraformWithBuilding)
                {
                    returnValue = terraformBuildingNumGoal;
                }
                else if (VictoryType == EVictoryType.OrganizeParty)
                {
                    returnValue = partiesNumGoal;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// A custom description key takes priority and returns early, so it never gets the
        /// happiness suffix or the map attribute lines. Any exception is logged and the text built
        /// so far is returned.
        /// </summary>
        public string GetDescription(bool displayAttributes = false)
        {
            string conditionText = "";

            try
            {
                if (!string.IsNullOrEmpty(customDescriptionKey))
                {
                    if (VictoryType == EVictoryType.Building)
                    {
                        conditionText += string.Format(HelperTools.LocalizeUpper(customDescriptionKey, ELocalizationCategory.Missions), DataManager.Instance.GetBuildingInfo(buildingTypeGoal).Title, buildingsNumGoal);
                    }
                    else
                    {
                        conditionText += HelperTools.LocalizeUpper(customDescriptionKey, ELocalizationCategory.Missions);
                    }

                    if (HasTimeLimit)
                    {
                        conditionText += " " + string.Format(HelperTools.Localize("BY_TURN", ELocalizationCategory.Missions), turnLimit);
                    }
                    return conditionText;
                }

                if (hasVictoryCondition)
                {
                    if (VictoryType == EVictoryType.Depth)
                    {
                        // Depth is always shown as negative: a goal of 5 or -5 both display -5.
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), -Mathf.Abs(depthGoal));
                    }
                    else if (VictoryType == EVictoryType.Building)
                    {
                        // Counts above 1 use the key with the _MULTIPLE suffix, which also takes
                        // the count.
                        if (buildingsNumGoal > 1)
                        {
                            conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}_MULTIPLE", ELocalizationCategory.Missions), DataManager.Instance.GetBuildingInfo(buildingTypeGoal).Title, buildingsNumGoal);
                        }
                        else
                        {
                            conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), DataManager.Instance.GetBuildingInfo(buildingTypeGoal).Title);
                        }
                    }
                    else if (VictoryType == EVictoryType.Modules)
                    {
                        if (modulesNumGoal > 1)
                        {
                            conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}_MULTIPLE", ELocalizationCategory.Missions), DataManager.Instance.GetModuleInfo(modulesTypeGoal).Title, modulesNumGoal);
                        }
                        else
                        {
                            conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), DataManager.Instance.GetModuleInfo(modulesTypeGoal).Title);
                        }
                    }
                    else if (VictoryType == EVictoryType.Population)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), populationGoal.ToString());
                    }
                    else if (VictoryType == EVictoryType.Resource)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), resourceNum.ToString(), HelperTools.Localize($"TITLE_{resourceType.ToString().ToUpper()}", ELocalizationCategory.Resources));
                    }
                    else if (VictoryType == EVictoryType.Happiness)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), minHappiness.ToString());
                    }
                    else if (VictoryType == EVictoryType.Terraforming)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), HelperTools.Localize($"TITLE_{createTerrainWithTerraform.ToString().ToUpper()}", ELocalizationCategory.Terrains));
                    }
                    else if (VictoryType == EVictoryType.TerraformWithBuilding)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), DataManager.Instance.GetBuildingInfo(terraformBuildingType).Title, terraformBuildingNumGoal);
                    }
                    else if (VictoryType == EVictoryType.OrganizeParty)
                    {
                        conditionText += string.Format(HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions), partiesNumGoal);
                    }
                    else
                    {
                        conditionText += HelperTools.Localize($"OBJECTIVE_{VictoryType.ToString().ToUpper()}", ELocalizationCategory.Missions);
                    }
                    
                    if (requireHappiness)
                    {
                        conditionText += $" (<sprite name={HelperTools.HappinessValueToName(minimumRequiredHappiness, false)}>{minimumRequiredHappiness})";
                    }
                    if (HasTimeLimit)
                    {
                        conditionText += " " + string.Format(HelperTools.Localize("BY_TURN", ELocalizationCategory.Missions), turnLimit);
                    }
                }
                else
                {
                    // A condition with no goal is described only by its turn limit.
                    conditionText += string.Format(HelperTools.Localize("OBJECTIVE_COMPLETE_BY", ELocalizationCategory.Missions), turnLimit);
                }

                // Attribute lines appear only when the caller asks with displayAttributes.
                if (addMapAttributes && displayAttributes)
                {
                    foreach (EMapAttribute mapAttribute in mapAttributesToAdd)
                    {
                        conditionText += "\n+ <color=yellow>" + HelperTools.LocalizeUpper(mapAttribute.ToString()) + "</color>";
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Something is wrong: " + e);
            }

            return conditionText;
        }

        /// <summary>
        /// The limit is inclusive: with turnLimit 30, turn 30 passes and turn 31 does not.
        /// </summary>
        public bool IsInTimeLimit(int currentTurnNumber)
        {
            if (!HasTimeLimit)
            {
                return true;
            }
            return currentTurnNumber <= turnLimit;
        }

        /// <summary>
        /// Checks in order: null play data fails, a passed turn limit fails, and a condition with
        /// no goal passes. After that only the typed goal decides. Population, Building, Modules
        /// and Depth goals of zero match no branch and return false.
        /// </summary>
        public bool IsConditionMet(PlayData playData)
        {
            if (playData == null)
            {
                return false;
            }

            if (!IsInTimeLimit(playData.header.turnNumber))
            {
                return false;
            }

            if (!hasVictoryCondition)
            {
                return true;
            }

            if (VictoryType == EVictoryType.Population && populationGoal > 0)
            {
                if (playData.header.population >= populationGoal)
                {
                    // Reaching the population is not enough when happiness is required; the
                    // Happiness mechanic must also be active.
                    return !requireHappiness || (playData.happiness >= minimumRequiredHappiness && playData.IsColonyMechanicsActive(EColonyMechanics.Happiness));
                }
            }
            else if (VictoryType == EVictoryType.Building && buildingsNumGoal > 0)
            {
                if (buildingRequireMaxLevel)
                {
                    // Counts only fully enabled buildings at their maximum level.
                    int maxLevel = DataManager.Instance.GetBuildingInfo(buildingTypeGoal).MaxLevel;

                    int num = playData.GetBuildings(buildingTypeGoal, maxLevel).Where(b => b.IsFullyEnabled).Count();
                    if (num >= buildingsNumGoal)
                    {
                        return true;
                    }
                }

                if (!buildingRequireMaxLevel && playData.GetBuildingsNum(buildingTypeGoal, false, false, false, !buildingCouldBeDisabled) >= buildingsNumGoal)
                {
                    return true;
                }
            }
            else if (VictoryType == EVictoryType.Modules && modulesNumGoal > 0)
            {
                if (playData.GetModulesNum(modulesTypeGoal, fullyEnabled: true) >= modulesNumGoal)
                {
                    return true;
                }
            }
            else if (VictoryType == EVictoryType.Depth && depthGoal != 0)
            {
                // Depth is read from the current level through GameManager rather than from
                // playData.
                if (GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth(false) >= Mathf.Abs(depthGoal))
                {
                    return true;
                }
            }
            else if (VictoryType == EVictoryType.TutorialComplete)
            {
                if (playData.IsTutorialCompleted)
                {
                    return true;
                }
            }
            else if (VictoryType == EVictoryType.Resource)
            {
                if (playData.GetResourceValue(resourceType) >= resourceNum)
                {
                    return true;
                }
            }
            else if (victoryType == EVictoryType.TerraformWithBuilding)
            {
                if (HelperTools.GetByValue1(playData.progressionTerraformsWithBuilding, terraformBuildingType) >= terraformBuildingNumGoal)
                {
                    return true;
                }
            }
            else if (victoryType == EVictoryType.Terraforming)
            {
                if (HelperTools.GetByValue1(playData.progressionTerrainWithTerraform, createTerrainWithTerraform) >= createTerrainWithTerraformNumGoal)
                {
                    return true;
                }
            }
            else if (victoryType == EVictoryType.OrganizeParty)
            {
                // Sums the counts of all party entries, whatever their kind.
                if (playData.progressionOrganisedParties.Sum(set => set.value2) >= partiesNumGoal)
                {
                    return true;
                }
            }
            else if (victoryType == EVictoryType.Happiness)
            {
                if (playData.happiness >= minHappiness && playData.IsColonyMechanicsActive(EColonyMechanics.Happiness))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passing the turn limit is the only way to fail; null play data counts as neither met nor
        /// failed.
        /// </summary>
        public bool IsConditionFailed(PlayData playData)
        {
            if (playData == null)
            {
                return false;
            }

            if (!IsInTimeLimit(playData.header.turnNumber))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Position of populationGoal in POPULATION_GOAL, for example 150 gives 2; a value not in
        /// the table gives 8, one past the end.
        /// </summary>
        public int PopulationGoalIndex
        {
            get
            {
                int i = 0;
                foreach (var popGoal in POPULATION_GOAL)
                {
                    if (populationGoal == popGoal)
                    {
                        return i;
                    }
                    i++;
                }
                return i;
            }
        }

        public int TurnLimitIndex
        {
            get
            {
                int i = 0;
                // The loop variable shadows the field, which is why the comparison uses
                // this.turnLimit; 38 gives 2.
                foreach (var turnLimit in TURN_LIMIT)
                {
                    if (this.turnLimit == turnLimit)
                    {
                        return i;
                    }
                    i++;
                }
                return i;
            }
        }
    }
}
