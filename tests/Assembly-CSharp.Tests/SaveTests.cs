using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SaveTests
{
    private readonly ITestOutputHelper output;
    public SaveTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Explore()
    {
        Play.Boot();
        Play.Run("click MainMenuScreen.bScenario", "click SlotItemUI#1.toggle", "click SlotsPanelUI.startNew", "click ScenarioItemUI.toggle", "click ViewPoolToggleUI#4.toggle", "click ScenarioPanelUI.bAction", "frames 30", "key Space", "frames 300");
        Play.Run("key Escape", "call EscapeMenuUI.Quit", "frames 100");
        var menu = UnityEngine.Object.FindObjectOfType<MainMenuScreen>();
        var b = MenuTests.Widget<ExtendedToggle>("MainMenuScreen.bContinue");
        output.WriteLine($"active {b.gameObject.activeInHierarchy} {b.buttonText?.text} {b.buttonText?.enabled} {b.buttonText?.gameObject.activeInHierarchy}");
        var t = MenuTests.Widget<TMPro.TextMeshProUGUI>("MainMenuScreen.tLastSave");
        output.WriteLine($"last {t.gameObject.name} {t.text} {t.gameObject.activeInHierarchy}");
        var esc = UnityEngine.Object.FindObjectsOfType<EscapeMenuUI>(true);
        output.WriteLine($"esc {esc.Length}");
        foreach (var e in esc) { string path = ""; for (Transform tr = e.transform; tr != null; tr = tr.parent) path = tr.name + "/" + path; output.WriteLine(path); }
        { string path = ""; for (Transform tr = b.buttonText.transform; tr != null; tr = tr.parent) path = tr.name + "/" + path; output.WriteLine(path); }
        foreach (var x in Program.Texts()) output.WriteLine(x);
    }
}
