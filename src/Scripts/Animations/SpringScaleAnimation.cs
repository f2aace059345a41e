/*
 * Plays a one-shot spring pulse: the object snaps to its default scale, tweens up to a peak, then
 * back down, optionally playing a sound, and calls a callback afterwards. Init sets the default
 * scale and the peak multiplier. StartAnimation runs the coroutine, or, on an inactive object
 * where a coroutine cannot start, snaps to the default scale and calls back at once. The z scale
 * is kept at 1 throughout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SpringScaleAnimation : IAnimation
{
    [SerializeField] private float fieldScaleModifier = 1.2f;
    [SerializeField] private float animationTime = .05f;
    [SerializeField] private bool playSound = false;

    /// <summary>
    /// Both stay 1 until Init changes them, which makes the peak use fieldScaleModifier.
    /// </summary>
    private float defaultScale = 1;
    private float scaleModifier = 1;

    public void Init(float scaleModifier, float defaultScale = 1f)
    {
        this.defaultScale = defaultScale;
        this.scaleModifier = scaleModifier;
    }

    public override bool IsRunning => LeanTween.isTweening(gameObject);

    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0)
    {
    }

    public override void StartAnimation(UnityAction onFinishCallback = null, float preDelay = 0, float postDelay = 0)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimationCoroutine(onFinishCallback, preDelay, postDelay));
        }
        else
        {
            transform.localScale = new Vector3(defaultScale, defaultScale, 1);
            onFinishCallback?.Invoke();
        }
    }

    private IEnumerator AnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f)
    { 
        yield return new WaitForSecondsRealtime(preDelay);

        if (playSound)
        {
            SoundPlayer.Instance.PlaySound(EUISoundType.GotResource);
        }

        transform.localScale = new Vector3(defaultScale, defaultScale, 1);
        // Peak scale: with both values at 1 the serialized fieldScaleModifier is used (1.2 by
        // default); otherwise it is defaultScale + 0.2 × scaleModifier, e.g. Init(2, 1.5) peaks at
        // 1.9.
        LeanTween.scale(gameObject, new Vector3(scaleModifier == 1 && defaultScale == 1 ? fieldScaleModifier : defaultScale + 0.2f * scaleModifier,
            scaleModifier == 1 && defaultScale == 1 ? fieldScaleModifier : defaultScale + 0.2f * scaleModifier, 1), animationTime)
            .setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(ignoreTimeScale);
        
        // The wait clock matches the tween's ignoreTimeScale setting, so the wait lasts as long as
        // the upward tween.
        if(ignoreTimeScale)
        {
            yield return new WaitForSecondsRealtime(animationTime);
        }
        else
        {
            yield return new WaitForSeconds(animationTime);
        }
        

        LeanTween.scale(gameObject, new Vector3(defaultScale, defaultScale, 1), animationTime).setEase(LeanTweenType.easeOutCubic)
            .setIgnoreTimeScale(ignoreTimeScale);
        if(ignoreTimeScale)
        {
            // postDelay is added to the wait after the downward tween, so the callback fires
            // animationTime + postDelay after that tween starts.
            yield return new WaitForSecondsRealtime(animationTime + postDelay);
        }
        else
        {
            yield return new WaitForSeconds(animationTime + postDelay);
        }
        onFinishCallback?.Invoke();
    }
}
