/*
 * Builds rich-text tooltip content for one UI element from game state and shows or hides it
 * through UIManager's shared Tooltip. ShowTooltip calls UpdateText with the serialized tooltipType
 * and the current PlayData, which writes the result into displayText, then hands that text to
 * Tooltip.Show. UpdateText picks a layout by tooltip type: None and Delegate use the hotkey,
 * stored message, localization key or callback; resource types get a header, description and
 * per-building income rows; Happiness, Turns, Migration, LocalHappiness and Population have their
 * own layouts. The Init overloads, SetMessage and AddSpecialHolder store state that later
 * ShowTooltip calls read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using UnityEngine;

public class TooltipArea : MonoBehaviour
{
	/// <summary>
	/// Localized label followed by the key name in yellow quotes; used by the None-with-hotkey and
	/// BuildingCategory layouts.
	/// </summary>
	private const string TOOLTIP_FORMAT = "{0} <color=yellow>'{1}'</color>";

	/// <summary>
	/// A resource breakdown with more than this many buildings (11 or more) is grouped into one row
	/// per identical building with a count; at 10 or fewer every building gets its own row.
	/// </summary>
	public const int MAX_NONCOMBINED_ITEMS = 10;

	/// <summary>
	/// Passed to both Show and Hide, so HideTooltip targets the tooltip this area opened.
	/// </summary>
	[SerializeField]
	private string tooltipId = "";

	[SerializeField]
	private Vector2 tooltipPivot = new Vector2(0.5f, 0.5f);

	[SerializeField]
	private Transform tooltipHolder;

	/// <summary>
	/// Chooses the UpdateText layout; the default, Delegate, takes its text from onGetMessage, so
	/// Init(Func&lt;string&gt;) must be called for it to show anything beyond the hotkey line.
	/// </summary>
	[SerializeField]
	public ETooltipType tooltipType = ETooltipType.Delegate;

	/// <summary>
	/// Read only for BuildingCategory, to build the CATEGORY_ localization key.
	/// </summary>
	[SerializeField]
	private EBuildingCategoryType categoryType;

	/// <summary>
	/// Serves as the hotkey label when a hotkey is set, and as the full translated text in None
	/// mode when there is neither hotkey nor message.
	/// </summary>
	[SerializeField]
	public string localizationKey;

	/// <summary>
	/// Set by SetMessage; in None mode it wins over localizationKey but loses to a hotkey.
	/// </summary>
	private string tooltipMessage;

	/// <summary>
	/// KeyCode.None means no hotkey, which switches None and Delegate to their non-hotkey text.
	/// </summary>
	[SerializeField]
	private KeyCode hotkeyKeyCode;

	[SerializeField]
	private bool resetScale;

	private Transform specialHolder;

	/// <summary>
	/// Set only by Init(Building) and read only by the LocalHappiness layout, which dereferences
	/// it.
	/// </summary>
	private Building building;

	/// <summary>
	/// Output of UpdateText; in None mode it is left unchanged when no hotkey, message or key is
	/// set, so earlier text stays.
	/// </summary>
	private string displayText;

	private Func<string> onGetMessage;

	public enum ETooltipType
	{
		Delegate = -1,
		None = 0,
		Metal = 1,
		Food = 2,
		Energy = 3,
		Water = 4,
		Workers = 5,
		Houses = 6,
		Happiness = 7,
		Turns = 8,
		Population = 9,
		ProductionBonus = 10,
		HappinessBonus = 11,
		LocalHappiness = 12,
		UniqueTerrainBonus = 13,
		Science = 14,
		Research = 15,
		TerraTech = 16,
		UpgradeProgress = 17,
		Money = 18,
		Spices = 19,
		UpgradeBonus = 20,
		Glass = 21,
		Electronics = 22,
		Migration = 23,
		BuildingCategory = 24,
		Quarks = 25
	}

	/// <summary>
	/// Rebuilds the text on every show so values reflect current state; PlayData is null without a
	/// GameManager, which only the None, Delegate and BuildingCategory layouts tolerate.
	/// </summary>
	public void ShowTooltip()
	{
		UpdateText(tooltipType, GameManager.Instance?.PlayData);
		UIManager.Instance.Tooltip.Show(tooltipId, tooltipHolder, tooltipPivot, displayText, displayBackground: true, specialHolder, resetScale, UIManager.Instance.UiScale);
	}

	/// <summary>
	/// The parameter shadows the field, so a caller can render a type other than the serialized
	/// one; the result goes to displayText instead of being returned.
	/// </summary>
	public void UpdateText(ETooltipType tooltipType, PlayData playData)
	{
		// Prints an enlarged sprite and then value plus suffix, white when the condition holds and
		// red otherwise, optionally followed by ", "; for example ("house", 5, "", false, true)
		// gives the house sprite, a red "5" and a trailing comma-space.
		string FormatWithColor(string spriteName, float value, string suffix, bool condition, bool commaSpace)
		{
			return string.Format("<size=120%><sprite name={0}></size><color={1}>{2}{3}</color>{4}", spriteName, condition ? "white" : "red", value, suffix, commaSpace ? ", " : "");
		}
		// None mode priority is hotkey, then the SetMessage text, then the translated
		// localizationKey.
		if (tooltipType == ETooltipType.None)
		{
			if (hotkeyKeyCode != KeyCode.None)
			{
				displayText = string.Format(TOOLTIP_FORMAT, string.IsNullOrEmpty(localizationKey) ? LocalizationManager.GetTranslation("HOTKEY") : HelperTools.Localize(localizationKey), new KeyCodeUtility().GetStringFromKeyCode(hotkeyKeyCode).ToUpper());
			}
			else if (!string.IsNullOrEmpty(tooltipMessage))
			{
				displayText = tooltipMessage;
			}
			else if (!string.IsNullOrEmpty(localizationKey))
			{
				displayText = LocalizationManager.GetTranslation(localizationKey);
			}
			return;
		}
		// Delegate mode prints the key via KeyCode.ToString rather than KeyCodeUtility, adds a
		// line break, then appends the callback's text; a null callback yields only the hotkey
		// line or null.
		if (tooltipType == ETooltipType.Delegate)
		{
			if (hotkeyKeyCode != KeyCode.None)
			{
				displayText = string.Format("{0} <color=yellow>'{1}'</color>\n", string.IsNullOrEmpty(localizationKey) ? LocalizationManager.GetTranslation("HOTKEY") : HelperTools.Localize(localizationKey), hotkeyKeyCode.ToString().ToUpper());
				displayText += onGetMessage?.Invoke();
			}
			else
			{
				displayText = onGetMessage?.Invoke();
			}
			return;
		}
		// Captured by GetResourceInfo, so it must be assigned before that function runs.
		string title = "";
		// The argument is overwritten on the first line by the out value of
		// HelperTools.ToEResourceType, so the resource used below is derived from tooltipType.
		string GetResourceInfo(EResourceType resourceType)
		{
			string description = ((!HelperTools.ToEResourceType(tooltipType, out resourceType)) ? HelperTools.Localize("DESCRIPTION_" + tooltipType.ToString().ToUpper(), ELocalizationCategory.Tooltips) : HelperTools.Localize("DESCRIPTION_" + resourceType.ToString().ToUpper(), ELocalizationCategory.Resources));
			string info = $"<line-height=140%><size=110%><align=center><b>{title}</b></align></size>\n";
			if (!string.IsNullOrEmpty(description))
			{
				info = info + "<line-height=100%><i><size=90%>" + description + "</size></i>\n\n";
			}
			info += "<line-height=115%>";
			// TerraTech and Quarks show only the amount; income and a trading-order row appear
			// only when trade orders bring positive income, and no building list follows.
			if (tooltipType == ETooltipType.TerraTech || tooltipType == ETooltipType.Quarks)
			{
				info += string.Format(LocalizationManager.GetTranslation("COLONY_HAS"), tooltipType.ToString().ToLower(), LocalizationManager.GetTranslation(tooltipType.ToString().ToUpper()), playData.GetResourceValue(resourceType));
				int orderIncome = playData.Transit_GetResourceIncome(resourceType);
				if (orderIncome > 0)
				{
					info += "\n---\n";
					int income = playData.GetIncome(resourceType);
					// Zero income is printed as "+0" in white; positive is green, negative red.
					info += string.Format(LocalizationManager.GetTranslation("COLONY_INCOME"), resourceType.ToString().ToLower(), ((income >= 0) ? "+" : "") + income.ToString(), (income > 0) ? "green" : ((income < 0) ? "red" : "white"));
					info += "\n";
					info += GetIncomeRow(orderIncome, resourceType.ToString().ToLower(), HelperTools.Localize("TRADING_ORDER"));
				}
				return info;
			}
			// Money, Spices and Electronics show the amount without a storage cap, then the income
			// line.
			if (resourceType == EResourceType.Money || resourceType == EResourceType.Spices || resourceType == EResourceType.Electronics)
			{
				info += string.Format(HelperTools.Localize("COLONY_HAS"), resourceType.ToString().ToLower(), title.ToLower(), playData.GetResourceValue(resourceType));
				info += "\n---\n";
				int income = playData.GetIncome(resourceType);
				info += string.Format(LocalizationManager.GetTranslation("COLONY_INCOME"), resourceType.ToString().ToLower(), ((income >= 0) ? "+" : "") + income.ToString(), (income > 0) ? "green" : ((income < 0) ? "red" : "white"));
			}
			else if (resourceType != EResourceType.House && resourceType != EResourceType.Workers && resourceType != EResourceType.Research)
			{
				info += string.Format(LocalizationManager.GetTranslation("COLONY_HAS_AND_STORAGE"), resourceType.ToString().ToLower(), title.ToLower(), playData.GetResourceValue(resourceType), playData.GetResourceStorage(resourceType));
				info += "\n---\n";
				int income = playData.GetIncome(resourceType);
				info += string.Format(LocalizationManager.GetTranslation("COLONY_INCOME"), resourceType.ToString().ToLower(), ((income >= 0) ? "+" : "") + income.ToString(), (income > 0) ? "green" : ((income < 0) ? "red" : "white"));
			}
			else
			{
				info += string.Format(LocalizationManager.GetTranslation("COLONY_HAS"), resourceType.ToString().ToLower(), title.ToLower(), playData.GetResourceValue(resourceType));
				info += "\n---";
			}
			info += "\n";
			if (resourceType == EResourceType.Workers)
			{
				// Workers list the population as a positive source before the buildings.
				info += GetIncomeRow(playData.RealPopulation, resourceType.ToString().ToLower(), HelperTools.Localize("FROM_POPULATION"));
			}
			List<Building> buildings = playData.SortedBuildings(HelperTools.ToETooltipType(resourceType));
			if (buildings.Count > MAX_NONCOMBINED_ITEMS)
			{
				// Each key is the first building seen of its group; the value is how many
				// buildings joined it.
				Dictionary<Building, int> buildingCounts = new Dictionary<Building, int>();
				foreach (Building building in buildings)
				{
					bool counted = false;
					foreach (Building key in buildingCounts.Keys)
					{
						// Buildings only group when type and level both match.
						if (key.BuildingInfo.type != building.BuildingInfo.type || key.Level != building.Level)
						{
							continue;
						}
						// Whether to compare production or consumption is decided by the group's
						// first building, not the current one.
						if (key.IsProducing(resourceType))
						{
							if (key.GetProduction(resourceType) != building.GetProduction(resourceType))
							{
								continue;
							}
							counted = true;
						}
						else if (key.GetConsumption(resourceType) == building.GetConsumption(resourceType))
						{
							counted = true;
						}
						if (counted)
						{
							// The first matching group takes the building and the search stops, so
							// no building is counted twice.
							buildingCounts[key]++;
							break;
						}
					}
					if (!counted)
					{
						buildingCounts.Add(building, 1);
					}
				}
				foreach (KeyValuePair<Building, int> item in buildingCounts)
				{
					// Row value is per-building production times count, or negative consumption
					// times count; four matching buildings at +3 each yield one +12 row labelled
					// with title, level and (x4).
					info = info + GetIncomeRow(item.Key.IsProducing(resourceType) ? (item.Key.GetProduction(resourceType) * item.Value) : (-item.Key.GetConsumption(resourceType) * item.Value), resourceType.ToString().ToLower(), $"{item.Key.BuildingInfo.Title} {item.Key.Level}<space=0.5em>(x{item.Value})");
				}
			}
			else
			{
				foreach (Building current in buildings)
				{
					info += GetIncomeRow(current.IsProducing(resourceType) ? current.GetProduction(resourceType) : (-current.GetConsumption(resourceType)), resourceType.ToString().ToLower(), $"{current.BuildingInfo.Title} {current.Level}");
				}
			}
			// Trade orders add a row only when their income is positive.
			int transitIncome = playData.Transit_GetResourceIncome(resourceType);
			if (transitIncome > 0)
			{
				info += GetIncomeRow(transitIncome, resourceType.ToString().ToLower(), HelperTools.Localize("TRADING_ORDER"));
			}
			if (resourceType == EResourceType.Water || resourceType == EResourceType.Food)
			{
				// Water and Food show population upkeep as a negative row equal to the real
				// population.
				info += GetIncomeRow(-playData.RealPopulation, resourceType.ToString().ToLower(), HelperTools.Localize("FROM_POPULATION"));
			}
			if (resourceType == EResourceType.Money)
			{
				if (playData.IsColonySpecialistActive(ESpecialist.Banker))
				{
					info += GetIncomeRow(playData.GetBankerMoneyIncome(), resourceType.ToString().ToLower(), playData.GetSpecialistInfo(ESpecialist.Banker).Specialty);
				}
				if (playData.IsColonySpecialistActive(ESpecialist.Entrepreneur))
				{
					info += GetIncomeRow(playData.GetEntrepreneurMoneyIncome(), resourceType.ToString().ToLower(), playData.GetSpecialistInfo(ESpecialist.Entrepreneur).Specialty);
				}
				if (playData.IsColonyMechanicsActive(EColonyMechanics.Subsidy))
				{
					info += GetIncomeRow(playData.GetPopulationMoneyIncome(0), resourceType.ToString().ToLower(), string.Format(HelperTools.Localize("FROM_SUBSIDY"), playData.RealPopulation));
				}
				// The workers-payment row is skipped when it pays nothing.
				if (playData.IsColonyMechanicsActive(EColonyMechanics.WorkersPayment) && playData.GetWorkersMoneyIncome() != 0)
				{
					info += GetIncomeRow(playData.GetWorkersMoneyIncome(), resourceType.ToString().ToLower(), string.Format(HelperTools.Localize("FROM_WORKERS"), playData.HiredWorkers));
				}
				// Counts every loan, active or not, so the LOAN_TITLE_n key matches the loan's
				// position in Loans; with an inactive loan then an active one, the active one uses
				// LOAN_TITLE_1.
				int loanIndex = -1;
				foreach (PlayData.Loan loan in playData.Loans)
				{
					loanIndex++;
					if (loan.Active)
					{
						string loanTitle = $"{HelperTools.Localize($"LOAN_TITLE_{loanIndex}", ELocalizationCategory.Loans)} (<sprite name=time>{loan.GetTurnsLeft(playData.header.turnNumber)})";
						// Shown as a negative row of the per-turn repayment, with turns left in
						// the title.
						info = info + GetIncomeRow(-loan.GetAmountPerTurn(0), resourceType.ToString().ToLower(), loanTitle);
					}
				}
			}
			return info;
		}
		string text = "";
		EResourceType tooltipResource;
		// tooltipResource is reused by the fallback branch below to pick the resource for
		// GetResourceInfo.
		if (HelperTools.ToEResourceType(tooltipType, out tooltipResource))
		{
			title = HelperTools.Localize("TITLE_" + tooltipResource.ToString().ToUpper(), ELocalizationCategory.Resources);
			text = HelperTools.Localize("DESCRIPTION_" + tooltipResource.ToString().ToUpper(), ELocalizationCategory.Resources);
		}
		else if (tooltipType != ETooltipType.BuildingCategory)
		{
			title = HelperTools.Localize("GUI_TITLE_" + tooltipType.ToString().ToUpper(), ELocalizationCategory.Tooltips);
			if (tooltipType != ETooltipType.Turns && tooltipType != ETooltipType.Happiness)
			{
				text = HelperTools.Localize("DESCRIPTION_" + tooltipType.ToString().ToUpper(), ELocalizationCategory.Tooltips);
			}
		}
		string tooltipText = $"<line-height=140%><size=110%><align=center><b>{title}</b></align></size>\n";
		if (!string.IsNullOrEmpty(text))
		{
			tooltipText = tooltipText + "<line-height=100%><i><size=90%>" + text + "</size></i>\n\n";
		}
		tooltipText += "<line-height=115%>";
		// Future mood is green at 2 or more, red below 0 and yellow otherwise, so 1.5 shows
		// yellow; invariant culture keeps a dot as decimal separator.
		if (tooltipType == ETooltipType.Happiness)
		{
			tooltipText += string.Format(CultureInfo.InvariantCulture, HelperTools.Localize("FUTURE_MOOD"), HelperTools.HappinessValueToName(playData.FutureHappiness, createSpriteToken: false), string.Format(CultureInfo.InvariantCulture, "<color={0}>{1}</color>", (playData.FutureHappiness >= 2f) ? "green" : ((playData.FutureHappiness < 0f) ? "red" : "yellow"), playData.FutureHappiness), playData.GetHousesNum(hasWires: false, hasPipes: false, hasTunnels: false));
			tooltipText = tooltipText + "\n\n<align=center><b>" + HelperTools.Localize("TITLE_GLOBAL_MODIFIERS") + ":</b></align>";
			// The baseline mood modifier depends on the colony's header population and is read
			// from GameManager's current PlayData scenario.
			float currentHappiness = GameManager.Instance.PlayData.scenarioData.GetCurrentHappiness(playData.header.population);
			tooltipText = tooltipText + "\n" + GetIncomeRow(currentHappiness, (currentHappiness >= 0f) ? "happy" : "unhappy", HelperTools.Localize(Singleton<DataManager>.Instance.GetDefaultScenarioInfo().dataForCloning.GetCurrentHappinessKey(playData.header.population), ELocalizationCategory.Tooltips));
			// Comedian and Musician bonuses only apply when at least one active Restaurant or Park
			// exists.
			if (playData.IsColonySpecialistActive(ESpecialist.Comedian) && playData.GetActiveBuildingsNum(EBuildingType.Restaurant) > 0)
			{
				tooltipText += GetIncomeRow(playData.GetSpecialistInfo(ESpecialist.Comedian).value1, "happy", playData.GetSpecialistInfo(ESpecialist.Comedian).Specialty);
			}
			if (playData.IsColonySpecialistActive(ESpecialist.Musician) && playData.GetActiveBuildingsNum(EBuildingType.Park) > 0)
			{
				tooltipText += GetIncomeRow(playData.GetSpecialistInfo(ESpecialist.Musician).value1, "happy", playData.GetSpecialistInfo(ESpecialist.Musician).Specialty);
			}
			if (playData.IsColonyMechanicsActive(EColonyMechanics.Subsidy))
			{
				tooltipText += $"\n<align=center><b>{HelperTools.Localize("MONEY_PER_MOOD")}:</b></align>";
				// Lists money per colonist for each mood from index 1 upward, greying every mood
				// other than the current one.
				for (int i = 1; i < Config.HAPPINESS_VALUES_EXTRA.Length; i++)
				{
					bool otherMood = HelperTools.HappinessValueToIndex(playData.happiness) != i;
					if (otherMood)
					{
						tooltipText += "<color=grey>";
					}
					tooltipText += $"\n{string.Format(HelperTools.Localize("SUBSIDY_PER_COLONIST"), Config.MONEY_PER_COLONIST[i], Config.HAPPINESS_VALUES_EXTRA[i], HelperTools.HappinessIndexToName(i), otherMood ? "grey" : "green")}";
					if (otherMood)
					{
						tooltipText += "</color>";
					}
				}
			}
		}
		else if (tooltipType == ETooltipType.Turns)
		{
			// Covers the next ten turns, turnNumber+1 through turnNumber+10; at turn 7 the lines
			// run 08 to 17, padded by the 00 format.
			for (int j = playData.header.turnNumber + 1; j < playData.header.turnNumber + 11; j++)
			{
				string turnLine = $"<size=125%><sprite name=time></size><space=0.2em>{j:00}:<space=0.4em>";
				// Tracks whether a separator is needed before the trade, migration and terraform
				// entries.
				bool hasEvent = false;
				Level.DustStormTurn(playData, j, out var dustStormEvent);
				if (dustStormEvent != null)
				{
					turnLine += $"{"<size=125%><sprite name=dust-storm></size><space=0.2em>"}{LocalizationManager.GetTranslation("DUSTSTORMS")}";
					hasEvent = true;
				}
				Level.WinterTurn(playData, j, out var isWinter, out var _);
				if (isWinter)
				{
					turnLine += $"{"<size=125%><sprite name=snowflake></size><space=0.2em>"}{LocalizationManager.GetTranslation("WINTER")}";
					hasEvent = true;
				}
				if (Transit.TransitHasRefreshRound(j, playData.RealPopulation) && playData.IsColonyMechanicsActive(EColonyMechanics.TradeBuy))
				{
					turnLine += $"{(hasEvent ? ", " : "")}{"<size=125%><sprite name=trade></size><space=0.2em>"}{HelperTools.Localize("TRADE_REFRESH")}";
					hasEvent = true;
				}
				if (playData.scenarioData.migrationScenario.HasMigration(j, playData.RealPopulation))
				{
					// Asking for the next migration after j-1 gives the one due on turn j; value2
					// is the colonist count, raised by the HRManager specialist.
					Set2<int, int> nextMigration = playData.scenarioData.migrationScenario.GetNextMigration(j - 1, playData.RealPopulation);
					int colonists = (playData.IsColonySpecialistActive(ESpecialist.HRManager) ? MigrationPopup.GetMorePeople(playData, nextMigration.value2) : nextMigration.value2);
					turnLine += $"{(hasEvent ? ", " : "")}{"<size=125%><sprite name=population></size><space=0.2em>"}+{colonists}";
					hasEvent = true;
				}
				if (playData.scenarioData.terraformingScenario.HasTerraform(j))
				{
					// Terraforming is the last entry, so hasEvent is not updated.
					turnLine += $"{(hasEvent ? ", " : "")}{"<size=125%><sprite name=terraforming></size><space=0.2em>"}{LocalizationManager.GetTranslation("TERRAFORM")}";
				}
				turnLine += "\n";
				tooltipText += turnLine;
			}
		}
		else if (tooltipType == ETooltipType.Migration)
		{
			Set2<int, int> nextMigration = playData.scenarioData.migrationScenario.GetNextMigration(playData.header.turnNumber, playData.RealPopulation);
			// Ceiling division of colonists by units per depot; with 25 colonists and 10 units per
			// depot this gives (24/10)+1 = 3, and the half row uses 12 colonists for 2 platforms.
			// Zero colonists still yields 1.
			int platforms = (nextMigration.value2 - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
			int halfPlatforms = (nextMigration.value2 / 2 - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
			// With the HRManager active an extra first row shows the larger group and its platform
			// need.
			if (playData.IsColonySpecialistActive(ESpecialist.HRManager))
			{
				int morePeople = MigrationPopup.GetMorePeople(playData, nextMigration.value2);
				int morePlatforms = (morePeople - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
				// Each requirement is red when unmet: mood threshold, free houses (houses minus
				// population) and free depots; the mood part is dropped when happiness is
				// disabled.
				tooltipText += $"<size=120%><sprite name=population></size>{morePeople} ({(GameManager.Instance.DisableHappiness ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(2, createSpriteToken: false), Config.HAPPINESS_VALUES[2], "+", playData.happiness >= Config.HAPPINESS_VALUES[2], commaSpace: true))}{FormatWithColor("house", morePeople, string.Empty, playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= morePeople, commaSpace: true)}{FormatWithColor("platform", morePlatforms, string.Empty, playData.Transit_DepotsTotal() - playData.Transit_DepotsInUse() >= morePlatforms, commaSpace: false)})\n";
			}
			tooltipText += $"<size=120%><sprite name=population></size>{nextMigration.value2} ({(GameManager.Instance.DisableHappiness ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(2, createSpriteToken: false), Config.HAPPINESS_VALUES[2], "+", playData.happiness >= Config.HAPPINESS_VALUES[2], commaSpace: true))}{FormatWithColor("house", nextMigration.value2, string.Empty, playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= nextMigration.value2, commaSpace: true)}{FormatWithColor("platform", platforms, string.Empty, playData.Transit_DepotsTotal() - playData.Transit_DepotsInUse() >= platforms, commaSpace: false)})";
			// The half-size row needs only mood index 1, and an active HRManager also marks that
			// requirement as met.
			tooltipText += $"\n<size=120%><sprite name=population></size>{nextMigration.value2 / 2} ({(GameManager.Instance.DisableHappiness ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(1, createSpriteToken: false), Config.HAPPINESS_VALUES[1], "+", playData.happiness >= Config.HAPPINESS_VALUES[1] || playData.IsColonySpecialistActive(ESpecialist.HRManager), commaSpace: true))}{FormatWithColor("house", nextMigration.value2 / 2, string.Empty, playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population) >= nextMigration.value2 / 2, commaSpace: true)}{FormatWithColor("platform", halfPlatforms, string.Empty, playData.Transit_DepotsTotal() - playData.Transit_DepotsInUse() >= halfPlatforms, commaSpace: false)})";
		}
		else if (tooltipType == ETooltipType.LocalHappiness)
		{
			// Clears the header, so only the modifier rows for the building set via Init(Building)
			// are listed.
			tooltipText = "";
			if (building.SelfBonusHappiness != 0f)
			{
				tooltipText += GetIncomeRow(building.SelfBonusHappiness, (building.SelfBonusHappiness >= 0f) ? "happy" : "unhappy", HelperTools.Localize("SELF_HAPPINESS_BONUS", ELocalizationCategory.Tooltips));
			}
			List<Building> relevantAreaEffectsBuildings = playData.GetRelevantAreaEffectsBuildings(building.Location);
			if (relevantAreaEffectsBuildings.Count > 0)
			{
				tooltipText += GetIncomeRow(building.AreaHappiness, (building.AreaHappiness >= 0f) ? "happy" : "unhappy", HelperTools.Localize("AREA_HAPPINESS_BONUS", ELocalizationCategory.Tooltips));
				// Lists contributing buildings from largest to smallest area bonus.
				relevantAreaEffectsBuildings.Sort((Building a, Building b) => b.BuildingInfo.areaBonusHappiness.CompareTo(a.BuildingInfo.areaBonusHappiness));
				foreach (Building item in relevantAreaEffectsBuildings)
				{
					tooltipText += $"      ... {HelperTools.FormatValue(item.BuildingInfo.areaBonusHappiness, 0, 0, showPlusSign: true)} {item.Title}\n";
				}
			}
			float currentHappiness = GameManager.Instance.PlayData.scenarioData.GetCurrentHappiness(playData.header.population);
			tooltipText += GetIncomeRow(currentHappiness, (currentHappiness >= 0f) ? "happy" : "unhappy", HelperTools.Localize(Singleton<DataManager>.Instance.GetDefaultScenarioInfo().dataForCloning.GetCurrentHappinessKey(playData.header.population), ELocalizationCategory.Tooltips));
			if (playData.IsColonySpecialistActive(ESpecialist.Comedian) && playData.GetActiveBuildingsNum(EBuildingType.Restaurant) > 0)
			{
				tooltipText += GetIncomeRow(playData.GetSpecialistInfo(ESpecialist.Comedian).value1, "happy", playData.GetSpecialistInfo(ESpecialist.Comedian).Specialty);
			}
			if (playData.IsColonySpecialistActive(ESpecialist.Musician) && playData.GetActiveBuildingsNum(EBuildingType.Park) > 0)
			{
				tooltipText += GetIncomeRow(playData.GetSpecialistInfo(ESpecialist.Musician).value1, "happy", playData.GetSpecialistInfo(ESpecialist.Musician).Specialty);
			}
			// Positive z is treated as underground and adds the configured penalty when it is
			// nonzero.
			if (building.Location.z > 0 && Config.undergroundHappiness != 0f)
			{
				tooltipText += GetIncomeRow(Config.undergroundHappiness, "unhappy", HelperTools.Localize("UNDERGROUND_HAPPINESS", ELocalizationCategory.Tooltips));
			}
		}
		else if (tooltipType == ETooltipType.UpgradeProgress)
		{
			tooltipText = string.Empty;
			if (GameInputHandler.Instance.TryGetSelectedTile(out var location))
			{
			}
		}
		else if (tooltipType == ETooltipType.Population)
		{
			// Only positive migration income adds a row; otherwise the header stands alone.
			int migrationIncome = playData.GetIncome(EResourceType.Population);
			if (migrationIncome > 0)
			{
				tooltipText += $"---\n<sprite name=population> <color=green>+{migrationIncome}</color> {HelperTools.Localize("MIGRATIONINCOME", ELocalizationCategory.Tooltips)}";
			}
		}
		else
		{
			// Remaining types get the resource breakdown; BuildingCategory replaces the header
			// entirely with the category name and its hotkey.
			tooltipText = ((tooltipType != ETooltipType.BuildingCategory) ? GetResourceInfo(tooltipResource) : string.Format(TOOLTIP_FORMAT, HelperTools.Localize("CATEGORY_" + categoryType.ToString().ToUpper(), ELocalizationCategory.Buildings), new KeyCodeUtility().GetStringFromKeyCode(hotkeyKeyCode).ToUpper()));
		}
		// Only layouts that reset tooltipText can leave it empty, and then the NO_INCOME text is
		// shown.
		displayText = (string.IsNullOrEmpty(tooltipText) ? HelperTools.Localize("NO_INCOME", ELocalizationCategory.Tooltips) : tooltipText);
	}

	/// <summary>
	/// FormatValue adds a plus sign for positives and prefixes the icon sprite; the trailing line
	/// break lets rows be concatenated directly.
	/// </summary>
	public static string GetIncomeRow(float value, string iconName, string title)
	{
		return string.Format("{0} {1}\n", HelperTools.FormatValue(value, 0f, 0f, showPlusSign: true, "", $"<size=125%><sprite name={iconName}></size><space=0.2em>"), title);
	}

	public void Init(string tooltipKey)
	{
		localizationKey = tooltipKey;
	}

	/// <summary>
	/// Needed before a LocalHappiness tooltip is shown.
	/// </summary>
	public void Init(Building building)
	{
		this.building = building;
	}

	/// <summary>
	/// Supplies the text for the Delegate layout, invoked on every show.
	/// </summary>
	public void Init(Func<string> onGetMessage)
	{
		this.onGetMessage = onGetMessage;
	}

	public void SetMessage(string message)
	{
		tooltipMessage = message;
	}

	/// <summary>
	/// Passed through to Tooltip.Show on each ShowTooltip call.
	/// </summary>
	public void AddSpecialHolder(Transform specialHolder)
	{
		this.specialHolder = specialHolder;
	}

	public void HideTooltip()
	{
		UIManager.Instance.Tooltip.Hide(tooltipId);
	}
}
