/*
 * Drives the chapter list of a campaign screen. Init stores the save data and the campaign
 * definition. It then decides for each chapter button whether it is visible and unlocked, and
 * wires it to a mission-click callback with that chapter's index. Show reactivates the screen and
 * refreshes each button's notification from the stored data. Init must run before Show, because
 * Show reads the fields Init sets. Buttons beyond the number of chapters are left untouched by the
 * refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Campaign;

namespace Campaign
{
	public class MissionSelectionScreen : MonoBehaviour
	{
		[SerializeField] private List<ChapterButton> chapterButtons;
		[SerializeField] private Sprite emptyBackground;
		[SerializeField] private Sprite backgroundSprite;
		[SerializeField] private Image backgroundImage;

		[SerializeField]
		private GameObject unreadFilesTipPopup;

		private CampaignInfo campaignInfo;
		private CampaignData campaignData;
		private bool haveDisplayedTipPopup = false;

		public void Show()
		{
			gameObject.SetActive(true);
			backgroundImage.sprite = backgroundSprite;

	        //update the currently not visited events so not to confuse player
	        //someone might come back after beating the missions they missed
	        //or read infos from the menu
	        UpdateNotifications();
		}
		
		private void UpdateNotifications()
	    {
	        int level = campaignData.GetCharacterLevel(campaignInfo);
	        for (int i = 0; i < chapterButtons.Count; i++)
	        {
	            if (i >= campaignInfo.chapters.Length)
	                break;
	            chapterButtons[i].UpdateNotification(level, campaignInfo.chapters[i], campaignData.GetMissionData(i));
	        }
	    }

		public void Init(CampaignData campaignData, CampaignInfo campaignInfo, UnityAction<int> onMissionClick)
		{
			this.campaignData = campaignData;
			this.campaignInfo = campaignInfo;

			backgroundImage.sprite = backgroundSprite;

			for (int i = 0; i < chapterButtons.Count; i++)
			{
				// A button is shown only if a chapter exists for it. Optional chapters stay hidden
				// until the current mission index reaches them, unless debug mode is on.
				chapterButtons[i].gameObject.SetActive(i < campaignInfo.chapters.Length && (!campaignInfo.chapters[i].Mission.isOptional || i <= campaignData.currentMissionIndex || GameManager.debugMode));
				if (i >= campaignInfo.chapters.Length)
					continue;

				// The for-loop variable is shared by every lambda, so each button captures its own
				// copy of the index.
				int index = i;
				// A chapter is unlocked when it has been reached (or debug mode is on) and it is
				// not flagged as locked. Locked buttons get the empty background instead of the
				// chapter art.
				chapterButtons[i].Init((i <= campaignData.currentMissionIndex || GameManager.debugMode) && campaignInfo.chapters[i].IsLocked == false, campaignData.GetCharacterLevel(campaignInfo), i == campaignData.currentMissionIndex || GameManager.debugMode,
					(i <= campaignData.currentMissionIndex || GameManager.debugMode) && campaignInfo.chapters[i].IsLocked == false ? campaignInfo.chapters[i].backgroundSprite : emptyBackground,
					campaignInfo.chapters[i], campaignData.GetMissionData(i),
					() => onMissionClick(index));
			}

			// The tip popup appears at most once per screen instance. It only appears when the
			// current mission index is 1 and the first chapter still has an unviewed, unlocked
			// file.
			if (haveDisplayedTipPopup == false && campaignData.currentMissionIndex == 1 && campaignInfo.chapters[0].HasNotification(campaignData.GetCharacterLevel(campaignInfo), campaignData.GetMissionData(0)))
			{
				haveDisplayedTipPopup = true;
				unreadFilesTipPopup.SetActive(true);
			}
		}
	}
}
