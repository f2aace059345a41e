/*
 * Extends Unity's Button with hover highlighting (a LeanTween scale, an optional position offset
 * and font colours), pointer sounds, a keyboard hotkey and opacity fading. Pointer enter and exit
 * go through ToggleHighlight, which records isHighlighted. Pointer down and up react only while
 * the button is highlighted and interactable, and they set scale and position at once instead of
 * tweening. A press opens a 0.1 s window counted down in Update, and a release inside that window
 * has its up sound held back until the window closes, or played at once on disable.
 * DoStateTransition switches material and font colour when the button enters or leaves the
 * Disabled state.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Overrides the default OnPointer events of Unity buttons.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Image))]
[System.Serializable]
public class ExtendedButton : Button
{
    /// <summary>
    /// Seconds the mouse-up sound is held back after a mouse-down sound; Update counts
    /// remainingClickSoundTime down from this value.
    /// </summary>
    public const float DELAY_BETWEEN_UP_AND_DOWN_SOUNDS = 0.1f;

    public TextMeshProUGUI buttonText;

    public RectTransform targetRect;

    public Transform[] ignoreScalingObjects;

    /// <summary>
    /// Lets OnPointerEnter highlight the button and play the enter sound even while the button is
    /// not interactable.
    /// </summary>
    public bool ignoreInteractivityWhenHovering = false;

    public UnityEvent onMouseEnter;

    public UnityEvent onMouseExit;

    /// <summary>
    /// Pressing this key fires onClick from Update; KeyCode.None turns the hotkey off.
    /// </summary>
    public KeyCode alternativeKey;
    /// <summary>
    /// If any of these objects is active in the hierarchy, the hotkey press is ignored for that
    /// frame.
    /// </summary>
    public GameObject[] disableHotkeyIfActive;

    /// <summary>
    /// Scale of TargetRect while highlighted; a press shrinks it to the midpoint between this value
    /// and 1, so 1.2 gives 1.1.
    /// </summary>
    public float highlightScaleFactor = 1.2f;

    public bool animateScaling = true;

    /// <summary>
    /// Offset added to anchoredPosition while highlighted; zero turns off both the movement and the
    /// raycast padding change in ToggleHighlight.
    /// </summary>
    public Vector3 hoverMovement = Vector3.zero;

    public float animationDuration = .3f;

    /// <summary>
    /// When set, buttonText must be assigned, because ToggleHighlight writes its colour without
    /// checking it.
    /// </summary>
    public bool changeFontColor;
    public Color defaultFontColor;
    public Color highlightFontColor;
    public Color disabledFontColor;

    /// <summary>
    /// When false, the four sound properties below return DataManager's shared sounds and these
    /// fields are ignored.
    /// </summary>
    public bool customMouseAudio;
    public SoundInfo mouseDownAudio;
    public SoundInfo mouseUpAudio;
    public SoundInfo mouseEnterAudio;
    public SoundInfo mouseExitAudio;

    /// <summary>
    /// When set, changeImage must be assigned, because DoStateTransition writes its material
    /// directly.
    /// </summary>
    public bool changeMaterialWhenDisabled;
    public Material disabledMaterial;
    public Material enabledMaterial;
    public Image changeImage;

    private CanvasGroup canvasGroup;
    private bool isFaded = false;
    private bool isHighlighted = false;
    /// <summary>
    /// True while the hover offset is applied, so that ToggleHighlight moves the rect only when the
    /// highlight state actually changes.
    /// </summary>
    private bool isMoved = false;
    /// <summary>
    /// isPlayingClickSound marks the open window after a down sound, and playClickUpSound marks an
    /// up sound waiting for that window to close.
    /// </summary>
    private bool isPlayingClickSound = false;
    private bool playClickUpSound = false;
    private float remainingClickSoundTime;
    /// <summary>
    /// Anchored position without the hover offset, restored on exit and on press.
    /// </summary>
    private Vector3 hoverStartPosition;

    #region Accessors

    /// <summary>
    /// Returns the button's own sound when customMouseAudio is set, otherwise the global
    /// DataManager sound; the three properties below follow the same rule.
    /// </summary>
    private SoundInfo MouseDownAudio
    {
        get
        {
            if (!customMouseAudio)
            {
                return DataManager.Instance.mouseDownAudio;
            }

            return mouseDownAudio;
        }
    }

    private SoundInfo MouseUpAudio
    {
        get
        {
            if (!customMouseAudio)
            {
                return DataManager.Instance.mouseUpAudio;
            }

            return mouseUpAudio;
        }
    }

    private SoundInfo MouseEnterAudio
    {
        get
        {
            if (!customMouseAudio)
            {
                return DataManager.Instance.mouseEnterAudio;
            }

            return mouseEnterAudio;
        }
    }

    private SoundInfo MouseExitAudio
    {
        get
        {
            if (!customMouseAudio)
            {
                return DataManager.Instance.mouseExitAudio;
            }

            return mouseExitAudio;
        }
    }

    public bool IsFaded => isFaded;

    /// <summary>
    /// Falls back to this object's own RectTransform when none was assigned, and caches it in
    /// targetRect.
    /// </summary>
    public RectTransform TargetRect
    {
        get
        {
            if (targetRect == null)
            {
                targetRect = GetComponent<RectTransform>();
            }

            return targetRect;
        }
    }

    #endregion Accessors

    #region Pointer and click events

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        if (isHighlighted && interactable)
        {
            // The highlight tween is cancelled first so it cannot overwrite the pressed scale set
            // below.
            if (LeanTween.isTweening(TargetRect))
            {
                LeanTween.cancel(TargetRect);
            }

            if (hoverMovement != Vector3.zero)
            {
                TargetRect.anchoredPosition = hoverStartPosition;
            }

            // Scale feedback is given only when onClick has persistent listeners assigned in the
            // Inspector; listeners added through AddListener are not counted.
            if (onClick.GetPersistentEventCount() > 0)
            {
                TargetRect.localScale = new Vector3((highlightScaleFactor + 1) / 2, (highlightScaleFactor + 1) / 2, 1f);
            }

            isPlayingClickSound = true;
            remainingClickSoundTime = DELAY_BETWEEN_UP_AND_DOWN_SOUNDS;
            playClickUpSound = false;

            SoundManager.PlaySeparate(MouseDownAudio, true, 1f);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        if (isHighlighted && interactable)
        {
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.cancel(gameObject);
            }

            if (hoverMovement != Vector3.zero)
            {
                TargetRect.anchoredPosition = hoverStartPosition + hoverMovement;
            }

            if (onClick.GetPersistentEventCount() > 0)
            {
                TargetRect.localScale = new Vector3(highlightScaleFactor, highlightScaleFactor, 1f);
            }

            // If the down sound's window is still open, the up sound is handed to Update;
            // otherwise it plays now.
            if (isPlayingClickSound)
            {
                playClickUpSound = true;
            }
            else
            {
                SoundManager.PlaySeparate(MouseUpAudio, true, 1f);
            }
        }
    }

    /// <summary>
    /// Plays a held-back up sound when the window closes. For example, a release 0.04 s after the
    /// press plays about 0.06 s later.
    /// </summary>
    protected void Update()
    {
        if (isPlayingClickSound)
        {
            remainingClickSoundTime -= Time.deltaTime;
            if (remainingClickSoundTime <= 0f)
            {
                isPlayingClickSound = false;

                if (playClickUpSound)
                {
                    SoundManager.PlaySeparate(MouseUpAudio, true, 1f);
                    playClickUpSound = false;
                }
            }
        }

        // The hotkey needs an interactable button, a set key pressed this frame, and no global
        // input block.
        if (interactable && alternativeKey != KeyCode.None && Input.GetKeyDown(alternativeKey) && !GameManager.BlockUserInteraction)
        {
            if (disableHotkeyIfActive != null)
            {
                foreach (GameObject blocker in disableHotkeyIfActive)
                {
                    if (blocker.activeInHierarchy)
                    {
                        // Returning here leaves Update entirely; the sound timer above has already
                        // run for this frame.
                        return;
                    }
                }
            }

            SoundManager.PlaySeparate(MouseUpAudio, true, 1f);
            onClick.Invoke();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // ToggleFade changes the alpha only after this has cached the CanvasGroup.
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Drops the highlight without animation and plays any held-back up sound at once, since Update
    /// no longer runs on a disabled component.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        ToggleHighlight(false, false);
        isPlayingClickSound = false;

        if (playClickUpSound )
        {
            SoundManager.PlaySeparate(MouseUpAudio, true, 1f);
            playClickUpSound = false;
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (interactable || ignoreInteractivityWhenHovering)
        {
            ToggleHighlight(true, animateScaling);

            // Fires only when persistent listeners exist, so listeners added only at runtime are
            // not called.
            if (onMouseEnter.GetPersistentEventCount() > 0)
            {
                if (onMouseEnter != null)
                {
                    onMouseEnter.Invoke();
                }
            }
            
            SoundManager.PlaySeparate(MouseEnterAudio, true, 1f);
        }
    }

    /// <summary>
    /// The highlight is always removed and onMouseExit always fires; the exit sound plays only
    /// while the button is interactable.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        if (onMouseExit.GetPersistentEventCount() > 0)
        {
            if (onMouseExit != null)
            {
                onMouseExit.Invoke();
            }
        }

        if (interactable)
        {
            SoundManager.PlaySeparate(MouseExitAudio, true, 1f);
        }

        ToggleHighlight(false, animateScaling);
    }

    #endregion Pointer and click events

    /// <summary>
    /// After the base transition, Disabled applies disabledMaterial and disabledFontColor; every
    /// other state restores enabledMaterial and picks the highlight or default colour from
    /// isHighlighted.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        if (state == SelectionState.Disabled)
        {

            if (changeMaterialWhenDisabled)
            {
                changeImage.material = disabledMaterial;
            }

            if (changeFontColor && buttonText != null)
            {
                buttonText.color = disabledFontColor;
            }
        }
        else
        {
            if (changeMaterialWhenDisabled)
            {
                changeImage.material = enabledMaterial;
            }

            if (changeFontColor && buttonText != null)
            {
                buttonText.color = isHighlighted ? highlightFontColor : defaultFontColor;
            }
        }
    }

    private void ToggleHighlight(bool active, bool playAnimation = true)
    {
        isHighlighted = active;

        if (changeFontColor)
        {
            // A non-interactable button keeps disabledFontColor even while highlighted, which can
            // happen through ignoreInteractivityWhenHovering.
            buttonText.color = interactable ? (isHighlighted ? highlightFontColor : defaultFontColor) : disabledFontColor;
        }

        if (active)
        {
            HighlightFinished(true);
        }

        if (playAnimation)
        {
            if (LeanTween.isTweening(TargetRect))
            {
                LeanTween.cancel(TargetRect);
            }
        }

        if (playAnimation)
        {
            // The tween ignores Time.timeScale, so it still runs when the game is paused at scale
            // 0.
            LTDescr anim = LeanTween.scale(TargetRect, active ? new Vector3(highlightScaleFactor, highlightScaleFactor, 1f) : Vector3.one, animationDuration).
                setEase(LeanTweenType.easeOutExpo).setIgnoreTimeScale(true);

            if (!active)
            {
                anim.setOnComplete(() => HighlightFinished(false));
            }
        }
        else
        {
            TargetRect.localScale = active ? new Vector3(highlightScaleFactor, highlightScaleFactor, 1f) : Vector3.one;

            if (!active)
            {
                HighlightFinished(false);
            }
        }

        // The offset is applied only when the highlight state changes, so repeated enter calls do
        // not stack the offset.
        if (hoverMovement != Vector3.zero && active != isMoved)
        {
            isMoved = active;

            // The start position is recaptured only while no tween runs on TargetRect; otherwise
            // the stored one is kept.
            if(active && !LeanTween.isTweening(TargetRect))
            {
                hoverStartPosition = TargetRect.anchoredPosition;
            }

            if(GetComponent<Image>() != null)
            {
                if (active)
                {
                    // Raycast padding is (left, bottom, right, top), and negative values enlarge
                    // the hit area. The area is stretched back toward the old spot so the pointer
                    // stays over the moved button. For example, hoverMovement (0, 10) gives bottom
                    // padding -10.
                    GetComponent<Image>().raycastPadding = new Vector4(
                        hoverMovement.x > 0 ? -hoverMovement.x : 0,
                        hoverMovement.y > 0 ? -hoverMovement.y : 0,
                        hoverMovement.x < 0 ? hoverMovement.x : 0,
                        hoverMovement.y < 0 ? hoverMovement.y : 0);
                }
                else
                {
                    GetComponent<Image>().raycastPadding = new Vector4(0f, 0f, 0f, 0f);
                }
            }

            TargetRect.anchoredPosition = active ? hoverStartPosition + hoverMovement : hoverStartPosition;
        }
    }

    private void HighlightFinished(bool active)
    {

    }

    /// <summary>
    /// Lowers the opacity of the button.
    /// </summary>
    public void ToggleFade(bool active)
    {
        // isFaded is recorded even if no CanvasGroup has been cached yet.
        isFaded = active;

        if (canvasGroup != null)
        {
            canvasGroup.alpha = active ? 0.3f : 1f;
        }
    }
}
