/*
 * Animates a dialogue character portrait with a breathing bob, cycling expression sprites, and
 * scale tweens that show or hide it. Update drives three timers each frame. The breathing timer
 * flips direction every half period, the expression timer advances to the next sprite of the
 * current emotion, and an optional emotion timer falls back to the default emotion when it runs
 * out. The small portrait and the big highlight image are moved and given sprites in step, and
 * ToggleHighlightMode picks which one is visible. Talking keeps cycling only while a Dialogue
 * System subtitle typewriter is playing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Manages the display and behavior of a character in a game.
/// </summary>
public class StoryCharacterDisplay : MonoBehaviour
{
    /// <summary>
    /// The bob is exactly BREATHING_OFFSET at this image height and scales with height, so a
    /// 400-high image bobs 5 units.
    /// </summary>
    private const float REFERENCE_BREATHING_AVATAR_HEIGHT = 800.0f;
    private const float BREATHING_OFFSET = 10.0f;
    private const float AGREE_ANIMATION_PERIOD = 2;

    [SerializeField]
    private Image characterImage;

    [SerializeField]
    private Transform mainAvatarHolder;

    [SerializeField]
    private Image bigCharacterImage;

    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private Sprite[] normalSprites;

    [SerializeField]
    private Sprite[] laughSprites;

    [SerializeField]
    private Sprite[] agreeSprites;

    [SerializeField]
    private Sprite[] seriousSprites;

    [SerializeField]
    private Sprite[] talkSprites;

    #region State Properties

    /// <summary>
    /// Sets how long each sprite stays on screen, rolled again every time it is read: agree frames
    /// last 2 seconds, talk frames 0.15 to 0.2 seconds, and all other emotions 6 to 9 seconds.
    /// </summary>
    private float TotalExpressionDuration
    {
        get
        {
            return (currentEmotion) switch
            {
                ECharacterEmotion.Agree => AGREE_ANIMATION_PERIOD,
                ECharacterEmotion.Talk => Random.Range(0.15f, 0.2f),
                _ => Random.Range(6.0f, 9.0f),
            };
        }
    }

    public bool IsActive => !isHidden;

    #endregion

    private ECharacterEmotion currentEmotion;
    private ECharacterEmotion defaultEmotion;
    private float emotionDuration;
    private float expressionDuration;
    private int currentSpriteIndex;
    private float breathingTime;
    private bool isBreathingUp;
    /// <summary>
    /// Length of one half breath, up or down, in seconds.
    /// </summary>
    private float breathingTimePeriod = 4.0f;
    private bool isHidden;

    public void Show(UnityEngine.Events.UnityAction callback)
    {
        // isHidden, activation and the callback change only after the 0.5 second tween finishes.
        LeanTween.scale(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.5f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
        {
            isHidden = false;
            gameObject.SetActive(true);
            callback?.Invoke();
        });
    }

    public void Hide(UnityEngine.Events.UnityAction callback)
    {
        LeanTween.scale(gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
        {
            isHidden = true;
            gameObject.SetActive(false);
            callback?.Invoke();
        });
    }

    private void Awake()
    {
        // A random starting direction and phase keep several characters from bobbing in step.
        isBreathingUp = Random.Range(0, 2) == 0;
        breathingTime = Random.Range(0.0f, breathingTimePeriod);

        nameText.text = GetComponent<PixelCrushers.DialogueSystem.DialogueActor>().GetActorName();
    }

    private void Update()
    {
        breathingTime -= Time.deltaTime;
        if (breathingTime < 0.0f)
        {
            breathingTime = breathingTimePeriod;
            isBreathingUp = !isBreathingUp;
        }

        var breathingOffset = BREATHING_OFFSET * (this.characterImage.GetComponent<RectTransform>().rect.height / REFERENCE_BREATHING_AVATAR_HEIGHT);
        var bigBreathingOffset = BREATHING_OFFSET * (this.bigCharacterImage.GetComponent<RectTransform>().rect.height / REFERENCE_BREATHING_AVATAR_HEIGHT);

        // breathingTime/period falls from 1 to 0 over a half breath. With isBreathingUp the image
        // moves from the offset down to 0; otherwise it moves from 0 up to the offset.
        characterImage.transform.localPosition = new Vector3(0f, Mathf.Lerp(isBreathingUp ? 0f : breathingOffset, isBreathingUp ? breathingOffset : 0f, breathingTime / breathingTimePeriod));
        bigCharacterImage.transform.localPosition = new Vector3(0f, Mathf.Lerp(isBreathingUp ? 0f : bigBreathingOffset, isBreathingUp ? bigBreathingOffset : 0f, breathingTime / breathingTimePeriod));

        expressionDuration -= Time.deltaTime;
        // SetCurrentEmotion sets this timer to 0.01, so a new emotion shows its first sprite on
        // the next frame.
        if (expressionDuration <= 0.0f)
        {
            expressionDuration = TotalExpressionDuration;
            DisplayNextSprite();
        }

        // Zero means the current emotion has no time limit; only PlaySingleEmotion sets a positive
        // duration.
        if (emotionDuration > 0.0f)
        {
            emotionDuration -= Time.deltaTime;
            if (emotionDuration <= 0.0f)
            {
                emotionDuration = 0.0f;
                // Uses the forcing default of SetCurrentEmotion, so the default emotion replaces
                // even Talk.
                SetCurrentEmotion(defaultEmotion);
            }
        }
    }

    public void ToggleHighlightMode(bool isHighlight)
    {
        mainAvatarHolder.gameObject.SetActive(!isHighlight);

        bigCharacterImage.gameObject.SetActive(isHighlight);
        GetComponent<Image>().enabled = !isHighlight;
    }

    private void DisplayNextSprite()
    {
        // Talk ends once neither typewriter is playing. A missing player panel counts as idle,
        // while the NPC panel is read without a null check.
        if (currentEmotion == ECharacterEmotion.Talk)
        {
            var siblingControls = ((PixelCrushers.DialogueSystem.StandardDialogueUI)PixelCrushers.DialogueSystem.DialogueManager.Instance.dialogueUI).conversationUIElements;
            if (siblingControls.defaultPCSubtitlePanel == null || !siblingControls.defaultPCSubtitlePanel.GetTypewriter().isPlaying)
            {
                if (!siblingControls.defaultNPCSubtitlePanel.GetTypewriter().isPlaying)
                {
                    ResetEmotion();
                    return;
                }
            }
        }

        var emotionSprites = CurrentEmotions;
        if (emotionSprites.Length > 0)
        {
            // The index is -1 after an emotion change, so the first advance shows sprite 0. The
            // modulo wraps, so index 2 of 3 sprites goes to 0. An empty array leaves the current
            // sprite shown.
            currentSpriteIndex = (currentSpriteIndex + 1) % emotionSprites.Length;
            characterImage.sprite = emotionSprites[currentSpriteIndex];
            bigCharacterImage.sprite = emotionSprites[currentSpriteIndex];
        }
    }

    private Sprite[] CurrentEmotions
    {
        get
        {
            return (currentEmotion) switch
            {
                ECharacterEmotion.Agree => agreeSprites,
                ECharacterEmotion.Smile => laughSprites,
                ECharacterEmotion.Serious => seriousSprites,
                ECharacterEmotion.Talk => talkSprites,
                _ => normalSprites,
            };
        }
    }

    public void PlaySingleEmotion(ECharacterEmotion emotion)
    {
        // Smile lasts 3 seconds, and every other emotion lasts 2.
        var duration = 2.0f;
        if (emotion == ECharacterEmotion.Smile)
        {
            duration = 3.0f;
        }
        PlaySingleEmotion(emotion, duration);
    }

    public void PlaySingleEmotion(ECharacterEmotion emotion, float duration)
    {
        this.emotionDuration = duration;
        this.SetCurrentEmotion(emotion);
    }

    public void ResetEmotion()
    {
        this.SetCurrentEmotion(this.defaultEmotion);
    }

    /// <summary>
    /// With forceEmotion false an active Talk is kept. Only SetDefaultEmotion passes false, so a
    /// new default then waits for ResetEmotion or the emotion timer.
    /// </summary>
    private void SetCurrentEmotion(ECharacterEmotion emotion, bool forceEmotion = true)
    {
        if (currentEmotion == ECharacterEmotion.Talk && !forceEmotion)
        {
            return;
        }
        this.currentEmotion = emotion;
        this.expressionDuration = 0.01f;
        this.currentSpriteIndex = -1;
    }

    public void SetDefaultEmotion(ECharacterEmotion emotion)
    {
        // This stored default is what ResetEmotion and the expiring emotion timer return to.
        this.defaultEmotion = emotion;
        this.SetCurrentEmotion(emotion, false);
    }
}
