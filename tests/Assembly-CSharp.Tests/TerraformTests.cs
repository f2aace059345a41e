using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class TerraformTests
{
    private readonly ITestOutputHelper output;
    public TerraformTests(ITestOutputHelper output) { this.output = output; }

    void Dump(string what)
    {
        var c = GameInputHandler.Instance.terraformControllerUi;
        var pd = GameManager.Instance.PlayData;
        output.WriteLine($"== {what}: TT {pd.GetResourceValue(EResourceType.TerraTech)} money {pd.GetResourceValue(EResourceType.Money)}");
        foreach (var s in new[] { c.MainSlot }.Concat(c.GetStorageSlots()))
            output.WriteLine($"  slot active {s.gameObject.activeInHierarchy} " + (s.SlotData == null ? "null" : string.Join(" | ", s.SlotData.Select(p => string.Join("/", p.Rows.Select(r => string.Join(",", r.columns.Select(e => (int)e))))))));
        output.WriteLine("  " + string.Join("\n  ", Program.Texts().Where(t => !t.StartsWith("turnsNumber") && !t.StartsWith("Goal") && !t.StartsWith("objective"))));
    }

    void Next()
    {
        Play.Run("click NextTurnControlsUI.nextTurnButton", "frames 5");
        if (Object.FindObjectOfType<MigrationPopup>() != null) Play.Run("click ViewPoolButtonUI#1.button");
        Play.Run("frames 600");
    }

    [Fact]
    public void ScratchStore()
    {
        var sw = new System.IO.StringWriter(); System.Console.SetOut(sw);
        FreePlay.Start("RED SANDS");
        PlayData pd = GameManager.Instance.PlayData;
        BuildingInfo info = DataManager.Instance.GetBuildingInfo(EBuildingType.TradePlatform);
        Play.Run($"click BuildControllerUI.categoryToggles[{(int)info.categoryType}]");
        BuildingButton button = Object.FindObjectsOfType<BuildingButton>().Single(b => b.BuildingInfo == info);
        ((UnityEngine.UI.Toggle)typeof(BuildingButton).GetField("buildingToggle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(button)).Click();
        Play.Run("tile 4 5", "frames 5");
        ((UnityEngine.UI.Toggle)typeof(BuildingButton).GetField("buildingToggle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(button)).Click();
        output.WriteLine($"platforms {pd.Transit_DepotsTotal(false)} money {pd.GetResourceValue(EResourceType.Money)} metal {pd.GetResourceValue(EResourceType.Metal)}");
        for (int i = 0; i < 5; i++)
        {
            Play.Run("click NextTurnControlsUI.nextTurnButton", "frames 5");
            if (Object.FindObjectOfType<MigrationPopup>() != null) Play.Run($"click MigrationPopup.buttonUIs[{(i == 0 ? 2 : 0)}]");
            Play.Run("frames 600");
            if (!GameInputHandler.Instance.terraformControllerUi.MainSlot.IsEmpty) Play.Run("call TerraformingControllerUI.OnSkipSelect true");
            output.WriteLine(string.Join(" ; ", Program.Texts().Where(t => t.StartsWith("next") || t.StartsWith("t") || t.StartsWith("title"))));
            output.WriteLine($"turn {pd.header.turnNumber} pop {pd.RealPopulation} depots {pd.Transit_DepotsFree(false)}");
        }
        Play.Run("click TerraformingControllerUI.toggleStore");
        output.WriteLine($"offers {Transit.TerraformOpenOffers.Count}");
        Dump("store");
        Play.Run("click ReworkedTerraformOffer.extendedButton");
        Dump("bought");
        Next();
        Dump("next");
        output.WriteLine(sw.ToString());
    }

    [Fact]
    public void Scratch()
    {
        var sw = new System.IO.StringWriter(); System.Console.SetOut(sw);
        FreePlay.Start("RED SANDS");
        var c0 = GameInputHandler.Instance.terraformControllerUi;
        output.WriteLine($"start: stash {c0.MainSlot.StashMechanicsAvailable} {c0.GetStorageSlots()[0].StashMechanicsAvailable} save {GameManager.Instance.PlayData.IsColonyMechanicsActive(EColonyMechanics.TerraformSave)} free {c0.FreeSlots}");
        Play.Run("click NextTurnControlsUI.nextTurnButton", "click ViewPoolButtonUI#1.button", "frames 600");
        Dump("turn 2");
        var pd0 = GameManager.Instance.PlayData;
        output.WriteLine($"save {pd0.IsColonyMechanicsActive(EColonyMechanics.TerraformSave)} rec {pd0.IsColonyMechanicsActive(EColonyMechanics.Recycling)} stash {GameInputHandler.Instance.terraformControllerUi.MainSlot.StashMechanicsAvailable}");
        Play.Run("click TerraformingSlotUI#1.eraseSaveButton", "call TabsManager.SetTab 1 true");
        Dump("saved");
        Play.Run("call TabsManager.SetTab 1 true");
        Dump("tab1");
        Play.Run("click TerraformingSlotUI#1.eraseRecycleButton", "call TabsManager.OnClick 1", "call TabsManager.SetTab 1 false");
        Dump("erased");
        Next();
        Dump("turn 3");
        Next();
        Dump("turn 4");
        Play.Run("call TerraformingControllerUI.OnSkipSelect true");
        Dump("skip");
        Next();
        Dump("turn 5");
        output.WriteLine(sw.ToString());
    }
}
