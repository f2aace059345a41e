/*
 * Defines one tutorial objective configured in the inspector. Its type selects which game counter
 * IsComplete reads from PlayData and the managers, and the point is met when that count reaches
 * requiredNumber. GetMessage calls IsComplete first and formats the localized objective text with
 * a bracketed current/required counter, which is struck through once the point is done. For
 * Building and Terraform points, optional location rules let callers gate player actions through
 * IsBuildPossible and IsTerraformPossible and get the cells to highlight. The state that changes
 * at runtime is the dialogue flag set by OnDialogueProceed and the technology reference refreshed
 * from its ID.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class TutorialPoint
{
    public enum ETutorialType
    {
        Building,
        Custom,
        Resource,
        Terraform,
        HalfMode,
        BuyResource,
        Depth,
        Modules,
        TerraformWithBuilding,
        Turns,
        SaveTerraform,
        WaitForDialogue,
        AnomalyResearch
    }

    public enum ECustomTutorialType
    {
        Happiness,
        HaveMinerals,
        TechnologyResearch
    }

    /// <summary>
    /// These bracket the progress counter that GetMessage appends, e.g. [1/2].
    /// </summary>
    public const char OPEN_SYMBOL = '[';
    public const char CLOSE_SYMBOL = ']';

    public ETutorialType tutorialType;
    /// <summary>
    /// Building points sum the counts across all listed types, so House and Farm with
    /// requiredNumber 2 are met by two houses alone.
    /// </summary>
    public EBuildingType[] requiredBuildings = new EBuildingType[] { EBuildingType.House };
    public EBuildingType requiredHalfModeBuilding = EBuildingType.House;
    public string localizationKey;
    /// <summary>
    /// This is the threshold for every type: IsComplete returns true when the counter is at least
    /// this value. It is also the denominator shown in the message.
    /// </summary>
    public float requiredNumber = 1;

    public bool requireWires;
    public bool requirePipes;
    public bool requireTunnels;
    public bool restrictBuildingLocations;
    /// <summary>
    /// Each entry holds a start cell (value1), an extra length (value2) and a direction (value3).
    /// The run covers value2 + 1 cells: for example, start (3,5,0) with length 2 and Horizontal
    /// covers x = 3, 4 and 5 at y = 5, z = 0.
    /// </summary>
    public Set3<Vector3Int, int, RectTransform.Axis>[] allowedLocations;

    public EModuleType requiredModule;

    public EResourceType resourceType;

    public EResourceType buyResourceType;

    public TerraformPattern[] predefinedTerraformPatterns;
    public bool hasRequiredTerraform;
    /// <summary>
    /// These are the exact cells and terraform kinds the player must apply. They are consulted only
    /// when hasRequiredTerraform is set and the type is Terraform.
    /// </summary>
    public Set2<Vector3Int, ETerraformType>[] requiredTerraforms;
    public TerraformPattern[] predefinedSaveTerraformPatterns;

    public EBuildingType requiredTerraformBuilding;

    public ECustomTutorialType customTutorialType;
    public TechInfo technologyToResearch;
    /// <summary>
    /// When this ID is non-empty, technologyToResearch is replaced by a DataManager lookup on every
    /// GetMessage and IsComplete call.
    /// </summary>
    [SerializeField, HideInInspector] public string technologyToResearchID;

    public EAnomalyType requiredAnomalyResearch;

    /// <summary>
    /// Sets the flag that WaitForDialogue points read and clears it for every other type, so only
    /// WaitForDialogue points become complete when the dialogue advances.
    /// </summary>
    public void OnDialogueProceed()
    {
        if(tutorialType == ETutorialType.WaitForDialogue)
        {
            isComplete = true;
        }
        else
        {
            isComplete = false;
        }
    }

    /// <summary>
    /// Computes completion through IsComplete and then builds the text for the type. forceComplete
    /// shows the counter as full and strikes the text through even when the goal is unmet. Returns
    /// null for WaitForDialogue, because the switch has no case for it.
    /// </summary>
    public string GetMessage(PlayData playData, out bool isCompleted, bool forceComplete = false)
    {
        float currentNumber;

        // This local helper captures currentNumber and forceComplete; param and param2 fill
        // placeholders {0} and {1} of the localized text. For example, text "Build {0}" with param
        // House and a count of 1 of 2 gives "Build House [1/2]".
        string GetMessage(string param, bool completed, string param2)
        {
            // This fallback is returned, without strikethrough, if localization or formatting
            // throws.
            string message = "Complete orders";

            try
            {
                message =
                    string.Format("{0} {3}{1}/{2}{4}",
                        String.Format(HelperTools.Localize("Tutorial/" + localizationKey), param, param2),
                        forceComplete ? requiredNumber : currentNumber,
                        requiredNumber,
                        OPEN_SYMBOL,
                        CLOSE_SYMBOL);

                if(completed || forceComplete)
                {
                    message = "<s>" + message + "</s>";
                }
            }
            catch(Exception e )
            {
                Debug.Log("Can't get tutorial message for " + localizationKey + " " + param + ": " + e);
            }

            return message;
        }

        // This call must run before any call of the local GetMessage, because that helper reads
        // currentNumber.
        isCompleted = IsComplete(playData, out currentNumber);

        // Custom points show no counter, only the localized text. It is filled with the technology
        // title for TechnologyResearch and with an empty string for the other custom types.
        if (tutorialType == ETutorialType.Custom)
        {
            string str = "";

            if (!String.IsNullOrEmpty(technologyToResearchID))
            {
                technologyToResearch = DataManager.Instance.GetTechInfo(technologyToResearchID);
            }

            if(technologyToResearch == null)
            {
                Debug.LogWarning("Technology to research is null for some reason.");
                // A missing technology shows the literal NULL where its title would go.
                str = String.Format(HelperTools.Localize("Tutorial/" + localizationKey), customTutorialType == ECustomTutorialType.TechnologyResearch ? "NULL" : "");
            }
            else
            {
                str = String.Format(HelperTools.Localize("Tutorial/" + localizationKey), customTutorialType == ECustomTutorialType.TechnologyResearch ? technologyToResearch.Title : "");
            }

            if (isCompleted || forceComplete)
            {
                str = "<s>" + str + "</s>";
            }

            return str;
        }

        switch (tutorialType)
        {
            case ETutorialType.Building:
                string buildings = string.Empty;
                // Despite its name, this flag becomes true after the first title, so a comma
                // separator goes before every title except the first.
                bool first = false;
                foreach (EBuildingType building in requiredBuildings)
                {
                    if(first) buildings += ", ";
                    buildings += HelperTools.Localize("Buildings/TITLE_" + building.ToString().ToUpper());
                    first = true;
                }
                return GetMessage(buildings, isCompleted, "");
            case ETutorialType.HalfMode:
                return GetMessage(HelperTools.Localize("Buildings/TITLE_" + requiredHalfModeBuilding.ToString().ToUpper()), isCompleted, "");
            case ETutorialType.Modules:
                return GetMessage(DataManager.Instance.GetModuleInfo(requiredModule).Title, isCompleted, "");
            case ETutorialType.Resource:
                // Resource text receives the required amount as {0} and the upper-cased resource
                // title as {1}.
                return GetMessage(requiredNumber.ToString(), isCompleted, HelperTools.LocalizeUpper("TITLE_" + resourceType, ELocalizationCategory.Resources));
            case ETutorialType.BuyResource:
                return GetMessage(HelperTools.LocalizeUpper(buyResourceType.ToString()), isCompleted, "");
            case ETutorialType.Terraform:
                // The terraform kind displayed is taken from the first required cell or, when
                // there is none, from the first cell of the first predefined pattern.
                return GetMessage(hasRequiredTerraform ? HelperTools.LocalizeUpper(requiredTerraforms[0].value2.ToString(), ELocalizationCategory.Terraformation) : HelperTools.LocalizeUpper(predefinedTerraformPatterns[0].Rows[0].columns[0].ToString(), ELocalizationCategory.Terraformation), isCompleted, "");
            case ETutorialType.SaveTerraform:
                return GetMessage(String.Empty, isCompleted, "");
            case ETutorialType.TerraformWithBuilding:
                return GetMessage(HelperTools.Localize("Buildings/TITLE_" + requiredTerraformBuilding.ToString().ToUpper()), isCompleted, "");
            case ETutorialType.Depth:
                // Depth targets are displayed with a leading minus sign, so requiredNumber 3
                // appears as -3.
                return GetMessage("-" + requiredNumber.ToString(), isCompleted, "");
            case ETutorialType.AnomalyResearch:
                return GetMessage(DataManager.Instance.GetAnomalyData(requiredAnomalyResearch).Title, isCompleted, "");
            case ETutorialType.Turns:
                return GetMessage(String.Empty, isCompleted, "");
            default: return null;
        }
    }


    private bool isComplete;

    /// <summary>
    /// Fills currentNumber from the source that matches tutorialType (and customTutorialType for
    /// Custom points), then returns currentNumber &gt;= requiredNumber.
    /// </summary>
    public bool IsComplete(PlayData playData, out float currentNumber)
    {
        currentNumber = 0;
        if (tutorialType == ETutorialType.Building)
        {
            foreach(EBuildingType building in requiredBuildings)
            currentNumber += playData.GetBuildingsNum(building, requireWires, requirePipes, requireTunnels, false);
        }
        else if (tutorialType == ETutorialType.HalfMode)
        {
            // Counts only the enabled buildings that run in half mode.
            foreach (Building building in playData.GetBuildings(requiredHalfModeBuilding, 1))
            {
                if(!building.IsDisabled && building.IsHalfMode)
                {
                    ++currentNumber;
                }
            }
        }
        else if (tutorialType == ETutorialType.Modules)
        {
            currentNumber = playData.GetModulesNum(requiredModule, true);
        }
        else if (tutorialType == ETutorialType.Resource)
        {
            // Workers are read from population rather than from the resource store.
            if(resourceType == EResourceType.Workers)
            {
                currentNumber = playData.header.population;
            }
            else
            {
                currentNumber = playData.GetResourceValue(resourceType);
            }
        }
        else if (tutorialType == ETutorialType.BuyResource)
        {
            // Takes the amount from the first entry for the resource; if there is no entry, the
            // count stays 0.
            for(int i = 0; i < playData.tutorialBuyResources.Count; ++i)
            {
                if(buyResourceType == playData.tutorialBuyResources[i].value1)
                {
                    currentNumber = playData.tutorialBuyResources[i].value2;
                    break;
                }
            }
        }
        else if (tutorialType == ETutorialType.Terraform)
        {
            currentNumber = playData.tutorialTerraformationsCount;
        }
        else if (tutorialType == ETutorialType.SaveTerraform)
        {
            currentNumber = GameInputHandler.Instance.terraformControllerUi.SavedSlots;
        }
        else if (tutorialType == ETutorialType.TerraformWithBuilding)
        {
            currentNumber = HelperTools.GetByValue1(playData.tutorialTerraformsWithBuilding, requiredTerraformBuilding);
        }
        else if (tutorialType == ETutorialType.Depth)
        {
            // The maximum discovered depth of the current level is compared directly with
            // requiredNumber.
            currentNumber = GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth(false);
        }
        else if (tutorialType == ETutorialType.AnomalyResearch)
        {
            currentNumber = HelperTools.GetByValue1(playData.tutorialAnomalyResearched, requiredAnomalyResearch);
        }
        else if (tutorialType == ETutorialType.Turns)
        {
            currentNumber = playData.tutorialTurnsCount;
        }
        else if (tutorialType == ETutorialType.Custom)
        {
            switch (customTutorialType)
            {
                case ECustomTutorialType.Happiness:
                    currentNumber = playData.happiness;
                    break;
                case ECustomTutorialType.HaveMinerals:
                    // Counts the ore vein tiles in the level data.
                    foreach (var tile in playData.levelData.tiles)
                    {
                        if (tile.terrainType == ETerrainType.OreVein)
                        { currentNumber++; }
                    }
                    break;
                case ECustomTutorialType.TechnologyResearch:
                    if (!String.IsNullOrEmpty(technologyToResearchID))
                    {
                        technologyToResearch = DataManager.Instance.GetTechInfo(technologyToResearchID);
                    }

                    if (technologyToResearch == null)
                    {
                        Debug.LogWarning("Technology to research is null for some reason.");
                        // A missing technology counts as 1, which meets the default requiredNumber
                        // of 1.
                        currentNumber = 1;
                    }
                    else
                    {
                        // int.MaxValue lets any requiredNumber pass once the technology is
                        // researched.
                        currentNumber = playData.researchedTech.Contains(technologyToResearch.id) ? int.MaxValue : 0;
                    }
                    break;
            }
        }
        else if(tutorialType == ETutorialType.WaitForDialogue)
        {
            // This flag is set only by OnDialogueProceed.
            currentNumber = isComplete ? 1 : 0;
        }
        return currentNumber >= requiredNumber;
    }

    /// <summary>
    /// Gates building placement. Unrestricted points allow everything. A restricting Building point
    /// rejects every building type that is not in requiredBuildings and passes the rest to
    /// IsBuildLocation.
    /// </summary>
    public bool IsBuildPossible(BuildingInfo buildingInfo, Location location)
    {
        if(tutorialType != ETutorialType.Building || !restrictBuildingLocations)
        {
            return true;
        }

        if (!HelperTools.Contains(requiredBuildings, buildingInfo.type))
        {
            return false;
        }

        return IsBuildLocation(location);
    }

    /// <summary>
    /// Unlike IsBuildPossible, this does not check tutorialType; it checks only the restriction
    /// flag and whether the type is listed.
    /// </summary>
    public bool IsRestrictingBuilding(BuildingInfo buildingInfo)
    {
        return restrictBuildingLocations && requiredBuildings != null && HelperTools.Contains(requiredBuildings, buildingInfo.type);
    }

    /// <summary>
    /// Returns true when the location lies on any allowed run in the same z layer and its tile does
    /// not yet hold any of the required building types.
    /// </summary>
    public bool IsBuildLocation(Location location)
    {
        if (tutorialType != ETutorialType.Building || !restrictBuildingLocations)
        {
            return false;
        }

        for (int i = 0; i < allowedLocations.Length; i++)
        {
            Set3<Vector3Int, int, RectTransform.Axis> allowedLocation = allowedLocations[i];
            if (location.z == allowedLocation.value1.z)
            {
                bool isValid = false;
                // Horizontal runs fix y and span x; any other axis fixes x and spans y. Both
                // ranges include the end cell.
                if (allowedLocation.value3 == RectTransform.Axis.Horizontal)
                {
                    if (location.y == allowedLocation.value1.y && location.x >= allowedLocation.value1.x && location.x <= allowedLocation.value1.x + allowedLocation.value2)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    if (location.x == allowedLocation.value1.x && location.y >= allowedLocation.value1.y && location.y <= allowedLocation.value1.y + allowedLocation.value2)
                    {
                        isValid = true;
                    }
                }

                // Cells that already hold a required building type are rejected, so each cell
                // accepts only one required building.
                if (isValid && !GameManager.Instance.CurrentLevel.GetTile(location).HasBuilding(requiredBuildings))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lists every cell of every allowed run in order, without the occupancy check that
    /// IsBuildLocation applies. Returns an empty list when the point does not restrict building.
    /// </summary>
    public List<Location> GetBuildLocations()
    {
        List<Location> locations = new List<Location>();

        if (tutorialType != ETutorialType.Building || !restrictBuildingLocations)
        {
            return locations;
        }

        for (int i = 0; i < allowedLocations.Length; i++)
        {
            Set3<Vector3Int, int, RectTransform.Axis> allowedLocation = allowedLocations[i];
            for (int j = 0; j <= allowedLocation.value2; j++)
            {
                locations.Add(new Location(allowedLocation.value3 == RectTransform.Axis.Horizontal ? allowedLocation.value1.x + j : allowedLocation.value1.x, allowedLocation.value3 == RectTransform.Axis.Vertical ? allowedLocation.value1.y + j : allowedLocation.value1.y, allowedLocation.value1.z));
            }
        }

        return locations;
    }

    /// <summary>
    /// SaveTerraform points block all terraforming. Other points allow anything, unless they are
    /// Terraform points with required cells; those accept only a listed kind at its listed
    /// location.
    /// </summary>
    public bool IsTerraformPossible(ETerraformType terraform, Location location)
    {
        if(tutorialType == ETutorialType.SaveTerraform)
        {
            return false;
        }

        if(tutorialType != ETutorialType.Terraform || !hasRequiredTerraform || requiredTerraforms.Length == 0)
        {
            return true;
        }

        for (int i = 0; i < requiredTerraforms.Length; ++i)
        {
            if (requiredTerraforms[i].value2 == terraform && (Location)requiredTerraforms[i].value1 == location)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// In this overload, the pattern is laid out from startTile with ToMap. It is accepted only if
    /// it covers every required cell with exactly the required kind; extra cells in the pattern are
    /// allowed.
    /// </summary>
    public bool IsTerraformPossible(TerraformPattern selectedTerraform, Location startTile)
    {
        if (tutorialType == ETutorialType.SaveTerraform)
        {
            return false;
        }

        if (tutorialType != ETutorialType.Terraform || !hasRequiredTerraform || requiredTerraforms.Length == 0)
        {
            return true;
        }

        Dictionary<Location, ETerraformType> locations = selectedTerraform.ToMap(startTile);

        for (int i = 0; i < requiredTerraforms.Length; i++)
        {
            if (!locations.ContainsKey(requiredTerraforms[i].value1))
            {
                return false;
            }

            if (requiredTerraforms[i].value2 != locations[requiredTerraforms[i].value1])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reports the kind required at a location, taking the first matching entry. Outputs None and
    /// returns false when the point has no terraform requirement.
    /// </summary>
    public bool IsTerraformLocation(Location location, out ETerraformType terraformType)
    {
        terraformType = ETerraformType.None;
        if (tutorialType != ETutorialType.Terraform || !hasRequiredTerraform || requiredTerraforms.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < requiredTerraforms.Length; i++)
        {
            if(location == requiredTerraforms[i].value1)
            {
                terraformType = requiredTerraforms[i].value2;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the required terraform cells in configuration order for highlighting, or an empty
    /// list when there is no requirement.
    /// </summary>
    public List<Location> GetTerraformLocations()
    {
        List<Location> locations = new List<Location>();

        if (tutorialType != ETutorialType.Terraform || !hasRequiredTerraform || requiredTerraforms.Length == 0)
        {
            return locations;
        }

        for (int i = 0; i < requiredTerraforms.Length; ++i)
        {
            locations.Add(requiredTerraforms[i].value1);
        }

        return locations;
    }
}
