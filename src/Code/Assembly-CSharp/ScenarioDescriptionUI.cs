/*
 * Fills the scenario detail panel before a game starts and collects the player's choices. Init
 * copies the scenario data, sets the texts and seed field and builds one difficulty toggle per
 * main victory condition. Selecting a toggle records the difficulty and reloads the shown map
 * attributes. GetScenarioDataWithSelectedDifficulty then narrows that copy to the chosen condition
 * and hands it out.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioDescriptionUI : MonoBehaviour {
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private ScenarioItemUI scenarioItem;
	[SerializeField] private TextMeshProUGUI descriptionText;
	[SerializeField] private TMP_InputField seedInputField;
	[SerializeField] private MapAttributesController mapAttributesController;
	[SerializeField] private ExtendedButton startGameButton;
	[SerializeField] private GameObject startGameImage;
	[SerializeField] private ToggleGroup difficultyToggleGroup;
	[SerializeField] private Color[] difficultyStarColors;
	[SerializeField] private PoolList<ViewPoolToggleUI> difficultyList;

	public string ScenarioID => scenarioID;

	private int selectedDifficulty;
	private string scenarioID;

	private ScenarioData scenarioData;

	/// <summary>
	/// An empty seed field means a random seed; RngSeed then calls ScenarioInfo.GetRandomSeed on
	/// each read.
	/// </summary>
	public bool IsRandomSeed => string.IsNullOrEmpty(seedInputField.text);
	public string RngSeed => IsRandomSeed ? ScenarioInfo.GetRandomSeed() : seedInputField.text;

	public EMapAttribute[] MapAttributes => mapAttributesController.Attributes;

	public void Init(ScenarioInfo scenarioInfo, string seed, bool isInteractable) {
		scenarioID = scenarioInfo.id;
		scenarioData = scenarioInfo.dataForCloning.Copy();
		titleText.text = scenarioInfo.MissionName;
		descriptionText.text = scenarioInfo.MissionDescription;
		scenarioItem.Init(scenarioInfo);
		ToggleInteractivity(isInteractable);
		// In interactive mode the seed starts empty and editable, so a random seed is used unless
		// typed; otherwise the given seed is shown read-only.
		seedInputField.text = isInteractable ? "" : seed;

		RefreshDifficulties();

		startGameButton.interactable = true;
		startGameButton.buttonText.text = HelperTools.Localize("START");
		startGameImage.SetActive(value: true);
	}

	private void ToggleInteractivity(bool isInteractable) {
		seedInputField.readOnly = !isInteractable;
	}

	private void RefreshDifficulties() {
		// Condition i is shown as 5 - i stars, so with 3 conditions the list shows 5, 4 and 3
		// stars and the last one (fewest stars) starts selected. Each item is moved to first
		// sibling, so the fewest stars end up on top.
		var totalStars = scenarioData.mainVictoryConditions.Length;
		selectedDifficulty = totalStars - 1;

		difficultyList.Normalize(totalStars);

		// A condition marked locked is enabled only if its stars are at most one above the best
		// stars saved for this scenario; e.g. a best of 3 unlocks the 4-star condition but not the
		// 5-star one.
		var maxStars = PlayerPrefs.GetInt("SCENARIO_STARS_" + scenarioID.ToUpper());
		for (var i = 0; i < totalStars; i++) {
			var stars = 5 - i;
			var viewItem = difficultyList[i];
			viewItem.Init(new ViewPoolItemUI.Detail(string.Empty, new[] { scenarioData.mainVictoryConditions[i].GetDescription(true) }), null, true);
			for (var starIndex = 0; starIndex < 5; starIndex++)
				if (viewItem.TryGetImage(starIndex, out var starImage)) {
					starImage.enabled = true;
					// Stars below the condition's count use color index 1, the rest index 0.
					starImage.color = difficultyStarColors[stars > starIndex ? 1 : 0];
				}

			viewItem.InitToggle(new ViewPoolToggleUI.DetailToggle(i, difficultyToggleGroup, OnSelectDifficulty),
				i == totalStars - 1, !scenarioData.mainVictoryConditions[i].isLockedDifficulty || stars - maxStars <= 1);
			viewItem.transform.SetAsFirstSibling();
		}
	}

	private void OnSelectDifficulty(int index, bool on) {
		if (!on)
			return;

		selectedDifficulty = index;
		// Map attributes come from the chosen condition when it overrides them, else from the
		// scenario.
		if (scenarioData.mainVictoryConditions[selectedDifficulty].overrideMapAttributes)
			mapAttributesController.Init(scenarioData.mainVictoryConditions[selectedDifficulty].mapAttributes, 48);
		else
			mapAttributesController.Init(scenarioData.mapAttributes, 48);
	}

	public ScenarioData GetScenarioDataWithSelectedDifficulty() {
		// The toggle index is turned back into a star count, so index 1 gives 4 stars. The
		// condition array is then cut to the single chosen condition, and an overriding condition
		// with null attributes leaves the map with none.
		scenarioData.selectedDifficultyStars = 5 - selectedDifficulty;
		scenarioData.mainVictoryConditions = new[] { scenarioData.mainVictoryConditions[selectedDifficulty] };
		if (scenarioData.mainVictoryConditions[0].overrideMapAttributes) {
			if (scenarioData.mainVictoryConditions[0].mapAttributes == null)
				scenarioData.mapAttributes=Array.Empty<EMapAttribute>();
			else
				scenarioData.mapAttributes = scenarioData.mainVictoryConditions[0].mapAttributes;
		}

		return scenarioData;
	}
}
