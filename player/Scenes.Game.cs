// The "Game" scene, as the player lays it out (see Scenes.cs): the GameManager with the prefabs it instantiates,
// the camera rig, the game screen and what hangs on it, and the pools the code asks Pool for, each prefab with the
// components the code takes from it.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    private static void Game()
    {
        // The camera rig: CameraBehavior moves it, the shaker shakes the camera inside it.
        CameraBehavior cameraBehavior = Add<CameraBehavior>("Main Camera");
        Camera camera = Add<Camera>("Camera", cameraBehavior.transform);
        camera.gameObject.AddComponent<EZCameraShake.CameraShaker>();
        Set(cameraBehavior, "cameraComponent", camera);

        GameManager manager = Add<GameManager>("GameManager");
        Set(manager, "cameraComponent", camera);
        Set(manager, "renderVolume", Add<UnityEngine.Rendering.Volume>("Global Volume", null, true, volume =>
            volume.profile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ColorLookup>())));
        Board(manager);
        Set(manager, "screenRecorder", Add<ScreenRecorder>("ScreenRecorder", manager.transform, true, recorder =>
        {
            recorder.captureWidth = 320;
            recorder.captureHeight = 180;
            recorder.format = ScreenRecorder.Format.JPG;
        }));

        ScreenLoader loader = Add<ScreenLoader>("ScreenLoader");
        GameScreen screen = Add<GameScreen>("GameScreen", loader.transform);
        Set(loader, "screens", new UIScreen[] { screen });
        Set(manager, "gameScreen", screen);
        Set(manager, "uiHolder", screen.gameObject);

        // The input handler beside the game screen, not in it: F9 switches the screen (the uiHolder) off, and the handler still moves the camera.
        GameInputHandler input = Add<GameInputHandler>("GameInputHandler", loader.transform);
        screen.gameInputHandler = input;
        Set(input, "cameraBehavior", cameraBehavior);
        input.terraformControllerUi = Terraforming(screen);
        input.layerController = Layers(screen.transform);
        input.depthController = Depth(screen.transform);
        Set(input, "infoPanel", Add<SelectionPanelUI>("SelectionPanel", screen.transform, true, panel =>
        {
            Set(panel, "frameWhiteColors", new[] { Color.white, Color.yellow });
            Set(panel, "controlModuleColors", new[] { Color.red, Color.yellow, Color.green });
            Set(panel, "ubArrowIcons", new Sprite[1]);
            Set(panel, "ubBackColors", new[] { Color.gray, Color.white });
            Set(panel, "infographicIcons", new Sprite[6]);
        }));
        Buildings(screen, (SelectionPanelUI)FieldOf(input, "infoPanel"));
        screen.bookView = Book(screen.transform);
        GameScreenMenus(screen, input);
        MissionDialogue(manager, input, screen.transform);
        VictoryDialog(manager, screen.transform);
        Set(screen, "resourcePanelUI", ResourcePanel(screen.transform));
        Set(screen, "musicData", Music());
        screen.eventAnnouncer = Add<Announcer>("Announcer", screen.transform, true, announcer => Set(announcer, "prefab", Prefab<AnnounceUI>(announce =>
        {
            Set(announce, "eventIcons", new Sprite[5]);
            Set(announce, "fillColors", new Color[5]);
        }).GetComponent<AnnounceUI>()));
        Turn(manager, screen);
        // The undo of the turn: back to the save made as the turn began.
        Add<ExtendedButton>("UndoTurn", screen.transform, true, button => button.onClick.AddPersistentListener(manager.UndoTurn));
        // The feedback form: its key opens a report, and the scene has the game attach its saves to it.
        Add<AeLa.EasyFeedback.FeedbackForm>("FeedbackForm").OnFormOpened.AddPersistentListener(manager.AttachSavefileToFeedbackForm);
    }

    // The GameManager's prefabs, icons and shader, and the pools its level takes from: the game's board and the menu's preview of it.
    private static void Board(GameManager manager)
    {
        Set(manager, "tilePrefab", Prefab<Tile>(tile =>
        {
            Set(tile, "terrainRenderer", tile.gameObject.AddComponent<SpriteRenderer>());
            Set(tile, "frameAnimation", tile.gameObject.AddComponent<FrameAnimation>());
            // the light under a hole: one blank sprite, in the form TerrainInfo.json gives sprite sets
            Set(tile, "spriteSetCaveLight", JsonUtility.FromJson<TerrainSpritesSet>("{\"singleVariantSprites\":[{\"sprites\":[\"\"]}]}"));
            // a scan's marks: hole, anomaly, rare deposit, water, deposit, solid floor
            Set(tile, "discoveryPointSprites", Enumerable.Range(0, 6).Select(i => new Sprite()).ToArray());
        }));
        Set(manager, "linePrefab", Prefab<WorldLine>());
        Set(manager, "discoveryPrefab", Prefab<SpriteRenderer>());
        Set(manager, "borderTilePrefab", Prefab<SpriteRenderer>());
        manager.landingAnimation = Prefab<LandingAnimation>();
        int penalties = System.Enum.GetValues(typeof(Building.EPenalty)).Length - 1;
        Set(manager, "penaltyIcons", new Sprite[penalties]);
        Set(manager, "conditionIcons", new Sprite[penalties]);
        manager.shaderController = Add<ShaderController>("ShaderController", manager.transform, true, Shaders);

        PoolRegister pools = Add<PoolRegister>("PoolRegister");
        Set(pools, "pools", new[]
        {
            Pool("TileTop", FrameAnimationPrefab()),
            Pool("TileBottom", FrameAnimationPrefab()),
            Pool("TileBack", Prefab<SpriteRenderer>()),
            Pool("TileIcon", Prefab<SpriteRenderer>()),
            Pool("TileIcon2", Prefab<SpriteRenderer>()),
            Pool("TileOutline", Prefab<SpriteRenderer>()),
            Pool("TileBigShadow", Prefab<SpriteRenderer>()),
            Pool("TileCanvas", Prefab<Canvas>()),
            Pool("TileText", Prefab<TMPro.TextMeshPro>()),
            Pool("TileTextJumping", Prefab<TMPro.TextMeshPro>()),
            Pool("TileInfographics", Prefab<TileInfographics>(infographics =>
            {
                Set(infographics, "colors", new[] { Color.yellow, Color.green, Color.red, Color.white });
                Set(infographics, "connectedSprites", new Sprite[5]);
                Set(infographics, "disconnectedSprites", new Sprite[5]);
            })),
            Pool("BuildDisplay", Prefab<BuildingDisplay>(StatusSprites)),
            Pool("Anomaly", Prefab<AnomalyAnimPI>(anomaly =>
            {
                Set(anomaly, "faStars", Add<FrameAnimation>("Stars", anomaly.transform));
                Set(anomaly, "faAnomaly", Add<FrameAnimation>("Anomaly", anomaly.transform));
            })),
            Pool("TerraformAnim", TerraformAnimPrefab()),
            Pool("TileFX", TileFXPrefab()),
            Pool("MigrationShuttle", MigrationShuttlePrefab()),
            Pool("FallingCargo", FallingCargoPrefab()),
            Pool("FallingTerraform", FallingTerraformPrefab()),
            Pool("TradeShuttle", TradeShuttlePrefab()),
            Pool("BookTrade_Offer", BookTradeOffer()),
            Pool("TechItemInfo", TechItemInfo()),
            Pool("TransitFilter", Prefab<ViewPoolToggleUI>(filter =>
            {
                ExtendedToggle toggle = Add<ExtendedToggle>("toggle", filter.transform);
                toggle.onValueChanged.AddPersistentListener(filter.OnToggle);
                Set(filter, "toggle", toggle);
                Set(filter, "images", new[] { Add<UnityEngine.UI.Image>("Icon", filter.transform) });
            })),
        });
    }

    // The layer toggles, one per ELayerType from Surface to Utility, in one group; each calls OnLayerChange as the scene wired it.
    private static LayersController Layers(Transform parent)
    {
        LayersController layers = Add<LayersController>("Layers", parent);
        UnityEngine.UI.ToggleGroup group = layers.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
        ExtendedToggle[] toggles = Children<ExtendedToggle>(layers.transform, 5);
        foreach (ExtendedToggle toggle in toggles)
        {
            toggle.isOn = toggle == toggles[0];
            toggle.group = group;
            toggle.onValueChanged.AddPersistentListener(on => layers.OnLayerChange(toggle));
        }

        Set(layers, "layerToggles", toggles);
        Set(layers, "layerAmbient", new SoundInfo[5]);
        return layers;
    }

    private static DepthController Depth(Transform parent)
    {
        DepthController depth = Add<DepthController>("Depth", parent);
        foreach ((string field, bool down) in new[] { ("upButton", false), ("downButton", true) })
        {
            ExtendedButton button = Add<ExtendedButton>(field, depth.transform);
            button.targetRect = (RectTransform)button.transform;
            button.onClick.AddPersistentListener(() => depth.OnClick(down));
            Set(depth, field, button);
        }

        return depth;
    }

    // The resource bar: one display per resource the colony counts (with its income for the turn, but for the workers,
    // houses and colonists), the turn and the happiness that spring when they change, and the three trade offer counters.
    private static ColonyInfoControllerUI ResourcePanel(Transform parent)
    {
        ColonyInfoControllerUI panel = Add<ColonyInfoControllerUI>("Resources", parent);
        EResourceType[] shown = { EResourceType.Money, EResourceType.Metal, EResourceType.Glass, EResourceType.Electronics, EResourceType.Food, EResourceType.Water, EResourceType.Energy, EResourceType.Population, EResourceType.House, EResourceType.Workers, EResourceType.Science, EResourceType.Research, EResourceType.TerraTech, EResourceType.Quarks };
        Set(panel, "resourcesDisplay", shown.Select(type => Add<ResourceDisplayUI>(type + "Display", panel.transform, true, display =>
        {
            Set(display, "resourceType", type);
            Set(display, "resourceText", Add<TMPro.TextMeshProUGUI>(type.ToString(), display.transform));
            if (type < EResourceType.Workers || type > EResourceType.Population)
            {
                Set(display, "displayIncome", true);
                Set(display, "incomeText", Add<TMPro.TextMeshProUGUI>(type + "Income", display.transform));
            }
        })).ToArray());
        TMPro.TextMeshProUGUI happiness = Add<TMPro.TextMeshProUGUI>("happinessText", Add<RectTransform>("Happiness", panel.transform));
        TMPro.TextMeshProUGUI time = Add<TMPro.TextMeshProUGUI>("timeText", panel.transform);
        Set(panel, "happinessText", happiness);
        Set(panel, "happinessAnimation", happiness.gameObject.AddComponent<SpringScaleAnimation>());
        Set(panel, "timeText", time);
        Set(panel, "timeAnimation", time.gameObject.AddComponent<SpringScaleAnimation>());
        Set(panel, "tradeOffersText", Enumerable.Range(0, 3).Select(i => Add<TMPro.TextMeshProUGUI>("TradeOffers", Add<RectTransform>($"TradeOffers{i}", panel.transform))).ToArray());
        return panel;
    }

    // The construction materials step the shader's effect from 1 to 0; the fog cycles through its textures.
    private static void Shaders(ShaderController shader)
    {
        Material[] Steps() => new[] { 1f, 0.5f, 0f }.Select(value =>
        {
            Material material = new Material();
            material.SetFloat("EffectValue", value);
            return material;
        }).ToArray();
        Set(shader, "shrinkMaterials", Steps());
        Set(shader, "offsetMaterials", Steps());
        Set(shader, "freeShrinkMaterials", Steps());
        Set(shader, "freeOffsetMaterials", Steps());
        Set(shader, "fogTextures", new Texture[] { new Texture2D(1, 1) });
    }

    // The game's music playlist: one silent two-minute track.
    private static SoundCollectionInfo Music()
    {
        SoundInfo track = ScriptableObject.CreateInstance<SoundInfo>();
        track.type = ESoundType.Music;
        Set(track, "clips", new[] { new AudioClip { length = 120f } });
        SoundCollectionInfo music = ScriptableObject.CreateInstance<SoundCollectionInfo>();
        music.sounds = new[] { track };
        music.isMusicPlaylist = true;
        return music;
    }

    private static PoolRegister.PoolInfo Pool(string id, GameObject prefab) => new PoolRegister.PoolInfo { id = id, prefab = prefab };

    private static GameObject FrameAnimationPrefab() => Prefab<FrameAnimation>(animation => Set(animation, "spriteRenderer", animation.gameObject.AddComponent<SpriteRenderer>()));
}
