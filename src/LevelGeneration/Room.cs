/*
 * Grows one room tile by tile on a level grid. It starts from a center, and each RandomlyExpand
 * call claims one edge tile, writes Ground into the shared cellular map and refreshes the edge
 * set. The room keeps two pools, free tiles for any placement and free resource tiles, and the
 * resource pool is thinned around holes and around each placed resource. ConnectTo links rooms on
 * both sides, spreads the connected flag and returns an A* path between centers. Value and
 * StartingValue score a room from its placed resources and size multiplier.
 */
using System.Collections.Generic;
using UnityEngine;
using static LevelGeneratorData;

namespace LevelGeneration
{
    public class Room : System.IComparable<Room>
    {
        //Tiles that belong to a room
        public List<Vector2Int> tiles;
        //Tiles a resource can be put on
        private List<Vector2Int> freeResourceTiles;
        //Free tiles that res will always be randomly placed on
        private List<Vector2Int> freeTiles;
        //Tiles that can be expanded from
        public List<Vector2Int> edgeTiles;
        //A tile representing the center of the room.
        public Vector2Int center;
        /// <summary>
        /// Tile count, kept in step with tiles by the constructor and RandomlyExpand; CompareTo
        /// orders rooms by it.
        /// </summary>
        private int roomSize;
        /// <summary>
        /// Grid size used to clip neighbour lookups and radius searches, and to size the map built
        /// in ConnectTo.
        /// </summary>
        private Vector2Int bounds;
        public int roomSizeMultiplier = 1;
        /// <summary>
        /// Direct links made by ConnectTo, stored on both rooms; the IsConnected setter spreads
        /// through them.
        /// </summary>
        private List<Room> connectedRooms = new List<Room>();
        public bool centerIsPassage;
        private bool isConnected;
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                // On a false-to-true change the field is set before visiting neighbours, so a
                // neighbour that links back already sees true and stops, which keeps cycles from
                // recursing forever. Setting false changes only this room and spreads nothing.
                if (!isConnected && value)
                {
                    isConnected = value;
                    //Connect all other rooms that connect
                    foreach(Room room in connectedRooms)
                    {
                        room.IsConnected = value;
                    }
                }
                isConnected = value;
            }
        }
        /// <summary>
        /// Mark rooms connected which contain a hole between
        /// </summary>
        public void InitConnection(List<Vector2Int> holes)
        {
            // Writes the field, not the property, so linked rooms are not marked here; one tile
            // that is a hole is enough to mark the room.
            foreach (Vector2Int tile in tiles)
            {
                if (holes.Contains(tile))
                {
                    isConnected = true;
                    return;
                }
            }
        }
        private List<ETerrainType> resourcesAvailable = new List<ETerrainType>();

        private bool hasPredefinedParameters;
        public PredefinedRoom predefinedParameters;

        /// <summary>
        /// Private so every room is built with a center and bounds, which the tile lists and
        /// neighbour checks depend on.
        /// </summary>
        private Room()
        {
            //Not allowed
        }

        public Room(Vector2Int center, Vector2Int bounds, bool centerIsPassage)
        {
            roomSizeMultiplier = 1;

            this.center = center;
            this.bounds = bounds;
            // tiles and edgeTiles must exist before GetTilesAround, which reads both; at this
            // point it returns the center's in-bounds orthogonal neighbours.
            tiles = new List<Vector2Int> { center };
            freeResourceTiles = new List<Vector2Int> { center };
            freeTiles = new List<Vector2Int>() { center };

            edgeTiles = new List<Vector2Int>();
            edgeTiles.AddRange(GetTilesAround(center));
            roomSize = 1;
            this.centerIsPassage = centerIsPassage;
        }

        /// <summary>
        /// Estimate how much value does the room have.
        /// </summary>
        public int Value
        {
            get
            {
                // Starts at twice the size multiplier and adds a weight for each placed resource,
                // counting repeats; other terrain adds nothing. For example, multiplier 1 with
                // Water and RareMetal gives 2 + 4 + 6 = 12.
                int value = roomSizeMultiplier * 2;
                foreach(ETerrainType availableResource in resourcesAvailable)
                {
                    switch (availableResource)
                    {
                        case ETerrainType.Geothermal:
                            value += 4;
                            break;
                        case ETerrainType.Ice:
                            value += 3;
                            break;
                        case ETerrainType.Water:
                            value += 4;
                            break;
                        case ETerrainType.Mineral:
                            value += 2;
                            break;
                        case ETerrainType.Silicon:
                            value += 2;
                            break;
                        case ETerrainType.RareMetal:
                            value += 6;
                            break;
                    }
                }
                return value;
            }
        }

        public int StartingValue
        {
            get
            {
                // Each weight exceeds all smaller ones combined (16 > 8 + 4 + 2), so rooms rank by
                // water or ice first, then mineral, size and silicon. Water replaces the ice bonus
                // rather than adding to it; Water, Mineral and multiplier 2 give 32 + 8 + 4 = 44.
                int value = 0;

                if(resourcesAvailable.Contains(ETerrainType.Water))
                {
                    value += 32;
                }
                else if(resourcesAvailable.Contains(ETerrainType.Ice))
                {
                    value += 16;
                }
                if(resourcesAvailable.Contains(ETerrainType.Mineral))
                {
                    value += 8;
                }
                if(roomSizeMultiplier > 1)
                {
                    value += 4;
                }
                if(resourcesAvailable.Contains(ETerrainType.Silicon))
                {
                    value += 2;
                }
                return value;
            }
        }

        public void ResetFreeTIles(List<Vector2Int> availableMapTiles, List<Vector2Int> holes)
        {
            //Open spaces should not get resources around them    
            List<Vector2Int> ignoredTiles = new List<Vector2Int>();
            foreach(Vector2Int hole in holes)
            {
                // Collects the tiles HelperTools returns within radius 1.5 of each hole;
                // duplicates from nearby holes are harmless because the list is only searched.
                ignoredTiles.AddRange(HelperTools.GetLocationsInRadius(hole, 1.5f, bounds));
            }

            //Remove tiles that were added to the map after the init (other rooms, passage tiles)
            for (int i = freeTiles.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt doesn't shift unvisited entries. The same index is
                // used on both pools, so they must still hold the same tiles in the same order, as
                // they do while only the constructor and RandomlyExpand have added to them. Tiles
                // near holes leave only the resource pool.
                if(!availableMapTiles.Contains(freeTiles[i]))
                {
                    freeResourceTiles.RemoveAt(i);
                    freeTiles.RemoveAt(i);
                }
                else if(ignoredTiles.Contains(freeTiles[i]))
                {
                    freeResourceTiles.RemoveAt(i);
                }
            }
        }
     
        public bool AddResourceRandomly(ETerrainType terrain, out Vector2Int tileToSpawn)
        {
            tileToSpawn = Vector2Int.zero;
            // An empty resource pool returns false with tileToSpawn left at zero.
            if (freeResourceTiles.Count == 0)
            {
                return false;
            }

            tileToSpawn = freeResourceTiles[Random.Range(0, freeResourceTiles.Count)];

            resourcesAvailable.Add(terrain);
            //Create a zone arround as well
            foreach(Vector2Int tile in HelperTools.GetLocationsInRadius(tileToSpawn, 3.0f, bounds))
            {
                // Clears the resource pool around the chosen tile so the next resource lands
                // farther away, while those tiles stay in freeTiles for other placements.
                if (freeResourceTiles.Contains(tile))
                {
                    freeResourceTiles.Remove(tile);
                }
            }
            freeTiles.Remove(tileToSpawn);
            return true;
        }

        internal void AddPredefinedParameters(PredefinedRoom roomProperties)
        {
            // The first parameters set are kept; later calls are ignored.
            if(HasPredefinedParameters)
            {
                return;
            }
            hasPredefinedParameters = true;
            predefinedParameters = roomProperties;
        }

        public bool HasPredefinedParameters { get { return hasPredefinedParameters; } }

        /// <summary>
        /// For random island openings
        /// </summary>
        public bool AddTerrainRandomly(int[,] map, int allowedType, out Vector2Int tileToSpawn)
        {
            tileToSpawn = Vector2Int.zero;
            List<Vector2Int> availableTiles = new List<Vector2Int>();
            foreach (Vector2Int tile in freeTiles)
            {
                // Prefers free tiles already holding allowedType; map itself is never written.
                if (map[tile.x, tile.y] == allowedType)
                {
                    availableTiles.Add(tile);
                }
            }
            if(availableTiles.Count == 0)
            {
                // Falls back to any free tile, so false means only that freeTiles is empty.
                if(freeTiles.Count == 0)
                {
                    return false;
                }
                //Use any free tile
                tileToSpawn = freeTiles[Random.Range(0, freeTiles.Count)];
            }
            else
            {
                tileToSpawn = availableTiles[Random.Range(0, availableTiles.Count)];
            }
            freeTiles.Remove(tileToSpawn);
            return true;
        }

        public Vector2Int GenerateBaseLocation(List<Vector2Int> ignoredList)
        {
            Vector2Int location = Vector2Int.zero;
            //Center is fine
            if (!ignoredList.Contains(center) && freeTiles.Contains(center))
            {
                location = center;
            }
            else
            {
                //Otherwise pick any free tile that is not ignored
                List<Vector2Int> availableTiles = new List<Vector2Int>();
                foreach(Vector2Int tile in freeTiles)
                {
                    if(!ignoredList.Contains(tile))
                    {
                        availableTiles.Add(tile);
                    }
                }
                // Random.Range with int bounds excludes the upper one. If no free tile lies
                // outside ignoredList, the list is empty and indexing it throws, so callers need
                // at least one such tile.
                location = availableTiles[Random.Range(0, availableTiles.Count)];
            }
            freeTiles.Remove(location);
            return location;
        }

        List<Vector2Int> GetTilesAround(Vector2Int fromTile)
        {
            List<Vector2Int> tilesAround = new List<Vector2Int>();

            // Keeps each orthogonal neighbour that HelperTools.IsInSquare accepts for bounds and
            // that isn't already in the room.
            Vector2Int testedTile = fromTile + new Vector2Int(1, 0);
            if(HelperTools.IsInSquare(testedTile, bounds) && !tiles.Contains(testedTile))
            {
                tilesAround.Add(testedTile);
            }
            testedTile = fromTile + new Vector2Int(-1, 0);
            if (HelperTools.IsInSquare(testedTile, bounds) && !tiles.Contains(testedTile))
            {
                tilesAround.Add(testedTile);
            }
            testedTile = fromTile + new Vector2Int(0, 1);
            if (HelperTools.IsInSquare(testedTile, bounds) && !tiles.Contains(testedTile))
            {
                tilesAround.Add(testedTile);
            }
            testedTile = fromTile + new Vector2Int(0, -1);
            if (HelperTools.IsInSquare(testedTile, bounds) && !tiles.Contains(testedTile))
            {
                tilesAround.Add(testedTile);
            }
            //Don't take these tiles which are in edge tiles
            for (int i = tilesAround.Count - 1; i >= 0; i--)
            {
                // Dropping tiles already in edgeTiles keeps that list free of duplicates when the
                // result is appended to it.
                if (edgeTiles.Contains(tilesAround[i]))
                {
                    tilesAround.RemoveAt(i);
                }
            }

            return tilesAround;
        }

        bool IsIntersectingEdge(Vector2Int tile)
        {
            return edgeTiles.Contains(tile);
        }

        int GetTilesNumInArea(Vector2Int centerTile, int tileCode, int[,] cellularMap)
        {
            // Counts matching cells in the 3x3 block including centerTile itself and skips cells
            // outside bounds, so the result runs from 0 to 9.
            int result = 0;
            for (int scanX = -1; scanX <= 1; ++scanX)
            {
                for (int scanY = -1; scanY <= 1; ++scanY)
                {
                    Vector2Int scannedTile = centerTile + new Vector2Int(scanX, scanY);
                    if (HelperTools.IsInSquare(scannedTile, bounds))
                    {
                        if (cellularMap[scannedTile.x, scannedTile.y] == tileCode)
                        {
                            result++;
                        }
                    }
                }
            }
            return result;
        }

        public bool RandomlyExpand(ref int[,] cellularMap, List<Room> otherRooms, LevelGeneratorData generatorInfo, List<Vector2Int> ignoredTiles = null)
        {
            List<Vector2Int> availableTilesToExpand = new List<Vector2Int>(edgeTiles);
            if (ignoredTiles != null)
            {
                //Now will not grow in the direction of the ignored tiles.
                foreach (Vector2Int ignoredTile in ignoredTiles)
                {
                    availableTilesToExpand.Remove(ignoredTile);
                }
            }
            // Shuffled so the room grows in a random direction.
            HelperTools.Shuffle(availableTilesToExpand);

            Vector2Int chosenTile = Vector2Int.zero;
            bool directionFound = false;

            foreach (Vector2Int tile in availableTilesToExpand)
            {
                //Should not be collided directly with other rooms
                List<Vector2Int> surroundingTiles = GetTilesAround(tile);
                // surroundingTiles are the candidate's outward neighbours; if any lies on another
                // room's edge list, growing there would bring the two rooms into contact.
                bool directionIsBlocked = false;
                foreach (Room otherRoom in otherRooms)
                {
                    if (otherRoom != this)
                    {
                        foreach (Vector2Int surroundingTile in surroundingTiles)
                        {
                            if (otherRoom.IsIntersectingEdge(surroundingTile))
                            {
                                directionIsBlocked = true;
                                break;
                            }
                        }
                        if (directionIsBlocked)
                        {
                            break;
                        }
                    }
                }
                if (!directionIsBlocked)
                {
                    // Each unblocked candidate overwrites the choice. The loop stops early at one
                    // with at least minNeighborsForRoomsExpansion Ground cells around it;
                    // otherwise the last unblocked candidate in shuffled order is used.
                    chosenTile = tile;
                    directionFound = true;
                    if (GetTilesNumInArea(tile, (int)ETerrainType.Ground, cellularMap) >= generatorInfo.minNeighborsForRoomsExpansion)
                    {
                        break;
                    }
                }
            }
            if (!directionFound)
            {
                // Every candidate was blocked, or none was left after removing ignoredTiles; the
                // map and lists stay unchanged.
                return false;
            }
            // Carves the tile into the map, moves it from the edge set into the room and both free
            // pools, then adds its new outer neighbours as edges.
            cellularMap[chosenTile.x, chosenTile.y] = (int)ETerrainType.Ground;
            edgeTiles.Remove(chosenTile);
            tiles.Add(chosenTile);
            freeTiles.Add(chosenTile);
            freeResourceTiles.Add(chosenTile);
            edgeTiles.AddRange(GetTilesAround(chosenTile));
            roomSize++;
            return true;
        }

        public int CompareTo(Room otherRoom)
        {
            // Reversed comparison, so sorting puts larger rooms first; sizes 3 and 7 sort as 7, 3.
            return otherRoom.roomSize.CompareTo(roomSize);
        }

        public bool HasTile(Vector2Int tile)
        {
            return tiles.Contains(tile);
        }

        public int GetSqrDistanceTo(Room otherRoom)
        {
            // Squared distance avoids a square root; centers (0,0) and (3,4) give 25.
            return (center - otherRoom.center).sqrMagnitude;
        }

        public List<Vector2Int> ConnectTo(Room closestRoom)
        {
            // A link in either direction returns null and computes no path.
            if (connectedRooms.Contains(closestRoom) || closestRoom.connectedRooms.Contains(this))
            {
                return null;
            }
            closestRoom.connectedRooms.Add(this);
            connectedRooms.Add(closestRoom);
            //Connect rooms
            if(closestRoom.isConnected || isConnected)
            {
                //They're all connected now
                IsConnected = true;
                // Going through the property spreads the flag to every room reachable through
                // links.
                closestRoom.IsConnected = true;
            }
            // The path is searched on a freshly generated map of bounds size, not on the level's
            // cellular map.
            Pathfinding.AStarPathfinding pathfinding = new Pathfinding.AStarPathfinding();
            CellularAutomata cellularAutomata = new CellularAutomata();
            int[,] cellularMap = cellularAutomata.GenerateMap(new CellularAutomata.Configuration(0, 1), bounds.x, bounds.y, smoothingProcesses: 4);
            return pathfinding.FindPath(center, closestRoom.center, cellularMap);
        }

        public bool IsConnectedTo(Room otherRoom)
        {
            // Only direct links count; two rooms joined through a third return false.
            return connectedRooms.Contains(otherRoom);
        }
    }
}
