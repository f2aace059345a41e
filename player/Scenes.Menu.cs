// The main menu scene ("ReworkedMainMenu"), as the player lays it out (see Scenes.cs).
using System;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Lays out the ScreenLoader with the MainMenuScreen as its only screen, then fills the menu's
    /// panels and toggles by field name. Later steps read some of these back, so their order
    /// matters.
    /// </summary>
    private static void MainMenu()
    {
        ScreenLoader loader = Add<ScreenLoader>("ScreenLoader");
        // The scaler's reference resolution is 1920 by 1080. It is the one scaler handed to the
        // menu's settings panel.
        CanvasScaler scaler = loader.gameObject.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        MainMenuScreen menu = Add<MainMenuScreen>("MainMenuScreen", loader.transform);
        Set(loader, "screens", new UIScreen[] { menu });
        // The campaign panel, laid out first: its casual and normal toggles are ExtendedToggle#1 and #2 while they show.
        Set(menu, "pCampaign", Add<CampaignPanelUI>("Campaign", menu.transform, false, panel =>
        {
            Transform main = Add<RectTransform>("mainPanel", panel.transform);
            // The group makes the casual and normal toggles exclusive.
            ToggleGroup group = main.gameObject.AddComponent<ToggleGroup>();
            // Each tuple gives the toggle's object name and localized caption term, plus the panel
            // method it calls.
            foreach ((string term, UnityAction<bool> action) in new (string, UnityAction<bool>)[] { ("CASUAL", panel.OnToggleCasualCampaign), ("NORMAL", panel.OnToggleNormalCampaign) })
            {
                ExtendedToggle toggle = Add<ExtendedToggle>(term, main);
                toggle.buttonText = Caption(toggle.transform, term);
                toggle.group = group;
                // The listener receives the toggle's new bool and passes it straight on to the
                // panel method.
                toggle.onValueChanged.AddPersistentListener(action);
            }

            Set(panel, "mainPanel", main.gameObject);
            Set(panel, "campaignToggleGroup", group);
            // bAction's caption is a plain text with no Localize component, unlike the toggles'
            // Caption texts.
            Set(panel, "bAction", Add<ExtendedButton>("bAction", panel.transform, true, button => button.buttonText = Add<TextMeshProUGUI>("Caption", button.transform)));
        }));
        // Seven menu toggles are created, each named after its field and given a localized
        // caption. Credits reads bCredits back later, so this loop must run first.
        foreach ((string field, string term) in new[] { ("bContinue", "CONTINUE"), ("bCampaign", "CAMPAIGN"), ("bScenario", "SCENARIO"), ("bSandbox", "SANDBOX"), ("bSettings", "SETTINGS"), ("bCredits", "CREDITS"), ("bQuit", "QUIT") })
        {
            ExtendedToggle toggle = Add<ExtendedToggle>(field, menu.transform);
            toggle.buttonText = Caption(toggle.transform, term);
            Set(menu, field, toggle);
        }

        Set(menu, "pSlots", Add<SlotsPanelUI>("Slots", menu.transform, false, slots =>
        {
            // The slot item prefab is an inactive child of the slots panel, with the "Campaign"
            // asset set on it.
            Set(slots, "slotItemPrefab", Add<SlotItemUI>("SlotItem", slots.transform, false, item => Set(item, "campaignInfo", Asset<Campaign.CampaignInfo>("Campaign"))));
            Set(slots, "startNew", Add<ExtendedButton>("startNew", slots.transform, true, button => button.onClick.AddPersistentListener(slots.OnStartButton)));
            Set(slots, "loadButton", Add<ExtendedButton>("loadButton", slots.transform, true, button => button.onClick.AddPersistentListener(slots.OnLoadButton)));
            SaveSlots(slots);
        }));
        Set(menu, "pScenario", ScenarioPanel(menu.transform));
        // The CustomMapControls object is also stored as the sandbox panel's mainPanel.
        Set(menu, "pSandbox", Add<SandboxPanelUI>("Sandbox", menu.transform, false, panel => Set(panel, "customMapControls",
            Add<CustomMapControls>("CustomMapControls", panel.transform, true, controls =>
            {
                Set(panel, "mainPanel", controls.gameObject);
                // The controls take the "Sandbox" scenario asset as their reference.
                Set(controls, "referenceScenarioInfo", Asset<ScenarioInfo>("Sandbox"));
                Set(controls, "seedInputField", Add<TMP_InputField>("seedInputField", controls.transform));
                Set(controls, "generatorTypeSetting", Setting("generatorType", controls.transform));
                Set(controls, "mapSizeSetting", Setting("mapSize", controls.transform));
                Set(controls, "mapAttributesController", MapAttributes(controls.transform));
            }))));
        // The menu's settings page gets the loader's scaler.
        Set(menu, "pSettings", SettingsPanel(menu.transform, scaler));
        // Credits must come after the bCredits toggle is set, because it reads that field.
        Credits(menu);
        Add<SocialMediaManager>("SocialMediaManager", menu.transform);
        // The text holds two TMP link tags in a 300 by 30 box, and a LinkOpener is added on the
        // same object.
        Add<TextMeshProUGUI>("Links", menu.transform, true, text =>
        {
            text.text = "<link=\"https://store.steampowered.com\">Steam</link> <link=\"https://www.facebook.com/examplestudio\">Facebook</link>";
            text.rectTransform.sizeDelta = new Vector2(300f, 30f);
        }).gameObject.AddComponent<LinkOpener>();
        Add<UrlDisplay>("UrlDisplay", menu.transform);
        Subscription(menu.transform);
        // A second GameManager is created at the root with isLevelPreview set. Board gives it the
        // same prefabs, shaders and pools as the game's board.
        Add<GameManager>("PreviewGameManager", null, true, gm =>
        {
            Set(gm, "isLevelPreview", true);
            Board(gm);
        });
        // The backdrop: a save of the shipped scenario made by the game, shown from the Base (4, 6) and from a corner.
        Set(menu, "previewHeaderSaves", new[] { new Set2<TextAsset, Set2<Location[], int[]>>(new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(Engine.DataPath, "PreviewSave.json"))),
            new Set2<Location[], int[]>(new[] { new Location(4, 6), new Location(12, 3) }, new[] { 1, 2 })) });
    }

    // A setting of the custom map: its arrows step through the values, its text shows the chosen one.
    private static SettingController Setting(string name, Transform parent)
    {
        SettingController setting = Add<SettingController>(name, parent);
        Set(setting, "settingsText", Add<TextMeshProUGUI>(name, setting.transform));
        // The left arrow calls PreviousItem and the right arrow calls NextItem; the setting's text
        // shows the current value.
        Set(setting, "leftArrow", Add<ExtendedButton>("leftArrow", setting.transform, true, button => button.onClick.AddPersistentListener(setting.PreviousItem)));
        Set(setting, "rightArrow", Add<ExtendedButton>("rightArrow", setting.transform, true, button => button.onClick.AddPersistentListener(setting.NextItem)));
        return setting;
    }

    // The settings page: its controls call SettingsUI as the scene wired them; the sliders go 0..20 (the code divides by 20).
    private static SettingsUI SettingsPanel(Transform parent, CanvasScaler scaler)
    {
        // The settings page starts inactive.
        SettingsUI settings = Add<SettingsUI>("Settings", parent, false);
        Set(settings, "supportedLanguages", Asset<LanguageList>("Languages"));
        // canvasScalers holds only the scaler passed in: the loader's in the menu, a new one in
        // the escape menu.
        Set(settings, "canvasScalers", new[] { scaler });
        // The mixer is read from the GameLoader instance's audioMixer field at build time.
        Set(settings, "master", FieldOf(GameLoader.Instance, "audioMixer"));
        Transform debugRow = Add<RectTransform>("DebugRow", settings.transform);
        // Six toggles are created, each bound by Listen to the SettingsUI method named in its
        // tuple.
        foreach ((string field, string method) in new[] { ("debugModeToggle", "ToggleDebug"), ("moveCameraOnScreenEdgesToggle", "ToggleScreenEdges"), ("pixelPerfectToggle", "TogglePixelPerfect"), ("toggleFullscreen", "ToggleFullscreen"), ("toggleVSync", "ToggleVSync"), ("toggleLines", "ToggleLines") })
        {
            // Only the debug toggle goes under DebugRow; the other toggles sit directly on the
            // page.
            ExtendedToggle toggle = Add<ExtendedToggle>(field, field == "debugModeToggle" ? debugRow : settings.transform);
            Listen(toggle.onValueChanged, settings, method);
            Set(settings, field, toggle);
        }

        foreach ((string field, string method) in new[] { ("dropdownGuiScale", "SetGuiScale"), ("dropdownLanguages", "SetLanguage"), ("dropdownResolutions", "SetResolution") })
        {
            TMP_Dropdown dropdown = Add<TMP_Dropdown>(field, settings.transform);
            // TMP_Dropdown raises an int, so each named method must take an int.
            Listen(dropdown.onValueChanged, settings, method);
            Set(settings, field, dropdown);
        }

        foreach ((string field, string method) in new[] { ("masterSlider", "ChangeVolume"), ("musicSlider", "ChangeMusic"), ("soundSlider", "ChangeSound"), ("guiSlider", "ChangeUI") })
        {
            Slider slider = Add<Slider>(field, settings.transform);
            // Slider's default minValue is 0. Each named method must take the float the slider
            // raises.
            slider.maxValue = 20f;
            Listen(slider.onValueChanged, settings, method);
            Set(settings, field, slider);
        }

        // The skins panel, hidden until its button opens it; in it, the button that adds the code typed in its field.
        SkinsUI skins = Add<SkinsUI>("Skins", settings.transform, false);
        // The button sits on the settings page, outside the inactive skins panel, so it can be
        // pressed while the panel is hidden.
        Add<ExtendedButton>("SkinsButton", settings.transform, true, button => button.onClick.AddPersistentListener(skins.Toggle));
        // Each code entry of the skins panel has two texts.
        Set(skins, "codePrefab", Prefab<ViewPoolButtonUI>(item => Set(item, "texts", Children<TextMeshProUGUI>(item.transform, 2))));
        Add<ExtendedButton>("AddCodeButton", skins.transform, true, button => button.onClick.AddPersistentListener(skins.TryAddCode));
        // The error text starts disabled, holding "Wrong code".
        Set(skins, "errorText", Add<TextMeshProUGUI>("errorText", skins.transform, true, text => { text.text = "Wrong code"; text.enabled = false; }));
        return settings;
    }

    // The game screen's menus and helps (the "Game" scene): the escape menu, the objectives checklist, the controls tutorial.
    private static void GameScreenMenus(GameScreen screen, GameInputHandler input)
    {
        Set(screen, "escapeMenu", EscapeMenu(screen.transform));
        GoalsChecklistUI goals = Add<GoalsChecklistUI>("Goals", screen.transform);
        Set(goals, "dropDownAnimation", goals.gameObject.AddComponent<DropdownAnimation>());
        // Creates four goal texts, Goal0 to Goal3.
        Set(goals, "tutorialPoints", Enumerable.Range(0, 4).Select(i => Add<TextMeshProUGUI>($"Goal{i}", goals.transform)).ToArray());
        // The chained assignment gives the screen and the input handler the same GoalsChecklistUI.
        screen.tutorialDisplay = input.goalsChecklistUI = goals;
        Add<ControlsTutorial>("ControlsTutorial", screen.transform, false, controls =>
        {
            // The controls tutorial starts inactive, with three blank icon sprites and an
            // AppearanceAnimation on its own object.
            Set(controls, "iconSprites", new[] { new Sprite(), new Sprite(), new Sprite() });
            Set(controls, "appearanceAnimation", controls.gameObject.AddComponent<AppearanceAnimation>());
        });
    }

    // The escape menu: its buttons call EscapeMenuUI, its settings page is the main menu's.
    private static EscapeMenuUI EscapeMenu(Transform parent)
    {
        // The escape menu starts inactive, with its buttons under MenuHolder.
        EscapeMenuUI escape = Add<EscapeMenuUI>("EscapeMenu", parent, false);
        Transform holder = Add<RectTransform>("MenuHolder", escape.transform);
        // Creates five buttons in this order; each tuple's term is the button's name and its
        // caption term.
        foreach ((string term, UnityAction action) in new (string, UnityAction)[] { ("CONTINUE", escape.Continue), ("SETTINGS", escape.Settings), ("TRY_AGAIN", escape.RestartGame), ("ABANDON_GAME", escape.AbandonGame), ("QUIT", escape.Quit) })
        {
            ExtendedButton button = Add<ExtendedButton>(term, holder);
            button.buttonText = Caption(button.transform, term);
            button.onClick.AddPersistentListener(action);
            if (term == "ABANDON_GAME")
            {
                // Caption put a Localize on the caption text; the abandon button's Localize is
                // kept as abandonLocalize.
                Set(escape, "abandonLocalize", button.buttonText.GetComponent<Localize>());
            }
        }

        Set(escape, "menuHolder", holder.gameObject);
        // The escape menu builds its own settings page with the same builder, using a CanvasScaler
        // newly added to the parent's object.
        Set(escape, "settingsUI", SettingsPanel(escape.transform, parent.gameObject.AddComponent<CanvasScaler>()));
        return escape;
    }

    // The book's handbook page (laid out in the "Game" scene): its articles from Data/Scenes, the surface and underground tables.
    private static BookUITab Handbook(BookUITab tab)
    {
        // The tab's page is cast to TerraformingHelpUI; the cast throws if the page is of another
        // type.
        TerraformingHelpUI help = (TerraformingHelpUI)tab.Page;
        Data(help);
        Set(help, "tilePrefab", Prefab<HandbookTileUI>(cell =>
        {
            Set(cell, "iconImage", Add<DoubleImageUI>("iconImage", cell.transform));
            // Each handbook cell's tooltip area is set to tooltip type None.
            Set(cell, "tooltipArea", Add<TooltipArea>("Tooltip", cell.transform, true, tooltip => tooltip.tooltipType = TooltipArea.ETooltipType.None));
        }));
        Set(help, "categoryHolders", new Transform[] { Add<RectTransform>("Articles", help.transform) });
        // Each article entry has one text and a toggle wired to the item's OnToggle.
        Set(help, "articlePrefab", Prefab<ViewPoolToggleUI>(item =>
        {
            Set(item, "texts", Children<TextMeshProUGUI>(item.transform, 1));
            ExtendedToggle toggle = Add<ExtendedToggle>("toggle", item.transform);
            toggle.onValueChanged.AddPersistentListener(item.OnToggle);
            Set(item, "toggle", toggle);
        }));
        // The page holders keep the order Article, SurfaceTable, UndergroundTable.
        Set(help, "pagesHolders", new[] { "Article", "SurfaceTable", "UndergroundTable" }.Select(page => Add<RectTransform>(page, help.transform).gameObject).ToArray());
        Set(help, "articlesToggleGroup", help.gameObject.AddComponent<ToggleGroup>());
        return tab;
    }

    // The credits: bCredits shows them as the scene wired it (the toggle sets the screen active), and they scroll on enable.
    private static void Credits(MainMenuScreen menu)
    {
        // The credits start inactive under the menu.
        CreditsScreenUI credits = Add<CreditsScreenUI>("Credits", menu.transform, false);
        RectTransform content = Add<RectTransform>("Content", credits.transform);
        content.sizeDelta = new Vector2(1920f, 500f);
        Caption(content, "CREDITS_TITLE");
        // Reads back the toggle the menu loop stored as bCredits.
        ExtendedToggle toggle = (ExtendedToggle)FieldOf(menu, "bCredits");
        // The toggle's bool goes straight to SetActive: on shows the credits and off hides them.
        toggle.onValueChanged.AddPersistentListener(credits.gameObject.SetActive);
        ExtendedButton back = Add<ExtendedButton>("backButton", credits.transform);
        // The back button turns the toggle off, and through the listener above that deactivates
        // the credits.
        back.onClick.AddPersistentListener(() => toggle.isOn = false);
        Set(credits, "contentHolder", content);
        Set(credits, "backButton", back);
        Set(credits, "autoPlayScroll", true);
    }

    private static void Subscription(Transform parent)
    {
        EmailSubscription subscription = Add<EmailSubscription>("EmailSubscription", parent);
        Set(subscription, "defaultMessage", "Subscribe to our newsletter");
        // The default message and the caption start with the same string; both use the legacy UI
        // Text and Button rather than TextMeshPro.
        Set(subscription, "captionText", Add<Text>("captionText", subscription.transform, true, text => text.text = "Subscribe to our newsletter"));
        Button submit = Add<Button>("submitButton", subscription.transform);
        // The submit button calls the subscription's Subscribe.
        submit.onClick.AddPersistentListener(subscription.Subscribe);
        Set(subscription, "submitButton", submit);
    }

    private static TextMeshProUGUI Caption(Transform parent, string term)
    {
        // Creates a "Caption" text whose Localize component is set to the term. Callers keep the
        // returned text as a buttonText, and EscapeMenu takes its Localize back.
        return Add<TextMeshProUGUI>("Caption", parent, true, text => text.gameObject.AddComponent<Localize>().SetTerm(term));
    }

    // A listener as the scene held it: a method of the target by name (persistent calls reach private methods too).
    private static void Listen<T>(UnityEvent<T> onValueChanged, object target, string method)
    {
        // CreateDelegate binds the named instance method of the target and throws
        // ArgumentException when no method with a T parameter has that name. For example,
        // SetGuiScale is bound with T as int.
        onValueChanged.AddPersistentListener((UnityAction<T>)Delegate.CreateDelegate(typeof(UnityAction<T>), target, method));
    }
}
