/*
 * Bobs an object between a recorded rest position and that position plus jumpAmount, moving
 * anchoredPosition for UI objects and transform position otherwise. Awake records the rest
 * position, and ResetAwakeLocation re-records it after the object is moved. StartAnimation is
 * ignored while a run is active. StopAnimation lets the current cycle finish before the callback.
 * StopAnimationImmediate halts coroutines and tweens at once, without the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class JumpingAnimation : IAnimation
{
    /// <summary>
    /// Assigned from a Vector2, so z is 0; the default lifts the object 5 units on y.
    /// </summary>
    [SerializeField] private Vector3 jumpAmount = new Vector2(0, 5);
    [SerializeField] private float animationPeriod = 0.4f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutCubic;
    [SerializeField] private bool startOnAwake;

    [SerializeField] private bool randomizeStart;

    private bool isAnimating;
    private UnityAction onFinishCallback;
    private Vector3 awakeLocation;

    public bool StartOnAwake { get => startOnAwake; set => startOnAwake = value; }

    private void Awake() {
        ResetAwakeLocation();
    }

    private void OnEnable()
    {
        if (startOnAwake)
        {
            // Clears the flag so the StartAnimation guard cannot reject this restart.
            isAnimating = false;
            StartAnimation(null);
        }
    }

    private void OnDisable()
    {
        // Unity stops this component's coroutines on disable, so the loop's callback is not
        // invoked. Clearing the flag lets the next start run.
        isAnimating = false;
    }

    public void ResetAwakeLocation() {
        if (GetComponent<RectTransform>() == null) {
            awakeLocation = transform.position;
        } else {
            // anchoredPosition is a Vector2, stored here with z 0.
            awakeLocation = GetComponent<RectTransform>().anchoredPosition;
        }
    }

    public override bool IsRunning => isAnimating;
    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
    }

    public void StartAnimation()  {
        StartAnimation(null);
    }

    public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f)
    {
        /** Animating */
        if (isAnimating) {
            return;
        }

        /** Register value */
        isAnimating = true;
        this.onFinishCallback = onFinishCallback;

        gameObject.SetActive(true);
        // SetActive cannot help when a parent is inactive, so the coroutine starts only if the
        // object is actually active in the hierarchy.
        if (gameObject.activeInHierarchy) {
          StartCoroutine(AnimationCoroutine(preDelay, postDelay));
        }
    }

    public void StopAnimation() {
      StopAnimation((UnityAction)null);
    }

    /// <summary>
    /// The pending callback is never invoked, because the coroutine that would call it is stopped.
    /// </summary>
    public void StopAnimationImmediate() {
      StopAllCoroutines();
      LeanTween.cancel(GetComponent<RectTransform>());
      StopAnimation((UnityAction)null);
    }

    public void StopAnimation(UnityAction onFinishCallback) {
      isAnimating = false;

      /** Register callback */
      if (onFinishCallback != null) {
        this.onFinishCallback = onFinishCallback;
      }
    }

    private IEnumerator AnimationCoroutine(float preDelay = 0f, float postDelay = 0f)
    {
        if (randomizeStart) {
          // Adds up to one animationPeriod of random delay (0–0.4s by default) so several
          // instances fall out of step.
          preDelay += Random.Range(0, animationPeriod);
        }

        yield return new WaitForSecondsRealtime(preDelay);

        // Each pass is up then down, 2 × animationPeriod. A stop is seen only between passes.
        while (isAnimating)
        {
            if (GetComponent<RectTransform>() != null)
            {
                LeanTween.move(GetComponent<RectTransform>(), awakeLocation + jumpAmount, animationPeriod).setEase(easeType);
                yield return new WaitForSecondsRealtime(animationPeriod);
                LeanTween.move(GetComponent<RectTransform>(), awakeLocation, animationPeriod).setEase(easeType);
                yield return new WaitForSecondsRealtime(animationPeriod);
            }
            else
            {
                LeanTween.move(gameObject, awakeLocation + jumpAmount, animationPeriod).setEase(easeType);
                yield return new WaitForSecondsRealtime(animationPeriod);
                LeanTween.move(gameObject, awakeLocation, animationPeriod).setEase(easeType);
                yield return new WaitForSecondsRealtime(animationPeriod);
            }
        }

        yield return new WaitForSecondsRealtime(postDelay);
        onFinishCallback?.Invoke();
    }
}
