/*
 * Fills one comment row with a title, localized text, an avatar with initials, and a likes count.
 * One Init overload takes a plain name and uses a fixed orange title and the default avatar. The
 * other takes a commenter, using its color and custom avatar and falling back to the default
 * avatar. Nested replies get a 64 left padding, and top-level ones get 12.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoCommentUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Image avatar;
    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;
    [SerializeField] private Sprite defaultAvatar;
    [SerializeField] private TextMeshProUGUI defaultAvatarText;
    [SerializeField] private GameObject likesHolder;
    [SerializeField] private TextMeshProUGUI likesText;

    public void Init(string name, string textKey, bool isNested, int likesNum)
    {
        horizontalLayoutGroup.padding.left = isNested ? 64 : 12;
        title.text = name;
        title.color = new Color(253f / 255f, 154f / 255f, 106f / 255f);
        text.text = textKey.Localize();
        avatar.sprite = defaultAvatar;
        // The name must have at least two characters, or Substring throws. For example, "alex"
        // shows as "AL".
        defaultAvatarText.text = name.Substring(0, 2).ToUpper();
        defaultAvatarText.enabled = true;
        // The likes row is hidden for zero or negative counts. The text is still written either
        // way.
        likesHolder.SetActive(likesNum > 0);
        likesText.text = likesNum.ToString();
    }

    public void Init(Campaign.CampaignInfo.Commenter commenter, string textKey,bool isNested, int likesNum)
    {
        horizontalLayoutGroup.padding.left = isNested ? 64 : 12;
        text.text = textKey.Localize();
        title.color = commenter.titleColor;
        title.text = commenter.name;
        avatar.sprite = commenter.customAvatar != null ? commenter.customAvatar : defaultAvatar;
        defaultAvatarText.text = commenter.name.Substring(0, 2).ToUpper();
        // The initials are drawn only over the default avatar and are hidden when a custom avatar
        // is set.
        defaultAvatarText.enabled = commenter.customAvatar == null;
        likesHolder.SetActive(likesNum > 0);
        likesText.text = likesNum.ToString();
    }
}
