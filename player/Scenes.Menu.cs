// The main menu scene ("ReworkedMainMenu"), as the player lays it out (see Scenes.cs).
using I2.Loc;
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    private static void MainMenu()
    {
        ScreenLoader loader = Add<ScreenLoader>("ScreenLoader");
        MainMenuScreen menu = Add<MainMenuScreen>("MainMenuScreen", loader.transform);
        Set(loader, "screens", new UIScreen[] { menu });
        foreach ((string field, string term) in new[] { ("bContinue", "CONTINUE"), ("bCampaign", "CAMPAIGN"), ("bScenario", "SCENARIO"), ("bSettings", "SETTINGS"), ("bCredits", "CREDITS"), ("bQuit", "QUIT") })
        {
            ExtendedToggle toggle = Add<ExtendedToggle>(field, menu.transform);
            toggle.buttonText = Add<TextMeshProUGUI>("Caption", toggle.transform, true, text => text.gameObject.AddComponent<Localize>().SetTerm(term));
            Set(menu, field, toggle);
        }

        Add<GameManager>("PreviewGameManager", null, true, gm =>
        {
            Set(gm, "isLevelPreview", true);
            gm.shaderController = Add<ShaderController>("ShaderController", gm.transform, true, shader => Set(shader, "fogTextures", new Texture[] { new Texture2D(1, 1) }));
        });
    }
}
