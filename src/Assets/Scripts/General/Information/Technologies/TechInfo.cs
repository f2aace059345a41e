/*
 * Defines a technology asset: the techs it depends on, its unlock price, and the buildings and
 * building modules it unlocks, with a localized title and description built from its id. The two
 * map methods filter the unlock lists by a scenario's map attributes, so callers get only the
 * entries that fit the current map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Technology")]
public class TechInfo : ScriptableObject
{
    public TechInfo[] parentTechnology;
    public string id;
    public TechUnlockable[] unlockableBuildings;
    [FormerlySerializedAs("unlockableUpgrades")]
    public BuildingModuleInfo[] unlockableModules;
    public bool isHidden;
    public bool isConvertingToMoney;

    public int unlockPrice = 100;

    public string Title
    {
        get
        {
            // An empty or null id gives an empty title instead of a lookup on the bare prefix.
            if (string.IsNullOrEmpty(id))
            {
                return "";
            }
            return HelperTools.Localize("Technologies/" + id.ToUpper(), (string)null);
        }
    }

    public string Description
    {
        get
        {
            if (string.IsNullOrEmpty(id))
            {
                return "";
            }
            return HelperTools.Localize("Technologies/" + id.ToUpper() + "_DESCRIPTION", (string)null);
        }
    }

    /// <summary>
    /// Keeps only unlockables whose building matches the scenario's map attributes; a null scenario
    /// gives an empty array, not the whole list.
    /// </summary>
    public TechUnlockable[] mapUnlocableBuildings(ScenarioData scenarioData)
    {
        List<TechUnlockable> result = new List<TechUnlockable>();
        if (scenarioData != null)
        {
            foreach (TechUnlockable unlockable in unlockableBuildings)
            {
                if (unlockable.buildingInfo.MatchMapAttribute(scenarioData.mapAttributes))
                {
                    result.Add(unlockable);
                }
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Same filtering as mapUnlocableBuildings, applied to the modules themselves.
    /// </summary>
    public BuildingModuleInfo[] mapUnlocableModules(ScenarioData scenarioData)
    {
        List<BuildingModuleInfo> result = new List<BuildingModuleInfo>();
        if (scenarioData != null)
        {
            foreach (BuildingModuleInfo module in unlockableModules)
            {
                if (module.MatchMapAttribute(scenarioData.mapAttributes))
                {
                    result.Add(module);
                }
            }
        }
        return result.ToArray();
    }

    [System.Serializable]
    public class TechUnlockable
    {
        public BuildingInfo buildingInfo;
        [FormerlySerializedAs("isUpgrade")]
        public bool isLevelUpgrade;
        public int maxLevel = 1;

        public Sprite Icon(int level)
        {
            // Always takes the UI sprite from skin 0, at the requested level.
            return buildingInfo.GetSkin(0).GetUISprite(level, true);
        }

        public string Description
        {
            get
            {
                // Plain unlocks and single-level upgrades show the building's own description;
                // otherwise the level cap is formatted into the UNLOCKS_LEVEL text, e.g. maxLevel
                // 3 fills its placeholder with 3.
                if (maxLevel <= 1 || !isLevelUpgrade)
                {
                    return buildingInfo.Description;
                }
                return string.Format(I2.Loc.LocalizationManager.GetTranslation("UNLOCKS_LEVEL"), maxLevel);
            }
        }
    }
}
