/*
 * Fills and shows one chat bubble. Main-character messages use the first color and sprite, right
 * alignment, 100 pixels of left padding and the avatar last; other speakers use the second
 * entries, left alignment and right padding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Campaign {
    public class ChatMessage : MonoBehaviour {
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI messageText;
        [SerializeField]
        private Image avatarImage;
        [SerializeField]
        private Image bgImage;
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;
        [SerializeField]
        private Color[] bgColors;
        [SerializeField]
        private Sprite[] bgSprites;

        public void Init(string title, string message, Sprite avatar, bool isMainCharacter) {
            titleText.text = title;
            messageText.text = message;
            avatarImage.sprite = avatar;
            bgImage.color = isMainCharacter ? bgColors[0] : bgColors[1];
            bgImage.sprite = isMainCharacter ? bgSprites[0] : bgSprites[1];
            layoutGroup.padding = new RectOffset(isMainCharacter ? 100 : 0, isMainCharacter ? 0 : 100, 0, 0);
            layoutGroup.childAlignment = isMainCharacter ? TextAnchor.LowerRight : TextAnchor.LowerLeft;
            // Sibling order inside the horizontal layout puts the avatar on the outer edge: first
            // for other speakers, last for the main character.
            if (!isMainCharacter) {
                avatarImage.transform.SetAsFirstSibling();
            }
            else {
                avatarImage.transform.SetAsLastSibling();
            }
            // The bubble activates itself once filled.
            gameObject.SetActive(true);
        }
    }
}
