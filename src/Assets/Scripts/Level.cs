/*
 * Builds and runs a layered tile map: one grid of Tile objects per depth, plus border, slice,
 * grid-line, discovery and shadow sprites, kept in step with a LevelData record that holds the
 * saved tiles and flat per-cell maps. A level is built either from generator output in
 * LoadRandomLevel or from saved data in SetState. Both set the static isSpawningLevel while
 * SpawnLevel creates the tiles, and every other per-tile method needs that step done first. Tiles
 * call back into OnApplyTerrain when their terrain changes, which spreads soil, shadow, anomaly
 * and discovery effects to neighbours. Discovery methods edit EDiscovery flags in
 * data.mapDiscovery and redraw per-layer textures, while the static DustStormTurn and WinterTurn
 * schedule events from the game seed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Sirenix.Serialization;
using LevelGeneration;
using System.Collections;

/// <summary>
/// Keeps the live tile objects of every depth layer in _tiles[z][x, y] alongside the LevelData they
/// are saved to. GetState and SetState convert between the two, and every per-tile method below
/// assumes one of the spawn paths has already filled _tiles.
/// </summary>
public class Level : ISerializable
{
    #region Serializable
    /// <summary>
    /// Scenario settings read by DustStormTurn. Storm starts are spaced storm_expected_duration +
    /// storm_break turns apart, beginning at first_storm_turn.
    /// </summary>
    [System.Serializable]
    public class DustStormInfo
    {
        public DustStormInfo()
        {

        }
        // Dust Storm
        public bool randomizeStart;
        /// <summary>
        /// A value below 2 makes DustStormTurn never produce a storm. With the defaults 6, 6 and
        /// 31, storms start on turns 31, 43, 55 and so on, before any random start offset.
        /// </summary>
        public int storm_expected_duration = 6;
        public int storm_break = 6;
        public float storm_radius = 7;
        public int first_storm_turn = 31;
    }
    /// <summary>
    /// Scenario settings read by WinterTurn. Winters are centred on multiples of fullCycleDuration
    /// shifted by startCycleOffest, last winterDuration turns, and are moved by a random offset of
    /// up to winterStartMaxOffset turns either way.
    /// </summary>
    [System.Serializable]
    public class WinterInfo
    {
        [Tooltip("Only for debug, not working properly")]
        public bool activeOnStart;
        public int startCycleOffest;

        [Tooltip("Includes winter duration")]
        public int fullCycleDuration = 32;
        public int winterDuration = 8;
        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so WinterTurn draws offsets from
        /// -2 to 2 with the default of 2.
        /// </summary>
        public int winterStartMaxOffset = 2;
    }
    /// <summary>
    /// Rebuilds data.tiles from scratch on every call by asking each live tile for its TileData and
    /// storing it at the flat index Location.ToIndex(Dimension). It then returns the LevelData
    /// instance held in data.
    /// </summary>
    public IData GetState()
    {
        // Sized from the stored width, height and depth, which must match the _tiles grids the
        // loops walk.
        data.tiles = new TileData[data.width * data.height * data.depth];
        for (int z = 0; z < _tiles.Length; z++)
        {
            for (int x = 0; x < _tiles[z].GetLength(0); x++)
            {
                for (int y = 0; y < _tiles[z].GetLength(1); y++)
                {
                    data.tiles[new Location(x, y, z).ToIndex(Dimension)] = (TileData)_tiles[z][x, y].GetState();
                }
            }
        }
        return data;
    }

    /// <summary>
    /// Restores a saved level: it rebuilds tile objects from the saved terrain, restores buildings,
    /// redisplays a dust storm that is still active, then refreshes every tile. isSpawningLevel
    /// stays true until buildings and the storm are restored, so OnApplyTerrain and ScanHole skip
    /// their gameplay side effects during the rebuild.
    /// </summary>
    public void SetState(IData levelData)
    {
        isSpawningLevel = true;
        data = (LevelData)levelData;
        // Must be set before SpawnLevel, which reads each tile's saved value from data.tiles only
        // when IsSetted is true. Otherwise it would look for a resource density map.
        data.IsSetted = true;

        // Spawn level
        ETerrainType[][,] terrainTypes = LoadMap(data);
        // Water terraforming is skipped because the saved terrain already contains the soil it
        // would create. Mountain shadows are still reapplied, since applyMountainsShadows keeps
        // its default of true.
        SpawnLevel(terrainTypes, data.width, data.height, data.depth, out lineHolders, false);
        SpawnDiscoveryMapsView();


        // Spawn buildings
        foreach (TileData t in data.tiles)
        {
            if (t.buildings != null)
            {
                foreach (BuildingData b in t.buildings)
                {
                    GetTile(t.location).SpawnBuilding(b, b.penalties);
                }
            }
        }
        foreach (TileData t in data.tiles)
        {
            if (t.buildings != null)
            {
                foreach (BuildingData b in t.buildings)
                {
                    Tile tile = GetTile(t.location);
                    BuildingInfo buildingInfo = DataManager.Instance.GetBuildingInfo(b.type);
                    // The display is looked up by the building's layer and shown at its saved
                    // level; whether that level is above zero is passed as a separate flag.
                    BuildingDisplay buildingDisplay = tile.GetBuildingDisplay(buildingInfo.layerType, true);
                    buildingDisplay.ShowDisplay(buildingInfo, b.level > 0, b.level, buildingDisplay.Building.EnabledModifier, false);
                    tile.UpdateOrder();
                }
            }
        }

        // Display Dust Storm
        if (data.dustStormEvent != null)
        {
            // A saved storm that is no longer active is dropped from the data instead of being
            // shown.
            if (data.dustStormEvent.isActive)
            {
                DisplayDustStorm(data.dustStormEvent);
            }
            else
            {
                data.dustStormEvent = null;
            }
        }

        GameManager.Instance.PlayData.UpdateColony();

        // Cleared before the final refresh, so each tile redraws its terrain once spawning is
        // over.
        isSpawningLevel = false;
        foreach (Tile[,] tiles in _tiles)
        {
            int xMax = tiles.GetUpperBound(0);
            int yMax = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= xMax; ++x)
            {
                for (int y = tiles.GetLowerBound(1); y <= yMax; ++y)
                {
                    var tile = tiles[x, y];
                    tile.RefreshDisplayTerrain();
                }
            }
        }
    }
    #endregion



    private LevelData data;
    /// <summary>
    /// Static, so it is shared by every Level instance. While true, OnApplyTerrain skips anomaly
    /// changes, terrain progression counting and the flat-map achievement, and ScanHole skips
    /// redrawing the discovery texture.
    /// </summary>
    public static bool isSpawningLevel = false;

    // Prefabs
    private GameObject tilePrefab, linePrefab, borderTilePrefab, discoveryPrefab, stormTilePrefab, hurricanePrefab;

    // Holders
    private Transform[] lineHolders;
    /// <summary>
    /// Last value passed to ToggleLinesDisplay. It is used only to ignore repeated calls with the
    /// same value.
    /// </summary>
    private bool displayLines;

    // Typed level arrays
    private Transform[] _levelHolders, _tileHolders, _borderHolders, _sliceHolders, _lineHolders;
    /// <summary>
    /// Indexed [z][x, y]: one width-by-height grid per depth layer. z = 0 is the layer that the
    /// achievement and winter methods read.
    /// </summary>
    private Tile[][,] _tiles = null;

    /// <summary>
    /// _borderTiles has one array per depth. _sliceTiles has depth + 1 entries, the extra one
    /// holding the slice row spawned after the deepest layer.
    /// </summary>
    private SpriteRenderer[][] _borderTiles;
    private SpriteRenderer[][] _sliceTiles;
    private List<WorldLine>[] _horizontalLines;
    private List<WorldLine>[] _verticalLines;



    // HAPPINESS
    private bool isShowingHappiness = false;



    // SCENARIO
    #region Scenario
    // Dust Storm
    private DustStormDisplay dustStorm;



    #endregion



    #region Discovery
    /// <summary>
    /// One texture and one sprite per depth layer, both drawn by RefreshDiscoveryMapView from
    /// data.mapDiscovery.
    /// </summary>
    private Texture2D[] _discoveryTextures;
    private SpriteRenderer[] _discoveryPlanes;
    /// <summary>
    /// Remember the last location scanned by ScanLocation and how many times in a row it has been
    /// scanned, so repeated scans of one spot reach further each time.
    /// </summary>
    private Location lastScanLoc;
    private int lastScanStep;
    /// <summary>
    /// Static and starting true, so the infographics state is shared by all Level instances and
    /// carries over when a new level is built.
    /// </summary>
    private static bool isDisplayingInfographics = true;
    #region Scanner Layer
    private bool isShowingScannerLayer = false;
    #endregion
    #region Shadows
    /// <summary>
    /// One texture per depth with one pixel per tile: black for wall terrain and white otherwise.
    /// </summary>
    private Texture2D[] _shadowsTextures;
    private SpriteRenderer[] _shadowsPlanes;
    #endregion
    #endregion

    #region Constructor
    private Level()
    {
    }
    /// <summary>
    /// Stores the prefabs only. No scene objects exist until LoadRandomLevel or SetState spawns the
    /// level.
    /// </summary>
    public Level(LevelData levelData, GameObject tilePrefab, GameObject linePrefab, GameObject discoveryPrefab, GameObject borderTilePrefab, GameObject stormTilePrefab, GameObject hurricanePrefab)
    {
        this.data = levelData;
        this.linePrefab = linePrefab;
        this.tilePrefab = tilePrefab;
        this.discoveryPrefab = discoveryPrefab;
        this.stormTilePrefab = stormTilePrefab;
        this.hurricanePrefab = hurricanePrefab;
        this.borderTilePrefab = borderTilePrefab;
    }

    #endregion

    /// <summary>
    /// Builds a new Location from the stored size on every access, with x as width, y as height and
    /// z as depth.
    /// </summary>
    public Location Dimension
    {
        get
        {
            return new Location(data.width, data.height, data.depth);
        }
    }

    #region Tile Refresh Methods
    /// <summary>
    /// Clears the error, warning and outline markers on every tile of every layer, and redraws the
    /// real terrain of tiles marked dirty. DisplayTerraform calls this first so the previous
    /// preview is undone before a new one is drawn.
    /// </summary>
    public void ResetTilesUI()
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].ToggleErrorTileUI(false, Tile.EBuildError.None);
                    _tiles[z][x, y].ToggleWarningTileUI(false, Tile.EBuildWarning.None);
                    _tiles[z][x, y].ToggleSpriteOutline(false, false, false);

                    if (_tiles[z][x, y].IsDirty)
                    {
                        _tiles[z][x, y].DisplayTerrain(_tiles[z][x, y].TerrainType, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Indexes _tiles directly, so each location must lie inside the level.
    /// </summary>
    public void RefreshTiles(List<Location> locations)
    {
        for (int i = 0; i < locations.Count; i++)
        {
            _tiles[locations[i].z][locations[i].x, locations[i].y].RefreshDisplayTerrain();
        }
    }
    /// <summary>
    /// Forwards the same coefficient to every tile on every depth layer.
    /// </summary>
    public void SetDepositValueEngineerBonus(float valueCoef)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < data.width; x++)
            {
                for (int y = 0; y < data.height; y++)
                {
                    _tiles[z][x, y].SetDepositValueEngineerBonus(valueCoef);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Reapplies the layer already stored in data.
    /// </summary>
    public void UpdateLayer()
    {
        OnLayerChange(data.layer);
    }

    /// <summary>
    /// Stores the new layer in data so UpdateLayer can reapply it later. It turns the low-pass
    /// sound filter on only for the Energy, People and Water layers, then lets each tile on every
    /// depth switch its display and re-sort.
    /// </summary>
    public void OnLayerChange(ELayerType layerType)
    {
        data.layer = layerType;

        SoundManager.ToggleLowpass(layerType == ELayerType.Energy || layerType == ELayerType.People || layerType == ELayerType.Water);

        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < data.width; x++)
            {
                for (int y = 0; y < data.height; y++)
                {
                    _tiles[z][x, y].OnLayerChange(layerType);

                    _tiles[z][x, y].UpdateOrder();
                }
            }
        }
    }

    /// <summary>
    /// Only tiles on the selected depth receive camera updates. z is zeroed first so only the XY
    /// position reaches them.
    /// </summary>
    public void OnCameraMove(Vector3 pos)
    {
        pos.z = 0;
        for (int x = 0; x < data.width; x++)
        {
            for (int y = 0; y < data.height; y++)
            {
                _tiles[SelectedDepth][x, y].OnCameraMove(pos);
            }
        }
    }

    /// <summary>
    /// Makes one depth layer visible. Its tiles, border, discovery and shadow planes are shown and
    /// those of all other layers hidden, and deeper layers show only their slice edges. Tile edge
    /// lines appear only on the selected layer, and only when Config.showTilesEdges is set. Every
    /// tile of the layer then refreshes for the depth and, when an input handler exists, for the
    /// current camera position.
    /// </summary>
    public void SelectDepth(int depth)
    {
        // Wraps a depth at or beyond data.depth back into range: with 4 layers, a request for 5
        // selects layer 1.
        depth %= data.depth;
        SelectedDepth = depth;
        for (int i = 0; i < data.depth; i++)
        {
            _tileHolders[i].gameObject.SetActive(i == depth);
            _borderHolders[i].gameObject.SetActive(i == depth);
            // A slice holder is shown for layers below the selected one, up to
            // Config.numberOfVisibleUndegroundLayersEdges layers deep. With that set to 1 and
            // layer 0 selected, only layer 1's slice is shown.
            _sliceHolders[i].gameObject.SetActive(i > depth && i - depth <= Config.numberOfVisibleUndegroundLayersEdges);
            _lineHolders[i].gameObject.SetActive(i == depth && Config.showTilesEdges);
            _discoveryPlanes[i].gameObject.SetActive(i == depth);
            _shadowsPlanes[i].gameObject.SetActive(i == depth);
        }

        // Positions the extra slice holder that sits below the deepest layer. With 4 layers, layer
        // 0 selected and 1 visible slice layer, min(0 + 1, 3) = 1 gives 2 * (3 - 1) = 4, so it
        // moves to y = 4 * 32 = 128. Once the visible range reaches the deepest layer, the result
        // is 0.
        int sliceDepth = 2 * (data.depth - 1 - Mathf.Min(depth + Config.numberOfVisibleUndegroundLayersEdges, data.depth - 1));
        _sliceHolders[_sliceHolders.Length - 1].transform.position = new Vector3(0, sliceDepth * 32);

        GameInputHandler gameInputHandler = GameInputHandler.Instance;
        for (int x = 0; x < data.width; x++)
        {
            for (int y = 0; y < data.height; y++)
            {
                _tiles[depth][x, y].OnRefreshDepth();
                if (gameInputHandler)
                {
                    _tiles[depth][x, y].OnCameraMove(gameInputHandler.CameraBehavior.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Returns early when the requested value equals the stored one. Otherwise each holder is made
    /// active only when its index equals GameInputHandler.currentDepth and Config.showTilesEdges is
    /// set.
    /// </summary>
    public void ToggleLinesDisplay(bool display)
    {
        if (displayLines == display) return;
        displayLines = display;

        int i = 0;
        foreach (Transform holder in lineHolders)
        {
            holder.gameObject.SetActive(i == GameInputHandler.currentDepth && Config.showTilesEdges);
            i++;
        }
    }

    #region Generate Level
    /// <summary>
    /// Builds a new level from the scenario's generator settings and a seed. It sizes the data and
    /// generates holes, terrain, solid floors, anomalies and resource density. It then spawns tiles
    /// with water and mountain effects applied, opens anomalies whose terrain already allows it,
    /// snapshots the tiles into data and builds the discovery maps. baseLocation and rooms come
    /// straight from LevelGenerator.GenerateMap.
    /// </summary>
    public void LoadRandomLevel(ScenarioData scenarioData, out Location baseLocation, out List<Room> rooms, string seed)
    {
        // Only the first main victory condition is checked for map attributes to add, and they are
        // added before generation reads the scenario.
        if (scenarioData.mainVictoryConditions[0].addMapAttributes)
        {
            scenarioData.AddMapAttributes(scenarioData.mainVictoryConditions[0].mapAttributesToAdd);
        }
        isSpawningLevel = true;

        // SetSize must come first, since Dimension and every flat array below depend on width,
        // height and depth.
        data.SetSize(scenarioData.levelGeneratorData.Width, scenarioData.levelGeneratorData.Height, scenarioData.levelGeneratorData.MaxDepth);
        Location[] holes = LevelGenerator.GenerateHoles(scenarioData.levelGeneratorData, seed);
        data.holes = holes;

        ETerrainType[][,] terrainTypes = LevelGenerator.GenerateMap(
            scenarioData,
            seed,
            holes,
            out bool[][,] outputMapFloorSolid,
            out baseLocation,
            out rooms,
            out Dictionary<Vector3Int,int> resourcesDensity,
            out AnomalyData[] anomalies);
        data.anomalies = anomalies;

        SetMapFloorSolid(outputMapFloorSolid);

        // IsSetted is still false here, so SpawnLevel takes tile values from resourcesDensity
        // rather than from data.tiles.
        SpawnLevel(terrainTypes, data.width, data.height, data.depth, out lineHolders, true, true, resourcesDensity);

        foreach (AnomalyData anomaly in anomalies)
        {
            // An anomaly is opened at spawn only if its generated terrain is in that anomaly
            // type's terrainsOpen list. The rest keep the state they were generated with.
            if (DataManager.Instance.GetAnomalyData(anomaly.type).terrainsOpen.Contains(terrainTypes[anomaly.location.z][anomaly.location.x, anomaly.location.y]))
            {
                _tiles[anomaly.location.z][anomaly.location.x, anomaly.location.y].SetAnomalyState(anomaly, EAnomalyState.Open, false);
            }
        }

        // Called for its side effect of filling data.tiles from the new tiles; the returned
        // reference is the same data object.
        GetState();

        data.IsSetted = true;

        // Discovery flags are built after the tiles exist because preopening holes calls ScanHole,
        // which redraws tiles below. The textures are then created and drawn once by
        // SpawnDiscoveryMapsView.
        GenerateDiscoveryMaps(terrainTypes);
        SpawnDiscoveryMapsView();


        isSpawningLevel = false;

    }
    #endregion

    /// <summary>
    /// Flips the shared static flag and pushes the new value to every tile on every layer.
    /// </summary>
    public void ToggleInfographics()
    {
        isDisplayingInfographics = !isDisplayingInfographics;

        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < data.width; x++)
            {
                for (int y = 0; y < data.height; y++)
                {
                    _tiles[z][x, y].ToggleInfographics(isDisplayingInfographics);
                }
            }
        }
    }

    #region LoadData
    /// <summary>
    /// Unflattens the saved terrain into one [x, y] grid per depth, reading each cell from
    /// levelData.tiles at Location.ToIndex(Dimension). Dimension comes from this instance's data,
    /// so levelData must be that same object or have the same size.
    /// </summary>
    public ETerrainType[][,] LoadMap(LevelData levelData)
    {
        ETerrainType[][,] outputTerrainTypes = new ETerrainType[levelData.depth][,];


        for (int i = 0; i < levelData.depth; i++)
        {
            outputTerrainTypes[i] = new ETerrainType[levelData.width, levelData.height];
            for (int x = 0; x < levelData.width; x++)
            {
                for (int y = 0; y < levelData.height; y++)
                {
                    outputTerrainTypes[i][x, y] = levelData.tiles[new Location(x, y, i).ToIndex(Dimension)].terrainType;
                }
            }
        }

        return outputTerrainTypes;
    }
    #endregion

    #region Terrain Spawning
    /// <summary>
    /// Creates all scene objects for a level. For each depth it builds a LevelDepth_z holder with
    /// Tiles, Borders, Slices and Lines children and one instantiated tile per cell; a final slice
    /// row and the shadow planes follow. Tiles are created in three passes per layer, so every tile
    /// exists and has its terrain before any water or mountain effect looks at its neighbours.
    /// lineHolders returns the same array as _lineHolders.
    /// </summary>
    private void SpawnLevel(ETerrainType[][,] terrains, int width, int height, int depth, out Transform[] lineHolders, bool applyWaterTerraform = true, bool applyMountainsShadows = true, Dictionary<Vector3Int, int> resourcesDensity = null)
    {
        this._levelHolders = new Transform[depth];
        this._tileHolders = new Transform[depth];
        this._tiles = new Tile[depth][,];

        _borderHolders = new Transform[depth];
        _borderTiles = new SpriteRenderer[depth][];
        _sliceHolders = new Transform[depth + 1];
        _sliceTiles = new SpriteRenderer[depth + 1][];

        _lineHolders = new Transform[depth];
        lineHolders = _lineHolders;
        _horizontalLines = new List<WorldLine>[depth];
        _verticalLines = new List<WorldLine>[depth];

        for (int z = 0; z < depth; z++)
        {
            this._levelHolders[z] = new GameObject(string.Format("LevelDepth_{0}", z)).transform;
            this._tileHolders[z] = new GameObject("Tiles").transform;
            this._tileHolders[z].SetParent(this._levelHolders[z]);
            Transform tilesHolder = this._tileHolders[z];
            this._tiles[z] = new Tile[width, height];
            Tile[,] tiles = this._tiles[z];

            // Init tiles
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Tile newTile = UnityEngine.Object.Instantiate(tilePrefab, tilesHolder).GetComponent<Tile>();
                    // OnApplyTerrain is handed to each tile as the callback for later terrain
                    // changes.
                    newTile.Init(new Location(x, y, z), OnApplyTerrain);
                    tiles[x, y] = newTile;
                }
            }

            // Set tile values from Value map
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int? value;
                    value = null;

                    // On load, the saved per-tile value is used. On generation, a density of d
                    // becomes d * 40, so a density of 3 gives 120. A cell with neither keeps null.
                    if (data.IsSetted)
                    {
                        value = data.tiles[new Location(x, y, z).ToIndex(Dimension)].value;
                    }
                    else if (resourcesDensity != null && resourcesDensity.ContainsKey(new Vector3Int(x,y,z)))
                    {
                        value = resourcesDensity[new Vector3Int(x, y, z)] * 40;
                        
                    }
                    
                    tiles[x, y].InitTerrain(terrains[z][x, y], value);
                }
            }
            
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Tile tile = tiles[x, y];
                    // The arguments replay placement of the tile's own terrain over Ground,
                    // because OnApplyTerrain takes the new type second and the old type third.
                    // Water therefore turns neighbouring ground into soil, and a mountain shades
                    // the tile to its right, without changing this tile.
                    if (tile.TerrainType == ETerrainType.Water && applyWaterTerraform)
                    {
                        OnApplyTerrain(tile, tile.TerrainType, ETerrainType.Ground);
                    }

                    if (tile.TerrainType == ETerrainType.Mountain && applyMountainsShadows)
                    {
                        OnApplyTerrain(tile, tile.TerrainType, ETerrainType.Ground);
                    }
                }
            }

            SpawnBorderTiles(z);
            SpawnSliceTiles(z);
            SpawnLines(width, height, z);
        }

        // Last Slice object
        SpawnSliceTiles(depth, true);
        // While no shadow textures of matching count exist, RefreshShadowMapView returns early
        // during spawning. This call then creates them and redraws every layer in full.
        SpawnShadowMapsView();
    }


    /// <summary>
    /// Set only by SelectDepth. OnCameraMove reads it to pick the layer to update.
    /// </summary>
    public int SelectedDepth { get; private set; }
    
    /// <summary>
    /// Returns null for any location outside the width-height-depth box. The neighbour queries
    /// below rely on that null to skip cells off the map.
    /// </summary>
    public Tile GetTile(Location location)
    {
        if (location.IsInCube(Location.Zero, new Location(data.width, data.height, data.depth)))
        {
            return _tiles[location.z][location.x, location.y];
        }
        return null;
    }
    /// <summary>
    /// Clamps x and y into the map and leaves z unchanged: on a 10 by 10 map, (-3, 12, 1) becomes
    /// (0, 9, 1).
    /// </summary>
    public Location ClampedLocation(Location location)
    {
        if (location.IsInSquareXY(Dimension)) return location;
        return new Location(Mathf.Clamp(location.x, 0, Dimension.x - 1), Mathf.Clamp(location.y, 0, Dimension.y - 1), location.z);
    }
    #endregion

    #region BorderTiles & Slices
    /// <summary>
    /// Frames one depth layer with border sprites placed on the tile grid around it: four corners,
    /// a top row, and left and right columns, with no bottom row. Positions are in tile units,
    /// scaled by 32 and offset by depth * Config.DEPTH_Y_OFFSET.
    /// </summary>
    private void SpawnBorderTiles(int depth)
    {
        _borderHolders[depth] = new GameObject("Borders").transform;
        _borderHolders[depth].SetParent(_levelHolders[depth]);
        Transform holder = _borderHolders[depth];

        // Equals width + 2 * height + 4, the exact count InitTile fills: 4 corners, width top
        // tiles and height tiles on each side. A 10 by 8 map needs 10 + 16 + 4 = 30.
        _borderTiles[depth] = new SpriteRenderer[data.width * 2 + data.height * 2 + 4 - data.width];

        Vector3 yDepthOffset = depth * Config.DEPTH_Y_OFFSET;

        int tileIndex = 0;
        // Local helper that fills the next array slot, so tileIndex must advance exactly once per
        // sprite placed.
        void InitTile(Vector3 tileOffset, Sprite sprite)
        {
            GameObject horObject = UnityEngine.Object.Instantiate(borderTilePrefab, holder);
            SpriteRenderer spriteRenderer = horObject.GetComponent<SpriteRenderer>();
            _borderTiles[depth][tileIndex] = spriteRenderer;
            tileOffset.Scale(new Vector3(32, 32));
            horObject.transform.localPosition = yDepthOffset + tileOffset;
            spriteRenderer.sprite = sprite;
            // Borders sort far below the layer's other sprites, and each deeper layer sorts 100
            // lower: depth 0 uses -1000 and depth 2 uses -1200.
            spriteRenderer.sortingOrder = -100 * depth - 1000;
            tileIndex++;
        }

        var borderAnims = DataManager.Instance.GetBorderAnimInfo(depth);

        // Corners
        {
            InitTile(new Vector3(-1, data.height), borderAnims.BorderC_TopLeft[0]);
            InitTile(new Vector3(data.width, data.height), borderAnims.BorderC_TopRight[0]);
            InitTile(new Vector3(-1, -1), borderAnims.BorderC_BottomLeft[0]);
            InitTile(new Vector3(data.width, -1), borderAnims.BorderC_BottomRight[0]);
        }

        // Top Border
        for (int i = 0; i < data.width; i++)
        {
            InitTile(new Vector3(i, data.height), borderAnims.Border_Top[0]);
        }

        // Sides
        for (int i = 0; i < data.height; i++)
        {
            InitTile(new Vector3(-1, i), borderAnims.Border_Left[0]);
            InitTile(new Vector3(data.width, i), borderAnims.Border_Right[0]);
            
        }
    }
    /// <summary>
    /// Builds the two-row edge shown under a layer: corner pieces at x = -1 and x = width, and two
    /// sprites per column at y = 0 and y = -1. Layer 0 gets an empty holder with no sprites. With
    /// last set, the holder goes under the deepest layer's holder and uses the border set for -1.
    /// </summary>
    private void SpawnSliceTiles(int depth, bool last = false)
    {
        _sliceHolders[depth] = new GameObject("Slices").transform;
        _sliceHolders[depth].SetParent(_levelHolders[last ? _levelHolders.Length - 1 : depth]);
        Transform holder = _sliceHolders[depth];

        if (depth == 0)
        {
            _sliceTiles[depth] = new SpriteRenderer[0];
            return;
        }
        
        // Two rows of width tiles plus two corners per row, so a width of 10 gives 24 renderers.
        _sliceTiles[depth] = new SpriteRenderer[data.width * 2 + 4];

        Vector3 yDepthOffset = depth * Config.DEPTH_Y_OFFSET;

        int tileIndex = 0;
        void InitTile(Vector3 tileOffset, Sprite sprite, int sortingOrderOffset)
        {
            GameObject topObject = UnityEngine.Object.Instantiate(borderTilePrefab, holder);
            SpriteRenderer spriteRenderer = topObject.GetComponent<SpriteRenderer>();
            _sliceTiles[depth][tileIndex] = spriteRenderer;
            tileOffset.Scale(new Vector3(32, 32));
            topObject.transform.localPosition = yDepthOffset + tileOffset;
            spriteRenderer.sprite = sprite;
            // Slices of deeper layers sort higher, by 10 per layer, and the lower row sorts 1
            // above the upper row: depth 3 gives -970 and -969.
            spriteRenderer.sortingOrder = 10 * depth - 1000 + sortingOrderOffset;
            tileIndex++;
        }

        var borderAnims = DataManager.Instance.GetBorderAnimInfo(last ? -1 : depth);

        // Right&left corners
        {
            InitTile(new Vector3(-1, 0), borderAnims.Slice0_Left[0], 0);
            InitTile(new Vector3(-1, -1), borderAnims.Slice1_Left[0], 1);
            // When more than one right-corner sprite exists, the parity of the width picks which
            // one is used, so a width of 7 picks index 1.
            InitTile(new Vector3(data.width, 0), borderAnims.Slice0_Right[borderAnims.Slice0_Right.Length > 1 ? data.width % 2 : 0], 0);
            InitTile(new Vector3(data.width, -1), borderAnims.Slice1_Right[borderAnims.Slice0_Right.Length > 1 ? data.width % 2 : 0], 1);
        }

        // Bottom border
        for (int i = 0; i < data.width; i++)
        {
            // Columns alternate between the first two slice sprites: even x uses index 0 and odd x
            // uses index 1.
            InitTile(new Vector3(i, 0), borderAnims.Slice0[i % 2 == 0 ? 0 : 1], 0);
            InitTile(new Vector3(i, -1), borderAnims.Slice1[i % 2 == 0 ? 0 : 1], 1);
        }
    }
    #endregion

    #region BorderLines
    /// <summary>
    /// Draws the interior grid lines of one layer. It places height - 1 horizontal lines at y = 32,
    /// 64 and so on, each width * 32 long, and width - 1 vertical lines in the same way.
    /// HelperTools.NormalizePool sizes each new list to the needed count from linePrefab, so a 5 by
    /// 4 layer gets 3 horizontal and 4 vertical lines.
    /// </summary>
    private void SpawnLines(int width, int height, int depth)
    {
        _lineHolders[depth] = new GameObject("Lines").transform;
        _lineHolders[depth].SetParent(_levelHolders[depth]);
        Transform bordersHolder = _lineHolders[depth];
        _horizontalLines[depth] = new List<WorldLine>();
        _verticalLines[depth] = new List<WorldLine>();
        HelperTools.NormalizePool(ref _horizontalLines[depth], linePrefab, bordersHolder, height - 1);
        HelperTools.NormalizePool(ref _verticalLines[depth], linePrefab, bordersHolder, width - 1);

        Vector3 yDepthOffset = depth * Config.DEPTH_Y_OFFSET;

        for (int i = 1; i < height; i++)
        {
            _horizontalLines[depth][i - 1].DrawHorizontal(32 * i, width * 32, yDepthOffset);
            _horizontalLines[depth][i - 1].SetSpriteOrder(depth);
        }

        for (int i = 1; i < width; i++)
        {
            _verticalLines[depth][i - 1].DrawVertical(32 * (i), height * 32, yDepthOffset);
            _verticalLines[depth][i - 1].SetSpriteOrder(depth);
        }
    }
    #endregion
    #region Terraform methods
    /// <summary>
    /// Previews a terraform pattern whose lowest x and y corner is startTile. It asks each covered
    /// tile what its terrain would become, collects build errors, draws outlines, icons and
    /// previewed terrain, then runs the water-area previews. It returns the output terrain per
    /// cell, with None where nothing changes or the cell is off the map, and reports through
    /// isTerraformPossible whether the whole pattern can be applied. A null pattern returns null,
    /// with nothing possible, after the old preview is cleared.
    /// </summary>
    public ETerrainType[,] DisplayTerraform(TerraformPattern selectedTerraform, Location startTile, out bool isTerraformPossible, out ETerraformAnim[,] terraformAnims, out Dictionary<Tile, (Tile.EBuildError, string[])> errors, ScenarioData.DesignatedTerraformingArea designatedTerraformingArea)
    {
        terraformAnims = null;
        errors = new Dictionary<Tile, (Tile.EBuildError, string[])>();
        ResetTilesUI();
        if (selectedTerraform == null)
        {
            isTerraformPossible = false;
            return null;
        }

        int height = selectedTerraform.Height;
        int width = selectedTerraform.Width;
        // Both masks are indexed [row, column], with row counting up in y from startTile and
        // column counting up in x.
        bool[,] terraformPossibleMask = new bool[height, width];
        ETerrainType[,] outputTerrainMask = new ETerrainType[height, width];
        terraformAnims = new ETerraformAnim[height, width];
        bool isOutOfBound = false;
        bool isTileError = false;

        List<UnityEngine.Events.UnityAction<ETerrainType[,]>> waterAreaSynergies = new List<UnityEngine.Events.UnityAction<ETerrainType[,]>>();

        // True only when a tutorial is active and it rejects this pattern at this start tile. In
        // that case ordinary build errors are not collected; only the tutorial restrictions below
        // are.
        var isInTutorial = GameManager.Instance.IsTutorial(out GoalsChecklistUI tutorialManager) && !tutorialManager.IsTerraformPossible(selectedTerraform, startTile);
        List<ETerraformType> requiredTerraforms = tutorialManager.GetRequiredTerraforms();

        for (int row = 0; row < height; row++)
        {
            for (int column = 0; column < width; column++)
            {
                Location tileLocation = new Location(startTile.x + column, startTile.y + row, startTile.z);
                Tile tile = GetTile(tileLocation);
                outputTerrainMask[row, column] = ETerrainType.None;
                if (tile != null)
                {
                    // Set as soon as any pattern cell lands on a map tile. If it stays false,
                    // every cell was off the map.
                    isTileError = true;
                    // Pattern rows are read flipped: map row r uses pattern row height - 1 - r, so
                    // with height 3 the row at startTile.y takes pattern row 2.
                    terraformPossibleMask[row, column] = tile.TryTerraformTerrain(selectedTerraform.GetTerraformElement(height - 1 - row, column), out outputTerrainMask[row, column], out ETerraformAnim anim, out Tile.EBuildError errorType, out string[] errorArgs, true);
                    terraformAnims[row, column] = anim;

                    // Previews where water appears are inserted at the front and previews where
                    // water dries up are appended, so every moisturize preview runs before any dry
                    // preview. The lambdas capture tile and run later with the finished mask.
                    if (outputTerrainMask[row, column] == ETerrainType.Water && tile.TerrainType != ETerrainType.Water)
                    {
                        waterAreaSynergies.Insert(0, (terrainOutput) =>
                        {
                            tile.DisplayMoisturizeAreaPreview(tile, startTile, terrainOutput);
                        });
                    }

                    if (tile.TerrainType == ETerrainType.Water && outputTerrainMask[row, column] != ETerrainType.Water && outputTerrainMask[row, column] != ETerrainType.None)
                    {
                        waterAreaSynergies.Add((terrainOutput) =>
                        {
                            tile.DisplayDryWaterAreaPreview(tile, false, startTile, terrainOutput);
                        });
                    }

                    if (!isInTutorial && errorType != Tile.EBuildError.None)
                    {
                        errors.Add(tile, (errorType, errorArgs));
                    }
                    else if (isInTutorial)
                    {
                        // A tutorial blocks a cell only when its element is set, the tutorial
                        // rejects that element at this location, and the element is one of the
                        // required terraforms.
                        if (
                            selectedTerraform.GetTerraformElement(height - 1 - row, column) != ETerraformType.None &&
                            !tutorialManager.IsTerraformPossible(selectedTerraform.GetTerraformElement(height - 1 - row, column), tileLocation) &&
                            requiredTerraforms.Contains(selectedTerraform.GetTerraformElement(height - 1 - row, column)))
                        {
                            terraformPossibleMask[row, column] = false;
                            errors.Add(tile, (Tile.EBuildError.TutorialRestriction, null));
                        }
                    }
                }
                else
                {
                    // Cells off the map count as possible, so a pattern hanging partly over the
                    // edge is not rejected for that alone.
                    terraformPossibleMask[row, column] = true;
                }
                if (!terraformPossibleMask[row, column])
                {
                    isOutOfBound = true;
                }
            }
        }
        // Any impossible cell, or no cell on the map, draws the error state, and the private
        // overload then returns false. Otherwise the preview is drawn without errors. In both
        // branches the tutorial case forces the result to false, and the water previews run after
        // the main drawing.
        if (isOutOfBound || !isTileError)
        {
            isTerraformPossible = DisplayTerraform(selectedTerraform, startTile, false, true, terraformPossibleMask, outputTerrainMask, designatedTerraformingArea) && !isInTutorial;

            foreach (var item in waterAreaSynergies)
            {
                item(outputTerrainMask);
            }

            return outputTerrainMask;
        }
        else
        {
            isTerraformPossible = DisplayTerraform(selectedTerraform, startTile, false, false, terraformPossibleMask, outputTerrainMask, designatedTerraformingArea) && !isInTutorial;

            foreach (var item in waterAreaSynergies)
            {
                item(outputTerrainMask);
            }

            return outputTerrainMask;
        }
    }

    /// <summary>
    /// Draws the preview for each covered map tile. It returns true only when neither error flag is
    /// set and, if a designated area is given, some cell at that area's location uses the area's
    /// required terraform type. With no designated area, that last condition always holds.
    /// </summary>
    private bool DisplayTerraform(TerraformPattern selectedTerraform, Location startTile, bool isOutOfBound, bool isTileError, bool[,] terraformPossibleMask, ETerrainType[,] outputTerrainMask, ScenarioData.DesignatedTerraformingArea designatedTerraformingArea)
    {
        int height = selectedTerraform.Height;
        int width = selectedTerraform.Width;
        bool correctTile = designatedTerraformingArea == null;
        for (int row = 0; row < height; row++)
        {
            for (int column = 0; column < width; column++)
            {
                Tile tile = GetTile(new Location(startTile.x + column, startTile.y + row, startTile.z));
                if (tile == null) continue;

                // The outline is drawn only where the tile's discovery value, masked with 7, is
                // non-zero. Its error state comes from the out-of-bound flag or from the cell's
                // possibility mask.
                if (((byte)GetDiscoveryState(tile.Location) & 7) > 0)
                {
                    tile.ToggleSpriteOutline(true, isOutOfBound || !terraformPossibleMask[row, column], false);
                }
                tile.ToggleErrorTileUI(isOutOfBound);
                if (terraformPossibleMask != null)
                {
                    tile.DisplayTerraformIcon(DataManager.Instance.GetTerraformInfo(selectedTerraform.GetTerraformElement(height - 1 - row, column)), !terraformPossibleMask[row, column]);
                    if (designatedTerraformingArea != null && designatedTerraformingArea.GetLocation() == tile.Location && designatedTerraformingArea.terraformType == selectedTerraform.GetTerraformElement(height - 1 - row, column))
                    {
                        correctTile = true;
                    }
                }
                // Without errors, each tile shows its previewed terrain, or its current terrain
                // where the mask holds None. With errors,
                // Config.TERRAFORMING_DISPLAY_CHANGED_TERRAIN_DURING_ERROR decides between the
                // previewed and the current terrain.
                if (!isOutOfBound && !isTileError)
                {
                    tile.DisplayTerrain(outputTerrainMask[row, column] == ETerrainType.None ? tile.TerrainType : outputTerrainMask[row, column], true);
                }
                else
                {
                    tile.DisplayTerrain(Config.TERRAFORMING_DISPLAY_CHANGED_TERRAIN_DURING_ERROR ? outputTerrainMask[row, column] == ETerrainType.None ? tile.TerrainType : outputTerrainMask[row, column] : tile.TerrainType, true);
                }
            }
        }
        return !isOutOfBound && !isTileError && correctTile;
    }
    #endregion

    /// <summary>
    /// Counts enabled surface buildings other than tunnels on layer 0 and sets the achievement when
    /// they cover more than 95 percent of tiles. On a 10 by 10 map, 96 buildings are needed, since
    /// 95 gives exactly 0.95.
    /// </summary>
    public void CheckAchievement_BuildingsEverywhere()
    {
        int buildingCount = 0;
        Tile[,] tiles = _tiles[0];
        for (int x = 0; x < Dimension.x; x++)
        {
            for (int y = 0; y < Dimension.y; y++)
            {
                BuildingDisplay building = tiles[x, y].GetBuildingDisplay(ELayerType.Surface, false);
                if (building != null && building.Building != null && building.Building.BuildingInfo.type != EBuildingType.Tunnel && !building.Building.IsDisabled)
                {
                    buildingCount++;
                }
            }
        }
        if ((float)buildingCount / (float)(Dimension.x * Dimension.y) > 0.95F)
        {
            HelperTools.Set(ESteamAchievement.BuildingsEverywhere);
        }
    }

    /// <summary>
    /// Counts soil among the eight tiles around location on layer 0, skipping cells off the map. A
    /// location on the map edge therefore has fewer than eight candidates and can never reach the
    /// required count.
    /// </summary>
    public void CheckAchievement_BuildWaterDispenserThatCreates8FertileSoil(Location location)
    {
        int soilCount = 0;
        Tile[,] tiles = _tiles[0];
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (i == 0 && j == 0) continue;
                Location tileLocation = new Location(i + location.x, j + location.y, 0);
                if (tileLocation.x < 0 || tileLocation.x >= Dimension.x || tileLocation.y < 0 || tileLocation.y >= Dimension.y) continue;
                if (tiles[tileLocation.x, tileLocation.y].TerrainType == ETerrainType.Soil) soilCount++;
            }
        }
        if (soilCount == 8)
        {
            HelperTools.Set(ESteamAchievement.BuildWaterDispenserThatCreates8FertileSoil);
        }
    }

    #region Landscape Terraforming
    /// <summary>
    /// Terrain-change callback passed to every tile through Init, taking the new type before the
    /// old. It spreads or removes soil around water, moves mountain shadows to the tile on the
    /// right, opens or closes an anomaly on the tile, rediscovers around a removed wall, redraws
    /// the tile under a new hole and updates the shadow pixel. Progression counting and the
    /// flat-map achievement run only outside level spawning.
    /// </summary>
    private void OnApplyTerrain(Tile updatedTile, ETerrainType newTerrainType, ETerrainType oldTerrainType)
    {
        // Sets the achievement once no layer-0 tile is mountain, canyon or wasteland. Changes on
        // deeper layers return at once.
        void CheckFlatAchievement()
        {
            if (updatedTile.Location.z != 0) return;
            Tile[,] tiles = _tiles[0];
            for (int i = 0; i < Dimension.x; i++)
            {
                for (int j = 0; j < Dimension.y; j++)
                {
                    ETerrainType terrain = tiles[i, j].TerrainType;
                    if (terrain == ETerrainType.Mountain || terrain == ETerrainType.Canyon || terrain == ETerrainType.Wasteland)
                    {
                        return;
                    }
                }
            }
            HelperTools.Set(ESteamAchievement.MapWithoutCanyonsMountainsWasteland);
        }

        // Nothing happens when the terrain did not change.
        if (oldTerrainType == newTerrainType)
            return;

        // When water disappears, each neighbouring soil tile reverts to ground unless it still has
        // water around it apart from this tile.
        if (oldTerrainType == ETerrainType.Water)
        {
            foreach (Location location in updatedTile.Location.GetNeighborsXY(new Location(data.width, data.height, 0)))
            {
                if (GetTile(location).TerrainType == ETerrainType.Soil)
                {
                    if (!GetTile(location).HasWaterAround(false, updatedTile))
                    {
                        GetTile(location).SetTerrain(ETerrainType.Ground, false, true, true);
                    }
                }
            }
        }
        if (oldTerrainType == ETerrainType.Mountain)
        {
            // The tile to the right is fetched from the current level at depth 0, whatever this
            // tile's depth, and loses its shadow.
            Tile nextTile = GameManager.Instance.CurrentLevel.GetTile(new Location(updatedTile.Location.x + 1, updatedTile.Location.y, 0));
            if (nextTile != null)
            {
                nextTile.SetInShadow(false);
            }
        }

        // New water turns each neighbouring ground tile into soil unless a factory is around it.
        if (newTerrainType == ETerrainType.Water)
        {
            foreach (Location location in updatedTile.Location.GetNeighborsXY(new Location(data.width, data.height, 0)))
            {
                if (GetTile(location).TerrainType == ETerrainType.Ground)
                {
                    if (!GetTile(location).HasFactoryAround(null))
                    {
                        GetTile(location).SetTerrain(ETerrainType.Soil, false, true, true);
                    }
                }
            }
        }
        if (newTerrainType == ETerrainType.Mountain)
        {
            Tile nextTile = GetTile(updatedTile.Location.GetNeighbor(EDirection.Right));
            if (nextTile != null)
            {
                nextTile.SetInShadow(true);
            }
        }

        // Skipped while spawning. A hidden anomaly opens if the new terrain is in its type's
        // terrainsOpen list; in every other case, including an anomaly that was already open, it
        // becomes Closed. Its anomaly marker is then cleared from discovery.
        if (!isSpawningLevel && data.TryGetAnomaly(updatedTile.Location, out AnomalyData anomaly))
        {
            if (anomaly.state == EAnomalyState.Hidden && DataManager.Instance.GetAnomalyData(anomaly.type).terrainsOpen.Contains(newTerrainType))
            {
                updatedTile.SetAnomalyState(anomaly, EAnomalyState.Open, true);

                // The under-mountain achievement is set only if the tile had not been scanned
                // before the anomaly opened.
                if (anomaly.type == EAnomalyType.UnderMountain && !data.mapDiscovery[updatedTile.Location.ToIndex(Dimension)].HasFlag(EDiscovery.Scanned))
                {
                    HelperTools.Set(ESteamAchievement.FindAnomalyUnderRockWithoutScanning);
                }
            }
            else
            {
                updatedTile.SetAnomalyState(anomaly, EAnomalyState.Closed, true);
            }

            SetDiscoveryState(updatedTile.Location, EDiscovery.Mark_Anomaly, false);
        }

        // Removing a wall can connect this tile to opened space, so its discovery state is
        // recomputed from its neighbours.
        if (oldTerrainType == ETerrainType.Wall)
        {
            RefreshDiscoveryStateWithNeighbors(updatedTile.Location);
        }

        // A new hole changes how the tile one layer below is drawn, so that tile is redrawn.
        if (newTerrainType == ETerrainType.Hole)
        {
            GetTile(updatedTile.Location.GetNeighbor(EDirection.Under)).RefreshDisplayTerrain();
        }

        RefreshShadowMapView(updatedTile.Location);

        if (isSpawningLevel) return;

        HelperTools.AddTo(GameManager.Instance.PlayData.progressionTerrainWithTerraform, newTerrainType, 1);

        CheckFlatAchievement();
    }
    #endregion

    /// <summary>
    /// Builds one '0' or '1' character per EDirection value, in the order HelperTools.GetValues
    /// yields them, with '1' where the neighbour exists and has the given terrain. Above and Under
    /// are included here, unlike in the building overloads.
    /// </summary>
    public string GetCrossMask(Location location, ETerrainType terrainType)
    {
        string crossMask = "";
        foreach (EDirection dir in HelperTools.GetValues<EDirection>())
        {
            if (GetTile(location.GetNeighbor(dir)) == null || GetTile(location.GetNeighbor(dir)).TerrainType != terrainType)
                crossMask += 0;
            else
                crossMask += 1;
        }
        return crossMask;
    }

    /// <summary>
    /// Same mask for a building type, but Above and Under are skipped and give no character.
    /// Off-map neighbours give '0'.
    /// </summary>
    public string GetCrossMask(Location location, EBuildingType buildingType)
    {
        string crossMask = "";
        foreach (EDirection dir in HelperTools.GetValues<EDirection>())
        {
            if (dir == EDirection.Above || dir == EDirection.Under)
                continue;

            Tile tile = GetTile(location.GetNeighbor(dir));
            if (tile == null || !tile.HasBuilding(buildingType))
                crossMask += 0;
            else
                crossMask += 1;
        }
        return crossMask;
    }

    /// <summary>
    /// Like the building overload, except that a neighbour counts when it has any of the types
    /// HelperTools.ConnectedTypes returns for buildingType.
    /// </summary>
    public string GetCrossMaskWithConnectedTypes(Location location, EBuildingType buildingType)
    {
        string crossMask = "";
        foreach (EDirection dir in HelperTools.GetValues<EDirection>())
        {
            if (dir == EDirection.Above || dir == EDirection.Under)
                continue;

            Tile tile = GetTile(location.GetNeighbor(dir));
            if (tile == null || !tile.HasBuilding(HelperTools.ConnectedTypes(buildingType)))
                crossMask += 0;
            else
                crossMask += 1;
        }
        return crossMask;
    }

    /// <summary>
    /// Returns a 3 by 3 mask indexed [y, x] with location at [1, 1]; [0, 0] is the neighbour at x -
    /// 1, y - 1. includeLocation forces the centre to true, and off-map cells take includeOutOfMap.
    /// </summary>
    public bool[,] GetFullMask(Location location, ETerrainType[] terrainTypes, bool includeLocation, bool includeOutOfMap = false)
    {
        bool[,] terrainMask = new bool[3, 3];

        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 3; x++)
            {
                if (includeLocation && location + new Location(x - 1, y - 1, 0) == location)
                {
                    terrainMask[y, x] = true;
                    continue;
                }
                Tile tile = GetTile(location + new Location(x - 1, y - 1, 0));
                if (tile == null)
                {
                    terrainMask[y, x] = includeOutOfMap;
                    continue;
                }
                terrainMask[y, x] = terrainTypes.Contains(tile.TerrainType);
            }
        }
        return terrainMask;
    }
    
    /// <summary>
    /// Collects the tiles at location's cross neighbours within the XY size of the map, dropping
    /// any that GetTile cannot find.
    /// </summary>
    public List<Tile> GetCrossTiles(Location location)
    {
        List<Location> neighbors = location.GetCrossNeighbors(new Location(data.width, data.height, 0));
        List<Tile> tiles = new List<Tile>();
        foreach (Location neighbor in neighbors)
        {
            Tile tile = GetTile(neighbor);
            if (tile != null)
            {
                tiles.Add(tile);
            }
        }
        return tiles;
    }

    /// <summary>
    /// Uses a fresh tally table on each call, listing four terrain values, each with a count of
    /// zero.
    /// </summary>
    public ETerrainType GetMostCommonNeighborType(Location location)
    {
        return GetMostCommonNeighborType(location, new int[,] { {6, 0 }, { 5, 0 }, { 4, 0 }, { 11, 0 } });
    }

    /// <summary>
    /// Tallies the up to eight surrounding tiles on location's layer against the table's first
    /// column, counting terrain value 3 as 4 and ignoring values not listed. It returns the listed
    /// value with the highest count, and ties go to the earlier row because only a strictly higher
    /// count replaces the pick. With no matches, the result is value 4 on layer 0 and 11 below. The
    /// table passed in is updated in place.
    /// </summary>
    public ETerrainType GetMostCommonNeighborType(Location location, int[,] neighborTerrainDictionary)
    {
        for (int x = Mathf.Max(0, location.x - 1); x <= Mathf.Min(location.x + 1, Dimension.x - 1); x++)
        {
            for (int y = Mathf.Max(0, location.y - 1); y <= Mathf.Min(Dimension.y - 1, location.y + 1); y++)
            {
                if (x == location.x && y == location.y) continue;
                int terrainType = (int)_tiles[location.z][x, y].TerrainType;
                if (terrainType == 3) terrainType = 4;
                for (int i = 0; i < neighborTerrainDictionary.GetLength(0); i++)
                {
                    if (neighborTerrainDictionary[i, 0] == terrainType)
                    {
                        neighborTerrainDictionary[i, 1]++;
                        break;
                    }
                }
            }
        }
        ETerrainType terrain = (ETerrainType)(location.z == 0 ? 4 : 11);
        int needCount = 0;
        for (ushort i = 0; i < neighborTerrainDictionary.GetLength(0); i++)
        {
            if (neighborTerrainDictionary[i, 1] > needCount)
            {
                needCount = neighborTerrainDictionary[i, 1];
                terrain = (ETerrainType)neighborTerrainDictionary[i, 0];
            }
        }
        return terrain;
    }
    
    /// <summary>
    /// Each neighbour is added at most once, by the first rule it meets. The rules are: it matches
    /// the bonus terrain; for a unique-terrain bonus, it has no surface building and a terrain not
    /// yet counted; or it has one of the bonus buildings, constructed and, when
    /// includeOnlyFullyEnabled is set, fully enabled.
    /// </summary>
    public List<Tile> GetNeighborSynergyTiles(Location location, BuildingInfo buildingInfo, bool includeOnlyFullyEnabled)
    {
        List<Location> neighbors = location.GetCrossNeighbors(new Location(data.width, data.height, 0));
        List<Tile> tiles = new List<Tile>();
        List<ETerrainType> countedUniqueTerrain = new List<ETerrainType>();
        foreach (Location neighbor in neighbors)
        {
            Tile tile = GetTile(neighbor);
            if (tile == null) continue;
            if (buildingInfo.neighborBonusFromTerrain != ETerrainType.None && tile.TerrainType == buildingInfo.neighborBonusFromTerrain)
            {
                tiles.Add(tile);
                continue;
            }

            if (buildingInfo.uniqueBonusFrom != EUniqueBonusType.None && !tile.HasBuilding(ELayerType.Surface) && buildingInfo.uniqueBonusFrom == EUniqueBonusType.UniqueTerrain && !countedUniqueTerrain.Contains(tile.TerrainType) && !tile.HasBuilding(ELayerType.Surface))
            {
                countedUniqueTerrain.Add(tile.TerrainType);
                tiles.Add(tile);
                continue;
            }

            if (buildingInfo.bonusFromNeighbors != null && buildingInfo.bonusFromNeighbors.Length > 0)
            {
                if (!tile.HasBuilding(buildingInfo.bonusFromNeighbors.Select(b => b.buildingType).ToArray()))
                    continue;

                // The building is read from the display on the info's own layer, not from
                // whichever bonus type matched.
                Building building = tile.GetBuildingDisplay(buildingInfo.layerType, true).Building;
                if (includeOnlyFullyEnabled && !building.IsFullyEnabled)
                    continue;
                if (building.IsConstructed)
                {
                    tiles.Add(tile);
                }
            }


        }

        return tiles;
    }

    /// <summary>
    /// Gathers every building on the cross neighbours; with onlyEnabled, it keeps only constructed
    /// buildings that are not disabled.
    /// </summary>
    public List<Building> GetNeighborBuildings(Location location, bool onlyEnabled = false)
    {
        List<Building> buildings = new List<Building>();
        foreach (Location neighbor in location.GetCrossNeighbors(new Location(data.width, data.height, 0)))
        {

            Tile tile = GetTile(neighbor);
            if (tile == null) continue;

            foreach (Building building in tile.GetBuildings())
            {
                if (!onlyEnabled || (building.IsConstructed && !building.IsDisabled))
                {
                    buildings.Add(building);
                }
            }
        }
        return buildings;
    }

    /// <summary>
    /// Returns distinct types in first-seen order, so a type present on two neighbours appears
    /// once.
    /// </summary>
    public List<EBuildingType> GetNeighborBuildingTypes(Location location, bool onlyEnabled = false)
    {
        List<EBuildingType> buildingTypes = new List<EBuildingType>();
        foreach (Building building in GetNeighborBuildings(location, onlyEnabled))
        {
            if (!buildingTypes.Contains(building.BuildingInfo.type))
            {
                buildingTypes.Add(building.BuildingInfo.type);
            }
        }
        return buildingTypes;
    }

    public bool HasNeighborBuildingType(Location location, EBuildingType buildingType, bool onlyEnabled = false)
    {
        return GetNeighborBuildingTypes(location, onlyEnabled).Contains(buildingType);
    }

    public bool HasNeighborBuildingType(Location location, List<EBuildingType> buildingTypes, bool onlyEnabled = false)
    {
        return GetNeighborBuildingTypes(location, onlyEnabled).Any(b => buildingTypes.Contains(b));
    }


    /// <summary>
    /// Finds the tiles that can host a building of info's type at location, deduplicated through a
    /// HashSet. For area-neighbour buildings, hosts are existing buildings of any type that
    /// supports it whose effected area includes location. A research camp is hosted by each active
    /// anomaly that has location among its cross neighbours.
    /// </summary>
    public List<Tile> GetHostTiles(Location location, BuildingInfo info, PlayData playData)
    {
        HashSet<Tile> hostTiles = new HashSet<Tile>();
        if (info.requiresAreaNeighbor)
        {
            foreach (BuildingInfo hostBuildingInfo in DataManager.Instance.BuildingInfos)
            {
                if (!hostBuildingInfo.IsSupportingAreaNeighbor(info.type)) continue;
                foreach (Building hostBuilding in playData.GetBuildings(hostBuildingInfo.type))
                {
                    foreach (Location area in hostBuilding.EffectedArea())
                    {
                        if (area == location)
                        {
                            hostTiles.Add(GetTile(hostBuilding.Location));
                            break;
                        }
                    }
                }

            }
        }

        if (info.type == EBuildingType.ResearchCamp)
        {
            foreach (AnomalyData anomalyData in ActiveAnomalies)
            {
                foreach (Location area in anomalyData.location.GetCrossNeighbors(Dimension))
                {
                    if (area == location)
                    {
                        hostTiles.Add(GetTile(anomalyData.location));
                        break;
                    }
                }
            }
        }
        return hostTiles.ToList();
    }

    #region Material
    /// <summary>
    /// Applies the materials to tiles on every layer. Optionally it also covers the border and
    /// slice sprites (with terrain), the grid lines, and the dust storm display once one has been
    /// created.
    /// </summary>
    public void SetMaterial(Material[] materials, bool includeTerrain, bool includeUI, bool includeLines, bool includeDustStorm)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].SetMaterial(materials, includeTerrain, includeUI);
                }
            }
        }

        if (includeTerrain)
        {
            foreach (SpriteRenderer[] border in _borderTiles)
            {
                foreach (SpriteRenderer bordetTile in border)
                {
                    bordetTile.materials = materials;
                }
            }

            foreach (SpriteRenderer[] slice in _sliceTiles)
            {
                foreach (SpriteRenderer sliceTile in slice)
                {
                    sliceTile.materials = materials;
                }
            }
        }

        if (includeLines)
        {
            foreach (List<WorldLine> lines in _horizontalLines)
            {
                foreach (WorldLine line in lines)
                {
                    line.SetMaterial(materials);
                }
            }

            foreach (List<WorldLine> lines in _verticalLines)
            {
                foreach (WorldLine line in lines)
                {
                    line.SetMaterial(materials);
                }
            }
        }

        if(dustStorm != null && includeDustStorm)
        {
            dustStorm.SetMaterial(materials);
        }
    }

    /// <summary>
    /// Both overloads forward to each tile on every layer; they differ only in whether buildings
    /// are filtered by building type or by layer type.
    /// </summary>
    public void UpdateBuildingsMaterial(Material[] material, Material[] highlightMaterial, List<EBuildingType> includedBuildingTypes, bool includeNewBuildings)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].UpdateBuildingsMaterial(material, highlightMaterial, includedBuildingTypes, includeNewBuildings);
                }
            }
        }
    }

    public void UpdateBuildingsMaterial(Material[] material, Material[] highlightMaterial, List<ELayerType> includedLayerTypes, bool includeNewBuildings)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].UpdateBuildingsMaterial(material, highlightMaterial, includedLayerTypes, includeNewBuildings);
                }
            }
        }
    }

    /// <summary>
    /// Forwards the filter to each tile on every layer, as the overload and DehighlightBuildings
    /// below also do.
    /// </summary>
    public void HighlightBuildings(List<EBuildingType> buildingTypes)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].HighlightBuildings(buildingTypes);
                }
            }
        }
    }

    public void HighlightBuildings(List<ELayerType> layerTypes)
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].HighlightBuildings(layerTypes);
                }
            }
        }
    }

    public void DehighlightBuildings()
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].DehighlightBuildings();
                }
            }
        }
    }
    #endregion


    #region HAPPINESS DISPLAY
    /// <summary>
    /// Re-shows the overlay only while it is on, so callers can invoke this after every change
    /// without turning the overlay on.
    /// </summary>
    public void UpdateHappiness(PlayData playData)
    {
        if (isShowingHappiness)
        {
            ShowHappiness(playData);
        }
    }
    /// <summary>
    /// Clears every tile first. It then marks houses that have population with their happiness and
    /// population text, and other enabled buildings that consume workers with their worker count.
    /// Disabled buildings get nothing.
    /// </summary>
    public void ShowHappiness(PlayData playData)
    {
        HideHappiness(playData);
        isShowingHappiness = true;

        foreach (Building building in playData.Buildings)
        {
            if (building.BuildingInfo.IsHouse && !building.IsDisabled && building.Population > 0)
            {
                string additionalText = $"<color=white><sprite name=population><space=0.1ew>{building.Population}</color>";
                GetTile(building.Location).DisplayHappiness(building.GetHappiness(playData.header.population, playData.scenarioData), false, true, true, additionalText);
            }
            else if (!building.IsDisabled)
            {
                int workersConsumption = building.GetConsumption(EResourceType.Workers);
                if (workersConsumption > 0)
                {
                    GetTile(building.Location).DisplayWorkers(workersConsumption, false, true);
                }
            }
        }
    }

    public void HideHappiness(PlayData playData)
    {
        isShowingHappiness = false;
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].HideHappiness();
                }
            }
        }
    }



	#endregion



    #region Dust Storm
    /// <summary>
    /// False until DisplayDustStorm has created the display.
    /// </summary>
    public bool IsDustStorm => !(dustStorm == null) && dustStorm.IsActive;
    /// <summary>
    /// Also true for the three turns after the last storm: with lastDustStormTurn at 49, turns up
    /// to 52 still count.
    /// </summary>
    public bool IsDustStormFactor => IsDustStorm || (GameManager.Instance.PlayData.header.turnNumber - data.lastDustStormTurn <= 3);

    /// <summary>
    /// Initiates the event, creates the storm GameObject on first use and reuses it afterwards. It
    /// then shows the storm and tells GameManager whether it is active.
    /// </summary>
    public void DisplayDustStorm(DustStormEvent dustStormEvent)
    {
        dustStormEvent.Initiate();
        if (dustStorm == null)
        {
            GameObject holder = new GameObject("Storm holder", typeof(DustStormDisplay));
            dustStorm = holder.GetComponent<DustStormDisplay>();
        }

        dustStorm.Show(this, stormTilePrefab, hurricanePrefab, dustStormEvent);

        GameManager.Instance.OnDustStorm(dustStorm.IsActive);
    }
    /// <summary>
    /// The old location is captured before Move changes it, so the display can move from it. A
    /// storm that is no longer active after moving is torn down through DisableDustStorm.
    /// </summary>
    public void MoveDustStorm(DustStormEvent dustStormEvent)
    {
        Location previousLocation = dustStormEvent.currentLocation;
        dustStormEvent.Move();
        if (dustStormEvent.isActive)
        {
            dustStorm.Move(dustStormEvent, previousLocation);
            GameManager.Instance.OnDustStorm(dustStorm.IsActive);
        }
        else
        {
            DisableDustStorm();
        }
    }
    /// <summary>
    /// Clears the saved event, hides the display, and records the previous turn as the last storm
    /// turn, which starts the three-turn window of IsDustStormFactor. The survive achievement is
    /// set every time this runs.
    /// </summary>
    public void DisableDustStorm()
    {
        data.dustStormEvent = null;
        if (dustStorm != null)
        {
            dustStorm.Hide();
        }
        data.lastDustStormTurn = GameManager.Instance.PlayData.header.turnNumber - 1;
        GameManager.Instance.OnDustStorm(IsDustStorm);
        HelperTools.Set(ESteamAchievement.SurviveDustStorm);
    }

    /// <summary>
    /// Decides whether a storm starts exactly on turn. The global Random state is saved, reseeded
    /// from the game seed and restored at the end, so the result depends only on seed, turn and
    /// settings, and other random sequences are left as they were. Storm k starts at
    /// first_storm_turn + k * (duration + break), plus, when randomizeStart is set, a draw in [0,
    /// storm_break / 2).
    /// </summary>
    public static void DustStormTurn(PlayData playData, int turn, out DustStormEvent storm)
    {
        storm = null;
        DustStormInfo dustStormInfo = playData.scenarioData.dustStormInfo;
        if (!playData.scenarioData.HasAttribute(EMapAttribute.DustStorms) || dustStormInfo.storm_expected_duration < 2) return;

        UnityEngine.Random.State randomState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(playData.header.seed.GetStableHashCode());
        int stormCount = 0;
        int stormTurn = 0;
        // Walks the storm starts in order until one reaches turn. When randomizeStart is set, each
        // iteration draws one value, so storm k's offset is always the k-th draw of the seeded
        // sequence. With the defaults and no randomness, turn 43 yields storm index 1, while turn
        // 40 yields none because the loop passes 43 without a match.
        while (stormTurn < turn)
        {
            stormTurn = dustStormInfo.first_storm_turn + stormCount * (dustStormInfo.storm_expected_duration + dustStormInfo.storm_break) + (dustStormInfo.randomizeStart ? UnityEngine.Random.Range(0, dustStormInfo.storm_break / 2) : 0);
            if (stormTurn == turn)
            {
                storm = new DustStormEvent(stormCount, stormTurn, playData);
            }
            stormCount++;
        }

        UnityEngine.Random.state = randomState;
    }
#endregion

    #region Winter

    public bool WinterIsActive => data.winterIsActive;

    /// <summary>
    /// Reports whether winter starts or ends on turn. It uses the same save, reseed and restore
    /// pattern as DustStormTurn, so results repeat for a given seed.
    /// </summary>
    public static void WinterTurn(PlayData playData, int turn, out bool hasStart, out bool hasEnd)
    {
        UnityEngine.Random.State randomState = UnityEngine.Random.state;

        WinterInfo winterInfo = playData.scenarioData.winterInfo;

        // With activeOnStart, the starting winter ends at winterDuration - winterStartMaxOffset
        // plus an offset drawn from a seed one below the game seed's hash. With the defaults 8 and
        // 2, that is a turn between 4 and 8.
        if (winterInfo.activeOnStart)
        {
            UnityEngine.Random.InitState(playData.header.seed.GetStableHashCode() - 1);
            int offset = UnityEngine.Random.Range(-winterInfo.winterStartMaxOffset, winterInfo.winterStartMaxOffset + 1);
            if (turn == winterInfo.winterDuration - winterInfo.winterStartMaxOffset + offset)
            {
                hasStart = false;
                hasEnd = true;
                UnityEngine.Random.state = randomState;
                return;
            }
        }

        int cycleTurn = turn - winterInfo.startCycleOffest;

        // Picks the cycle nearest to the turn, at least 1. Because the offset is seeded by cycle
        // number, the start and end of one winter share it as long as both turns round to the same
        // cycle.
        int cycleNumber = Mathf.Max(1, Mathf.RoundToInt(cycleTurn / (float)winterInfo.fullCycleDuration));

        UnityEngine.Random.InitState(playData.header.seed.GetStableHashCode() + cycleNumber);

        int newOffset = UnityEngine.Random.Range(-winterInfo.winterStartMaxOffset, winterInfo.winterStartMaxOffset + 1);

        // With the defaults (cycle 32, duration 8, cycle offset 0) and a draw d, cycle 1's winter
        // starts on turn 28 + d and ends on turn 36 + d. Turn 30 has cycleNumber round(30 / 32) =
        // 1, so it starts winter only if d is 2.
        hasStart = turn == cycleNumber * winterInfo.fullCycleDuration + winterInfo.startCycleOffest - winterInfo.winterDuration / 2 + newOffset;
        hasEnd = turn == cycleNumber * winterInfo.fullCycleDuration + winterInfo.startCycleOffest + winterInfo.winterDuration / 2 + newOffset;

        UnityEngine.Random.state = randomState;
    }

    /// <summary>
    /// Sets the flag before UpdateData runs, turns on the winter colour grading, enables every
    /// sub-ice dome and freezes surface water.
    /// </summary>
    public void WinterShow()
    {

        data.winterIsActive = true;
        GameManager.Instance.PlayData.UpdateData();
        GameManager.Instance.SetWinterLUT(true);

        foreach (var subIceBuilding in GameManager.Instance.PlayData.GetBuildings(EBuildingType.SubIceDome))
        {
            subIceBuilding.Enable();
        }

        WinterSubIce(true);

    }

    /// <summary>
    /// Reverses WinterShow in the same order.
    /// </summary>
    public void WinterHide()
    {

        data.winterIsActive = false;
        GameManager.Instance.PlayData.UpdateData();
        GameManager.Instance.SetWinterLUT(false);

        foreach (var subIceBuilding in GameManager.Instance.PlayData.GetBuildings(EBuildingType.SubIceDome))
        {
            subIceBuilding.Disable();
        }

        WinterSubIce(false);
    }

    /// <summary>
    /// Converts only layer 0: water becomes SubIce when on, and SubIce returns to water when off.
    /// Other terrain is untouched.
    /// </summary>
    private void WinterSubIce(bool on)
    {
        Tile[,] tiles = _tiles[0];
        var upperBound0 = tiles.GetUpperBound(0);
        var upperBound1 = tiles.GetUpperBound(1);
        for (int x = tiles.GetLowerBound(0); x <= upperBound0; x++)
        {
            for (int y = tiles.GetLowerBound(1); y <= upperBound1; y++)
            {
                var tile = tiles[x, y];
                if (on && tile.TerrainType == ETerrainType.Water)
                {
                    tile.SetTerrain(ETerrainType.SubIce, true, true, true);
                }
                else if (!on && tile.TerrainType == ETerrainType.SubIce)
                {
                    tile.SetTerrain(ETerrainType.Water, true, true, true);
                }
            }
        }
    }

    #endregion

    #region Scenario Mode

    public bool TryGetAnomaly(Location location, out AnomalyData anomaly)
    {
        return data.TryGetAnomaly(location, out anomaly);
    }

    public List<AnomalyData> ActiveAnomalies
    {
        get
        {
            return data.GetActiveAnomalies();
        }
    }

    /// <summary>
    /// Sorts camps in place by EnabledModifier, highest first, so FirstOrDefault picks the
    /// highest-modifier camp on each neighbour location. It maps each open or in-research anomaly
    /// to the constructed, enabled camps on its cross neighbours; anomalies with none are left out
    /// of the dictionary.
    /// </summary>
    public Dictionary<AnomalyData, List<Building>> GetAnomalyResearches(List<Building> camps)
    {
        camps.Sort((a, b) => b.EnabledModifier.CompareTo(a.EnabledModifier));
        Dictionary<AnomalyData, List<Building>> researches = new Dictionary<AnomalyData, List<Building>>();
        foreach (var anomaly in data.anomalies)
        {
            if (anomaly.state == EAnomalyState.None || anomaly.state == EAnomalyState.Closed)
            {
                continue;
            }
            var neighbors = anomaly.location.GetCrossNeighbors(new Location(data.width, data.height, 0));
            for (int i = 0; i < neighbors.Count; i++)
            {
                Building building = camps.FirstOrDefault(c => c.Location == neighbors[i]);
                if (building != null && building.IsConstructed && !building.IsDisabled)
                {
                    if (!researches.ContainsKey(anomaly))
                    {
                        researches.Add(anomaly, new List<Building>());
                    }
                    researches[anomaly].Add(building);
                }
            }
        }
        return researches;
    }

    /// <summary>
    /// Returns an empty list when no camp researches the anomaly.
    /// </summary>
    public List<Building> GetAnomalyResearches(List<Building> camps, AnomalyData anomaly)
    {
        if (!GetAnomalyResearches(camps).TryGetValue(anomaly, out var researches))
        {
            return new List<Building>();
        }
        return researches;
    }

    public bool HasAnomalyNearby(Building camp)
    {
        return GetCrossTiles(camp.Location).Any(t => t.HasAnomaly(true));
    }

    /// <summary>
    /// Moves anomalies between Open and InResearch to match whether any camp researches them. None
    /// and Closed anomalies are left alone.
    /// </summary>
    public void UpdateAnomalyResearhStatus(List<Building> camps)
    {
        var researches = GetAnomalyResearches(camps);
        foreach (var anomaly in data.anomalies)
        {
            if (anomaly.state == EAnomalyState.None || anomaly.state == EAnomalyState.Closed)
            {
                continue;
            }
            var isResearching = researches.ContainsKey(anomaly);
            if (isResearching && anomaly.state == EAnomalyState.Open)
            {
                _tiles[anomaly.location.z][anomaly.location.x, anomaly.location.y].SetAnomalyState(anomaly, EAnomalyState.InResearch, false);
            }
            else if (!isResearching && anomaly.state == EAnomalyState.InResearch)
            {
                _tiles[anomaly.location.z][anomaly.location.x, anomaly.location.y].SetAnomalyState(anomaly, EAnomalyState.Open, false);
            }

        }
    }
    /// <summary>
    /// Each call adds 2 points per fully enabled camp and 1 per other camp, so one fully enabled
    /// camp and one partly enabled camp add 3. Anomalies whose points reach the type's
    /// pointsToResearch are listed in completed; their state is not changed here.
    /// </summary>
    public void CalculateAnomalyResearch(List<Building> camps, out List<AnomalyData> completed)
    {
        completed = new List<AnomalyData>();
        var researches = GetAnomalyResearches(camps);
        foreach (var kvp in researches)
        {
            var anomalyData = kvp.Key;
            anomalyData.researchPoints += kvp.Value.Sum(c => c.IsFullyEnabled ? 2 : 1);
            if (anomalyData.researchPoints >= DataManager.Instance.GetAnomalyData(anomalyData.type).pointsToResearch)
            {
                completed.Add(anomalyData);
            }
        }
    }

    #endregion

    #region Discovery

    #region Holes
    public bool HasHole(Location location)
    {
        return HelperTools.Contains(data.holes, location);
    }
    #endregion

    #region Solid Floor
    /// <summary>
    /// Flattens the generator's per-depth solid-floor grids into data.mapFloorSolid, using the same
    /// ToIndex layout as the other flat maps.
    /// </summary>
    private void SetMapFloorSolid(bool[][,] mapFloorSolid)
    {
        data.mapFloorSolid = new bool[data.width * data.height * data.depth];

        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    data.mapFloorSolid[new Location(x, y, z).ToIndex(Dimension)] = mapFloorSolid[z][x, y];
                }
            }
        }
    }

    /// <summary>
    /// location must be inside the level, since its ToIndex value is used directly as an array
    /// index.
    /// </summary>
    public bool HasFloorSolid(Location location)
    {
        return data.mapFloorSolid[location.ToIndex(Dimension)];
    }

    public void SetFloorSolid(Location location, bool hasSolidFLoor)
    {
        data.mapFloorSolid[location.ToIndex(Dimension)] = hasSolidFLoor;
    }
    #endregion

    #region Discovery maps

    /// <summary>
    /// Starts layer 0 fully Open and every deeper layer Closed, then preopens the area under each
    /// surface hole whose terrain is hole or canyon. data.holes and the tiles must already exist,
    /// since ScanHole redraws tiles.
    /// </summary>
    private void GenerateDiscoveryMaps(ETerrainType[][,] terrains)
    {
        data.mapDiscovery = new EDiscovery[data.width * data.height * data.depth];

        // Reset all
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    // Writes to index z * X * Y + y * X + x directly: on a 10 by 8 map, (3, 2, 1)
                    // lands at 80 + 20 + 3 = 103.
                    data.mapDiscovery[z * Dimension.x * Dimension.y + y * Dimension.x + x] = z > 0 ? EDiscovery.Closed : EDiscovery.Open;
                }
            }
        }

        // Preopen holes
        for (int i = 0; i < data.holes.Length; i++)
        {
            ETerrainType terrain = terrains[data.holes[i].z][data.holes[i].x, data.holes[i].y];
            if (data.holes[i].z == 0)
            {
                if (terrain == ETerrainType.Hole || terrain == ETerrainType.Canyon)
                {
                    ScanHole(data.holes[i]);
                }
            }
        }
    }

    /// <summary>
    /// Creates one R8 texture per layer, with one pixel per tile plus a one-pixel margin left and
    /// right, one row above and two rows below. Each layer also gets one point-filtered sprite on
    /// the Top sorting layer. The plane is scaled to 32 world units per pixel and offset by (-1,
    /// -2) pixels, so map tile (x, y) falls on pixel (x + 1, y + 2).
    /// </summary>
    private void SpawnDiscoveryMapsView()
    {
        Vector2Int textureSize = new Vector2Int(Dimension.x + 2, Dimension.y + 2 + 1);

        _discoveryTextures = new Texture2D[Dimension.z];
        for (int i = 0; i < Dimension.z; i++)
        {
            _discoveryTextures[i] = new Texture2D(textureSize.x, textureSize.y, TextureFormat.R8, false);
            _discoveryTextures[i].filterMode = FilterMode.Point;
            _discoveryTextures[i].Apply();
        }

        _discoveryPlanes = new SpriteRenderer[Dimension.z];
        for (int i = 0; i < Dimension.z; i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(discoveryPrefab, _levelHolders[i]);
            go.transform.localScale = new Vector3(32, 32, 1);
            go.transform.localPosition = i * Config.DEPTH_Y_OFFSET + new Vector3(-1, -2, 0) * 32f;
            _discoveryPlanes[i] = go.GetComponent<SpriteRenderer>();
            _discoveryPlanes[i].sortingLayerName = "Top";

            _discoveryPlanes[i].sprite = Sprite.Create(_discoveryTextures[i], new Rect(0, 0, textureSize.x, textureSize.y), new Vector2(0, 0), 1, 0, SpriteMeshType.FullRect);
        }

        RefreshDiscoveryMapsView();
    }

    public void RefreshDiscoveryMapsView()
    {
        for (int i = 0; i < Dimension.z; i++)
        {
            RefreshDiscoveryMapView(i);
        }
    }

    /// <summary>
    /// Colours each tile white when PreOpen or Open, grey when Hidden, and black otherwise. The y
    /// loop runs one step past the map: y = 0 and y = 1 both read map row 0, drawing it at pixel
    /// rows 1 and 2, and map row r of 1 or more goes to pixel row r + 2. Edge tiles are copied
    /// outward into the margin columns and rows, and the four corners copy their nearest inner
    /// pixel.
    /// </summary>
    public void RefreshDiscoveryMapView(int depth)
    {
        Color[] discoveryColorArray = new Color[] { Color.black, Color.grey, Color.white };
        for (int x = 0; x < Dimension.x; x++)
        {
            for (int y = 0; y <= Dimension.y; y++)
            {
                Location loc = new Location(x, y == 0 ? 0 : y - 1, depth);

                int index = loc.ToIndex(Dimension);
                int colorIndex = data.mapDiscovery[index].IsIn(EDiscovery.PreOpen, EDiscovery.Open) ? 2 : data.mapDiscovery[index].HasFlag(EDiscovery.Hidden) ? 1 : 0;
                _discoveryTextures[depth].SetPixel(x + 1, y + 1, discoveryColorArray[colorIndex]);
                if (x == 0)
                {
                    _discoveryTextures[depth].SetPixel(0, y + 1, discoveryColorArray[colorIndex]);
                }
                else if (x == Dimension.x - 1)
                {
                    _discoveryTextures[depth].SetPixel(Dimension.x + 1, y + 1, discoveryColorArray[colorIndex]);
                }
                if (y == 0)
                {
                    _discoveryTextures[depth].SetPixel(x + 1, 0, discoveryColorArray[colorIndex]);
                }
                else if (y == Dimension.y)
                {
                    _discoveryTextures[depth].SetPixel(x + 1, Dimension.y + 2, discoveryColorArray[colorIndex]);
                }
            }
        }

        _discoveryTextures[depth].SetPixel(0, 0, _discoveryTextures[depth].GetPixel(1, 1));
        _discoveryTextures[depth].SetPixel(Dimension.x + 1, 0, _discoveryTextures[depth].GetPixel(Dimension.x, 1));
        _discoveryTextures[depth].SetPixel(Dimension.x + 1, Dimension.y + 2, _discoveryTextures[depth].GetPixel(Dimension.x, Dimension.y + 1));
        _discoveryTextures[depth].SetPixel(0, Dimension.y + 2, _discoveryTextures[depth].GetPixel(1, Dimension.y + 1));

        _discoveryTextures[depth].Apply();
    }

    /// <summary>
    /// Preopens the tile under a hole and each of its cross neighbours. Tiles with none of the
    /// OpenVisual bits drop every flag outside the kept set, including Hidden, and gain PreOpen,
    /// and all of these tiles are redrawn. The lower layer's discovery texture is redrawn only
    /// outside spawning, and the depth controller is refreshed when an input handler exists.
    /// </summary>
    public void ScanHole(Location holeLocation)
    {
        Location underTile = holeLocation.GetNeighbor(EDirection.Under);

        int underIndex = underTile.ToIndex(Dimension);
        if ((data.mapDiscovery[underIndex] & EDiscovery.OpenVisual) == 0)
        {
            data.mapDiscovery[underIndex] &= EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
            data.mapDiscovery[underIndex] |= EDiscovery.PreOpen;
        }
        GetTile(underTile).DisplayTerrain(GetTile(underTile).TerrainType, false);

        foreach (Location location in underTile.GetCrossNeighbors(Dimension))
        {
            int index = location.ToIndex(Dimension);
            if ((data.mapDiscovery[index] & EDiscovery.OpenVisual) == 0)
            {
                data.mapDiscovery[index] &= EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
                data.mapDiscovery[index] |= EDiscovery.PreOpen;
            }
            GetTile(location).DisplayTerrain(GetTile(location).TerrainType, false);
        }

        if (!isSpawningLevel)
            RefreshDiscoveryMapView(underTile.z);

        if (GameInputHandler.Instance != null)
            GameInputHandler.Instance.depthController.Refresh();
    }

    #region Scan methods

    /// <summary>
    /// Expands outward from location like a shortest-path search: map holds the cheapest effort
    /// found per XY cell, with 0 meaning unreached and the start costing 1. Leaving a tile adds
    /// that tile's scan effort, which depends on its terrain and on whether the speleologist
    /// specialist is active. A cell at squared XY distance maxSqrDistance or more gets a cost but
    /// is not expanded. Cells with effort up to steps * stepEffort are returned, top row first and
    /// left to right.
    /// </summary>
    public List<Location> GetScannedLocations(Location location, int steps, int stepEffort, int maxSqrDistance)
    {
        List<Location> locationsToScan = new List<Location>();
        int[,] map = new int[Dimension.x, Dimension.y];
        Queue<(Location, int)> neighbors = new Queue<(Location, int)>();

        void ScanNeighbors(Location loc, int scanEffort)
        {
            int tileEffort = HelperTools.GetScanEffort(GetTile(loc).TerrainType, GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Speleologist));
            if (map[loc.x, loc.y] == 0 || map[loc.x, loc.y] > scanEffort)
            {
                map[loc.x, loc.y] = scanEffort;
            }
            else
            {
                return;
            }
            // Checked after the cell's cost is recorded, so cells on the boundary ring still get a
            // cost and can be returned.
            if ((loc - location).SqrMagnitudeXY >= maxSqrDistance) 
                return;
            
            foreach (Location neighbor in loc.GetCrossNeighbors(Dimension))
            {
                int effort = scanEffort + tileEffort;
                if (neighbor == loc)
                    continue;
                
                // A neighbour is queued again only if the new path is cheaper. Stale queue entries
                // end when ScanNeighbors finds a cost already at or below theirs.
                if (map[neighbor.x, neighbor.y] <= 0 || map[neighbor.x, neighbor.y] > effort)
                {
                    neighbors.Enqueue((neighbor, effort));
                }
            }
        }

        ScanNeighbors(location, 1);
        while (neighbors.Count > 0)
        {
            var n = neighbors.Dequeue();
            ScanNeighbors(n.Item1, n.Item2);
        }

        for (int y = Dimension.y - 1; y >= 0; y--)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                if (map[x, y] > 0 && map[x, y] <= steps * stepEffort)
                {
                    locationsToScan.Add(new Location(x, y, location.z));
                }
            }
        }

        return locationsToScan;
    }

    /// <summary>
    /// Repeated scans of the same location widen the reach: the first call covers effort up to 15,
    /// the second up to 30, and so on, within a squared radius of 144. Scanning a different
    /// location restarts at step 1.
    /// </summary>
    public void ScanLocation(Location location, int maxScanDistance, int maxScanEffort)
    {
        if (location != lastScanLoc)
        {
            lastScanLoc = location;
            lastScanStep = 1;
        }

        ScanLocations(GetScannedLocations(location, lastScanStep, 15, 144));
        lastScanStep++;
    }

    /// <summary>
    /// Updates discovery flags for each location, then redraws the discovery texture for the first
    /// location's layer only. All locations should therefore share one layer, and the list must not
    /// be empty.
    /// </summary>
    public void ScanLocations(List<Location> locations)
    {
        for (int i = 0; i < locations.Count; i++)
        {
            Tile tile = GetTile(locations[i]);

            int index = locations[i].ToIndex(Dimension);
            // A tile with none of the OpenVisual bits becomes Open, losing PreOpen and Hidden, if
            // it is a wall; if it is neither a wall nor PreOpen, it becomes Hidden. A tile that is
            // already visually open loses Hidden.
            if ((data.mapDiscovery[index] & EDiscovery.OpenVisual) == 0)
            {
                if (tile.TerrainType == ETerrainType.Wall || tile.TerrainType == ETerrainType.WallSolid)
                {
                    data.mapDiscovery[index] &= EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
                    data.mapDiscovery[index] = data.mapDiscovery[index] & (EDiscovery.Hidden | EDiscovery.Open | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid);
                    data.mapDiscovery[index] |= EDiscovery.Open;
                }
                else if ((data.mapDiscovery[index] & EDiscovery.PreOpen) == 0)
                {
                    data.mapDiscovery[index] |= EDiscovery.Hidden;
                    data.mapDiscovery[index] = data.mapDiscovery[index] & (EDiscovery.Hidden | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid);
                }
            }
            else
            {
                //if tile has been already open
                data.mapDiscovery[index] &= EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
            }

            // The four markers are recomputed on each scan: resource for hidden points of
            // interest, solid floor where the floor is solid and the tile is hidden or a wall,
            // hole for listed holes, and anomaly for anomalies still hidden. Scanned is then set
            // on every location in the list.
            if (data.mapDiscovery[index].HasFlag(EDiscovery.Hidden) && DataManager.Instance.GetTerrainData(tile.TerrainType).isPointOfInterest)
            {
                data.mapDiscovery[index] |= EDiscovery.Mark_Resource;
            }
            else
            {
                data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_FloorSolid;
            }

            if (HasFloorSolid(locations[i]) && (data.mapDiscovery[index].HasFlag(EDiscovery.Hidden) || HelperTools.IsWall(tile.TerrainType)))
            {
                data.mapDiscovery[index] |= EDiscovery.Mark_FloorSolid;
            }
            else
            {
                data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource;
            }

            if (HelperTools.Contains(data.holes, locations[i]))
            {
                data.mapDiscovery[index] |= EDiscovery.Mark_Hole;
            }
            else
            {
                data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
            }

            if (data.anomalies.Any(a => a.location == locations[i] && a.state == EAnomalyState.Hidden))
            {
                data.mapDiscovery[index] |= EDiscovery.Mark_Anomaly;
            }
            else
            {
                data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
            }

            data.mapDiscovery[index] |= EDiscovery.Scanned;


            tile.RefreshDiscoveryPoint();
        }

        RefreshDiscoveryMapView(locations[0].z);
    }

    /// <summary>
    /// Called after a wall is removed. If any cross neighbour is a non-wall Open tile, discovery
    /// floods from here; otherwise the tile is made Hidden, losing Open, and its layer is redrawn.
    /// </summary>
    private void RefreshDiscoveryStateWithNeighbors(Location location)
    {
        bool open = false;
        foreach (Location loc in location.GetCrossNeighbors(Dimension))
        {
            if (!HelperTools.IsWall(GetTile(loc).TerrainType) && data.mapDiscovery[loc.ToIndex(Dimension)].HasFlag(EDiscovery.Open))
            {
                open = true;
                break;
            }
        }
        if (open)
        {
            DiscoverLocationWithNeighbors(location);
        }
        else
        {
            int index = location.ToIndex(Dimension);
            data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
            data.mapDiscovery[index] |= EDiscovery.Hidden;
            RefreshDiscoveryMapView(location.z);
        }
    }

    /// <summary>
    /// Floods discovery outward from location. The start tile always spreads to its cross
    /// neighbours, while other tiles spread only if they were not Open before this visit and are
    /// not Wall or WallSolid. Walls are opened but stop the flood, and tiles already open end a
    /// branch. neighborsCount counts the tiles that spread, and a count above one plays the cave
    /// room sound if it exists.
    /// </summary>
    public void DiscoverLocationWithNeighbors(Location location)
    {
        int neighborsCount = 0;
        void DiscoverRecursively(Location loc, bool hardDiscover)
        {
            int index = loc.ToIndex(Dimension);
            bool wasClosed = !data.mapDiscovery[index].HasFlag(EDiscovery.Open);

            DiscoverLocation(loc, index);

            bool hardCheck = hardDiscover || (wasClosed);

            if (hardCheck && GetTile(loc).TerrainType != ETerrainType.Wall && GetTile(loc).TerrainType != ETerrainType.WallSolid)
            {
                neighborsCount++;
                foreach (Location l in loc.GetCrossNeighbors(Dimension))
                {
                    DiscoverRecursively(l, false);
                }
            }
        }
        DiscoverRecursively(location, true);
        RefreshDiscoveryMapView(location.z);

        if (neighborsCount > 1)
        {
            SoundInfo sound = SoundManager.Sound(ESfxType.CaveRoom);
            if (sound == null) return;
            SoundManager.PlaySeparate(sound);
        }
    }

    /// <summary>
    /// Across every layer, sets the hole marker on each listed hole that is not yet Hole terrain
    /// and clears it everywhere else. Each layer's texture is redrawn after its tiles.
    /// </summary>
    public void ScanForAllHoles()
    {
        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    Location location = new Location(x, y, z);
                    Tile tile = GetTile(location);

                    int index = location.ToIndex(Dimension);
                    if (HelperTools.Contains(data.holes, location) && tile.TerrainType != ETerrainType.Hole)
                    {
                        data.mapDiscovery[index] |= EDiscovery.Mark_Hole;
                    }
                    else
                    {
                        data.mapDiscovery[index] &= EDiscovery.Hidden | EDiscovery.Open | EDiscovery.PreOpen | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Resource | EDiscovery.Mark_FloorSolid;
                    }
                    tile.RefreshDiscoveryPoint();
                }
            }
            RefreshDiscoveryMapView(z);
        }
    }

    /// <summary>
    /// Opens every tile of the layer and redraws its texture, then scans the whole layer so the
    /// markers and the Scanned flag are set.
    /// </summary>
    public void DiscoverFullLayer(int depth)
    {
        for (int x = 0; x < Dimension.x; x++)
        {
            for (int y = 0; y < Dimension.y; y++)
            {
                Location location = new Location(x, y, depth);
                int index = location.ToIndex(Dimension);
                DiscoverLocation(location, index);
            }
        }
        RefreshDiscoveryMapView(depth);

        List<Location> temp = new List<Location>();

        for (int x = 0; x < Dimension.x; x++)
        {
            for (int y = 0; y < Dimension.y; y++)
            {
                temp.Add(new Location(x, y, depth));
            }
        }
        ScanLocations(temp);
    }
    #endregion

    /// <summary>
    /// Keeps Open, Scanned and the anomaly, hole and solid-floor markers, dropping PreOpen, Hidden
    /// and the resource marker; it then sets Open and redraws the tile. A listed hole with hole or
    /// canyon terrain also preopens the layer below through ScanHole, and rare metal sets an
    /// achievement.
    /// </summary>
    private void DiscoverLocation(Location location, int index)
    {

        data.mapDiscovery[index] &= EDiscovery.Open | EDiscovery.Scanned | EDiscovery.Mark_Anomaly | EDiscovery.Mark_Hole | EDiscovery.Mark_FloorSolid;
        data.mapDiscovery[index] |= EDiscovery.Open;

        Tile tile = GetTile(location);
        tile.DisplayTerrain(tile.TerrainType, false);

        if (HasHole(location))
        {
            if (tile.TerrainType == ETerrainType.Hole || tile.TerrainType == ETerrainType.Canyon)
            {
                ScanHole(location);
            }
        }

        if (tile.TerrainType == ETerrainType.RareMetal)
        {
            HelperTools.Set(ESteamAchievement.FoundRareMetal);
        }
    }

    /// <summary>
    /// Falls back to Open on layer 0 and Closed below when the discovery map is missing or sized
    /// for other dimensions.
    /// </summary>
    public EDiscovery GetDiscoveryState(Location location)
    {
        if (data.mapDiscovery == null || data.mapDiscovery.Length != Dimension.x * Dimension.y * Dimension.z)
        {
            if (location.z == 0)
                return EDiscovery.Open;
            return EDiscovery.Closed;
        }
        return data.mapDiscovery[location.ToIndex(Dimension)];
    }
    /// <summary>
    /// Uses the same fallback as GetDiscoveryState, in which case nothing is written. Clearing
    /// works on byte values, so the flag must fit in 8 bits. Returns the stored state after the
    /// change.
    /// </summary>
    public EDiscovery SetDiscoveryState(Location location, EDiscovery flag, bool flagOn)
    {
        if (data.mapDiscovery == null || data.mapDiscovery.Length != Dimension.x * Dimension.y * Dimension.z)
        {
            if (location.z == 0)
                return EDiscovery.Open;
            return EDiscovery.Closed;
        }

        if (flagOn)
        {
            data.mapDiscovery[location.ToIndex(Dimension)] |= flag;
        }
        else
        {
            data.mapDiscovery[location.ToIndex(Dimension)] = (EDiscovery)((byte)data.mapDiscovery[location.ToIndex(Dimension)] & (byte)~(byte)flag);
        }
        return data.mapDiscovery[location.ToIndex(Dimension)];
    }

    /// <summary>
    /// Counts how many consecutive layers, starting at layer 1, have at least one tile with Open,
    /// or also PreOpen when preOpen is set. Counting stops at the first layer without one: if
    /// layers 1 and 2 qualify and layer 3 does not, the result is 2, and 0 means layer 1 has none.
    /// Layer 0 is never counted.
    /// </summary>
    public int GetMaxDiscoveredDepth(bool preOpen = true)
    {
        EDiscovery discoveryFlag = EDiscovery.Open;
        if (preOpen)
            discoveryFlag |= EDiscovery.PreOpen;

        int depthCounter = 0;
        for (int z = 1; z < Dimension.z; z++)
        {
            bool found = false;
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    Location location = new Location(x, y, z);
                    int index = location.ToIndex(Dimension);
                    if ((data.mapDiscovery[index] & discoveryFlag) > 0)
                    {
                        depthCounter++;
                        found = true;
                    }
                    if (found)
                        break;
                }
                if (found)
                    break;
            }
            // Stops as soon as a layer is missed, since depthCounter then lags behind z.
            if (depthCounter != z) break;
        }

        return depthCounter;
    }

    /// <summary>
    /// For each underground layer, picks up to three random water or ice tiles and, when they are
    /// not visually open, marks them Hidden with a resource marker. The global Random state is
    /// reseeded from the game seed plus a fixed string hash, so the picks repeat per seed, and is
    /// restored afterwards.
    /// </summary>
    public void DiscoverWaterSources()
    {
        // Scan location
        void ScanForWater(Location location)
        {
            int index = location.ToIndex(Dimension);
            if ((data.mapDiscovery[index] & EDiscovery.OpenVisual) == 0)
            {
                data.mapDiscovery[index] |= EDiscovery.Hidden;
                data.mapDiscovery[index] |= EDiscovery.Mark_Resource;
            }
            GetTile(location).RefreshDiscoveryPoint();
        }

        UnityEngine.Random.State randomState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(GameManager.Instance.PlayData.header.seed.GetStableHashCode() + "DiscoverWaterSources".GetStableHashCode());

        for (int z = 1; z < Dimension.z; z++)
        {
            List<Location> locations = new List<Location>();
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    Location location = new Location(x, y, z);
                    Tile tile = GetTile(location);

                    if (tile.TerrainType == ETerrainType.Water || tile.TerrainType == ETerrainType.Ice)
                    {
                        locations.Add(tile.Location);
                    }
                }
            }
            for (int i = 0; i < 3 && locations.Count > 0; i++)
            {
                ScanForWater(locations.GetRandom(true));
            }
        }

        RefreshDiscoveryMapsView();

        UnityEngine.Random.state = randomState;
    }
    #endregion

    /// <summary>
    /// Re-shows the scanner layer only while it is on.
    /// </summary>
    public void UpdateScannerLayer(PlayData playData)
    {
        if (isShowingScannerLayer)
        {
            ShowScannerLayer(playData);
        }
    }

    /// <summary>
    /// Clears every tile first, then shows the scanner layer on each tile whose discovery state has
    /// Scanned.
    /// </summary>
    public void ShowScannerLayer(PlayData playData)
    {
        HideScannerLayer(playData);
        isShowingScannerLayer = true;

		for (int z = 0; z < Dimension.z; z++)
		{
			for (int x = 0; x < Dimension.x; x++)
			{
				for (int y = 0; y < Dimension.y; y++)
				{
					if (data.mapDiscovery[new Location(x, y, z).ToIndex(Dimension)].HasFlag(EDiscovery.Scanned))
					{
						_tiles[z][x, y].DisplayScannerLayer();
					}
				}
			}
		}
	}

	public void HideScannerLayer(PlayData playData)
    {
        isShowingScannerLayer = false;

        for (int z = 0; z < Dimension.z; z++)
        {
            for (int x = 0; x < Dimension.x; x++)
            {
                for (int y = 0; y < Dimension.y; y++)
                {
                    _tiles[z][x, y].HideScannerLayer();
                }
            }
        }
    }

    #region Shadows
    /// <summary>
    /// Creates one R8, point-filtered texture per layer with one pixel per tile and no margin. Each
    /// is shown on a plane built from the discovery prefab, scaled to 32 units per pixel, on the
    /// Building sorting layer with order -100 * depth - 4 and the wall shadow material, and then
    /// drawn.
    /// </summary>
    private void SpawnShadowMapsView()
    {
        _shadowsTextures = new Texture2D[Dimension.z];
        for (int i = 0; i < Dimension.z; i++)
		{
			_shadowsTextures[i] = new Texture2D(Dimension.x, Dimension.y, TextureFormat.R8, false);
            _shadowsTextures[i].filterMode = FilterMode.Point;
        }
			

        _shadowsPlanes = new SpriteRenderer[Dimension.z];
        for (int i = 0; i < Dimension.z; i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(discoveryPrefab, _levelHolders[i]);
            go.name = "WallShadowsPlane";
            go.transform.localScale = new Vector3(32, 32, 1);
            go.transform.localPosition = i * Config.DEPTH_Y_OFFSET;
            _shadowsPlanes[i] = go.GetComponent<SpriteRenderer>();
            _shadowsPlanes[i].sortingLayerName = "Building";
            _shadowsPlanes[i].sortingOrder = -100 * i - 4;

            _shadowsPlanes[i].sprite = Sprite.Create(_shadowsTextures[i], new Rect(0, 0, Dimension.x, Dimension.y), new Vector2(0, 0), 1, 0, SpriteMeshType.FullRect);
            _shadowsPlanes[i].material = GameManager.Instance.shaderController.WallShadowMaterial;

            RefreshShadowsMapView(i);
        }
    }


    /// <summary>
    /// Redraws a whole layer: black for wall terrain and white otherwise.
    /// </summary>
    public void RefreshShadowsMapView(int depth)
    {
        Color[] discoveryColorArray = new Color[] { Color.black, Color.white };
        for (int x = 0; x < Dimension.x; x++)
        {
            for (int y = 0; y < Dimension.y; y++)
            {
                Color color = discoveryColorArray[HelperTools.IsWall(_tiles[depth][x, y].TerrainType) ? 0 : 1];
                _shadowsTextures[depth].SetPixel(x, y, color);
            }
        }

        _shadowsTextures[depth].Apply();
    }

    /// <summary>
    /// Returns without drawing until shadow textures exist for every layer. Otherwise it updates
    /// the one pixel and uploads the texture.
    /// </summary>
    public void RefreshShadowMapView(Location location)
    {
        if (_shadowsTextures == null || _shadowsTextures.Length != Dimension.z)
            return;

        Color color = HelperTools.IsWall(GetTile(location).TerrainType) ? Color.black : Color.white;
        _shadowsTextures[location.z].SetPixel(location.x, location.y, color);
        _shadowsTextures[location.z].Apply();

    }
    #endregion
    #endregion
}
