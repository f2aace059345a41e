/*
 * Sets up one chapter tile. Init sets its look and clickability, adds the click action and
 * refreshes the notification badge; UpdateNotification can later refresh the badge alone, based on
 * the chapter's HasNotification.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Campaign {
    public class ChapterButton : MonoBehaviour {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private TextMeshProUGUI captionText;
        [SerializeField]
        private ExtendedButton button;
        [SerializeField]
        private Image chapterImage;
        [SerializeField]
        private Image checkmarkImage;
        [SerializeField]
        private GameObject notificationsGO;

        public void Init(bool interactable, int characterLevel, bool isCurrentChapter, Sprite backgroundSprite, CampaignInfo.Chapter chapter, CampaignData.MissionData missionData, UnityAction onClickAction) {
            // The checkmark marks chapters that are reachable but not the current one. Unreachable
            // chapters are half transparent, cannot be clicked and have no caption.
            checkmarkImage.enabled = !isCurrentChapter && interactable;
            button.interactable = interactable;
            canvasGroup.alpha = interactable ? 1 : 0.5f;
            captionText.text = interactable ? chapter.Mission.GetTitle(null) : "";
            chapterImage.sprite = backgroundSprite;
            chapterImage.GetComponent<RectTransform>().anchoredPosition = chapter.backgroundOffset;
            // AddListener adds the action on each call without removing earlier ones.
            button.onClick.AddListener(onClickAction);
            UpdateNotification(characterLevel, chapter, missionData);
        }
        
        public void UpdateNotification(int characterLevel, CampaignInfo.Chapter chapter, CampaignData.MissionData missionData) {
            notificationsGO.SetActive(chapter.HasNotification(characterLevel, missionData));
        }
    }
}
