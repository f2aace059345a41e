// The end of the turn in the "Game" scene (see Scenes.Game.cs): the next-turn button in its content panel, the
// migration and colony level-up popups, the animations of the resources and of the migration shuttle, the pool of the
// anomalies' dialog items, the dust storm's prefabs.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    private static void Turn(GameManager manager, GameScreen screen)
    {
        // The panel's CanvasGroup turns the button off while a turn is being played.
        ContentPanelUI panel = Add<ContentPanelUI>("NextTurnPanel", screen.transform, true, p =>
        {
            Set(p, "id", EContentPanelUI.NextTurn);
            p.gameObject.AddComponent<CanvasGroup>();
        });
        NextTurnControlsUI controls = Add<NextTurnControlsUI>("NextTurnControls", panel.transform);
        ExtendedButton nextTurn = Add<ExtendedButton>("nextTurnButton", controls.transform);
        nextTurn.onClick.AddPersistentListener(screen.NextTurn);
        Set(controls, "nextTurnButton", nextTurn);
        Set(controls, "errorSprites", new Sprite[5]);
        GameInputHandler input = screen.gameInputHandler;
        input.nextTurnControls = controls;
        Set(input, "contentPanels", ((ContentPanelUI[])FieldOf(input, "contentPanels") ?? new ContentPanelUI[0]).Append(panel).ToArray());

        // Migration: take none, half, all, or more (with the HR manager); the cancel button closes it.
        MigrationPopup migration = Add<MigrationPopup>("MigrationPopup", screen.transform);
        Set(migration, "buttonUIs", Enumerable.Range(0, 4).Select(i => PopupButton($"Migration{i}", migration.transform, 1, 0)).ToArray());
        Set(manager, "migrationPopup", migration);

        // Level-up: the rewards cloned from a template, a specialist to pick (a second one after a scientist), then OK.
        ColonyLevelUpPopup levelUp = Add<ColonyLevelUpPopup>("ColonyLevelUpPopup", screen.transform);
        Transform reward = Add<RectTransform>("Reward", levelUp.transform);
        Set(levelUp, "goReward", reward.gameObject);
        Set(levelUp, "itemForClone", PopupItem<ViewPoolItemUI>("RewardItem", Add<RectTransform>("Rewards", reward), 1, 0));
        for (int i = 0; i < 2; i++)
        {
            Set(levelUp, $"itemSpecialist{i}", PopupItem<ViewPoolItemUI>($"Specialist{i}", reward, 2, 1));
            Set(levelUp, $"itemSpecialist{i}PlusButton", Add<ExtendedButton>($"Specialist{i}Plus", reward));
        }
        Set(levelUp, "buttonClose", PopupButton("Close", reward, 1, 0));
        Transform specialists = Add<RectTransform>("Specialists", levelUp.transform, false);
        Set(levelUp, "specialistsGO", specialists.gameObject);
        Set(levelUp, "specialistsButtons", Enumerable.Range(0, 3).Select(i => PopupButton($"Specialist{i}", specialists, 2, 1)).ToArray());
        Set(manager, "colonyLevelUpPopup", levelUp);

        // The items of the anomalies' dialog (the victory dialog is laid out in Scenes.Campaign.cs).
        Set(Add<PoolRegister>("ModalDialogViewPool", screen.transform), "pools", new[] { Pool("ModalDialogView", Prefab<ModalDialogViewItem>()) });

        screen.animationController = ResourceAnimations(screen);

        Set(manager, "stormTilePrefab", Prefab<StormTile>(tile =>
        {
            foreach (string field in new[] { "shadowRenderer", "dustRenderer", "fxRenderer" })
            {
                Set(tile, field, Add<SpriteRenderer>(field, tile.transform));
            }
            Set(tile, "dustAnimation", tile.gameObject.AddComponent<FrameAnimation>());
            Set(tile, "fxAnimation", Add<FrameAnimation>("fxAnimation", tile.transform));
            Set(tile, "audioPlayer", tile.gameObject.AddComponent<AudioSource>());
            SoundInfo storm = ScriptableObject.CreateInstance<SoundInfo>();
            Set(storm, "clips", new[] { new AudioClip { length = 4f } });
            Set(tile, "dustStormSound", storm);
            Set(tile, "shadowSprites", new Sprite[6]);
            Set(tile, "dustStormSprites", new Sprite[4]);
            Set(tile, "boltFxSprites", new[] { new SpriteArray { sprites = new Sprite[4] } });
        }));
        Set(manager, "hurricanePrefab", Prefab<HurricaneController>(hurricane =>
        {
            Set(hurricane, "spriteRenderer", hurricane.gameObject.AddComponent<SpriteRenderer>());
            Set(hurricane, "fullAlphaValue", 1f);
            Set(hurricane, "transparentAlphaValue", 0.3f);
        }));
    }

    // Income and losses fly to, or fall from, the resource bar's display of each resource (the bar itself for those it does not show).
    private static AnimationsController ResourceAnimations(GameScreen screen)
    {
        AnimationsController animations = Add<AnimationsController>("Animations", screen.transform);
        Set(animations, "animationsHolder", animations.transform);
        Set(animations, "resourceIconPrefab", Prefab<ResourceAnimation>(icon =>
        {
            Set(icon, "scaleAnimation", icon.gameObject.AddComponent<AppearanceAnimation>());
            Set(icon, "spriteImage", icon.gameObject.AddComponent<Image>());
        }));
        ColonyInfoControllerUI bar = (ColonyInfoControllerUI)FieldOf(screen, "resourcePanelUI");
        ResourceDisplayUI[] displays = (ResourceDisplayUI[])FieldOf(bar, "resourcesDisplay");
        Transform[] targets = System.Enum.GetValues(typeof(EResourceType)).Cast<EResourceType>()
            .Select(type => displays.FirstOrDefault(d => (EResourceType)FieldOf(d, "resourceType") == type)?.transform ?? bar.transform).ToArray();
        Set(animations, "resourceDestinations", targets);
        Set(animations, "resourceScaleAnimations", targets.Select(t => t == bar.transform ? null : t.gameObject.AddComponent<SpringScaleAnimation>()).ToArray());
        Set(animations, "resourceDecayingAnimations", targets.Select(t => Add<DecayAnimation>("Decay", t, true, decay => decay.gameObject.AddComponent<Image>().sprite = new Sprite())).ToArray());
        return animations;
    }

    // The shuttle that brings colonists to a trade platform; its frames are blank.
    private static GameObject MigrationShuttlePrefab() => Prefab<TransitAnimPI_Migration>(ship =>
    {
        Set(ship, "srShip", ship.gameObject.AddComponent<SpriteRenderer>());
        Set(ship, "faShip", ship.gameObject.AddComponent<FrameAnimation>());
        Set(ship, "audioSource", ship.gameObject.AddComponent<AudioSource>());
        Set(ship, "animInfo", new[] { ScriptableObject.CreateInstance<SpaceShipAnimInfo>() });
        Set(ship, "flyOffset", new Vector3(0f, 10f, 0f));
    });

    private static T PopupItem<T>(string name, Transform parent, int texts, int images) where T : ViewPoolItemUI
    {
        return Add<T>(name, parent, true, item =>
        {
            Set(item, "texts", Children<TextMeshProUGUI>(item.transform, texts));
            Set(item, "images", Children<Image>(item.transform, images));
        });
    }

    private static ViewPoolButtonUI PopupButton(string name, Transform parent, int texts, int images)
    {
        ViewPoolButtonUI item = PopupItem<ViewPoolButtonUI>(name, parent, texts, images);
        Set(item, "button", Add<ExtendedButton>("button", item.transform));
        return item;
    }
}
