// The "Campaign" and "Dialogue" scenes, as the player lays them out (see Scenes.cs).
using System.Collections.Generic;
using System.Linq;
using Campaign;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using FileType = Campaign.CampaignInfo.File.FileType;
using Typewriter = PixelCrushers.DialogueSystem.Wrappers.TextMeshProTypewriterEffect;

public static partial class Scenes
{
    /// <summary>
    /// The CampaignUI is built first, because every later piece is a child of it or is stored into
    /// one of its serialized fields by name. The steps that follow read `chapter` and the display
    /// fields that earlier steps stored.
    /// </summary>
    private static void Campaign()
    {
        CampaignUI ui = Add<CampaignUI>("CampaignUI");
        // This is the same "Campaign" asset that MissionDialogue gives the GameManager and that
        // the menu's slot item prefab gets.
        Set(ui, "campaignInfo", Asset<CampaignInfo>("Campaign"));
        Set(ui, "music", new[] { ScriptableObject.CreateInstance<SoundInfo>() });
        // Builds nine SpriteArray entries, each with three blank sprites. Range(0, 9) only drives
        // the count and the lambda ignores the index, so the nine entries are identical.
        Set(ui, "fileIcons", Enumerable.Range(0, 9).Select(i => new SpriteArray { sprites = new[] { new Sprite(), new Sprite(), new Sprite() } }).ToArray());

        MissionSelectionScreen missions = Add<MissionSelectionScreen>("MissionSelectionScreen", ui.transform);
        // Takes two ChapterButton children of the selection screen, converted to a List for the
        // field.
        Set(missions, "chapterButtons", Children<ChapterButton>(missions.transform, 2).ToList());
        Set(ui, "missionSelectionScreen", missions);
        // The init lambda runs on the new ProfileUI: the star image sits under a "Stars" object,
        // and three character images sit directly under the profile.
        Set(ui, "profileUI", Add<ProfileUI>("Profile", ui.transform, true, profile =>
        {
            Set(profile, "star", Add<Image>("Star", Add<RectTransform>("Stars", profile.transform)));
            Set(profile, "characterImages", Children<Image>(profile.transform, 3));
        }));

        // Only the GameObject is kept, because the popups' Close handlers reactivate it and the
        // Display calls take it as their main panel.
        GameObject chapter = Add<RectTransform>("ChapterDisplayScreen", ui.transform).gameObject;
        Set(ui, "chapterDisplayScreen", chapter);
        // The four holders keep this order. The cast makes the result a Transform[] rather than a
        // RectTransform[].
        Set(ui, "filesHolders", new[] { "AvailableFiles", "UpcomingFiles", "PostMissionFiles", "LaterFiles" }.Select(name => (Transform)Add<RectTransform>(name, chapter.transform)).ToArray());
        // Each file button has two images and one title text. Its ExtendedButton is added on the
        // item's own object and passed to ViewItem as the item's button.
        Set(ui, "filePrefab", Prefab<ViewPoolButtonUI>(file => ViewItem(file, 2, new[] { "FileTitle" }, file.gameObject.AddComponent<ExtendedButton>())));
        ViewPoolButtonUI mission = Add<ViewPoolButtonUI>("MissionSelection", chapter.transform);
        // No button is passed here, so ViewItem leaves the mission selection's "button" field
        // unset. The seven texts keep this order.
        ViewItem(mission, 2, new[] { "MissionTitle", "MissionGoals", "CampaignObjectives", "BonusObjectives", "CampaignObjectivesText", "BonusObjectivesText", "StartCaption" });
        Set(ui, "missionSelection", mission);
        // Index 0 is the replay button and index 1 is the start button, both under the mission
        // selection.
        Set(ui, "startGameButtons", new[] { Add<ExtendedButton>("ReplayButton", mission.transform), Add<ExtendedButton>("StartButton", mission.transform) });
        Set(ui, "chaptersNavigationButtons", new[] { Add<ExtendedButton>("PrevChapter", chapter.transform), Add<ExtendedButton>("NextChapter", chapter.transform) });
        // The complete-goals skin is element 0 and the open-goals skin is element 1.
        Set(ui, "goalPanelSkins", new[] { Add<RectTransform>("CompleteGoals", mission.transform).gameObject, Add<RectTransform>("OpenGoals", mission.transform).gameObject });
        Add<ExtendedButton>("ExitButton", ui.transform, true, button => button.onClick.AddPersistentListener(ui.Exit));

        // Each tuple gives a CampaignUI field name, an image count and the names of the texts.
        // Emails and articles get no image; photos and postcards get one.
        foreach ((string field, int images, string[] texts) in new[] { ("emailDisplay", 0, new[] { "EmailTitle", "EmailText" }), ("articleDisplay", 0, new[] { "ArticleTitle", "ArticleText" }),
            ("photoDisplay", 1, new[] { "PhotoCaption" }), ("postcardDisplay", 1, new[] { "PostcardText" }) })
        {
            // Each popup starts inactive, and its object is named after the field it fills.
            ViewPoolButtonUI popup = Add<ViewPoolButtonUI>(field, ui.transform, false);
            ViewItem(popup, images, texts, Add<ExtendedButton>("Close", popup.transform));
            // Close hides this popup and shows the chapter screen again. Since C# 5, each foreach
            // iteration captures its own `popup`, so each listener closes its own popup.
            popup.Button.onClick.AddPersistentListener(() =>
            {
                popup.gameObject.SetActive(false);
                chapter.SetActive(true);
            });
            Set(ui, field, popup);
        }

        // A call gets two speakers and a typewriter subtitle, with the chapter screen as its main
        // panel.
        Set(ui, "callDisplay", Display("CallDisplay", ui.transform, chapter, FileType.Call, 2));
        // A chat gets zero speakers and subtitle false, so Display creates no Subtitle text and no
        // typewriter for it.
        DialogueDisplay chat = Display("ChatDisplay", ui.transform, chapter, FileType.Chat, 0, false);
        Set(chat, "messagePrefab", Prefab<ChatMessage>(message =>
        {
            Set(message, "titleText", Add<TextMeshProUGUI>("ChatName", message.transform));
            Set(message, "messageText", Add<TextMeshProUGUI>("ChatMessage", message.transform));
            // The chat message gets two background colours (white, gray) and two empty sprite
            // slots.
            Set(message, "bgColors", new[] { Color.white, Color.gray });
            Set(message, "bgSprites", new Sprite[2]);
        }));
        // Leave runs after messagePrefab is set, so Engine.Fill sees it. Afterwards
        // typewriterEffect is set back to null, since this display has no typewriter.
        Leave(chat, "typewriterEffect");
        Set(ui, "chatDisplay", chat);
        DialogueDisplay video = Display("VideoDisplay", ui.transform, chapter, FileType.VideoBlog, 1);
        // The three stats texts are title, stats and comments, in that order, created directly
        // under the video display.
        Set(video, "videoStatsText", new[] { "VideoTitle", "VideoStats", "VideoComments" }.Select(name => Add<TextMeshProUGUI>(name, video.transform)).ToArray());
        Set(ui, "videoDisplay", video);
        DialogueDisplay scene = Display("SceneDisplay", ui.transform, chapter, FileType.Scene, 2);
        // The scene display gets two speakers and two character holders.
        Set(scene, "characterHolders", Children<RectTransform>(scene.transform, 2));
        Set(ui, "sceneDisplay", scene);

        // The credits that a file showing them opens as it closes: they fade in and scroll, then their back button hides them.
        CreditsScreenUI credits = Add<CreditsScreenUI>("Credits", ui.transform, false);
        // The content area is 1920 by 500, and its only child is the localized CREDITS_TITLE
        // caption.
        RectTransform content = Add<RectTransform>("Content", credits.transform);
        content.sizeDelta = new Vector2(1920f, 500f);
        Caption(content, "CREDITS_TITLE");
        ExtendedButton back = Add<ExtendedButton>("backButton", credits.transform);
        // The back button only deactivates the credits object; nothing else is wired to it here.
        back.onClick.AddPersistentListener(() => credits.gameObject.SetActive(false));
        Set(credits, "contentHolder", content);
        Set(credits, "backButton", back);
        Set(credits, "canvasGroup", credits.gameObject.AddComponent<CanvasGroup>());
        // FieldOf reads each display back out of the CampaignUI, so this loop must stay after
        // those fields are set above. All four displays share the one credits screen.
        foreach (string field in new[] { "callDisplay", "chatDisplay", "videoDisplay", "sceneDisplay" })
        {
            Set(FieldOf(ui, field), "creditsScreen", credits);
        }
    }

