// The building controls of the "Game" scene (see Scenes.cs): the build panel with its category toggles, building
// buttons, demolish and duplicate, and what the selection panel shows of a building: control and consumption,
// production and storage, modules, area offset.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void Buildings(GameScreen screen, SelectionPanelUI panel)
    {
        Set(screen, "buildingsPanel", BuildPanel(screen.transform));
        Set(screen.gameInputHandler, "previewPanel", PreviewPanel(screen.transform));
        BuildingControls(panel);
        BuildingModules(panel);
        AreaOffset(panel);
        PanelLists(panel);
    }

    // One category toggle per EBuildingCategoryType the data uses, each calls OnCategoryChange as the scene wired it.
    private static BuildControllerUI BuildPanel(Transform parent)
    {
        BuildControllerUI build = Add<BuildControllerUI>("BuildingsPanel", parent);
        ToggleGroup buildings = build.gameObject.AddComponent<ToggleGroup>();
        ToggleGroup categories = Add<ToggleGroup>("Categories", build.transform);
        categories.allowSwitchOff = buildings.allowSwitchOff = true;
        ExtendedToggle[] toggles = Children<ExtendedToggle>(categories.transform, 3);
        foreach (ExtendedToggle toggle in toggles)
        {
            toggle.group = categories;
            toggle.onValueChanged.AddPersistentListener(on => build.OnCategoryChange(toggle));
        }

        Set(build, "categoryToggles", toggles);
        Set(build, "categoriesToggleGroup", categories);
        Set(build, "buildingsToggleGroup", buildings);
        Set(build, "selectedCategoryHolder", Add<RectTransform>("SelectedCategory", build.transform, false).gameObject);
        Set(build, "demolishButton", Add<BuildingButton>("Demolish", build.transform, true, BuildingButton));
        Set(build, "duplicateButton", Add<BuildingButton>("Duplicate", build.transform, true, BuildingButton));
        Set(build, "buildingButtonPrefab", Prefab<BuildingButton>(BuildingButton));
        return build;
    }

    // A building's preview (of a build button, and of a technology's item): each list's item template in its block.
    private static PreviewPanelUI PreviewPanel(Transform parent)
    {
        PreviewPanelUI preview = Add<PreviewPanelUI>("PreviewPanel", parent);
        foreach (string list in new[] { "terrain", "requires", "requiresNeighbor", "production", "storage", "progress", "effect", "consumption" })
        {
            Transform block = Add<RectTransform>(list + "GO", preview.transform).transform;
            if (list != "terrain")
            {
                Set(preview, list + "GO", block.gameObject);
            }

            Set(preview, list + "UI", Item<ViewPoolItemUI>(list, block, 2, 1));
        }

        return preview;
    }

    private static void BuildingButton(BuildingButton button)
    {
        ExtendedToggle toggle = Add<ExtendedToggle>("buildingToggle", button.transform);
        toggle.onValueChanged.AddPersistentListener(button.OnToggleSelect);
        Set(button, "buildingToggle", toggle);
        Set(button, "buildingDI", Add<DoubleImageUI>("buildingDI", button.transform));
        Set(button, "captionText", Add<TextMeshProUGUI>("captionText", button.transform));
        Set(button, "displayCaption", true);
    }

    // The control block (on/off, half power, state) beside the consumption list, and the production and storage lists.
    private static void BuildingControls(SelectionPanelUI panel)
    {
        Transform block = Add<RectTransform>("ControlAndConsumption", panel.transform).transform;
        Transform control = Add<RectTransform>("Control", block).transform;
        Transform consumption = Add<RectTransform>("Consumption", block).transform;
        Set(panel, "controlAndConsumptionGO", block.gameObject);
        Set(panel, "controlGO", control.gameObject);
        Set(panel, "consumptionGO", consumption.gameObject);
        Set(panel, "controlTurnOn", Add<ExtendedToggle>("controlTurnOn", control));
        Set(panel, "controlHalfMode", Add<ExtendedToggle>("controlHalfMode", control));
        Set(panel, "buildingStateText", Add<TextMeshProUGUI>("buildingStateText", control));
        Set(panel, "consumptionUI", Item<ViewPoolItemUI>("Consumes", consumption, 0, 1));
        foreach (string list in new[] { "production", "storage" })
        {
            Transform holder = Add<RectTransform>(list, panel.transform).transform;
            Set(panel, list + "Block", holder.gameObject);
            Set(panel, list + "Holder", holder);
        }

        Set(panel, "productionPrefab", Item<ViewPoolItemUI>("Produces", panel.transform, 1, 1));
    }

    // The modules block: its toggle opens the list; a module's toggle shows its cost and the install/uninstall toggle.
    private static void BuildingModules(SelectionPanelUI panel)
    {
        Transform block = Add<RectTransform>("Modules", panel.transform).transform;
        ExtendedToggle open = Add<ExtendedToggle>("moduleToggle", block);
        open.onValueChanged.AddPersistentListener(panel.OnModulesPanelToggle);
        Transform full = Add<RectTransform>("ModulesFull", block, false).transform;
        Transform controls = Add<RectTransform>("Controls", full, false).transform;
        Transform price = Add<RectTransform>("Price", controls).transform;
        Set(panel, "moduleGO", block.gameObject);
        Set(panel, "moduleToggle", open);
        Set(panel, "moduleFullGO", full.gameObject);
        ToggleGroup list = Add<ToggleGroup>("ModulesList", full);
        ViewPoolToggleUI item = Item<ViewPoolToggleUI>("Module", list.transform, 2, 1);
        ExtendedToggle toggle = Add<ExtendedToggle>("toggle", item.transform);
        toggle.onValueChanged.AddPersistentListener(item.OnToggle);
        Set(item, "toggle", toggle);
        Set(panel, "modulesToggleGroup", list);
        Set(panel, "modulesUI", item);
        Set(panel, "controls", controls.gameObject);
        Set(panel, "modulesDescription", Add<TextMeshProUGUI>("modulesDescription", full));
        Set(panel, "modulesAction", Add<ExtendedToggle>("modulesAction", controls));
        Set(panel, "modulesActionText", Add<TextMeshProUGUI>("modulesActionText", controls));
        Set(panel, "priceHolder", price.gameObject);
        Set(panel, "modulesCost", Add<TextMeshProUGUI>("modulesCost", price));
        Set(panel, "moduleConsHolder", controls);
        Set(panel, "moduleConsPrefab", Item<ViewPoolItemUI>("ModuleConsumes", controls, 1, 1).gameObject);
    }

    // The area block: the move buttons of AreaOffsetControlsUI, in EDirection order.
    private static void AreaOffset(SelectionPanelUI panel)
    {
        Transform area = Add<RectTransform>("Area", panel.transform).transform;
        AreaOffsetControlsUI offset = Add<AreaOffsetControlsUI>("AreaOffsetControls", area);
        ExtendedButton[] buttons = Enumerable.Range(0, 4).Select(i => Add<ExtendedButton>(((EDirection)i).ToString(), offset.transform, true, button => button.onClick.AddPersistentListener(() => offset.OnMove(i)))).ToArray();
        Set(offset, "buttons", buttons);
        Set(panel, "areaGO", area.gameObject);
        Set(panel, "areaOffsetControlsUI", offset);
    }

    // The panel's image, a house's happiness, the item templates of its lists (area effects, discovery marks, level
    // breakdown, penalties) each in its block, the upgrade block's extra level and titles, the anomaly and terraform blocks,
    // and a deposit's amount: one text per level, each in its row.
    private static void PanelLists(SelectionPanelUI panel)
    {
        Set(panel, "mainImage", Add<DoubleImageUI>("mainImage", panel.transform));
        Set(panel, "happinessUI", Item<ViewPoolItemUI>("Happiness", panel.transform, 1, 2));
        Set(panel, "areaEffectUI", Item<ViewPoolItemUI>("AreaEffect", ((GameObject)FieldOf(panel, "areaGO")).transform, 1, 1));
        foreach ((string block, string item, int images, int texts) in new[] { ("infographicGO", "infographicUI", 1, 1), ("ubGO", "ubPrefab", 2, 2), ("errorGO", "errorUI", 1, 0), ("upgradeGO", "upgradeExtraLevel", 3, 3) })
        {
            Transform holder = Add<RectTransform>(block, panel.transform).transform;
            Set(panel, block, holder.gameObject);
            Set(panel, item, Item<ViewPoolItemUI>(item, holder, images, texts));
        }

        Transform upgrade = ((GameObject)FieldOf(panel, "upgradeGO")).transform;
        foreach (string text in new[] { "upgradeTitleBonus", "upgradeBonus", "upgradeTitleProgress" })
        {
            Set(panel, text, Add<TextMeshProUGUI>(text, upgrade));
        }
        // the levels past the first: the panel shows their texts and images by their objects
        ViewPoolItemUI[] levels = Enumerable.Range(0, 3).Select(i => Item<ViewPoolItemUI>("upgradeLevel", upgrade, 3, 3)).ToArray();
        foreach (ViewPoolItemUI level in levels)
        {
            Set(level, "disableGO_Image", true);
            Set(level, "disableGO_Text", true);
        }
        Set(panel, "upgradeLevels", levels);

        // An anomaly's research and a building's terraforming: each block's bar and text in it.
        foreach (string block in new[] { "anomaly", "terraform" })
        {
            Transform holder = Add<RectTransform>(block, panel.transform).transform;
            Set(panel, block + "GO", holder.gameObject);
            Set(panel, block + "Amount", Add<Image>(block + "Amount", holder));
            Set(panel, block + "Text", Add<TextMeshProUGUI>(block + "Text", holder));
        }

        Set(panel, "anomalyTooltip", Add<TooltipArea>("anomalyTooltip", ((GameObject)FieldOf(panel, "anomalyGO")).transform));
        Transform deposit = Add<RectTransform>("Deposit", panel.transform).transform;
        Set(panel, "depositGO", deposit.gameObject);
        Set(panel, "depositTexts", Enumerable.Range(0, 3).Select(i => Add<TextMeshProUGUI>("depositText", Add<RectTransform>($"DepositLevel{i}", deposit).transform)).ToArray());
    }

    // A pool item of the selection panel: its images and texts as children, the texts named after it.
    private static T Item<T>(string name, Transform parent, int images, int texts) where T : ViewPoolItemUI
    {
        T item = Add<T>(name, parent);
        Set(item, "images", Children<Image>(item.transform, images));
        Set(item, "texts", Enumerable.Range(0, texts).Select(i => Add<TextMeshProUGUI>(name, item.transform)).ToArray());
        return item;
    }

    // A building's display (the "BuildDisplay" pool): its frame animation, the sprites its half-power and switched-off states loop.
    private static void StatusSprites(BuildingDisplay display)
    {
        Set(display, "buildingFrameAnimation", display.gameObject.AddComponent<FrameAnimation>());
        Set(display, "halfEnabledSprites", new[] { new Sprite() });
        Set(display, "disabledSprites", new[] { new Sprite() });
    }
}
