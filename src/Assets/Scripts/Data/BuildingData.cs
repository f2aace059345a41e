/*
 * Serializable state of one placed building: its level, penalties, terraform progress, population
 * and one optional module, whose type and install turn are recorded.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BuildingData : IData
{
    public EBuildingType type;
    public Location location;
    public int turnConstructed;
    public bool halfMode;
    public int level = 1;
    public List<Building.EPenalty> penalties = new List<Building.EPenalty>();
    public float terraformProgress;
    public int population;
    public int happinessFromOtherBuildings;
    public Location areaOffset;
    public int extraLevelProgression;
    public bool hasModule;
    public EModuleType moduleType;
    public int moduleInstallTurn;
    public float playerEnabledModifier;

    public void AddModule(EModuleType moduleType, int turn)
    {
        // Only one module can be installed; a second add is ignored and does not replace the
        // first.
        if (hasModule)
        {
            return;
        }

        hasModule = true;
        this.moduleType = moduleType;
        moduleInstallTurn = turn;
    }

    public bool RemoveModule(EModuleType moduleType)
    {
        // Removal succeeds only when the installed module matches the requested type. moduleType
        // and moduleInstallTurn are left unchanged, so hasModule is the flag to check.
        if (!hasModule || this.moduleType != moduleType)
        {
            return false;
        }

        hasModule = false;
        return true;
    }

    /// <summary>
    /// Removes whatever module is installed and returns false if there is none.
    /// </summary>
    public bool RemoveModule()
    {
        if (!hasModule)
        {
            return false;
        }

        hasModule = false;
        return true;
    }
}