    // The mission's story in the "Game" scene: a display for the lines and one for the cutscenes, which the GameManager and the input
    // handler share, the campaign, and the bridge of the prologue's lines.
    private static void MissionDialogue(GameManager manager, GameInputHandler input, Transform parent)
    {
        Set(manager, "campaignInfo", Asset<CampaignInfo>("Campaign"));
        // Both displays are of type Mission with one speaker and a null main panel.
        DialogueDisplay cutscene = Display("CutsceneDialogue", parent, null, FileType.Mission, 1);
        DialogueDisplay display = Display("MissionDialogue", parent, null, FileType.Mission, 1);
        // This is assigned before Leave runs Engine.Fill on the main display, so the link is
        // already in place when Fill runs.
        display.cutsceneDialogueDisplay = cutscene;
        // Engine.Fill runs first, then the named fields are set to null, so they stay empty
        // whatever Fill put in them.
        Leave(cutscene, "mainPanel", "cutsceneDialogueDisplay");
        Leave(display, "mainPanel", "illustrationImage");
        Set(manager, "dialogueDisplay", display);
        // The GameManager and the input handler receive the same DialogueDisplay instance.
        input.dialogueDisplay = display;
        IngameDialogueBridge bridge = Add<IngameDialogueBridge>("IngameDialogueBridge", manager.transform);
        Data(bridge);
        // dialogueBridges holds just this one bridge, created under the manager.
        Set(manager, "dialogueBridges", new[] { bridge });
    }

