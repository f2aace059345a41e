/*
 * Starts a new scenario game. Init loads the custom-play scenarios and creates one tile per
 * scenario under the main panel. Because the base class shows that panel only for a free slot,
 * scenarios can be picked only after choosing a free slot. Picking a tile fills the description
 * panel, hides the tile list and shows the start button; arrows step through scenarios with
 * wraparound. Starting clears any campaign and launches with the difficulty, seed and id chosen in
 * the description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioPanelUI : PanelWithSlotsUI
{
    [SerializeField]
    private ToggleGroup scenariosToggleGroup;
    
    [SerializeField]
    private ScenarioDescriptionUI scenarioDescriptionUI;

    [SerializeField]
    private GameObject scenarioDescriptionPanel;

    [SerializeField]
    private GameObject scenarioItemPrefab;

    private List<ScenarioInfo> scenarios;

    private int currentScenarioId;

    public override EGameMode GameMode => EGameMode.Scenario;

    public override int SlotsCount => 4;

    public override void Init()
    {
        base.Init();

        scenarioDescriptionUI.gameObject.SetActive(false);

        scenarios = DataManager.Instance.GetScenarios(ScenarioInfo.EPlayType.Custom);
        List<ScenarioItemUI> tilesUI = new List<ScenarioItemUI>();
        // The pool is given the prefab, parent and scenario count, and the loop indexes the tiles
        // up to that count; each tile reports its index back to the select and deselect handlers.
        HelperTools.NormalizePool(ref tilesUI, scenarioItemPrefab, mainPanel.transform, scenarios.Count);
        for (int i = 0; i < scenarios.Count; i++)
        {
            tilesUI[i].Init(i, scenariosToggleGroup, OnSelectScenario, OnDeselectScenario, scenarios[i]);
        }
    }

    public override void Show(bool show)
    {
        base.Show(show);
        // The description is hidden on every show or hide, so reopening the panel starts from the
        // list.
        scenarioDescriptionPanel.SetActive(false);
    }

    protected override void RefreshPanel(bool freeSlot) { }

    public void ShowNextScenario(bool isNext)
    {
        // Adding the count before the modulo keeps the index non-negative: with 5 scenarios, going
        // back from 0 gives 0 + (-1 + 5) = 4, and 4 % 5 = 4; going forward from 4 gives 4 + 6 =
        // 10, and 10 % 5 = 0.
        currentScenarioId += (isNext ? 1 : -1) + scenarios.Count;
        currentScenarioId %= scenarios.Count;
        OnSelectScenario(currentScenarioId);
    }

    protected void OnSelectScenario(int id)
    {
        currentScenarioId = id;
        // Scenarios with a random seed pass an empty seed and the random flag, so no fixed seed is
        // shown.
        scenarioDescriptionUI.Init(scenarios[id], scenarios[id].randomSeed ? "" : scenarios[id].GetSeed(), scenarios[id].randomSeed);
        scenarioDescriptionPanel.SetActive(true);
        scenariosToggleGroup.gameObject.SetActive(false);
        bAction.gameObject.SetActive(true);
    }

    protected void OnDeselectScenario(int id)
    {
        scenarioDescriptionPanel.gameObject.SetActive(false);
        bAction.gameObject.SetActive(false);
    }

    protected override void OnSelectSlot(int id, bool free)
    {
        base.OnSelectSlot(id, free);

        // A new slot choice clears any chosen scenario, so START reappears only after a scenario
        // is picked again.
        scenariosToggleGroup.SetAllTogglesOff(true);
        bAction.gameObject.SetActive(false);
        scenarioDescriptionPanel.gameObject.SetActive(false);
    }

    protected override void OnActionButton()
    {
        GameManager.CampaignData = null;
        GameLoader.Instance.LoadGameFromMenu(() => GameManager.Instance.StartNewGame(scenarioDescriptionUI.GetScenarioDataWithSelectedDifficulty(), scenarioDescriptionUI.RngSeed, scenarioDescriptionUI.IsRandomSeed, SlotId, EGameMode.Scenario, scenarioDescriptionUI.ScenarioID));
    }
}
