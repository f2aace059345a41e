/*
 * A debug panel whose public methods are called from its buttons and read their settings straight
 * from its serialized sliders, dropdowns and input fields. F12 shows or hides it, but only while
 * GameManager.debugMode is set. The terraform methods each build three patterns and pass them as
 * one array to terraformControllerUI.IncomingTerraform. The resource, tech and policy methods
 * write into GameManager.Instance.PlayData and then refresh the affected views. Awake publishes
 * the component as the static Instance and hides the panel, so the trade debug fields stay
 * readable through Instance while the panel is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestingPopup : MonoBehaviour
{
	[SerializeField]
	private GameObject popupHolder;
	[SerializeField]
	private TMP_InputField[] inputFields;
	[SerializeField]
	private TMP_Dropdown[] customTerraformationDropdowns;

	[SerializeField]
	private TerraformingControllerUI terraformControllerUI;
	[SerializeField]
	private BuildControllerUI buildController;

	// Terraform
	[SerializeField]
	private Slider minPatternSize;
    [SerializeField]
    private Slider patternSize;
    [SerializeField]
    private TMP_Dropdown mainTypeDropdown;
    [SerializeField]
    private Slider mainTypeSlider;
    [SerializeField]
    private TMP_Dropdown secondaryTypeDropdown;
    [SerializeField]
    private Slider secondaryTypeSlider;
    [SerializeField]
    private Slider conditionsNumSlider;
    [SerializeField]
    private Slider conditionsUniqueSlider;
    
    // Trade debug info
    [Header("Trade debug")]
    [SerializeField]
    private Toggle tradeDebug;
    [SerializeField]
    private TMP_InputField tradePopulation;
    [SerializeField]
    private TMP_InputField tradeTurn;
    
    /// <summary>
    /// Assigned in Awake, so if several of these exist, the last one to wake replaces the earlier
    /// ones.
    /// </summary>
    public static TestingPopup Instance { get; private set; }

    private void Update()
    {
	    // The whole toggle is skipped when debugMode is false, so the panel cannot be opened in
	    // normal play.
	    if (GameManager.debugMode && Input.GetKeyDown(KeyCode.F12))
		    popupHolder.SetActive(!popupHolder.activeSelf);
    }

    private void Awake()
	{
		Instance = this;

		// Starts hidden whatever its active state in the scene.
		popupHolder.SetActive(false);
	}

	public void GenerateTerraform()
	{
		List<TerraformPattern> terraforms = new List<TerraformPattern>();
		// All three patterns come from the same control values, and the int casts truncate slider
		// floats, so 3.7 becomes 3.
		for (int i = 0; i < 3; i++)
		{
			// Index 0 of the secondary dropdown means no secondary type (null). Any other index is
			// cast directly to ETerraformType, so the dropdown's option order has to match the
			// enum.
			terraforms.Add(TerraformPattern.Generate(
    new Vector2Int((int)minPatternSize.value, (int)patternSize.value), // <Min-Max> Size range
    (int)mainTypeSlider.value,  // Main Terraformation
    (ETerraformType)mainTypeDropdown.value, // Main Terraformation
    secondaryTypeDropdown.value == 0 ? null : new []{ (ETerraformType)secondaryTypeDropdown.value }, // Secondary Terraformation
    (int)secondaryTypeSlider.value, // Secondary Terraformation
    false,
    (int)conditionsNumSlider.value, // NumOfConditions
    (int)conditionsUniqueSlider.value   // NumOfUniqueTypes
    ));
		}

		terraformControllerUI.IncomingTerraform(terraforms.ToArray());
	}

	public void AddSuperquark(int amount)
	{
		// Quarks are credited only when the animation callback fires, using the amount n it
		// reports, and the sound plays at that same moment.
		GameManager.Instance.AnimationController.SpawnResourceAnimation(base.transform.position, EResourceType.Quarks, amount, delegate(int n)
		{
			GameManager.Instance.PlayData.AddResource(EResourceType.Quarks, n, false);
			SoundPlayer.Instance.PlaySound(EUISoundType.GotResource);
		});
	}

	/// <summary>
	/// resourceType is both the enum value and the index into inputFields and resources. int.Parse
	/// throws on blank or non-numeric text, so an empty field ends the method before UpdateData
	/// runs.
	/// </summary>
	public void AddResource(int resourceType)
	{
		EResourceType resourceType2 = (EResourceType)resourceType;
		if (resourceType2 == EResourceType.Workers)
		{
			GameManager.Instance.PlayData.AddPopulation(int.Parse(inputFields[resourceType].text), null);
		}
		else if (resourceType2 == EResourceType.Science)
		{
			// Science reads field 5 and TerraTech reads field 6, rather than indexing by
			// resourceType as the other branches do.
			GameManager.Instance.PlayData.sciencePoints += int.Parse(inputFields[5].text);
		}
		else if (resourceType2 == EResourceType.TerraTech)
		{
			GameManager.Instance.PlayData.AddResource(EResourceType.TerraTech, int.Parse(inputFields[6].text), true);
		}
		else
		{
			// Writes the resources entry directly instead of going through AddResource.
			GameManager.Instance.PlayData.resources[resourceType].value += int.Parse(inputFields[resourceType].text);
		}
		UIManager.Instance.UpdateData();
	}

	public void SpawnTerraform()
	{
		List<TerraformPattern> terraforms = new List<TerraformPattern>();
		// At category index 3, the first two draws are limited to Mountain and then Explosion, one
		// type each, and the third is unrestricted. For any other index, all three draws use only
		// the option. Each draw receives the list built so far.
		if (customTerraformationDropdowns[0].value == 3)
		{
			List<ETerraformType> types = new List<ETerraformType>
			{
				ETerraformType.Mountain,
				ETerraformType.Explosion
			};
			for (int j = 0; j < 3; j++)
			{
				if (types.Count > 0)
				{
					terraforms.Add(DataManager.Instance.GetRandomTerraformingPattern(new TerraformOption((ETerraformingCategory)customTerraformationDropdowns[0].value, (EComplexity)customTerraformationDropdowns[1].value, (EValue)customTerraformationDropdowns[2].value), terraforms, new List<ETerraformType> { types[0] }));
					// Removing the front type makes the next pass use the following one; after two
					// passes the list is empty and the else branch runs.
					types.RemoveAt(0);
				}
				else
				{
					terraforms.Add(DataManager.Instance.GetRandomTerraformingPattern(new TerraformOption((ETerraformingCategory)customTerraformationDropdowns[0].value, (EComplexity)customTerraformationDropdowns[1].value, (EValue)customTerraformationDropdowns[2].value), terraforms));
				}
			}
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				terraforms.Add(DataManager.Instance.GetRandomTerraformingPattern(new TerraformOption((ETerraformingCategory)customTerraformationDropdowns[0].value, (EComplexity)customTerraformationDropdowns[1].value, (EValue)customTerraformationDropdowns[2].value), terraforms));
			}
		}
		terraformControllerUI.IncomingTerraform(terraforms.ToArray());
	}

	public void SpawnRandomTerraform()
	{
		List<TerraformPattern> terraforms = new List<TerraformPattern>();
		for (int i = 0; i < 3; i++)
		{
			// No option is given, so each of the three picks is unrestricted.
			terraforms.Add(DataManager.Instance.GetRandomTerraformingPattern());
		}
		terraformControllerUI.IncomingTerraform(terraforms.ToArray());
	}

	public void ToggleDustStorm()
	{
		if (GameManager.Instance.CurrentLevel.IsDustStorm)
		{
			GameManager.Instance.CurrentLevel.DisableDustStorm();
			return;
		}
		// Random.Range with int bounds excludes the maximum, so the first argument lies in 0–99.
		// The event is stored in levelData before it is displayed, which makes it part of the play
		// data.
		DustStormEvent dustStormEvent = new DustStormEvent(UnityEngine.Random.Range(0, 100), GameManager.Instance.PlayData.header.turnNumber, GameManager.Instance.PlayData);
		GameManager.Instance.PlayData.levelData.dustStormEvent = dustStormEvent;
		GameManager.Instance.CurrentLevel.DisplayDustStorm(dustStormEvent);
	}

	public void ToggleWinter()
	{
		if (GameManager.Instance.CurrentLevel.WinterIsActive)
		{
			GameManager.Instance.CurrentLevel.WinterHide();
		}
		else
		{
			GameManager.Instance.CurrentLevel.WinterShow();
		}
	}

	public void UnlockAllTech()
	{
		foreach (TechInfo technologiesInfo in DataManager.Instance.technologiesInfo)
		{
			// Skips techs that convert to money, techs unavailable in the scenario and techs
			// already researched, so running this again adds nothing twice.
			if (!technologiesInfo.isConvertingToMoney && GameManager.Instance.PlayData.scenarioData.IsTechnologyAvailable(technologiesInfo) && !GameManager.Instance.PlayData.researchedTech.Contains(technologiesInfo.id))
			{
				GameManager.Instance.PlayData.researchedTech.Add(technologiesInfo.id);
				GameManager.Instance.OnResearchComplete(technologiesInfo, forceLearn: true);
			}
		}
		// The build controller is refreshed once, after every tech has been added.
		buildController.Refresh(false);
	}

	public void UnlockAllPolicies()
	{
		// Returns silently when there is no GameManager or PlayData.
		var playData = GameManager.Instance?.PlayData;
		if (playData == null)
			return;
		var policiesToApply = new HashSet<ColonyInfo.Specialist>();
		var colony = playData.scenarioData.colonyInfo;
		// The bound is inclusive, so a MaxColonyLevel of 3 applies rewards for levels 0 to 3, four
		// levels in all.
		for (var i = 0;i<=colony.MaxColonyLevel;++i) 
		{
			var list = colony.GetSpecialists(i).ToList();
			playData.ColonyRewardApply(playData.scenarioData,colony.GetLevelInfo(i),list);
			// The HashSet merges specialists listed on several levels, so OnSelectSpecialists
			// receives each of them once.
			policiesToApply.UnionWith(list);
		}
		GameManager.Instance?.OnSelectSpecialists(policiesToApply.ToList());
		GameInputHandler.Instance.RefreshMechanicsViews();
		playData.UpdateData();
	}

	public void DiscoverLayer()
	{
		// Reveals only the layer at the depth currently selected.
		GameManager.Instance.CurrentLevel.DiscoverFullLayer(GameManager.Instance.CurrentLevel.SelectedDepth);
	}

	public bool HasGeneratedInfoTrade()
	{
		return tradeDebug.isOn;
	}

	public void GetGeneratedInfoTrade(out TradingScenarioData.GeneratorTrade generator, out int generatorPopulation, out int generatorTurn)
	{
		// Blank or non-numeric text falls back to a population of 0 and a turn of 1. The generator
		// is then picked from that population alone.
		generatorPopulation = int.TryParse(tradePopulation.text, out var population) ? population : 0;
		generatorTurn = int.TryParse(tradeTurn.text, out var turn) ? turn : 1;
		
		generator = GameManager.Instance.PlayData.scenarioData.tradingScenario.GetRelevantGeneratorTrade(generatorPopulation);
	}

	public void GetGeneratedInfoTerraform(out TradingScenarioData.GeneratorTerraform generator, out int generatorPopulation, out int generatorTurn)
	{
		// Parses the same two trade input fields as GetGeneratedInfoTrade; only the kind of
		// generator returned differs.
		generatorPopulation = int.TryParse(tradePopulation.text, out var population) ? population : 0;
		generatorTurn = int.TryParse(tradeTurn.text, out var turn) ? turn : 1;
		
		generator = GameManager.Instance.PlayData.scenarioData.tradingScenario.GetRelevantGeneratorTerraform(generatorPopulation);
	}
}
