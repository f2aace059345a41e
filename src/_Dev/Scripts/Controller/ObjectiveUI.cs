/*
 * Shows the current main victory condition of a scenario as a text line and a fill bar for overall
 * progress. Show(PlayData) first calls Show(ScenarioData, int), which sets goalValue and the text.
 * It then reads the game value that matches the condition type and passes it to UpdateProgressBar.
 * goalValue is state shared between these calls, so the bar is only right after Show(ScenarioData,
 * int) has run for the same condition.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class ObjectiveUI : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI objectiveText = null;
	[SerializeField] Image fillImage = null;
	[SerializeField] GameObject fullObjectiveGO = null;

	/// <summary>
	/// Target of the condition last passed to Show(ScenarioData, int); UpdateProgressBar divides
	/// the current value by it.
	/// </summary>
	private int goalValue;

	public void ToggleObjectiveDisplay()
    {
		fullObjectiveGO.SetActive(!fullObjectiveGO.activeSelf);
    }

	public void Hide()
    {
		gameObject.SetActive(false);
    }

	/// <summary>
	/// Fill is completed weight over total weight, where each condition weighs its weight if
	/// customWeight is set and 1 otherwise. Example: weights 2, 1, 1 give a total of 4; at index 1
	/// with 5 of 10 done, 2 + 0.5 = 2.5, so the fill is 0.625.
	/// </summary>
	void UpdateProgressBar(int currentValue, PlayData playData)
    {
		if(fillImage == null)
        {
			return;
        }

		// Compute objective weights
		float totalWeight = 0;
		foreach (ScenarioData.VictoryCondition cond in playData.scenarioData.mainVictoryConditions)
		{
			totalWeight += cond.customWeight? cond.weight : 1;
		}

		// Compute current achieved weights
		float currentWeight = 0;

		// All objective
		for (int i = 0; i < playData.ProgressionCurrentObjectiveIndex; i++)
        {
			if(i >= playData.scenarioData.mainVictoryConditions.Length)
            {
				break;
            }
			currentWeight += playData.scenarioData.mainVictoryConditions[i].customWeight ? playData.scenarioData.mainVictoryConditions[i].weight : 1;
        }

		// Current objective progress
		float currentObjectiveProgress = 0;
		if(goalValue > 0)
        {
			currentObjectiveProgress = (float)currentValue / goalValue;
		}

		// The fraction is scaled only by a custom weight; an unweighted condition or an
		// out-of-range index adds the raw fraction.
		if(currentObjectiveProgress >0 && playData.ProgressionCurrentObjectiveIndex < playData.scenarioData.mainVictoryConditions.Length && playData.scenarioData.mainVictoryConditions[playData.ProgressionCurrentObjectiveIndex].customWeight)
        {
			currentWeight += currentObjectiveProgress * playData.scenarioData.mainVictoryConditions[playData.ProgressionCurrentObjectiveIndex].weight;
		}
		else
        {
			currentWeight += currentObjectiveProgress;
		}

		// Final compute
		fillImage.fillAmount = currentWeight / totalWeight;
    }

	public void Show(PlayData playData)
    {
		if (playData.ProgressionCurrentObjectiveIndex < 0)
		{
			Hide();
			return;
		}

		Show(playData.scenarioData, playData.ProgressionCurrentObjectiveIndex);

		int currentValue = 0;

		// Past the last condition all objectives are done, so the value is set to the goal to give
		// a full fraction.
		if (playData.ProgressionCurrentObjectiveIndex >= playData.scenarioData.mainVictoryConditions.Length)
		{
			currentValue = goalValue;
		}
		else
		{
			ScenarioData.VictoryCondition cond = playData.scenarioData.mainVictoryConditions[playData.ProgressionCurrentObjectiveIndex];
			switch (cond.VictoryType)
			{
				case ScenarioData.VictoryCondition.EVictoryType.Resource:
					currentValue = playData.GetResourceValue(cond.resourceType);
					break;
				case ScenarioData.VictoryCondition.EVictoryType.Building:
					currentValue = playData.GetBuildingsNum(cond.buildingTypeGoal, true, true, true, true);
					break;
				case ScenarioData.VictoryCondition.EVictoryType.Modules:
					currentValue = playData.GetModulesNum(cond.modulesTypeGoal);
					break;
				case ScenarioData.VictoryCondition.EVictoryType.Depth:
					currentValue = GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth();
					break;
				case ScenarioData.VictoryCondition.EVictoryType.Population:
					currentValue = playData.RealPopulation;
					break;
				case ScenarioData.VictoryCondition.EVictoryType.TutorialComplete:
					currentValue = playData.CompletedTutorialSections;
					break;
				case ScenarioData.VictoryCondition.EVictoryType.TerraformWithBuilding:
					currentValue = HelperTools.GetByValue1(playData.progressionTerraformsWithBuilding, cond.terraformBuildingType);
					break;
				case ScenarioData.VictoryCondition.EVictoryType.OrganizeParty:
					currentValue = playData.progressionOrganisedParties.Sum(set => set.value2);
					break;
				default:
					break;
			}
		}

		UpdateProgressBar(currentValue, playData);
	}

	public void Show(ScenarioData scenarioData, int conditionIndex = 0)
    {
		if(conditionIndex < 0)
        {
			return;
        }

		// Clamping happens before the fallback below: a null or empty list gives Max(0, Min(index,
		// -1)) = 0, which becomes valid once the single victoryCondition is put in.
		conditionIndex = Mathf.Max(0, Mathf.Min(conditionIndex, (scenarioData.mainVictoryConditions?.Length ?? 0) - 1));

		if (scenarioData.mainVictoryConditions == null || scenarioData.mainVictoryConditions.Length == 0)
        {
			// Writes the fallback into scenarioData itself, so later callers see a one-element
			// list.
			scenarioData.mainVictoryConditions = new ScenarioData.VictoryCondition[] { scenarioData.victoryCondition };
		}

		ScenarioData.VictoryCondition victoryCondition = scenarioData.mainVictoryConditions[conditionIndex];

		if (victoryCondition.VictoryType == ScenarioData.VictoryCondition.EVictoryType.TutorialComplete)
        {
			goalValue = scenarioData.TutorialGoalValue;
		}
		else
        {
			goalValue = victoryCondition.GoalValue;
		}

		// The text covers all victory conditions, not just the current one; Campaign_1 is used
		// when no campaign data is set.
		objectiveText.text = scenarioData.GetFullVictoryConditionsText(GameManager.CampaignData?.type ?? ECampaign.Campaign_1);
		gameObject.SetActive(true);
	}
}
