/*
 * Extends Unity's Toggle with hover and press feedback, font colour and material swaps, sounds and
 * a keyboard shortcut. Pointer enter and exit call ToggleHighlight, which records isHighlighted,
 * scales the object with a LeanTween tween or instantly, shifts targetRect by hoverMovement and
 * lifts ignoreScalingObjects out of the scaled hierarchy. Pointer down and up switch between a
 * halfway and a full highlight scale, and a short timer in Update keeps the up sound from
 * following the down sound too closely. With scaleWhenSelected, the value-changed listener keeps a
 * toggled-on control scaled after the pointer leaves.
 */
using LeTai.TranslucentImage;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Toggle with different feedback settings
/// </summary>
[System.Serializable][RequireComponent(typeof(Image))]
public class ExtendedToggle : Toggle
{
    /// <summary>
    /// Minimum gap in seconds between the down and up click sounds. A release 0.03 s after pressing
    /// holds the up sound back until Update counts the 0.1 s down, while a later release plays it
    /// at once.
    /// </summary>
    public const float DELAY_BETWEEN_UP_AND_DOWN_SOUNDS = 0.1f;

    public float highlightScaleFactor = 1.1f;
    public float animationDuration = 0.3f;

    /// <summary>
    /// Rect that moves when on Hover
    /// </summary>
    public RectTransform targetRect;

    /// <summary>
    /// Text on the Button (to change color when on highlighted state) 
    /// </summary>
    public TextMeshProUGUI buttonText;

    /// <summary>
    /// Scale Button when Toggle is selected even when the hover is done
    /// </summary>
    public bool scaleWhenSelected;
    /// <summary>
    /// These children are moved to this object's parent while highlighted so they keep their size,
    /// and moved back once the highlight has shrunk.
    /// </summary>
    public Transform[] ignoreScalingObjects;

    /// <summary>
    /// Hover movement
    /// </summary>
    public Vector3 hoverMovement = Vector3.zero;

    /// <summary>
    /// Animate the scaling
    /// </summary>
    public bool animateScaling;

    /// <summary>
    /// Callbacks
    /// </summary>
    public UnityEvent onMouseEnter, onMouseExit;

    /// <summary>
    /// Alternative Key to trigger the Toggle
    /// </summary>
    public KeyCode alternativeKey;

    /// <summary>
    /// Change the Font color - This needs the TextRef to be assigned {default, highlight, disabled}
    /// </summary>
    public bool changeFontColor;
    public Color defaultFontColor, highlightFontColor, disabledFontColor;

    /// <summary>
    /// Custom Audio for this Toggle
    /// </summary>
    public bool customMouseAudio;
    public SoundInfo mouseDownAudio, mouseUpAudio, mouseEnterAudio, mouseExitAudio;
    /// <summary>
    /// Each sound falls back to the shared DataManager default unless customMouseAudio is set.
    /// </summary>
    private SoundInfo MouseDownAudio { get { return customMouseAudio ? mouseDownAudio : DataManager.Instance.mouseDownAudio; } }
    private SoundInfo MouseUpAudio { get { return customMouseAudio ? mouseUpAudio : DataManager.Instance.mouseUpAudio; } }
    private SoundInfo MouseEnterAudio { get { return customMouseAudio ? mouseEnterAudio : DataManager.Instance.mouseEnterAudio; } }
    private SoundInfo MouseExitAudio { get { return customMouseAudio ? mouseExitAudio : DataManager.Instance.mouseExitAudio; } }

    /// <summary>
    /// Change the material if disabled
    /// </summary>
    public bool changeMaterialWhenDisabled;
    public Material disabledMaterial, enabledMaterial;
    public Image changeImage;

    private bool isHighlighted;
    private bool isMouseOver;
    private bool isMoved;
    /// <summary>
    /// Resting local position of targetRect, used as the base for every hover and press offset.
    /// </summary>
    private Vector3 hoverStartPosition;

    /// <summary>
    /// Click sound timer: isPlayingClickSound is true while the gap runs, playClickUpSound marks a
    /// deferred up sound, and remainingClickSoundTime counts down in Update.
    /// </summary>
    private bool isPlayingClickSound;
    private bool playClickUpSound;
    private float remainingClickSoundTime;