    // The victory dialog that ends a mission, with its buttons and the pool of its scenario item.
    private static void VictoryDialog(GameManager manager, Transform parent)
    {
        VictoryModalDialog victory = Add<VictoryModalDialog>("VictoryDialog", parent, false);
        // Takes the three buttons as children of the inactive dialog.
        Set(victory, "buttons", Children<ExtendedButton>(victory.transform, 3));
        Set(manager, "victoryDialogue", victory);
        // Registers one pool, whose id is "ModalDialog_ScenarioVictory", on its own PoolRegister.
        Set(Add<PoolRegister>("VictoryPool", parent), "pools", new[] { Pool("ModalDialog_ScenarioVictory", Prefab<ModalDialogViewItem>()) });
    }

    // A ViewPoolItemUI with its images and named texts; its button, when given, is on the same object.
    private static void ViewItem(ViewPoolButtonUI item, int images, string[] texts, ExtendedButton button = null)
    {
        // With images set to 0 the array holds no images, as for the email and article popups.
        Set(item, "images", Children<Image>(item.transform, images));
        Set(item, "texts", texts.Select(name => Add<TextMeshProUGUI>(name, item.transform)).ToArray());
        // Without a button the item's "button" field is left unset, not set to null.
        if (button != null)
        {
            Set(item, "button", button);
        }
    }

