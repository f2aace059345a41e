/*
 * Scales an object up from zero with a small overshoot and back down to zero, with
 * `StartAnimation` for appearing and `RevertAnimation` for disappearing. Both run as coroutines
 * hosted on `GameManager.Instance` when it exists, otherwise on this component. The `isAppearing`
 * and `isDisappearing` flags back `IsRunning` and make a repeated call of the same kind invoke its
 * callback at once. `OnDisable` fires the stored callback itself and bumps `disableCount`. Each
 * coroutine snapshots that counter so it skips its own callback if a disable happened while it was
 * waiting.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class AppearanceAnimation : IAnimation
{
    [SerializeField] private float animationTime = 0.2f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutCubic;
    [SerializeField] private bool playOnEnable;
    /// <summary>
    /// Target x/y scale at rest, set through Init. The first phase overshoots by 0.2, so with 1.0
    /// the object grows toward 1.2 and then settles at 1.0.
    /// </summary>
    private float sizeModifier = 1.0f;

    /** Detail */
    private bool isAppearing;
    private bool isDisappearing;
    private UnityAction onFinishCallback;
    /// <summary>
    /// Counts disables. A coroutine compares its start snapshot with this to know whether OnDisable
    /// already fired the callback.
    /// </summary>
    private int disableCount;

    /** Getter - Setter */
    public override bool IsRunning => isDisappearing || isAppearing;

    public void Init(float sizeModifier) {
        this.sizeModifier = sizeModifier;
    }

    private void OnEnable() {
        if (playOnEnable) {
            StartAnimation();
        }
    }

    /// <summary>
    /// Clears both flags and fires the last registered callback so a caller waiting on it is not
    /// left hanging. The increment makes any pending coroutine skip its own invoke.
    /// </summary>
    private void OnDisable() {
        disableCount++;
        if (isAppearing || isDisappearing) {
            isAppearing = false;
            isDisappearing = false;
            onFinishCallback?.Invoke();
        }
    }

    /// <summary>
    /// The callback is stored before the early return, so a later OnDisable fires this newest
    /// callback.
    /// </summary>
    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
        /** Register callback */
        this.onFinishCallback = onFinishCallback;

        /** Currently running revert animation, no need to do anything */
        if (isDisappearing) {
            onFinishCallback?.Invoke();
            return;
        }

        // Hosting the coroutine on GameManager lets it keep running after this object is
        // deactivated, since coroutines started on this component stop with its GameObject.
        if (GameManager.Instance != null) {
            GameManager.Instance.CoroutineStart(RevertAnimationCoroutine(onFinishCallback, preDelay, postDelay));
        } else {
            StartCoroutine(RevertAnimationCoroutine(onFinishCallback, preDelay, postDelay));
        }
    }

    public void StartAnimation() {
        StartAnimation(null);
    }

    public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f) {
        /** Register callback */
        this.onFinishCallback = onFinishCallback;

        /** Currently running start animation, no need to do anything */
        if (isAppearing) {
            onFinishCallback?.Invoke();
            return;
        }

        // On an inactive object nothing starts, and the callback is neither stored for a run nor
        // invoked here beyond the OnDisable path.
        if (gameObject.activeInHierarchy) {
            if (GameManager.Instance != null) {
                GameManager.Instance.CoroutineStart(AnimationCoroutine(onFinishCallback, preDelay, postDelay));
            } else {
                StartCoroutine(AnimationCoroutine(onFinishCallback, preDelay, postDelay));
            }
        }
    }

    private IEnumerator AnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0)
    {
        isAppearing = true;
        // Snapshot compared before invoking the callback.
        int startCount = disableCount;

        /** Delay before starting */
        if (ignoreTimeScale)
        {
            yield return new WaitForSecondsRealtime(preDelay);
        }
        else
        {
            yield return new WaitForSeconds(preDelay);
        }
        // Set only after the pre-delay, so the object keeps its current scale while waiting.
        transform.localScale = Vector3.zero;

        /** Scale animation - First phase */
        LeanTween.scale(gameObject, new Vector3(sizeModifier + 0.2f, sizeModifier + 0.2f, 1), animationTime).setEase(easeType).setIgnoreTimeScale(ignoreTimeScale);
        if (ignoreTimeScale)
        {
            // The callback fires halfway through the growth tween. With animationTime 0.2 and
            // postDelay 0 it fires 0.1s in, while the scale is still rising.
            yield return new WaitForSecondsRealtime(animationTime / 2.0f + postDelay);
        }
        else
        {
            yield return new WaitForSeconds(animationTime / 2.0f + postDelay);
        }

        /** Register callback */
        if (startCount == disableCount) onFinishCallback?.Invoke();


        /** Scale animation - Second phase */
        if (ignoreTimeScale)
        {
          // With postDelay 0 this wait ends just as the 0.2s growth tween does. A postDelay pushes
          // the shrink phase later.
          yield return new WaitForSecondsRealtime(animationTime / 2.0f);
        }
        else
        {
          yield return new WaitForSeconds(animationTime / 2.0f);
        }
        // Settles back to sizeModifier over another full animationTime. isAppearing is cleared as
        // soon as this tween starts, so IsRunning is false during the settle.
        LeanTween.scale(gameObject, new Vector3(sizeModifier, sizeModifier, 1), animationTime).setEase(easeType).setIgnoreTimeScale(ignoreTimeScale);


        /** End animation */
        isAppearing = false;
    }

    private IEnumerator RevertAnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0)
    {
        // Same disable-snapshot scheme as the appear coroutine.
        isDisappearing = true;
        int startCount = disableCount;
        /** Delay before starting */
        if (ignoreTimeScale)
        {
            yield return new WaitForSecondsRealtime(preDelay);
        }
        else
        {
            yield return new WaitForSeconds(preDelay);
        }

        /** Scale animation */
        LeanTween.scale(gameObject, Vector3.zero, animationTime).setEase(easeType).setIgnoreTimeScale(ignoreTimeScale);
        if (ignoreTimeScale)
        {
            // Waits for the whole shrink plus postDelay, e.g. 0.2 + 0.3 = 0.5s, before the
            // callback and the flag reset.
            yield return new WaitForSecondsRealtime(animationTime + postDelay);
        }
        else
        {
            yield return new WaitForSeconds(animationTime + postDelay);
        }


        /** Register callback */
        if (startCount == disableCount) onFinishCallback?.Invoke();


        /** End animation */
        isDisappearing = false;
    }
}
