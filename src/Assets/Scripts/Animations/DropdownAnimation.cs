/*
 * Slides a UI element between an off-screen point and targetPosition. StartAnimation places it
 * off-screen and moves it in, and RevertAnimation moves it back out. Both set isRunning, so only
 * one slide runs at a time. Both also store the finish callback so that OnDisable can still
 * deliver it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class DropdownAnimation : IAnimation
{
    [SerializeField] private float animationTime = 0.2f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutCubic;
    [SerializeField] private LeanTweenType revertEaseType = LeanTweenType.easeInCubic;
    [SerializeField] private Vector2 targetPosition;
    [SerializeField] private EDirection moveDirection;
    /// <summary>
    /// When set, the off-screen point is targetPosition + deltPosition instead of a point derived
    /// from moveDirection.
    /// </summary>
    [SerializeField] private bool overrideDeltPosition;
    [SerializeField] private Vector2 deltPosition;
    /** Detail */
    private bool isRunning;
    private UnityAction onFinishCallback;
    public override bool IsRunning => isRunning;

    private void OnEnable() {

    }

    /// <summary>
    /// Disabling mid-slide clears the flag and still fires the stored callback, so a caller waiting
    /// on it is not left hanging and later calls are accepted again.
    /// </summary>
    private void OnDisable() {
        if (isRunning) {
            isRunning = false;
            onFinishCallback?.Invoke();
        }
    }

    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
        /** Animating, no need to do anything */
        if (isRunning) {
            // A call made while either slide is running is dropped, and its callback is never
            // invoked.
            return;
        }

        StopAllCoroutines();
        isRunning = true;
        StartCoroutine(ReverseAnimationCoroutine(onFinishCallback, preDelay, postDelay));
    }

    public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f) {
        /** Animating, no need to do anything */
        if (isRunning) {
            return;
        }

        StopAllCoroutines();
        isRunning = true;
        StartCoroutine(AnimationCoroutine(onFinishCallback, preDelay, postDelay));
    }

    private IEnumerator AnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
        /** Register callback */
        this.onFinishCallback = onFinishCallback;

        /** Set position to initial position (when dropdown appearing) */
        Vector2 position;
        if (overrideDeltPosition) {
            position = targetPosition + deltPosition;
        } else {
            // Top puts the element one rect height above the screen (screen 1920 and rect 300 give
            // y = 2220), Bottom one height below 0, Right one rect width past Screen.width, and
            // any other direction one width left of 0. The other axis keeps the target's value.
            position = (moveDirection == EDirection.Top || moveDirection == EDirection.Bottom) ? new Vector2(targetPosition.x, (moveDirection == EDirection.Top ? Screen.height + GetComponent<RectTransform>().rect.height : -GetComponent<RectTransform>().rect.height)) : new Vector2(moveDirection == EDirection.Right ? Screen.width + GetComponent<RectTransform>().rect.width : -GetComponent<RectTransform>().rect.width, targetPosition.y);
        }

        // The element is moved off-screen before the pre-delay, so it stays hidden while it waits.
        GetComponent<RectTransform>().anchoredPosition = position;


        /** Delay before start */
        if (ignoreTimeScale) {
            yield return new WaitForSecondsRealtime(preDelay);
        } else {
            yield return new WaitForSeconds(preDelay);
        }

        /** Animating */
        LeanTween.move(GetComponent<RectTransform>(), targetPosition, animationTime).setEase(easeType).setIgnoreTimeScale(ignoreTimeScale);

        /** Delay after finish */
        if (ignoreTimeScale) {
            // This waits for the tween's set duration rather than for tween completion, and
            // postDelay is added on top.
            yield return new WaitForSecondsRealtime(animationTime + postDelay);
        } else {
          yield return new WaitForSeconds(animationTime + postDelay);
        }

        /** End */
        isRunning = false;

        /** Register callback */
        onFinishCallback?.Invoke();
    }

    private IEnumerator ReverseAnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0)
    {
        /** Register callback */
        this.onFinishCallback = onFinishCallback;

        /** Delay before start */
        if (ignoreTimeScale) {
            yield return new WaitForSecondsRealtime(preDelay);
        } else {
            yield return new WaitForSeconds(preDelay);
        }

        /** Set end position */
        Vector2 endPosition;
        // This is computed after the pre-delay, so the exit point uses the screen and rect size at
        // that moment. It is the same point the opening slide starts from.
        if (overrideDeltPosition) {
            endPosition = targetPosition + deltPosition;
        } else {
            endPosition = (moveDirection == EDirection.Top || moveDirection == EDirection.Bottom) ? new Vector2(targetPosition.x, (moveDirection == EDirection.Top ? Screen.height + GetComponent<RectTransform>().rect.height : -GetComponent<RectTransform>().rect.height)) : new Vector2(moveDirection == EDirection.Right ? Screen.width + GetComponent<RectTransform>().rect.width : -GetComponent<RectTransform>().rect.width, targetPosition.y);
        }

        /** Animating */
        LeanTween.move(GetComponent<RectTransform>(), endPosition, animationTime).setEase(revertEaseType).setIgnoreTimeScale(ignoreTimeScale);

        /** Delay after finish */
        if (ignoreTimeScale) {
          yield return new WaitForSecondsRealtime(animationTime + postDelay);
        } else {
          yield return new WaitForSeconds(animationTime + postDelay);
        }

        /** End */
        isRunning = false;

        /** Register callback */
        onFinishCallback?.Invoke();
    }
}