    private LTDescr hoverAnimationTween;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        // Press feedback applies only to a hovered, interactable toggle.
        if (isHighlighted && interactable)
        {
            // Any running scale tween is stopped first so it can't overwrite the press scale set
            // below.
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.cancel(gameObject);
            }

            // This scale is halfway between normal and highlight, so 1.1 gives 1.05, and the hover
            // offset is halved the same way.
            transform.localScale = new Vector3((highlightScaleFactor + 1) / 2.0f, (highlightScaleFactor + 1) / 2.0f, 1);

            if (hoverMovement != Vector3.zero)
            {
                TargetRect.localPosition = hoverStartPosition + (hoverMovement / 2.0f);
            }

            isPlayingClickSound = true;
            remainingClickSoundTime = DELAY_BETWEEN_UP_AND_DOWN_SOUNDS;
            playClickUpSound = false;
            if (MouseDownAudio) SoundManager.PlaySeparate(MouseDownAudio);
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

            transform.localScale = new Vector3(highlightScaleFactor, highlightScaleFactor, 1);

            if (hoverMovement != Vector3.zero)
            {
                TargetRect.localPosition = hoverStartPosition + hoverMovement;
            }

            // A release within the gap leaves the up sound for Update; otherwise the sound plays
            // now.
            if (isPlayingClickSound)
            {
                playClickUpSound = true;
            }
            else if (MouseUpAudio != null)
            {
                SoundManager.PlaySeparate(MouseUpAudio);
            }
        }
    }

    public void DoClickSound()
    {
        if (MouseUpAudio == null)
        {
            return;
        }

        isPlayingClickSound = true;
        playClickUpSound = true;
        remainingClickSoundTime = DELAY_BETWEEN_UP_AND_DOWN_SOUNDS;
        SoundManager.PlaySeparate(MouseUpAudio);
    }

    protected void Update()
    {
        if(isPlayingClickSound)
        {
            remainingClickSoundTime -= Time.deltaTime;

            if (remainingClickSoundTime <= 0)
            {
                isPlayingClickSound = false;

                if (playClickUpSound)
                {
                    if (MouseUpAudio != null)
                    {
                        SoundManager.PlaySeparate(MouseUpAudio);
                    }

                    playClickUpSound = false;
                }
            }
        }

        // The shortcut flips isOn like a click, which also fires onValueChanged. It is ignored
        // while GameManager blocks interaction or the toggle isn't interactable.
        if (interactable && alternativeKey != KeyCode.None && Input.GetKeyDown(alternativeKey) && !GameManager.BlockUserInteraction)
        {
            if (MouseUpAudio) SoundManager.PlaySeparate(MouseUpAudio);
            isOn = !isOn;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// On Toggle Changed
    /// </summary>
    /// <param name="active">state of the toggle</param>
    void OnValueChanged(bool active)
    {
        // With scaleWhenSelected and the pointer away, the highlight follows the value: switching
        // off shrinks it with animation, and switching on scales it up at once.
        if (!active && scaleWhenSelected && !isMouseOver)
        {
            ToggleHighlight(false, true);
        }

        if (active && scaleWhenSelected && !isMouseOver && !isHighlighted)
        {
            ToggleHighlight(true, false);
        }

        if (changeFontColor && buttonText != null)
        {
            buttonText.color = interactable? (isHighlighted || isOn ? highlightFontColor : defaultFontColor) : disabledFontColor;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Update doesn't run while disabled, so a pending up sound plays now instead of being
        // dropped.
        isPlayingClickSound = false;

        if (playClickUpSound)
        {
            SoundManager.PlaySeparate(MouseUpAudio);
            playClickUpSound = false;
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        isMouseOver = true;

        if (interactable && (onMouseEnter.GetPersistentEventCount() > 0) && onMouseEnter != null)
        {
            onMouseEnter.Invoke();
        }

        if (interactable)
        {
            SoundManager.PlaySeparate(MouseEnterAudio);
        }

        if (interactable)
        {
            // A selected scaleWhenSelected toggle is already highlighted, so hovering it changes
            // nothing.
            if (!isOn || !scaleWhenSelected)
            {
                ToggleHighlight(true, animateScaling);
            }
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        isMouseOver = false;

        if (interactable && (onMouseExit.GetPersistentEventCount() > 0) && onMouseExit != null)
        {
            onMouseExit.Invoke();
        }

        if (interactable)
        {
            SoundManager.PlaySeparate(MouseExitAudio);
        }

        // This step isn't gated on interactable, so a toggle made non-interactable while hovered
        // still returns to normal.
        if (!isOn || !scaleWhenSelected)
        {
            ToggleHighlight(false, animateScaling);
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        // The disabled state swaps in the disabled material and font colour. Any other state
        // restores the enabled material and picks the highlight or default colour.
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
                buttonText.color = (isHighlighted || isOn) ? highlightFontColor : defaultFontColor;
            }
        }
    }

    /// <summary>
    /// Cached target rect
    /// </summary>
    public RectTransform TargetRect
    {
        get
        {
            // Falls back to this object's own RectTransform when none is assigned.
            if (targetRect == null)
            {
                targetRect = GetComponent<RectTransform>();
            }

            return targetRect;
        }
    }

    /// <summary>
    /// Toggle the (Hover) state of the Button
    /// </summary>
    /// <param name="active">enter or exit</param>
    /// <param name="playAnimation">scale the button</param>
    private void ToggleHighlight(bool active, bool playAnimation = true)
    {
        isHighlighted = active;

        if (changeFontColor && buttonText != null)
        {
            buttonText.color = interactable ? (isHighlighted || isOn ? highlightFontColor : defaultFontColor) : disabledFontColor;
        }

        // Ignored objects are lifted out before growing. When shrinking, they go back only after
        // the shrink ends, through the tween's completion or right away when not animated.
        if (active)
        {
            HighlightFinished(true);
        }

        if (playAnimation)
        {
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.cancel(gameObject);
            }

            hoverAnimationTween = LeanTween.scale(GetComponent<RectTransform>(), active ? new Vector3(highlightScaleFactor, highlightScaleFactor, 1) : Vector3.one, animationDuration)
                .setEase(LeanTweenType.easeOutExpo)
                .setIgnoreTimeScale(true);  //for situations like pause, the menu buttons will scales, not trying to unpause the game (softlocking)

            if (!active)
            {
                hoverAnimationTween.setOnComplete(() => { HighlightFinished(false); });
            }
        }
        else
        {
            transform.localScale = active ? new Vector3(highlightScaleFactor, highlightScaleFactor, 1) : Vector3.one;

            if (!active)
            {
                HighlightFinished(false);
            }
        }

        // handle the movement of the target rect
        if (hoverMovement != Vector3.zero && active != isMoved)
        {
            // The check against isMoved keeps the offset from being applied twice, for example on
            // repeated enter events.
            isMoved = active;

            // The rest position is recorded only if targetRect isn't mid-tween, so an in-between
            // position isn't taken as the base.
            if (active && !LeanTween.isTweening(TargetRect))
            {
                hoverStartPosition = TargetRect.localPosition;
            }

            // The padding is applied only when targetRect has an Image, but it is set on this
            // object's own Image.
            if (TargetRect.GetComponent<Image>() != null)
            {
                if (active)
                {
                    // Negative raycast padding grows the hit area on the side the target moves
                    // away from. hoverMovement (0,10,0) gives (0,-10,0,0), which extends the
                    // bottom by 10, so the pointer stays inside after the move.
                    GetComponent<Image>().raycastPadding = new Vector4(hoverMovement.x > 0 ? -hoverMovement.x : 0, hoverMovement.y > 0 ? -hoverMovement.y : 0,
                        hoverMovement.x < 0 ? hoverMovement.x : 0, hoverMovement.y < 0 ? hoverMovement.y : 0);
                }
                else
                {
                    GetComponent<Image>().raycastPadding = new Vector4(0, 0, 0, 0);
                }
            }

            TargetRect.localPosition = active ? hoverStartPosition + hoverMovement : hoverStartPosition;
        }
    }

    /// <summary>
    /// Moving the objects to the parent before scaling keeps their current size. worldPositionStays
    /// keeps them in place on the screen both ways.
    /// </summary>
    private void HighlightFinished(bool active)
    {
        if (ignoreScalingObjects != null && ignoreScalingObjects.Length > 0)
        {
            foreach (var item in ignoreScalingObjects)
            {
                item.SetParent(active ? transform.parent : transform, true);
            }
        }
    }
}
