/*
 * Builds a layered tile map for a scenario: one terrain grid per depth, a matching solid-floor
 * mask, a base location, rooms, resource deposit sizes keyed by tile and depth, and anomalies, all
 * drawn from Unity's global random generator seeded from a string. GenerateMap picks one of three
 * pipelines by generator type. The Random and Smart pipelines scatter terrain over a flat surface
 * and carve caves underground. The reworked pipeline grows rooms from centers, links them, then
 * layers holes, walls, resources, edge terrain and solid floors in a fixed order. Helpers share
 * free-tile lists passed by ref and remove what they use, so call order decides which terrain wins
 * a tile, while GenerateHoles runs separately to produce the holes that GenerateMap consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace LevelGeneration
{
    /// <summary>
    /// Holds only static methods, with all state passed through parameters and Unity's global
    /// random state; a given seed reproduces the same map only while the number and order of random
    /// draws below stay unchanged, so reordering any call changes every later result.
    /// </summary>
    public class LevelGenerator
    {
        /// <summary>
        /// Seeds the generator, sets defaults for every out value, then dispatches on generator
        /// type. Only the reworked branch fills rooms and resourcesDensity; the Random branch
        /// leaves them empty and leaves baseLocation at the int.MaxValue sentinel, and the Smart
        /// branch overwrites baseLocation itself.
        /// </summary>
        public static ETerrainType[][,] GenerateMap(ScenarioData properties, string seed, Location[] holes, out bool[][,] mapFloorSolid, out Location baseLocation, out List<Room> rooms, out Dictionary<Vector3Int, int> resourcesDensity, out AnomalyData[] anomalies)
        {
            // int.MaxValue in x and y is the "no base chosen" sentinel; callers of the Random
            // pipeline receive it unchanged.
            baseLocation = new Location(int.MaxValue, int.MaxValue, 0);
            // Every later UnityEngine.Random call in the chosen pipeline continues from this
            // state, so the seed string fixes the whole map.
            UnityEngine.Random.InitState(seed.GetStableHashCode());
            rooms = new List<Room>();
            resourcesDensity = new Dictionary<Vector3Int, int>();
            if (properties.levelGeneratorData.generatorType == LevelGeneratorData.EGeneratorType.Random)
            {
                return GenerateRandomMap(properties, properties.mapAttributes, holes, out mapFloorSolid, out anomalies);
            }
            else if (properties.levelGeneratorData.generatorType == LevelGeneratorData.EGeneratorType.Smart)
            {
                return GenerateSmartMap(properties, properties.mapAttributes, holes, out mapFloorSolid, out baseLocation, out anomalies);
            }
            else
            {
                // Any generator type other than Random and Smart lands here; resourcesDensity is
                // passed by ref so deposits from every depth collect in the one dictionary created
                // above.
                return GenerateReworkedMap(properties, holes, out mapFloorSolid, out baseLocation, out rooms, ref resourcesDensity, out anomalies);
            }
        }

        /// <summary>
        /// Layer 0 comes from the flat surface scatter and each deeper layer from the cave carver;
        /// anomalies are placed afterwards over all layers with no rooms.
        /// </summary>
        private static ETerrainType[][,] GenerateRandomMap(ScenarioData scenarioData, EMapAttribute[] mapAttributes, Location[] holes, out bool[][,] mapFloorSolid, out AnomalyData[] anomalies)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            ETerrainType[][,] terrains = new ETerrainType[properties.MaxDepth][,];
            mapFloorSolid = new bool[properties.MaxDepth][,];
            // The surface scatter produces no solid-floor data, so layer 0 gets an all-false mask
            // of full map size.
            mapFloorSolid[0] = new bool[properties.Width, properties.Height];
            for (int i = 0; i < properties.MaxDepth; i++)
            {
                if (i == 0)
                {
                    terrains[i] = GenerateRandomMapSuface(scenarioData, mapAttributes);
                }
                else
                {
                    terrains[i] = GenerateRandomMapUnderground(properties, holes, i, out mapFloorSolid[i]);
                }
            }
            // Anomalies run last because their tile filter reads the finished terrain of each
            // layer.
            anomalies = GenerateAnomalies(terrains, scenarioData);
            return terrains;
        }

        /// <summary>
        /// Starts with every tile as Ground, places minerals, then water, then five randomly
        /// scattered types; each later pass only sees tiles the earlier passes left in
        /// availableLocations, so Mountain gets whatever remains after the other four.
        /// </summary>
        private static ETerrainType[,] GenerateRandomMapSuface(ScenarioData scenarioData, EMapAttribute[] mapAttributes)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            ETerrainType[,] terrains = new ETerrainType[properties.Width, properties.Height];
            List<Location> availableLocations = new List<Location>();
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    terrains[i, j] = ETerrainType.Ground;
                    availableLocations.Add(new Location(i, j, 0));
                }
            }
            // The water pool excludes the outer ring of tiles. If MaxLocation is (10,10), tiles
            // with x or y equal to 0 or 9 are dropped, leaving the 8 by 8 interior of 64 tiles.
            List<Location> availableLocationsForSpawns = new List<Location>(availableLocations);
            // Walking backwards keeps the remaining indices valid while entries are removed; each
            // location appears once, so Remove deletes exactly the visited one.
            for (int i = availableLocationsForSpawns.Count - 1; i >= 0; i--)
            {
                Location location = availableLocationsForSpawns[i];
                if (location.x == 0 || location.y == 0
                    || location.x == properties.MaxLocation.x - 1 || location.y == properties.MaxLocation.y - 1)
                {
                    availableLocationsForSpawns.Remove(location);
                }
            }
            // Passed as the mineral pool, so minerals may sit on the border ring while water,
            // drawn from availableLocationsForSpawns, may not.
            List<Location> sharedAvailableLocations = new List<Location>(availableLocations);
            {
                // Mineral tiles are removed from the general pool so the random scatter below
                // cannot overwrite them.
                foreach (Location location in SmartGenerateMineralTiles(properties, properties.GetTerrainNumber(ETerrainType.Mineral, 0), ref terrains, ref availableLocationsForSpawns, ref sharedAvailableLocations))
                {
                    availableLocations.Remove(location);
                }
            }
            {
                // By now the mineral pass has already stripped tiles next to each mineral from the
                // water pool, so water does not border a mineral.
                foreach (Location location in SmartGenerateWaterTiles(properties, mapAttributes, ref terrains, ref availableLocationsForSpawns))
                {
                    availableLocations.Remove(location);
                }
            }
            // These five passes share one shrinking pool; if it runs dry, the later types simply
            // get fewer tiles.
            RandomlyGenerateTiles(ETerrainType.Geothermal, properties, ref availableLocations, ref terrains);
            RandomlyGenerateTiles(ETerrainType.Wasteland, properties, ref availableLocations, ref terrains);
            RandomlyGenerateTiles(ETerrainType.Sand, properties, ref availableLocations, ref terrains);
            RandomlyGenerateTiles(ETerrainType.Canyon, properties, ref availableLocations, ref terrains);
            RandomlyGenerateTiles(ETerrainType.Mountain, properties, ref availableLocations, ref terrains);
            return terrains;
        }

        /// <summary>
        /// Carves caves out of a WallSolid layer. It picks centers, starting with holes on this or
        /// the layer above, links each center to its nearest neighbor with a straight corridor,
        /// grows a random blob around every center, then turns the opened tiles into water,
        /// minerals, geothermal, stalactites, canyons, walls and floor. Tiles never opened stay
        /// WallSolid. The floor mask is random and independent of the caves.
        /// </summary>
        private static ETerrainType[,] GenerateRandomMapUnderground(LevelGeneratorData properties, Location[] holes, int depth, out bool[,] mapFloorSolid)
        {
            // Integer division: a 48 by 48 map gives 2304 / 72 = 32 caves, and any map under 72
            // tiles gives none.
            int cavesCount = (properties.Width * properties.Height) / 72;
            int caveSize = 40;
            // Fraction of the map the caves could open, used to scale surface counts. With 32
            // caves of 40 steps on 2304 tiles it is 1280 / 2304, about 0.556, so a Water count of
            // 18 yields 10 underground water tiles.
            float diggingModifier = ((float)cavesCount * caveSize) / ((properties.Width * properties.Height));

            Location mapSize = new Location(properties.Width, properties.Height, 0);

            ETerrainType[,] terrains = HelperTools.NewArrayWithInitValue(ETerrainType.WallSolid, mapSize.x, mapSize.y);

            // Holes leading down from this layer and holes arriving from the layer above both
            // become cave centers; z is flattened to 0 so they compare equal to the generated
            // locations.
            List<Location> holesCenters = holes
                .Where(h => h.z == depth || h.z == depth - 1)
                .Select(h => new Location(h.x, h.y, 0))
                .ToList();

            // Hole centers come first, so corridor linking and carving treat them like any other
            // center.
            List<Location> openCenters = new List<Location>(holesCenters);
            // Random centers are added until cavesCount is reached, with duplicates rejected and
            // at most 10000 attempts. If holes already meet or exceed cavesCount, no random
            // centers are added; centers past index cavesCount - 1 are not linked below but are
            // still carved.
            for (int i = 10000; openCenters.Count < cavesCount && i > 0; i--)
            {
                Location loc = new Location(UnityEngine.Random.Range(0, properties.Width), UnityEngine.Random.Range(0, properties.Height), 0);
                if (!openCenters.Contains(loc))
                {
                    openCenters.Add(loc);
                }
            }

            HashSet<Vector2Int> openLines = new HashSet<Vector2Int>();
            // For each of the first cavesCount centers, finds the closest other center by
            // MagnitudeXY; ties keep the lower index because only a strictly smaller distance
            // replaces the current best.
            for (int i = 0; i < cavesCount; i++)
            {
                int closestCave = 0;
                float dist = float.MaxValue;
                for (int j = 0; j < cavesCount; j++)
                {
                    if (j != i)
                    {
                        float newDist = (openCenters[i] - openCenters[j]).MagnitudeXY;
                        if (newDist < dist)
                        {
                            dist = newDist;
                            closestCave = j;
                        }
                    }
                }
                // Stores each pair with the smaller x first, ties broken by y. Two centers that
                // pick each other then produce the same Vector2Int, the HashSet keeps one
                // corridor, and the rasterizer below can always walk x upward.
                if ((openCenters[i].x < openCenters[closestCave].x) ||
                    (openCenters[i].x == openCenters[closestCave].x
                    && openCenters[i].y < openCenters[closestCave].y))
                {
                    openLines.Add(new Vector2Int(i, closestCave));
                }
                else
                {
                    openLines.Add(new Vector2Int(closestCave, i));
                }
            }

            List<Location> openLocations = new List<Location>();

            // Rasterizes each corridor column by column. In every column it fills the vertical run
            // from the previous column's y to this column's y, so consecutive tiles share an edge
            // and the corridor stays 4-connected.
            foreach (Vector2Int line in openLines)
            {
                Location openCenter1 = openCenters[line.x];
                Location openCenter2 = openCenters[line.y];
                Location dist = openCenter2 - openCenter1;
                // When both ends share x the division by zero gives an infinite or NaN float, but
                // that value is not used because nextY takes openCenter2.y directly when dist.x is
                // zero.
                float slope = (float)Mathf.Abs(dist.y) / dist.x;
                int prevY = openCenter1.y;
                int yDirection = openCenter2.y > openCenter1.y ? 1 : -1;
                // Trace from (0,0) to (2,3): slope 1.5. At x=0 nextY is 0 and y=0 opens. At x=1
                // nextY is floor(1.5)=1 and y=0..1 open. At x=2 nextY is 3 and y=1..3 open.
                for (int x = openCenter1.x; x <= openCenter2.x; x++)
                {
                    int nextY = dist.x == 0 ? openCenter2.y : openCenter1.y + yDirection * Mathf.FloorToInt((x - openCenter1.x) * slope);
                    int y = prevY;
                    while (yDirection > 0 ? y <= nextY : y >= nextY)
                    {
                        // List.Contains is a linear scan, so building openLocations grows
                        // quadratically with corridor length, but it keeps each tile listed once.
                        if (!openLocations.Contains(new Location(x, y, 0)))
                        {
                            openLocations.Add(new Location(x, y, 0));
                        }
                        y += yDirection;
                    }
                    prevY = nextY;
                }
            }

            // Each center grows its own blob with a fresh mask, so blobs of different centers can
            // overlap; duplicates are filtered when merging into openLocations.
            foreach (Location center in openCenters)
            {
                bool[,] caveMask = new bool[properties.Width, properties.Height];
                caveMask[center.x, center.y] = true;
                List<Location> caveLocations = new() { center };
                List<Location> removedLocations = new List<Location>();
                // Runs exactly caveSize steps whether or not a step adds a tile, so a blob has at
                // most caveSize + 1 tiles.
                for (int j = caveSize; j > 0; j--)
                {
                    // Picks a random frontier tile and drops its cross neighbors already in this
                    // cave; the decrement after RemoveAt re-checks the element that shifted into
                    // the freed index.
                    Location loc = caveLocations[UnityEngine.Random.Range(0, caveLocations.Count)];

                    List<Location> neighbors = loc.GetCrossNeighbors(mapSize);

                    for (int i = 0; i < neighbors.Count; i++)
                    {
                        if (caveMask[neighbors[i].x, neighbors[i].y])
                        {
                            neighbors.RemoveAt(i);
                            i--;
                        }
                    }

                    if (neighbors.Count > 0)
                    {
                        int it = neighbors.Count == 1 ? 0 : UnityEngine.Random.Range(0, neighbors.Count);
                        caveMask[neighbors[it].x, neighbors[it].y] = true;
                        caveLocations.Add(neighbors[it]);
                    }
                    // The count is taken before the chosen neighbor is marked, so a tile with one
                    // or zero free neighbors has none left after this step and is retired from the
                    // frontier, while still counting as opened.
                    if (neighbors.Count <= 1)
                    {
                        caveLocations.Remove(loc);
                        removedLocations.Add(loc);
                    }
                }
                // Active frontier tiles and retired tiles together are every tile this blob
                // reached.
                for (int i = 0; i < caveLocations.Count; i++)
                {
                    if (!openLocations.Contains(caveLocations[i]))
                    {
                        openLocations.Add(caveLocations[i]);
                    }
                }
                for (int i = 0; i < removedLocations.Count; i++)
                {
                    if (!openLocations.Contains(removedLocations[i]))
                    {
                        openLocations.Add(removedLocations[i]);
                    }
                }
            }

            // Solid Floor
            mapFloorSolid = new bool[mapSize.x, mapSize.y];
            // Each tile independently has a 20% chance of a solid floor, regardless of whether a
            // cave opened it.
            for (int i = 0; i < mapSize.x; i++)
            {
                for (int j = 0; j < mapSize.y; j++)
                {
                    mapFloorSolid[i, j] = UnityEngine.Random.value < 0.2f;
                }
            }

            #region holes

            // The local functions below share openLocations, holesCenters and terrains with the
            // enclosing method; each one takes tiles out of openLocations, so every terrain type
            // gets tiles no other type has taken.
            List<Location> AddRandomHoles()
            {
                List<Location> newOpenLocation = new List<Location>();
                // Each hole center and its cross neighbors become Floor and leave the open pool,
                // even if carving never reached them. A neighbor shared by two holes is added
                // twice, which only writes Floor twice.
                for (int i = 0; i < holesCenters.Count; i++)
                {
                    newOpenLocation.Add(holesCenters[i]);
                    openLocations.Remove(holesCenters[i]);
                    foreach (Location neighbor in holesCenters[i].GetCrossNeighbors(mapSize))
                    {
                        if (!holesCenters.Contains(neighbor))
                        {
                            newOpenLocation.Add(neighbor);
                            openLocations.Remove(neighbor);
                        }
                    }
                }
                return newOpenLocation;
            }

            // The count is a float and the loop runs while i < count, so 2.3 yields three tiles (i
            // = 0, 1, 2); it stops early when the pool is empty.
            List<Location> AddRandomLocations(float count)
            {
                List<Location> newLocations = new List<Location>();
                for (int i = 0; i < count; i++)
                {
                    if (openLocations.Count == 0)
                    {
                        break;
                    }
                    int index = UnityEngine.Random.Range(0, openLocations.Count);
                    newLocations.Add(openLocations[index]);
                    openLocations.RemoveAt(index);
                }
                return newLocations;
            }

            List<Location> AddRandomLocationsWithMask(float count, bool maskPositive, bool[,] mask)
            {
                List<Location> newLocations = new List<Location>();
                // Candidates are the open tiles whose mask value equals maskPositive, taken once
                // up front; picked tiles leave both this snapshot and openLocations.
                List<Location> maskLocations = openLocations.Where(o => mask[o.x, o.y] == maskPositive).ToList();
                for (int i = 0; i < count; i++)
                {
                    if (openLocations.Count == 0)
                    {
                        break;
                    }
                    int index = UnityEngine.Random.Range(0, maskLocations.Count);
                    newLocations.Add(maskLocations[index]);
                    openLocations.Remove(maskLocations[index]);
                    maskLocations.RemoveAt(index);
                }
                return newLocations;
            }

            // Writes the terrain without touching any pool; the callers supply lists already
            // removed from openLocations.
            void AddToTerrainMap(ETerrainType type, List<Location> locations)
            {
                for (int i = 0; i < locations.Count; i++)
                {
                    terrains[locations[i].x, locations[i].y] = type;
                }
            }

            #endregion holes

            // Holes go first so the tiles at and around each passage stay Floor and cannot be
            // given to water, minerals or walls.
            List<Location> holeAndNeighborsLocations = AddRandomHoles();

            AddToTerrainMap(ETerrainType.Floor, holeAndNeighborsLocations);

            // Ice draws the same scaled count as Water, and Silicon and RareMetal each draw the
            // scaled Mineral count.
            AddToTerrainMap(ETerrainType.Water, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Water, 0) * diggingModifier));
            AddToTerrainMap(ETerrainType.Ice, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Water, 0) * diggingModifier));

            AddToTerrainMap(ETerrainType.Mineral, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Mineral, 0) * diggingModifier));
            AddToTerrainMap(ETerrainType.Silicon, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Mineral, 0) * diggingModifier));
            AddToTerrainMap(ETerrainType.RareMetal, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Mineral, 0) * diggingModifier));

            // Geothermal uses its configured count directly, without diggingModifier.
            AddToTerrainMap(ETerrainType.Geothermal, AddRandomLocations(properties.GetTerrainNumber(ETerrainType.Geothermal, 0)));

            // These three take shares of what is open at the time of each call. With 100 open
            // tiles: 10 Stalactite, then 90 × 0.2 = 18 Canyon from tiles whose floor mask is
            // false, then 72 × 0.4 = 28.8, which the loop rounds up to 29 Wall, leaving 43 tiles
            // for Floor.
            AddToTerrainMap(ETerrainType.Stalactite, AddRandomLocations(openLocations.Count * 0.1f));
            AddToTerrainMap(ETerrainType.Canyon, AddRandomLocationsWithMask(openLocations.Count * 0.2f, false, mapFloorSolid));
            AddToTerrainMap(ETerrainType.Wall, AddRandomLocations(openLocations.Count * 0.4f));

            // Floor should go over anomalies
            AddToTerrainMap(ETerrainType.Floor, openLocations);
            return terrains;
        }

        /// <summary>
        /// Same layering as the Random pipeline, except the surface comes from the safe-area
        /// generator, which also chooses the base location.
        /// </summary>
        private static ETerrainType[][,] GenerateSmartMap(ScenarioData scenarioData, EMapAttribute[] mapAttributes, Location[] holes, out bool[][,] mapFloorSolid, out Location baseLocation, out AnomalyData[] anomalies)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            // Assigned up front because the out parameter must be set even when MaxDepth is zero
            // and the loop below never runs.
            baseLocation = new Location(int.MaxValue, int.MaxValue, 0);
            ETerrainType[][,] terrains = new ETerrainType[properties.MaxDepth][,];
            mapFloorSolid = new bool[properties.MaxDepth][,];
            mapFloorSolid[0] = new bool[properties.Width, properties.Height];
            for (int i = 0; i < properties.MaxDepth; i++)
            {
                if (i == 0)
                {
                    terrains[i] = GenerateSmartMapSurface(properties, mapAttributes, out baseLocation);
                }
                else
                {
                    terrains[i] = GenerateRandomMapUnderground(properties, holes, i, out mapFloorSolid[i]);
                }
            }
            anomalies = GenerateAnomalies(terrains, scenarioData);
            return terrains;
        }

        /// <summary>
        /// Picks safe-area centers away from the edges and spaced apart, and reserves every tile
        /// within SafeAreaRadius of them. Canyon and Mountain are grown outside the reserves, then
        /// one mineral may go inside a reserve, water goes outside, and Geothermal, Wasteland and
        /// Sand follow. The base is drawn from reserved tiles that no mineral took.
        /// </summary>
        private static ETerrainType[,] GenerateSmartMapSurface(LevelGeneratorData properties, EMapAttribute[] mapAttributes, out Location baseLocation)
        {
            ETerrainType[,] terrains = new ETerrainType[properties.Width, properties.Height];
            List<Location> availableLocations = new List<Location>();
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    terrains[i, j] = ETerrainType.Ground;
                    availableLocations.Add(new Location(i, j, 0));
                }
            }
            List<Location> safeAreaLocations = new List<Location>();
            List<Location> availableLocationsForSpawns = new List<Location>();
            foreach (Location loc in availableLocations)
            {
                // Only tiles at least SafeAreaRadius from every edge can be centers. With
                // SafeAreaRadius 3 and MaxLocation.x 20, x ranges over 3..16.
                if (loc.x >= properties.SafeAreaRadius && loc.x <= properties.MaxLocation.x - properties.SafeAreaRadius - 1
                    && loc.y >= properties.SafeAreaRadius && loc.y <= properties.MaxLocation.y - properties.SafeAreaRadius - 1)
                {
                    availableLocationsForSpawns.Add(loc);
                }
            }
            // After each pick, every tile within SafeAreaRadius + 7 of the chosen center leaves
            // the candidate list, so later centers cannot land inside that radius. Running out of
            // candidates logs a warning and stops early.
            for (int i = 0; i < properties.GetSafeAreasNumber(); i++)
            {
                if (availableLocationsForSpawns.Count == 0)
                {
                    Debug.LogWarning($"NOT ENOUGH SPACE FOR SAFE LOCATIONS: {i} = {properties.GetSafeAreasNumber()}");
                    break;
                }
                Location selected = availableLocationsForSpawns[UnityEngine.Random.Range(0, availableLocationsForSpawns.Count)];
                safeAreaLocations.Add(selected);
                foreach (Location loc in selected.GetLocationsInRadius(properties.SafeAreaRadius + 7, properties.MaxLocation))
                {
                    availableLocationsForSpawns.Remove(loc);
                }
            }
            // The list is reused: from here on it holds the reserved tiles around the chosen
            // centers rather than center candidates.
            availableLocationsForSpawns.Clear();
            foreach (Location safeLoc in safeAreaLocations)
            {
                List<Location> neighbors = safeLoc.GetLocationsInRadius(properties.SafeAreaRadius, properties.MaxLocation);
                availableLocationsForSpawns.AddRange(neighbors);
            }
            // Reserves can overlap, and Distinct keeps each tile once before those tiles are
            // removed from the general pool.
            availableLocationsForSpawns = availableLocationsForSpawns.Distinct().ToList();
            foreach (Location loc in availableLocationsForSpawns)
            {
                availableLocations.Remove(loc);
            }
            // Canyon has no avoid list; Mountain rejects candidates next to Canyon, so the two are
            // grown in this order.
            SmartGenerateTiles(ETerrainType.Canyon, null, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Mountain, new List<ETerrainType>() { ETerrainType.Canyon }, properties, ref availableLocations, ref terrains);
            // The water pool is built after the ridges are placed and excludes the border ring, as
            // in the random surface.
            List<Location> availableLocationsForSpawns1 = new List<Location>(availableLocations);
            for (int i = availableLocationsForSpawns1.Count - 1; i >= 0; i--)
            {
                Location location = availableLocationsForSpawns1[i];
                if (location.x == 0 || location.y == 0
                    || location.x == properties.MaxLocation.x - 1 || location.y == properties.MaxLocation.y - 1)
                {
                    availableLocationsForSpawns1.Remove(location);
                }
            }
            List<Location> sharedAvailableLocations = new List<Location>(availableLocations);
            {
                // This overload places at most one mineral inside a reserve (numberOfFreeLocations
                // is 1) and the rest of the Mineral count outside; every placed tile then leaves
                // the reserve list so the base is not put on a mineral.
                foreach (Location location in SmartGenerateMineralTiles(properties, 1, ref terrains, ref availableLocationsForSpawns1, ref sharedAvailableLocations, ref availableLocationsForSpawns))
                {
                    availableLocationsForSpawns.Remove(location);
                    availableLocations.Remove(location);
                }
            }
            {
                foreach (Location location in SmartGenerateWaterTiles(properties, mapAttributes, ref terrains, ref availableLocationsForSpawns1))
                {
                    availableLocations.Remove(location);
                }
            }
            // Geothermal is scattered freely, while Wasteland and Sand avoid tiles whose cross
            // neighbors are Water or Ice.
            RandomlyGenerateTiles(ETerrainType.Geothermal, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Wasteland, new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice }, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Sand, new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice }, properties, ref availableLocations, ref terrains);
            // The base is a random reserved tile still free; with none left the sentinel stays and
            // an error is logged.
            if (availableLocationsForSpawns.Count > 0)
            {
                baseLocation = availableLocationsForSpawns[UnityEngine.Random.Range(0, availableLocationsForSpawns.Count)];
            }
            else
            {
                baseLocation = new Location(int.MaxValue, int.MaxValue, 0);
                Debug.LogError("Can't find free location for Base");
            }
            return terrains;
        }

        /// <summary>
        /// Runs the same safe-area, ridge, mineral and water steps as the surface version on a
        /// fresh Ground grid, but chooses no base and returns only the terrain.
        /// </summary>
        private static ETerrainType[,] GenerateSmartMapUnderground(LevelGeneratorData properties, EMapAttribute[] mapAttributes, int depth)
        {
            ETerrainType[,] terrains = new ETerrainType[properties.Width, properties.Height];
            List<Location> availableLocations = new List<Location>();
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    terrains[i, j] = ETerrainType.Ground;
                    availableLocations.Add(new Location(i, j, 0));
                }
            }
            List<Location> safeAreaLocations = new List<Location>();
            List<Location> availableLocationsForSpawns = new List<Location>();
            foreach (Location loc in availableLocations)
            {
                if (loc.x >= properties.SafeAreaRadius && loc.x <= properties.MaxLocation.x - properties.SafeAreaRadius - 1
                    && loc.y >= properties.SafeAreaRadius && loc.y <= properties.MaxLocation.y - properties.SafeAreaRadius - 1)
                {
                    availableLocationsForSpawns.Add(loc);
                }
            }
            for (int i = 0; i < properties.GetSafeAreasNumber(); i++)
            {
                if (availableLocationsForSpawns.Count == 0)
                {
                    Debug.LogWarning($"NOT ENOUGH SPACE FOR SAFE LOCATIONS: {i} = {properties.GetSafeAreasNumber()}");
                    break;
                }
                Location selected = availableLocationsForSpawns[UnityEngine.Random.Range(0, availableLocationsForSpawns.Count)];
                safeAreaLocations.Add(selected);
                foreach (Location loc in selected.GetLocationsInRadius(properties.SafeAreaRadius + 7, properties.MaxLocation))
                {
                    availableLocationsForSpawns.Remove(loc);
                }
            }
            availableLocationsForSpawns.Clear();
            foreach (Location safeLoc in safeAreaLocations)
            {
                List<Location> neighbors = safeLoc.GetLocationsInRadius(properties.SafeAreaRadius, properties.MaxLocation);
                availableLocationsForSpawns.AddRange(neighbors);
            }
            availableLocationsForSpawns = availableLocationsForSpawns.Distinct().ToList();
            foreach (Location loc in availableLocationsForSpawns)
            {
                availableLocations.Remove(loc);
            }
            SmartGenerateTiles(ETerrainType.Canyon, null, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Mountain, new List<ETerrainType>() { ETerrainType.Canyon }, properties, ref availableLocations, ref terrains);
            List<Location> availableLocationsForSpawns1 = new List<Location>(availableLocations);
            for (int i = availableLocationsForSpawns1.Count - 1; i >= 0; i--)
            {
                Location location = availableLocationsForSpawns1[i];
                if (location.x == 0 || location.y == 0
                    || location.x == properties.MaxLocation.x - 1 || location.y == properties.MaxLocation.y - 1)
                {
                    availableLocationsForSpawns1.Remove(location);
                }
            }
            List<Location> sharedAvailableLocations = new List<Location>(availableLocations);
            {
                foreach (Location location in SmartGenerateMineralTiles(properties, 1, ref terrains, ref availableLocationsForSpawns1, ref sharedAvailableLocations, ref availableLocationsForSpawns))
                {
                    availableLocationsForSpawns.Remove(location);
                    availableLocations.Remove(location);
                }
            }
            {
                foreach (Location location in SmartGenerateWaterTiles(properties, mapAttributes, ref terrains, ref availableLocationsForSpawns1))
                {
                    availableLocations.Remove(location);
                }
            }
            RandomlyGenerateTiles(ETerrainType.Geothermal, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Wasteland, new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice }, properties, ref availableLocations, ref terrains);
            SmartGenerateTiles(ETerrainType.Sand, new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice }, properties, ref availableLocations, ref terrains);
            return terrains;
        }

        /// <summary>
        /// Places up to numberOfFreeLocations minerals on random tiles of safeAreaLocations, then
        /// hands the rest of the layer-0 Mineral count to the five-argument overload. With a
        /// Mineral count of 5 and one reserve mineral placed, four more are drawn from
        /// freeMetalLocations. Picked reserve tiles stay in safeAreaLocations; the caller removes
        /// them from the returned list.
        /// </summary>
        private static List<Location> SmartGenerateMineralTiles(LevelGeneratorData properties, int numberOfFreeLocations, ref ETerrainType[,] terrains,
            ref List<Location> freeWaterLocations, ref List<Location> freeMetalLocations, ref List<Location> safeAreaLocations)
        {
            List<Location> generatedSafeAreaLocations = new List<Location>();
            int generatedFreeLocations = 0;
            int metalsLeft = properties.GetTerrainNumber(ETerrainType.Mineral, 0);
            for (int i = 0; i < numberOfFreeLocations; i++)
            {
                // metalsLeft holds the configured Mineral count; when that count is zero nothing
                // is placed here or in the overload.
                if (metalsLeft == 0)
                {
                    break;
                }
                if (safeAreaLocations.Count > 0)
                {
                    Location loc1 = safeAreaLocations[UnityEngine.Random.Range(0, safeAreaLocations.Count)];
                    for (int j = 0; j < terrains.GetLength(0); j++)
                    {
                        for (int k = 0; k < terrains.GetLength(1); k++)
                        {
                            Location loc2 = new Location(j, k, 0);
                            // The comparison is squared, so MinMineralSquareRadius 9 clears metal
                            // candidates closer than distance 3, keeping outside minerals away
                            // from this one.
                            if ((loc2 - loc1).SqrMagnitudeXY < properties.MinMineralSquareRadius)
                            {
                                freeMetalLocations.Remove(loc2);
                            }
                        }
                    }
                    // The mineral tile and its neighbors leave the water pool so water does not
                    // touch it.
                    freeWaterLocations.Remove(loc1);
                    foreach (Location loc2 in loc1.GetNeighborsXY(properties.MaxLocation))
                    {
                        freeWaterLocations.Remove(loc2);
                    }
                    terrains[loc1.x, loc1.y] = ETerrainType.Mineral;
                    generatedSafeAreaLocations.Add(loc1);
                    generatedFreeLocations++;
                }
            }
            // If no reserve tile existed, generatedFreeLocations is 0 and the overload receives
            // the full Mineral count.
            generatedSafeAreaLocations.AddRange(SmartGenerateMineralTiles(properties, properties.GetTerrainNumber(ETerrainType.Mineral, 0) - generatedFreeLocations, ref terrains, ref freeWaterLocations, ref freeMetalLocations));
            return generatedSafeAreaLocations;
        }

        /// <summary>
        /// For each mineral, draws a tile from freeMetalLocations and retries up to 8 times,
        /// looking for one with exactly three cross neighbors that are Canyon or Mountain, a pocket
        /// in the ridges. The tile is then written as Mineral, nearby metal candidates are cleared,
        /// and the tile and its neighbors leave the water pool. Stops early when the metal pool is
        /// empty.
        /// </summary>
        private static List<Location> SmartGenerateMineralTiles(LevelGeneratorData properties, int numberOfMinerals, ref ETerrainType[,] terrains,
            ref List<Location> freeWaterLocations, ref List<Location> freeMetalLocations)
        {
            // Generate minerals
            List<Location> mineralLocations = new List<Location>();
            for (int i = 0; i < numberOfMinerals; i++)
            {
                if (freeMetalLocations.Count <= 0)
                {
                    break;
                }
                Location mineralLoc = freeMetalLocations[UnityEngine.Random.Range(0, freeMetalLocations.Count)];
                // Each failed check redraws before the next trial, so after eight failures the
                // ninth draw is used without being checked.
                for (int trial = 0; trial < 8; trial++)
                {
                    int sharedNeighbors = 0;
                    foreach (Location neighbor in mineralLoc.GetCrossNeighbors(properties.MaxLocation))
                    {
                        if (terrains[neighbor.x, neighbor.y] == ETerrainType.Canyon || terrains[neighbor.x, neighbor.y] == ETerrainType.Mountain)
                        {
                            sharedNeighbors++;
                        }
                    }
                    if (sharedNeighbors == 3)
                    {
                        break;
                    }
                    mineralLoc = freeMetalLocations[UnityEngine.Random.Range(0, freeMetalLocations.Count)];
                }
                // Scans the whole grid per mineral. The chosen tile leaves the pool only because
                // its own squared distance 0 is below the radius, so a radius of 0 would leave it
                // available for another draw.
                for (int j = 0; j < terrains.GetLength(0); j++)
                {
                    for (int k = 0; k < terrains.GetLength(1); k++)
                    {
                        Location loc2 = new Location(j, k, 0);
                        if ((loc2 - mineralLoc).SqrMagnitudeXY < properties.MinMineralSquareRadius)
                        {
                            freeMetalLocations.Remove(loc2);
                        }
                    }
                }
                freeWaterLocations.Remove(mineralLoc);
                foreach (Location loc in mineralLoc.GetNeighborsXY(properties.MaxLocation))
                {
                    freeWaterLocations.Remove(loc);
                }
                terrains[mineralLoc.x, mineralLoc.y] = ETerrainType.Mineral;
                mineralLocations.Add(mineralLoc);
            }
            return mineralLocations;
        }

        /// <summary>
        /// Places the layer-0 Water count. The first half, by integer division, becomes Ice; the
        /// rest is Water, or Ice when the map has FrozenWater. A count of 5 gives 2 Ice then 3
        /// Water. Each tile retries up to 4 times to avoid Canyon cross neighbors and clears the
        /// pool within MinWaterSquareRadius.
        /// </summary>
        private static List<Location> SmartGenerateWaterTiles(LevelGeneratorData properties, EMapAttribute[] mapAttributes, ref ETerrainType[,] terrains,
            ref List<Location> freeWaterLocations)
        {
            List<Location> waterLocations = new List<Location>();
            int frozenNumber = properties.GetTerrainNumber(ETerrainType.Water, 0) / 2;
            // GetTerrainNumber is called again on every loop test; the loop also stops once the
            // pool is empty.
            for (int i = 0; i < properties.GetTerrainNumber(ETerrainType.Water, 0); i++)
            {
                if (freeWaterLocations.Count <= 0)
                {
                    break;
                }
                Location waterLoc = freeWaterLocations[UnityEngine.Random.Range(0, freeWaterLocations.Count)];
                // As with minerals, a tile redrawn after the last failed trial is used unchecked.
                for (int trial = 0; trial < 4; trial++)
                {
                    bool invalidNeighbors = false;
                    foreach (Location neighbor in waterLoc.GetCrossNeighbors(properties.MaxLocation))
                    {
                        if (terrains[neighbor.x, neighbor.y] == ETerrainType.Canyon)
                        {
                            invalidNeighbors = true;
                            break;
                        }
                    }
                    if (!invalidNeighbors)
                    {
                        break;
                    }
                    waterLoc = freeWaterLocations[UnityEngine.Random.Range(0, freeWaterLocations.Count)];
                }
                for (int j = 0; j < terrains.GetLength(0); j++)
                {
                    for (int k = 0; k < terrains.GetLength(1); k++)
                    {
                        Location loc2 = new Location(j, k, 0);
                        if ((loc2 - waterLoc).SqrMagnitudeXY < properties.MinWaterSquareRadius)
                        {
                            freeWaterLocations.Remove(loc2);
                        }
                    }
                }
                if (frozenNumber > 0)
                {
                    frozenNumber--;
                    terrains[waterLoc.x, waterLoc.y] = ETerrainType.Ice;
                }
                else
                {
                    terrains[waterLoc.x, waterLoc.y] = mapAttributes.Contains(EMapAttribute.FrozenWater) ? ETerrainType.Ice : ETerrainType.Water;
                }
                // Removing the chosen tile explicitly keeps it out of later draws even when
                // MinWaterSquareRadius is 0 and the radius scan removed nothing.
                freeWaterLocations.Remove(waterLoc);
                waterLocations.Add(waterLoc);
            }
            return waterLocations;
        }

        /// <summary>
        /// Writes the configured count of one type onto random free tiles, taking each used tile
        /// out of the shared list; once the list is empty the remaining iterations do nothing.
        /// </summary>
        private static void RandomlyGenerateTiles(ETerrainType terrainType, LevelGeneratorData mapProperties,
            ref List<Location> freeLocations, ref ETerrainType[,] terrains)
        {
            for (int i = 0; i < mapProperties.GetTerrainNumber(terrainType); i++)
            {
                if (freeLocations.Count > 0)
                {
                    Location loc = freeLocations[UnityEngine.Random.Range(0, freeLocations.Count)];
                    terrains[loc.x, loc.y] = terrainType;
                    freeLocations.Remove(loc);
                }
            }
        }

        /// <summary>
        /// spawnedLocations is local to one call, so clustering only considers tiles of the same
        /// type placed by this call.
        /// </summary>
        private static void SmartGenerateTiles(ETerrainType terrainType, List<ETerrainType> avoidTerrainTypes,
            LevelGeneratorData mapProperties, ref List<Location> freeLocations, ref ETerrainType[,] terrains)
        {
            List<Location> spawnedLocations = new List<Location>();
            for (int i = 0; i < mapProperties.GetTerrainNumber(terrainType); i++)
            {
                SmartGenerateTile(terrainType, avoidTerrainTypes, mapProperties, ref freeLocations, ref terrains, ref spawnedLocations);
            }
        }

        /// <summary>
        /// Draws a free tile and retries to meet a clustering rule based on how many cross
        /// neighbors were already placed by this call: Sand needs at least one (3 tries), Wasteland
        /// at most one, others exactly one (8 tries). Any cross neighbor in avoidTerrainTypes
        /// rejects the tile. If no try qualifies, the last draw is used anyway.
        /// </summary>
        private static void SmartGenerateTile(ETerrainType terrainType, List<ETerrainType> avoidTerrainTypes,
            LevelGeneratorData mapProperties, ref List<Location> freeLocations, ref ETerrainType[,] terrains, ref List<Location> spawnedLocations)
        {
            if (freeLocations.Count == 0)
            {
                return;
            }
            Location loc = freeLocations[UnityEngine.Random.Range(0, freeLocations.Count)];
            int tries = terrainType == ETerrainType.Sand ? 3 : 8;
            for (int i = 0; i < tries; i++)
            {
                int sharedNeighbors = 0;
                bool hasInvalidNeighbors = false;
                // The neighbor scan stops at the first avoided terrain, leaving sharedNeighbors
                // partial, but such a tile is rejected regardless.
                foreach (Location neighbor in loc.GetCrossNeighbors(mapProperties.MaxLocation))
                {
                    if (avoidTerrainTypes != null && avoidTerrainTypes.Contains(terrains[neighbor.x, neighbor.y]))
                    {
                        hasInvalidNeighbors = true;
                        break;
                    }
                    // The very first tile of a run has no placed neighbors, so for Canyon,
                    // Mountain and Sand it can never qualify and lands on a random tile; later
                    // tiles then tend to extend from earlier ones, forming chains.
                    if (spawnedLocations.Contains(neighbor))
                    {
                        sharedNeighbors++;
                    }
                }
                bool validSharedNeighbors = false;
                switch (terrainType)
                {
                    case ETerrainType.Sand:
                        validSharedNeighbors = sharedNeighbors >= 1;
                        break;
                    case ETerrainType.Wasteland:
                        // sharedNeighbors is never negative, so the lower bound always holds and
                        // Wasteland only requires at most one placed neighbor.
                        validSharedNeighbors = sharedNeighbors >= 0 && sharedNeighbors <= 1;
                        break;
                    default:
                        validSharedNeighbors = sharedNeighbors == 1;
                        break;
                }
                if (!hasInvalidNeighbors && validSharedNeighbors)
                {
                    break;
                }
                loc = freeLocations[UnityEngine.Random.Range(0, freeLocations.Count)];
            }
            spawnedLocations.Add(loc);
            terrains[loc.x, loc.y] = terrainType;
            freeLocations.Remove(loc);
        }

        /// <summary>
        /// Builds the surface first, which yields the rooms, the base and the surface anomalies,
        /// then every deeper layer. Only surface rooms are returned; underground rooms stay
        /// internal. Deposits from all layers go into resourcesDensity, keyed by x, y and depth.
        /// </summary>
        private static ETerrainType[][,] GenerateReworkedMap(ScenarioData scenarioData, Location[] holes,
            out bool[][,] mapFloorSolid, out Location baseLocation, out List<Room> rooms, ref Dictionary<Vector3Int, int> resourcesDensity, out AnomalyData[] anomalies)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            baseLocation = new Location(int.MaxValue, int.MaxValue, 0);
            rooms = new List<Room>();
            ETerrainType[][,] terrains = new ETerrainType[properties.MaxDepth][,];
            mapFloorSolid = new bool[properties.MaxDepth][,];
            mapFloorSolid[0] = new bool[properties.Width, properties.Height];
            List<AnomalyData> generatedAnomalies = new List<AnomalyData>();
            for (int i = 0; i < properties.MaxDepth; i++)
            {
                if (i == 0)
                {
                    terrains[i] = GenerateReworkedMapSurface(scenarioData, holes, out baseLocation, out rooms, out mapFloorSolid[i], ref resourcesDensity, out AnomalyData[] tempAnomalies);
                    generatedAnomalies.AddRange(tempAnomalies);
                }
                else
                {
                    terrains[i] = GenerateReworkedMapUnderground(i, scenarioData, holes, out mapFloorSolid[i], ref resourcesDensity, out AnomalyData[] tempAnomalies);
                    generatedAnomalies.AddRange(tempAnomalies);
                }
            }
            anomalies = generatedAnomalies.ToArray();
            return terrains;
        }

        /// <summary>
        /// Fills the list with every tile, x outer and y inner; random draws index into this order,
        /// so changing it changes seeded maps.
        /// </summary>
        private static void ResetAvailableTiles(ref List<Vector2Int> availableTiles, LevelGeneratorData properties)
        {
            availableTiles.Clear();
            for (int i = 0; i < properties.Width; i++)
            {
                for (int j = 0; j < properties.Height; j++)
                {
                    availableTiles.Add(new Vector2Int(i, j));
                }
            }
        }

        /// <summary>
        /// Places room centers, then sizes and grows the rooms. Predefined rooms with a cave
        /// passage take shuffled holes of this layer and those with a passage above take shuffled
        /// upper holes. Other predefined rooms and then generic rooms use the remaining defined
        /// centers or random free tiles. Each center clears tiles within MinDistanceBetweenRooms
        /// from the pool. Rooms then get size multipliers and expand tile by tile on a
        /// cellular-automaton map until the fill percent is reached.
        /// </summary>
        private static List<Room> GenerateRooms(int depth, LevelGeneratorData properties, List<Vector2Int> availableHoles,
            List<Vector2Int> upperHoles = null, List<Vector2Int> definedCenters = null)
        {
            // A copy, so removing used centers leaves the caller's list intact.
            List<Vector2Int> definedCentersTemp = null;
            if (definedCenters != null)
            {
                definedCentersTemp = new List<Vector2Int>(definedCenters);
            }
            List<Vector2Int> availableTiles = new List<Vector2Int>();
            ResetAvailableTiles(ref availableTiles, properties);
            CellularAutomata cellularAutomata = new CellularAutomata();
            // One cellular-automaton map per call, used both to restrict centers and as the grid
            // the rooms expand over.
            int[,] cellularAutomataPoints = cellularAutomata.GenerateMap(properties.roomsCellularAutomataConfig, properties.Width, properties.Height, 1);
            if(properties.spawnRoomCentersInsideCellularAutomata)
            {
                CellularAutomata.CutOutsideTiles(ref availableTiles, cellularAutomataPoints, 1);
            }
            List<Room> rooms = new List<Room>();
            int roomsCount = properties.GetRoomsNumber(depth, properties.Width, properties.Height);
            List<LevelGeneratorData.PredefinedRoom> predefinedRooms = properties.GetPredefinedRooms(depth);
            // Shuffling randomizes which holes the passage rooms receive, since they are handed
            // out in list order through holesNext and holesUpperNext.
            HelperTools.Shuffle(availableHoles);
            if (upperHoles != null)
            {
                HelperTools.Shuffle(upperHoles);
            }
            int holesUpperNext = 0;
            int holesNext = 0;

            Vector2Int boundaries = new Vector2Int(properties.Width, properties.Height);
            for (int i = 0; i < predefinedRooms.Count; i++)
            {
                if (predefinedRooms[i].definePassage)
                {
                    if (predefinedRooms[i].hasCavesPassage)
                    {
                        // Hole-centered rooms are still refused once the free-tile pool is empty,
                        // even though their center does not come from it.
                        if (availableTiles.Count == 0)
                        {
                            Debug.LogWarning($"NOT ENOUGH SPACE FOR ROOMS: {i} = {properties.GetRoomsNumber(depth, properties.Width, properties.Height)}");
                            break;
                        }
                        if (availableHoles.Count <= holesNext)
                        {
                            Debug.LogError($"Can't find a free passage for a predefined room");
                            continue;
                        }
                        // A hole used here is also dropped from the defined centers so no second
                        // room is built on it.
                        rooms.Add(addRoom(availableHoles[holesNext], boundaries, ref availableTiles, predefinedRooms[i]));
                        if (definedCenters != null)
                        {
                            definedCentersTemp.Remove(availableHoles[holesNext]);
                        }
                        holesNext++;
                    }
                    else if (predefinedRooms[i].hasPassageAbove)
                    {
                        if (availableTiles.Count == 0)
                        {
                            Debug.LogWarning($"NOT ENOUGH SPACE FOR ROOMS: {i} = {properties.GetRoomsNumber(depth, properties.Width, properties.Height)}");
                            break;
                        }
                        if (upperHoles.Count <= holesUpperNext)
                        {
                            Debug.LogError($"Can't find a free passage for a predefined room");
                            continue;
                        }
                        rooms.Add(addRoom(upperHoles[holesUpperNext], boundaries, ref availableTiles, predefinedRooms[i]));
                        if (definedCenters != null)
                        {
                            definedCentersTemp.Remove(upperHoles[holesUpperNext]);
                        }
                        holesUpperNext++;
                    }
                }
            }
            // Second pass over predefined rooms: those already given a passage are skipped, and
            // the rest take a defined center if one remains, otherwise a random free tile.
            for (int i = 0; i < predefinedRooms.Count; i++)
            {
                if (predefinedRooms[i].definePassage && (predefinedRooms[i].hasCavesPassage || predefinedRooms[i].hasPassageAbove))
                {
                    continue;
                }
                if (availableTiles.Count == 0)
                {
                    Debug.LogWarning($"NOT ENOUGH SPACE FOR ROOMS: {i} = {properties.GetRoomsNumber(depth, properties.Width, properties.Height)}");
                    break;
                }
                if (definedCenters != null && definedCentersTemp.Count > 0)
                {
                    Vector2Int chosenLocation = definedCentersTemp[UnityEngine.Random.Range(0, definedCentersTemp.Count)];
                    rooms.Add(addRoom(chosenLocation, boundaries, ref availableTiles, predefinedRooms[i]));
                    definedCentersTemp.Remove(chosenLocation);
                }
                else
                {
                    rooms.Add(addRoom(availableTiles[UnityEngine.Random.Range(0, availableTiles.Count)], boundaries, ref availableTiles, predefinedRooms[i]));
                }
            }
            // Generic rooms fill up to roomsCount, counting every room placed so far; if
            // predefined rooms already meet that number none are added.
            for (int i = rooms.Count; i < roomsCount; i++)
            {
                if (availableTiles.Count == 0)
                {
                    Debug.LogWarning($"NOT ENOUGH SPACE FOR ROOMS: {i} = {properties.GetRoomsNumber(depth, properties.Width, properties.Height)}");
                    break;
                }

                if (definedCenters != null && definedCentersTemp.Count > 0)
                {
                    Vector2Int chosenLocation = definedCentersTemp[UnityEngine.Random.Range(0, definedCentersTemp.Count)];
                    rooms.Add(addRoom(chosenLocation, boundaries, ref availableTiles));
                    definedCentersTemp.Remove(chosenLocation);
                }
                else
                {
                    rooms.Add(addRoom(availableTiles[UnityEngine.Random.Range(0, availableTiles.Count)], boundaries, ref availableTiles));
                }
            }

            // On a 40 by 40 map with 30% fill, 480 expansion steps are set; with 10 rooms, 20%
            // double and 10% triple give 2 double and 1 triple rooms.
            int tilesCountToSet = (int)(properties.Width * properties.Height * properties.GetRoomsFillPercent(depth) / 100f);
            int doubleRoomsToSet = (int)(rooms.Count * HelperTools.GetElement(properties.doubleRoomsPercent, depth) / 100f);
            int tripleRoomsToSet = (int)(rooms.Count * HelperTools.GetElement(properties.tripleRoomsPercent, depth) / 100f);

            // Shuffled so the generic rooms that receive larger multipliers are random.
            HelperTools.Shuffle(rooms);

            // Predefined rooms asking for size 2 or 3 claim from the quotas first; if a quota is
            // already zero they keep their default size and a warning is logged.
            foreach (Room room in rooms)
            {
                if (room.HasPredefinedParameters)
                {
                    if (room.predefinedParameters.roomSize > 1)
                    {
                        if (room.predefinedParameters.roomSize == 2)
                        {
                            if (doubleRoomsToSet <= 0)
                            {
                                Debug.LogWarning($"Can't find a double room for predefinedRoom on depth {depth}");
                            }
                            else
                            {
                                room.roomSizeMultiplier = 2;
                                doubleRoomsToSet--;
                            }
                        }
                        if (room.predefinedParameters.roomSize == 3)
                        {
                            if (tripleRoomsToSet <= 0)
                            {
                                Debug.LogWarning($"Can't find a triple room for predefinedRoom on depth {depth}");
                            }
                            else
                            {
                                room.roomSizeMultiplier = 3;
                                tripleRoomsToSet--;
                            }
                        }
                    }
                    continue;
                }
            }

            // Hands out the remaining triple quota, then the double quota, in shuffled order. This
            // pass does not skip predefined rooms, so any room early in the order can receive a
            // multiplier. It stops at the first room once both quotas are zero.
            foreach (Room room in rooms)
            {
                if (tripleRoomsToSet > 0)
                {
                    room.roomSizeMultiplier = 3;
                    tripleRoomsToSet--;
                    continue;
                }
                if (doubleRoomsToSet > 0)
                {
                    room.roomSizeMultiplier = 2;
                    doubleRoomsToSet--;
                    continue;
                }
                break;
            }

            List<Room> roomsToExpand = new List<Room>(rooms);
            // Picks a random room and expands it up to roomSizeMultiplier times, with each
            // successful step counting one tile. Trace with 5 to set and a triple room at i=0: the
            // decrement makes i -1, the three steps raise it to 2, and the loop increment makes it
            // 3, so three tiles counted. A failed expansion uncounts its step and retires the room
            // from further picks.
            for (int i = 0; i < tilesCountToSet; i++)
            {
                if (roomsToExpand.Count == 0)
                {
                    Debug.LogError("No rooms available for expansion!");
                    break;
                }
                Room room = roomsToExpand[UnityEngine.Random.Range(0, roomsToExpand.Count)];
                i--;
                for (int j = 0; j < room.roomSizeMultiplier; j++)
                {
                    i++;
                    if (i >= tilesCountToSet)
                    {
                        break;
                    }
                    if (!room.RandomlyExpand(ref cellularAutomataPoints, rooms, properties, null))
                    {
                        Debug.LogWarning($"Can't find a tile for room expansion on depth {depth} with center at {room.center}.");
                        roomsToExpand.Remove(room);
                        i--;
                        break;
                    }
                }
            }
            return rooms;

            // Only predefined rooms with both definePassage and hasCavesPassage are marked as
            // having a passage at their center. The clearing radius is measured from the center,
            // even when the center was not itself in the pool.
            Room addRoom(Vector2Int center, Vector2Int bounds, ref List<Vector2Int> availableTiles, LevelGeneratorData.PredefinedRoom predefinedRoomParameters = null)
            {
                Room newRoom = new Room(center, bounds, predefinedRoomParameters != null && predefinedRoomParameters.definePassage && predefinedRoomParameters.hasCavesPassage);
                if (predefinedRoomParameters != null)
                {
                    newRoom.AddPredefinedParameters(predefinedRoomParameters);
                }
                foreach (Vector2Int location in HelperTools.GetLocationsInRadius(center, properties.GetMinDistanceBetweenRooms(depth), bounds))
                {
                    availableTiles.Remove(location);
                }
                return newRoom;
            }
        }

        /// <summary>
        /// Returns the tiles of availableTiles whose map value equals mapType, in their original
        /// order; the input list is not modified.
        /// </summary>
        private static List<Vector2Int> GetMapIntersection(int[,] map, int mapType, List<Vector2Int> availableTiles)
        {
            List<Vector2Int> availableTilesTemp = new List<Vector2Int>(availableTiles);
            foreach (Vector2Int tile in availableTiles)
            {
                if (map[tile.x, tile.y] != mapType)
                {
                    availableTilesTemp.Remove(tile);
                }
            }
            return availableTilesTemp;
        }

        /// <summary>
        /// Places each entry of terrainsToGenerate using a cellular-automaton map in which the
        /// entries' positions map to keys 1, 2 and so on. Hidden holes first receive a random
        /// entry's terrain and count against its total. Then a percentage goes on non-room tiles,
        /// preferring the matching region, and the rest goes inside rooms. FloorSolid outside rooms
        /// sets only the floor mask.
        /// </summary>
        private static void GenerateOtherTerrains(Dictionary<ETerrainType, int> terrainsToGenerate, ref ETerrainType[,] terrains,
            ref List<Vector2Int> freeTiles, List<Vector2Int> hiddenHoles, List<Room> rooms, LevelGeneratorData properties,
            int terrainsPercentOutsideOfRooms, ref bool[,] mapFloorSolid, CellularAutomata.Configuration cellularAutomataConfig)
        {
            // Generate Water and Mineral
            int[] hiddenHolesPoints = new int[terrainsToGenerate.Count];
            // The underground solid-floor call passes null here, so no holes are covered there.
            if (hiddenHoles != null)
            {
                foreach (Vector2Int hole in hiddenHoles)
                {
                    int localIndex = UnityEngine.Random.Range(0, terrainsToGenerate.Count);
                    hiddenHolesPoints[localIndex]++;
                    // ElementAt follows the dictionary's enumeration order, which the key counter
                    // below also follows, so a hole's terrain and that terrain's region key refer
                    // to the same entry.
                    terrains[hole.x, hole.y] = terrainsToGenerate.ElementAt(localIndex).Key;
                }
            }
            // Generate Other Terrains
            List<Vector2Int> nonRoomTiles = GetNonRoomTiles(freeTiles, rooms, true);

            CellularAutomata cellularAutomata = new CellularAutomata();
            int[,] cellularAutomataPoints = cellularAutomata.GenerateMap(cellularAutomataConfig, properties.Width, properties.Height, terrainsToGenerate.Count);

            // Publishes this map on the UI manager's gizmosData field as a side effect of every
            // call, so the last call wins.
            UIManager.Instance.gizmosData = cellularAutomataPoints;

            // Each room appears once per size multiplier, so a triple room is three times as
            // likely to receive an in-room tile.
            List<Room> tilesArea = new List<Room>();
            foreach (Room room in rooms)
            {
                for (int i = 0; i < room.roomSizeMultiplier; i++)
                {
                    tilesArea.Add(room);
                }
            }

            int key = 1;
            foreach (KeyValuePair<ETerrainType, int> terrainToGenerate in terrainsToGenerate)
            {
                // Sand with 20 tiles, 2 of them already given to hidden holes, leaves 18; with 25%
                // outside, (int)4.5 = 4 go outside rooms and 14 inside.
                int terrainsLeft = terrainToGenerate.Value - hiddenHolesPoints[key - 1];
                int terrainsOutside = (int)(terrainsLeft * (terrainsPercentOutsideOfRooms / 100f));
                List<Vector2Int> availableTilesOutside = GetMapIntersection(cellularAutomataPoints, key, nonRoomTiles);
                for (int i = 0; i < terrainsOutside; i++)
                {
                    Vector2Int loc;
                    // With the matching region exhausted, any non-room tile is used; if none is
                    // left the iteration is skipped with an error and nothing is placed for it.
                    if (availableTilesOutside.Count == 0)
                    {
                        if (nonRoomTiles.Count == 0)
                        {
                            Debug.LogError($"Not enough outside tiles to spawn {terrainToGenerate.Key}; {i} < {terrainsOutside} ");
                            continue;
                        }
                        loc = nonRoomTiles[UnityEngine.Random.Range(0, nonRoomTiles.Count)];
                    }
                    else
                    {
                        loc = availableTilesOutside[UnityEngine.Random.Range(0, availableTilesOutside.Count)];
                        availableTilesOutside.Remove(loc);
                    }
                    if (terrainToGenerate.Key == ETerrainType.FloorSolid)
                    {
                        mapFloorSolid[loc.x, loc.y] = true;
                    }
                    else
                    {
                        terrains[loc.x, loc.y] = terrainToGenerate.Key;
                    }
                    // The tile leaves both pools so later entries cannot reuse it.
                    freeTiles.Remove(loc);
                    nonRoomTiles.Remove(loc);
                }
                terrainsLeft -= terrainsOutside;
                // In-room tiles are written to the terrain grid even for FloorSolid;
                // GenerateSolidFloor copies those into the mask afterwards.
                for (int i = 0; i < terrainsLeft; i++)
                {
                    if (freeTiles.Count == 0)
                    {
                        Debug.LogError($"Not enough free tiles to spawn {terrainToGenerate.Key} in rooms.");
                        break;
                    }
                    Room thisThing = tilesArea[UnityEngine.Random.Range(0, tilesArea.Count)];
                    Vector2Int loc;
                    // A room that cannot take this key loses one of its tilesArea entries and
                    // another is drawn; when tilesArea empties, the method returns and skips all
                    // remaining entries.
                    while (!thisThing.AddTerrainRandomly(cellularAutomataPoints, key, out loc))
                    {
                        tilesArea.Remove(thisThing);
                        if (tilesArea.Count == 0)
                        {
                            Debug.LogError($"Not enough space in rooms to spawn other terrain.");
                            return;
                        }
                        thisThing = tilesArea[UnityEngine.Random.Range(0, tilesArea.Count)];
                    }
                    freeTiles.Remove(loc);
                    terrains[loc.x, loc.y] = terrainToGenerate.Key;
                }
                key++;
            }
        }

        /// <summary>
        /// For each of six resource types in fixed order: first fills the amounts requested by
        /// predefined rooms, then on the surface places a share outside rooms spaced apart, then
        /// places the rest inside rooms. Deposit types write a size into resourcesDensity and
        /// consume that many units of the count, so one tile can stand for up to three units.
        /// </summary>
        private static void GenerateResources(ref ETerrainType[,] terrains, ref List<Vector2Int> freeTiles, List<Room> rooms,
            LevelGeneratorData properties, int depth, List<Vector2Int> holes, ref Dictionary<Vector3Int, int> resourcesDensity)
        {
            List<ETerrainType> terrainList = new List<ETerrainType>() { ETerrainType.Mineral, ETerrainType.Water,
                ETerrainType.Ice, ETerrainType.Geothermal, ETerrainType.Silicon, ETerrainType.RareMetal };

            // Surface-only pool of free tiles outside rooms and their edges; it is shared across
            // types and shrinks as each type places tiles.
            List<Vector2Int> rareMetalLocations = depth == 0 ? GetNonRoomTiles(freeTiles, rooms, true) : new List<Vector2Int>();
            foreach (Room room in rooms)
            {
                // Each room receives the current free tiles and the holes list before any resource
                // is placed.
                room.ResetFreeTIles(freeTiles, holes);
            }
            List<Room> predefinedParametersRoomList = new List<Room>();
            // Rooms eligible for the general fill: every generic room, plus predefined rooms
            // flagged spawnExtraResources.
            List<Room> validRooms = new List<Room>();
            foreach (Room room in rooms)
            {
                if (room.HasPredefinedParameters)
                {
                    if (room.predefinedParameters.spawnExtraResources)
                    {
                        validRooms.Add(room);
                    }
                    predefinedParametersRoomList.Add(room);
                }
                else
                {
                    validRooms.Add(room);
                }
            }
            foreach (ETerrainType type in terrainList)
            {
                int localTerrainNumber = properties.GetTerrainNumber(type, depth);
                int totalNumber = localTerrainNumber;
                foreach (Room room in predefinedParametersRoomList)
                {
                    int localCount = room.predefinedParameters.resources.GetByValue1(type);
                    if (localCount != 0)
                    {
                        if (type.IsDeposit())
                        {
                            while (localCount > 0)
                            {
                                if (localTerrainNumber == 0)
                                {
                                    Debug.LogError($"Not enough {type} to fill predefined room on depth {depth}");
                                    break;
                                }
                                if (room.AddResourceRandomly(type, out Vector2Int res))
                                {
                                    freeTiles.Remove(res);
                                    terrains[res.x, res.y] = type;
                                    // A room asking for 5 Mineral with 7 left: the first deposit
                                    // has size min(7,5,3)=3, leaving 4 and 2 requested; the second
                                    // has size 2, so 2 remain for the general fill.
                                    int depSize = Mathf.Min(localTerrainNumber, localCount, 3);
                                    resourcesDensity.Add(new Vector3Int(res.x, res.y, depth), depSize);
                                    localTerrainNumber -= depSize;
                                    localCount -= depSize;
                                }
                                else
                                {
                                    Debug.LogError($"Can't spawn {type} into predefined room on depth {depth}");
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Non-deposit types take one tile per unit; a failed placement is
                            // logged and the loop moves on.
                            for (int i = 0; i < localCount; i++)
                            {
                                if (localTerrainNumber <= 0)
                                {
                                    break;
                                }
                                if (room.AddResourceRandomly(type, out Vector2Int res))
                                {
                                    freeTiles.Remove(res);
                                    terrains[res.x, res.y] = type;
                                    localTerrainNumber--;
                                }
                                else
                                {
                                    Debug.LogError($"Can't spawn {type} into predefined room on depth {depth}");
                                }
                            }
                        }
                    }
                }
                // Surface only: the rounded share uses the total before predefined rooms took
                // theirs, capped at what is left. Total 10 at 30% gives 3, but if rooms used 8
                // only 2 go outside.
                int resourcesOutside = Mathf.Min(localTerrainNumber, depth == 0 ? Mathf.RoundToInt(totalNumber * (properties.surfaceResourcesPercentOutsideOfRooms / 100f)) : 0);
                // A fresh copy per type: spacing applies between tiles of the same type, while
                // placed tiles also leave the shared pool so other types skip them.
                List<Vector2Int> availableLocations = new List<Vector2Int>(rareMetalLocations);
                for (int i = 0; i < resourcesOutside; i++)
                {
                    if (availableLocations.Count == 0)
                    {
                        Debug.LogError($"Not enough of space for {type.ToString()} generation on depth {depth}");
                        break;
                    }
                    Vector2Int loc = availableLocations[UnityEngine.Random.Range(0, availableLocations.Count)];
                    terrains[loc.x, loc.y] = type;
                    if (type.IsDeposit())
                    {
                        // Size is the larger of minResourceDepositSize and a random 1..3, capped
                        // at the units still needed; i jumps ahead by size - 1. With 5 to place
                        // and i=3, a roll of 3 gives size 2, and the loop ends at 5.
                        int depSize = Mathf.Min(resourcesOutside - i, Mathf.Max(properties.minResourceDepositSize, UnityEngine.Random.Range(1, 4)));
                        resourcesDensity.Add(new Vector3Int(loc.x, loc.y, depth), depSize);
                        i += depSize - 1;
                    }
                    freeTiles.Remove(loc);
                    rareMetalLocations.Remove(loc);
                    // Clears every tile within SafeAreaRadius + 7 of the placed tile from this
                    // type's candidates.
                    foreach (Vector2Int neighbor in loc.GetLocationsInRadius(properties.SafeAreaRadius + 7, properties.MaxLocation.ToVector2Int()))
                    {
                        availableLocations.Remove(neighbor);
                    }
                }
                localTerrainNumber -= resourcesOutside;
                for (int i = 0; i < localTerrainNumber; i++)
                {
                    List<Room> availableRoomList;
                    Room availableRoom;
                    // Without random fill, rooms are sorted by ascending Value and one is drawn
                    // from the lowest quarter, at least one room; with 10 rooms that is index 0 or
                    // 1.
                    if (!properties.randomlyFillRoomsWithResources)
                    {
                        // Fill closes to the zero rooms
                        availableRoomList = validRooms.OrderBy(o => o.Value).ToList();
                        availableRoom = availableRoomList[UnityEngine.Random.Range(0, Mathf.Max(1, availableRoomList.Count / 4))];
                    }
                    else
                    {
                        availableRoomList = new List<Room>(validRooms);
                        availableRoom = validRooms[UnityEngine.Random.Range(0, validRooms.Count)];
                    }

                    // On success the deposit logic mirrors the outside placement; continue moves
                    // to the next unit.
                    if (availableRoom.AddResourceRandomly(type, out Vector2Int res))
                    {
                        freeTiles.Remove(res);
                        terrains[res.x, res.y] = type;
                        if (type.IsDeposit())
                        {
                            int depSize = Mathf.Min(localTerrainNumber - i, Mathf.Max(properties.minResourceDepositSize, UnityEngine.Random.Range(1, 4)));
                            resourcesDensity.Add(new Vector3Int(res.x, res.y, depth), depSize);
                            i += depSize - 1;
                            continue;

                        }
                        continue;
                    }
                    // Retry: drops the failing room and draws again from the first quarter of what
                    // remains, in both fill modes. When only one room is left, an error is logged
                    // and this unit is skipped.
                    while (true)
                    {
                        if (availableRoomList.Count == 1)
                        {
                            Debug.LogError($"Can't find a free room to spawn a {type} on depth {depth}.");
                            break;
                        }
                        availableRoomList.Remove(availableRoom);
                        availableRoom = availableRoomList[UnityEngine.Random.Range(0, Mathf.Max(1, availableRoomList.Count / 4))];
                        if (availableRoom.AddResourceRandomly(type, out res))
                        {
                            freeTiles.Remove(res);
                            terrains[res.x, res.y] = type;
                            if (type.IsDeposit())
                            {
                                int depSize = Mathf.Min(localTerrainNumber - i, Mathf.Max(properties.minResourceDepositSize, UnityEngine.Random.Range(1, 4)));
                                resourcesDensity.Add(new Vector3Int(res.x, res.y, depth), depSize);
                                i += depSize - 1;
                                break;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Among free tiles outside every room, the ones with the lowest noise become WallSolid
        /// until the configured count is reached; an error is logged if the candidates run out
        /// first.
        /// </summary>
        private static void GenerateSolidWalls(ref ETerrainType[,] terrains, ref List<Vector2Int> freeTiles,
            List<Room> rooms, float[,] perlinMap, LevelGeneratorData levelGeneratorData, int depth)
        {
            Dictionary<Vector2Int, float> tilesAvailableForGeneration = new Dictionary<Vector2Int, float>();
            foreach (Vector2Int tile in freeTiles)
            {
                bool isAnotherRoom = false;
                foreach (Room checkRoom in rooms)
                {
                    if (checkRoom.tiles.Contains(tile))
                    {
                        isAnotherRoom = true;
                        break;
                    }
                }
                if (!isAnotherRoom)
                {
                    tilesAvailableForGeneration.Add(tile, perlinMap[tile.x, tile.y]);
                }
            }
            // Deferred ordering: the sort runs once, when the foreach starts.
            IOrderedEnumerable<KeyValuePair<Vector2Int, float>> freeTilesOrderedByPerlin = tilesAvailableForGeneration.OrderBy(key => key.Value);
            int toGenerate = levelGeneratorData.GetTerrainNumber(ETerrainType.WallSolid, depth);
            foreach (KeyValuePair<Vector2Int, float> loc in freeTilesOrderedByPerlin)
            {
                if (toGenerate == 0)
                {
                    break;
                }

                terrains[loc.Key.x, loc.Key.y] = ETerrainType.WallSolid;
                freeTiles.Remove(loc.Key);
                toGenerate--;
            }
            if (toGenerate > 0)
            {
                Debug.LogError($"Too much solid walls to generate.");
            }
        }

        /// <summary>
        /// Fills room edge tiles by noise. A share of edge tiles is dropped from consideration;
        /// optionally a middle terrain takes a band in the centre of the noise order;
        /// terrainsToFill[1] takes tiles from the highest noise downward while noise is at least
        /// 0.5; terrainsToFill[0] takes tiles from the lowest upward while below 0.5. Returns the
        /// unplaced counts of both types and the middle terrain's leftover.
        /// </summary>
        private static Dictionary<ETerrainType, int> FillRoomEdges(ETerrainType[] terrainsToFill, ref ETerrainType[,] terrainsMap, ref List<Vector2Int> freeTiles, float[,] perlinMap,
            List<Room> rooms, LevelGeneratorData properties, int depth, out int middleTerrainLeft)
        {
            Dictionary<Vector2Int, float> tilesAvailableForGeneration = new Dictionary<Vector2Int, float>();
            foreach (Room room in rooms)
            {
                foreach (Vector2Int tile in room.edgeTiles)
                {
                    // Edge tiles shared by several rooms are added once, and only while still
                    // free.
                    if (!tilesAvailableForGeneration.ContainsKey(tile) && freeTiles.Contains(tile))
                    {
                        tilesAvailableForGeneration.Add(tile, perlinMap[tile.x, tile.y]);
                    }
                }
            }
            // Later ElementAt indexes assume the dictionary enumerates in this sorted insertion
            // order; afterwards entries are only removed, never added.
            Dictionary<Vector2Int, float> freeTilesOrderedByPerlin = tilesAvailableForGeneration.OrderBy(key => key.Value).ToDictionary(x => x.Key, x => x.Value);
            // With 50 edge tiles and roomEdgesFillPercent 80, 10 are dropped. Dropped tiles stay
            // in freeTiles; they are only kept from edge filling.
            int tilesToBurn = tilesAvailableForGeneration.Count * (100 - properties.roomEdgesFillPercent) / 100;
            for (int i = 0; i < tilesToBurn; i++)
            {
                // Drops either random entries or, repeatedly, the current median, which hollows
                // out the middle of the noise range.
                freeTilesOrderedByPerlin.Remove(freeTilesOrderedByPerlin.ElementAt(properties.randomlyCutoutRoomEdge ? UnityEngine.Random.Range(0, freeTilesOrderedByPerlin.Count) : freeTilesOrderedByPerlin.Count / 2).Key);
            }
            ETerrainType middleTerrainType = properties.roomEdgesMiddleTerrainType;
            // Without a middle-terrain percent, the full configured count of the middle terrain is
            // reported as left.
            middleTerrainLeft = properties.GetTerrainNumber(middleTerrainType, depth);
            if (properties.middleTerrainPercentOnRoomEdges > 0)
            {
                int middleTerrainsLeft = properties.GetTerrainNumber(middleTerrainType, depth);
                // Middle count 30, 50 edge tiles at 20% gives 10, and 40 candidates remain:
                // middlePoint is (40-10)/2 = 15, and removing index 15 ten times takes the tiles
                // originally at 15..24, a band centred in the noise order.
                int ammountOfMiddleTerrains = Mathf.Min(middleTerrainsLeft, tilesAvailableForGeneration.Count * properties.middleTerrainPercentOnRoomEdges / 100, freeTilesOrderedByPerlin.Count);
                int middlePoint = (freeTilesOrderedByPerlin.Count - ammountOfMiddleTerrains) / 2;
                for (int i = 0; i < ammountOfMiddleTerrains; i++)
                {
                    Vector2Int tile = freeTilesOrderedByPerlin.ElementAt(middlePoint).Key;
                    terrainsMap[tile.x, tile.y] = middleTerrainType;
                    freeTilesOrderedByPerlin.Remove(tile);
                    freeTiles.Remove(tile);
                }
                middleTerrainLeft = middleTerrainsLeft - ammountOfMiddleTerrains;
            }
            int terrainsLeft = properties.GetTerrainNumber(terrainsToFill[0], depth);
            int solidWallsLeft = properties.GetTerrainNumber(terrainsToFill[1], depth);
            // Removing the current last entry leaves lower indexes valid; the walk stops at the
            // first tile below 0.5 or when the count is used up.
            for (int i = freeTilesOrderedByPerlin.Count() - 1; i >= 0; i--)
            {
                if (solidWallsLeft == 0)
                {
                    break;
                }
                KeyValuePair<Vector2Int, float> value = freeTilesOrderedByPerlin.ElementAt(i);
                if (value.Value < 0.5f)
                {
                    break;
                }
                terrainsMap[value.Key.x, value.Key.y] = terrainsToFill[1];
                freeTilesOrderedByPerlin.Remove(value.Key);
                freeTiles.Remove(value.Key);
                solidWallsLeft--;
            }
            // Tiles are not removed from the ordered dictionary here because it is being
            // enumerated; they are only removed from freeTiles.
            foreach (KeyValuePair<Vector2Int, float> value in freeTilesOrderedByPerlin)
            {
                if (terrainsLeft == 0)
                {
                    break;
                }
                if (value.Value >= 0.5f)
                {
                    break;
                }
                terrainsMap[value.Key.x, value.Key.y] = terrainsToFill[0];
                freeTiles.Remove(value.Key);
                terrainsLeft--;
            }
            // Leftovers go back to the caller, which passes them on for placement outside rooms.
            Dictionary<ETerrainType, int> result = new Dictionary<ETerrainType, int>();
            result.Add(terrainsToFill[0], terrainsLeft);
            result.Add(terrainsToFill[1], solidWallsLeft);
            return result;
        }

        /// <summary>
        /// Places each entry's count on random tiles, in dictionary order. tilesForGeneration is
        /// consumed, so callers pass a fresh list.
        /// </summary>
        private static void GenerateRandomTerrains(Dictionary<ETerrainType, int> terrainsToGenerate, ref ETerrainType[,] terrainsMap,
            List<Vector2Int> tilesForGeneration, ref List<Vector2Int> freeTiles)
        {
            foreach (KeyValuePair<ETerrainType, int> value in terrainsToGenerate)
            {
                for (int i = 0; i < value.Value; i++)
                {
                    if (tilesForGeneration.Count == 0)
                    {
                        break;
                    }
                    Vector2Int loc = tilesForGeneration[UnityEngine.Random.Range(0, tilesForGeneration.Count)];
                    tilesForGeneration.Remove(loc);
                    freeTiles.Remove(loc);
                    terrainsMap[loc.x, loc.y] = value.Key;
                }
            }
        }

        /// <summary>
        /// Takes at least one entry. The first entry fills still-free tiles from the lowest noise
        /// upward, the second from the highest downward; other entries are ignored. Counts are
        /// decremented in the caller's dictionary, so it ends holding what could not be placed.
        /// </summary>
        private static void GeneratePerlinTerrains(Dictionary<ETerrainType, int> terrainsToGenerate, ref ETerrainType[,] terrainsMap,
            List<Vector2Int> tilesAvailableForGeneration, ref List<Vector2Int> freeTiles, float[,] perlinMap)
        {
            Dictionary<Vector2Int, float> tilesAvailableForGenerationWithValues = new Dictionary<Vector2Int, float>();
            foreach (Vector2Int tile in tilesAvailableForGeneration)
            {
                tilesAvailableForGenerationWithValues.Add(tile, perlinMap[tile.x, tile.y]);
            }
            // OrderBy is deferred, so the reverse loop's Count() and each ElementAt call evaluate
            // the ordering again.
            IOrderedEnumerable<KeyValuePair<Vector2Int, float>> avalibleTilesOrderedByWalue = tilesAvailableForGenerationWithValues.OrderBy(key => key.Value);
            foreach (KeyValuePair<Vector2Int, float> value in avalibleTilesOrderedByWalue)
            {
                if (terrainsToGenerate.ElementAt(0).Value == 0)
                {
                    break;
                }
                // Tiles taken since the candidate list was built are skipped rather than
                // overwritten.
                if (!freeTiles.Contains(value.Key))
                {
                    continue;
                }
                terrainsMap[value.Key.x, value.Key.y] = terrainsToGenerate.ElementAt(0).Key;
                freeTiles.Remove(value.Key);
                terrainsToGenerate[terrainsToGenerate.ElementAt(0).Key]--;
            }
            if (terrainsToGenerate.Count > 1)
            {
                for (int i = avalibleTilesOrderedByWalue.Count() - 1; i >= 0; i--)
                {
                    if (terrainsToGenerate.ElementAt(1).Value == 0)
                    {
                        break;
                    }
                    Vector2Int loc = avalibleTilesOrderedByWalue.ElementAt(i).Key;
                    if (!freeTiles.Contains(loc))
                    {
                        continue;
                    }
                    terrainsMap[loc.x, loc.y] = terrainsToGenerate.ElementAt(1).Key;
                    freeTiles.Remove(loc);
                    terrainsToGenerate[terrainsToGenerate.ElementAt(1).Key]--;
                }
            }
        }

        /// <summary>
        /// Returns a copy of tiles without any room tile, and optionally without room edges; the
        /// input is untouched.
        /// </summary>
        private static List<Vector2Int> GetNonRoomTiles(List<Vector2Int> tiles, List<Room> rooms, bool removeEdgeTiles = false)
        {
            List<Vector2Int> nonRoomTiles = new List<Vector2Int>(tiles);
            foreach (Room room in rooms)
            {
                foreach (Vector2Int roomTile in room.tiles)
                {
                    nonRoomTiles.Remove(roomTile);
                }
                if (removeEdgeTiles)
                {
                    foreach (Vector2Int roomTile in room.edgeTiles)
                    {
                        nonRoomTiles.Remove(roomTile);
                    }
                }
            }
            return nonRoomTiles;
        }

        /// <summary>
        /// Keeps the input order and lists each tile at most once, even when several rooms contain
        /// it.
        /// </summary>
        private static List<Vector2Int> GetRoomTiles(List<Vector2Int> tiles, List<Room> rooms, bool includeEdgeTiles = false)
        {
            List<Vector2Int> roomTiles = new List<Vector2Int>();
            foreach (Vector2Int tile in tiles)
            {
                foreach(Room room in rooms)
                {
                    if (room.tiles.Contains(tile) || (includeEdgeTiles && room.edgeTiles.Contains(tile)))
                    {
                        roomTiles.Add(tile);
                        break;
                    }
                }
            }
            return roomTiles;
        }

        /// <summary>
        /// Prepares each room with the upper holes, then in repeated sweeps connects every
        /// unconnected room to its nearest room it is not yet connected to, until every room
        /// reports connected. Returns the corridor tiles with room tiles removed.
        /// </summary>
        private static List<Vector2Int> ConnectRooms(List<Room> rooms, List<Vector2Int> upperHoles)
        {
            foreach (Room room in rooms)
            {
                room.InitConnection(upperHoles);
            }

            bool connected = false;
            List<Vector2Int> pathTiles = new List<Vector2Int>();
            while (!connected)
            {
                foreach (Room room in rooms)
                {
                    if (!room.IsConnected)
                    {
                        int closest = int.MaxValue;
                        Room closestRoom = null;
                        foreach (Room checkRoom in rooms)
                        {
                            // Ties on distance keep the earlier room because only a strictly
                            // smaller distance replaces the current choice.
                            if (checkRoom != room && closest > room.GetSqrDistanceTo(checkRoom) && !room.IsConnectedTo(checkRoom))
                            {
                                closestRoom = checkRoom;
                                closest = room.GetSqrDistanceTo(checkRoom);
                            }
                        }
                        if (closestRoom == null)
                        {
                            Debug.LogError($"Can't find a closest room.");
                            // Leaves only the current sweep; the outer loop checks the rooms again
                            // and starts another.
                            break;
                        }
                        pathTiles.AddRange(room.ConnectTo(closestRoom));
                    }
                }
                connected = true;
                foreach (Room room in rooms)
                {
                    if (!room.IsConnected)
                    {
                        connected = false;
                    }
                }
            }
            // List.Remove drops one occurrence per room tile, so corridors keep only tiles outside
            // rooms unless a tile was added more than once.
            foreach(Room room in rooms)
            {
                foreach(Vector2Int tile in room.tiles)
                {
                    pathTiles.Remove(tile);
                }
            }
            return pathTiles;
        }

        /// <summary>
        /// Builds an underground layer. Every hole, up and down, becomes a room center; rooms are
        /// connected; the rest starts as Wall. Then come solid walls on low-noise tiles outside
        /// rooms, room floors, visible holes and resources, canyons on low-noise room tiles, random
        /// stalactites in rooms, solid floors and anomalies.
        /// </summary>
        private static ETerrainType[,] GenerateReworkedMapUnderground(int depth, ScenarioData scenarioData, Location[] holes, out bool[,] mapFloorSolid, ref Dictionary<Vector3Int, int> resourcesDensity, out AnomalyData[] anomalies)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            List<Vector2Int> freeTiles = new List<Vector2Int>();
            ResetAvailableTiles(ref freeTiles, properties);
            mapFloorSolid = new bool[properties.Width, properties.Height];

            // Holes on this depth lead further down; holes with z of depth - 1 arrive here from
            // above.
            List<Vector2Int> undergroundHoles = new List<Vector2Int>();
            foreach (Location layerHoles in holes)
            {
                if (layerHoles.z == depth)
                {
                    undergroundHoles.Add(layerHoles.ToVector2Int());
                }
            }
            List<Vector2Int> upperHoles = new List<Vector2Int>();
            // This method is only called for depths from 1, so this branch always runs.
            if (depth > 0)
            {
                foreach (Location layerHoles in holes)
                {
                    if (layerHoles.z == depth - 1)
                    {
                        upperHoles.Add(layerHoles.ToVector2Int());
                        // Arrival tiles leave freeTiles so nothing but the room floor is placed on
                        // them.
                        freeTiles.Remove(layerHoles.ToVector2Int());
                    }
                }
            }
            List<Vector2Int> rooomCenters = new List<Vector2Int>();
            rooomCenters.AddRange(upperHoles);
            rooomCenters.AddRange(undergroundHoles);

            // Every hole, up or down, is a defined center, so each gets a room before random
            // centers are used.
            List<Room> rooms = GenerateRooms(depth, properties, undergroundHoles, upperHoles, rooomCenters);
            ETerrainType[,] terrains = new ETerrainType[properties.Width, properties.Height];
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    terrains[i, j] = ETerrainType.Wall;
                }
            }

            // Corridor tiles are only withheld from freeTiles here; this method writes no terrain
            // onto them.
            List<Vector2Int> pathTiles = ConnectRooms(rooms, upperHoles);
            foreach (Vector2Int location in pathTiles)
            {
                freeTiles.Remove(location);
            }

            float[,] perlinMap = GeneratePerlinNoiseMap(properties);
            // Runs before room floors are written; its candidates exclude room tiles, so no wall
            // lands inside a room.
            GenerateSolidWalls(ref terrains, ref freeTiles, rooms, perlinMap, properties, depth);

            foreach (Room room in rooms)
            {
                foreach (Vector2Int loc in room.tiles)
                {
                    terrains[loc.x, loc.y] = ETerrainType.Floor;
                }
            }

            // The hidden holes returned here are not used on underground layers; they simply stay
            // Floor.
            PlaceHoles(ref terrains, ref freeTiles, undergroundHoles, rooms, properties, depth);

            // Both hole lists are passed as holes, so rooms receive the up and down passages
            // together.
            GenerateResources(ref terrains, ref freeTiles, rooms, properties, depth, rooomCenters, ref resourcesDensity);

            Dictionary<ETerrainType, int> generateInsteadOfEdges = new Dictionary<ETerrainType, int>();
            generateInsteadOfEdges.Add(ETerrainType.Canyon, properties.GetTerrainNumber(ETerrainType.Canyon, depth));            
            // Canyon goes onto room tiles that are still free, from the lowest noise upward.
            GeneratePerlinTerrains(generateInsteadOfEdges, ref terrains, GetRoomTiles(freeTiles, rooms), ref freeTiles, perlinMap);

            Dictionary<ETerrainType, int> randomGeneratedInsteadOfEdges = new Dictionary<ETerrainType, int>();
            randomGeneratedInsteadOfEdges.Add(ETerrainType.Stalactite, properties.GetTerrainNumber(ETerrainType.Stalactite, depth));
            GenerateRandomTerrains(randomGeneratedInsteadOfEdges, ref terrains, GetRoomTiles(freeTiles, rooms), ref freeTiles);

            // Generate Solid Floor
            GenerateSolidFloor(out mapFloorSolid, properties, ref terrains, rooms, ref freeTiles, undergroundHoles, depth);            
            // Anomalies skip arrival tiles from the layer above.
            anomalies = GenerateAnomalies(terrains, scenarioData, depth, rooms, upperHoles);
            return terrains;
        }

        /// <summary>
        /// Splits the FloorSolid count into a grouped part and a scattered part. With 100 and 50%
        /// randomized, 50 are grouped. Grouped floors grow from centers of chosen rooms on a fresh
        /// cellular-automaton map; the rest are scattered inside rooms through
        /// GenerateOtherTerrains. The mask is then synced from FloorSolid terrain, and hole tiles
        /// are reset to plain Floor.
        /// </summary>
        private static void GenerateSolidFloor(out bool[,] mapFloorSolid, LevelGeneratorData levelGeneratorData, ref ETerrainType[,] terrainsMap, List<Room> rooms,
            ref List<Vector2Int> freeTiles, List<Vector2Int> relevantHoles, int depth)
        {
            List<Room> tilesAvailableForGeneration = new List<Room>(rooms);
            mapFloorSolid = new bool[levelGeneratorData.Width, levelGeneratorData.Height];
            int allSolidFloors = levelGeneratorData.GetTerrainNumber(ETerrainType.FloorSolid, depth);
            int localFloors = (int)(allSolidFloors * (1-(HelperTools.GetElement(levelGeneratorData.solidFloorPercentRandomized, depth) / 100f)));
            Debug.Log($"Depth {depth}; solid floors {allSolidFloors}; solidFloorsGrouped {localFloors}");

            // With 8 rooms at 25%, two rooms receive grouped floors.
            int localRooms = (int)(rooms.Count * HelperTools.GetElement(levelGeneratorData.percentOfRoomsWithGroupedSolidFloor, depth, 50) / 100f);
            // Returning here leaves mapFloorSolid all false and skips the scattered part as well.
            if (localFloors > 0 && localRooms <= 0)
            {
                Debug.LogError($"Zero rooms set for solid floor on depth {depth}.");
                return;
            }

            List<Room> setRooms = new List<Room>();
            // Rooms forcing solid floor are taken first. Each gets a new Room at the same center,
            // so the grouped shape grows independently of the original room's tiles.
            for (int i = tilesAvailableForGeneration.Count - 1; i >= 0; i--)
            {
                if (tilesAvailableForGeneration[i].HasPredefinedParameters && tilesAvailableForGeneration[i].predefinedParameters.forceSolidFloor)
                {
                    setRooms.Add(new Room(tilesAvailableForGeneration[i].center, levelGeneratorData.Bounds, false));
                    tilesAvailableForGeneration.RemoveAt(i);
                }
            }

            // Forced rooms count toward the quota; when they already exceed it, all of them are
            // still kept.
            for (int i = setRooms.Count; i < localRooms; i++)
            {
                if (tilesAvailableForGeneration.Count == 0)
                {
                    Debug.LogError($"Not enough rooms for solid floor on depth {depth}.");
                    break;
                }
                Room room = tilesAvailableForGeneration[UnityEngine.Random.Range(0, tilesAvailableForGeneration.Count)];
                tilesAvailableForGeneration.Remove(room);
                setRooms.Add(new Room(room.center, levelGeneratorData.Bounds, false));
            }

            CellularAutomata cellularAutomata = new CellularAutomata();
            int[,] cellularAutomataPoints = cellularAutomata.GenerateMap(levelGeneratorData.roomsCellularAutomataConfig, levelGeneratorData.Width, levelGeneratorData.Height, 1);
            List<Vector2Int> tilesToCheck = new List<Vector2Int>();
            // Holes of this layer plus every Canyon, WallSolid, Water, Ice and Geothermal tile are
            // passed to each expansion.
            tilesToCheck.AddRange(relevantHoles);
            
            for (int i = 0; i < terrainsMap.GetLength(0); i++)
            {
                for (int j = 0; j < terrainsMap.GetLength(1); j++)
                {
                    if (terrainsMap[i, j] == ETerrainType.Canyon || terrainsMap[i, j] == ETerrainType.WallSolid
                        || terrainsMap[i, j] == ETerrainType.Water || terrainsMap[i, j] == ETerrainType.Ice
                        || terrainsMap[i, j] == ETerrainType.Geothermal)
                    {
                        tilesToCheck.Add(new Vector2Int(i, j));
                    }
                }
            }
            // As in room growth, a pick expands a room by up to its multiplier and counts each
            // step, but a failed expansion still counts.
            for (int i = 0; i < localFloors; i++)
            {
                Room room = setRooms[UnityEngine.Random.Range(0, setRooms.Count)];
                int localSolidFloorValue = Mathf.Min(localFloors - i, room.roomSizeMultiplier);
                i += localSolidFloorValue - 1;
                for(int j = 0; j < localSolidFloorValue;j++)
                {
                    room.RandomlyExpand(ref cellularAutomataPoints, setRooms, levelGeneratorData, tilesToCheck);
                }
            }
            foreach (Room room in setRooms)
            {
                Debug.Log($"Generating {room.tiles.Count} floors in room {room.center}");
                foreach (Vector2Int loc in room.tiles)
                {
                    freeTiles.Remove(loc);
                    // Only Floor becomes FloorSolid terrain; other terrains keep their type while
                    // the mask marks them solid.
                    if (terrainsMap[loc.x, loc.y] == ETerrainType.Floor)
                    {
                        terrainsMap[loc.x, loc.y] = ETerrainType.FloorSolid;
                    }
                    mapFloorSolid[loc.x, loc.y] = true;
                }
            }
            Debug.Log($"Generate other solid floors {allSolidFloors - localFloors}");

            Dictionary<ETerrainType, int> generateInsteadOfEdges = new Dictionary<ETerrainType, int>();
            generateInsteadOfEdges.Add(ETerrainType.FloorSolid, allSolidFloors - localFloors);
            // With 0% outside rooms, every scattered floor goes inside rooms as FloorSolid
            // terrain, which the loop below copies into the mask.
            GenerateOtherTerrains(generateInsteadOfEdges, ref terrainsMap, ref freeTiles, null, rooms, levelGeneratorData, 0, ref mapFloorSolid, levelGeneratorData.solidFloorCellularAutomataConfig);
            for (int y = 0; y < terrainsMap.GetLength(1); y++)
            {
                for (int x = 0; x < terrainsMap.GetLength(0); x++)
                {
                    if (terrainsMap[x, y] == ETerrainType.FloorSolid)
                    {
                        mapFloorSolid[x, y] = true;
                    }
                }
            }
            // Solid floor is cleared from hole tiles: FloorSolid terrain there returns to Floor
            // and the mask is reset. A tile already marked Hole keeps whatever mask flag it had.
            foreach (Vector2Int loc in relevantHoles)
            {
                if (terrainsMap[loc.x, loc.y] == ETerrainType.FloorSolid || mapFloorSolid[loc.x, loc.y])
                {
                    if (terrainsMap[loc.x, loc.y] != ETerrainType.Hole)
                    {
                        mapFloorSolid[loc.x, loc.y] = false;
                        terrainsMap[loc.x, loc.y] = ETerrainType.Floor;
                    }
                }
            }
        }

        /// <summary>
        /// Builds layer 0: rooms from this layer's holes, Ground everywhere, holes split into
        /// visible and hidden, canyon and mountain on room edges and then outside rooms by noise,
        /// resources, a base in the room with the highest StartingValue, then wasteland and sand
        /// with hidden holes covered, and finally anomalies.
        /// </summary>
        private static ETerrainType[,] GenerateReworkedMapSurface(ScenarioData scenarioData, Location[] holes,
            out Location baseLocation, out List<Room> rooms, out bool[,] mapFloorSolid, ref Dictionary<Vector3Int, int> resourcesDensity, out AnomalyData[] anomalies)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            mapFloorSolid = new bool[properties.Width, properties.Height];
            baseLocation = new Location(int.MaxValue, int.MaxValue, 0);

            List<Vector2Int> surfaceHoles = new List<Vector2Int>();
            foreach (Location layerHoles in holes)
            {
                if (layerHoles.z == 0)
                {
                    surfaceHoles.Add(layerHoles.ToVector2Int());
                }
            }

            // The surface passes no upper holes or defined centers, so its rooms without passages
            // sit on random free tiles.
            rooms = GenerateRooms(0, properties, surfaceHoles);

            ETerrainType[,] terrains = new ETerrainType[properties.Width, properties.Height];
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    terrains[i, j] = ETerrainType.Ground;
                }
            }

            List<Vector2Int> freeTiles = new List<Vector2Int>();
            ResetAvailableTiles(ref freeTiles, properties);

            // Hidden hole tiles are not drawn and stay in freeTiles; they are covered later with
            // wasteland or sand, and the base generator also receives them.
            List<Vector2Int> connectionLocations = PlaceHoles(ref terrains, ref freeTiles, surfaceHoles, rooms, properties, 0);
            float[,] perlinMap = GeneratePerlinNoiseMap(properties);
            // Edge leftovers of Canyon and Mountain are placed outside rooms by noise, Canyon from
            // the lowest and Mountain from the highest values.
            GeneratePerlinTerrains(FillRoomEdges(new ETerrainType[] { ETerrainType.Canyon, ETerrainType.Mountain },
                ref terrains, ref freeTiles, perlinMap, rooms, properties, 0, out int wasteLandLeft), ref terrains, GetNonRoomTiles(freeTiles, rooms, true), ref freeTiles, perlinMap);
            GenerateResources(ref terrains, ref freeTiles, rooms, properties, 0, surfaceHoles, ref resourcesDensity);

            // The stable descending sort puts the highest StartingValue first; ties keep the
            // earlier room in list order.
            Room base0 = rooms.OrderByDescending(o => o.StartingValue).ToList()[0];
            Vector2Int baseLocationV = base0.GenerateBaseLocation(connectionLocations);
            baseLocation = new Location(baseLocationV.x, baseLocationV.y, 0);
            freeTiles.Remove(baseLocation.ToVector2Int());

            Dictionary<ETerrainType, int> generateInsteadOfEdges = new Dictionary<ETerrainType, int>();
            // The Wasteland amount is the leftover of roomEdgesMiddleTerrainType after edge
            // filling, not a Wasteland count read directly.
            generateInsteadOfEdges.Add(ETerrainType.Wasteland, wasteLandLeft);
            generateInsteadOfEdges.Add(ETerrainType.Sand, properties.GetTerrainNumber(ETerrainType.Sand, 0));
            GenerateOtherTerrains(generateInsteadOfEdges, ref terrains, ref freeTiles, connectionLocations, rooms, properties,
                properties.sandWastelandPercentOutsideOfRooms, ref mapFloorSolid, properties.sandWastelandCellularAutomataConfig);
            
            // No upper holes exist on the surface, so no tile is excluded for them.
            anomalies = GenerateAnomalies(terrains, scenarioData, 0, rooms);
            return terrains;
        }

        /// <summary>
        /// Sums per-type counts from anomalyToGenerate rows whose first value is this depth. Quark
        /// deposits are skipped unless the scenario has a quark attribute. Predefined rooms place
        /// their own anomalies first and consume those sums; the remaining sums are placed across
        /// the map. A candidate tile must have a terrain that hides the type, must not be Soil or
        /// an arrival hole, and must have no resource tile within 1.5.
        /// </summary>
        private static AnomalyData[] GenerateAnomalies(ETerrainType[,] terrainsMap, ScenarioData scenarioData, int depth, List<Room> rooms, List<Vector2Int> upperHoles = null)
        {
            LevelGeneratorData properties = scenarioData.levelGeneratorData;
            List<AnomalyData> anomalies = new List<AnomalyData>();
            Dictionary<EAnomalyType, int> anomalyData = new Dictionary<EAnomalyType, int>();
            foreach (Set3<int, EAnomalyType, int> data in properties.anomalyToGenerate)
            {
                // The same quark test appears in all three passes, so a disabled quark type never
                // reaches placement.
                if (data.value2 == EAnomalyType.QuarkDeposit
                    && !scenarioData.HasAttribute(EMapAttribute.UnstableQuark)
                    && !scenarioData.HasAttribute(EMapAttribute.StableQuark)
                    && !scenarioData.HasAttribute(EMapAttribute.GenerateQuarks))
                {
                    continue;
                }
                if (depth == data.value1)
                {
                    if (!anomalyData.ContainsKey(data.value2))
                    {
                        anomalyData.Add(data.value2, data.value3);
                    }
                    else
                    {
                        anomalyData[data.value2] += data.value3;
                    }
                }
            }
            if (rooms != null)
            {
                foreach (Room room in rooms)
                {
                    // A room's listed anomalies apply only when its predefined depth equals this
                    // layer.
                    if (!room.HasPredefinedParameters || room.predefinedParameters.depth != depth || room.predefinedParameters.anomalies == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < room.predefinedParameters.anomalies.Length; i++)
                    {
                        if (room.predefinedParameters.anomalies[i].value1 == EAnomalyType.QuarkDeposit
                            && !scenarioData.HasAttribute(EMapAttribute.UnstableQuark)
                            && !scenarioData.HasAttribute(EMapAttribute.StableQuark)
                            && !scenarioData.HasAttribute(EMapAttribute.GenerateQuarks))
                        {
                            continue;
                        }
                        AnomalyInfo info = DataManager.Instance.GetAnomalyData(room.predefinedParameters.anomalies[i].value1);
                        // A room's request is skipped with an error unless this layer's total for
                        // the type covers it.
                        if (!anomalyData.ContainsKey(info.type) || anomalyData[info.type] < room.predefinedParameters.anomalies[i].value2)
                        {
                            Debug.LogError($"Not enough anomalies set to fit predefined room for {info.type} anomaly on {depth} depth");
                            continue;
                        }
                        List<Vector2Int> availableTilesToGenerateHazzard = new List<Vector2Int>();
                        List<ETerrainType> localTypes = new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice, ETerrainType.Mineral, ETerrainType.Geothermal,
                            ETerrainType.Silicon, ETerrainType.RareMetal};
                        foreach (Vector2Int tile in room.tiles)
                        {
                            if (!info.terrainsHidden.Contains(terrainsMap[tile.x, tile.y]) || terrainsMap[tile.x, tile.y] == ETerrainType.Soil)
                            {
                                continue;
                            }
                            if (upperHoles != null && upperHoles.Contains(tile))
                            {
                                continue;
                            }
                            bool sharedNeighbor = false;
                            // The 1.5 radius takes the tiles around the candidate; the candidate
                            // itself is removed so only its surroundings are tested for resources.
                            List<Vector2Int> neighbors = HelperTools.GetLocationsInRadius(tile, 1.5f, properties.Bounds);
                            neighbors.Remove(tile);
                            foreach (Vector2Int neighbor in neighbors) 
                            {
                                ETerrainType terrain = terrainsMap[neighbor.x, neighbor.y];
                                if (localTypes.Contains(terrain))
                                {
                                    sharedNeighbor = true;
                                    break;
                                }
                            }
                            if (sharedNeighbor)
                            {
                                continue;
                            }
                            availableTilesToGenerateHazzard.Add(tile);
                        }
                        if (availableTilesToGenerateHazzard.Count <= 0)
                        {
                            Debug.LogError($"Can't find a free tile in a predefined room for {info.type} anomaly on {depth} depth");
                            continue;
                        }
                        for (int j = 0; j < room.predefinedParameters.anomalies[i].value2; j++)
                        {
                            if (availableTilesToGenerateHazzard.Count == 0)
                            {
                                Debug.LogError($"Not enough free tiles in predefined room for {info.type} anomaly on {depth} depth");
                                break;
                            }
                            Vector2Int tile = availableTilesToGenerateHazzard[UnityEngine.Random.Range(0, availableTilesToGenerateHazzard.Count)];
                            // Spacing by MinAnomalyRadius applies among this room's candidates for
                            // this entry.
                            foreach (Vector2Int loc in HelperTools.GetLocationsInRadius(tile, properties.MinAnomalyRadius, properties.Bounds))
                            {
                                if (availableTilesToGenerateHazzard.Contains(loc))
                                {
                                    availableTilesToGenerateHazzard.Remove(loc);
                                }
                            }
                            anomalies.Add(new AnomalyData(new Location(tile.x, tile.y, depth), info.type, info.rewardForResearch.GetRandom()));
                            // Each placement lowers the layer total, so the map-wide pass places
                            // only the remainder.
                            anomalyData[info.type]--;
                        }
                    }
                }
            }
            foreach (KeyValuePair<EAnomalyType, int> data in anomalyData)
            {
                if (data.Key == EAnomalyType.QuarkDeposit
                    && !scenarioData.HasAttribute(EMapAttribute.UnstableQuark)
                    && !scenarioData.HasAttribute(EMapAttribute.StableQuark)
                    && !scenarioData.HasAttribute(EMapAttribute.GenerateQuarks))
                {
                    continue;
                }
                if (data.Value > 0)
                {
                    List<Vector2Int> availableTilesToGenerateHazzard = new List<Vector2Int>();
                    AnomalyInfo info = DataManager.Instance.GetAnomalyData(data.Key);
                    List<ETerrainType> localTypes = new List<ETerrainType>() { ETerrainType.Water, ETerrainType.Ice, ETerrainType.Mineral, ETerrainType.Geothermal,
                            ETerrainType.Silicon, ETerrainType.RareMetal};
                    for (int x = 0; x < terrainsMap.GetLength(0); x++)
                    {
                        for (int y = 0; y < terrainsMap.GetLength(1); y++)
                        {
                            if (!info.terrainsHidden.Contains(terrainsMap[x, y]) || terrainsMap[x, y] == ETerrainType.Soil)
                            {
                                continue;
                            }
                            if (upperHoles != null && upperHoles.Contains(new Vector2Int(x, y)))
                            {
                                continue;
                            }
                            Vector2Int loc = new Vector2Int(x, y);
                            bool sharedNeighbor = false;
                            List<Vector2Int> neighbors = HelperTools.GetLocationsInRadius(loc, 1.5f, properties.Bounds);
                            neighbors.Remove(loc);
                            foreach (Vector2Int neighbor in neighbors)
                            {
                                ETerrainType terrain = terrainsMap[neighbor.x, neighbor.y];
                                if (localTypes.Contains(terrain))
                                {
                                    sharedNeighbor = true;
                                    break;
                                }
                            }
                            if (sharedNeighbor)
                            {
                                continue;
                            }
                            availableTilesToGenerateHazzard.Add(loc);
                        }
                    }
                    // Candidates near anomalies of the same type already placed by rooms are
                    // cleared; other types may still sit close.
                    foreach (AnomalyData hazzard in anomalies)
                    {
                        if (hazzard.type != data.Key)
                        {
                            continue;
                        }
                        foreach (Vector2Int loc in HelperTools.GetLocationsInRadius(new Vector2Int(hazzard.location.x, hazzard.location.y), properties.MinAnomalyRadius, properties.Bounds))
                        {
                            if (availableTilesToGenerateHazzard.Contains(loc))
                            {
                                availableTilesToGenerateHazzard.Remove(loc);
                            }
                        }
                    }
                    // Places the remainder one by one, clearing candidates within MinAnomalyRadius
                    // after each; if candidates run out, an error is logged and the rest are
                    // dropped.
                    for (int i = 0; i < data.Value; i++)
                    {
                        if (availableTilesToGenerateHazzard.Count <= 0)
                        {
                            Debug.LogError($"Not enough free tiles in a map for {info.type} anomaly on depth {depth}");
                            break;
                        }
                        Vector2Int tile = availableTilesToGenerateHazzard[UnityEngine.Random.Range(0, availableTilesToGenerateHazzard.Count)];
                        foreach (Vector2Int loc in HelperTools.GetLocationsInRadius(tile, properties.MinAnomalyRadius, properties.Bounds))
                        {
                            if (availableTilesToGenerateHazzard.Contains(loc))
                            {
                                availableTilesToGenerateHazzard.Remove(loc);
                            }
                        }
                        anomalies.Add(new AnomalyData(new Location(tile.x, tile.y, depth), info.type, info.rewardForResearch.GetRandom()));
                    }

                }
            }
            return anomalies.ToArray();
        }

        /// <summary>
        /// For the pipelines without rooms: runs the layer overload for every depth, using the
        /// jagged array's length as the layer count.
        /// </summary>
        private static AnomalyData[] GenerateAnomalies(ETerrainType[][,] terrainsMap, ScenarioData properties)
        {
            List<AnomalyData> data = new List<AnomalyData>();
            for (int i = 0; i < terrainsMap.GetLength(0); i++)
            {
                data.AddRange(GenerateAnomalies(terrainsMap[i], properties, i, null));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Decides which holes on a layer stay hidden and draws the rest as Hole tiles, removing
        /// them from freeTiles. Passage rooms are handled first: an invisible passage takes a
        /// hidden slot while any remain, and otherwise is drawn if visible holes are still
        /// available. Remaining holes are shuffled, the first ones fill the hidden quota and the
        /// rest are drawn. Returns the hidden holes.
        /// </summary>
        private static List<Vector2Int> PlaceHoles(ref ETerrainType[,] terrains, ref List<Vector2Int> freeTiles,
                List<Vector2Int> holes, List<Room> rooms, LevelGeneratorData properties, int depth)
        {
            int hiddenHolesNumber = properties.GetHiddenHolesNumber(holes.Count, depth);
            List<Vector2Int> holesLocations = new List<Vector2Int>(holes);
            List<Vector2Int> hiddenHolesLocations = new List<Vector2Int>();
            HelperTools.Shuffle(holesLocations);
            foreach (Room room in rooms)
            {
                if (room.HasPredefinedParameters && room.centerIsPassage)
                {
                    if (!room.predefinedParameters.passageVisible && hiddenHolesNumber > 0)
                    {
                        hiddenHolesNumber--;
                        hiddenHolesLocations.Add(room.center);
                    }
                    else
                    {
                        if (!room.predefinedParameters.passageVisible)
                        {
                            Debug.LogError($"Not enough hidden holes for predefined room on depth {depth}");
                        }
                        // When no visible slot remains the center is not drawn, and skipping the
                        // removal below leaves it in the list, where it may still become hidden or
                        // be drawn later.
                        if (holesLocations.Count - hiddenHolesNumber <= 0)
                        {
                            Debug.LogError($"Not enough holes for predefined room on depth {depth}");
                            continue;
                        }
                        terrains[room.center.x, room.center.y] = ETerrainType.Hole;
                        freeTiles.Remove(room.center);
                    }
                    // Removed so the passage is not counted again. With 5 holes, 2 hidden and one
                    // invisible passage, the passage takes one hidden slot, one of the other 4
                    // becomes hidden, and 3 are drawn.
                    holesLocations.Remove(room.center);
                }
            }
            if (holesLocations.Count < hiddenHolesNumber)
            {
                Debug.LogError("Not enough holes to place hidden holes");
            }
            HelperTools.Shuffle(holesLocations);
            for (int i = 0; i < hiddenHolesNumber && holesLocations.Count > 0; i++)
            {
                hiddenHolesLocations.Add(holesLocations[0]);
                holesLocations.RemoveAt(0);
            }
            foreach (Vector2Int loc in holesLocations)
            {
                terrains[loc.x, loc.y] = ETerrainType.Hole;
                freeTiles.Remove(loc);
            }
            return hiddenHolesLocations;
        }

        /// <summary>
        /// Samples Unity's Perlin noise at an offset drawn per call, so every map gets a different
        /// region; perlinNoiseCoordinateMultiplier sets how quickly values change between tiles.
        /// Values are clamped to 0..1, which the 0.5 split in FillRoomEdges relies on.
        /// </summary>
        private static float[,] GeneratePerlinNoiseMap(LevelGeneratorData properties)
        {
            // Two draws from the global generator, so every noise map advances the seeded sequence
            // used by later steps.
            Vector2 randomOffset = new Vector2(UnityEngine.Random.Range(-10000, 10000f), UnityEngine.Random.Range(-10000, 10000f));
            float[,] perlinMap = new float[properties.Width, properties.Height];
            for (int i = 0; i < properties.Width; i++)
            {
                for (int j = 0; j < properties.Height; j++)
                {
                    perlinMap[i, j] = Mathf.Clamp(Mathf.PerlinNoise(randomOffset.x + i * properties.perlinNoiseCoordinateMultiplier,
                        randomOffset.y + j * properties.perlinNoiseCoordinateMultiplier), 0, 1);
                }
            }
            return perlinMap;
        }

        /// <summary>
        /// Generates holes for layers 0 through MaxDepth - 2, none from the last layer. Holes on a
        /// layer are kept at least the minimum radius apart, and tiles near a hole are also removed
        /// from the next layer's pool, so holes of adjacent layers do not stack. Uses a seed
        /// derived from the map seed and restores the prior random state at the end.
        /// </summary>
        public static Location[] GenerateHoles(LevelGeneratorData levelGeneratorData, string seed)
        {
            UnityEngine.Random.State origState = UnityEngine.Random.state;
            // Adding the hash of "Holes" gives a sequence separate from the map's own.
            UnityEngine.Random.InitState((seed.GetStableHashCode() + "Holes".GetStableHashCode()));
            List<Location> generatedLocations = new List<Location>();
            // One pool per layer that can hold holes; MaxDepth 1 gives none and an empty result.
            List<Vector2Int>[] availableTiles = new List<Vector2Int>[levelGeneratorData.MaxDepth - 1];
            for (int i = 0; i < levelGeneratorData.MaxDepth - 1; i++)
            {
                int randomHolesNumber = levelGeneratorData.GetRandomHolesNumber(i);
                if (i == 0)
                {
                    availableTiles[i] = new List<Vector2Int>();
                    ResetAvailableTiles(ref availableTiles[i], levelGeneratorData);
                }
                // The next layer's pool is created fresh here, before this layer's holes remove
                // their surroundings from it; the current layer's pool was made in the previous
                // iteration and already excludes tiles near the holes above.
                if (i < levelGeneratorData.MaxDepth - 2)
                {
                    availableTiles[i + 1] = new List<Vector2Int>();
                    ResetAvailableTiles(ref availableTiles[i + 1], levelGeneratorData);
                }
                for (int j = 0; j < randomHolesNumber; j++)
                {
                    if (availableTiles[i].Count == 0)
                    {
                        Debug.LogError($"Can't generate a proper hole #{j + 1} at layer {-i}.");
                        // Without space left, one hole is still placed at a random tile with no
                        // spacing, then this layer stops.
                        generatedLocations.Add(new Location(UnityEngine.Random.Range(0, levelGeneratorData.Width), UnityEngine.Random.Range(0, levelGeneratorData.Height), i));
                        break;
                    }
                    Vector2Int loc = availableTiles[i][UnityEngine.Random.Range(0, availableTiles[i].Count)];
                    generatedLocations.Add(new Location(loc.x, loc.y, i));
                    // The radius comes from GetMinHolesRadius given the map area, width times
                    // height.
                    foreach (var neighbor in HelperTools.GetLocationsInRadius(loc, levelGeneratorData.GetMinHolesRadius(levelGeneratorData.Height * levelGeneratorData.Width), levelGeneratorData.Bounds))
                    {
                        availableTiles[i].Remove(neighbor);
                        if (i < levelGeneratorData.MaxDepth - 2)
                        {
                            availableTiles[i + 1].Remove(neighbor);
                        }
                    }
                }
            }
            // Restoring the state means generating holes does not shift the random sequence the
            // caller was using.
            UnityEngine.Random.state = origState;
            return generatedLocations.ToArray();
        }
    }
}
