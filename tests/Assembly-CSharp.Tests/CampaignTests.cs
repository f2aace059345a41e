/*
 * Plays the campaign through menus and screens with Play commands. Tests check the active scene,
 * the on-screen texts, and the campaign save that Saved reads back as JSON from the folder
 * returned by Play.Boot. A test must call NewCasualCampaign first, and call StartMission before
 * BuildWindmill. Both test classes clear GameManager.CampaignData in Dispose, which xUnit runs
 * after each test on that test's own instance. CampaignChapterTests reaches the second chapter by
 * winning the first mission through WinFirstMission.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The campaign as a new user plays it: a casual campaign in slot 1, the chapter's files, the mission and its story, the prologue.
public static class CampaignPlay
{
    public static string NewCasualCampaign()
    {
        // The returned path is the save folder, which Saved reads later.
        string path = Play.Boot();
        // The steps are: campaign, slot 1, start new, the first ExtendedToggle, then the panel's
        // action. The tests expect this to save a campaign of type Casual.
        Play.Run("click MainMenuScreen.bCampaign", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew",
            "call ExtendedToggle#1.Click", "click CampaignPanelUI.bAction", "frames 60");
        return path;
    }

    // Clicks the file (or the mission panel) showing that title, as the player points at it on screen.
    public static void ClickFile(string title)
    {
        ViewPoolButtonUI[] items = Object.FindObjectsOfType<ViewPoolButtonUI>();
        // The first file whose first text contains the title wins, so a shortened title such as
        // "Locked: access rank 2" also matches. The object name counts from 1.
        int index = System.Array.FindIndex(items, item => item.TryGetText(0, out var text) && text.text.Contains(title));
        Assert.True(index >= 0, "no file " + title);
        Play.Run($"click ViewPoolButtonUI#{index + 1}.button");
    }

    // Proceeds through the open dialogue, a click a line, each line typed out first.
    public static void ProceedToEnd(int lines)
    {
        for (int i = 0; i < lines; i++)
        {
            // 200 frames let the line finish typing before it is proceeded, and 30 frames let the
            // next one start.
            Play.Run("frames 200", "call DialogueDisplay.OnProceedClick", "frames 30");
        }
    }

    // Starts the chapter's mission from the campaign screen and passes the loading screen.
    public static void StartMission()
    {
        // Space passes the loading screen once the mission scene has had 30 frames to show it.
        Play.Run("click ChapterButton.button", "click ViewPoolButtonUI.button", "frames 30", "key Space", "frames 100");
    }

    // The windmill picked in the build panel (the first button of the third category), then a tile next to the Base that takes it.
    public static void BuildWindmill()
    {
        BuildingInfo windmill = DataManager.Instance.GetBuildingInfo(EBuildingType.Windmill);
        Play.Run("click BuildControllerUI.categoryToggles[2]", "click BuildingButton#3.buildingToggle");
        // The Base's neighbours are tried right, left, up, then down. Missing tiles are skipped,
        // and First throws if none of them takes a windmill.
        Location hq = GameManager.Instance.PlayData.GetBuildings(EBuildingType.Base)[0].Location;
        Tile tile = new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }.Select(d => GameManager.Instance.CurrentLevel.GetTile(new Location(hq.x + d.Item1, hq.y + d.Item2, hq.z)))
            .First(t => t != null && t.IsBuildPossible(windmill, false, false));
        Play.Run($"tile {tile.Location.x} {tile.Location.y}", "frames 60");
    }

    /// <summary>
    /// Slot 1's campaign is stored as campaign0.json in the save folder.
    /// </summary>
    public static Campaign.CampaignData Saved(string path) => JsonUtility.FromJson<Campaign.CampaignData>(File.ReadAllText(Path.Combine(path, "campaign0.json")));
}

public class CampaignTests : System.IDisposable
{
    // The campaign in play is a static of the game: the next test starts without one, as a new process would.
    public void Dispose() => GameManager.CampaignData = null;

    [Fact]
    public void NewCasualCampaignOpensTheChaptersAndContinuesFromTheMainMenu()
    {
        string path = CampaignPlay.NewCasualCampaign();

        Assert.Equal("Campaign", SceneManager.GetActiveScene().name);
        // The saved file already holds the new campaign before any mission starts.
        Assert.Equal(ECampaign.Casual, CampaignPlay.Saved(path).type);
        Assert.Contains("captionText: Chapter 1:\n<size=70%>\"Landing\"</size>", Program.Texts());
        Assert.Contains("tRank: Cadet", Program.Texts());

        Play.Run("call CampaignUI.Exit", "frames 60");
        // Exiting the campaign returns to the main menu, which then lists the campaign as the last
        // save.
        Assert.Equal(GameLoader.MAIN_MENU_SCENE, SceneManager.GetActiveScene().name);
        Assert.Contains(Program.Texts(), text => text.StartsWith("tLastSave: Campaign ["));

        Play.Run("click MainMenuScreen.bContinue", "frames 60", "click ChapterButton.button");
        Assert.Equal("Campaign", SceneManager.GetActiveScene().name);
        Assert.Contains("FileTitle: <b>Welcome to the program</b>", Program.Texts());
    }

    [Fact]
    public void ChapterFilesOpenInTurnAndTheRankLockedFileStaysLocked()
    {
        string path = CampaignPlay.NewCasualCampaign();
        Play.Run("click ChapterButton.button");
        // Before the welcome email is read, no call file is listed.
        Assert.DoesNotContain(Program.Texts(), text => text.Contains("Call:"));

        CampaignPlay.ClickFile("Welcome to the program");
        Assert.Contains("EmailTitle: Welcome to the program", Program.Texts());
        // The single button now on screen closes the email.
        Play.Run("click ViewPoolButtonUI.button");

        CampaignPlay.ClickFile("Call: Commander, Engineer");
        Play.Run("frames 200");
        Assert.Contains("Subtitle: <b>Engineer:</b>\nCommander? Engineer here. The lander is fuelled and ready.", Program.Texts());
        CampaignPlay.ProceedToEnd(2);
        Assert.Contains("Subtitle: <b>Engineer:</b>\nFlat ground and ice nearby. We could not ask for more.", Program.Texts());
        CampaignPlay.ProceedToEnd(1);
        Assert.Empty(Object.FindObjectsOfType<Campaign.DialogueDisplay>());
        // Reading the email and the call records files 0 and 1 as viewed in the first mission's
        // save.
        Assert.Equal(new[] { 0, 1 }, CampaignPlay.Saved(path).missionData[0].viewedFilesIndexes);

        string[] texts = Program.Texts();
        foreach (string title in new[] { "Chat: Engineer, Commander", "Ten facts about Mars", "Launch day", "Photo", "Postcard", "Locked: access rank 2 (Officer)" })
        {
            Assert.Contains(texts, text => text.StartsWith("FileTitle: ") && text.Contains(title));
        }

        CampaignPlay.ClickFile("Locked: access rank 2");
        Assert.Contains("FileTitle: Locked: access rank 2 (Officer)", Program.Texts());
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("EmailTitle: "));
        // Opening the locked file shows its title but no content, and it is not recorded as
        // viewed.
        Assert.Equal(new[] { 0, 1 }, CampaignPlay.Saved(path).missionData[0].viewedFilesIndexes);

        CampaignPlay.ClickFile("Chat: Engineer, Commander");
        CampaignPlay.ProceedToEnd(1);
        Assert.Contains("ChatMessage: Two crates of them. And coffee.", Program.Texts());
        CampaignPlay.ProceedToEnd(1);
        CampaignPlay.ClickFile("Postcard");
        Assert.Contains("PostcardText: Greetings from Earth! We miss you already.", Program.Texts());
    }

    [Fact]
    public void MissionStartsFromTheChapterAndItsVictoryGivesTheXPBackToTheCampaign()
    {
        string path = CampaignPlay.NewCasualCampaign();
        CampaignPlay.StartMission();

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal("prologue", GameManager.Instance.PlayData.header.scenarioId);
        Assert.Equal(EGameMode.Campaign, GameManager.Instance.PlayData.header.gameMode);
        // Starting the mission marks it active in the campaign save.
        Assert.True(CampaignPlay.Saved(path).isMissionActive);
        Assert.Contains("objectiveText: <b>Objective</b>:\n- Build Windmill <color=green><size=80%>[+100 xp]</size></color>", Program.Texts());

        CampaignPlay.BuildWindmill();
        Assert.Contains("titleText: Victory", Program.Texts());
        Assert.Contains(Program.Texts(), text => text.StartsWith("tText: The colony has reached its goal.\n<size=120%><color=green>+100 xp</color></size>"));
        Assert.Contains("buttonText: <b><u>Proceed</u></b>", Program.Texts());
        // The Victory dialog's first button proceeds back to the campaign.
        Play.Run("click VictoryModalDialog.buttons[0]", "frames 100");

        Assert.Equal("Campaign", SceneManager.GetActiveScene().name);
        Campaign.CampaignData saved = CampaignPlay.Saved(path);
        Assert.Equal(100, saved.missionData[0].mainXP);
        Assert.Equal(1, saved.currentMissionIndex);
        Assert.False(saved.isMissionActive);
        // The won mission's 100 xp is saved. The campaign moves to mission index 1, and the
        // mission's own game save is deleted.
        Assert.False(File.Exists(Path.Combine(path, "gameCampaign0.json")));
        Play.Run("click ChapterButton.button");
        Assert.Contains("MissionGoals: <sprite name=checkmark> <s>Build Windmill</s> <color=green><size=80%>[+100 xp]</size></color>", Program.Texts());
        // The mission's goal is shown struck through, and the start button now reads Replay.
        Assert.Contains("StartCaption: Replay", Program.Texts());
    }

    [Fact]
    public void MissionStoryPlaysLineByLineWaitsForTheObjectiveAndResumesAfterASave()
    {
        CampaignPlay.NewCasualCampaign();
        CampaignPlay.StartMission();
        Assert.Contains("Subtitle: Touchdown confirmed. Welcome to Mars, Commander.", Program.Texts());
        Assert.Contains("SpeakerName: Engineer", Program.Texts());

        CampaignPlay.ProceedToEnd(1);
        Assert.Contains("Subtitle: Thank you. Let's get the base running before the first dust storm.", Program.Texts());
        Assert.Contains("SpeakerName: Commander", Program.Texts());
        CampaignPlay.ProceedToEnd(1);
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("Subtitle: "));
        // Two proceeded lines leave the story at index 2, with no subtitle shown while the
        // objective is pending.
        Assert.Equal(2, GameManager.Instance.PlayData.storyData.index);

        // Quitting from the escape menu and continuing from the main menu reloads the saved game.
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 60", "click MainMenuScreen.bContinue", "frames 30", "key Space", "frames 100");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(2, GameManager.Instance.PlayData.storyData.index);
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("Subtitle: "));

        CampaignPlay.BuildWindmill();
        // Building the windmill meets the objective, so the story resumes with its next line.
        Assert.Contains("Subtitle: The colonists are counting on us. Start with power and water.", Program.Texts());
        CampaignPlay.ProceedToEnd(1);
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("Subtitle: "));
        Assert.Contains("titleText: Victory", Program.Texts());
    }
}

// The second chapter, the epilogue: it opens once the first chapter's mission is won, and its last file ends with the credits.
public class CampaignChapterTests : System.IDisposable
{
    /// <summary>
    /// Like CampaignTests, clears the static campaign after each test.
    /// </summary>
    public void Dispose() => GameManager.CampaignData = null;

    private static void WinFirstMission()
    {
        CampaignPlay.NewCasualCampaign();
        // Before any mission is won, no Epilogue chapter is listed.
        Assert.DoesNotContain("captionText: Epilogue", Program.Texts());
        CampaignPlay.StartMission();
        CampaignPlay.BuildWindmill();
        Play.Run("click VictoryModalDialog.buttons[0]", "frames 100");
    }

    [Fact]
    public void WinningTheFirstMissionRaisesTheRankUnlocksTheRankedFileAndOpensTheEpilogue()
    {
        WinFirstMission();
        Assert.Contains("tRank: Officer", Program.Texts());
        // The 100 xp from the first mission raise the rank to Officer, and progress restarts at 0
        // of 200.
        Assert.Contains("tProgress: 0 / 200", Program.Texts());
        Assert.Contains("captionText: Epilogue", Program.Texts());

        Play.Run("click ChapterButton.button");
        CampaignPlay.ClickFile("Welcome to the program");
        Play.Run("click ViewPoolButtonUI.button");
        CampaignPlay.ClickFile("Call: Commander, Engineer");
        // Three proceeds play the call to its end, after which the report locked to rank 2 opens.
        CampaignPlay.ProceedToEnd(3);
        CampaignPlay.ClickFile("Classified report");
        Assert.Contains("EmailTitle: Classified report", Program.Texts());

        // The second navigation button switches to the epilogue, whose files are listed without a
        // mission.
        Play.Run("click ViewPoolButtonUI.button", "click CampaignUI.chaptersNavigationButtons[1]");
        Assert.Contains("FileTitle: <b>Call: Engineer, Commander</b>", Program.Texts());
        Assert.DoesNotContain(Program.Texts(), text => text.StartsWith("MissionTitle: "));
    }

    [Fact]
    public void TheLastFileOfTheCampaignShowsTheCreditsAsItCloses()
    {
        WinFirstMission();
        // ChapterButton#2 opens the epilogue directly.
        Play.Run("click ChapterButton#2.button");
        CampaignPlay.ClickFile("Call: Engineer, Commander");
        CampaignPlay.ProceedToEnd(1);
        Assert.Contains("Subtitle: <b>Commander:</b>\nThen our work here is done. Thank you, Engineer.", Program.Texts());
        Assert.DoesNotContain("Caption: Credits", Program.Texts());

        CampaignPlay.ProceedToEnd(1);
        Assert.Contains("Caption: Credits", Program.Texts());
        // After 60 frames the dialogue closes while the credits stay up.
        Play.Run("frames 60");
        Assert.Empty(Object.FindObjectsOfType<Campaign.DialogueDisplay>());
        Assert.Contains("FileTitle: Call: Engineer, Commander", Program.Texts());

        Play.Run("frames 700", "click CreditsScreenUI.backButton");
        // After 700 frames, the back button closes the credits.
        Assert.DoesNotContain("Caption: Credits", Program.Texts());
    }
}
