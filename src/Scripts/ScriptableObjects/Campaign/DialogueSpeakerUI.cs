/*
 * Shows one dialogue participant as a portrait panel built from a fixed array of images. Init
 * loads a character's portrait, background, outfit and tint into that array, then shows the panel
 * without animation. ToggleHighlight switches between full colour and a grayscale, scaled-down
 * look, and ToggleEnabled shows or hides the panel; while the panel is disabled, highlight changes
 * are ignored. Update swaps the border sprite while the typewriter effect plays, so the
 * highlighted speaker's frame changes during typing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PixelCrushers.DialogueSystem;

namespace Campaign
{
    public class DialogueSpeakerUI : MonoBehaviour
    {
        private const float ACTIVATION_ANIMATION_TIME = 0.5F;

        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private Material holoMaterial;
        [SerializeField] private Color grayscaleTint;
        [SerializeField] private TextMeshProUGUI titleText;

        /// <summary>
        /// Slots by index: 0 portrait, 1 background, 2 border, 3 caption, 4 outfit overlay. Init,
        /// SetPortrait and ToggleHighlight index slots 0, 2, 3 and 4 directly, so the array needs
        /// five entries.
        /// </summary>
        [SerializeField] private Image[] images;
        /// <summary>
        /// Index 0 is used while highlighted and speaking, 1 while highlighted and silent (Update),
        /// and 2 when dimmed (ToggleHighlight).
        /// </summary>
        [SerializeField] private Sprite[] borderVariants;
        [SerializeField] private Sprite[] captionVariants;
        [SerializeField] private float smallerScale;
        [SerializeField] private JumpingAnimation jumpingAnimation;
        [SerializeField] private Mask mask;
        [SerializeField] private Image maskImage;

        [SerializeField] public TextMeshProTypewriterEffect typewriterReference;
        public Image shadowImage;

        private bool isHighlighted = true;
        private bool isEnabled = true;
        private CampaignInfo.Character character;
        /// <summary>
        /// Set to 0.1 s each frame the typewriter plays and counted down afterwards, so the
        /// speaking border stays through gaps under 0.1 s between typed chunks.
        /// </summary>
        private float speakTimer;
        private Color tintColor;

        public CampaignInfo.Character Character => character;

        /// <summary>
        /// Case-insensitive, so "hero" matches a character id of "HERO".
        /// </summary>
        public bool IsSpeaker(string id) => character.id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase);

        private void Update()
        {
            if (isHighlighted && typewriterReference != null && images.Length > 2 && borderVariants.Length > 1) {
                images[2].sprite = borderVariants[typewriterReference.isPlaying || speakTimer > 0 ? 0 : 1];
                if (typewriterReference.isPlaying) {
                    speakTimer = 0.1F;
                }
                else if (speakTimer > 0) {
                    speakTimer -= Time.deltaTime;
                }
            }
        }

        public void ToggleHighlight(bool isOn, bool animate)
        {
            // A disabled panel keeps its current look until ToggleEnabled(true) is called.
            if (isEnabled == false) return;

            // Material and tint are reapplied even when the state is unchanged, because this loop
            // runs before the early return below.
            foreach (Image image in images)
            {
                if (image == null) continue;
                image.material = isOn ? null : grayscaleMaterial;
                image.color = isOn ? Color.white : grayscaleTint;
            }

            // Sprite swaps, animation and scaling run only on an actual change.
            if (isHighlighted == isOn) return;
            images[2].sprite = borderVariants[isOn ? 0 : 2];
            images[3].sprite = captionVariants[isOn ? 0 : 1];

            isHighlighted = isOn;
            if (isOn)
            {
                jumpingAnimation.StartAnimation();
            }
            else
            {
                jumpingAnimation.StopAnimationImmediate();
                // Resets the offset the jump animation may have left on the portrait.
                images[0].GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }

            if (animate)
                LeanTween.scale(gameObject, isOn ? Vector3.one : new Vector3(smallerScale, smallerScale, smallerScale), ACTIVATION_ANIMATION_TIME)
                        .setEase(LeanTweenType.easeOutCubic);
            else
                transform.localScale = isOn ? Vector3.one : new Vector3(smallerScale, smallerScale, smallerScale);
        }

        public void ToggleEnabled(bool isOn, bool animate)
        {
            isEnabled = isOn;

            if (animate)
            {
                // The panel is activated before scaling up so the tween is visible, and it is
                // deactivated only once the shrink completes.
                if (isOn) gameObject.SetActive(true);
                LeanTween.scale(gameObject, isOn ? Vector3.one : Vector3.zero, ACTIVATION_ANIMATION_TIME)
                        .setEase(LeanTweenType.easeOutCubic)
                        .setOnComplete(() => gameObject.SetActive(isOn));
            }
            else
            {
                // Cancels a running tween so its completion callback cannot later set a different
                // active state.
                LeanTween.cancel(gameObject);
                if (isOn) transform.localScale = Vector3.one;
                gameObject.SetActive(isEnabled);
            }
        }

        public void Init(CampaignInfo.Character character, Color tint, string mood, string outfit, bool hasInterference = false)
        {
            if (jumpingAnimation != null)
            {
                jumpingAnimation.StopAnimationImmediate();
                images[0].GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }

            tintColor = tint;
            images[0].color = tint;
            images[4].color = tint;
            // With interference, the portrait and outfit use the hologram material instead of the
            // default one.
            images[0].material = hasInterference ? holoMaterial : null;
            images[4].material = hasInterference ? holoMaterial : null;

            this.character = character;
            if (images.Length > 1 && images[1] != null)
                images[1].sprite = character.GetBackground(mood);
            // SetPortrait reads the character field, so it must be assigned first.
            SetPortrait(mood, outfit);

            if (titleText != null)
                titleText.text = character.Name;

            ToggleEnabled(true, false);
        }

        /// <summary>
        /// Needs Init to have set the character and tint, which this method reuses on each mood or
        /// outfit change.
        /// </summary>
        public void SetPortrait(string mood, string outfit = "")
        {
            images[0].sprite = character.GetPortrait(mood);
            if (shadowImage != null)
                shadowImage.sprite = images[0].sprite;
            if (images.Length > 1 && images[1] != null)
                images[1].sprite = character.GetBackground(mood);

            // An empty outfit name falls back to the character's default outfit for that mood.
            images[4].sprite = string.IsNullOrEmpty(outfit) ? character.GetDefaultOutfit(mood) : character.GetOutfit(outfit, mood);
            // The outfit image is hidden when no sprite is found.
            images[4].enabled = images[4].sprite != null;

            images[0].color = tintColor;
            images[4].color = tintColor;
        }
    }
}