    // A dialogue display: its speakers share the display's typewriter, which types into the subtitle text (a chat has none);
    // its proceed and exit buttons.
    private static DialogueDisplay Display(string name, Transform parent, GameObject mainPanel, FileType type, int speakers, bool subtitle = true)
    {
        DialogueDisplay display = Add<DialogueDisplay>(name, parent, false);
        Set(display, "type", type);
        Set(display, "mainPanel", mainPanel);
        // The typewriter stays null when subtitle is false, and each speaker below then gets a
        // null typewriterReference.
        Typewriter typewriter = null;
        if (subtitle)
        {
            // The TextMeshProUGUI and the typewriter sit on the same "Subtitle" object.
            typewriter = Add<TextMeshProUGUI>("Subtitle", display.transform).gameObject.AddComponent<Typewriter>();
            Set(display, "typewriterEffect", typewriter);
        }

        Add<ExtendedButton>("ProceedButton", display.transform, true, button => button.onClick.AddPersistentListener(display.OnProceedClick));
        Add<ExtendedButton>("ExitButton", display.transform, true, button => button.onClick.AddPersistentListener(display.OnExitClick));
        // Speakers are named Speaker0 through Speaker(speakers-1). With speakers at 0, as for the
        // chat, uiSpeakers is an empty array.
        Set(display, "uiSpeakers", Enumerable.Range(0, speakers).Select(i => Add<DialogueSpeakerUI>($"Speaker{i}", display.transform, true, speaker =>
        {
            // Each speaker has five images, three border sprites and two caption sprites; the
            // sprite slots are null.
            Set(speaker, "images", Children<Image>(speaker.transform, 5));
            Set(speaker, "borderVariants", new Sprite[3]);
            Set(speaker, "captionVariants", new Sprite[2]);
            Set(speaker, "titleText", Add<TextMeshProUGUI>("SpeakerName", speaker.transform));
            // Every speaker of one display points at the same typewriter instance.
            speaker.typewriterReference = typewriter;
        })).ToArray());
        return display;
    }

    // Serialized fields the scene leaves empty ("None" in the inspector): the others filled now, from what the scene holds so far.
    private static void Leave(Component component, params string[] fields)
    {
        // Fill runs before the nulling, so the named fields stay empty whatever Fill put in them.
        Engine.Fill(component);
        foreach (string field in fields)
        {
            Set(component, field, null);
        }
    }

    // The prologue: the Dialogue System's manager with its subtitle panel, the loader, and the radio chat with the conversation's actors.
    private static void Dialogue()
    {
        DialogueSystemController manager = Add<DialogueSystemController>("Dialogue Manager");
        // The dialogue UI starts inactive under the Dialogue Manager.
        StandardDialogueUI dialogueUI = Add<StandardDialogueUI>("Dialogue UI", manager.transform, false);
        StandardUISubtitlePanel panel = Add<StandardUISubtitlePanel>("Subtitle", dialogueUI.transform, true, subtitle =>
        {
            // The panel's text and its typewriter go on the panel's own object.
            subtitle.gameObject.AddComponent<TextMeshProUGUI>();
            subtitle.gameObject.AddComponent<Typewriter>();
        });
        // NPC and player lines both use this one subtitle panel.
        Set(dialogueUI, "controls", new StandardUIDialogueControls { defaultNPCSubtitlePanel = panel, defaultPCSubtitlePanel = panel });
        Set(manager, "standardDialogueUI", dialogueUI);

        DialogueLoader loader = Add<DialogueLoader>("DialogueLoader");
        VoiceChatDisplay chat = Add<VoiceChatDisplay>("VoiceChatDisplay", loader.transform);
        Set(chat, "isRadioChat", true);
        // The radio chat's dialogueText is the same subtitle panel the Dialogue System writes to.
        Set(chat, "dialogueText", panel);
        // Four frame children, cast so the field gets a Transform[].
        Set(chat, "frames", Children<RectTransform>(chat.transform, 4).Select(r => (Transform)r).ToArray());
        // Creates two actors, each named after its string and with that string as its actor name.
        // Each carries its own Image and StoryCharacterDisplay.
        Set(chat, "dialogueActors", new[] { "Commander", "Engineer" }.Select(name => Add<DialogueActor>(name, chat.transform, true, actor =>
        {
            actor.actor = name;
            actor.gameObject.AddComponent<Image>();
            actor.gameObject.AddComponent<StoryCharacterDisplay>();
        })).ToArray());
        ExtendedButton skip = Add<ExtendedButton>("skipButton", chat.transform);
        // Skip calls the loader's SkipStory; the same button is then stored as the chat's
        // skipButton.
        skip.onClick.AddPersistentListener(loader.SkipStory);
        Set(chat, "skipButton", skip);
        // The loader reaches the chat through this public field; the chat is also its child
        // object.
        loader.voiceChatDisplay = chat;
    }
}
