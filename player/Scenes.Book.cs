// The book in the "Game" scene (see Scenes.Game.cs): the colony page with its loans and parties (the game screen's
// shortcuts open them), the tech tree with the science panel, the trade page with one column per traded resource,
// the handbook; the pooled items its pages show, and the cargo and shuttle that carry the trade at the turn's end.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static BookUIView Book(Transform parent)
    {
        BookUIView book = Add<BookUIView>("Book", parent, false);
        BookUITab Tab(BookUIPage page, EColonyMechanics mechanics) => Add<BookUITab>(page.name + "Tab", book.transform, true, tab =>
        {
            Set(tab, "page", page);
            Set(tab, "colonyMechanics", mechanics);
        });
        BookUIPage_Colony colony = Add<BookUIPage_Colony>("BookUIPage_Colony", book.transform);
        Set(book, "tabs", new[]
        {
            Tab(colony, EColonyMechanics.Default),
            Tab(TechTree(book.transform), EColonyMechanics.TechTree),
            Tab(Trade(book.transform), EColonyMechanics.TradeBuy),
            Handbook(Tab(Add<TerraformingHelpUI>("TerraformingHelpUI", book.transform), EColonyMechanics.Default)),
        });
        BookUITab[] sideTabs = Colony(colony);
        Set(book, "sideTabs", sideTabs);

        GameScreen screen = parent.GetComponent<GameScreen>();
        for (int i = 0; i < sideTabs.Length; i++)
        {
            int index = i;
            ExtendedButton shortcut = Add<ExtendedButton>(i == 0 ? "loansShortcutButton" : "partyShortcutButton", parent);
            shortcut.onClick.AddPersistentListener(() => book.ToggleSideTabOpen(index));
            Set(screen, shortcut.name, shortcut);
        }

        return book;
    }

    // The colony page's loans and parties tabs (the book's side tabs); their pages hold one inactive item each, copied per loan and party.
    private static BookUITab[] Colony(BookUIPage_Colony colony)
    {
        BookUIPage loans = Add<BookUIPage>("Loans", colony.transform);
        BookUIPage parties = Add<BookUIPage>("Parties", colony.transform);
        Set(colony, "loanItem", Add<BookColonyUI_Loan>("Loan", loans.transform, false));
        Set(colony, "partyItem", Add<BookColonyUI_Party>("Party", parties.transform, false));
        BookUITab Tab(BookUIPage page, EColonyMechanics mechanics) => Add<BookUITab>(page.name + "Tab", colony.transform, true, tab =>
        {
            Set(tab, "page", page);
            Set(tab, "colonyMechanics", mechanics);
        });
        BookUITab[] sideTabs = { Tab(loans, EColonyMechanics.Loans), Tab(parties, EColonyMechanics.Parties) };
        Set(colony, "tabs", sideTabs);
        Set(colony, "toggleGroup", colony.gameObject.AddComponent<ToggleGroup>());
        Set(colony, "timelineBlockPrefab", Prefab<TimelineBlock>(block =>
        {
            TextMeshProUGUI text = Add<TextMeshProUGUI>("text", block.transform);
            Set(block, "text", text);
            Set(block, "link", text.gameObject.AddComponent<TextLinkTooltip>());
        }));
        return sideTabs;
    }

    // The tech tree: a node per technology (its toggle on the node, in one group), the learn button, the science panel.
    private static TechTreePopup TechTree(Transform parent)
    {
        TechTreePopup tree = Add<TechTreePopup>("TechTreePopup", parent);
        ToggleGroup group = tree.gameObject.AddComponent<ToggleGroup>();
        group.allowSwitchOff = true;
        UITechnology[] techs = DataManager.Instance.technologiesInfo.Select(info => Add<UITechnology>(info.id, tree.transform, true, tech =>
        {
            tech.techInfo = info;
            ExtendedToggle toggle = tech.gameObject.AddComponent<ExtendedToggle>();
            toggle.group = group;
            toggle.onValueChanged.AddPersistentListener(tech.Select);
            Set(tech, "toggle", toggle);
            Set(tech, "unlockablePrefab", Prefab<UIBuildingUnlock>(unlock =>
            {
                Set(unlock, "doubleImage", Add<DoubleImageUI>("doubleImage", unlock.transform));
                Set(unlock, "textColors", new[] { Color.white, Color.gray });
            }));
        })).ToArray();
        Set(tree, "uiTechs", techs);
        Set(tree, "moneyUITechnology", techs.First(tech => tech.techInfo.isConvertingToMoney));

        ExtendedButton learn = Add<ExtendedButton>("learnButton", tree.transform);
        learn.onClick.AddPersistentListener(tree.TryStartResearch);
        Set(tree, "learnButton", learn);
        Set(tree, "scienceProductionUI", Add<ScienceProductionUI>("ScienceProduction", tree.transform, true, science =>
        {
            GameObject money = Add<RectTransform>("moneyButtonHolder", science.transform).gameObject;
            Add<ExtendedButton>("moneyButton", money.transform).onClick.AddPersistentListener(science.ToggleConfirmation);
            GameObject confirmation = Add<RectTransform>("confirmationButtonHolder", money.transform).gameObject;
            Set(science, "moneyButtonHolder", money);
            Set(science, "confirmationButtonHolder", confirmation);
            Set(science, "confirmationButton", Add<ExtendedButton>("confirmationButton", confirmation.transform));
        }));
        return tree;
    }

    // The trade page: per traded resource a column with its stock, its buy offers and its sell offers (shown with shuttles).
    private static BookUIPageTrade Trade(Transform parent)
    {
        BookUIPageTrade trade = Add<BookUIPageTrade>("BookUIPageTrade", parent);
        Set(trade, "columns", DataManager.Instance.tradingInfo.Select(info => Add<BookTradeUI_Column>(info.resourceType + "Column", trade.transform, true, column =>
        {
            Set(column, "type", info.resourceType);
            Set(column, "resourceDisplay", ResourceDisplay(info.resourceType, column.transform));
            Set(column, "contentBuy", Add<RectTransform>("Buy", column.transform));
            Set(column, "contentSell", Add<RectTransform>("Sell", Add<RectTransform>("SellHolder", column.transform)));
            Set(column, "factorText", Add<TextMeshProUGUI>("factorText", Add<RectTransform>("Factor", column.transform)));
        })).ToArray());
        Set(trade, "moneyResourceDisplay", ResourceDisplay(EResourceType.Money, trade.transform));
        Set(trade, "tSummarySell", Add<TextMeshProUGUI>("tSummarySell", Add<RectTransform>("SummarySell", trade.transform)));
        return trade;
    }

    private static ResourceDisplayUI ResourceDisplay(EResourceType type, Transform parent) => Add<ResourceDisplayUI>(type + "Display", parent, true, display =>
    {
        Set(display, "resourceType", type);
        Set(display, "resourceText", Add<TextMeshProUGUI>(type.ToString(), display.transform));
    });

    // An offer of the trade page: amount and price, its button, the mood marks, the backs for open, taken and closed.
    private static GameObject BookTradeOffer() => Prefab<BookTradeUI_Offer>(offer =>
    {
        Set(offer, "canvasGroup", offer.gameObject.AddComponent<CanvasGroup>());
        Set(offer, "amountText", Add<TextMeshProUGUI>("amountText", offer.transform));
        Set(offer, "priceText", Add<TextMeshProUGUI>("priceText", offer.transform));
        Set(offer, "button", Add<ExtendedButton>("button", offer.transform));
        Set(offer, "imsMood", Children<Image>(offer.transform, 4));
        Set(offer, "backSprites", new[] { new Sprite(), new Sprite(), new Sprite() });
    });

    // The cargo a bought offer drops on a trade platform; its frames are blank but for the closed box it leaves there.
    private static GameObject FallingCargoPrefab() => Prefab<TransitAnimPI_FallingCargo>(cargo =>
    {
        foreach (string part in new[] { "Parachute", "Cargo" })
        {
            SpriteRenderer renderer = Add<SpriteRenderer>(part, cargo.transform);
            Set(cargo, "sr" + part, renderer);
            Set(cargo, "fa" + part, renderer.gameObject.AddComponent<FrameAnimation>());
        }
        Set(cargo, "spCargoClose", new[] { new Sprite() });
        Set(cargo, "tResourceIcons", Add<TextMeshPro>("tResourceIcons", cargo.transform));
        Set(cargo, "audioSource", cargo.gameObject.AddComponent<AudioSource>());
        Set(cargo, "fallingOffset", new Vector3(0f, 10f, 0f));
        Set(cargo, "fallingTime", 2f);
    });

    // The shuttle that lifts a sold offer off a trade platform with a shuttle; its frames are blank.
    private static GameObject TradeShuttlePrefab() => Prefab<TransitAnimPI_TradeShuttle>(ship =>
    {
        Set(ship, "srShip", ship.gameObject.AddComponent<SpriteRenderer>());
        Set(ship, "faShip", ship.gameObject.AddComponent<FrameAnimation>());
        Set(ship, "audioSource", ship.gameObject.AddComponent<AudioSource>());
        Set(ship, "animInfo", new[] { ScriptableObject.CreateInstance<SpaceShipAnimInfo>() });
        Set(ship, "flyOffset", new Vector3(0f, 10f, 0f));
    });

    // What a technology unlocks, listed under the tree when it is selected.
    private static GameObject TechItemInfo() => Prefab<ViewPoolTechInfoUI>(item =>
    {
        Set(item, "texts", Children<TextMeshProUGUI>(item.transform, 3));
        item.doubleImageUI = Add<DoubleImageUI>("doubleImageUI", item.transform);
    });
}
