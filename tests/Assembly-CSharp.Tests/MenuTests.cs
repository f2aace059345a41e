/*
 * Tests the main menu and its panels: settings that take effect and persist through a reboot,
 * credits with outgoing links and quit, email subscription against a local HTTP listener, and skin
 * codes. Widget fetches a widget from a named field of the first live MonoBehaviour with a
 * matching type name, and Log swaps Console.Error for a string writer to capture what an action
 * prints. Tests that change global state restore it in finally blocks or right after their
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // What the user sees or types in a widget held in a field of the active object of that type.
    public static T Widget<T>(string path)
    {
        // The path reads "TypeName.field": parts[0] must equal the runtime type name exactly, and
        // parts[1] names a public or non-public instance field. First throws when no live object
        // has that type, and a missing field fails on GetValue.
        string[] parts = path.Split('.');
        object owner = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().First(b => b.GetType().Name == parts[0]);
        return (T)owner.GetType().GetField(parts[1], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public static string Log(Action action)
    {
        TextWriter error = Console.Error;
        StringWriter log = new StringWriter();
        // The old writer goes back in finally, so a throwing action does not leave error output
        // redirected.
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    [Fact]
    public void SettingsTakeEffectAndSurviveARestart()
    {
        string path = Play.Boot();
        try
        {
            // Five toggles are clicked, and then the dropdowns and sliders are set directly by
            // value.
            Play.Run("click MainMenuScreen.bSettings", "click SettingsUI.toggleLines", "click SettingsUI.toggleVSync", "click SettingsUI.moveCameraOnScreenEdgesToggle", "click SettingsUI.pixelPerfectToggle", "click SettingsUI.toggleFullscreen");
            Widget<TMP_Dropdown>("SettingsUI.dropdownLanguages").value = 1;
            Widget<TMP_Dropdown>("SettingsUI.dropdownGuiScale").value = 0;
            Widget<TMP_Dropdown>("SettingsUI.dropdownResolutions").value = 0;
            Widget<Slider>("SettingsUI.musicSlider").value = 10;
            Widget<Slider>("SettingsUI.masterSlider").value = 0;
            Play.Run("call SettingsUI.ToggleDebug true");

            Assert.True(Config.showTilesEdges && Config.moveCameraOnScreenEdges && !Config.pixelPerfectCamera && GameManager.debugMode);
            // vsync and fullscreen read back as off, and resolution index 0 gives a width of 1280.
            Assert.Equal((0, false, 1280), (QualitySettings.vSyncCount, Screen.fullScreen, Screen.width));
            // GUI scale index 0 gives a reference height of 972.
            Assert.Equal(972f, UnityEngine.Object.FindObjectOfType<CanvasScaler>().referenceResolution.y);
            AudioMixer mixer = Widget<AudioMixer>("SettingsUI.master");
            // Music at 10 reads back near -6.02 and master at 0 reads back as -100 in the mixer.
            Assert.True(mixer.GetFloat("MusicVolume", out float music) && Math.Abs(music + 6.02f) < 0.01f);
            Assert.True(mixer.GetFloat("MasterVolume", out float master) && master == -100f);
            Assert.Contains("Caption: 设置", Program.Texts());

            // The language is reset in memory before the reboot, so finding the caption still in
            // the chosen language afterwards shows that it was read back from the stored
            // preferences.
            I2.Loc.LocalizationManager.CurrentLanguageCode = "en";
            Program.Boot(path);
            Play.Run("click MainMenuScreen.bSettings");
            Assert.Contains("Caption: 设置", Program.Texts());
            Assert.True(Widget<Toggle>("SettingsUI.toggleLines").isOn && Config.showTilesEdges && !Config.pixelPerfectCamera && GameManager.debugMode);
            Assert.Equal((10f, 0, 1280), (Widget<Slider>("SettingsUI.musicSlider").value, QualitySettings.vSyncCount, Screen.width));
            // The stored language is "zh" and the stored GUI scale is 0.
            Assert.Equal(("zh", 0), (PlayerPrefs.GetString("SETTING_LANGUAGE"), PlayerPrefs.GetInt("SETTING_GUI_SCALE")));
        }
        finally
        {
            // Language, debug mode and the screen are set back so that later tests do not inherit
            // them.
            Play.Run("call SettingsUI.SetLanguage en", "call SettingsUI.ToggleDebug false");
            Screen.SetResolution(1920, 1080, true);
        }
    }

    [Fact]
    public void CreditsLinksAndQuit()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bCredits", "frames 70");
        // After 70 frames two texts read Caption: Credits and the back button is still inactive;
        // after 600 more it can be clicked, leaving one caption.
        Assert.Equal(2, Program.Texts().Count(t => t == "Caption: Credits"));
        Assert.False(Widget<ExtendedButton>("CreditsScreenUI.backButton").gameObject.activeSelf);
        Play.Run("frames 600", "click CreditsScreenUI.backButton");
        Assert.Single(Program.Texts(), t => t == "Caption: Credits");

        TMP_Text links = UnityEngine.Object.FindObjectOfType<LinkOpener>().GetComponent<TMP_Text>();
        // A pointer click 100 units right of the link text's position; the log shows a second link
        // opened by it.
        PointerEventData click = new PointerEventData(EventSystem.current) { position = new Vector2(links.transform.position.x + 100f, links.transform.position.y) };
        // The store page, link and social calls print lines to standard error, which Log captures.
        string log = Log(() =>
        {
            Play.Run("call MainMenuScreen.OpenSteamPage", "call MainMenuScreen.OpenUrl https://example.com", "call SocialMediaManager.ShowTwitter");
            links.GetComponent<LinkOpener>().OnPointerClick(click);
            Play.Run("click MainMenuScreen.bQuit");
        });
        Assert.Contains("Steam: open store overlay", log);
        Assert.Contains("OpenURL: https://example.com", log);
        Assert.Contains("OpenURL: https://twitter.com/examplestudio", log);
        Assert.Contains("OpenURL: https://www.facebook.com/examplestudio", log);
        Assert.True(Application.quitRequested);
        // quitRequested is cleared so the flag does not carry into other tests.
        Application.quitRequested = false;
    }

    [Fact]
    public async Task EmailSubscriptionRefusesAnInvalidAddressAndPostsAValidOne()
    {
        Play.Boot();
        InputField input = Widget<InputField>("EmailSubscription.inputField");
        input.text = "not an address";
        Play.Run("call EmailSubscription.Subscribe");
        Assert.Contains("captionText: Invalid email", Program.Texts());
        // Subscribe is called again before the valid address is typed, and again after each
        // caption in the loop below.
        Play.Run("call EmailSubscription.Subscribe");

        using HttpListener listener = new HttpListener();
        // A listener bound to port 0 gets a free port from the system; it is stopped at once so
        // HttpListener can bind that port.
        System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // RedirectHost sends web requests to the local listener, and the old value is put back in
        // finally.
        string redirect = UnityWebRequest.RedirectHost;
        UnityWebRequest.RedirectHost = $"http://127.0.0.1:{port}";
        try
        {
            input.text = "colonist@example.com";
            // The first pass answers 500 and expects the status line as the caption; the second
            // answers 200 and expects the thanks text.
            foreach ((int status, string caption) in new[] { (500, "captionText: HTTP/1.1 500 Internal Server Error"), (200, "captionText: Done. Thank you!") })
            {
                // Each pass serves one request on a pool thread and returns its method, path and
                // body for the check below.
                Task<string> served = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = status;
                    context.Response.Close();
                    return context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body;
                });
                Play.Run("call EmailSubscription.Subscribe");
                // Polls up to 500 times, 10 ms apart with one frame each, so about five seconds,
                // until the caption shows.
                for (int i = 0; i < 500 && !Program.Texts().Contains(caption); i++)
                {
                    await Task.Delay(10);
                    Play.Run("frames 1");
                }
                Assert.Contains(caption, Program.Texts());
                // The request must be a POST with the address as JSON; the empty segment between
                // groups and subscribers is part of the expected path.
                Assert.Equal("POST /api/v2/groups//subscribers {\"email\":\"colonist@example.com\"}", await served);
                Play.Run("call EmailSubscription.Subscribe");
            }
        }
        finally
        {
            UnityWebRequest.RedirectHost = redirect;
        }
    }

    [Fact]
    public void SkinCodesAreCheckedKeptAndRemoved()
    {
        Play.Boot();
        // CodeInfo is a private nested type, so a one-element array of it is built by reflection
        // with its code and description set.
        Type codeInfo = typeof(SkinsUI).GetNestedType("CodeInfo", BindingFlags.NonPublic);
        Array codes = Array.CreateInstance(codeInfo, 1);
        object code = Activator.CreateInstance(codeInfo);
        codeInfo.GetField("code").SetValue(code, "MARS1");
        codeInfo.GetField("description").SetValue(code, "Red domes");
        codes.SetValue(code, 0);
        Play.Run("click MainMenuScreen.bSettings");
        // The array replaces the private codes field of the SkinsUI that settings created, found
        // even while inactive.
        typeof(SkinsUI).GetField("codes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(UnityEngine.Object.FindObjectOfType<SkinsUI>(true), codes);
        // The building's override needs MARS1, and separate default and override skins let GetSkin
        // show which one is chosen.
        BuildingInfo building = ScriptableObject.CreateInstance<BuildingInfo>();
        building.hasSkinOverride = true;
        building.overrideCode = "MARS1";
        building.defaultSkin = ScriptableObject.CreateInstance<BuildingSkinInfo>();
        building.overrideSkin = ScriptableObject.CreateInstance<BuildingSkinInfo>();

        Play.Run("call SkinsUI.Toggle");
        Widget<TMP_InputField>("SkinsUI.inputField").text = "VENUS9";
        // An unknown code shows the error, and a listed code adds a row with its description.
        Play.Run("call SkinsUI.TryAddCode");
        Assert.Contains("errorText: Wrong code", Program.Texts());
        Widget<TMP_InputField>("SkinsUI.inputField").text = "MARS1";
        Play.Run("call SkinsUI.TryAddCode");
        Assert.Contains("TextMeshProUGUI1: Red domes", Program.Texts());
        // Pressing the row's button removes the code; it is then added again and the panel closed.
        UnityEngine.Object.FindObjectOfType<SkinsUI>().GetComponentInChildren<ViewPoolButtonUI>().Button.Press();
        Play.Run("frames 1");
        Assert.DoesNotContain("TextMeshProUGUI1: Red domes", Program.Texts());
        Widget<TMP_InputField>("SkinsUI.inputField").text = "MARS1";
        Play.Run("call SkinsUI.TryAddCode", "call SkinsUI.Toggle");

        // The stored SKIN_CODES string holds MARS1 alone, and the building now returns its
        // override skin.
        Assert.Equal("MARS1", PlayerPrefs.GetString("SKIN_CODES"));
        Assert.Same(building.overrideSkin, building.GetSkin());
    }
}
