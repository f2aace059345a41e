// Terraforming in the "Game" scene (see Scenes.Game.cs): the terraform button and panel, with the receiving slot and the
// two storage slots behind tabs, each slot with its patterns and its save and recycle toggles; the transit view with its
// terraform store page; the animations of a terraform delivered to a trade platform.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static TerraformingControllerUI Terraforming(GameScreen screen)
    {
        TerraformingControllerUI controller = Add<TerraformingControllerUI>("TerraformingController", screen.transform);
        ExtendedButton button = Add<ExtendedButton>("TerraformButton", controller.transform);
        button.onClick.AddPersistentListener(controller.ToggleTerraformDisplay);
        Set(controller, "buttonIconImage", Add<Image>("Icon", button.transform));
        Set(controller, "fillImage", Add<Image>("Fill", button.transform));
        Set(controller, "buttonSpringScaleAnimation", button.gameObject.AddComponent<SpringScaleAnimation>());
        Set(controller, "frameAnimation", Add<FrameAnimation>("Glow", button.transform));
        Set(controller, "fillColors", new[] { Color.white, Color.green });
        Set(controller, "terraformIconSprites", new[] { new Sprite() });
        Set(controller, "chestSprites", new[] { new Sprite(), new Sprite() });

        screen.transitView = TransitView(screen.transform);
        ExtendedButton store = Add<ExtendedButton>("StoreButton", controller.transform);
        store.onClick.AddPersistentListener(screen.transitView.Toggle);
        Set(controller, "toggleStore", store);

        // The tabs show one slot at a time, or none. A click that closes a tab (none left open) is told to TabsManager.OnClick
        // first, as the scene's pointer event on the tab told it: closing the slot's tab confirms its erase.
        Transform content = Add<RectTransform>("Content", controller.transform);
        Set(controller, "terraformingContent", content.gameObject);
        TabsManager tabs = Add<TabsManager>("Tabs", content);
        ToggleGroup tabGroup = tabs.gameObject.AddComponent<ToggleGroup>();
        tabGroup.allowSwitchOff = true;
        ExtendedToggle[] tabToggles = Children<ExtendedToggle>(tabs.transform, 3);
        for (int i = 0; i < tabToggles.Length; i++)
        {
            int index = i;
            tabToggles[i].group = tabGroup;
            tabToggles[i].onValueChanged.AddPersistentListener(on =>
            {
                if (!tabToggles.Any(tab => tab.isOn))
                {
                    tabs.OnClick(index);
                }

                tabs.OnTabChange(index);
            });
        }

        TerraformingSlotUI[] slots = Enumerable.Range(0, 3).Select(i => Slot(controller, content, i)).ToArray();
        Set(tabs, "tabToggles", tabToggles);
        Set(tabs, "appearanceAnimations", tabToggles.Select(tab => tab.gameObject.AddComponent<AppearanceAnimation>()).ToArray());
        Set(tabs, "content", slots.Select(slot => slot.gameObject).ToArray());
        Set(controller, "tabsManager", tabs);
        Set(controller, "terraformingSlots", slots);
        return controller;
    }

    // A slot: its patterns in one group, its "free slot" caption, and its toggles: the receiving slot's saves its patterns
    // to a storage slot, a storage slot's erases them; the recycle toggle erases them for terra tech.
    private static TerraformingSlotUI Slot(TerraformingControllerUI controller, Transform parent, int index)
    {
        TerraformingSlotUI slot = Add<TerraformingSlotUI>($"TerraformingSlot{index}", parent);
        Set(slot, "isMainSlot", index == 0);
        Set(slot, "stashSprites", new[] { new Sprite(), new Sprite() });
        Set(slot, "patternDisplayPrefab", Prefab<PatternDisplayUI>(display => Pattern(display, true)));
        ToggleGroup patterns = slot.gameObject.AddComponent<ToggleGroup>();
        patterns.allowSwitchOff = true;
        slot.patternsToggleGroup = patterns;
        Set(slot, "patternsHolder", Add<RectTransform>("Patterns", slot.transform));
        Set(slot, "appearanceAnimation", slot.gameObject.AddComponent<AppearanceAnimation>());
        Set(slot, "slotText", Caption(slot.transform, "FREE_SLOT"));
        Set(slot, "iconImage", Add<Image>("Icon", slot.transform));
        Set(slot, "deleteImage", Add<Image>("Delete", slot.transform));
        FrameAnimation arrow = Add<FrameAnimation>("Arrow", slot.transform);
        Set(slot, "arrowAnimation", arrow);
        Set(slot, "jumpAnimation", arrow.gameObject.AddComponent<JumpingAnimation>());

        ExtendedToggle eraseSave = Add<ExtendedToggle>("eraseSaveButton", slot.transform);
        eraseSave.onValueChanged.AddPersistentListener(index == 0 ? controller.OnSaveSelect : controller.OnEraseSelect);
        Set(slot, "eraseSaveButton", eraseSave);
        if (index == 0)
        {
            // the receiving slot's skip toggle, one choice with its patterns: they are left for terra tech and the turn can end
            ExtendedToggle skip = Add<ExtendedToggle>("SkipToggle", slot.transform);
            skip.group = patterns;
            skip.onValueChanged.AddPersistentListener(controller.OnSkipSelect);
        }

        ExtendedToggle recycle = Add<ExtendedToggle>("eraseRecycleButton", slot.transform);
        recycle.onValueChanged.AddPersistentListener(controller.OnEraseSelect);
        Set(slot, "eraseRecycleButton", recycle);
        Set(slot, "eraseTerraTechText", Add<TextMeshProUGUI>("eraseTerraTechText", recycle.transform));
        return slot;
    }

    // A pattern's grid: up to 3x3 tiles, each showing its terraform's icon; a slot's pattern is picked with its toggle.
    private static void Pattern(PatternDisplayUI display, bool selectable)
    {
        if (selectable)
        {
            ExtendedToggle toggle = Add<ExtendedToggle>("toggle", display.transform);
            toggle.onValueChanged.AddPersistentListener(display.OnToggleSelect);
            Set(display, "toggle", toggle);
        }

        GridLayoutGroup grid = Add<GridLayoutGroup>("Grid", display.transform);
        grid.cellSize = new Vector2(32f, 32f);
        Set(display, "gridLayout", grid);
        Set(display, "tilesUIPool", Enumerable.Range(0, 9).Select(i => Add<TerraformTileUI>($"Tile{i}", grid.transform, true, tile =>
        {
            Set(tile, "backgroundImage", tile.gameObject.AddComponent<Image>());
            Set(tile, "iconImage", Add<Image>("Icon", tile.transform));
            Set(tile, "mainColor", Color.gray);
            Set(tile, "oddColor", Color.white);
        })).ToArray());
    }

    // The transit view: its terraform store page lists the offers in a scroll made from one offer template.
    private static TransitUIView TransitView(Transform parent)
    {
        TransitUIView view = Add<TransitUIView>("TransitView", parent);
        TransitUIPageTerraform page = Add<TransitUIPageTerraform>("PageTerraform", view.transform);
        Set(view, "pageTerraform", page);
        Set(view, "testIFTurn", Add<TMP_InputField>("testIFTurn", Add<RectTransform>("Test", view.transform)));
        Set(page, "rtFilters", Add<RectTransform>("Filters", page.transform));
        ToggleGroup filters = page.gameObject.AddComponent<ToggleGroup>();
        filters.allowSwitchOff = true;
        Set(page, "filterGroup", filters);
        Set(page, "filterAll", Add<ViewPoolToggleUI>("FilterAll", page.transform, true, filter =>
        {
            ExtendedToggle toggle = Add<ExtendedToggle>("toggle", filter.transform);
            toggle.onValueChanged.AddPersistentListener(filter.OnToggle);
            Set(filter, "toggle", toggle);
            Set(filter, "images", new[] { Add<Image>("Icon", filter.transform) });
        }));

        ScrollRect scroll = Add<ScrollRect>("Scroll", page.transform);
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(300f, 600f);
        VerticalLayoutGroup grid = Add<VerticalLayoutGroup>("Offers", scroll.transform);
        ReworkedTerraformOffer offer = Add<ReworkedTerraformOffer>("Offer", grid.transform, true, item =>
        {
            Set(item, "extendedButton", Add<ExtendedButton>("Button", item.transform));
            Set(item, "backgroundSprites", new[] { new Sprite(), new Sprite(), new Sprite() });
            Set(item, "priceText", Add<TextMeshProUGUI>("priceText", item.transform));
            Set(item, "terraformingPattern", Add<PatternDisplayUI>("Pattern", item.transform, true, display => Pattern(display, false)));
        });
        var offers = new PoolScrollVertical<ReworkedTerraformOffer>();
        var items = new PoolList<ReworkedTerraformOffer>();
        Set(items, "prefab", offer);
        Set(offers, "scroll", scroll);
        Set(offers, "grid", grid);
        Set(offers, "itemsList", items);
        Set(page, "poolScroll", offers);
        Set(page, "rtContent", grid.transform);
        return view;
    }

    // A terraformed tile's fall and its smoke: each with its own renderers and frames (blank).
    private static GameObject TerraformAnimPrefab() => Prefab<TerraformAnimPI>(anim =>
    {
        foreach (string part in new[] { "main", "back" })
        {
            SpriteRenderer renderer = Add<SpriteRenderer>(part, anim.transform);
            Set(anim, part + "SR", renderer);
            Set(anim, part + "FA", renderer.gameObject.AddComponent<FrameAnimation>());
        }
    });

    private static GameObject TileFXPrefab() => Prefab<TileFXAnimPI>(fx =>
    {
        Set(fx, "sprite", fx.gameObject.AddComponent<SpriteRenderer>());
        Set(fx, "frameAnim", fx.gameObject.AddComponent<FrameAnimation>());
    });

    // The terraform a trade platform receives: a ship that flies in and lands; its frames are blank.
    private static GameObject FallingTerraformPrefab() => Prefab<TransitAnimPI_Terraform>(ship =>
    {
        Set(ship, "srShip", ship.gameObject.AddComponent<SpriteRenderer>());
        Set(ship, "faShip", ship.gameObject.AddComponent<FrameAnimation>());
        Set(ship, "animInfo", new[] { ScriptableObject.CreateInstance<SpaceShipAnimInfo>() });
        Set(ship, "flyOffset", new Vector3(0f, 10f, 0f));
    });
}
