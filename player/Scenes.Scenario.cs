// The main menu's scenario panel (see Scenes.Menu.cs): the free-play scenarios, and the picked one's description
// with its difficulty stars; its start button (the panel's action) loads the "Game" scene.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static ScenarioPanelUI ScenarioPanel(Transform parent)
    {
        ScenarioPanelUI panel = Add<ScenarioPanelUI>("Scenario", parent, false);
        Set(panel, "scenarioItemPrefab", Prefab<ScenarioItemUI>());

        // The description's widgets sit on its panel; the component itself stays on a hidden holder, as the code hides it.
        Transform page = Add<RectTransform>("Description", panel.transform, false);
        ScenarioDescriptionUI description = Add<ScenarioDescriptionUI>("ScenarioDescription", panel.transform);
        Set(description, "titleText", Add<TextMeshProUGUI>("titleText", page));
        Set(description, "descriptionText", Add<TextMeshProUGUI>("descriptionText", page));
        Set(description, "seedInputField", Add<TMP_InputField>("seedInputField", page));
        ExtendedButton start = Add<ExtendedButton>("startGameButton", page, true, button => button.buttonText = Add<TextMeshProUGUI>("Caption", button.transform));
        Set(description, "startGameButton", start);
        Set(panel, "bAction", start);

        // One toggle per main victory condition, five star images each; the template is the list's first item.
        ToggleGroup difficulties = Add<ToggleGroup>("Difficulties", page);
        ViewPoolToggleUI template = Add<ViewPoolToggleUI>("Difficulty", difficulties.transform, true, item =>
        {
            ExtendedToggle toggle = Add<ExtendedToggle>("toggle", item.transform);
            toggle.onValueChanged.AddPersistentListener(item.OnToggle);
            Set(item, "toggle", toggle);
            Set(item, "texts", new[] { Add<TextMeshProUGUI>("Condition", item.transform) });
            Set(item, "images", Children<Image>(item.transform, 5));
        });
        PoolList<ViewPoolToggleUI> list = new PoolList<ViewPoolToggleUI>();
        Set(list, "prefab", template);
        Set(description, "difficultyList", list);
        Set(description, "difficultyToggleGroup", difficulties);
        Set(description, "difficultyStarColors", new[] { Color.gray, Color.yellow });

        Set(description, "mapAttributesController", MapAttributes(page));
        Set(panel, "scenarioDescriptionUI", description);
        Set(panel, "scenarioDescriptionPanel", page.gameObject);
        return panel;
    }

    // The map attributes: one item each, its button turns the attribute on or off.
    private static MapAttributesController MapAttributes(Transform parent)
    {
        return Add<MapAttributesController>("MapAttributes", parent, true, controller => Set(controller, "modifierPrefab", Prefab<MapAttributeUI>(item =>
        {
            item.gameObject.AddComponent<LayoutElement>();
            TooltipArea tooltip = item.gameObject.AddComponent<TooltipArea>();
            tooltip.tooltipType = TooltipArea.ETooltipType.None;
            Set(item, "tooltipArea", tooltip);
            Set(item, "button", Add<ExtendedButton>("button", item.transform, true, button => button.onClick.AddPersistentListener(item.Toggle)));
        })));
    }
}
