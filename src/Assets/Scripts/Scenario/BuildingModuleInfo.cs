/*
 * Holds the editor-set data for one building module: what it does, which map attributes it needs,
 * its skins, build costs, extra upkeep, income and growth bonus. It answers per-resource questions
 * about that data. The cost, production and consumption lookups each map one resource to its field
 * and give 0, or false, for any resource they do not list. GetSkin chooses art by building type
 * and underground placement. GetDemolishCost works out what removal costs: the full build cost
 * only on the turn the module was built, with extra terms for water-system modules on elevators
 * that read the current level through GameManager and DataManager.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(fileName = "Building module", menuName = "Building/Module")]
public class BuildingModuleInfo : ScriptableObject
{
    [Header("Function")]
    public EModuleType type;

    /// <summary>
    /// When this list is null or empty, the module fits any map. Otherwise MatchMapAttribute needs
    /// at least one attribute in common.
    /// </summary>
    public List<EMapAttribute> requiredMapAttributes;

    [Header("Visuals")]
    public BuildingSkinInfo skin;
    /// <summary>
    /// Overrides chosen by building type (value1) and underground flag (value2). GetSkin uses the
    /// first matching entry.
    /// </summary>
    public Set3<EBuildingType, bool, BuildingSkinInfo>[] specificSkins;
    public Sprite icon;
    [SerializeField] private string titleKey;
    [SerializeField] private string descriptionKey;
    /// <summary>
    /// Both texts are localized from the Buildings category and upper-cased on every read, so the
    /// asset stores only the keys.
    /// </summary>
    public string Title => titleKey.LocalizeUpper(ELocalizationCategory.Buildings);
    public string Description => descriptionKey.LocalizeUpper(ELocalizationCategory.Buildings);
    public Color caveTint = Color.white;

    [Header("Cost")]
    public int mineralsCost = 0;
    public int glassCost = 0;
    public int electronicsCost = 0;
    public int quarksCost = 0;

    /// <summary>
    /// Returned by GetConsumption for Water and Energy respectively.
    /// </summary>
    public int extraWaterConsumption = 0;
    public int extraElectricityConsumption = 0;

    [Header("Requirements")]
    public int minimumBuildingLevel;

    [Header("Production")]
    public bool replaceRegularProduction = false;
    public int spicesIncome = 0;
    public int moneyIncome = 0;

    [Header("Bonus")]
    public float growthBonus;

    /// <summary>
    /// Scans specificSkins in order and returns the first entry whose type and underground flag
    /// both match. With no array or no match, it falls back to the default skin.
    /// </summary>
    public BuildingSkinInfo GetSkin(EBuildingType buildingType, bool isUnderground)
    {
        if (specificSkins != null)
        {
            foreach (Set3<EBuildingType, bool, BuildingSkinInfo> specificSkin in specificSkins)
            {
                if (specificSkin.value1 == buildingType && specificSkin.value2 == isUnderground)
                {
                    return specificSkin.value3;
                }
            }
        }

        return skin;
    }

    /// <summary>
    /// True when the cost is at most the player's stock, so a zero cost always passes. Any resource
    /// other than the four build materials gives false, e.g. asking about Money gives false even
    /// for a free module.
    /// </summary>
    public bool IsEnoughResources(PlayData playData, EResourceType resourceType)
    {
        switch (resourceType)
        {
            case EResourceType.Metal:
                return mineralsCost <= playData.GetResourceValue(EResourceType.Metal);

            case EResourceType.Glass:
                return glassCost <= playData.GetResourceValue(EResourceType.Glass);

            case EResourceType.Electronics:
                return electronicsCost <= playData.GetResourceValue(EResourceType.Electronics);

            case EResourceType.Quarks:
                return quarksCost <= playData.GetResourceValue(EResourceType.Quarks);
        }

        return false;
    }

    /// <summary>
    /// Resources that are not listed cost 0, while IsEnoughResources reports false for the same
    /// resources.
    /// </summary>
    public int GetCost(EResourceType resourceType)
    {
        switch (resourceType)
        {
            case EResourceType.Metal:
                return mineralsCost;

            case EResourceType.Glass:
                return glassCost;

            case EResourceType.Electronics:
                return electronicsCost;

            case EResourceType.Quarks:
                return quarksCost;
        }

        return 0;
    }

    /// <summary>
    /// Only Money and Spices have income here; every other resource gives 0.
    /// </summary>
    internal int GetProduction(EResourceType resourceType)
    {
        switch (resourceType)
        {
            case EResourceType.Money:
                return moneyIncome;

            case EResourceType.Spices:
                return spicesIncome;
        }

        return 0;
    }

    public int GetConsumption(EResourceType resource) // EResourceType resource=>int amount
    {
        switch (resource)
        {
            case EResourceType.Energy:
                return extraElectricityConsumption;

            case EResourceType.Water:
                return extraWaterConsumption;
        }

        return 0;
    }

    /// <summary>
    /// The build-cost part counts only when turnBuild equals turnNow, that is, demolishing on the
    /// turn the module was built. On any later turn it stays 0.
    /// </summary>
    public int GetDemolishCost(EResourceType resourceType, int turnBuild, int turnNow, Building building, bool tooltip = false)
    {
        int cost = 0;
        if (turnBuild == turnNow)
        {
            if (resourceType == EResourceType.Metal)
            {
                cost += mineralsCost;
            }
            else
            if (resourceType == EResourceType.Glass)
            {
                cost += glassCost;
            }
            else
            if (resourceType == EResourceType.Electronics)
            {
                cost += electronicsCost;
            }
            else
            if (resourceType == EResourceType.Quarks)
            {
                cost += quarksCost;
            }
        }

        // A water-system module on an elevator subtracts twice the WaterPipeStrong cost of the
        // same resource on the build turn. When tooltip is set, it also adds the demolish cost of
        // the water-layer building on the elevator's tile and on the next tile vertically.
        if (type == EModuleType.WaterSystem && building.BuildingInfo.type.IsElevator())
        {
            if (turnBuild == turnNow)
            {
                // Example: module glass cost 10 and pipe glass cost 3, demolished on the build
                // turn, gives 10 - 6 = 4.
                cost -= 2 * DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipeStrong).GetResourceCost(resourceType);
            }

            if (tooltip)
            {
                var levelNow = GameManager.Instance.CurrentLevel;
                var tileCurrent = levelNow.GetTile(building.Location);
                if (tileCurrent.HasBuilding(ELayerType.Water))
                {
                    cost += tileCurrent.GetBuildingDisplay(ELayerType.Water).Building.DemolishCost(resourceType, false, false, turnNow, false, false);
                }

                // ElevatorTop checks the tile under it; every other elevator type checks the tile
                // above.
                var tileNeighbor = levelNow.GetTile(building.Location.GetNeighbor(building.BuildingInfo.type == EBuildingType.ElevatorTop ? EDirection.Under : EDirection.Above));

                if (tileNeighbor.HasBuilding(ELayerType.Water))
                {
                    cost += tileNeighbor.GetBuildingDisplay(ELayerType.Water).Building.DemolishCost(resourceType, false, false, turnNow, false, false);
                }
            }
        }

        // A negative total, which the pipe subtraction can produce, is clamped to 0.
        return cost > 0 ? cost : 0;
    }

    /// <summary>
    /// Returns true when there is nothing to check: no requirements, or a null attributes array.
    /// Otherwise it returns true on the first given attribute found in requiredMapAttributes.
    /// Example: required {A} with given [B, A] gives true, but an empty given array gives false.
    /// </summary>
    public bool MatchMapAttribute(EMapAttribute[] attributes)
    {
        if (requiredMapAttributes == null || requiredMapAttributes.Count == 0 || attributes == null)
        {
            return true;
        }

        foreach (EMapAttribute mapAttribute in attributes)
        {
            if (requiredMapAttributes.Contains(mapAttribute))
            {
                return true;
            }
        }

        return false;
    }
}
