/*
 * Models one placed building: it pairs a BuildingData record (level, penalties, player enable
 * setting, module, terraform and extra-level progress, area happiness) with the BuildingInfo for
 * its type, and derives production, consumption, storage, happiness, area reach and demolish cost
 * from both. EnabledModifier is the hub: it is the minimum of a 0/1 value taken from the penalty
 * list and the player's 0, 0.5 or 1 setting, and most outputs scale by it or are gated on it.
 * State changes go through Level, the penalty, module and enable methods, which call OnChange so
 * the owner's onBuildingChanged callback runs and, when forced, GameManager schedules a colony
 * update. Callers drive CalculateTerrformProgress and CheckExtraLevelProgress, and the latter
 * feeds RecalculateLevel. CompareTo and CompareToHouse define sort orders for buildings in general
 * and for houses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class Building : IEquatable<Building>, IComparable<Building>, ISerializable
{
    /// <summary>
    /// Writes the type and location into the held data record before returning it, so the record
    /// carries what the BuildingData constructor below needs to rebuild this building.
    /// </summary>
    public IData GetState()
    {
        data.type = buildingInfo.type;
        data.location = location;
        return data;
    }

    public void SetState(IData data)
    {
    }

    #region variables

    /// <summary>
    /// Static, so one flag is shared by every building; while set, GetProduction takes 1 from food
    /// output unless a module replaces regular production.
    /// </summary>
    public static bool hasBadSoil;
    public Location Location { get { return location; } }

    public bool IsInShadow { get { return isInShadow; } }

    /// <summary>
    /// Only locations on this building's z layer can be inside the effect; on that layer, the
    /// squared XY distance from the building plus AreaOffset is compared with the squared
    /// EffectRadius, which avoids a square root.
    /// </summary>
    public bool IsInAreaEffect(Location targetLocation)
    {
        if(targetLocation.z == location.z)
        {
            return (location + AreaOffset - targetLocation).SqrMagnitudeXY <= EffectRadius * EffectRadius;
        }
        return false;
    }

    /// <summary>
    /// Scans the square that bounds the effect circle and keeps the cells inside it. For example, a
    /// building at (5,5) with no offset and radius 1.5 scans x and y from 3 to 7; the nine cells
    /// with squared distance at most 2.25 (the 3x3 block around (5,5)) are returned, all on the
    /// building's own z.
    /// </summary>
    public List<Location> EffectedArea()
    {
        List<Location> effectedLocations = new List<Location>();
        // XY0 plus AreaOffset gives the circle centre; the z of each returned cell comes from
        // location.z instead.
        Location a = location.XY0 + AreaOffset;
        int xMin = Mathf.FloorToInt(a.x - EffectRadius);
        int xMax = Mathf.CeilToInt(a.x + EffectRadius);
        int yMin = Mathf.FloorToInt(a.y - EffectRadius);
        int yMax = Mathf.CeilToInt(a.y + EffectRadius);

        // An EffectRadius of 0 (a disabled building) still returns the centre cell itself when
        // that cell lies on the grid.
        float sqrRadius = EffectRadius * EffectRadius;

        for (int x = xMin; x <= xMax; ++x)
        {
            for (int y = yMin; y <= yMax; ++y)
            {
                Location effectedLocation = new Location(x, y, location.z);
                if ((a - effectedLocation).SqrMagnitudeXY <= sqrRadius)
                {
                    effectedLocations.Add(effectedLocation);
                }
            }
        }

        return effectedLocations;
    }

    /// <summary>
    /// Position of this building's type within the order list that BuildingInfo.GetOrder returns
    /// for that type; -1 when there is no info.
    /// </summary>
    public int SubOrderIndex { get; private set; }

    private void RefreshSubOrderIndex()
    {
        // Relies on the implicit bool conversion of buildingInfo, so a null info takes the -1
        // branch and does not dereference.
        if (buildingInfo)
        {
            BuildingInfo.GetOrder(buildingInfo.type, out EBuildingType[] order);
            SubOrderIndex = order.GetIndexOf(buildingInfo.type);
        }
        else
        {
            SubOrderIndex = -1;
        }
    }

    public int TurnConstructed { get { return data.turnConstructed; } }

    public bool IsPassable { get { return buildingInfo.isPassable; } }

    public enum EPenalty
    {
        None,
        IsComplete,
        NoNeighbor,
        WrongTerrain,
        NoLight,
        NoWires,
        NoPipes,
        NoElectricity,
        NoWater,
        NoWorkers,
        NoPassage,
        NoSpices,
        NoStrongWires,
        NoStrongPipes,
        NoDeposit
    }
    #endregion

    #region population
    /// <summary>
    /// The setter refreshes the tile's display only when occupancy flips between empty and
    /// occupied: 0 to 3 refreshes, 3 to 5 does not, 5 to 0 refreshes.
    /// </summary>
    public int Population
    {
        get => data.population;
        set
        {
            bool populationChanged = data.population > 0 != value > 0;
            data.population = value;
            if (populationChanged)
            {
                GameManager.Instance.CurrentLevel.GetTile(Location).GetBuildingDisplay(BuildingInfo.layerType)?.UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// A null BuildingInfo counts as not a house, so the property is false rather than throwing.
    /// </summary>
    public bool IsEmptyHouse => (BuildingInfo?.IsHouse ?? false) && Population == 0;
    #endregion

    #region bool

    /// <summary>
    /// While a building is still unbuilt, a lone NoLight penalty does not stop it (construction
    /// goes ahead in shadow); once built, any penalty at all drops this to false.
    /// </summary>
    private bool ConditionsEnabledModifier
    {
        get
        {
            if (!IsConstructed)
            {
                return data.penalties.Count == 0 || (data.penalties.Count == 1 && data.penalties[0] == EPenalty.NoLight);
            }

            return data.penalties.Count == 0;
        }
    }
    
#endregion
    #region floats
    /// <summary>
    /// Example: no penalties and the player at 0.5 gives 0.5; any blocking penalty gives 0 whatever
    /// the player setting is.
    /// </summary>
    public float EnabledModifier
    {
        get => Mathf.Min(ConditionsEnabledModifier ? 1f : 0f, PlayerEnabledModifier);
    }

    public float PlayerEnabledModifier
    {
        get => data.playerEnabledModifier;
        // The animation callback runs only when the effective modifier actually changes: with a
        // blocking penalty present, moving the player setting from 1 to 0.5 keeps EnabledModifier
        // at 0 and fires nothing.
        set
        {
            float prevEnabled = EnabledModifier;
            data.playerEnabledModifier = value;
            if (prevEnabled != EnabledModifier)
            {
                onBuildingChangeAnimation.Invoke();
            }
        }
    }
    #endregion

    /// <summary>
    /// Relays module show/hide requests to subscribers; OnModuleShowClear drops every subscriber at
    /// once.
    /// </summary>
    public event Action<EModuleType, bool> OnModuleShow;
    public void OnModuleShowClear() { OnModuleShow = null; }

    public void ShowModule(EModuleType type, bool show)
    {
        OnModuleShow?.Invoke(type, show);
    }

    /// <summary>
    /// True only when a module is installed and it is of the asked type.
    /// </summary>
    public bool HasModule(EModuleType moduleType)
    {
        return data.hasModule && data.moduleType == moduleType;
    }

    public bool HasModule(out EModuleType installedModule)
    {
        installedModule = data.moduleType;
        return data.hasModule;
    }
    public bool HasModule()
    {
        return data.hasModule;
    }

    public EModuleType Module => data.moduleType;

    /// <summary>
    /// Does nothing when this exact module type is already installed or the building type does not
    /// support it; otherwise records it with its install turn, applies its side effects and forces
    /// a colony update.
    /// </summary>
    public void AddModule(EModuleType moduleType, int buildTurn)
    {
        if (!HasModule(moduleType) && buildingInfo.SupportsModule(moduleType))
        {
            data.AddModule(moduleType, buildTurn);
            OnModuleAdded(moduleType);
            OnChange(true);
        }
    }

    /// <summary>
    /// buildTurn comes back as 0 when this module type is not installed, and nothing else changes
    /// in that case.
    /// </summary>
    public void RemoveModule(EModuleType moduleType, out int buildTurn)
    {
        buildTurn = 0;
        if (HasModule(moduleType))
        {
            buildTurn = data.moduleInstallTurn;
            data.RemoveModule(moduleType);
            OnModuleRemoved(moduleType);
            OnChange(true);
        }
    }

    /// <returns>True if module is used. This module still might have "0" values if not in shadow.</returns>
    public bool IsModuleUsed(EModuleType moduleType, bool isTileInShadow)
    {
        // ArtificialLight counts as used only on a shadowed tile; every other module always counts
        // as used.
        switch (moduleType)
        {
            case EModuleType.ArtificialLight:
                return isTileInShadow;
            default:
                return true;
        }
    }

    /// <summary>
    /// Side effects of installing a module: artificial light clears NoLight, and a water system
    /// lays a regular water pipe on the tile unless a strong pipe is already there.
    /// </summary>
    private void OnModuleAdded(EModuleType moduleType)
    {
        switch (moduleType)
        {
            case EModuleType.ArtificialLight:
                RemovePenalty(EPenalty.NoLight, true);
                break;
            case EModuleType.WaterSystem:
                Tile tile = GameManager.Instance.CurrentLevel.GetTile(Location);
                if (!tile.HasBuilding(EBuildingType.WaterPipeStrong))
                {
                    tile.Build(DataManager.Instance.GetBuildingInfo(EBuildingType.WaterPipe), false, true);
                }
                break;
        }
    }

    /// <summary>
    /// Reverses OnModuleAdded: NoLight returns only while the building is in shadow (AddPenalty
    /// also skips it when shadow is allowed), and the tile's water layer is demolished through the
    /// current level.
    /// </summary>
    private void OnModuleRemoved(EModuleType moduleType)
    {
        switch (moduleType)
        {
            case EModuleType.ArtificialLight:
                if (isInShadow)
                {
                    AddPenalty(EPenalty.NoLight, true);
                }
                break;
            case EModuleType.WaterSystem:
                GameManager.Instance.CurrentLevel.GetTile(Location).TryDemolish(ELayerType.Water, GameManager.Instance.CurrentLevel);
                break;
        }
    }

    #region cost

    /// <summary>
    /// Passes whether an existing building is being replaced as a flag, together with the building
    /// itself, on to BuildingInfo.BuildingCost.
    /// </summary>
    public Dictionary<EResourceType, int> BuildingCost(int currentTurnNumber, int wiresState, int pipesState, Building existingBuilding = null)
    {
        return BuildingInfo.BuildingCost(currentTurnNumber, existingBuilding != null, 
                                wiresState, pipesState, existingBuilding);
    }

    /// <summary>
    /// Returns the amount of one resource for demolishing this building: bases and the OmegaReactor
    /// give 0, a bottom elevator takes its value from the top half, and for other buildings the
    /// costs of pipes, wires and a tunnel that stay behind are taken off before the result is
    /// scaled by the configured percentage.
    /// </summary>
    public int DemolishCost(EResourceType resourceType, bool upgrading, bool canTunnelStay, int currentTurnNumber, bool additionalBuilding = false, bool tooltip = false)
    {
        if (BuildingInfo.IsBase || BuildingInfo.type == EBuildingType.OmegaReactor) { return 0; }

        // additionalBuilding is passed as true on the delegated call so the top elevator's own
        // calculation does not come back here; a bottom elevator without a top directly above
        // gives 0.
        if (!additionalBuilding && BuildingInfo.type == EBuildingType.ElevatorBottom)
        {
            Building elevatorTop = GameManager.Instance.PlayData.GetBuildings(EBuildingType.ElevatorTop, 0)
                .FirstOrDefault(b => b.Location == Location.GetNeighbor(EDirection.Above));
            if (elevatorTop != null)
            {
                return elevatorTop.DemolishCost(resourceType, upgrading, canTunnelStay, currentTurnNumber, true, tooltip);
            }
            return 0;
        }
        int resourceCost = BuildingInfo.GetResourceCost(resourceType);
        if (BuildingInfo.IsPipeRequired)
        {
            resourceCost -= DataManager.Instance.GetBuildingInfo(BuildingInfo.requiresStrongWaterPipe ? EBuildingType.WaterPipeStrong : EBuildingType.WaterPipe).GetResourceCost(resourceType);
        }
        if (BuildingInfo.IsWireRequired)
        {
            resourceCost -= DataManager.Instance.GetBuildingInfo(BuildingInfo.requiresStrongPowerLine ? EBuildingType.PowerLineStrong : EBuildingType.PowerLine).GetResourceCost(resourceType);
        }
        // When the tunnel may stay, its cost is not counted, except for elevators.
        if (canTunnelStay && !BuildingInfo.type.IsElevator())
        {
            resourceCost -= DataManager.Instance.GetBuildingInfo(EBuildingType.Tunnel).GetResourceCost(resourceType);
        }

        if (BuildingInfo.type.IsElevator())
        {
            if (BuildingInfo.IsPipeRequired)
            {
                resourceCost -= DataManager.Instance.GetBuildingInfo(BuildingInfo.requiresStrongWaterPipe ? EBuildingType.WaterPipeStrong : EBuildingType.WaterPipe).GetResourceCost(resourceType);
            }
            if (BuildingInfo.IsWireRequired)
            {
                resourceCost -= DataManager.Instance.GetBuildingInfo(BuildingInfo.requiresStrongPowerLine ? EBuildingType.PowerLineStrong : EBuildingType.PowerLine).GetResourceCost(resourceType);
            }
        }

        // A finished terraformer always gives 0, whatever was subtracted above.
        if (IsTerraformComplete) { return 0; }

        // && binds tighter than ||, so scaling applies when not upgrading and either the building
        // was completed on an earlier turn without being a terraformer, or its type always has a
        // reduced demolish cost. Example: cost 10 at 0.5, plus a Builder bonus of 0.2 for metal or
        // glass before the work is complete, gives RoundToInt(10 * 0.7) = 7.
        if (!upgrading && (TurnConstructed != currentTurnNumber && IsConstructed && !buildingInfo.isTerraforming || BuildingInfo.IsDemolishCostReducedOnBuilt))
        {
            float refundCoef = Config.percentOfResourcesRefunded;
            if ((resourceType == EResourceType.Metal || resourceType == EResourceType.Glass) &&
                GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Builder) && !IsWorkComplete)
            {
                refundCoef += GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Builder).value1;
            }
            resourceCost = Mathf.RoundToInt(resourceCost * refundCoef);
        }
        // For tooltips on either half of an elevator, the demolish value of the energy building on
        // the top tile is added so the figure covers what goes with it.
        if (tooltip && BuildingInfo.type.IsElevator())
        {
            Tile a = GameManager.Instance.CurrentLevel.GetTile(BuildingInfo.type == EBuildingType.ElevatorTop ? Location : Location.GetNeighbor(EDirection.Above));
            if (a.HasBuilding(ELayerType.Energy))
            {
                resourceCost += a.GetBuildingDisplay(ELayerType.Energy).Building.DemolishCost(resourceType, false, false, currentTurnNumber);
            }
        }
        return resourceCost;
    }
    #endregion

    /// <summary>
    /// Checks if can provide area effect
    /// </summary>
    public bool HasAreaEffect
    {
        // A disabled building keeps its area effect only when its happiness bonus is negative, so
        // penalties from nearby buildings stay in force even when the source is switched off.
        get => buildingInfo.HasAreaEffect && (!IsDisabled || buildingInfo.areaBonusHappiness < 0);
    }

    /// <summary>
    /// A module that replaces production supplies the whole title; otherwise a levelled-up type
    /// shows its level number, and an unbuilt one adds a small rich-text "under construction" tag
    /// after it.
    /// </summary>
    public string Title
    {
        get
        {
            if (IsUpgradeReplacesProduction(out BuildingModuleInfo replacedUpgrade))
            {
                return replacedUpgrade.Title;
            }
            return BuildingInfo.Title + (IsLeveledUp
                ? " " + Level.ToString() + (IsConstructed ? "" : string.Format("<space=8px><size=60%>({0})</size>", I2.Loc.LocalizationManager.GetTranslation("UNDER_CONSTRUCTION")))
                : "");
        }
    }

    /// <summary>
    /// Holds the state saved with the building; the BuildingData constructor takes this object in
    /// place of creating a new one.
    /// </summary>
    private BuildingData data = new BuildingData();
    private Location location;
    /// <summary>
    /// Changes only through the constructors and OnTerrainChange; it decides the NoLight penalty
    /// and whether an ArtificialLight module counts as used.
    /// </summary>
    private bool isInShadow;
    private BuildingInfo buildingInfo;
    private ETerrainType terrainType;

    /// <summary>
    /// Runs on every OnChange.
    /// </summary>
    private UnityEngine.Events.UnityAction onBuildingChanged;
    /// <summary>
    /// Runs when the effective EnabledModifier changes through the player setting, a penalty or a
    /// module.
    /// </summary>
    private UnityEngine.Events.UnityAction onBuildingChangeAnimation;
    /// <summary>
    /// Called once from the first constructor when the building starts at a level above 0.
    /// </summary>
    private UnityEngine.Events.UnityAction onConstructionFinish;


    /// <param name="level">Building level used in construction. 0 means never constructed. Use RecalculateLevel() to refresh data.</param>
    public Building(Location location, BuildingInfo buildingInfo, int level, bool isInShadow, UnityEngine.Events.UnityAction onBuildingChanged, UnityEngine.Events.UnityAction onBuildingChangeAnimation, 
                    UnityEngine.Events.UnityAction onConstructionFinish, int constructionTurn, float playerEnableModifier, bool hasModule = false, EModuleType moduleType = EModuleType.ArtificialLight, int moduleInstallTurn = 0)
    {
        this.onBuildingChanged = onBuildingChanged;
        this.onBuildingChangeAnimation = onBuildingChangeAnimation;
        this.onConstructionFinish = onConstructionFinish;

        this.location = location;
        this.buildingInfo = buildingInfo;
        data.level = level;
        Level = level;
        this.isInShadow = isInShadow;
        data.turnConstructed = constructionTurn;
        data.playerEnabledModifier = playerEnableModifier;

        RefreshSubOrderIndex();
        if (hasModule)
        {
            AddModule(moduleType, moduleInstallTurn);
        }
        if (isInShadow && !BuildingInfo.isShadowAllowed && !HasModule(EModuleType.ArtificialLight))
        {
            data.penalties.Add(EPenalty.NoLight);
        }
        if (Level > 0)
        {
            onConstructionFinish?.Invoke();
        }
    }

    /// <summary>
    /// Restores a building from its saved record: level, penalties and module come back as stored,
    /// the location comes from the record, and no penalties are recomputed and no callback runs.
    /// </summary>
    public Building(BuildingData data, BuildingInfo buildingInfo, bool isInShadow, UnityEngine.Events.UnityAction onBuildingChanged, 
                    UnityEngine.Events.UnityAction onBuildingChangeAnimation, UnityEngine.Events.UnityAction onConstructionFinish)
    {
        this.isInShadow = isInShadow;
        this.onBuildingChanged = onBuildingChanged;
        this.buildingInfo = buildingInfo;
        this.onBuildingChangeAnimation = onBuildingChangeAnimation;
        this.onConstructionFinish = onConstructionFinish;

        this.data = data;
        this.location = data.location;

        RefreshSubOrderIndex();
    }

    public BuildingInfo BuildingInfo { get { return buildingInfo; } }

    /// <summary>
    /// Setting a different value calls OnChange without a forced colony update; setting the same
    /// value does nothing.
    /// </summary>
    public int Level
    {
        get => data.level;
        set
        {
            if (data.level != value)
            {
                data.level = value;
                OnChange();
            }
        }
    }

    public float TerraformProgress { get { return data.terraformProgress; } }
    /// <summary>
    /// Stores the offset that IsInAreaEffect and EffectedArea add to the building's position.
    /// </summary>
    public void OnOffsetChange(Location offsetAmount)
    {
        data.areaOffset = offsetAmount;
    }

    /// <summary>
    /// Adds DeltaTerraformProgress once per call, but only for terraforming types; progress reaches
    /// completion at 1, so a speed of 0.25 needs four calls at full enable.
    /// </summary>
    public void CalculateTerrformProgress()
    {
        float reduction = DeltaTerraformProgress;

        if (BuildingInfo.isTerraforming)
        {
            data.terraformProgress += reduction;
        }
    }
    /// <summary>
    /// Non-zero only when the building is terraforming and fully enabled; an active Geologist sets
    /// it to 1, so one call completes it.
    /// </summary>
    public float DeltaTerraformProgress
    {
        get
        {
            if (BuildingInfo.isTerraforming && EnabledModifier >= 1f)
            {
                if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Geologist))
                {
                    return 1f;
                }
                return BuildingInfo.terraformingSpeed;
            }

            return 0f;
        }
    }
    /// <summary>
    /// Counts turns of full operation at the highest normal level, between 0 and
    /// extraLevelProgressionTime.
    /// </summary>
    public int ExtraLevelProgression
    {
        get => data.extraLevelProgression;
    }

    /// <summary>
    /// This function checks current building state, and update lvl progression if needed, then check for the new level to use based on states and time invested.
    /// </summary>
    public void CheckExtraLevelProgress()
    {
        if (buildingInfo.extraLevelProgressionTime == 0)
        {
            return;
        }

        int prevProgression = data.extraLevelProgression;

        //if building have already done all the normal levels, and is enable, it progress
        if (Level == buildingInfo.efficiencyBonusValues.Length && IsFullyEnabled)
        {
            data.extraLevelProgression++;
        }
        else if (!IsFullyEnabled)
        {
            data.extraLevelProgression--;
        }
        data.extraLevelProgression = Mathf.Clamp(data.extraLevelProgression, 0, buildingInfo.extraLevelProgressionTime);


        RecalculateLevel(out bool hasChanged);
        if (!hasChanged && prevProgression != data.extraLevelProgression)
        {
            OnChange();
        }
    }

    /// <summary>
    /// Leaves the level as it is when the type has no level thresholds or the building is not fully
    /// enabled. Each threshold i that the progress bonus reaches sets the level to i + 2, so the
    /// last one met wins: with thresholds [2, 4], a bonus of 3 gives level 2 and a bonus of 5 gives
    /// level 3. The result is then limited to the level GameManager allows, never below 1.
    /// </summary>
    public void RecalculateLevel(out bool hasChanged)
    {
        hasChanged = false;
        int oldLevel = Level;

        if (BuildingInfo.levelBonusValues == null || BuildingInfo.levelBonusValues.Length == 0 || !IsFullyEnabled) { return; }

        float progressBonus = GetProgressBonus(false);
        int newLevel = 1;

        for (int i = 0; i < BuildingInfo.levelBonusValues.Length; ++i)
        {
            if (progressBonus >= BuildingInfo.levelBonusValues[i])
            {
                newLevel = i + 2;
            }
        }

        newLevel = Mathf.Clamp(newLevel, 1, Mathf.Max(1, GameManager.Instance.GetAvailableBuildingLevel(BuildingInfo.type)));

        // When the extra-level counter is full and the computed level equals the count of
        // efficiency bonus values, one more level is added beyond that count.
        if (buildingInfo.extraLevelProgressionTime > 0 && newLevel == buildingInfo.efficiencyBonusValues.Length && data.extraLevelProgression == buildingInfo.extraLevelProgressionTime)
        {
            newLevel++;
        }

        if (Level != newLevel)
        {
            Level = newLevel;
        }

        hasChanged = oldLevel != Level;
    }

    /// <summary>
    /// Sums the bonus from each neighbouring synergy tile plus specialist bonuses; with
    /// useEnabledModifier set, a building that is not fully enabled gets 0. GetUpgradeProgressList
    /// repeats this logic as a labelled breakdown, so the two must change together.
    /// </summary>
    public float GetProgressBonus(bool useEnabledModifier = false)
    {
        float bonus = 0;
        if (useEnabledModifier && !IsFullyEnabled) { return bonus; }

        List<Tile> neighbors = GameManager.Instance.CurrentLevel.GetNeighborSynergyTiles(location, BuildingInfo, true);

        for (int i = 0; i < neighbors.Count; i++)
        {
            if (BuildingInfo.neighborBonusFromTerrain != ETerrainType.None && neighbors[i].TerrainType == BuildingInfo.neighborBonusFromTerrain)
            {
                bonus += BuildingInfo.progressBonusFromTerrain;
            }

            // A unique-bonus type gains the terrain bonus value from each neighbour that has no
            // surface building, and that neighbour is then not checked for building bonuses.
            if (BuildingInfo.uniqueBonusFrom != EUniqueBonusType.None && !neighbors[i].HasBuilding(ELayerType.Surface))
            {
                bonus += BuildingInfo.progressBonusFromTerrain;
                continue;
            }

            // At most one neighbour-building bonus is counted per tile: the first entry in
            // bonusFromNeighbors that the tile matches, because of the break.
            foreach (BuildingInfo.Bonus bfn in BuildingInfo.bonusFromNeighbors)
            {
                if (neighbors[i].GetBuildings().Any(b => b.BuildingInfo.type == bfn.buildingType))
                {
                    bonus += bfn.value;
                    break;
                }
            }
        }

        if (buildingInfo.type == EBuildingType.Mushrooms || buildingInfo.type == EBuildingType.Bacteria || buildingInfo.type == EBuildingType.Moss || buildingInfo.type == EBuildingType.Grass)
        {
            if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Gardener))
            {
                bonus += GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Gardener).value1;
            }
        }

        if (buildingInfo.type == EBuildingType.Factory || buildingInfo.type == EBuildingType.FactoryGlass || buildingInfo.type == EBuildingType.FactoryElectronics)
        {
            if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Engineer))
            {
                bonus += GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Engineer).value1;
            }
        }

        return bonus;
    }

    /// <summary>
    /// Itemised form of GetProgressBonus for display: specialists come first, then one entry per
    /// terrain, unique or neighbour-building bonus with a localized label; a building that is not
    /// fully enabled gets an empty list.
    /// </summary>
    public List<Tuple<float, string>> GetUpgradeProgressList()
    {
        List<Tuple<float, string>> bonusList = new List<Tuple<float, string>>();

        if (!IsFullyEnabled) { return bonusList; }

        if (buildingInfo.type == EBuildingType.Mushrooms || buildingInfo.type == EBuildingType.Bacteria || buildingInfo.type == EBuildingType.Moss || buildingInfo.type == EBuildingType.Grass)
        {
            if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Gardener))
            {
                ColonyInfo.Specialist cropSpecialist = GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Gardener);
                bonusList.Add(new Tuple<float, string>(cropSpecialist.value1, cropSpecialist.Specialty));
            }
        }

        if (buildingInfo.type == EBuildingType.Factory || buildingInfo.type == EBuildingType.FactoryGlass || buildingInfo.type == EBuildingType.FactoryElectronics)
        {
            if (GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Engineer))
            {
                ColonyInfo.Specialist engineer = GameManager.Instance.PlayData.GetSpecialistInfo(ESpecialist.Engineer);
                bonusList.Add(new Tuple<float, string>(engineer.value1, engineer.Specialty));
            }
        }

        List<Tile> neighbors = GameManager.Instance.CurrentLevel.GetNeighborSynergyTiles(location, BuildingInfo, true);

        float bonus = 0;

        for (int i = 0; i < neighbors.Count; i++)
        {
            if (BuildingInfo.neighborBonusFromTerrain != ETerrainType.None && neighbors[i].TerrainType == BuildingInfo.neighborBonusFromTerrain)
            {
                bonus += BuildingInfo.progressBonusFromTerrain;
                string str = BuildingInfo.neighborBonusFromTerrain.ToString().ToUpper();
                bonusList.Add(new Tuple<float, string>(BuildingInfo.progressBonusFromTerrain, HelperTools.Localize("TITLE_" + str, ELocalizationCategory.Terrains)));
            }

            if (BuildingInfo.uniqueBonusFrom != EUniqueBonusType.None && !neighbors[i].HasBuilding(ELayerType.Surface))
            {
                bonus += BuildingInfo.progressBonusFromTerrain;
                bonusList.Add(new Tuple<float, string>(BuildingInfo.progressBonusFromTerrain, HelperTools.Localize(BuildingInfo.uniqueBonusFrom.ToString(), null)));
                continue;
            }

            foreach (BuildingInfo.Bonus bfn in BuildingInfo.bonusFromNeighbors)
            {
                if (neighbors[i].GetBuildings().Any(b => b.BuildingInfo.type == bfn.buildingType))
                {
                    bonus += bfn.value;
                    string str = bfn.buildingType.ToString().ToUpper();
                    bonusList.Add(new Tuple<float, string>(bfn.value, HelperTools.Localize("TITLE_" + str, ELocalizationCategory.Buildings)));
                    break;
                }
            }
        }

        return bonusList;
    }

    /// <summary>
    /// True when the type produces the resource and no module replaces regular production, or when
    /// the fitted module yields a positive amount of it at the current enable level and shadow
    /// state.
    /// </summary>
    public bool IsProducing(EResourceType resourceType)
    {
        if((this.BuildingInfo.IsProducing(resourceType) && !IsUpgradeReplacesProduction())
            || GetModuleProduction(resourceType, EnabledModifier, isInShadow) > 0)
        {
            return true;
        }

        return false;
    }

    public bool IsLeveledUp
    {
        get => buildingInfo.IsLeveledUp && !IsUpgradeReplacesProduction();
    }

    /// <summary>
    /// Exact float comparisons work here because EnabledModifier is the minimum of 0 or 1 and a
    /// player setting that the enable methods set to exactly 0, 0.5 or 1.
    /// </summary>
    public bool IsFullyEnabled
    {
        get => EnabledModifier == 1f;
    }
    public bool IsDisabled
    {
        get => EnabledModifier == 0f;
    }
    public bool IsPlayerDisabled
    {
        get => PlayerEnabledModifier == 0f;
    }

    public bool IsHalfMode
    {
        get => data.halfMode;
    }

    public bool IsConstructed
    {
        get => Level > 0;
    }

    /// <summary>
    /// Connected means none of the wire, pipe or passage penalties are present; other penalties do
    /// not count.
    /// </summary>
    public bool IsFullyConnected
    {
        get => HasPenalty(EPenalty.NoWires, EPenalty.NoStrongWires, EPenalty.NoPipes, EPenalty.NoStrongPipes, EPenalty.NoPassage) == false;
    }

    /// <summary>
    /// Equal buildings compare as 0 and a null other as -1. Unbuilt buildings come before built
    /// ones (false sorts before true). Within the same state, the GetBuildingOrder group decides,
    /// then the z layer (smaller first), then the location hash.
    /// </summary>
    public int CompareTo(Building other)
    {
        if (Equals(other))
            return 0;

        if (other == null)
            return -1;

        if (IsConstructed.CompareTo(other.IsConstructed) == 0)
        {
            int result = GetBuildingOrder(BuildingInfo.type).CompareTo(GetBuildingOrder(other.BuildingInfo.type));
            if (result == 0)
            {
                result = location.z - other.location.z;
            }
            if (result != 0)
            {
                return result;
            }
            else
            {
                return location.GetHashCode().CompareTo(other.location.GetHashCode());                
            }
        }
        else
        {
            return IsConstructed.CompareTo(other.IsConstructed);
        }
    }

    /// <summary>
    /// Sorts houses by happiness, then by housing produced, then by type rank (BasicHouse 1 up to
    /// House 4, others 0), then by the location hash, all ascending.
    /// </summary>
    public int CompareToHouse(Building other, PlayData playData)
    {
        int TypeOrder(EBuildingType type)
        {
            switch (type)
            {
                case EBuildingType.House: return 4;
                case EBuildingType.LuxuryHouse: return 3;
                case EBuildingType.UndergroundHouse: return 2;
                case EBuildingType.BasicHouse: return 1;
                default: return 0;
            }
        }

        if (Equals(other))
            return 0;

        if (other == null)
            return -1;

        int result = GetHappiness(playData.header.population, playData.scenarioData).CompareTo(other.GetHappiness(playData.header.population, playData.scenarioData));

        if (result != 0)
        {
            return result;
        }

        result = GetProduction(EResourceType.House).CompareTo(other.GetProduction(EResourceType.House));

        if (result != 0)
        {
            return result;
        }

        result = TypeOrder(BuildingInfo.type).CompareTo(TypeOrder(other.BuildingInfo.type));
        if (result != 0)
        {
            return result;
        }

        return location.GetHashCode().CompareTo(other.location.GetHashCode());
    }

    /// <summary>
    /// Only the shadow flag is stored from this call; the NoLight penalty is not changed here.
    /// </summary>
    public void OnTerrainChange(ETerrainType terrainType, bool isInShadow)
    {
        this.isInShadow = isInShadow;
    }

    /// <summary>
    /// Group rank used by CompareTo; types not listed get 100 and so come after every listed group.
    /// </summary>
    private int GetBuildingOrder(EBuildingType type)
    {
        switch (type)
        {
            //casing
            case EBuildingType.Base1:
            case EBuildingType.Base2:
                return 0;
            // Energy
            case EBuildingType.EnergyPlant:
            case EBuildingType.Windmill:
            case EBuildingType.GeothermalPlant:
                return 1;
            // elevator
            case EBuildingType.ElevatorTop:
            case EBuildingType.ElevatorBottom:
                return 2;
            //water
            case EBuildingType.WaterPump:
            case EBuildingType.WaterCondenser:
            case EBuildingType.WaterCondenser3:
            case EBuildingType.SubIceDome:
                return 3;
            // depends from happiness
            case EBuildingType.Park:
            case EBuildingType.Restaurant:
            case EBuildingType.PublicSpace:
            case EBuildingType.Statue:
            case EBuildingType.SwimmingPool:
            case EBuildingType.Stadium:
                return 4;
            // houses, working just after water building
            case EBuildingType.BasicHouse:
            case EBuildingType.House:
            case EBuildingType.LuxuryHouse:
            case EBuildingType.UndergroundHouse:
                return 5;
            //buildings to work with water after 
            case EBuildingType.WaterRefresher:
            case EBuildingType.GroundMoisturizer:
                return 6;
            //food
            case EBuildingType.Farm:
            case EBuildingType.SpicesFarm:
                return 7;
            //trade depot should be executed first
            case EBuildingType.TradeDepot:
                return 8;
            // trade
            case EBuildingType.TradePlatform:
                return 9;
            // factories
            case EBuildingType.Factory:
            case EBuildingType.FactoryGlass:
            case EBuildingType.FactoryElectronics:
                return 10;
            //buildings that is not under "water building" category
            case EBuildingType.Gardening:
                return 11;
            //buildings affecting soil last
            case EBuildingType.Moss:
            case EBuildingType.Grass:
            case EBuildingType.Bacteria:
            case EBuildingType.AquaticEcosystem:
                return 12;
            default:
                return 100;
        }
    }

    /// <summary>
    /// Identity is position plus the same BuildingInfo reference, so two buildings of different
    /// types on the same tile are not equal.
    /// </summary>
    public bool Equals(Building other)
    {
        if (other == null) { return false; }
        return Location == other.Location && BuildingInfo == other.BuildingInfo;
    }

    /// <summary>
    /// Built from x and y only: (3, 7) hashes to 3007. Buildings that are equal always share a
    /// location, so equal buildings get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return Location.x * 1000 + Location.y;
    }

    /// <summary>
    /// Full reach when fully enabled, none when disabled, and effectHalfRadius for any partial
    /// setting such as the player's 0.5.
    /// </summary>
    public float EffectRadius
    {
        get
        {
            if (IsFullyEnabled)
            {
                return buildingInfo.effectRadius;
            }
            if (IsDisabled)
            {
                return 0;
            }
            return buildingInfo.effectHalfRadius;
        }
    }

    /// <summary>
    /// Shows the depth limit as a negative number whatever its sign; a negative maxDepthToBuild
    /// adds the underground-only note, and the text ends with a newline.
    /// </summary>
    private string GetMaxDepthToBuildString()
    {
        string ret = string.Format(HelperTools.Localize("MAX_DEPTH_TO_BUILD", null), -Mathf.Abs(BuildingInfo.maxDepthToBuild));
        if (BuildingInfo.maxDepthToBuild < 0)
        {
            ret += HelperTools.Localize("UNDERGROUNDONLY", ELocalizationCategory.Tooltips);
        }
        ret += "\n";
        return ret;
    }

    /// <summary>
    /// Zero unless the type's bonus kind matches the one asked for; special bonus types give their
    /// bonus even when not fully enabled.
    /// </summary>
    public int GetEfficiencyBonus(int level, EBonusType bonusType = EBonusType.Production)
    {
        if (BuildingInfo.neighborBonusType != bonusType)
        {
            return 0;
        }

        if (IsFullyEnabled || BuildingInfo.IsSpecialBonusType)
        {
            return BuildingInfo.GetEfficiencyBonus(level);
        }
        return 0;
    }

    /// <summary>
    /// Base production gets the level efficiency bonus only when the type produces this resource,
    /// is not a special bonus type and has a bonus for it. Bad soil (-1 food) and module output are
    /// added, and the sum is clamped at 0. Example: base 3 food with bad soil gives 2, and a
    /// StableQuark multiplier of 2 makes it 4.
    /// </summary>
    public int GetProduction(EResourceType resource)
    {
        bool replace = IsUpgradeReplacesProduction();
        float enabledModifier = EnabledModifier;

        int bonus = ((resource == EResourceType.Food && hasBadSoil && !replace) ? -1 : 0)
                + GetModuleProduction(resource, enabledModifier, isInShadow);

        int ret = Mathf.Max(0,
                (replace ? 0 : (BuildingInfo.GetProduction(resource, enabledModifier,
                    (BuildingInfo.IsProducing(resource) && !buildingInfo.IsSpecialBonusType
                    ? (BuildingInfo.HasProductionBonus(resource) ? GetEfficiencyBonus(Level) : 0)
                        : 0)))
                        + bonus));
        
        // Only one module is installed at a time, so at most one of the two quark multipliers
        // applies. Types missing from the config table use 2 and log a warning.
        if (HasModule(EModuleType.StableQuark))
        {
            float Multiplier = 2f;
            if (Config.STABLEQUARK_PRODUCTION_MULTIPLIER.ContainsKey(buildingInfo.type))
            {
                Multiplier = Config.STABLEQUARK_PRODUCTION_MULTIPLIER[buildingInfo.type];
            }
            else
            {
                Debug.LogWarning("Can't find a superquark production modifier for: " + buildingInfo.type.ToString());
                
            }
            ret = Mathf.RoundToInt(ret * Multiplier);
        }

        if (HasModule(EModuleType.UnstableQuark))
        {
            ret = Mathf.RoundToInt(ret * 5);
        }

        return ret;

    }

    /// <summary>
    /// A null level means the building's current level.
    /// </summary>
    public int GetHouseCapacity(int? level)
    {
        return BuildingInfo.GetProduction(EResourceType.House, EnabledModifier, GetEfficiencyBonus(level ?? Level));
    }

    /// <summary>
    /// An unbuilt building stores nothing.
    /// </summary>
    public int GetStorage(EResourceType resource)
    {
        if (!IsConstructed)
        {
            return 0;
        }

        return BuildingInfo.GetStorage(resource, EnabledModifier, BuildingInfo.IsStorage(resource) && !buildingInfo.IsSpecialBonusType ? GetEfficiencyBonus(Level) : 0);
    }

    public int WorkersNumber()
    {
        return WorkersNumber(EnabledModifier);
    }

    /// <summary>
    /// Uses the construction crew size before completion and the operating crew after, scaled and
    /// rounded: 4 workers at 0.5 gives 2.
    /// </summary>
    public int WorkersNumber(float enabledModifier)
    {
        return Mathf.RoundToInt(enabledModifier * (IsConstructed ? BuildingInfo.workersCost : BuildingInfo.constructionWorkers));
    }

    public bool IsWorkerRequired
    {
        get
        {
            return IsConstructed ? BuildingInfo.workersCost > 0 : BuildingInfo.constructionWorkers > 0;
        }
    }

    public int EnergyConsumption(bool includeEmptyHouse = false)
    {
        return EnergyConsumption(EnabledModifier, includeEmptyHouse);
    }

    /// <summary>
    /// Zero for unbuilt buildings, for empty houses unless includeEmptyHouse is set, and always for
    /// the bottom half of an elevator. Module usage is added as a flat amount, not scaled: 4 energy
    /// at 0.5 plus a module's 1 gives 3.
    /// </summary>
    public int EnergyConsumption(float enabledModifier, bool includeEmptyHouse = false)
    {
        if (!IsConstructed || (!includeEmptyHouse && IsEmptyHouse) || buildingInfo.type == EBuildingType.ElevatorBottom) { return 0; }
        return Mathf.RoundToInt(enabledModifier * BuildingInfo.energyConsumption) + GetModuleConsumption(EResourceType.Energy, enabledModifier, isInShadow);
    }
    public int WaterConsumption(bool includeEmptyHouse = false)
    {
        return WaterConsumption(EnabledModifier, includeEmptyHouse);
    }
    public int WaterConsumption(float enabledModifier, bool includeEmptyHouse = false)
    {
        if (!IsConstructed || (!includeEmptyHouse && IsEmptyHouse)) { return 0; }
        return Mathf.RoundToInt(enabledModifier * BuildingInfo.waterConsumption) + GetModuleConsumption(EResourceType.Water, enabledModifier, isInShadow);
    }

    public int SpicesConsumption(bool includeEmptyHouse = false)
    {
        return SpicesConsumption(EnabledModifier, includeEmptyHouse);
    }
    public int SpicesConsumption(float enabledModifier, bool includeEmptyHouse = false)
    {
        if (!IsConstructed || (!includeEmptyHouse && IsEmptyHouse)) { return 0; }
        return Mathf.RoundToInt(enabledModifier * BuildingInfo.spicesConsumption) + GetModuleConsumption(EResourceType.Spices, enabledModifier, isInShadow);
    }

    public int GetConsumption(EResourceType resourceType, bool includeEmptyHouse = false)
    {
        return GetConsumption(resourceType, EnabledModifier, includeEmptyHouse);
    }
    /// <summary>
    /// Resources without a case consume 0; the Workers case ignores includeEmptyHouse.
    /// </summary>
    public int GetConsumption(EResourceType resourceType, float enabledModifier, bool includeEmptyHouse = false)
    {
        switch (resourceType)
        {
            case EResourceType.Energy:
                return EnergyConsumption(enabledModifier, includeEmptyHouse);
            case EResourceType.Water:
                return WaterConsumption(enabledModifier, includeEmptyHouse);
            case EResourceType.Spices:
                return SpicesConsumption(enabledModifier, includeEmptyHouse);
            case EResourceType.Workers:
                return WorkersNumber(enabledModifier);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Checks at the current enable level and leaves empty houses out.
    /// </summary>
    public bool HasConsumption()
    {
        return GetConsumption(EResourceType.Energy) > 0 || GetConsumption(EResourceType.Water) > 0 || GetConsumption(EResourceType.Spices) > 0 || GetConsumption(EResourceType.Workers) > 0;
    }

    /// <summary>
    /// The module's extra water and energy are charged in full whenever the building runs at any
    /// level above 0 and the module counts as used, such as a light on a shadowed tile.
    /// </summary>
    public int GetModuleConsumption(EResourceType resourceType, float enabledModifier, bool isTileInShadow)
    {
        if (!data.hasModule) { return 0; }
        int ret = 0;
        if (resourceType == EResourceType.Water && enabledModifier > 0 && IsModuleUsed(data.moduleType, isTileInShadow))
        {
            ret += DataManager.Instance.GetModuleInfo(data.moduleType).extraWaterConsumption;
        }
        if (resourceType == EResourceType.Energy && enabledModifier > 0 && IsModuleUsed(data.moduleType, isTileInShadow))
        {
            ret += DataManager.Instance.GetModuleInfo(data.moduleType).extraElectricityConsumption;
        }
        return ret;
    }

    /// <summary>
    /// Module output appears only at full enable, unlike module consumption, which starts at any
    /// level above 0.
    /// </summary>
    public int GetModuleProduction(EResourceType resourceType, float enabledModifier, bool isTileInShadow)
    {
        if (enabledModifier < 1f) { return 0; }

        int ret = 0;
        if (data.hasModule && IsModuleUsed(data.moduleType, isTileInShadow))
        {
            ret += DataManager.Instance.GetModuleInfo(data.moduleType).GetProduction(resourceType);
        }
        return ret;

    }

    public bool IsUpgradeReplacesProduction(out BuildingModuleInfo replacedUpgrade)
    {
        if (data.hasModule && DataManager.Instance.GetModuleInfo(data.moduleType).replaceRegularProduction)
        {
            replacedUpgrade = DataManager.Instance.GetModuleInfo(data.moduleType);
            return true;
        }
        replacedUpgrade = null;
        return false;
    }

    public bool IsUpgradeReplacesProduction()
    {
        if (data.hasModule && DataManager.Instance.GetModuleInfo(data.moduleType).replaceRegularProduction)
        {
            return true;
        }
        return false;
    }

    public int GetHappinessEfficiencyBonus()
    {
        return GetEfficiencyBonus(Level, EBonusType.Happiness);
    }

    /// <summary>
    /// A forced call also asks GameManager for a scheduled colony update, which module, penalty and
    /// enable changes request.
    /// </summary>
    private void OnChange(bool forceDataUpdate = false)
    {
        if (onBuildingChanged != null)
        {
            onBuildingChanged();
        }

        if (forceDataUpdate)
        {
            GameManager.Instance.ScheduledUpdateColony();
        }
    }

    /// <summary>
    /// PlayData handles the removal and refund; the level's layer update is delayed through
    /// GameManager instead of running straight away.
    /// </summary>
    public void Deconstruct(bool mineralsRefund, bool canTunnelStay, bool ignoreDataUpdate = false)
    {
        GameManager.Instance.PlayData.OnBuildingDeconstructed(this, mineralsRefund, canTunnelStay, ignoreDataUpdate);
        GameManager.Instance.DelayMethod(GameManager.Instance.CurrentLevel.UpdateLayer);
    }

    #region penalties

    /// <summary>
    /// Penalties that cannot apply to this type are ignored by AddPenalty and RemovePenalty:
    /// NoLight only matters when shadow is not allowed, and the electricity and water checks also
    /// count a fitted module's consumption. None, NoDeposit and the terrain penalties are always
    /// relevant.
    /// </summary>
    public bool IsPenaltyRelevant(EPenalty penalty)
    {
        switch (penalty)
        {
            case EPenalty.NoPassage: return buildingInfo.isPassable;
            case EPenalty.NoLight: return !buildingInfo.isShadowAllowed;
            case EPenalty.NoElectricity: return buildingInfo.type != EBuildingType.ElevatorBottom && (buildingInfo.energyConsumption > 0 || (HasModule() && DataManager.Instance.GetModuleInfo(Module).GetConsumption(EResourceType.Energy) > 0));
            case EPenalty.NoPipes: return buildingInfo.IsPipeRequired && !buildingInfo.requiresStrongWaterPipe;
            case EPenalty.NoStrongPipes:return buildingInfo.IsPipeRequired && buildingInfo.requiresStrongWaterPipe;
            case EPenalty.NoWater: return buildingInfo.waterConsumption > 0 || (HasModule() && DataManager.Instance.GetModuleInfo(Module).GetConsumption(EResourceType.Water) > 0);
            case EPenalty.NoWires: return !buildingInfo.requiresStrongPowerLine && buildingInfo.IsWireRequired;
            case EPenalty.NoStrongWires:return buildingInfo.IsWireRequired && buildingInfo.requiresStrongPowerLine;
            case EPenalty.NoWorkers: return IsWorkerRequired;
            case EPenalty.IsComplete: return buildingInfo.isTerraforming;
            case EPenalty.NoSpices: return buildingInfo.spicesConsumption > 0;
            case EPenalty.NoNeighbor: return buildingInfo.IsNeghborRequired;            
            default: return true;
        }
    }

    /// <summary>
    /// Duplicates are not added. The animation callback fires only when callOnBuildingChange is set
    /// and the effective modifier changed; OnChange always runs, and it forces a colony update only
    /// with that flag.
    /// </summary>
    public void AddPenalty(EPenalty penalty, bool callOnBuildingChange = false)
    {
        if (!IsPenaltyRelevant(penalty)) { return; }

        if (!data.penalties.Contains(penalty))
        {
            float prevEnabled = EnabledModifier;
            data.penalties.Add(penalty);
            if (callOnBuildingChange && prevEnabled != EnabledModifier)
            {
                onBuildingChangeAnimation.Invoke();
            }
            OnChange(callOnBuildingChange);
        }
    }

    /// <summary>
    /// The animation fires whenever the removal changes the effective modifier, whatever
    /// callOnBuildingChange says; the flag only decides whether OnChange forces a colony update.
    /// </summary>
    public void RemovePenalty(EPenalty penalty, bool callOnBuildingChange = false)
    {
        if (!IsPenaltyRelevant(penalty)) { return; }

        if (data.penalties.Contains(penalty))
        {
            float prevEnabled = EnabledModifier;
            data.penalties.Remove(penalty);
            if (prevEnabled != EnabledModifier)
            {
                onBuildingChangeAnimation.Invoke();
            }
            OnChange(callOnBuildingChange);
        }
    }

    /// <summary>
    /// Sorts the stored list in place by the configured priority and returns the first entry, or
    /// None when the list is empty.
    /// </summary>
    public EPenalty GetPenalty()
    {
        if (data.penalties.Count == 0) { return EPenalty.None; }
        data.penalties.SortWithConfig(Config.SortedConditions);
        return data.penalties[0];
    }

    public bool HasPenalties
    {
        get { return data.penalties.Count > 0; }
    }

    public bool HasPenalty(EPenalty penaltyType)
    {
        for (int i = 0; i < data.penalties.Count; ++i)
        {
            if (data.penalties[i] == penaltyType)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasPenalty(params EPenalty[] penaltyType)
    {
        for (int i = 0; i < data.penalties.Count; ++i)
        {
            if (penaltyType.Contains(data.penalties[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the building's own list after sorting it, so changes a caller makes to it change
    /// this building's penalties.
    /// </summary>
    public List<EPenalty> GetPenalties()
    {
        data.penalties.SortWithConfig(Config.SortedConditions);
        return data.penalties;
    }
    #endregion


    /// <summary>
    /// The sound depends on the setting being left (full or half); leaving halfMode set means a
    /// later Enable goes back to 50%.
    /// </summary>
    public void Disable(bool playSound = true)
    {
        if (playSound && PlayerEnabledModifier != 0f)
        {
            if (PlayerEnabledModifier == 1f)
            {
                SoundManager.PlaySound(EUISoundType.Mode100to0);
            }
            else if (PlayerEnabledModifier == 0.5f)
            {
                SoundManager.PlaySound(EUISoundType.Mode50to0);
            }
        }

        PlayerEnabledModifier = 0;
        OnChange(true);
    }

    /// <summary>
    /// Also turns halfMode on, which is what makes Enable return to half power after a Disable.
    /// </summary>
    public void HalfEnable(bool playSound = true)
    {
        if (playSound && PlayerEnabledModifier != 0.5f)
        {
            if (PlayerEnabledModifier == 1f)
            {
                SoundManager.PlaySound(EUISoundType.Mode100to50);
            }
            else if (PlayerEnabledModifier == 0f)
            {
                SoundManager.PlaySound(EUISoundType.Mode0to50);
            }
        }
        PlayerEnabledModifier = 0.5f;
        data.halfMode = true;
        OnChange(true);
    }

    /// <summary>
    /// While halfMode is set this goes through HalfEnable and stops at 0.5; otherwise it sets full
    /// power and turns half mode off.
    /// </summary>
    public void Enable(bool playSound = true)
    {
        if (data.halfMode)
        {
            HalfEnable(playSound);
            return;
        }

        if (playSound && PlayerEnabledModifier != 1f)
        {
            if (PlayerEnabledModifier == 0f)
            {
                SoundManager.PlaySound(EUISoundType.Mode0to100);
            }
            else if (PlayerEnabledModifier == 0.5f)
            {
                SoundManager.PlaySound(EUISoundType.Mode0to50);
            }
        }
        PlayerEnabledModifier = 1;
        data.halfMode = false;
        OnChange(true);
    }

    /// <summary>
    /// Only sets the flag; the player modifier stays the same and no change callback runs until the
    /// next enable call.
    /// </summary>
    public void SetHalfMode(bool on)
    {
        data.halfMode = on;
    }

    /// <summary>
    /// Starts again from 0 and sums the happiness bonus of every building in the list, so callers
    /// must pass the full current set each time; an empty list clears it. The list is not filtered
    /// by HasAreaEffect here.
    /// </summary>
    public void TryAddAreaEffect(List<Building> areaEffectsBuildings)
    {
        data.happinessFromOtherBuildings = 0;

        foreach (Building areaEffectsBuilding in areaEffectsBuildings)
        {
            data.happinessFromOtherBuildings += areaEffectsBuilding.buildingInfo.areaBonusHappiness;
        }
    }

    /// <summary>
    /// Area bonus plus the type's own levelled bonus, the underground bonus for z greater than 0,
    /// and the specialists' bonus; GetHappiness adds the scenario's population-based term on top.
    /// </summary>
    public float LocalHappiness
    {
        get
        {
            return data.happinessFromOtherBuildings + buildingInfo.SelfBonusHappiness(GetHappinessEfficiencyBonus()) + (Location.z > 0 ? Config.undergroundHappiness : 0) + GameManager.Instance.PlayData.SpecialistsHappinessBonus;
        }
    }

    public float AreaHappiness
    {
        get
        {
            return data.happinessFromOtherBuildings;
        }
    }

    public float SelfBonusHappiness
    {
        get
        {
            return buildingInfo.SelfBonusHappiness(GetHappinessEfficiencyBonus());
        }
    }

    public bool IsTerraformComplete
    {
        get
        {
            return buildingInfo.isTerraforming && TerraformProgress >= 1;
        }
    }

    /// <summary>
    /// A Scanner counts as complete once PlayData reports the scan at its location as done; the
    /// Builder metal and glass bonus in DemolishCost applies only before this.
    /// </summary>
    public bool IsWorkComplete
    {
        get
        {
            return IsTerraformComplete || (buildingInfo.type == EBuildingType.Scanner && GameManager.Instance.PlayData.IsScanCompleted(Location));
        }
    }

    public Location AreaOffset { get { return data.areaOffset; } }

    /// <summary>
    /// Gives 1 when the installed module's skin for this type and surface/underground variant is
    /// not drawn on top, otherwise 0.
    /// </summary>
    public int UpgradeSkinsNumber
    {
        get => data.hasModule && !DataManager.Instance.GetModuleInfo(data.moduleType).GetSkin(BuildingInfo.type, location.z != 0).displayOnTop ? 1 : 0;
    }

    /// <summary>
    /// -1 when no module is installed.
    /// </summary>
    public int ModuleInstallTurn
    {
        get => data.hasModule ? data.moduleInstallTurn : -1;
    }

    /// <summary>
    /// Happiness in % !
    /// </summary>
    public float GetHappiness(int population, ScenarioData scenarioData)
    {
        return data.happinessFromOtherBuildings + buildingInfo.SelfBonusHappiness(GetHappinessEfficiencyBonus()) + scenarioData.GetCurrentHappiness(population) + (Location.z > 0 ? Config.undergroundHappiness : 0) + GameManager.Instance.PlayData.SpecialistsHappinessBonus;
    }

    #region sound
    /// <returns>True if the building is not disabled and is not an empty house.</returns>
    public bool TryPlayVisitSound()
    {
        // Disabled buildings and empty houses stay silent and return false; otherwise true is
        // returned even when the first skin has no visiting sound.
        if (!IsDisabled && !IsEmptyHouse)
        {
            if (BuildingInfo.GetSkin(0).soundVisiting != null)
            {
                SoundManager.PlaySeparateIfNotPlaying(BuildingInfo.GetSkin(0).soundVisiting);
            }
            return true;
        }
        return false;
    }
    #endregion
}
