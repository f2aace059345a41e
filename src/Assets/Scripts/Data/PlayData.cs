/*
 * Holds one colony's saved game state and recomputes everything derived from it: the header,
 * scenario, resources, buildings, trade offers, scanners, specialists, loans and parties.
 * UpdateData is the central recompute. It sorts buildings into stages, hands out workers, energy,
 * water and spices in stage order while setting shortage penalties, rebuilds storage caps and
 * per-turn incomes, then refreshes the level and UI; a flag stops it from re-entering itself. A
 * turn has two halves. CalculateTurn adds science, starts the trade, income and migration
 * animations and returns how long they run. OnNewTurn then applies happiness, scanners and loans,
 * and advances the turn number only if CalculateTurn has set isInNewTurnProcess. Stock, income and
 * storage live in three lists indexed by (int)EResourceType, and many changes are applied only
 * when an animation callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using Random = UnityEngine.Random;

[Serializable]
public class PlayData : IData
{
    /// <summary>
    /// Serializable story state: a localization prefix, the characters it uses, a position index
    /// and an on flag; the constructor always starts it at index 0 and switched off.
    /// </summary>
    [Serializable]
    public class StoryData
    {
        public string localizationPrefix;
        public string[] characters;
        public int index;
        public bool isOn;

        public StoryData(string prefix, string[] characters)
        {
            localizationPrefix = prefix;
            this.characters = characters;
            index = 0;
            isOn = false;
        }
    }
    /// <summary>
    /// Per-save header: population, turn number, seed, slot number, game mode and objective index
    /// are stored here, so RealPopulation and the turn logic read from it rather than from the
    /// resource lists.
    /// </summary>
    public PlayDataHeader header;
    public StoryData storyData;

    public LevelData levelData = new LevelData();
    public ScenarioData scenarioData;
    public TerraformingData terraformingData = new TerraformingData();

    /// <summary>
    /// A new game starts with one tech id already researched; OnStartTechResearch appends ids and
    /// nothing in this class removes them, so Contains checks on this list decide whether a tech is
    /// known.
    /// </summary>
    public List<string> researchedTech = new List<string>() {"basictech"};
    /// <summary>
    /// Science has no field of its own: it lives in the resources list at the Science index, so
    /// this property, GetResourceValue(Science) and direct list writes all touch the same value.
    /// </summary>
    public int sciencePoints
    {
        get { return resources[(int) EResourceType.Science].value; }
        set { resources[(int) EResourceType.Science].value = value; }
    }
    public bool isBaseEstablished;
    public bool isBaseUpgraded;

    /// <summary>
    /// Colony-wide happiness, starting at 3; OnNewTurn moves it by GetHappinessDelta and
    /// Party.TakeParty adds to it directly.
    /// </summary>
    public float happiness = 3f;
    public float subsidyMultiplier = 1f;
    /// <summary>
    /// Buildings that project area effects, kept free of duplicates by AddAreaEffectBuilding and
    /// RemoveAreaEffectBuilding and scanned by the two GetRelevantArea queries.
    /// </summary>
    private List<Building> allAreaEffectsBuildings = new List<Building>();
    /// <summary>
    /// Set by OnBuildingBuilt when a base-type building is added; every network update returns
    /// early while it is null, so connection penalties keep their old state until a base exists.
    /// </summary>
    [NonSerialized]
    public Building baseBuilding;
    /// <summary>
    /// Every placed building: OnBuildingBuilt adds, OnBuildingDeconstructed removes, and all
    /// counting, penalty and income passes iterate this list in its stored order.
    /// </summary>
    private List<Building> buildings = new List<Building>();
    /// <summary>
    /// Set by CalculateTurn and cleared by OnNewTurn; OnNewTurn advances header.turnNumber only
    /// while it is true, so a second OnNewTurn without a CalculateTurn in between leaves the turn
    /// number alone.
    /// </summary>
    public bool isInNewTurnProcess;
    /// <summary>
    /// Re-entrancy guard for UpdateData: a nested call logs an error and returns instead of
    /// recomputing.
    /// </summary>
    private bool isDataUpdating;

    /// <summary>
    /// Stock, per-turn income and storage cap share one layout: InitResources adds one entry per
    /// resource type and every access indexes by (int)EResourceType.
    /// </summary>
    public List<ResourceValue> resources = new List<ResourceValue>();
    public List<ResourceValue> resourcesIncome = new List<ResourceValue>();
    public List<ResourceValue> resourcesStorage = new List<ResourceValue>();
    /// <summary>
    /// Rebuilt on each UpdateIncome; a negative value marks a shortage for IsResourceShortage.
    /// Within UpdateData the Workers entry is 1, or -1 once any building lacks workers.
    /// </summary>
    public Dictionary<EResourceType, int> resourcesShortage = new Dictionary<EResourceType, int>();
    
    

    public bool Transit_NotifyNewTrade;
    public bool Transit_NotifyNewTerraform;
    /// <summary>
    /// Ids of trade and terraform offers booked for the coming turn; CalculateTurn plays them, then
    /// moves them into transit_Offers_Executed and empties this list.
    /// </summary>
    [SerializeField]
    private List<int> transit_Offers_Active = new List<int>();
    [SerializeField]
    private List<int> transit_Offers_Executed = new List<int>();
    
    /// <summary>
    /// One demand value per trading resource, created at 0 by Transit_InitDemand and kept within
    /// -16 to 16 by Transit_RecalculateDemand.
    /// </summary>
    [SerializeField]
    private List<Set2<EResourceType,int>> transit_Demands = new List<Set2<EResourceType, int>>();

    /// <summary>
    /// Scan progress per scanner location, from 1 after the first scanning turn up to 4, when the
    /// scanner is disabled.
    /// </summary>
    [SerializeField]
    private List<Set2<Location, int>> scanSteps = new List<Set2<Location, int>>();

    [SerializeField]
    private int colonyLevel = 0;
    [SerializeField]
    private List<EColonyMechanics> colonyMechanics = new List<EColonyMechanics>();
    /// <summary>
    /// Specialists the colony owns; checked by IsColonySpecialistActive and excluded from future
    /// draws.
    /// </summary>
    [SerializeField] 
    private List<ESpecialist> colonySpecislists = new List<ESpecialist>();
    /// <summary>
    /// Specialists already offered in a draw; DropNewSpecialists leaves them out until no candidate
    /// is left, then clears this list.
    /// </summary>
    [SerializeField] 
    private List<ESpecialist> colonySkippedSpecialists = new List<ESpecialist>();

    /// <summary>
    /// One Loan per loan template in the scenario's colony info, built in the constructor; each is
    /// inactive until Activate is called.
    /// </summary>
    [SerializeField]
    private Loan[] loans;
    /// <summary>
    /// One Party per party template, built the same way; each starts as never taken.
    /// </summary>
    [SerializeField]
    private Party[] parties;

    /// <summary>
    /// Tutorial state: the current section index plus counters that tutorial points can test;
    /// TutorialResetValues clears the counters but leaves the section index.
    /// </summary>
    public int tutorialSectionNumber;
    public bool isTutorialActive;
    public int tutorialTurnsCount;
    public int tutorialTerraformationsCount;
    public List<Set2<EBuildingType, int>> tutorialTerraformsWithBuilding = new List<Set2<EBuildingType, int>>();
    public List<Set2<EResourceType, int>> tutorialBuyResources = new List<Set2<EResourceType, int>>();
    public List<Set2<EAnomalyType, int>> tutorialAnomalyResearched = new List<Set2<EAnomalyType, int>>();

    public List<int> triggeredEventsIndexes = new List<int>();

    /// <summary>
    /// Per-key running totals for progression checks, incremented through AddTo as terraforms and
    /// parties happen.
    /// </summary>
    public List<Set2<EBuildingType, int>> progressionTerraformsWithBuilding = new List<Set2<EBuildingType, int>>();
    public List<Set2<ETerrainType, int>> progressionTerrainWithTerraform = new List<Set2<ETerrainType, int>>();
    public List<Set2<int, int>> progressionOrganisedParties = new List<Set2<int, int>>();

    
    /// <summary>
    /// Builds the save file name from the header's game mode and slot. Unlike the static overload
    /// it has no undo variant, so it only yields the main name or the header name.
    /// </summary>
    public string SaveName(bool isHeader)
    {
        return $"game{header.gameMode}{header.slotNumber}{(isHeader ? "-header" : "")}.json";
    }

    /// <summary>
    /// undoSave is checked first, so passing both flags yields the undo name. For slot "2" the name
    /// ends in 2-undo.json, 2-header.json or 2.json, with the game mode's text between "game" and
    /// the slot.
    /// </summary>
    public static string SaveName(EGameMode mode, string slotNumber, bool isHeader, bool undoSave = false)
    {
        return $"game{mode}{slotNumber}{(undoSave? "-undo" : isHeader ? "-header" : "")}.json";
    }
    
    /// <summary>
    /// Full path of that file inside Application.persistentDataPath.
    /// </summary>
    public static string SaveLocation(EGameMode mode, string slotNumber, bool isHeader, bool undoSave = false)
    {
        return $"{Application.persistentDataPath}/{SaveName(mode, slotNumber, isHeader, undoSave)}";
    }
    
    /// <summary>
    /// Converts the header's slot number to text so both overloads yield the same path for the same
    /// slot.
    /// </summary>
    public string SaveLocation(bool isHeader, bool undoSave = false)
    {
        return SaveLocation(header.gameMode, header.slotNumber.ToString(), isHeader, undoSave);
    }

    /// <summary>
    /// Counts tutorial points done so far. Every point of each section before tutorialSectionNumber
    /// counts as complete. In the current section, if it exists and is available, only points whose
    /// IsComplete is true are added. With earlier sections of 3 and 2 points and 1 of 4 points done
    /// in the current one, the result is 6. tutorialSectionNumber must not exceed the number of
    /// sections, or the first loop reads past the array.
    /// </summary>
    public int CompletedTutorialSections
    {
        get
        {
            int result = 0;
            
            for (int i = 0; i < tutorialSectionNumber; i++)
            {
                result += scenarioData.smallObjectives[i].tutorialPoints.Length;
            }

            if (tutorialSectionNumber < scenarioData.smallObjectives.Length && scenarioData.smallObjectives[tutorialSectionNumber].IsAvailable(this))
            {
                foreach (TutorialPoint tp in scenarioData.smallObjectives[tutorialSectionNumber].tutorialPoints)
                {
                    if (tp.IsComplete(this, out float progress))
                    {
                        result++;
                    }
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Average LocalHappiness of populated buildings, weighted by their population. Buildings
    /// holding 10 colonists at 4 and 5 at 1 give (40 + 5) / 15 = 3. Returns 0 when no building is
    /// populated or the header population is 0.
    /// </summary>
    public float PopulationHappiness
    {
        get
        {
            float currentHappiness = 0;
            int totalHappinessWorkers = 0;
            
            for (int i = 0; i < buildings.Count; i++)
            {
                if (buildings[i].Population > 0)
                {
                    totalHappinessWorkers += buildings[i].Population;
                    currentHappiness += buildings[i].Population * buildings[i].LocalHappiness;
                }
            }
            
            if (totalHappinessWorkers != 0 && RealPopulation != 0)
            {
                return currentHappiness / totalHappinessWorkers;
            }
            
            return 0f;
        }
    }
    
    /// <summary>
    /// Happiness change applied at the next OnNewTurn. It moves toward FutureHappiness by half the
    /// gap, limited by the configured growth or decay thresholds, never passes the target, and is
    /// rounded to two decimals. Returns 0 when the game manager disables happiness.
    /// </summary>
    public float GetHappinessDelta()
    {
        if (GameManager.Instance.DisableHappiness) return 0f;
    
        var futureHappiness = FutureHappiness;
        // Rising: half the gap is raised to at least the growth bottom threshold and cut to at
        // most the growth top one. Falling: the negative half gap is kept at or above the decay
        // top threshold (via Max) and at or below the decay bottom threshold (via Min). A gap of
        // +1 gives a raw step of 0.5 before clamping.
        var happinessChange = futureHappiness >= happiness ? Mathf.Min(Config.happinessGrowthTopThreshold, Mathf.Max((futureHappiness - happiness) / 2, Config.happinessGrowthBottomThreshold)) : Mathf.Max(Config.happinessDecayTopThreshold ,Mathf.Min((futureHappiness - happiness) / 2, Config.happinessDecayBottomThreshold));

        // Overshoot guard: with happiness 3, target 3.1 and a clamped step of 0.2, adding the step
        // would reach 3.2 and pass the target, so only the remaining 0.1 is returned. The falling
        // branch mirrors this with the opposite comparison.
        if (futureHappiness >= happiness)
        {
            return (float) Math.Round(happiness + happinessChange > futureHappiness ? futureHappiness - happiness : happinessChange, 2);
        }
        
        return (float) Math.Round(happiness + happinessChange < futureHappiness ? futureHappiness - happiness : happinessChange, 2);
    }
    
    /// <summary>
    /// Target happiness: the population-weighted building happiness plus the scenario's
    /// contribution for the current population, rounded to two decimals.
    /// </summary>
    public float FutureHappiness
    {
        get { return (float) Math.Round(PopulationHappiness + scenarioData.GetCurrentHappiness(header.population), 2); }
    }
    
    /// <summary>
    /// True as soon as any building of the type exists; with shouldBeEnabled, disabled ones are
    /// skipped. Construction state and network connections are not checked.
    /// </summary>
    public bool HasBuilding(EBuildingType type, bool shouldBeEnabled)
    {
        foreach (var building in buildings)
        {
            if (building.BuildingInfo.type != type) continue;
            
            if (shouldBeEnabled && building.IsDisabled) continue;
            
            return true;
        }
        return false;
    }
    
    public int RealPopulation
    {
        get { return header.population; }
    }

    /// <summary>
    /// Colonists in work. UpdateBuildings stores the workers left over after staffing buildings in
    /// the Workers resource, so population minus that value is the number assigned.
    /// </summary>
    public int HiredWorkers
    {
        get { return RealPopulation - GetResourceValue(EResourceType.Workers); } 
    }

    /// <summary>
    /// Colonists who remain once housing, water and food are settled. Take 20 colonists, 15 house
    /// places, buildings making 12 water with none in stock, and enough food. Only 15 count as
    /// housed, the water balance is 12 - 15 = -3, so 15 - 3 = 12 survive. The result never drops
    /// below 0.
    /// </summary>
    public int SurvivedPopulation
    {
        get
        {
            var goodUnits = Mathf.Min(header.population, resources[(int)EResourceType.House].value);
            // The worst of 0, the water balance and the food balance for the housed colonists; it
            // stays 0 when both balances are non-negative, so a surplus never adds survivors.
            var badUnits = Mathf.Min(new[]
            {
                0,
                GetIncome(EResourceType.Water, goodUnits) + GetResourceValue(EResourceType.Water),
                GetIncome(EResourceType.Food, goodUnits) + GetResourceValue(EResourceType.Food)
            });

            return Mathf.Max(0, goodUnits + badUnits);
        }
    }

    /// <summary>
    /// House capacity minus population; negative when the colony is overcrowded.
    /// </summary>
    public int FreeHousePlaces
    {
        get { return resources[(int) EResourceType.House].value - header.population; }
    }
    
    /// <summary>
    /// Checks a placement on a concrete tile. The cost depends on the turn, the building already on
    /// the same layer, the tile's wire and pipe state (queried in elevator-top mode for an
    /// ElevatorTop) and the building being replaced.
    /// </summary>
    public bool IsEnoughResources(Tile tile, BuildingInfo buildingInfo, List<EResourceType> includeResources)
    {
        return IsEnoughResources(buildingInfo.BuildingCost(header.turnNumber, 
            tile.GetBuildingDisplay(buildingInfo.layerType, false), 
            tile.WireState(buildingInfo.type == EBuildingType.ElevatorTop), 
            tile.PipeState(buildingInfo.type == EBuildingType.ElevatorTop), 
            tile.GetBuildingDisplay(buildingInfo.layerType, false)?.Building), buildingInfo, includeResources);
    }
    
    /// <summary>
    /// Checks a building without a tile: the cost is taken with no existing building and zero wire
    /// and pipe state.
    /// </summary>
    public bool IsEnoughResources(BuildingInfo buildingData, List<EResourceType> includeResources)
    {
        return IsEnoughResources(buildingData.BuildingCost(header.turnNumber, false, 0, 0), buildingData, includeResources);
    }

    /// <summary>
    /// Two tests, both required: running needs for the types in includeResources against stock plus
    /// income, then one-off costs against current stock. An empty includeResources skips the first
    /// test.
    /// </summary>
    private bool IsEnoughResources(Dictionary<EResourceType, int> costs, BuildingInfo buildingInfo, List<EResourceType> includeResources)
    {
        foreach (var type in includeResources)
        {
            // Workers are tested against the construction crew size, every other listed type
            // against the building's ongoing consumption, read straight from the lists rather than
            // through GetResourceValue.
            var cost = type != EResourceType.Workers ? buildingInfo.GetConsumption(type) : buildingInfo.constructionWorkers;
            if (cost > resources[(int)type].value + resourcesIncome[(int) type].value)
            {
                return false;
            }
        }

        foreach (var cost in costs)
        {
            // GetResourceValue is used here, so House, Population and Science costs are compared
            // with capacity, header population and science points.
            if (cost.Value > GetResourceValue(cost.Key))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// A type with no entry counts as no shortage; only a negative entry counts.
    /// </summary>
    public bool IsResourceShortage(EResourceType resType)
    {
        if (!resourcesShortage.TryGetValue(resType, out int value))
        {
            return false;
        }
        return value < 0;
    }
    
    public int HouseCapacity
    {
        get { return resources[(int) EResourceType.House].value; }
    }

    /// <summary>
    /// Money may fall to this before CheckLoseCondition ends the game: 50 credits of debt per
    /// colonist, but at least 1000. With 10 colonists -500 is above -1000, so the limit is -1000;
    /// with 40 colonists it is -2000.
    /// </summary>
    public int BankruptcyLimit => Mathf.Min(-1000, -50 * RealPopulation);

    /// <summary>
    /// Area-effect buildings that reach location, carry a nonzero happiness bonus, are constructed
    /// and enabled, and lack a NoiseFilter module. Positive bonuses count once per building type,
    /// with the first such building in list order winning; negative ones all count. Two parks
    /// covering one house add one bonus, while two buildings with a negative bonus both apply.
    /// </summary>
    public List<Building> GetRelevantAreaEffectsBuildings(Location location)
    {
        var result = new List<Building>();
        var positiveBuildingTypes = new List<EBuildingType>();
        foreach (var building in allAreaEffectsBuildings)
        {
            if (building.IsInAreaEffect(location) && building.BuildingInfo.areaBonusHappiness != 0 &&
                building.IsConstructed && !building.IsDisabled)
            {
                if (building.BuildingInfo.areaBonusHappiness >= 0 &&
                    positiveBuildingTypes.Contains(building.BuildingInfo.type))
                {
                    continue;
                }

                // A NoiseFilter module removes this building's effect, whether positive or
                // negative, from every location it reaches.
                if (building.HasModule(EModuleType.NoiseFilter))
                {
                    continue;
                }

                result.Add(building);

                if (building.BuildingInfo.areaBonusHappiness > 0 &&
                    !positiveBuildingTypes.Contains(building.BuildingInfo.type))
                {
                    positiveBuildingTypes.Add(building.BuildingInfo.type);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Buildings whose supportedAreaNeighbor list includes buildingType and whose area reaches
    /// location. UpdateBuildingPenalties gives NoNeighbor when this list is empty and the building
    /// needs an area neighbour.
    /// </summary>
    public List<Building> GetRelevantAreaNeighborBuildings(Location location, EBuildingType buildingType)
    {
        var result = new List<Building>();
        foreach (var building in allAreaEffectsBuildings)
        {
            if (building.BuildingInfo.supportedAreaNeighbor.Contains(buildingType) &&
                building.IsInAreaEffect(location) &&
                building.IsConstructed && !building.IsDisabled)
            {
                result.Add(building);
            }
        }
        return result;
    }
    
    /// <summary>
    /// Registers an area-effect building once and refreshes every house's area effects; a duplicate
    /// call does nothing.
    /// </summary>
    public void AddAreaEffectBuilding(Building building)
    {
        if (!allAreaEffectsBuildings.Contains(building))
        {
            allAreaEffectsBuildings.Add(building);
            UpdateAreaEffects(buildings);
        }
    }
    
    /// <summary>
    /// Unregisters the building and refreshes houses; an unknown building is ignored.
    /// </summary>
    public void RemoveAreaEffectBuilding(Building building)
    {
        if (allAreaEffectsBuildings.Contains(building))
        {
            allAreaEffectsBuildings.Remove(building);
            UpdateAreaEffects(buildings);
        }
    }

    /// <summary>
    /// Pushes the current set of relevant area-effect buildings to each house in builds; other
    /// buildings are skipped.
    /// </summary>
    public void UpdateAreaEffects(List<Building> builds)
    {
        for (int i = 0; i < builds.Count; i++)
        {
            if (builds[i].BuildingInfo.IsHouse)
            {
                builds[i].TryAddAreaEffect(GetRelevantAreaEffectsBuildings(builds[i].Location));
            }
        }
    }

    public List<Building> Buildings
    {
        get { return buildings; }
    }

    /// <summary>
    /// Maps the resource to its tooltip type and defers to the overload below.
    /// </summary>
    public List<Building> SortedBuildings(EResourceType resourceType)
    {
        return SortedBuildings(resourceType.ToETooltipType());
    }
    
    /// <summary>
    /// Get a list of buildings that produces or consumes specific resource types and sorted by production/consumption.
    /// </summary>
    /// <param name="tooltipType">Tooltip type of the resource</param>
    /// <returns>Sorted list of producing / consuming buildings</returns>
    public List<Building> SortedBuildings(TooltipArea.ETooltipType tooltipType)
    {
        var buildsList = new List<Building>();
        // Resource-style tooltips, meaning the first six tooltip types plus the ones listed, get
        // producers followed by consumers. Houses gets the buildings with bonus capacity. Any
        // other type returns an empty list.
        if ((int) tooltipType < 6 || tooltipType == TooltipArea.ETooltipType.Research ||
            tooltipType == TooltipArea.ETooltipType.Money || tooltipType == TooltipArea.ETooltipType.Spices ||
            tooltipType == TooltipArea.ETooltipType.Glass || tooltipType == TooltipArea.ETooltipType.Electronics)
        {
            if (!tooltipType.ToEResourceType(out var resourceType))
            {
                Debug.LogError($"Something is wrong");
            }

            foreach (var build in Buildings)
            {
                if (build.IsProducing(resourceType))
                {
                    buildsList.Add(build);
                }
            }
            // Largest producer first.
            buildsList.Sort((x, y) => y.GetProduction(resourceType).CompareTo(x.GetProduction(resourceType)));
            
            var workersList = new List<Building>();
            foreach (var building in Buildings)
            {
                if (building.GetConsumption(resourceType) > 0)
                {
                    workersList.Add(building);
                }
            }
            // Smallest consumer first, appended after all producers, so a building that both makes
            // and uses the resource appears twice.
            workersList.Sort((x, y) => x.GetConsumption(resourceType).CompareTo(y.GetConsumption(resourceType)));
            
            buildsList.AddRange(workersList);
        }
        else if (tooltipType == TooltipArea.ETooltipType.Houses)
        {
            foreach (var build in Buildings)
            {
                if (build.BuildingInfo.bonusCapacity > 0)
                {
                    buildsList.Add(build);
                }
            }
            // Houses are ordered by the workers they provide, largest first.
            buildsList.Sort((x, y) => 
                y.GetProduction(EResourceType.Workers).CompareTo(x.GetProduction(EResourceType.Workers)));
        }

        return buildsList;
    }

    /// <summary>
    /// Returns true at the first building of the type that is both fully connected and fully
    /// enabled, false if there is none.
    /// </summary>
    public bool HasActiveBuildingsNum(EBuildingType buildingType)
    {
        var count = buildings.Count;
        for (var i = 0; i < count; i++)
        {
            var building = buildings[i];
            if (building.BuildingInfo.type != buildingType) continue;
            if (building.IsFullyConnected && building.IsFullyEnabled) return true;
        }
        return false;
    }

    /// <summary>
    /// Counts buildings of the type that have wires, pipes and tunnels and are fully enabled.
    /// </summary>
    public int GetActiveBuildingsNum(EBuildingType buildingType)
    {
        return GetBuildingsNum(buildingType, true, true, true, true);
    }
    
    /// <summary>
    /// Counts houses passing every requested filter; each flag left false skips its test.
    /// </summary>
    public int GetHousesNum(bool hasWires, bool hasPipes, bool hasTunnels, bool fullyEnabled = false, bool populated = false)
    {
        var result = 0;
        foreach (var building in buildings)
        {
            if (!building.BuildingInfo.IsHouse) continue;
            if (fullyEnabled && !building.IsFullyEnabled) continue;
            if (populated && building.Population <= 0) continue;
            // Either the normal or the strong wire penalty fails hasWires, and the pipe check
            // works the same way.
            if (hasWires && building.HasPenalty(Building.EPenalty.NoWires, Building.EPenalty.NoStrongWires)) continue;
            if (hasPipes && building.HasPenalty(Building.EPenalty.NoPipes, Building.EPenalty.NoStrongPipes)) continue;
            if (hasTunnels && building.HasPenalty(Building.EPenalty.NoPassage)) continue;
            result++;
        }
        return result;
    }

    /// <summary>
    /// Same filters for one building type. Turning a flag on only removes buildings, so
    /// GetActiveBuildingsNum, which turns all four on, gives the strictest count.
    /// </summary>
    public int GetBuildingsNum(EBuildingType buildingType, bool hasWires, bool hasPipes, bool hasTunnels, bool fullyEnabled = false)
    {
        var result = 0;
        var count = buildings.Count;
        for (var i = 0; i < count; i++)
        {
            var building = buildings[i];
            if (building.BuildingInfo.type != buildingType) continue;
            if (fullyEnabled && !building.IsFullyEnabled) continue;
            if (hasWires && building.HasPenalty(Building.EPenalty.NoWires, Building.EPenalty.NoStrongWires)) continue;
            if (hasPipes && buildings[i].HasPenalty(Building.EPenalty.NoPipes, Building.EPenalty.NoStrongPipes)) continue;
            if (hasTunnels && building.HasPenalty(Building.EPenalty.NoPassage)) continue;
            result++;
        }
        return result;
    }
    
    /// <summary>
    /// The default building type matches any type, so this can count a module across all buildings.
    /// withModule selects buildings with or without moduleType; Transit_DepotsTotal uses both forms
    /// to split trade platforms.
    /// </summary>
    public int GetBuildingsNum(EBuildingType buildingType, bool withModule, EModuleType moduleType, bool hasWires, bool hasPipes, bool hasTunnels, bool fullyEnabled = false)
    {
        int result = 0;
        foreach (var building in buildings)
        {
            if (buildingType != default(EBuildingType) && building.BuildingInfo.type != buildingType) continue;
            if (building.HasModule(moduleType) != withModule) continue;
            if (fullyEnabled && !building.IsFullyEnabled) continue;
            if (hasWires && building.HasPenalty(Building.EPenalty.NoWires, Building.EPenalty.NoStrongWires)) continue;
            if (hasPipes && building.HasPenalty(Building.EPenalty.NoPipes, Building.EPenalty.NoStrongPipes)) continue; 
            if (hasTunnels && building.HasPenalty(Building.EPenalty.NoPassage)) continue;
            result++;
        }
        return result;
    }

    /// <summary>
    /// Counts buildings carrying the module that are fully connected, and also fully enabled when
    /// asked.
    /// </summary>
    public int GetModulesNum(EModuleType moduleType, bool fullyEnabled = false)
    {
        int result = 0;
        foreach (var building in buildings)
        {
            if(!building.HasModule(moduleType) || !building.IsFullyConnected) continue;
            if (fullyEnabled && !building.IsFullyEnabled) continue;
            result++;
        }
        return result;
    }

    /// <summary>
    /// Buildings of the type whose Level is at least minLevel; construction and enabled state are
    /// not checked.
    /// </summary>
    public List<Building> GetBuildings(EBuildingType buildingType, int minLevel = 0)
    {
        var result = new List<Building>();
        foreach (var building in buildings)
        {
            if (building.BuildingInfo.type == buildingType && building.Level >= minLevel)
            {
                result.Add(building);
            }
        }
        return result;
    }

    /// <summary>
    /// Plays the population animation from the screen centre. The header population changes only
    /// when the animation calls OnAddPopulation, while callback runs after a fixed 1.4 seconds
    /// whatever the animation's length.
    /// </summary>
    public void AddPopulation(int number, UnityAction callback)
    {
        GameManager.Instance.AnimationController.SpawnResourceAnimation(
            GameManager.Instance.ScreenToWorld(new Vector2(Screen.width / 2f, Screen.height / 2f)),
            EResourceType.Population, number, OnAddPopulation);
        GameManager.Instance.DelayMethod(callback, 1.4f);
    }

    /// <summary>
    /// Applies arriving colonists, recomputes everything and checks victory, so any single
    /// delivery, such as one migration shuttle, can end the game.
    /// </summary>
    private void OnAddPopulation(int number)
    {
        header.population += number;
        UpdateData();
        if (CheckWinCondition())
        {
            GameManager.Instance.Victory();
        }
    }
    
    /// <summary>
    /// Removes colonists without calling UpdateData; CalculateEmigration queues a resource panel
    /// refresh after each shuttle to show the change.
    /// </summary>
    private void OnRemovePopulation(int number)
    {
        GameManager.Instance.AnimationController.LoseResourceAnimation(EResourceType.Population);
        header.population -= number;
    }
    
    /// <summary>
    /// Reports a loss with a code, checked in this order: 0 when the current objective's time limit
    /// does not include the next turn, 3 when money is below BankruptcyLimit. Otherwise returns
    /// false with -1. Sandbox scenarios never lose.
    /// </summary>
    public bool CheckLoseCondition(out int loseCode)
    {
        loseCode = -1;
        
        if (scenarioData.isSandbox)
        {
            return false;
        }
        
        var conditionCount = scenarioData.mainVictoryConditions?.Length ?? 0;

        // Only while an objective is still pending; after the last one is met the index equals the
        // count and the time check is skipped.
        if (conditionCount > 0 && conditionCount > ProgressionCurrentObjectiveIndex)
        {
            if (!scenarioData.mainVictoryConditions[ProgressionCurrentObjectiveIndex].IsInTimeLimit(header.turnNumber + 1))
            {
                loseCode = 0;
                return true;
            }
        }
        
        if (GetResourceValue(EResourceType.Money) < BankruptcyLimit)
        {
            loseCode = 3;
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Evaluates the current main objective and, when it is met, advances to the next one. Each
    /// call can move progression by one objective, and in doing so sends the objective message, may
    /// add map attributes and recomputes data. Returns true only once the last objective is met;
    /// sandbox scenarios never win.
    /// </summary>
    public bool CheckWinCondition()
    {
        if (scenarioData.isSandbox)
        {
            return false;
        }
        
        var conditionCount = scenarioData.mainVictoryConditions?.Length ?? 0;
        
        // On the last objective, scenarios that require repaid loans refuse victory while any loan
        // is active, before the condition itself is checked.
        if (conditionCount > 0 && conditionCount - 1 == ProgressionCurrentObjectiveIndex)
        {
            if (scenarioData.loansShouldBeRepayed)
            {
                if (Loans.Any(l => l.Active))
                {
                    return false;
                }
            }
        }

        if (!scenarioData.IsMainConditionMet(ProgressionCurrentObjectiveIndex, this))
        {
            return false;
        }
        
        ProgressionCurrentObjectiveIndex++;
        
        // The message key uses the new index, so meeting the first objective sends objective1.
        GameManager.Instance.DialogueDisplay.OnMessageSent($"objective{ProgressionCurrentObjectiveIndex}");

        // All objectives done: ProgressionCurrentObjectiveIndex now equals the count and stays
        // there because its getter clamps.
        if (ProgressionCurrentObjectiveIndex >= conditionCount)
        {
            return true;
        }

        // Entering a new objective can extend the map. An OmegaReactor attribute also unlocks that
        // building, and UpdateData runs so the change takes effect at once.
        if (scenarioData.mainVictoryConditions[ProgressionCurrentObjectiveIndex].addMapAttributes)
        {
            scenarioData.AddMapAttributes(scenarioData.mainVictoryConditions[ProgressionCurrentObjectiveIndex].mapAttributesToAdd);
            if (scenarioData.mainVictoryConditions[ProgressionCurrentObjectiveIndex].mapAttributesToAdd.Contains(EMapAttribute.OmegaReactor))
            {
                scenarioData.newBuildings.Add(EBuildingType.OmegaReactor);
            }
            UpdateData();
        }
        
        return false;
    }
    
    /// <summary>
    /// Adds number, which is negative to spend. With playAnimation the amount is applied only when
    /// the animation callback fires, so readers see the old value until then. Population is routed
    /// to OnAddPopulation so the header and the victory check are updated.
    /// </summary>
    public void AddResource(EResourceType resourceType, int number, bool playAnimation = false)
    {
        if (playAnimation)
        {
            if (resourceType == EResourceType.Population)
            {
                GameManager.Instance.AnimationController.SpawnResourceAnimation(
                    GameManager.Instance.ScreenToWorld(new Vector2(Screen.width / 2f, Screen.height / 2f)),
                    resourceType, number, OnAddPopulation);
                return;
            }
            
            // TerraTech animations start at the right screen edge, every other resource at the
            // centre.
            GameManager.Instance.AnimationController.SpawnResourceAnimation(
                GameManager.Instance.ScreenToWorld(new Vector2(resourceType == EResourceType.TerraTech ? Screen.width : Screen.width / 2f, Screen.height / 2f)),
                resourceType, number, value => {
                    resources[(int) resourceType].value += value;
                    UIManager.Instance.UpdateData();
                });
            return;
        }
        // Without animation the change is immediate and only the UI is refreshed, not a full
        // UpdateData.
        resources[(int) resourceType].value += number;
        UIManager.Instance.UpdateData();
    }

    /// <summary>
    /// Creates an instance with only the field initializers run: header, scenarioData, loans and
    /// parties stay null and the resource lists stay empty.
    /// </summary>
    private PlayData ()
    {
    }
    
    /// <summary>
    /// Starts a new game for a scenario: fills the header, seeds the terraforming random state,
    /// then creates resources, loans, parties and trade demand.
    /// </summary>
    public PlayData(ScenarioData scenarioData, string seed, bool isSeedRandom, 
        string slotNumber, EGameMode gameMode, string scenarioId)
    {
        header = new PlayDataHeader();
        header.seed = seed;
        this.scenarioData = scenarioData;
        // Objective index 0 when the scenario has main objectives, -1 when it has none.
        header.objectiveIndex = scenarioData.mainVictoryConditions != null && scenarioData.mainVictoryConditions.Length > 0 ? 0 : -1;
        header.gameplayID = AnalyticsSessionInfo.sessionId.ToString();
        header.isSeedRandom = isSeedRandom;
        header.slotNumber = slotNumber;
        header.scenarioId = scenarioId;
        header.gameMode = gameMode;

        // Captures a random state derived from the seed's hash for terraforming, then restores the
        // global Unity random state so other random sequences are unaffected.
        var tempRandomSeed = Random.state;
        Random.InitState(seed.GetStableHashCode());
        terraformingData.terraformationState = Random.state;
        Random.state = tempRandomSeed;
        
        // Resources must exist before anything reads the lists by index; loans and parties come
        // from the scenario's colony info.
        InitResources();
        InitLoans(scenarioData.colonyInfo.loans);
        InitParties(scenarioData.colonyInfo.parties);
        Transit_InitDemand();
    }

    /// <summary>
    /// Credits per science point when converting: three per colonist, so 20 colonists give 60.
    /// </summary>
    public int SciencePrice => Mathf.RoundToInt(RealPopulation * 3);

    /// <summary>
    /// Either cashes in all science (a converting tech) or researches tech once, then checks the
    /// all-technologies achievement and recomputes data. It does not compare sciencePoints with
    /// unlockPrice before subtracting.
    /// </summary>
    public void OnStartTechResearch(TechInfo tech)
    {
        if (tech.isConvertingToMoney)
        {
            // With 20 colonists the price is 60; a Scientist with value2 1.5 makes it 90, and 10
            // science points then yield 900 credits.
            int credits = SciencePrice;
            if (IsColonySpecialistActive(ESpecialist.Scientist))
            {
                credits = Mathf.RoundToInt(credits * GetSpecialistInfo(ESpecialist.Scientist).value2);
            }
            AddResource(EResourceType.Money, credits * sciencePoints);
            sciencePoints = 0;
        }
        else if (!researchedTech.Contains(tech.id))
        {
            // An already researched tech changes nothing except the achievement check and
            // UpdateData.
            researchedTech.Add(tech.id);
            sciencePoints -= tech.unlockPrice;
            GameManager.Instance.OnResearchComplete(tech, false);
        }
        CheckAchievement();
        UpdateData();

        // Sets the achievement only if every visible, non-converting technology is in
        // researchedTech; returns at the first one missing.
        void CheckAchievement()
        {
            foreach (var technology in DataManager.Instance.technologiesInfo)
            {
                if (!technology.isConvertingToMoney && !technology.isHidden && !researchedTech.Contains(technology.id))
                {
                    return;
                }
            }
            
            HelperTools.Set(ESteamAchievement.ResearchAllTechnologies, 1, false);
        }
    }
    
    private void CalculateTechnologyProgress()
    {
        // Adds the science income bracket for the current research total, once per CalculateTurn.
        sciencePoints += GetScienceIncome();
    }
    
    /// <summary>
    /// Removes colonists who cannot stay (see SurvivedPopulation) and fines the colony when that
    /// mechanic is active. animDelay reports how long the departure animation takes, or 0 when the
    /// removal is applied at once.
    /// </summary>
    public void RefreshSurvivedPopulation(out float animDelay)
    {
        var newPopulation = SurvivedPopulation;
        int migrationUnits = header.population - newPopulation;
        
        if (IsColonyMechanicsActive(EColonyMechanics.PeopleLeaveFine))
        {
            // 50 credits per leaving colonist, so 4 leaving cost 200. Applied without animation; a
            // money-loss animation plays separately.
            var fine = -migrationUnits * 50;
            AddResource(EResourceType.Money, fine);
            GameManager.Instance.AnimationController.LoseResourceAnimation(EResourceType.Money);
        }

        // Departures use constructed, enabled trade platforms of level 1 or more that lack a
        // TradeShuttle module; with none, colonists are removed immediately.
        var platformsWithShuttle = GetBuildings(EBuildingType.TradePlatform, 1).Where(b => b.IsConstructed && !b.IsDisabled).Where(p => !p.HasModule(EModuleType.TradeShuttle)).ToList();
        if (platformsWithShuttle.Count > 0)
        {
            animDelay = CalculateEmigration(0, migrationUnits, platformsWithShuttle);
        }
        else
        {
            animDelay = 0f;
            OnRemovePopulation(migrationUnits);
        }
    }

#region CalculateTurn

    /// <summary>
    /// Sends departure shuttles in groups of up to 10 colonists and returns the time until the last
    /// one is done, shifted down by 3.2 seconds. Each group is removed when its shuttle's action
    /// runs. The platforms list is shuffled and rotated in place, so the caller's list order
    /// changes.
    /// </summary>
    private float CalculateEmigration(float delay, int migrationUnits, List<Building> platforms)
    {
        // The start is pulled 3 seconds earlier, floored at 0.
        delay = Mathf.Max(0f, delay - 3f);
        float result = 0;
        float timeDelta = 0f;
        
        // Shuffle, then round-robin: each shuttle takes the front platform and moves it to the
        // back.
        HelperTools.Shuffle(platforms);
        var platformQueueTimeDeltas = new Dictionary<Building, int>();
        foreach (var platform in platforms)
        {
            platformQueueTimeDeltas.Add(platform, 0);
        }
        
        // 25 leaving colonists give groups of 10, 10 and 5.
        for (int i = migrationUnits; i > 0; i -= 10)
        {
            int unitsForPlatform = Mathf.Max(0, Mathf.Min(i, 10));
            if (unitsForPlatform <= 0)
                continue;
            
            var platform = platforms[0];
            platforms.RemoveAt(0);
            platforms.Add(platform);

            var migrationShuttle = Pool.Get<TransitAnimPI>("MigrationShuttle");
            migrationShuttle.Init(platform.Location, GameManager.Instance.LayerController.DefaultMaterials);
            var timeModifierMultiplier = 4;
            
            // Each shuttle starts 0.2 s after the previous one, plus 4 s for every shuttle already
            // sent from the same platform. With 25 colonists and platforms A and B, A starts at 0,
            // B at 0.2, and A again at 0.4 + 4 = 4.4.
            migrationShuttle.Anim_Arrive(delay + timeDelta + platformQueueTimeDeltas[platform] * timeModifierMultiplier);
            migrationShuttle.Anim_Action(() =>
            {
                OnRemovePopulation(unitsForPlatform);
            });
            migrationShuttle.Anim_Action(GameInputHandler.Instance.UpdateResourcePanelUI);
            migrationShuttle.Anim_Depart(0.5f);
            migrationShuttle.Anim_Kill();

            // result tracks the latest finishing shuttle, start offsets included.
            result = Mathf.Max(result, migrationShuttle.AnimTime + timeDelta + platformQueueTimeDeltas[platform] * timeModifierMultiplier);
            timeDelta += 0.2f;
            platformQueueTimeDeltas[platform]++;
        }

        return ((result + timeDelta) - 3.2f);
    }

    /// <summary>
    /// Second half of a turn: applies the happiness delta, advances scanners and building level
    /// progress, counts the tutorial turn, advances the turn number if CalculateTurn ran, closes
    /// finished loans, refreshes trading and recomputes data.
    /// </summary>
    public void OnNewTurn()
    {
        happiness = (float) Math.Round(happiness + GetHappinessDelta(), 2);
        UpdateScanners();
        for (int i = 0; i < buildings.Count; i++)
        {
            buildings[i].CheckExtraLevelProgress();
        }
        tutorialTurnsCount++;
        if (isInNewTurnProcess)
        {
            header.turnNumber++;
        }

        isInNewTurnProcess = false;

        // Runs after the turn number has advanced, so a loan activated on turn 5 with 10 turns
        // closes when the turn number reaches 15.
        TryCloseLoans();
        scenarioData.tradingScenario.TryRefresh(header.turnNumber, RealPopulation);
        
        UpdateData();
    }
    
    /// <summary>
    /// First half of a turn: marks the turn as in progress, adds science and recomputes data. It
    /// then starts the trade, terraform, income and migration animations and returns the longest of
    /// their waits. Booked offers are moved to executed here, and demand is recalculated when the
    /// next turn is a trade refresh round.
    /// </summary>
    public float CalculateTurn(int migrationUnits)
    {
        isInNewTurnProcess = true;
        // Technology Progress
        CalculateTechnologyProgress();

        // Sync with UI
        UpdateData();

        float animationsWaitTime = 0f;
        // Only constructed, enabled platforms of level 1 or more take part. Those without a
        // TradeShuttle receive falling cargo and migrants; those with one send sell shuttles.
        var platformsAll = GetBuildings(EBuildingType.TradePlatform, 1).Where(b => b.IsConstructed && !b.IsDisabled);
        var platformsWithoutShuttle = platformsAll.Where(p => !p.HasModule(EModuleType.TradeShuttle)).ToList();
        var platformsWithShuttle = platformsAll.Where(p => p.HasModule(EModuleType.TradeShuttle)).ToList();
        // Active terraform offers are the open terraform offers whose id is booked.
        var openTerraformOffers = Transit.TerraformOpenOffers.Where(o => Transit_Offers_Active.Contains(o.id));
        
        // Terraform deliveries start with zero delay alongside the income chain; their wait is
        // compared with the chain's only at the end.
        var terraformWaitTime = InitWithKillAnimPI_FallingCargosTerraform(animationsWaitTime, platformsWithoutShuttle, 
            openTerraformOffers, out var usedTerraforms);
        animationsWaitTime = CalculateResourceIncome(animationsWaitTime, platformsWithoutShuttle, platformsWithShuttle);
        // Migrants arrive after income: their start is the accumulated income delay.
        animationsWaitTime += CalculateMigration(animationsWaitTime, migrationUnits, platformsWithoutShuttle);
        
        // Booked offers are consumed now; executed ids remain until the next refresh round.
        Transit_Offers_Executed.AddRange(Transit_Offers_Active);
        Transit_Offers_Active.Clear();
        // When the coming turn starts a trade refresh round, demand drifts from this round's
        // executed offers and the executed list starts over empty.
        if (Transit.TransitHasRefreshRound(header.turnNumber + 1, RealPopulation))
        {
            Transit_RecalculateDemand();
            Transit_Offers_Executed.Clear();
        }

        return Mathf.Max(animationsWaitTime, terraformWaitTime);
    }

    /// <summary>
    /// Sends arrival shuttles, each carrying up to 10 colonists and never more than the free house
    /// places left; each group is added through OnAddPopulation when its shuttle unloads.
    /// </summary>
    private float CalculateMigration(float delay, int migrationUnits, List<Building> platforms)
    {
        delay = Mathf.Max(0f, delay - 3f);
        float result = 0;
        float timeDelta = 0f;
        int freeHousePlaces = GetResourceValue(EResourceType.House) - GetResourceValue(EResourceType.Population);
        for (int i = migrationUnits; i > 0; i -= 10)
        {
            int unitsForPlatform = Mathf.Max(0, Mathf.Min(i, 10));
            // With 25 migrants and 12 free places the groups are 10, then 2, then nothing;
            // iterations after the places run out are skipped.
            unitsForPlatform = Mathf.Min(unitsForPlatform, freeHousePlaces);
            if (unitsForPlatform <= 0)
                continue;
            
            // Platforms are picked at random, so one platform can receive several shuttles whose
            // starts are only 0.2 s apart.
            var platform = platforms.GetRandom();

            var migrationShuttle = Pool.Get<TransitAnimPI>("MigrationShuttle");
            migrationShuttle.Init(platform.Location, GameManager.Instance.LayerController.DefaultMaterials);
            
            migrationShuttle.Anim_Arrive(delay + timeDelta);
            migrationShuttle.Anim_Resources(EResourceType.Population, unitsForPlatform, OnAddPopulation);
            migrationShuttle.Anim_Depart(0.5f);
            migrationShuttle.Anim_Kill();
            freeHousePlaces -= unitsForPlatform;
            result = Mathf.Max(result, migrationShuttle.AnimTime);
            timeDelta += 0.2f;
        }

        return ((result + timeDelta) - 3.2f);
    }
    
    /// <summary>
    /// Plays this turn's resource changes one resource at a time and applies them through animation
    /// callbacks. Trade shuttles and falling cargo are set up first. Then, for each resource in a
    /// fixed order, the capped change is split between trade deliveries and building production,
    /// each step adding 1.4 s. Returns the total delay; cargo and shuttles are sent home at the
    /// end.
    /// </summary>
    private float CalculateResourceIncome(float delay, List<Building> platforms, List<Building> platformsWithShuttle)
    {
        float delayTime = 0f;
        var openBuys = Transit.TransitOpenOffers.Where(o => o.tradingType == ETradingType.Buy && 
                                                             Transit_Offers_Active.Contains(o.id));
        var openSells = Transit.TransitOpenOffers.Where(o => o.tradingType == ETradingType.Sell && 
                                                              Transit_Offers_Active.Contains(o.id));
        // Buy offers drop cargo on platforms without shuttles and sell offers launch shuttles; the
        // income steps start after the slower of the two.
        float delayPlatfrom = InitAnimPI_FallingCargos(delay, platforms, openBuys, out var fallingCargos); 
        float delayPlatfrom2 = InitAnimPI_TradeShuttles(delay, platformsWithShuttle, openSells, out var fallingShuttles); 
        float delayPlatfrom3 = Mathf.Max(delayPlatfrom, delayPlatfrom2);
        delayTime += delayPlatfrom3;

        // Fixed display order; a resource missing from this list gets no income step here.
        var resourceOrder = new List<EResourceType>() {EResourceType.Money, EResourceType.TerraTech, 
            EResourceType.Spices, EResourceType.Electronics, EResourceType.Energy, EResourceType.Water, 
            EResourceType.Food, EResourceType.Metal, EResourceType.Glass};

        foreach (var rType in resourceOrder)
        {
            if (rType == EResourceType.Workers)
            {
                resources[(int)rType].value += GetIncome(rType);
                continue;
            }

            // Actual change after the storage cap. With 80 in stock, income 30 and storage 100,
            // income becomes 100 - 80 = 20. A zero change skips the resource without spending a
            // 1.4 s step.
            int income = Mathf.Min(GetResourceValue(rType) + GetIncome(rType), GetResourceStorage(rType)) - resources[(int) rType].value;
            if (income == 0)
            {
                continue;
            }

            // Negative changes go to the building animation with the current delay.
            if(income < 0)
            {
                GameManager.Instance.PlayBuildingsResourceAnimation(rType, income, delayTime);
            }
            else 
            {
                // buyPrice sums what each trade offer covers; whatever the offers do not cover is
                // credited to buildings afterwards.
                var buyPrice = 0;
                if (rType == EResourceType.Money)
                {
                    foreach (var offer in openSells)
                    {
                        var shuttles = fallingShuttles[offer.id];
                        var depots = offer.depots;
                        var price = offer.TotalPrice;
                        // Money from sells: each offer pays at most its total price and at most
                        // what is left of the income.
                        var charge = Mathf.Min(income - buyPrice, price);
                        buyPrice += price;

                        var chargeMade = 0;
                        for (int i = 0; i < depots; i++)
                        {
                            if (chargeMade >= charge)
                            {
                                break;
                            }

                            var cargo = shuttles[i];
                            // The offer's charge is spread over its shuttles: each but the last
                            // gets charge / depots (at least 1), and the last gets the remainder.
                            // A charge of 10 over 3 depots gives 3, 3 and 4.
                            var chargeFork = i < depots - 1 ? Mathf.Max(1, charge / depots) : charge - chargeMade;
                            chargeMade += chargeFork;
                            cargo.AnimSingle_Resources(rType, chargeFork, num => AddResource(rType, num), delayTime);
                        }
                        
                        // Stops once trade covers the whole change.
                        if (buyPrice >= income)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Other resources come from buy offers that contain them, spread across that
                    // offer's cargo with the last cargo taking the remainder.
                    foreach (var offer in openBuys)
                    {
                        if (!offer.resources.Any(r => r.type == rType))
                        {
                            continue;
                        }

                        var cargos = fallingCargos[offer.id];
                        var depots = offer.depots;
                        var amount = offer.resources.First(r => r.type == rType).amount;
                        var charge = Mathf.Min(income - buyPrice, amount);
                        buyPrice += amount;

                        var chargeMade = 0;
                        for (int i = 0; i < depots; i++)
                        {
                            if (chargeMade >= charge)
                            {
                                break;
                            }

                            var cargo = cargos[i];
                            var chargeFork = i < depots - 1 ? Mathf.Min(1, charge / depots) : charge - chargeMade;
                            chargeMade += chargeFork;
                            cargo.AnimSingle_Resources(rType, chargeFork, num => AddResource(rType, num), delayTime);
                        }
                        
                        if (buyPrice >= income)
                        {
                            break;
                        }
                    }
                }

                // Whatever trade did not cover is shown as building production.
                if (buyPrice < income)
                {
                    GameManager.Instance.PlayBuildingsResourceAnimation(rType, income - buyPrice, delayTime);
                }
            }

            // Each resource that changed delays the next one by 1.4 s.
            delayTime += 1.4f;
        }

        // Cargo leaves 1 s after the last step, measured from when the steps began.
        foreach (var fallingCargo in fallingCargos.Values.SelectMany(list => list))
        {
            fallingCargo.Anim_Depart(1f + delayTime - delayPlatfrom3, true);
            fallingCargo.Anim_Kill();
        }
        
        // Shuttles fly back after the last step, show the platform's shuttle module again, wait 3
        // s and are then ended.
        foreach (var fallingCargo in fallingShuttles.Values.SelectMany(list => list))
        {
            fallingCargo.Anim_Arrive(delayTime - delayPlatfrom3, true);
            fallingCargo.Anim_Action(() =>
            {
                platformsWithShuttle.First(p => p.Location == fallingCargo.Location).ShowModule(EModuleType.TradeShuttle, true);
            });
            fallingCargo.Anim_Delay(3 ,true);
            fallingCargo.Anim_Kill();
        }
        
        return delayTime;
    }

    /// <summary>
    /// Takes one falling cargo per depot of each buy offer, lands it on a random platform after
    /// delay and records it under the offer id for CalculateResourceIncome. Returns the longest
    /// landing time plus delay plus 1 s.
    /// </summary>
    private float InitAnimPI_FallingCargos(float delay, List<Building> platforms, IEnumerable<Transit.TransitOffer> offers, out Dictionary<int, List<TransitAnimPI_FallingCargo>> usedCargos)
    {
        float result = 0;
        usedCargos = new Dictionary<int, List<TransitAnimPI_FallingCargo>>();
        foreach (var offer in offers)
        {
            usedCargos.Add(offer.id, new List<TransitAnimPI_FallingCargo>());
            var types = offer.resources.Select(r => r.type).ToArray();
            for (int j = offer.depots; j > 0; j--)
            {
                var platform = platforms.GetRandom();
                var cargo = Pool.Get<TransitAnimPI_FallingCargo>("FallingCargo");
                usedCargos[offer.id].Add(cargo);

                cargo.Init(platform.Location, types, GameManager.Instance.LayerController.DefaultMaterials);
                cargo.Anim_Arrive(delay);
                // During the tutorial each landing cargo adds the offer's first resource amount to
                // tutorialBuyResources.
                if(isTutorialActive)
                    cargo.Anim_Action(() => {
                        tutorialBuyResources.AddTo(offer.resources[0].type, offer.resources[0].amount);
                    });
                result = Mathf.Max(result, cargo.AnimTime_Arrive);
            }
        }

        result += delay + 1f;
        return result;
    }
    
    /// <summary>
    /// Takes one shuttle per depot of each sell offer from a random shuttle platform, shows it at
    /// delay, hides the platform's shuttle module and flies it away. Returns the longest departure
    /// time plus delay plus 1 s.
    /// </summary>
    private float InitAnimPI_TradeShuttles(float delay, List<Building> platformWithShuttles, IEnumerable<Transit.TransitOffer> offers, out Dictionary<int, List<TransitAnimPI_TradeShuttle>> usedShuttles)
    {
        float result = 0;
        usedShuttles = new Dictionary<int, List<TransitAnimPI_TradeShuttle>>();
        foreach (var offer in offers)
        {
            usedShuttles.Add(offer.id, new List<TransitAnimPI_TradeShuttle>());
            for (int j = offer.depots; j > 0; j--)
            {
                var platform = platformWithShuttles.GetRandom();
                var shuttle = Pool.Get<TransitAnimPI_TradeShuttle>("TradeShuttle");
                usedShuttles[offer.id].Add(shuttle);

                shuttle.Init(platform.Location, GameManager.Instance.LayerController.DefaultMaterials);
                shuttle.Anim_EnableRenderer(true, delay);
                shuttle.Anim_Action(() => {
                    platform.ShowModule(EModuleType.TradeShuttle, false);
                });
                shuttle.Anim_Depart();
                // Selling Spices as the offer's first resource sets an achievement when the
                // shuttle reaches this step.
                if (offer.resources[0].type == EResourceType.Spices)
                {
                    shuttle.Anim_Action(() =>
                    {
                        HelperTools.Set(ESteamAchievement.SellSpicesWithTrade, 1, false);
                    });
                }
                result = Mathf.Max(result, shuttle.AnimTime_Depart);
            }
        }
        
        result += delay + 1f;
        return result;
    }

    /// <summary>
    /// Lands one terraform cargo per depot of each offer. The first cargo of each offer with a
    /// nonzero id applies the offer's terraform pattern, then all cargo departs after 1 s and is
    /// ended. Returns the longest landing time plus delay plus 1 s.
    /// </summary>
    private float InitWithKillAnimPI_FallingCargosTerraform(float delay, List<Building> platforms, 
        IEnumerable<Transit.TerraformOffer> offers, out Dictionary<int, List<TransitAnimPI_Terraform>> usedCargos)
    {
        float result = 0;
        usedCargos = new Dictionary<int, List<TransitAnimPI_Terraform>>();
        foreach (var offer in offers)
        {
            usedCargos.Add(offer.id, new List<TransitAnimPI_Terraform>());
            for (int j = offer.depots; j > 0; j--)
            {
                var platform = platforms.GetRandom();
                var cargo = Pool.Get<TransitAnimPI_Terraform>("FallingTerraform");
                usedCargos[offer.id].Add(cargo);

                cargo.Init(platform.Location, GameManager.Instance.LayerController.DefaultMaterials);
                cargo.Anim_Arrive(delay);
                result = Mathf.Max(result, cargo.AnimTime_Arrive);
            }
        }

        // isFirst is reset per offer and set after the first cargo, so the pattern is applied once
        // per offer, not once per depot.
        bool isFirst;
        foreach (var pair in usedCargos)
        {
            isFirst = false;
            var offer = offers.FirstOrDefault(o => o.id == pair.Key);
            foreach (var cargo in pair.Value)
            {
                if (!isFirst && offer.id != 0)
                {
                    cargo.Anim_Action(() =>
                    {
                        GameInputHandler.Instance.terraformControllerUi.TransitTerraform(offer.terraformPattern);
                    });
                }

                cargo.Anim_Depart(1);
                cargo.Anim_Kill();
                isFirst = true;
            }
        }

        result += delay + 1f;
        return result;
    }

    /// <summary>
    /// Advances every unfinished terraforming building. At full progress a Drill turns each cross
    /// neighbour whose terrain is in DRILL_TERRAINS into undefined floor, and any other building
    /// converts its own tile via TerraformTo. Finished buildings are either queued for demolition
    /// or given the IsComplete penalty.
    /// </summary>
    public void BuildingsTerraformProgress(Level level)
    {
        List<Tile> tiles = new List<Tile>();
        foreach (var building in buildings)
        {
            // Only unfinished terraforming buildings advance, and nothing changes until progress
            // reaches 1.
            if (!building.BuildingInfo.isTerraforming || building.IsTerraformComplete)
                continue;

            building.CalculateTerrformProgress();
            if (building.TerraformProgress < 1f)
                continue;
            
            Tile tile = GameManager.Instance.CurrentLevel.GetTile(building.Location);
            
            // Terraforming

            if (building.BuildingInfo.type == EBuildingType.Drill)
            {
                foreach (var location in building.Location.GetCrossNeighbors(level.Dimension))
                {
                    var neighbor = GameManager.Instance.CurrentLevel.GetTile(location);
                    if (!Config.DRILL_TERRAINS.Contains(neighbor.TerrainType))
                    {
                        continue;
                    }

                    neighbor.SetTerrain(ETerrainType.FloorUndefined, false, true, true, 
                        building.BuildingInfo.terraformAnim);
                    neighbor.UpdateOrder();
                    // Counted per converted neighbour: a drill opening three tiles adds 3 to
                    // progression, to the tutorial count during a tutorial, and to the
                    // achievement.
                    GameManager.Instance.PlayData.progressionTerraformsWithBuilding.AddTo(EBuildingType.Drill, 1);
                    if (GameManager.Instance.IsTutorial(out var _))
                        GameManager.Instance.PlayData.tutorialTerraformsWithBuilding.AddTo(EBuildingType.Drill, 1);
                    HelperTools.Add(ESteamAchievement.Destroy100wallsWithDrills, 1);
                }
            }
            else
            {
                tile.SetTerrain(building.BuildingInfo.TerraformTo(tile.TerrainType), false, true, true, building.BuildingInfo.terraformAnim);
                GameManager.Instance.PlayData.progressionTerraformsWithBuilding.AddTo(building.BuildingInfo.type, 1);
                if (GameManager.Instance.IsTutorial(out var _))
                    GameManager.Instance.PlayData.tutorialTerraformsWithBuilding.AddTo(building.BuildingInfo.type, 1);
            }

            // Self-destructing buildings are queued for demolition; the rest receive the
            // IsComplete penalty.
            if (building.BuildingInfo.selfDestructOnTerraform)
            {
                tiles.Add(tile);
            }
            else
            {
                building.AddPenalty(Building.EPenalty.IsComplete);
            }

            // Explosives play their sound at their location when one is available.
            if (building.BuildingInfo.type == EBuildingType.Explosive)
            {
                var s = SoundManager.Sound(EWorldSfxType.Explosive);
                if (s == null)
                {
                    continue;
                }
                                        
                SoundManager.PlaySeparate(s, building.Location);
            }
        }

        // Demolition happens after the loop rather than inside the foreach over buildings, since a
        // List<T> enumerator throws if its list is changed during enumeration.
        foreach (var tile in tiles)
        {
            tile.TryDemolish(ELayerType.Surface, level, false, false);
        }
    }
    
#endregion

#region Resources

    /// <summary>
    /// House, Population and Science are answered from capacity, header population and science
    /// points; any index past the list returns 0.
    /// </summary>
    public int GetResourceValue(EResourceType resourceType)
    {
        if (resourceType == EResourceType.House)
        {
            return HouseCapacity;
        }

        if (resourceType == EResourceType.Population)
        {
            return RealPopulation;
        }
        
        if (resourceType == EResourceType.Science)
        {
            return sciencePoints;
        }

        if ((int)resourceType >= resources.Count)
        {
            return 0;
        }
        
        return resources[(int) resourceType].value;
    }

    /// <summary>
    /// Colony worth: money plus each tradable resource valued at its trading cost; types without
    /// trading data are skipped.
    /// </summary>
    public int GetTotalColonyValue()
    {
        int resourcesValue = GetResourceValue(EResourceType.Money);
        foreach (var resType in Enum.GetValues(typeof(EResourceType)))
        {
            var data = DataManager.Instance.GetTradingData((EResourceType)resType);
            if (data == null)
            {
                continue;
            }
            resourcesValue += GetResourceValue((EResourceType)resType) * data.cost;
        }
        return resourcesValue;
    }
    
    /// <summary>
    /// Storage cap; an index past the list gives 0.
    /// </summary>
    public int GetResourceStorage(EResourceType resourceType)
    {
        if ((int) resourceType >= resourcesStorage.Count)
        {
            return 0;
        }
        return resourcesStorage[(int) resourceType].value;
    }
    
    public int GetIncome(EResourceType resourceType)
    {
        return GetIncome(resourceType, RealPopulation);
    }

    /// <summary>
    /// Science per turn is the step of the last threshold met by the current research total. With
    /// thresholds 0, 10, 30 and steps 1, 2, 4, research 15 gives 2. SCIENCE_REQUIRED_RESEARCH must
    /// have at least as many entries as SCIENCE_PRODUCTION_STEPS.
    /// </summary>
    public int GetScienceIncome()
    {
        var researchPoints = GetResourceValue(EResourceType.Research);
        var result = 0;

        for (int i = 0; i < Config.SCIENCE_PRODUCTION_STEPS.Length; i++)
        {
            if (Config.SCIENCE_REQUIRED_RESEARCH[i] <= researchPoints)
            {
                result = Config.SCIENCE_PRODUCTION_STEPS[i];
            }
        }

        return result;
    }

    /// <summary>
    /// Science produced by buildings at exactly this level.
    /// </summary>
    public int GetSciencePerLevel(int level)
    {
        int result = 0;
        foreach (var building in buildings)
        {
            if (building.Level == level)
            {
                result += building.GetProduction(EResourceType.Science);
            }
        }
        return result;
    }

    /// <summary>
    /// Water and Food income subtract one unit per colonist from building output; passing a
    /// headcount other than the real one, as SurvivedPopulation does, previews a different
    /// population. Research returns the current research total, since research is recomputed rather
    /// than accumulated.
    /// </summary>
    private int GetIncome(EResourceType resourceType, int realPopulation)
    {
        if (resourceType == EResourceType.Water || resourceType == EResourceType.Food)
        {
            return resourcesIncome[(int) resourceType].value - realPopulation;
        }
        
        if (resourceType == EResourceType.Science)
        {
            return GetScienceIncome();
        }
        
        if (resourceType == EResourceType.Research)
        {
            return GetResourceValue(EResourceType.Research);
        }
        
        if ((int)resourceType >= resourcesIncome.Count)
        {
            return 0;
        }
        return resourcesIncome[(int) resourceType].value;
    }

    /// <summary>
    /// Subsidy: colonists times a per-colonist rate chosen by the happiness band, rounded.
    /// deltaPopulation previews a changed headcount. Returns 0 unless the mechanic is active.
    /// </summary>
    public int GetPopulationMoneyIncome(int deltaPopulation = 0)
    {
        if (!IsColonyMechanicsActive(EColonyMechanics.Subsidy)) return 0;
        
        return Mathf.RoundToInt((RealPopulation + deltaPopulation) * Config.MONEY_PER_COLONIST[HelperTools.HappinessValueToIndex(happiness)]);
    }

    /// <summary>
    /// Wages of 10 credits per hired worker when the mechanic is active: 30 colonists with 12 free
    /// workers pay 18 × 10 = 180, returned as -180.
    /// </summary>
    public int GetWorkersMoneyIncome()
    {
        if (!IsColonyMechanicsActive(EColonyMechanics.WorkersPayment)) return 0;
        return HiredWorkers * -10;
    }
    
    /// <summary>
    /// Registers a new building: pays its cost when asked, remembers base buildings, grants the
    /// scenario's start resources for a paid Base, and recomputes networks and data when updateData
    /// is set.
    /// </summary>
    public void OnBuildingBuilt(Tile tile, Building newBuilding, Building oldBuilding, bool consumeResources, bool updateData)
    {
        if (consumeResources)
        {
            // The cost depends on the turn, the tile's wire and pipe state and the building being
            // replaced, and is taken straight from stock; IsEnoughResources is the separate
            // affordability test.
            foreach (var cost in 
                newBuilding.BuildingCost(header.turnNumber, 
                    tile.WireState(newBuilding.BuildingInfo.type == EBuildingType.ElevatorTop), 
                    tile.PipeState(newBuilding.BuildingInfo.type == EBuildingType.ElevatorTop),
                    oldBuilding))
            {
                resources[(int) cost.Key].value -= cost.Value;
            }
        }
        
        buildings.Add(newBuilding);
        if (newBuilding.BuildingInfo.IsBase)
        {
            baseBuilding = newBuilding;
            // Start resources come only with a Base building that was paid for.
            if (newBuilding.BuildingInfo.type == EBuildingType.Base & consumeResources)
            {
                resources[(int)EResourceType.Metal].value += scenarioData.startMetal;
                resources[(int)EResourceType.Energy].value += scenarioData.startElectricity;
                resources[(int)EResourceType.Glass].value += scenarioData.startGlass;
                resources[(int)EResourceType.Electronics].value += scenarioData.startComponents;
                resources[(int)EResourceType.Food].value += scenarioData.startFood;
                resources[(int)EResourceType.Water].value += scenarioData.startWater;
                resources[(int)EResourceType.Money].value += scenarioData.startMoney;
            }
        }

        // With updateData false, networks and derived data keep their old state until the next
        // UpdateColony or UpdateData.
        if (updateData)
        {
            UpdateColony(newBuilding);
        }
    }
    
    /// <summary>
    /// Pays a module's metal, glass, electronics and quark costs and recomputes data.
    /// </summary>
    public void OnModuleBuilt(Building building, BuildingModuleInfo upgradeInfo)
    {
        resources[(int) EResourceType.Metal].value -= upgradeInfo.mineralsCost;
        resources[(int) EResourceType.Glass].value -= upgradeInfo.glassCost;
        resources[(int) EResourceType.Electronics].value -= upgradeInfo.electronicsCost;
        resources[(int) EResourceType.Quarks].value -= upgradeInfo.quarksCost;
        UpdateData();
    }
    
    /// <summary>
    /// Refunds a removed module only on the turn it was built, using the module's demolish cost
    /// rules; data is recomputed either way.
    /// </summary>
    public void OnModuleRemove(Building building, BuildingModuleInfo upgradeInfo, int buildTurn)
    {
        if (buildTurn == header.turnNumber)
        {
            resources[(int) EResourceType.Metal].value +=
                upgradeInfo.GetDemolishCost(EResourceType.Metal, buildTurn, header.turnNumber, building,false);
            resources[(int) EResourceType.Glass].value +=
                upgradeInfo.GetDemolishCost(EResourceType.Glass, buildTurn, header.turnNumber, building,false);
            resources[(int) EResourceType.Electronics].value +=
                upgradeInfo.GetDemolishCost(EResourceType.Electronics, buildTurn, header.turnNumber, building,false);
            resources[(int) EResourceType.Quarks].value +=
                upgradeInfo.GetDemolishCost(EResourceType.Quarks, buildTurn, header.turnNumber, building,false);
        }

        UpdateData();
    }
    
    /// <summary>
    /// Forgets a scanner's progress, refunds the demolish value per cost type when asked, and drops
    /// the building. The colony update is scheduled rather than run, and ignoreDataUpdate skips
    /// even that.
    /// </summary>
    public void OnBuildingDeconstructed(Building building, bool mineralsRefund, bool canTunnelStay, bool ignoreDataUpdate = false)
    {
        if (building.BuildingInfo.type == EBuildingType.Scanner)
        {
            RemoveScan(building.Location);
        }
        
        if (mineralsRefund)
        {
            foreach (var type in BuildingInfo.CostTypes)
            {
                resources[(int) type].value += building.DemolishCost(type, false, canTunnelStay, header.turnNumber, false, false);
            }
        }
        buildings.Remove(building);

        if (!ignoreDataUpdate)
        {
            GameManager.Instance.ScheduledUpdateColony();
        }
    }
    
    /// <summary>
    /// Only recomputes data; isActive is not used here.
    /// </summary>
    public void OnDustStorm(bool isActive)
    {
        UpdateData();
    }
    
    /// <summary>
    /// Recomputes wire, pipe and tunnel networks, then data. The first pass uses every elevator. If
    /// the number of constructed, enabled elevators then differs from the total, networks and data
    /// are computed again with only those.
    /// </summary>
    public void UpdateColony(Building changedBuilding = null)
    {
        var oldTop = GetBuildings(EBuildingType.ElevatorTop, 0).Select(b => b.Location).ToList();
        var oldBottom = GetBuildings(EBuildingType.ElevatorBottom, 0).Select(b => b.Location).ToList();
        
        UpdateWiresNetwork(oldTop, oldBottom);
        UpdatePipesNetwork(oldTop, oldBottom);
        UpdateTunnelsNetwork(oldTop, oldBottom);
        UpdateData();

        var top = GetBuildings(EBuildingType.ElevatorTop, 0).Where(b => b.IsConstructed && !b.IsDisabled)
            .Select(b => b.Location).ToList();
        var bottom = GetBuildings(EBuildingType.ElevatorBottom, 0).Where(b => b.IsConstructed && !b.IsDisabled)
            .Select(b => b.Location).ToList();
        if (oldTop.Count != top.Count || oldBottom.Count != bottom.Count)
        {
            UpdateWiresNetwork(top, bottom);
            UpdatePipesNetwork(top, bottom);
            UpdateTunnelsNetwork(top, bottom);
            UpdateData();
        }
    }

    /// <summary>
    /// Central recompute. Building penalties and staffing come first, then storage caps, then
    /// income and shortages, because income reads the penalties and the Workers shortage set by
    /// UpdateBuildings. The level and UI are refreshed last.
    /// </summary>
    public void UpdateData()
    {
        if (isDataUpdating)
        {
            Debug.LogError("UpdateData recursion!");
            return;
        }
        isDataUpdating = true;
        
        UpdateBuildings();
        UpdateStorage();
        UpdateIncome();

        UIManager.Instance.UpdateData();
        GameManager.Instance.CurrentLevel.UpdateAnomalyResearhStatus(GetBuildings(EBuildingType.ResearchCamp, 1));
        GameManager.Instance.CurrentLevel.UpdateHappiness(this);
        GameManager.Instance.CurrentLevel.UpdateScannerLayer(this);
        GameManager.Instance.RefreshUI();

        isDataUpdating = false;
    }

    /// <summary>
    /// Marks wire-dependent buildings as connected or not. Two networks grow from the base through
    /// elevators: one over strong lines only, one over any line. A building needing strong lines
    /// must be in the first; others may be in either. With no base nothing changes.
    /// </summary>
    private void UpdateWiresNetwork(List<Location> elevatorsTop, List<Location> elevatorsBottom)
    {
        if (baseBuilding == null)
        {
            return;
        }

        NodeMap powerLineStrongNetMap;
        // Each network is expanded only if the base tile itself has a matching line; otherwise it
        // is empty and every building relying on it is penalised.
        if (GameManager.Instance.CurrentLevel.GetTile(baseBuilding.Location).HasBuilding(EBuildingType.PowerLineStrong, false))
        {
            powerLineStrongNetMap = NetworkBuilder.ExpandNetwork(baseBuilding.Location,
                GameManager.Instance.CurrentLevel, elevatorsTop, elevatorsBottom,
                new[] {EBuildingType.PowerLineStrong});
        }
        else
        {
            powerLineStrongNetMap = new NodeMap();
        }

        NodeMap powerLineNetMap;
        if (GameManager.Instance.CurrentLevel.GetTile(baseBuilding.Location).HasBuilding(
            HelperTools.ConnectedTypes(EBuildingType.PowerLine), false))
        {
            powerLineNetMap = NetworkBuilder.ExpandNetwork(baseBuilding.Location, GameManager.Instance.CurrentLevel,
                elevatorsTop, elevatorsBottom, new[] {EBuildingType.PowerLineStrong, EBuildingType.PowerLine});
        }
        else
        {
            powerLineNetMap = new NodeMap();
        }

        foreach (var building in buildings)
        {
            if (!building.BuildingInfo.IsWireRequired)
            {
                continue;
            }

            if (powerLineStrongNetMap.HasNode(building.Location) || 
                (!building.BuildingInfo.requiresStrongPowerLine && powerLineNetMap.HasNode(building.Location)))
            {
                building.RemovePenalty(Building.EPenalty.NoWires, false);
                building.RemovePenalty(Building.EPenalty.NoStrongWires, false);
            }
            else
            {
                // The penalty names the missing kind; a later connection removes both kinds.
                building.AddPenalty(building.BuildingInfo.requiresStrongPowerLine
                    ? Building.EPenalty.NoStrongWires
                    : Building.EPenalty.NoWires);
            }
        }
    }

    /// <summary>
    /// Same scheme for water pipes, except that only elevators with a WaterSystem module carry
    /// water between levels.
    /// </summary>
    private void UpdatePipesNetwork(List<Location> elevatorsTop, List<Location> elevatorsBottom)
    {
        if (baseBuilding == null)
        {
            return;
        }

        var waterElevatorsTop = GetBuildings(EBuildingType.ElevatorTop, 0).Where(b => elevatorsTop.Contains(b.Location) && b.HasModule(EModuleType.WaterSystem)).Select(b => b.Location).ToList();
        var waterElevatorsBottom  = GetBuildings(EBuildingType.ElevatorBottom, 0).Where(b => elevatorsBottom.Contains(b.Location) && b.HasModule(EModuleType.WaterSystem)).Select(b => b.Location).ToList();
        
        NodeMap waterPipeStrongNetMap;
        if (GameManager.Instance.CurrentLevel.GetTile(baseBuilding.Location).HasBuilding(EBuildingType.WaterPipeStrong, false))
        {
            waterPipeStrongNetMap = NetworkBuilder.ExpandNetwork(baseBuilding.Location,
                GameManager.Instance.CurrentLevel, waterElevatorsTop, waterElevatorsBottom,
                new[] {EBuildingType.WaterPipeStrong});
        }
        else
        {
            waterPipeStrongNetMap = new NodeMap();
        }
        
        NodeMap waterPipeNetMap;
        if (GameManager.Instance.CurrentLevel.GetTile(baseBuilding.Location).HasBuilding(
            HelperTools.ConnectedTypes(EBuildingType.WaterPipe), false))
        {
            waterPipeNetMap = NetworkBuilder.ExpandNetwork(baseBuilding.Location, GameManager.Instance.CurrentLevel,
                waterElevatorsTop, waterElevatorsBottom, new[] {EBuildingType.WaterPipeStrong, EBuildingType.WaterPipe});
        }
        else
        {
            waterPipeNetMap = new NodeMap();
        }
        
        foreach (var building in buildings)
        {
            if (!building.BuildingInfo.IsPipeRequired)
            {
                continue;
            }

            if (waterPipeStrongNetMap.HasNode(building.Location) || 
                (!building.BuildingInfo.requiresStrongWaterPipe && waterPipeNetMap.HasNode(building.Location)))
            {
                building.RemovePenalty(Building.EPenalty.NoPipes, false);
                building.RemovePenalty(Building.EPenalty.NoStrongPipes, false);
            }
            else
            {
                building.AddPenalty(building.BuildingInfo.requiresStrongWaterPipe
                    ? Building.EPenalty.NoStrongPipes
                    : Building.EPenalty.NoPipes);
            }
        }
    }

    /// <summary>
    /// Tunnel connectivity from the base through all given elevators; unlike wires and pipes, the
    /// base tile is not checked before expanding. Passable buildings off the network get NoPassage.
    /// </summary>
    private void UpdateTunnelsNetwork(List<Location> elevatorsTop, List<Location> elevatorsBottom)
    {
        if (baseBuilding == null)
        {
            return;
        }
        
        var netMap = NetworkBuilder.ExpandNetwork(baseBuilding.Location, 
            GameManager.Instance.CurrentLevel, elevatorsTop, elevatorsBottom, new [] {EBuildingType.Tunnel});

        foreach (var building in buildings)
        {
            if (!building.IsPassable)
            {
                continue;
            }

            if (netMap.HasNode(building.Location))
            {
                building.RemovePenalty(Building.EPenalty.NoPassage);
            }
            else
            {
                building.AddPenalty(Building.EPenalty.NoPassage);
            }
        }
    }

    /// <summary>
    /// Output of the enabled producers of the type in list.
    /// </summary>
    private int CalculateProduction(List<Building> list, EResourceType resourceType)
    {
        var totalProduction = 0;
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i].IsDisabled || !list[i].BuildingInfo.IsProducing(resourceType)) continue;
            totalProduction += list[i].GetProduction(resourceType);
        }
        return totalProduction;
    }

    /// <summary>
    /// Groups buildings by their order category and sorts each group except the default one:
    /// ascending SubOrderIndex, then ascending z, then descending location hash. The hash tie-break
    /// makes the order independent of the order buildings were added, as long as location hashes
    /// differ.
    /// </summary>
    private Dictionary<EBuildingOrder, List<Building>> OrderedBuildings()
    {
        var ordered = new Dictionary<EBuildingOrder, List<Building>>();

        foreach (var pair in DataManager.Instance.orderedBuildings)
        {
            ordered.Add(pair.value1, new List<Building>());
        }
        
        for (int i = 0; i < buildings.Count; i++)
        {
            var order = BuildingInfo.GetOrder(buildings[i].BuildingInfo.type, out _);
            
            // Every building's order must be a key taken from DataManager.orderedBuildings; a
            // missing one throws KeyNotFoundException.
            var list = ordered[order];
            if (order == default(EBuildingOrder) || list.Count == 0)
            {
                list.Add(buildings[i]);
            }
            else
            {
                // Insertion sort: the building is placed before the first entry it ranks above, or
                // appended at the end.
                for (var j = 0; j < list.Count; j++)
                {
                    if (Compare(buildings[i], list[j]) > 0)
                    {
                        list.Insert(j, buildings[i]);
                        break;
                    }

                    if (j >= list.Count - 1)
                    {
                        list.Add(buildings[i]);
                        break;
                    }
                }
            }
        }
        
        return ordered;

        // Positive when a should come before b.
        int Compare (Building a, Building b)
        {
            var subOrderDiff = b.SubOrderIndex - a.SubOrderIndex;
            if (subOrderDiff != 0)
                return subOrderDiff;

            var zDiff = b.Location.z - a.Location.z;

            if (zDiff != 0)
                return zDiff;

            var h1 = a.Location.GetHashCode();
            var h2 = b.Location.GetHashCode();

            return h1.CompareTo(h2);
        }
    }
    
    /// <summary>
    /// Running budgets shared by every stage of UpdateBuildings, passed by ref so each stage sees
    /// what earlier stages spent.
    /// </summary>
    private struct calc
    {
        public Dictionary<EBuildingOrder, List<Building>> orderedBuildings;
        public PlayData data;
        public int workersAvailable;
        public int energyAvailable;
        public int waterAvailable;
        public int spicesAvailable;
    }

    /// <summary>
    /// Handles one order stage. It applies penalties to the stage's buildings in order, spending
    /// the shared budgets, then recalculates their levels, then adds the stage's output to
    /// productionValue. Earlier buildings in the list get first claim on workers, energy, water and
    /// spices.
    /// </summary>
    private void CalculateSubOrder(EBuildingOrder order, EResourceType? productionType, ref int productionValue, ref calc c)
    {
        var list = c.orderedBuildings[order];

        for (var i = 0; i < list.Count; i++)
        {
            UpdateBuildingPenalties(list[i], ref c.workersAvailable, ref c.energyAvailable, ref c.waterAvailable, ref c.spicesAvailable);
        }

        for (var i = 0; i < list.Count; i++)
        {
            list[i].RecalculateLevel(out _);
        }
        
        // The stage's budget gains its production, the current stock and active trade income;
        // productionValue is usually a field of c itself, so it already reflects what this stage's
        // own buildings spent.
        if (productionType.HasValue)
        {
            productionValue += CalculateProduction(list, productionType.Value) + GetResourceValue(productionType.Value) + Transit_GetResourceIncome(productionType.Value);
        }
        else if (order == EBuildingOrder.Base)
        {
            for (var i = 0; i < list.Count; i++)
            {
                c.energyAvailable += list[i].GetProduction(EResourceType.Energy);
                c.waterAvailable += list[i].GetProduction(EResourceType.Water);
            }
        }
    }
    
    /// <summary>
    /// Scratch budgets and sorted lists for the house stage, so a pass can be retried without
    /// touching calc.
    /// </summary>
    private struct housesCalc
    {
        public int workers;
        public int energy;
        public int water;
        public int spices;
        public List<Building> houses;
        public List<Building> others;
    }

    /// <summary>
    /// House stage. It refreshes area effects and sorts houses by CompareToHouse, keeping the
    /// stage's other buildings apart. Houses are then filled twice: first at level-1 capacity to
    /// settle levels, then at their actual capacity. Only the second pass's spending is written
    /// back to calc.
    /// </summary>
    private void CalculateSubOrderHouse(ref calc a)
    {
        var houses = a.orderedBuildings[EBuildingOrder.House];
        
        UpdateAreaEffects(houses);
        
        var hc = new housesCalc()
        {
            houses = new List<Building>(),
            others = new List<Building>()
        };
        
        for (var i = 0; i < houses.Count; i++)
        {
           
            if (houses[i].BuildingInfo.IsHouse)
            {
                if (hc.houses.Count == 0)
                {
                    hc.houses.Add(houses[i]);
                }
                else
                {
                    for (var j = 0; j < hc.houses.Count; j++)
                    {
                        if (houses[i].CompareToHouse(hc.houses[j], this) > 0)
                        {
                            hc.houses.Insert(j, houses[i]);
                            break;
                        }

                        if (j >= hc.houses.Count - 1)
                        {
                            hc.houses.Add(houses[i]);
                            break;
                        }
                    }
                }
                
                continue;
            }

            hc.others.Add(houses[i]);
        }

        // Both passes start from the same budgets, discarding the first pass's spending.
        hc.workers = a.workersAvailable;
        hc.energy = a.energyAvailable;
        hc.water = a.waterAvailable;
        hc.spices = a.spicesAvailable;
        
        CalculateSubOrderHouseInner(1, ref a, ref hc);

        for (var i = 0; i < houses.Count; i++)
        {
            houses[i].RecalculateLevel(out _);
        }
        
        hc.workers = a.workersAvailable;
        hc.energy = a.energyAvailable;
        hc.water = a.waterAvailable;
        hc.spices = a.spicesAvailable;
        
        CalculateSubOrderHouseInner(null, ref a, ref hc);

        a.workersAvailable = hc.workers;
        a.energyAvailable = hc.energy;
        a.waterAvailable = hc.water;
        a.spicesAvailable = hc.spices;
    }


    /// <summary>
    /// Fills houses in sorted order until the population is placed, then staffs the other
    /// buildings. Each house is tested with tentative budgets, kept only if the house ends up
    /// occupied. 25 colonists and three houses of capacity 10 give 10, 10 and 5, and any later
    /// houses get 0. houseLevel 1 asks for level-1 capacity, null for the current one.
    /// </summary>
    private void CalculateSubOrderHouseInner(int? houseLevel, ref calc a, ref housesCalc hc)
    {
        var population = RealPopulation;
        for (var i = 0; i < hc.houses.Count; i++)
        {
            var updatedWorkers = hc.workers;
            var updatedEnergy = hc.energy;
            var updatedWater = hc.water;
            var updatedSpices = hc.spices;

            // A house is given 1 colonist before its penalty check so it is judged as occupied.
            hc.houses[i].Population = population > 0 ? 1 : 0;

            UpdateBuildingPenalties(hc.houses[i], ref updatedWorkers, ref updatedEnergy, ref updatedWater, ref updatedSpices);

            // A disabled house, or one not needed, stays empty and its tentative consumption is
            // dropped.
            if (hc.houses[i].IsDisabled || population <= 0)
            {
                hc.houses[i].Population = 0;
                continue;
            }
            
            var houseCapacity = hc.houses[i].GetHouseCapacity(houseLevel);
            hc.houses[i].Population = population > houseCapacity ? houseCapacity : population;
            population -= hc.houses[i].Population;

            hc.workers = updatedWorkers;
            hc.energy = updatedEnergy;
            hc.water = updatedWater;
            hc.spices = updatedSpices;
        }

        // Non-house buildings of the stage are staffed after all houses, from what remains.
        for (var i = 0; i < hc.others.Count; i++)
        {
            UpdateBuildingPenalties(hc.others[i], ref hc.workers, ref hc.energy, ref hc.water, ref hc.spices);
        }
    }
    
    /// <summary>
    /// Reports achievement progress from the finished state: population, underground population,
    /// money, quarks, pumps, active building counts, level-3 grass and mushrooms, noise filters,
    /// and any queued water dispenser check.
    /// </summary>
    private void CalculateSubOrderEnd(ref calc a)
    {
        HelperTools.Set(ESteamAchievement.Population, RealPopulation, false);

        var buildsWithPopulation = GetBuildings(EBuildingType.UndergroundHouse, 0);

        int pop = 0;
        for (int i = 0; i < buildsWithPopulation.Count; i++)
        {
            pop += buildsWithPopulation[i].Population;
        }
        
        HelperTools.Set(ESteamAchievement.Have200UndergroundPopulation, pop, false);
        // Population is reported for this achievement only with at least 30 colonists and
        // happiness of at least 3.
        if (RealPopulation >= 30 && happiness >= 3)
        {
            HelperTools.Set(ESteamAchievement.Have3PlusHappinessWithPopulation250, RealPopulation, false);
        }

        if (GetResourceValue(EResourceType.Money) >= 100000)
        {
            HelperTools.Set(ESteamAchievement.Have100kCredits, GetResourceValue(EResourceType.Money), false);
        }
        
        if (GetResourceValue(EResourceType.Quarks) >= 1)
        {
            HelperTools.Set(ESteamAchievement.GetSuperquarkResource, 1, false);
        }

        var waterPumps = GetBuildings(EBuildingType.WaterPump, 0);

        var achievement1 = false;
        var achievement2 = false;
        for (int i = 0; i < waterPumps.Count; i++)
        {
            // Each pump achievement is set at most once per call, and the loop stops once both
            // have fired.
            if (!achievement1 && waterPumps[i].Location.z > 0 && waterPumps[i].IsFullyEnabled)
            {
                HelperTools.Set(ESteamAchievement.HaveWorkingWaterPumpUnderground, 1, false);
                achievement1 = true;
            }
            if (!achievement2 && waterPumps[i].Level >= 3 && waterPumps[i].IsFullyEnabled)
            {
                HelperTools.Set(ESteamAchievement.HaveWaterPumpLevel3, 1, false);
                achievement2 = true;
            }

            if (achievement1 && achievement2)
            {
                break;
            }
        }

        var parksCount = GetActiveBuildingsNum(EBuildingType.Park);
        
        if (parksCount >= 1)
        {
            HelperTools.Set(ESteamAchievement.BuildPark, 1, false);
        }
        
        var platformsCount = GetActiveBuildingsNum(EBuildingType.TradePlatform);
        
        if (platformsCount > 0)
        {
            HelperTools.Set(ESteamAchievement.Have8LandingPlatforms, platformsCount, false);
        }
        
        var sfarmCount = GetActiveBuildingsNum(EBuildingType.SpicesFarm);
        
        if (sfarmCount >= 1)
        {
            HelperTools.Set(ESteamAchievement.BuildSpicesGreenhouse, 1, false);
        }
        
        var undergFarmCount = GetActiveBuildingsNum(EBuildingType.UndergroundFarm);
        
        if (undergFarmCount > 0)
        {
            HelperTools.Set(ESteamAchievement.Have10HydroponicFarms, undergFarmCount, false);
        }

        var statuesCount = GetActiveBuildingsNum(EBuildingType.Statue);
        
        if (statuesCount > 0)
        {
            HelperTools.Set(ESteamAchievement.Build10Statues, statuesCount, false);
        }

        var grassOn3 = GetBuildings(EBuildingType.Grass, 3);
        var fGrass = 0;
        for (int i = 0; i < grassOn3.Count; i++)
        {
            if (grassOn3[i].IsFullyEnabled)
            {
                fGrass++;
            }
        }

        if (fGrass > 0)
        {
            HelperTools.Set(ESteamAchievement.Have12FullyGrownGrass, fGrass, false);
        }
        
        var mushroomOn3 = GetBuildings(EBuildingType.Mushrooms, 3);
        var fMushroom = 0;
        
        for (int i = 0; i < mushroomOn3.Count; i++)
        {
            if (mushroomOn3[i].IsFullyEnabled)
            {
                fMushroom++;
            }
        }

        if (fMushroom > 0)
        {
            HelperTools.Set(ESteamAchievement.Have8FullyGrownFungi, fMushroom, false);
        }
        
        if (GetModulesNum(EModuleType.NoiseFilter, false) >= 1)
        {
          HelperTools.Set(ESteamAchievement.InstallNoiseFilterModule, 1, false);
        }
        
        GameManager.Instance.CurrentLevel.CheckAchievement_BuildingsEverywhere();

        // The paired properties queue a one-off check at a location; it runs here and the flag is
        // then cleared.
        if (CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil)
        {
            GameManager.Instance.CurrentLevel.CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil(
                CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil_Location);
            CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil = false;
        }
    }

    /// <summary>
    /// Recomputes penalties, staffing, levels and house occupancy in stage order: base, energy,
    /// elevators, water, spices, happiness, houses, other. Workers start as the whole population
    /// and water at minus the population, one unit per colonist. Energy and spices start at 0 and
    /// each stage adds its output. Leftover workers become the Workers resource.
    /// </summary>
    private void UpdateBuildings()
    {
        // The workers flag starts at 1, and any building short of workers sets it to -1.
        if (!resourcesShortage.ContainsKey(EResourceType.Workers))
        {
            resourcesShortage.Add(EResourceType.Workers, 1);
        }
        else
        {
            resourcesShortage[EResourceType.Workers] = 1;
        }

        var c = new calc()
        {
            orderedBuildings = OrderedBuildings(),
            data = this,
            workersAvailable = RealPopulation,
            energyAvailable = 0,
            waterAvailable = -RealPopulation,
            spicesAvailable = 0
        };
        
        var tempPopulation = 0;

        CalculateSubOrder(EBuildingOrder.Base, null, ref tempPopulation, ref c);
        CalculateSubOrder(EBuildingOrder.Energy, EResourceType.Energy, ref c.energyAvailable, ref c);
        CalculateSubOrder(EBuildingOrder.Elevator, null, ref tempPopulation, ref c);

        // Working elevators reveal their location and its neighbours on the map.
        var elevators = c.orderedBuildings[EBuildingOrder.Elevator];
        for (var i = 0; i < elevators.Count; i++)
        {
            if (elevators[i].IsFullyEnabled)
            {
                GameManager.Instance.CurrentLevel.DiscoverLocationWithNeighbors(elevators[i].Location);
                HelperTools.Set(ESteamAchievement.GetUnderground, 1, false);
            }
        }
        
        CalculateSubOrder(EBuildingOrder.Water, EResourceType.Water, ref c.waterAvailable, ref c);
        CalculateSubOrder(EBuildingOrder.Spices, EResourceType.Spices, ref c.spicesAvailable, ref c);
        CalculateSubOrder(EBuildingOrder.Happiness, null, ref tempPopulation, ref c);
        RefreshSpecialistsHappinessBonus();
        CalculateSubOrderHouse(ref c);
        CalculateSubOrder(EBuildingOrder.Other, null, ref tempPopulation, ref c);
        
        resources[(int) EResourceType.Workers].value = c.workersAvailable;
        CalculateSubOrderEnd(ref c);
    }
    
    /// <summary>
    /// Applies five checks in order (area neighbour, electricity, workers, water, spices), each
    /// adding or removing its penalty. If the building is still enabled afterwards, its workers,
    /// energy, water and spices are spent from the budgets. If it ends up disabled it spends
    /// nothing, leaving the budget to the buildings after it.
    /// </summary>
    private void UpdateBuildingPenalties(Building building, 
        ref int freeWorkers, ref int freeEnergy, ref int freeWater, ref int freeSpices)
    {
        var penalties = new []
        {
            Building.EPenalty.NoNeighbor, Building.EPenalty.NoElectricity, Building.EPenalty.NoWorkers,
            Building.EPenalty.NoWater, Building.EPenalty.NoSpices
        };

        for (var i = 0; i < penalties.Length; i++)
        {
            if (penalties[i] == Building.EPenalty.NoWorkers)
            {
                // Workers are compared with the count for the player's chosen setting; a shortfall
                // also sets the colony-wide Workers shortage.
                if (freeWorkers < building.WorkersNumber(building.PlayerEnabledModifier))
                {
                    building.AddPenalty(Building.EPenalty.NoWorkers);
                    resourcesShortage[EResourceType.Workers] = -1;
                }
                else
                {
                    building.RemovePenalty(Building.EPenalty.NoWorkers);
                }
            }
            else if (penalties[i] == Building.EPenalty.NoNeighbor)
            {
                // When an area neighbour is needed, its absence is waived by a Dome module; a
                // ResearchCamp additionally needs an anomaly nearby.
                if (building.BuildingInfo.IsNeghborRequired)
                {
                    var hasNoNeighbor = false;
                    if (!building.HasModule(EModuleType.Dome) && building.BuildingInfo.requiresAreaNeighbor && 
                        GetRelevantAreaNeighborBuildings(building.Location, building.BuildingInfo.type).Count == 0)
                    {
                        hasNoNeighbor = true;
                    }

                    if (building.BuildingInfo.type == EBuildingType.ResearchCamp &&
                        !GameManager.Instance.CurrentLevel.HasAnomalyNearby(building))
                    {
                        hasNoNeighbor = true;
                    }

                    if (hasNoNeighbor)
                    {
                        building.AddPenalty(Building.EPenalty.NoNeighbor);
                    }
                    else
                    {
                        building.RemovePenalty(Building.EPenalty.NoNeighbor);
                    }
                }
            }
            else
            {
                // A ref local must be initialised, so it starts on freeEnergy and the switch
                // retargets it to the budget matching the penalty.
                ref var freeResource = ref freeEnergy;
                switch (penalties[i])
                {
                    case Building.EPenalty.NoElectricity:
                        freeResource = ref freeEnergy;
                        break;
                    case Building.EPenalty.NoWater:
                        freeResource = ref freeWater;
                        break;
                    case Building.EPenalty.NoSpices:
                        freeResource = ref freeSpices;
                        break;
                    default:
                        Debug.LogError($"There is no appropriate resource argument for: {penalties[i]}");
                        break;
                }

                var eResource = penalties[i].ToEResource();
                // The penalty is added when it is relevant to this building and its consumption
                // exceeds the remaining budget; otherwise it is cleared.
                if (building.IsPenaltyRelevant(penalties[i]) && 
                    freeResource < building.GetConsumption(eResource, building.PlayerEnabledModifier))
                {
                    building.AddPenalty(penalties[i]);
                }
                else
                {
                    building.RemovePenalty(penalties[i]);
                }
            }
        }
        
        if (building.IsDisabled)
            return;
        
        freeWorkers -= building.WorkersNumber(); 
        freeEnergy += -building.EnergyConsumption();
        freeWater += -building.WaterConsumption();
        freeSpices += -building.SpicesConsumption();
    }

    /// <summary>
    /// Fills the stock, income and storage lists in one fixed type order; every access indexes them
    /// by (int)EResourceType, so this order must match the enum's values.
    /// </summary>
    private void InitResources()
    {
        resources.Add(new ResourceValue(EResourceType.Metal, 0));
        resources.Add(new ResourceValue(EResourceType.Food, 0));
        resources.Add(new ResourceValue(EResourceType.Energy, 0));
        resources.Add(new ResourceValue(EResourceType.Water, 0));
        resources.Add(new ResourceValue(EResourceType.Workers, 0));
        resources.Add(new ResourceValue(EResourceType.House, 0));
        resources.Add(new ResourceValue(EResourceType.Population, 0));
        resources.Add(new ResourceValue(EResourceType.Science, 0));
        resources.Add(new ResourceValue(EResourceType.Research, 0));
        resources.Add(new ResourceValue(EResourceType.TerraTech, 0));
        resources.Add(new ResourceValue(EResourceType.Money, 0));
        resources.Add(new ResourceValue(EResourceType.Spices, 0));
        resources.Add(new ResourceValue(EResourceType.Glass, 0));
        resources.Add(new ResourceValue(EResourceType.Electronics, 0));
        resources.Add(new ResourceValue(EResourceType.Quarks, 0));

        resourcesIncome.Add(new ResourceValue(EResourceType.Metal, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Food, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Energy, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Water, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Workers, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.House, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Population, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Science, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Research, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.TerraTech, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Money, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Spices, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Glass, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Electronics, 0));
        resourcesIncome.Add(new ResourceValue(EResourceType.Quarks, 0));

        resourcesStorage.Add(new ResourceValue(EResourceType.Metal, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Food, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Energy, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Water, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Workers, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.House, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Population, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Science, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Research, 0));
        // Types given int.MaxValue storage are effectively uncapped in the income step. The others
        // start at 0, and Food, Metal, Water, Energy and Glass are rebuilt from buildings in
        // UpdateStorage.
        resourcesStorage.Add(new ResourceValue(EResourceType.TerraTech, int.MaxValue));
        resourcesStorage.Add(new ResourceValue(EResourceType.Money, int.MaxValue));
        resourcesStorage.Add(new ResourceValue(EResourceType.Spices, int.MaxValue));
        resourcesStorage.Add(new ResourceValue(EResourceType.Glass, 0));
        resourcesStorage.Add(new ResourceValue(EResourceType.Electronics, int.MaxValue));
        resourcesStorage.Add(new ResourceValue(EResourceType.Quarks, int.MaxValue));
    }

    /// <summary>
    /// Rebuilds per-turn incomes and shortage balances. Income starts from active trade offers and
    /// adds building output net of consumption. Shortage starts from stock, minus population for
    /// food and water, and adds the same flows, so a negative shortage means the next turn would
    /// run out.
    /// </summary>
    private void UpdateIncome()
    {
        // The Workers flag from UpdateBuildings survives the reset; it is 0 if it was never set.
        resourcesShortage.TryGetValue(EResourceType.Workers, out var freeWorkers);
        resourcesShortage.Clear();
        resourcesShortage.Add(EResourceType.Workers, freeWorkers);
        resourcesShortage.Add(EResourceType.Food, GetResourceValue(EResourceType.Food) - RealPopulation);
        resourcesShortage.Add(EResourceType.Energy, GetResourceValue(EResourceType.Energy));
        resourcesShortage.Add(EResourceType.Water, GetResourceValue(EResourceType.Water) - RealPopulation);
        resourcesShortage.Add(EResourceType.Spices, GetResourceValue(EResourceType.Spices));
        
        var activeOffers = Transit.TransitOpenOffers.Where(o => Transit_Offers_Active.Contains(o.id)).ToArray();
        
        resourcesIncome[(int) EResourceType.Food].value = Transit_GetResourceIncome_Fast(EResourceType.Food, activeOffers);
        resourcesIncome[(int) EResourceType.Metal].value = Transit_GetResourceIncome_Fast(EResourceType.Metal, activeOffers);
        resourcesIncome[(int) EResourceType.Water].value = Transit_GetResourceIncome_Fast(EResourceType.Water, activeOffers);
        resourcesIncome[(int) EResourceType.Energy].value = Transit_GetResourceIncome_Fast(EResourceType.Energy, activeOffers);
        // Money income also adds subsidy, wages (negative), banker and entrepreneur income, and
        // subtracts loan instalments.
        resourcesIncome[(int) EResourceType.Money].value = Transit_GetResourceIncome_Fast(EResourceType.Money, activeOffers) + GetPopulationMoneyIncome() + GetWorkersMoneyIncome() + GetBankerMoneyIncome() + GetEntrepreneurMoneyIncome() - LoansPaymentPerTurn;
        resourcesIncome[(int) EResourceType.TerraTech].value = Transit_GetResourceIncome_Fast(EResourceType.TerraTech, activeOffers);
        resourcesIncome[(int) EResourceType.Spices].value = Transit_GetResourceIncome_Fast(EResourceType.Spices, activeOffers);
        resourcesIncome[(int) EResourceType.Glass].value = Transit_GetResourceIncome_Fast(EResourceType.Glass, activeOffers);
        resourcesIncome[(int) EResourceType.Electronics].value = Transit_GetResourceIncome_Fast(EResourceType.Electronics, activeOffers);
        resourcesIncome[(int) EResourceType.Population].value = 0;
        // Research and house capacity are recomputed from buildings on every call, so they are
        // zeroed first.
        resources[(int) EResourceType.Research].value = 0;
        resources[(int) EResourceType.House].value = 0;
        resourcesShortage[ EResourceType.Food] += resourcesIncome[(int) EResourceType.Food].value;
        resourcesShortage[ EResourceType.Energy] += resourcesIncome[(int) EResourceType.Energy].value;
        resourcesShortage[ EResourceType.Water] += resourcesIncome[(int) EResourceType.Water].value;
        resourcesShortage[ EResourceType.Spices] += resourcesIncome[(int) EResourceType.Spices].value;

        for (var i = 0; i < buildings.Count; i++)
        {
            resources[(int) EResourceType.House].value += buildings[i].GetProduction(EResourceType.House);
            resources[(int) EResourceType.Research].value += buildings[i].GetProduction(EResourceType.Research);
            
            var food = buildings[i].GetProduction(EResourceType.Food);
            resourcesIncome[(int) EResourceType.Metal].value += buildings[i].GetProduction(EResourceType.Metal);
            resourcesIncome[(int) EResourceType.Money].value += buildings[i].GetProduction(EResourceType.Money);
            resourcesIncome[(int) EResourceType.Glass].value += buildings[i].GetProduction(EResourceType.Glass);
            resourcesIncome[(int) EResourceType.Electronics].value += buildings[i].GetProduction(EResourceType.Electronics);
            
            var water = buildings[i].GetProduction(EResourceType.Water);
            var energy = buildings[i].GetProduction(EResourceType.Energy);
            var spices = buildings[i].GetProduction(EResourceType.Spices);
            var waterConsumption = buildings[i].GetConsumption(EResourceType.Water);
            var energyConsumption = buildings[i].GetConsumption(EResourceType.Energy);
            var spicesConsumption = buildings[i].GetConsumption(EResourceType.Spices);
            
            var fullyConnected = buildings[i].IsFullyConnected;
            resourcesShortage[ EResourceType.Food] += food;
            // For the shortage, a connected building lacking the resource counts its full
            // consumption at its chosen setting, showing the unmet demand; income counts only what
            // it actually uses.
            resourcesShortage[ EResourceType.Energy] += energy - (fullyConnected  && buildings[i].HasPenalty(Building.EPenalty.NoElectricity) ? buildings[i].GetConsumption(EResourceType.Energy, buildings[i].PlayerEnabledModifier) : energyConsumption);
            resourcesShortage[ EResourceType.Water] += water - (fullyConnected && buildings[i].HasPenalty(Building.EPenalty.NoWater) ? buildings[i].GetConsumption(EResourceType.Water, buildings[i].PlayerEnabledModifier) : waterConsumption );
            resourcesShortage[ EResourceType.Spices] += spices - (fullyConnected && buildings[i].HasPenalty(Building.EPenalty.NoSpices) ? buildings[i].GetConsumption(EResourceType.Spices, buildings[i].PlayerEnabledModifier) : spicesConsumption);

            resourcesIncome[(int) EResourceType.Food].value += food;
            resourcesIncome[(int) EResourceType.Water].value += water - waterConsumption;
            resourcesIncome[(int) EResourceType.Energy].value += energy - energyConsumption;
            resourcesIncome[(int) EResourceType.Spices].value += spices - spicesConsumption;
        }

        // With more colonists than house places, the consumption of empty houses, from the
        // overloads taking true, is also charged against the shortage balances.
        if (RealPopulation > resources[(int) EResourceType.House].value)
        {
            for (var i = 0; i < buildings.Count; i++)
            {
                if (!buildings[i].IsEmptyHouse) continue;
                
                var fullyConnected = buildings[i].IsFullyConnected;
                
                // Population
                resourcesShortage[EResourceType.Energy] -=
                    fullyConnected && buildings[i].HasPenalty(Building.EPenalty.NoElectricity)
                        ? buildings[i].GetConsumption(EResourceType.Energy, buildings[i].PlayerEnabledModifier, true)
                        : buildings[i].GetConsumption(EResourceType.Energy, true);
                resourcesShortage[EResourceType.Water] -=
                    fullyConnected && buildings[i].HasPenalty(Building.EPenalty.NoWater)
                        ? buildings[i].GetConsumption(EResourceType.Water, buildings[i].PlayerEnabledModifier, true)
                        : buildings[i].GetConsumption(EResourceType.Water, true);
                resourcesShortage[EResourceType.Spices] -=
                    fullyConnected && buildings[i].HasPenalty(Building.EPenalty.NoSpices)
                        ? buildings[i].GetConsumption(EResourceType.Spices, buildings[i].PlayerEnabledModifier, true)
                        : buildings[i].GetConsumption(EResourceType.Spices, true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the five building-dependent storage caps from scratch; the other caps keep their
    /// initial values.
    /// </summary>
    private void UpdateStorage()
    {
        resourcesStorage[(int) EResourceType.Food].value = 0;
        resourcesStorage[(int) EResourceType.Metal].value = 0;
        resourcesStorage[(int) EResourceType.Water].value = 0;
        resourcesStorage[(int) EResourceType.Energy].value = 0;
        resourcesStorage[(int) EResourceType.Glass].value = 0;
        
        foreach (var building in buildings)
        {
            resourcesStorage[(int) EResourceType.Food].value += building.GetStorage(EResourceType.Food);
            resourcesStorage[(int) EResourceType.Metal].value += building.GetStorage(EResourceType.Metal);
            resourcesStorage[(int) EResourceType.Water].value += building.GetStorage(EResourceType.Water);
            resourcesStorage[(int) EResourceType.Energy].value += building.GetStorage(EResourceType.Energy);
            resourcesStorage[(int) EResourceType.Glass].value += building.GetStorage(EResourceType.Glass);
        }
    }
    #endregion
    
#region Transit

    public List<int> Transit_Offers_Active => transit_Offers_Active;
    public List<int> Transit_Offers_Executed => transit_Offers_Executed;
    public List<Set2<EResourceType, int>> Transit_Demands => transit_Demands;

    /// <summary>
    /// Counts active offer ids above 3000000.
    /// </summary>
    public int Transit_GetTerraformIncome()
    {
        return transit_Offers_Active.Count(id => id > 3000000);
    }
    
    /// <summary>
    /// Active trade offers of the given type; the enum's default value counts every type.
    /// </summary>
    public int Transit_GetActiveOffersNum(ETradingType tradingType)
    {
        var count = 0;
        foreach (var transitOffer in Transit.TransitOpenOffers)
        {
            if (!(Transit_Offers_Active.Exists(x => x == transitOffer.id))) continue;
            if (transitOffer.tradingType == tradingType || tradingType == default(ETradingType)) count++;
        }
        return count;
    }
    
    /// <summary>
    /// Active ids not counted as trade offers for ETradingType.All.
    /// </summary>
    public int Transit_GetActuveTerraformOffersNum()
    {
        return Transit_Offers_Active.Count - Transit_GetActiveOffersNum(ETradingType.All);
    }

    /// <summary>
    /// Booked trade income for one type: buy offers deliver their goods, and sell offers pay their
    /// total price as Money. Energy always returns 0.
    /// </summary>
    public int Transit_GetResourceIncome(EResourceType type)
    {
        int result = 0;
        if (type == EResourceType.Energy)
        {
            return result;
        }
        
        foreach (var transitOffer in Transit.TransitOpenOffers)
        {
            if (Transit_Offers_Active.Contains(transitOffer.id))
            {
                if (transitOffer.tradingType == ETradingType.Buy && type != EResourceType.Money)
                {
                    for (int j = 0; j < transitOffer.resources.Count; j++)
                    {
                        if (transitOffer.resources[j].type != type)
                            continue;
                        
                        result += transitOffer.resources[j].amount;
                    }
                }
                else if (transitOffer.tradingType == ETradingType.Sell && type == EResourceType.Money)
                {
                    result += transitOffer.TotalPrice;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Same sum over an already filtered array of active offers, avoiding repeated Contains
    /// lookups; unlike the method above it has no Energy exclusion.
    /// </summary>
    public int Transit_GetResourceIncome_Fast(EResourceType type, Transit.TransitOffer[] activeOffers)
    {
        int result = 0;
        
        for (int i = 0; i < activeOffers.Length; i++)
        {
            if (activeOffers[i].tradingType == ETradingType.Buy && type != EResourceType.Money)
            {
                for (int j = 0; j < activeOffers[i].resources.Count; j++)
                {
                    if (activeOffers[i].resources[j].type != type)
                        continue;
                        
                    result += activeOffers[i].resources[j].amount;
                }
            }
            else if (activeOffers[i].tradingType == ETradingType.Sell && type == EResourceType.Money)
            {
                result += activeOffers[i].TotalPrice;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Usable trade platforms: with withShuttle, those carrying a TradeShuttle module, otherwise
    /// those without one; all must have wires, pipes and tunnels and be fully enabled.
    /// </summary>
    public int Transit_DepotsTotal(bool withShuttle = false)
    {
        if (withShuttle)
        {
            return GetBuildingsNum(EBuildingType.TradePlatform, true, EModuleType.TradeShuttle, 
                true, true, true, true);
        }
        return GetBuildingsNum(EBuildingType.TradePlatform, false, EModuleType.TradeShuttle,
            true, true, true, true);
    }

    /// <summary>
    /// Depots booked: sell offers use shuttle platforms, while buy offers and terraform offers use
    /// the plain ones.
    /// </summary>
    public int Transit_DepotsInUse(bool withShuttle = false)
    {
        int result = 0;
        foreach (var transitOffer in Transit.TransitOpenOffers)
        {
            if (Transit_Offers_Active.Exists(x => x == transitOffer.id))
            {
                if ((!withShuttle && transitOffer.tradingType == ETradingType.Buy)
                    || (withShuttle && transitOffer.tradingType == ETradingType.Sell))
                {
                    result += transitOffer.depots;
                }
            }
        }
        
        if (withShuttle)
        {
            return result;
        }

        foreach (var transitOffer in Transit.TerraformOpenOffers)
        {
            if (Transit_Offers_Active.Exists(x => x == transitOffer.id))
            {
                result += transitOffer.depots;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Negative when more depots are booked than exist.
    /// </summary>
    public int Transit_DepotsFree(bool withShuttle)
    {
        return Transit_DepotsTotal(withShuttle) - Transit_DepotsInUse(withShuttle);
    }
    
    /// <summary>
    /// True while the booked depots fit the usable platforms.
    /// </summary>
    public bool Transit_IsEnoughDepots(bool isShuttle)
    {
        return Transit_DepotsInUse(isShuttle) <= Transit_DepotsTotal(isShuttle);
    }

    /// <summary>
    /// Counts active ids of 3000000 or more.
    /// </summary>
    public int Transit_TerraformSlotsInUse
    {
        get
        {
            var slotsCount = 0;

            for (int i = 0; i < Transit_Offers_Active.Count; i++)
            {
                if (Transit_Offers_Active[i] < 3000000 )
                {
                    continue;
                }

                slotsCount++;
            }

            return slotsCount;
        }
    }
    
#endregion

#region Transit Demand
    
    
    /// <summary>
    /// One zero demand entry per trading resource.
    /// </summary>
    private void Transit_InitDemand()
    {
        foreach (var resourceInfo in DataManager.Instance.tradingInfo)
        {
            transit_Demands.Add(new Set2<EResourceType, int>(resourceInfo.resourceType, 0));
        }
    }

    /// <summary>
    /// Adjusts demand from the offers executed this round. A bought resource moves up by 2 and a
    /// sold one down by 2, with selling winning if both happened. Untraded resources drift 1 toward
    /// 0, and the result is clamped to -16..16. A 3 that was bought becomes 5; an untouched 5
    /// becomes 4.
    /// </summary>
    private void Transit_RecalculateDemand()
    {
        var activeOffers = Transit.TransitExecutedOffers;
        for (int i = 0; i < transit_Demands.Count; i++)
        {
            int direction = 0;
            if (activeOffers.Any(o => o.tradingType == ETradingType.Buy && o.resources.Any(r => r.type == transit_Demands[i].value1)))
            {
                direction = 2;
            }

            if (activeOffers.Any(o => o.tradingType == ETradingType.Sell && o.resources.Any(r => r.type == transit_Demands[i].value1)))
            {
                direction = -2;
            }

            var newValue = transit_Demands[i].value2;
            if (direction != 0)
            {
                newValue += direction;
            }
            else if( newValue < 0)
            {
                newValue++;
            } 
            else if (newValue > 0)
            {
                newValue--;
            }

            newValue = Mathf.Clamp(newValue, -16, 16);
            transit_Demands[i] = new Set2<EResourceType, int>(transit_Demands[i].value1, newValue);
        }
    }
    
#endregion

    
#region Scanner

    /// <summary>
    /// Scan steps recorded at location, or 0 if none.
    /// </summary>
    public int GetScanSteps(Location location)
    {
        int listIndex = scanSteps.GetIndexOf(set => set.value1 == location);
        if (listIndex < 0)
        {
            return 0;
        }

        return scanSteps[listIndex].value2;
    }

    /// <summary>
    /// A scan is complete after four steps.
    /// </summary>
    public bool IsScanCompleted(Location location)
    {
        return scanSteps.GetByValue1(location) >= 4;
    }
    
    /// <summary>
    /// Each constructed, enabled scanner advances one step per turn up to 4, scans the locations
    /// its current step selects and disables itself at step 4.
    /// </summary>
    private void UpdateScanners()
    {
        foreach (var building in GetBuildings(EBuildingType.Scanner, 0))
        {
            if (!building.IsConstructed || building.IsDisabled)
            {
                continue;
            }

            var listIndex = scanSteps.GetIndexOf(set => set.value1 == building.Location);
            if (listIndex < 0)
            {
                // A scanner's first turn records step 1.
                scanSteps.Add(new Set2<Location, int>(building.Location, 1));
                listIndex = scanSteps.Count - 1;
            } 
            else if (scanSteps[listIndex].value2 < 4)
            {
                scanSteps[listIndex] = new Set2<Location, int>(building.Location, scanSteps[listIndex].value2 + 1);
            }
            
            // The level chooses the locations from the scanner's position and current step; 10 and
            // 49 are passed through unchanged.
            var locations = GameManager.Instance.CurrentLevel.GetScannedLocations(building.Location, scanSteps[listIndex].value2, 10, 49);
            GameManager.Instance.CurrentLevel.ScanLocations(locations);
            
            if (scanSteps[listIndex].value2 >= 4)
            {
                building.Disable();
            }
        }
    }

    /// <summary>
    /// Drops a scanner's progress, so a new scanner at the same spot starts again from step 1.
    /// </summary>
    private void RemoveScan(Location location)
    {
        var listIndex = scanSteps.GetIndexOf(set => set.value1 == location);
        if (listIndex < 0)
        {
            return;
        }
        
        scanSteps.RemoveAt(listIndex);
    }
#endregion

    
    
#region Colony
    
    
    public int ColonyLevel => colonyLevel;
    public ESpecialist[] ColonySpecislists => colonySpecislists.ToArray();

    /// <summary>
    /// Raises the colony level by one when the population meets the next level's requirement and
    /// the scenario's maximum is not yet reached. Returns the level info and one or two rounds of
    /// specialist offers; the second round, which excludes the first, is drawn only when the first
    /// includes a Scientist.
    /// </summary>
    public bool TryColonyLevelUp(out ColonyInfo.Level levelInfo, out ColonyInfo.Specialist[][] specialists)
    {
        var info = scenarioData.colonyInfo;
        if (scenarioData.MaxColonyLevel > colonyLevel && 
            RealPopulation >= info.GetLevelInfo(colonyLevel + 1).units) //pop >= units to level
        {
            colonyLevel++;
            levelInfo = info.GetLevelInfo(colonyLevel);

            var result = DropNewSpecialists(levelInfo.specialistsToDrop);
            if (result.Any(sp => sp.specialty == ESpecialist.Scientist))
            {
                var result2 = DropNewSpecialists(levelInfo.specialistsToDrop, result);
                specialists = new[] {result, result2};
            }
            else
            {
                specialists = new[] {result};
            }
            return true;
        }

        levelInfo = null;
        specialists = null;
        return false;
    }

    /// <summary>
    /// Grants the chosen specialists if the scenario allows specialists, skipping nulls and ones
    /// already owned, then adds the level's mechanics that the scenario allows. Uses the
    /// scenarioData parameter, not the field.
    /// </summary>
    public void ColonyRewardApply(ScenarioData scenarioData, ColonyInfo.Level levelInfo, List<ColonyInfo.Specialist> specialists)
    {
        if (scenarioData.IsMechanicAvailable(EColonyMechanics.Specialists))
        {
            foreach (var s in specialists)
            {
                if (s == null || colonySpecislists.Contains(s.specialty))
                    continue;
                
                colonySpecislists.Add(s.specialty);
            }
        }


        foreach (var mechanics in levelInfo.colonyMechanics)
        {
            if (!colonyMechanics.Contains(mechanics) && scenarioData.IsMechanicAvailable(mechanics))
                colonyMechanics.Add(mechanics);
        }    
    }

    public bool IsColonyMechanicsActive(EColonyMechanics mechanics)
    {
        return colonyMechanics.Contains(mechanics);
    }
    
    public bool IsColonySpecialistActive(ESpecialist specialist)
    {
        return colonySpecislists.Contains(specialist);
    }
    
    public ColonyInfo.Specialist GetSpecialistInfo(ESpecialist specialist)
    {
        return scenarioData.colonyInfo.GetSpecialist(specialist);
    }

    /// <summary>
    /// Draws count specialists for the current level, repeatably for a given seed and level. Owned
    /// and previously offered specialists are excluded. When none remain, the offered list is
    /// cleared and candidates become all unowned ones not already drawn in this call or in toSkip.
    /// The global random state is restored afterwards, and drawn ones are recorded as offered.
    /// </summary>
    private ColonyInfo.Specialist[] DropNewSpecialists(int count, ColonyInfo.Specialist[] toSkip = null)
    {
        var result = new List<ColonyInfo.Specialist>();

        // Nothing is drawn for a count of zero or less.
        if (count <= 0)
            return result.ToArray();

        var preStateRandom = Random.state;
        // The seed hash plus 111111 per level gives each level its own repeatable sequence.
        Random.InitState(header.seed.GetStableHashCode() + this.colonyLevel * 111111);

        var uniqSpecs = scenarioData.colonyInfo.GetSpecialists(this.colonyLevel).Where(s => !colonySpecislists.Contains(s.specialty)); // Без специалистов
        var availableSpecs = uniqSpecs.Where(s => !colonySkippedSpecialists.Contains(s.specialty) && (toSkip == null || !HelperTools.Contains(toSkip, s))).ToList(); // Без выпавших специалистов

        for (int i = 0; i < count; i++)
        {
            if (availableSpecs.Count == 0)
            {
                colonySkippedSpecialists.Clear();
                availableSpecs = uniqSpecs.Where(s => !result.Contains(s) && (toSkip == null || !HelperTools.Contains(toSkip, s))).ToList(); // Без выпавших сейчас
            }
            
            // Still empty after the reset: the draw stops early with fewer than count specialists.
            if (availableSpecs.Count == 0)
            {
                Debug.LogError($"Not enough free specialists to drop({count})");
                break;
            }
            
            result.Add(availableSpecs.GetRandom(true));
        }

        Random.state = preStateRandom;
        
        foreach (var sp in result)
        {
            colonySkippedSpecialists.Add(sp.specialty);
        }
        
        return result.ToArray();
    }

    public float SpecialistsHappinessBonus { get; private set; }

    /// <summary>
    /// Comedian adds its value1 when an active Restaurant exists, Musician when an active Park
    /// exists.
    /// </summary>
    private void RefreshSpecialistsHappinessBonus()
    {
        var delta = 0f;

        if (IsColonySpecialistActive(ESpecialist.Comedian) && HasActiveBuildingsNum(EBuildingType.Restaurant))
        {
            delta += GetSpecialistInfo(ESpecialist.Comedian).value1;
        }
        
        if (IsColonySpecialistActive(ESpecialist.Musician) && HasActiveBuildingsNum(EBuildingType.Park))
        {
            delta += GetSpecialistInfo(ESpecialist.Musician).value1;
        }

        SpecialistsHappinessBonus = delta;
    }

    /// <summary>
    /// Interest on positive money: value1 percent, rounded and capped at 3000. With 50000 credits
    /// and value1 2 that is 1000.
    /// </summary>
    public int GetBankerMoneyIncome()
    {
        if (IsColonySpecialistActive(ESpecialist.Banker))
        {
            var money = GetResourceValue(EResourceType.Money);
            if (money > 0)
            {
                return Mathf.Min(3000, Mathf.RoundToInt(money * scenarioData.colonyInfo.GetSpecialist(ESpecialist.Banker).value1 / 100f));
            }
        }
        return 0;
    }
    
    /// <summary>
    /// value1 credits per active public space plus value2 per free worker, each rounded separately.
    /// </summary>
    public int GetEntrepreneurMoneyIncome()
    {
        if (IsColonySpecialistActive(ESpecialist.Entrepreneur))
        {
            return Mathf.RoundToInt(GetActiveBuildingsNum(EBuildingType.PublicSpace) * scenarioData.colonyInfo.GetSpecialist(ESpecialist.Entrepreneur).value1) +
                   Mathf.RoundToInt(GetResourceValue(EResourceType.Workers) * scenarioData.colonyInfo.GetSpecialist(ESpecialist.Entrepreneur).value2);
        }
        return 0;
    }

    public void AddSpecialist(ESpecialist specialist)
    {
        colonySpecislists.Add(specialist);
    }
    
#endregion

#region Loan

    /// <summary>
    /// One Loan per template.
    /// </summary>
    private void InitLoans(ColonyInfo.Loan[] datas)
    {
        loans = new Loan[datas.Length];
        for (int i = 0; i < datas.Length; i++)
        {
            loans[i] = new Loan(datas[i]);
        }
    }

    public int LoansCount => loans.Length;
    public IEnumerable<Loan> Loans => loans;
    
    public Loan GetLoan(int index)
    {
        return loans[index];
    }

    /// <summary>
    /// Sum of the active loans' fixed instalments.
    /// </summary>
    public int LoansPaymentPerTurn => loans.Sum(l => l.Active ? l.GetAmountPerTurn(0) : 0);

    /// <summary>
    /// Deactivates every loan whose term has run out at the current turn.
    /// </summary>
    public void TryCloseLoans()
    {
        foreach (var loan in Loans)
        {
            loan.TryClose(header.turnNumber);
        }
    }

    /// <summary>
    /// Runtime state of one loan template: whether it is taken, when it was taken, and the body
    /// fixed at that moment.
    /// </summary>
    [Serializable]
    public class Loan
    {
        [UnityEngine.SerializeField]
        private ColonyInfo.Loan data;
        [UnityEngine.SerializeField]
        private bool active;
        [UnityEngine.SerializeField]
        private int activationTurn;
        [UnityEngine.SerializeField]
        private int activationBody;

        public int Turns => data.turns;
        public float Rate => data.rate;

        public Loan(ColonyInfo.Loan data)
        {
            this.data = data;
        }

        public bool Active => active;
        public int ActivationTurn => activationTurn;
        public int ActivationBody => activationBody;

        public bool IsAvailable(PlayData playData)
        {
            return !data.needSpecialist || playData.IsColonySpecialistActive(data.specialist);
        }

        /// <summary>
        /// Body offered now: bodyCoef per colonist, and at least bodyMin.
        /// </summary>
        public int GetBodyNow(int population)
        {
            return Mathf.Max(data.bodyMin, data.bodyCoef * population);
        }

        /// <summary>
        /// Takes the loan and fixes its body, so later population changes do not alter it.
        /// </summary>
        public void Activate(int turn, int population, out int body)
        {
            active = true;
            activationTurn = turn;
            activationBody = GetBodyNow(population);
            body = activationBody;
        }

        /// <summary>
        /// Instalment: the body grown by (1 + rate)^turns, spread evenly over turns. A body of 1000
        /// at rate 0.05 for 10 turns totals about 1628.9, so 163 per turn.
        /// </summary>
        public int GetAmountPerTurn(int population)
        {
            return Mathf.RoundToInt((active ? activationBody : GetBodyNow(population)) * Mathf.Pow(1 + data.rate, data.turns) / data.turns);
        }

        /// <summary>
        /// Total repayment with the same compounding, rounded once: 1629 in that example.
        /// </summary>
        public int GetAmounTotal(int population)
        {
            return Mathf.RoundToInt((active ? activationBody : GetBodyNow(population)) * Mathf.Pow(1 + data.rate, data.turns));
        }

        /// <summary>
        /// The remaining body falls linearly with elapsed turns and excludes interest: 4 turns into
        /// 10 leaves 600 of 1000.
        /// </summary>
        public int GetAmountLeft(int turn)
        {
            return Mathf.RoundToInt(activationBody * (1f - ((turn - activationTurn) / (float)data.turns)));
        }

        /// <summary>
        /// Turns remaining: a 10-turn loan taken on turn 5 has 3 left on turn 12.
        /// </summary>
        public int GetTurnsLeft(int turn)
        {
            return Turns - turn + ActivationTurn;
        }

        /// <summary>
        /// Closes once the full term has passed, on turn 15 for that loan.
        /// </summary>
        public void TryClose(int turn)
        {
            if (turn - activationTurn < data.turns) return;
            active = false;
        }

        /// <summary>
        /// Ends the loan regardless of its term.
        /// </summary>
        public void HardClose()
        {
            active = false;
        }
    }
    
#endregion

#region Party

    /// <summary>
    /// One Party per template.
    /// </summary>
    private void InitParties(ColonyInfo.Party[] datas)
    {
        parties = new Party[datas.Length];
        for (int i = 0; i < datas.Length; i++)
        {
            parties[i] = new Party(datas[i]);
        }
    }
    
    public int PartiesCount => parties.Length;
    public IEnumerable<Party> Parties => parties;

    public Party GetParty(int index)
    {
        return parties[index];
    }

    [Serializable]
    public class Party
    {
        [UnityEngine.SerializeField]
        private ColonyInfo.Party data;
        [UnityEngine.SerializeField]
        int activationTurn;

        /// <summary>
        /// int.MinValue marks a party that has never been taken.
        /// </summary>
        public Party(ColonyInfo.Party data)
        {
            this.data = data;
            activationTurn = int.MinValue;
        }

        public float DeltaHappiness =>  data.deltaHappiness;
        public int PricePerColonist =>  data.price;
        public int PriceTotal(PlayData playData) => data.price * playData.RealPopulation;
        public EBuildingType RequiredBuilding =>  data.requiredBuilding;
        public int ActivationTurn => activationTurn;

        public bool IsAvailable(PlayData playData)
        {
            return !data.needSpecialist || playData.IsColonySpecialistActive(data.specialist);
        }
        
        /// <summary>
        /// Ready again when never taken, or when restTurns have passed since it was.
        /// </summary>
        public bool IsReseted(PlayData playData)
        {
            return activationTurn < 0 || playData.header.turnNumber - activationTurn >= data.restTurns;
        }

        /// <summary>
        /// Needs an enabled building of the required type and enough money for every colonist; the
        /// out flags say which is missing.
        /// </summary>
        public bool IsActive(PlayData playData, out bool noBuildings, out bool noMoney)
        {
            noBuildings = !playData.HasBuilding(data.requiredBuilding, true);
            noMoney = playData.GetResourceValue(EResourceType.Money) < PriceTotal(playData);
            return !noBuildings && !noMoney;
        }

        /// <summary>
        /// Turns until the party is ready again, counted from the turn it was last taken.
        /// </summary>
        public int TurnToReset(PlayData playData)
        {
            return data.restTurns - (playData.header.turnNumber - activationTurn);
        }

        /// <summary>
        /// Takes the party: records the turn, adds happiness directly, pays the price for every
        /// colonist and counts it in progression under data.GetHashCode(). It does not check
        /// IsActive or IsReseted itself.
        /// </summary>
        public void TakeParty(PlayData playData)
        {
            activationTurn = playData.header.turnNumber;
            playData.happiness += data.deltaHappiness;
            playData.AddResource(EResourceType.Money, -PriceTotal(playData));

            playData.progressionOrganisedParties.AddTo(data.GetHashCode(), 1);
        }
    }
    
#endregion

    /// <summary>
    /// True once the section index has moved past the last section.
    /// </summary>
    public bool IsTutorialCompleted => tutorialSectionNumber >= scenarioData.smallObjectives.Length;

    /// <summary>
    /// Clears the counters that tutorial points test; the section index and the active flag are
    /// kept.
    /// </summary>
    public void TutorialResetValues()
    {
        tutorialTurnsCount = 0;
        tutorialTerraformationsCount = 0;
        tutorialTerraformsWithBuilding.Clear();
        tutorialBuyResources.Clear();
        tutorialAnomalyResearched.Clear();
    }

    /// <summary>
    /// Objective index clamped to the number of objectives, so after the last one it stays at the
    /// count; the setter stores the raw value.
    /// </summary>
    public int ProgressionCurrentObjectiveIndex
    {
        get => Mathf.Min(header.objectiveIndex, scenarioData.mainVictoryConditions.Length);
        set => header.objectiveIndex = value;
    }

    /// <summary>
    /// Request flag and location for the water dispenser achievement check, which
    /// CalculateSubOrderEnd runs once and then clears.
    /// </summary>
    public bool CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil { get; set; }
    public Location CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil_Location { get; set; }
}
