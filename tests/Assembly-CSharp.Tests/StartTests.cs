using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public static class Play
{
    // Starts the player on a fresh save folder, as `dotnet run --project player` does.
    public static string Boot()
    {
        // Each boot gets a new random folder under the temp path, so no save from another test is
        // there.
        string path = Path.Combine(Path.GetTempPath(), "mars-tests", Path.GetRandomFileName());
        Program.Boot(path);
        return path;
    }

    // A free-play game started from the main menu in the first slot, past its loading screen; the difficulty is the n-th
    // star toggle (4: two stars, 5: one star).
    public static PlayData StartFreePlay(int difficultyToggle)
    {
        Boot();
        // The menu path into a new free-play game; "frames 30" and Space pass the loading screen.
        Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", $"click ViewPoolToggleUI#{difficultyToggle}.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        return GameManager.Instance.PlayData;
    }

    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }

    // "Type#n" of the active object of that type that matches, as the player's commands name it.
    public static string Nth<T>(Func<T, bool> match) where T : UnityEngine.Object
    {
        // Commands count from 1, hence the +1. When nothing matches, FindIndex gives -1 and the
        // name becomes "Type#0".
        return $"{typeof(T).Name}#{Array.FindIndex(UnityEngine.Object.FindObjectsOfType<T>(), item => match(item)) + 1}";
    }

    // Built from the build menu: its category, the building's button, a click on each tile, the button and category again.
    public static void Build(EBuildingType type, params (int x, int y)[] tiles)
    {
        BuildingInfo info = DataManager.Instance.GetBuildingInfo(type);
        Run($"click BuildControllerUI.categoryToggles[{(int)info.categoryType}]");
        string button = Nth<BuildingButton>(b => b.BuildingInfo == info);
        Run($"click {button}.buildingToggle");
        Run(tiles.Select(tile => $"tile {tile.x} {tile.y}").ToArray());
        // Clicking the button and the category again puts the build tool away and closes the
        // category.
        Run($"click {button}.buildingToggle", $"click BuildControllerUI.categoryToggles[{(int)info.categoryType}]");
    }
}

public class StartTests
{
    [Fact]
    public void PlayerStartsFromLoaderToTheMainMenu()
    {
        Play.Boot();

        string[] texts = Program.Texts();
        Assert.Contains("versionText: " + Application.version, texts);
        foreach (string caption in new[] { "Campaign", "Scenario", "Settings", "Credits", "Quit" })
        {
            Assert.Contains("Caption: " + caption, texts);
        }
        Assert.DoesNotContain("Caption: Start", texts);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.sceneCount);
        Assert.False(GameLoader.Instance.IsLoading);
        // the backdrop: the shipped save's board behind the menu
        Assert.Equal("RED SANDS", GameManager.Instance.PlayData.header.seed);
        Assert.NotNull(GameManager.Instance.CurrentLevel.GetTile(new Location(4, 6)));
    }

    [Fact]
    public void TheLoadingScreenShowsATipAndItsButtonStepsThroughThemAll()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bSandbox", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click SandboxPanelUI.bAction", "frames 30");
        Assert.Contains("pressAnyKeyText: Press any key to continue", Program.Texts());
        TMPro.TextMeshProUGUI tip = MenuTests.Widget<TMPro.TextMeshProUGUI>("GameLoader.tipText");
        // The tip is read once after a frame and then after each of four clicks. Four distinct
        // tips, with the fifth read equal to the first, mean the button cycles through four tips.
        string[] tips = Enumerable.Range(0, 5).Select(i => { Play.Run(i > 0 ? "click GameLoader.nextTipButton" : "frames 1"); return tip.text; }).ToArray();
        Assert.Equal(4, tips.Distinct().Count());
        Assert.Equal(tips[0], tips[4]);
    }
}
