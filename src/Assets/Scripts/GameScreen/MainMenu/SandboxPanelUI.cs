/*
 * Starts a new sandbox game in one of eight slots, using the scenario, seed settings and scenario
 * id currently set in the custom map controls.
 */
using UnityEngine;

public class SandboxPanelUI : PanelWithSlotsUI
{
    [SerializeField]
    private CustomMapControls customMapControls;

    public override EGameMode GameMode => EGameMode.Sandbox;

    public override int SlotsCount => 8;


    public override void Init()
    {
        base.Init();
        // Uses the localization manager directly instead of HelperTools.Localize, which the other
        // panels use.
        bAction.buttonText.text = I2.Loc.LocalizationManager.GetTranslation("START");
    }

    protected override void OnSelectSlot(int id, bool free)
    {
        base.OnSelectSlot(id, free);
    }

    protected override void OnActionButton()
    {
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.StartNewGame(customMapControls.ScenarioData, customMapControls.RngSeed, customMapControls.IsRandomSeed, SlotId, EGameMode.Sandbox, customMapControls.ScenarioID));
    }
}
