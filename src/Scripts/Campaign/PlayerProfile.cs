/*
 * Fills a profile panel from campaign progress. It turns total earned XP into a level and leftover
 * XP, then sets the rank text, the progress bar, a row of five stars and three level-specific
 * sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Campaign;
using TMPro;

namespace Campaign
{
	public class ProfileUI : MonoBehaviour
	{
		[SerializeField] private Image star;
		[SerializeField] private Color colorStarOn;
		[SerializeField] private Color colorStarOff;

		[SerializeField] private Image imProgress;

		[SerializeField] private Image[] characterImages;

		[SerializeField] private TextMeshProUGUI tProgress;
		[SerializeField] private TextMeshProUGUI tRank;

		private List<Image> stars = new List<Image>();
		private const int MAX_LEVEL = 5;

		public void Init(CampaignInfo info)
		{
			int totalEarnedXP = GameManager.CampaignData.GetTotalXP(info);
			int characterLevel = 0;
			// Each threshold is spent from the running total. For example, with thresholds {100,
			// 200} and 250 XP, 100 is spent, 150 remains short of 200, and characterLevel ends at
			// 1 with the rank key LEVEL2.
			for (int i = 0; i < info.levelsByXP.Length; ++i)
			{
				if (totalEarnedXP < info.levelsByXP[i])
					break;
				++characterLevel;
				totalEarnedXP -= info.levelsByXP[i];
			}
			tRank.text = HelperTools.Localize($"LEVEL{characterLevel+1}", ELocalizationCategory.Dialogues);
			// Below the top level, the bar shows the leftover XP against the next threshold. At
			// the top level it is drawn full, with the last threshold shown on both sides.
			if (characterLevel < MAX_LEVEL - 1)
			{
				imProgress.fillAmount = (float)totalEarnedXP / (float)info.levelsByXP[characterLevel];
				tProgress.text = $"{totalEarnedXP} / {info.levelsByXP[characterLevel]}";
			}
			else
			{
				imProgress.fillAmount = 1;
				tProgress.text = $"{info.levelsByXP[MAX_LEVEL - 2]} / {info.levelsByXP[MAX_LEVEL - 2]}";
			}

			HelperTools.NormalizePool(ref stars, star.gameObject, star.transform.parent, MAX_LEVEL);

			star.gameObject.SetActive(false);

			for (int i = 0; i < MAX_LEVEL; i++)
			{
				stars[i].gameObject.SetActive(true);
				// Stars up to and including characterLevel are lit, so level 0 lights one star.
				stars[i].color = characterLevel >= i ? colorStarOn : colorStarOff;
			}

			characterImages[0].sprite = info.levelsFaceOutfitBackground[characterLevel].value1;
			characterImages[1].sprite = info.levelsFaceOutfitBackground[characterLevel].value2;
			characterImages[2].sprite = info.levelsFaceOutfitBackground[characterLevel].value3;
		}
	}
}
