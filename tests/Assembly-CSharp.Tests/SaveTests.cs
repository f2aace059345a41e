/*
 * Drives the player's menus and game through commands to check the free-play save in slot 0:
 * quitting saves it, and Continue or the slot list loads it back. Also covers undo, slot deletion,
 * cut-short or unreadable files, and leaving a game that follows a campaign. Board turns the game
 * into one string of the turn, every resource value and every tile, so a game taken before a round
 * trip and after it compares by plain equality. SavedDate reads slot 0's saved header and formats
 * its date the way the menu texts show it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests
{
    // A free-play game in slot 0 with a house built on its first turn.
    private static void StartWithAHouse()
    {
        FreePlay.Start("RED SANDS");
        // After 300 frames for the game to settle, it opens build category 1, picks building
        // button 3, places on tile 4,7, and clicks the button again to leave build mode.
        Play.Run("frames 300", "click BuildControllerUI.categoryToggles[1]", "click BuildingButton#3.buildingToggle", "tile 4 7", "click BuildingButton#3.buildingToggle");
    }

    private static void EndTurn()
    {
        Play.Run("click NextTurnControlsUI.nextTurnButton", "frames 5");
        // The migration popup does not come every turn; when it shows, its first button answers it
        // so the turn can go on.
        if (Object.FindObjectOfType<MigrationPopup>() != null)
        {
            Play.Run("click MigrationPopup.buttonUIs[0]");
        }
        // 600 frames let the turn play out before the caller reads the game.
        Play.Run("frames 600");
    }

    private static void Terraform()
    {
        // The tiles are taken first so the assert shows that the pattern placed at 7,7 changed at
        // least one tile.
        string tiles = Tiles();
        Play.Run("click PatternDisplayUI.toggle", "tile 7 7", "frames 120");
        Assert.NotEqual(tiles, Tiles());
    }

    // Each tile's terrain and buildings, at every depth.
    private static string Tiles()
    {
        Level level = GameManager.Instance.CurrentLevel;
        // Depth is outermost, then rows, then columns, so the same map always gives the same
        // order. Each tile is its terrain followed by "+type" for each building, e.g.
        // "Ground+House".
        return string.Join(" ", Enumerable.Range(0, level.Dimension.z).SelectMany(z => Enumerable.Range(0, level.Dimension.y).SelectMany(y => Enumerable.Range(0, level.Dimension.x)
            .Select(x => level.GetTile(new Location(x, y, z))).Select(t => $"{t.TerrainType}{string.Concat(t.GetBuildings().Select(b => "+" + b.BuildingInfo.type))}"))));
    }

    // What the player sees of the game: the turn, the resources and the tiles.
    private static string Board()
    {
        PlayData playData = GameManager.Instance.PlayData;
        // Every EResourceType value is listed, so a change in any resource after a load breaks the
        // equality.
        string resources = string.Join(" ", System.Enum.GetValues(typeof(EResourceType)).Cast<EResourceType>().Select(r => $"{r}:{playData.GetResourceValue(r)}"));
        return $"turn {playData.header.turnNumber} {resources}\n{Tiles()}";
    }

    private static string SavedDate()
    {
        // Free play saves to the Scenario mode's slot "0"; the header holds the time of the last
        // save.
        System.DateTime saved = SaveLoad.LoadHeader(EGameMode.Scenario, "0").dateTime;
        // Day, full month name and year, then hours and minutes, e.g. "05 March 2024 14:07".
        return $"{saved:dd MMMM yyyy} {saved:HH:mm}";
    }

    [Fact]
    public void QuitSavesAndContinueBringsTheGameBack()
    {
        StartWithAHouse();
        // Turns end on both sides of a terraform, so the saved board has a house, changed terrain
        // and reaches turn 3.
        EndTurn();
        Terraform();
        EndTurn();
        string board = Board();
        Assert.StartsWith("turn 3 ", board);
        Assert.Contains("+House", board);

        // Escape opens the escape menu and Quit saves and returns to the main menu; 100 frames let
        // that finish.
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 100");
        Assert.Contains($"tLastSave: Free play [{SavedDate()}]", Program.Texts());
        // Continue loads the save, and Space passes the loading screen.
        Play.Run("click MainMenuScreen.bContinue", "frames 30", "key Space", "frames 100");

        Assert.Equal(board, Board());
    }

    [Fact]
    public void TheSlotListShowsTheSaveAndLoadsIt()
    {
        StartWithAHouse();
        string board = Board();
        // SlotItemUI#1 is slot "0"; selecting it shows the saved time in the slot list.
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 100", "click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle");
        Assert.Contains($"tTime: {SavedDate()}", Program.Texts());

        Play.Run("click SlotsPanelUI.loadButton", "frames 30", "key Space", "frames 100");

        Assert.Equal(board, Board());
    }

    [Fact]
    public void UndoGoesBackToTheStartOfTheTurn()
    {
        StartWithAHouse();
        EndTurn();
        // The board is taken at the start of turn 2, before the terraform that undo must take
        // back.
        string board = Board();
        Terraform();

        Play.Run("call GameManager.UndoTurn", "frames 30", "key Space", "frames 100");

        Assert.Equal(board, Board());
        // Undo also returns the terraform pattern to the main slot, not only the tiles.
        Assert.False(GameInputHandler.Instance.terraformControllerUi.MainSlot.IsEmpty);
    }

    [Fact]
    public void DeletingTheSlotEmptiesItAndTurnsContinueOff()
    {
        FreePlay.Start("RED SANDS");
        Play.Run("frames 300", "key Escape", "call EscapeMenuUI.Quit", "frames 100", "click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle");
        // A save exists at this point, so the menu offers Continue.
        Assert.Contains("Caption: Continue", Program.Texts());

        // Erasing needs both the erase button and its confirmation.
        Play.Run("click SlotsPanelUI.eraseButton", "click SlotsPanelUI.eraseVerificationButton");

        Assert.False(SaveLoad.HasSaveGame(EGameMode.Scenario, "0"));
        // No Continue caption, slot time or last-save text is left.
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("Caption: Continue") || text.StartsWith("tTime") || text.StartsWith("tLastSave"));
        Play.Run("click SlotItemUI#1.toggle");
        // The emptied slot offers to start a new game.
        Assert.True(MenuTests.Widget<ExtendedButton>("SlotsPanelUI.startNew").gameObject.activeSelf);
    }

    [Fact]
    public void AGameFileCutShortGivesTheLoadErrorAndTheMenu()
    {
        string path = FreePlay.Start("RED SANDS");
        Play.Run("frames 300", "key Escape", "call EscapeMenuUI.Quit", "frames 100");
        string file = Path.Combine(path, "gameScenario0.json");
        string json = File.ReadAllText(file);
        // Only the first half of the saved JSON is kept, so loading it must fail.
        File.WriteAllText(file, json.Substring(0, json.Length / 2));

        Play.Run("click MainMenuScreen.bContinue", "frames 30", "key Space", "frames 100");
        Assert.Contains("titleText: Can't load the game", Program.Texts());
        // The dialog's first button closes it; the menu must then still offer Continue and no
        // longer show the error.
        Play.Run("click ModalDialog.buttons[0]", "frames 100");

        string[] texts = Program.Texts();
        Assert.Contains("Caption: Continue", texts);
        Assert.DoesNotContain("titleText: Can't load the game", texts);
    }

    // The only save unreadable: the menu starts whole, with its backdrop, and names no last save.
    [Fact]
    public void AnUnreadableSaveHeaderLeavesTheMainMenuWhole()
    {
        string path = FreePlay.Start("RED SANDS");
        Play.Run("frames 300", "key Escape", "call EscapeMenuUI.Quit", "frames 100");
        // The header is replaced by text that is not valid JSON.
        File.WriteAllText(Path.Combine(path, "gameScenario0-header.json"), "x");

        // Booting again on the same save folder is captured in a log, and no line of that log may
        // report an exception.
        string log = MenuTests.Log(() => Program.Boot(path));

        Assert.DoesNotContain(log.Split('\n'), line => line.StartsWith("Exception:"));
        // The backdrop game is still loaded despite the bad header.
        Assert.NotNull(GameManager.Instance.PlayData);
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("tLastSave"));
    }

    [Fact]
    public void ANewGameInADeletedSlotHasNoUndoOfTheOldOne()
    {
        StartWithAHouse();
        EndTurn();
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 100", "click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle",
            "click SlotsPanelUI.eraseButton", "click SlotsPanelUI.eraseVerificationButton");
        // A new game in the erased slot, then undo: it must stay in the Game scene at turn 1 with
        // no house from the erased game.
        Play.Run("click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30",
            "key Space", "call GameManager.UndoTurn", "frames 30", "key Space", "frames 100");
        Assert.Equal(("Game", 1), (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, GameManager.Instance.PlayData.header.turnNumber));
        Assert.Empty(GameManager.Instance.PlayData.GetBuildings(EBuildingType.House));
    }

    [Fact]
    public void AFreePlayGameStartedAfterACampaignEndsInTheMainMenu()
    {
        string path = CampaignPlay.NewCasualCampaign();
        Play.Run("call CampaignUI.Exit", "frames 60");
        // The campaign file is read after leaving the campaign so it can be checked after the
        // free-play game is abandoned.
        string campaign = File.ReadAllText(Path.Combine(path, "campaign0.json"));
        Play.Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle",
            "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");

        // Abandoning must lead to the main menu scene and leave the campaign file byte for byte as
        // it was.
        Play.Run("key Escape", "call EscapeMenuUI.AbandonGame", "frames 100");

        Assert.Equal(GameLoader.MAIN_MENU_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(campaign, File.ReadAllText(Path.Combine(path, "campaign0.json")));
    }
}
