/*
 * Asks how many arriving colonists to accept: none, half, all, or a larger group when the HR
 * manager specialist is active. Init runs once to wire each button to OnButton with its index and
 * a tooltip lookup. Open then runs for each arrival: it works out free houses and free depot
 * platforms, writes the description, enables each button by happiness, housing and platform
 * thresholds, and builds matching tooltips. OnButton sends any non-negative index to the caller,
 * hides the popup and stops its sound.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MigrationPopup : MonoBehaviour
{
	public void Init()
	{
		for (int i = 0; i < this.buttonUIs.Length; i++)
		{
			// The loop index is copied so each closure keeps its own value; capturing i would give
			// every button the final index.
			int id = i;
			this.buttonUIs[i].InitButton(delegate()
			{
				this.OnButton(id);
			}, true);
			this.buttonUIs[i].InitTooltip(() => this.OnTooltip(id));
		}
		this.buttonCancel.onClick.AddListener(delegate()
		{
			// Cancel passes -1, which closes the popup without calling the callback.
			this.OnButton(-1);
		});
	}

	public void Open(PlayData playData, int people, UnityAction<int> onAction)
	{
		// Builds one requirement: an icon, then the value and suffix in white if met or red if
		// not, then an optional comma separator.
		string FormatWithColor(string spriteName, float value, string suffix, bool condition, bool commaSpace)
		{
			return string.Format("<size=100%><sprite name={0}></size><color={1}>{2}{3}</color>{4}", new object[]
			{
				spriteName,
				condition ? "white" : "red",
				value,
				suffix,
				commaSpace ? ", " : ""
			});
		}
		this.people = people;
		this.onButtonClick = onAction;
		int freeSpaces = playData.GetResourceValue(EResourceType.House) - playData.GetResourceValue(EResourceType.Population);
		int freePlatforms = playData.Transit_DepotsTotal(false) - playData.Transit_DepotsInUse(false);
		// This is ceiling division. With 10 units per depot, 25 people need (24/10)+1 = 3
		// platforms.
		int needPlatforms = (people - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
		// The same rounding is applied to half the group, with people/2 truncated. For 25 people
		// at 10 per depot this gives (12-1)/10+1 = 2.
		int needPlatformsHalf = (people / 2 - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
		int morePeople = MigrationPopup.GetMorePeople(playData, people);
		int moreNeedPlatforms = (morePeople - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
		this.tTitle.text = HelperTools.Localize("MIGRATION", null);
		// Four placeholders are filled: the group size (the larger group when the HR manager is
		// active), the happiness icon and value or OK, a happiness remark, and the housing status,
		// shown in red when free houses are fewer than half the group.
		this.tDescription.text = string.Format(HelperTools.Localize("COLONISTS_ARRIVAL_DESCRIPTION", null), new object[]
		{
			string.Format("<size=100%><sprite name=population><space=0.2em>{0}</size>", playData.IsColonySpecialistActive(ESpecialist.HRManager) ? morePeople : people),
			GameManager.Instance.DisableHappiness ? "OK" : string.Format("<size=100%><sprite name={0}><space=0.2em>{1}</size>", HelperTools.HappinessValueToName(playData.happiness, false), playData.happiness),
			GameManager.Instance.DisableHappiness ? "" : ((playData.happiness < 0f) ? ("<color=red>" + HelperTools.Localize("NEW_COLONISTS_UNHAPPY", null) + "</color>") : HelperTools.Localize("NEW_COLONISTS_" + HelperTools.HappinessValueToName(playData.happiness, false).ToUpper(), null)),
			(freeSpaces < people) ? ((freeSpaces < people / 2) ? ("<color=red>" + HelperTools.Localize("NOT_ENOUGH_HOUSES", null) + "</color>") : (HelperTools.Localize("NOT_ENOUGH_HOUSES", null) ?? "")) : HelperTools.Localize("HOUSES_PREPARED", null)
		});
		TextMeshProUGUI textMeshProUGUI = this.tDescription;
		textMeshProUGUI.text += "\n\n";
		this.tDescription.text += ((freePlatforms >= needPlatforms) ? HelperTools.Localize("MIGRATION_ENOUGH_PLATFORMS", null) : ((freePlatforms >= needPlatformsHalf) ? HelperTools.Localize("MIGRATION_HALF_PLATFORMS", null) : ("<color=red>" + HelperTools.Localize("MIGRATION_NOT_ENOUGH_PLATFORMS", null) + "</color>")));
		GoalsChecklistUI goalsChecklistUI;
		TutorialSection tutorialSection;
		// In a tutorial section with this flag, the refuse and half buttons are disabled.
		bool onlyAll = GameManager.Instance.IsTutorial(out goalsChecklistUI) && goalsChecklistUI.TryGetSection(out tutorialSection) && tutorialSection.onlyMaxMigrationOption;

		void SetButtons()
		{
			this.buttonUIs[0].Interactable = !onlyAll;
			this.buttonUIs[0].Init(new ViewPoolItemUI.Detail(string.Empty, new string[]
			{
				string.Format("<sprite name=population> {0}", 0)
			}), null, true);
			// The half option needs happiness of at least HAPPINESS_VALUES[1], or the HR manager,
			// or happiness disabled, plus houses and platforms for half the group.
			this.buttonUIs[1].Interactable = (!onlyAll && (GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[1] || playData.IsColonySpecialistActive(ESpecialist.HRManager)) && freeSpaces >= people / 2 && freePlatforms >= needPlatformsHalf);
			this.buttonUIs[1].Init(new ViewPoolItemUI.Detail(string.Empty, new string[]
			{
				string.Format("<sprite name=population> {0}", people / 2)
			}), null, true);
			// The full option needs HAPPINESS_VALUES[2] whether or not the HR manager is active,
			// plus houses and platforms for everyone.
			this.buttonUIs[2].Interactable = ((GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[2]) && freeSpaces >= people && freePlatforms >= needPlatforms);
			this.buttonUIs[2].Init(new ViewPoolItemUI.Detail(string.Empty, new string[]
			{
				string.Format("<sprite name=population> {0}", people)
			}), null, true);
			if (playData.IsColonySpecialistActive(ESpecialist.HRManager))
			{
				this.buttonUIs[3].Interactable = ((GameManager.Instance.DisableHappiness || playData.happiness >= Config.HAPPINESS_VALUES[2]) && freeSpaces >= morePeople && freePlatforms >= moreNeedPlatforms);
				this.buttonUIs[3].Init(new ViewPoolItemUI.Detail(string.Empty, new string[]
				{
					string.Format("<sprite name=population> {0}", morePeople)
				}), null, true);
			}
			else
			{
				// Without the HR manager the fourth button is hidden, so the refusal check in
				// OnButton skips it.
				this.buttonUIs[3].gameObject.SetActive(false);
			}
			SoundInfo soundInfo = this.sound;
			if (soundInfo == null)
			{
				return;
			}
			SoundManager.PlaySeparate(soundInfo, false, 1f);
		}

		void SetTooltips()
		{
			// Indices 0 to 3 are written, so buttonUIs needs at least four entries.
			this.tooltipsTexts = new string[this.buttonUIs.Length];
			this.tooltipsTexts[0] = string.Empty;
			// Requirements are listed in the same order as the interactable checks. The happiness
			// part is dropped when happiness is disabled or the HR manager waives it.
			this.tooltipsTexts[1] = (onlyAll ? string.Empty : string.Format("<size=100%>({0}{1}{2})</size>", ((GameManager.Instance.DisableHappiness || playData.IsColonySpecialistActive(ESpecialist.HRManager)) ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(1, false), Config.HAPPINESS_VALUES[1], "+", playData.happiness >= Config.HAPPINESS_VALUES[1], true)), FormatWithColor("house", (float)(people / 2), string.Empty, freeSpaces >= people / 2, true), FormatWithColor("platform", (float)needPlatformsHalf, string.Empty, freePlatforms >= needPlatformsHalf, false)));
			this.tooltipsTexts[2] = string.Format("<size=100%>({0}{1}{2})</size>", (GameManager.Instance.DisableHappiness ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(2, false), Config.HAPPINESS_VALUES[2], "+", playData.happiness >= Config.HAPPINESS_VALUES[2], true)), FormatWithColor("house", (float)people, string.Empty, freeSpaces >= people, true), FormatWithColor("platform", (float)needPlatforms, string.Empty, freePlatforms >= needPlatforms, false));
			if (playData.IsColonySpecialistActive(ESpecialist.HRManager))
			{
				this.tooltipsTexts[3] = string.Format("<size=100%>({0}{1}{2})</size>", (GameManager.Instance.DisableHappiness ? string.Empty : FormatWithColor(HelperTools.HappinessIndexToName(2, false), Config.HAPPINESS_VALUES[2], "+", playData.happiness >= Config.HAPPINESS_VALUES[2], true)), FormatWithColor("house", (float)morePeople, string.Empty, freeSpaces >= morePeople, true), FormatWithColor("platform", (float)moreNeedPlatforms, string.Empty, freePlatforms >= moreNeedPlatforms, false));
			}
			playData.IsColonyMechanicsActive(EColonyMechanics.Subsidy);
		}
		SetButtons();
		SetTooltips();
		base.gameObject.SetActive(true);
	}

	private void OnButton(int id)
	{
		if (id >= 0)
		{
			UnityAction<int> action = this.onButtonClick;
			if (action != null)
			{
				action(id);
			}
		}
		base.gameObject.SetActive(false);
		SoundInfo soundInfo = this.sound;
		if (soundInfo != null)
		{
			SoundManager.StopSeparate(soundInfo);
		}
		// A refusal sets the achievement only when some other visible option was clickable.
		if (id == 0)
		{
			bool couldTakeColonists = false;
			for (int i = 1; i < this.buttonUIs.Length; i++)
			{
				if (this.buttonUIs[i].gameObject.activeSelf && this.buttonUIs[i].Interactable)
				{
					couldTakeColonists = true;
					break;
				}
			}
			if (couldTakeColonists)
			{
				HelperTools.Set(ESteamAchievement.RefuseTakingColonists, 1, false);
			}
		}
	}

	private string OnTooltip(int id)
	{
		return this.tooltipsTexts[id];
	}

	public static int GetMorePeople(PlayData playData, int people)
	{
		// Takes the larger of people + 5 and people times the HR manager's value1 passed to
		// HelperTools.Round with 5. For example, 20 people with value1 1.5 gives max(25, Round(30,
		// 5)).
		return Mathf.Max(people + 5, HelperTools.Round(((float)people * playData.GetSpecialistInfo(ESpecialist.HRManager).value1), 5));
	}

	[SerializeField]
	private TextMeshProUGUI tTitle;
	[SerializeField]
	private Image imBanner;
	[SerializeField]
	private TextMeshProUGUI tDescription;
	[SerializeField]
	private ViewPoolButtonUI[] buttonUIs;
	[SerializeField]
	private ExtendedButton buttonCancel;
	[SerializeField]
	private SoundInfo sound;
	private UnityAction<int> onButtonClick;
	private int people;
	private string[] tooltipsTexts;
}
