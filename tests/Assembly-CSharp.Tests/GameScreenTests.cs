/*
 * Drives the game through scripted input and checks what it shows and stores. Each test starts
 * from Play.Boot, then feeds Play.Run commands such as click, type, key, call and frames. It then
 * asserts on GameManager's PlayData, the save files, Config and PlayerPrefs, or on the "name:
 * text" strings that Program.Texts returns. Most tests start from StartSandbox, so they share its
 * sandbox game in slot "0". Later steps depend on menus opened or frames waited by earlier ones.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameScreenTests
{
    // A free-play sandbox game in the first slot, started from the main menu, past its loading screen.
    private static void StartSandbox()
    {
        Play.Boot();
        // These clicks pick sandbox mode, the first slot and a new game.
        Play.Run("click MainMenuScreen.bSandbox", "click SlotItemUI.toggle", "click SlotsPanelUI.startNew");
        // The seed has to be typed before bAction starts the game, because the first test compares
        // header.seed with it.
        Play.Run("type CustomMapControls.seedInputField RED SANDS", "click SandboxPanelUI.bAction", "frames 30", "key Space", "frames 100");
    }

    [Fact]
    public void SandboxStartsFromTheMenuWithoutWinOrLose()
    {
        StartSandbox();

        PlayData playData = GameManager.Instance.PlayData;
        // Comparing one tuple checks all four header and scenario values in a single assertion.
        Assert.Equal((EGameMode.Sandbox, "sandbox", true, "RED SANDS"), (playData.header.gameMode, playData.header.scenarioId, playData.scenarioData.isSandbox, playData.header.seed));
        // A fresh sandbox must report neither condition, so the test fails if either one is true.
        Assert.False(playData.CheckWinCondition() || playData.CheckLoseCondition(out _));
        // The starting money of 2000 must appear among the visible texts.
        Assert.Contains("Money: 2000", Program.Texts());
    }

    // K saves a screenshot; one taken on the loading screen, before any save has captured the map, is named by its size too.
    [Fact]
    public void ScreenshotKeyWritesAFileNamedByItsSize()
    {
        // Play.Boot's return value becomes Application.dataPath, so the screenshot is written
        // under that folder.
        Application.dataPath = Play.Boot();
        // No Space is pressed here, so K is pressed while the loading screen is still up.
        Play.Run("click MainMenuScreen.bSandbox", "click SlotItemUI.toggle", "click SlotsPanelUI.startNew", "click SandboxPanelUI.bAction", "frames 30", "key k", "frames 1");

        // SpinUntil polls for up to 5000 ms, so the file may appear after the frame ends without
        // failing the test.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(Application.dataPath, "screenshots", "screen_320x180_0.jpg")), 5000));
    }

    [Fact]
    public void EscapeMenuContinuesOpensSettingsRestartsQuitsAndAbandons()
    {
        StartSandbox();
        Play.Run("frames 200", "key Escape");
        // The slot "0" sandbox save must already exist by the time the escape menu is open.
        Assert.True(SaveLoad.HasSaveGame(EGameMode.Sandbox, "0"));
        Assert.Contains("Caption: Abandon game", Program.Texts());
        // Settings takes the escape menu's place, so its Abandon caption disappears from the
        // visible texts.
        Play.Run("call EscapeMenuUI.Settings", "click SettingsUI.toggleLines");
        // Toggling lines must set both the live Config flag and the stored PlayerPrefs value of 1.
        Assert.True(Config.showTilesEdges && PlayerPrefs.GetInt("SETTING_LINES") == 1);
        Assert.DoesNotContain("Caption: Abandon game", Program.Texts());
        // Escape closes only the settings panel, and Continue then closes the escape menu.
        Play.Run("key Escape");
        Assert.Null(Object.FindObjectOfType<SettingsUI>());
        Play.Run("call EscapeMenuUI.Continue");
        Assert.Null(Object.FindObjectOfType<EscapeMenuUI>());

        // The instance is kept so the test can check that a restart builds a new GameManager
        // starting at turn 1.
        GameManager first = GameManager.Instance;
        Play.Run("key Escape", "call EscapeMenuUI.RestartGame", "frames 30", "key Space", "frames 100");
        Assert.NotSame(first, GameManager.Instance);
        Assert.Equal(1, GameManager.Instance.PlayData.header.turnNumber);
        // Quit goes back to the sandbox menu and keeps the save file.
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 100");
        Assert.Contains("Caption: Sandbox", Program.Texts());
        Assert.True(SaveLoad.HasSaveGame(EGameMode.Sandbox, "0"));

        // loadButton reopens the slot "0" save, and AbandonGame then deletes it.
        Play.Run("click MainMenuScreen.bSandbox", "click SlotItemUI.toggle", "click SlotsPanelUI.loadButton", "frames 30", "key Space", "frames 100");
        Play.Run("key Escape", "call EscapeMenuUI.AbandonGame", "frames 100");
        Assert.Contains("Caption: Sandbox", Program.Texts());
        Assert.False(SaveLoad.HasSaveGame(EGameMode.Sandbox, "0"));
    }

    // The terrains a table shows: each column's head tile names its terrain in the tooltip that shows over it.
    private static string[] TableShows(string table) => Object.FindObjectsOfType<HandbookTileUI>().Where(tile => tile.transform.parent.name == table).Select(tile =>
    {
        TooltipArea tooltip = tile.GetComponentInChildren<TooltipArea>();
        // Showing the tooltip puts its text field among Program.Texts. The first "textField: "
        // entry is stripped of its prefix, and "" is used if there is none.
        tooltip.ShowTooltip();
        string shown = Program.Texts().FirstOrDefault(text => text.StartsWith("textField: "))?.Substring("textField: ".Length) ?? "";
        // Hiding the tooltip again keeps each later tile's tooltip the only one that
        // FirstOrDefault can find.
        tooltip.HideTooltip();
        return shown;
    }).ToArray();

    [Fact]
    public void HandbookListsTheTerrains()
    {
        StartSandbox();
        BookUIView book = Object.FindObjectOfType<BookUIView>(true);
        // The private tabs array is read through Scenes.FieldOf. ToggleOpen gets the index of the
        // tab whose page is TerraformingHelpUI.
        book.ToggleOpen(System.Array.FindIndex((BookUITab[])Scenes.FieldOf(book, "tabs"), tab => tab.Page is TerraformingHelpUI));
        Play.Run("frames 2");

        Assert.Contains("TextMeshProUGUI0: Underground terraforming", Program.Texts());
        string[] shown = TableShows("SurfaceTable");
        // Every ground terrain that is not hidden from the handbook must have a tip that starts
        // with its yellow title.
        Assert.All(DataManager.Instance.terrainData.Where(t => t.isGround && !t.hideInTerraformingHandbook), terrain => Assert.Contains(shown, tip => tip.StartsWith($"<color=yellow>{terrain.Title}</color>")));

        // Turning on the Underground toggle must empty the surface table and fill the underground
        // one.
        Object.FindObjectsOfType<ViewPoolToggleUI>().First(item => item.TryGetText(0, out var text) && text.text == "Underground terraforming").SetToggle(true);
        Play.Run("frames 2");
        Assert.Empty(TableShows("SurfaceTable"));
        shown = TableShows("UndergroundTable");
        Assert.All(DataManager.Instance.terrainData.Where(t => t.isUnderground && !t.hideInTerraformingHandbook), terrain => Assert.Contains(shown, tip => tip.StartsWith($"<color=yellow>{terrain.Title}</color>")));
    }

    [Fact]
    public void LayersDepthAndCameraChangeWhatTheScreenShows()
    {
        StartSandbox();
        LayersController layers = Object.FindObjectOfType<LayersController>();
        // The private terrainRenderer of tile (5, 5, 0) is read so its material can be checked for
        // each layer.
        Renderer terrain = (Renderer)Scenes.FieldOf(GameManager.Instance.CurrentLevel.GetTile(new Location(5, 5, 0)), "terrainRenderer");
        // Layer 1 is Energy, which gives the tile the grayscale material. Layer 0 sets the empty
        // material back.
        Play.Run("call LayersController.ChangeLayer 1");
        Assert.Equal(ELayerType.Energy, layers.SelectedLayer);
        Assert.Same(Scenes.FieldOf(layers, "grayscaleMaterial"), terrain.materials[0]);
        Play.Run("call LayersController.ChangeLayer 0");
        Assert.Same(Scenes.FieldOf(layers, "emptyMaterial"), terrain.materials[0]);
        // a Canyon terraformed over a hole opens it: the depth below can be shown, its tiles in place of the surface's
        Level level = GameManager.Instance.CurrentLevel;
        // With no opened hole, stepping down leaves the depth at 0.
        Play.Run("call DepthController.OnClick true");
        Assert.Equal(0, level.SelectedDepth);
        Location hole = GameManager.Instance.PlayData.levelData.holes.First(h => h.z == 0);
        // The first hole at z = 0 is turned into Canyon, after which stepping down reaches depth
        // 1.
        level.GetTile(hole).SetTerrain(ETerrainType.Canyon, false, true);
        Play.Run("call DepthController.OnClick true");
        Assert.Equal(1, level.SelectedDepth);
        Assert.True(level.GetTile(new Location(hole.x, hole.y, 1)).gameObject.activeInHierarchy);
        Assert.False(level.GetTile(hole).gameObject.activeInHierarchy);
        Play.Run("call DepthController.OnClick false");
        Assert.Equal(0, level.SelectedDepth);

        CameraBehavior camera = Object.FindObjectOfType<CameraBehavior>();
        Vector3 start = camera.transform.position;
        // Dragging with the left button from x = 500 to x = 600 must move the camera to a lower x.
        Input.mousePosition = new Vector3(500f, 500f);
        Input.HoldMouse(0);
        Play.Run("frames 1");
        Input.mousePosition = new Vector3(600f, 500f);
        Play.Run("frames 1");
        Input.ReleaseMouse(0);
        Play.Run("frames 1");
        Assert.True(camera.transform.position.x < start.x);
        Camera lens = (Camera)Scenes.FieldOf(camera, "cameraComponent");
        float size = lens.orthographicSize;
        // A scroll of +1 must shrink orthographicSize, and Minus must restore exactly the old
        // size.
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Play.Run("frames 60");
        Assert.True(lens.orthographicSize < size);
        Play.Run("key Minus", "frames 60");
        Assert.Equal(size, lens.orthographicSize);

        // The first F9 hides the money text and the second shows it again. F10 must put the
        // camera's x at the base building's x times 32.
        Play.Run("key F9");
        Assert.DoesNotContain("Money: 2000", Program.Texts());
        Play.Run("key F9", "key F10", "frames 60");
        Assert.Contains("Money: 2000", Program.Texts());
        Assert.Equal(GameManager.Instance.PlayData.baseBuilding.Location.x * 32f, camera.transform.position.x);
    }

    [Fact]
    public void EndingATurnTicksTheSmallObjective()
    {
        StartSandbox();
        Play.Run("frames 150");
        Assert.Contains("Goal0: End a turn [0/1]", Program.Texts());
        Play.Run("call GameScreen.NextTurn");
        ((ViewPoolButtonUI[])Scenes.FieldOf(Object.FindObjectOfType<MigrationPopup>(), "buttonUIs"))[0].Button.Press();
        Play.Run("frames 300");
        // The game must be at turn 2, tutorial section 1, with the tutorial switched off.
        Assert.Equal((2, 1, false), (GameManager.Instance.PlayData.header.turnNumber, GameManager.Instance.PlayData.tutorialSectionNumber, GameManager.Instance.PlayData.isTutorialActive));

        ControlsTutorial controls = Object.FindObjectOfType<ControlsTutorial>(true);
        controls.Show();
        Play.Run("frames 2");
        Assert.Contains("descriptionText: Drag the map with the left or middle mouse button.", Program.Texts());
        // Three proceed clicks step through the controls tutorial until it closes.
        Play.Run("call ControlsTutorial.OnProceedClick", "call ControlsTutorial.OnProceedClick", "call ControlsTutorial.OnProceedClick", "frames 60");
        Assert.Null(Object.FindObjectOfType<ControlsTutorial>());
    }

    // The report opened with its key holds the saved game and its header as on disk, then as they are now.
    [Fact]
    public void FeedbackReportCarriesTheSaves()
    {
        StartSandbox();
        Play.Run("frames 200");
        // MenuTests.Log captures the log lines written while F12 is handled.
        string log = MenuTests.Log(() => Play.Run("key F12"));

        // Size returns the length on disk of the header file when given true, and of the game save
        // when given false.
        long Size(bool header) => new System.IO.FileInfo(PlayData.SaveLocation(EGameMode.Sandbox, "0", header)).Length;
        Assert.Contains($"old_gameSandbox0-header.json ({Size(true)} bytes)", log);
        Assert.Contains($"old_gameSandbox0.json ({Size(false)} bytes)", log);
        // The current copies only need a size of at least 1 byte, since the game may have saved
        // again since.
        Assert.Matches("holds gameSandbox0-header.json \\([1-9][0-9]* bytes\\)", log);
        Assert.Matches("holds gameSandbox0.json \\([1-9][0-9]* bytes\\)", log);
        // The report holds only sandbox saves, so no campaign0 entry may appear.
        Assert.DoesNotContain("campaign0", log);
    }
}
