/*
 * Pulses an object's scale between 1 and animationScale on a real-time loop until StopAnimation
 * clears isAnimating, then waits postDelay and invokes the stored callback. Restarting stops the
 * old coroutine and cancels the object's tweens so two loops never drive the scale at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PulsingAnimation : IAnimation
{
    /// <summary>
    /// Peak x/y scale; z stays 1.
    /// </summary>
    [SerializeField] private float animationScale = 1.2f;
    [SerializeField] private float animationPeriod = 0.2f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeOutCubic;
    [SerializeField] private bool startOnEnable;

    private bool isAnimating;
    private UnityAction onFinishCallback;
    private Coroutine animationCoroutine;

  private void OnEnable() {
    if (startOnEnable) {
      // Reuses the callback stored by an earlier start or stop.
      StartAnimation(onFinishCallback);
    }
  }

    public override bool IsRunning => isAnimating;
    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
    }

    public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f)
    {
        /** Register values */
        isAnimating = true;
        this.onFinishCallback = onFinishCallback;

        gameObject.SetActive(true);
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
            // Cancels in-flight scale tweens from the stopped loop so they do not fight the new
            // one.
            LeanTween.cancel(gameObject);
        }
        animationCoroutine = StartCoroutine(AnimationCoroutine(preDelay, postDelay));
    }

    /// <summary>
    /// The loop ends only after its current cycle. A null argument keeps the old callback.
    /// </summary>
    public void StopAnimation(UnityAction onFinishCallback = null) {
      if (onFinishCallback != null) {
        this.onFinishCallback = onFinishCallback;
      }

      isAnimating = false;
    }

    private IEnumerator AnimationCoroutine(float preDelay = 0f, float postDelay = 0f)
    {
        yield return new WaitForSecondsRealtime(preDelay);

        // Any scale left from an earlier run is reset to 1 before pulsing.
        transform.localScale = Vector3.one;
        // One pulse takes 2 × animationPeriod, 0.4s by default.
        while (isAnimating)
        {
            LeanTween.scale(gameObject, new Vector3(animationScale, animationScale, 1), animationPeriod).setEase(easeType);
            yield return new WaitForSecondsRealtime(animationPeriod);
            LeanTween.scale(gameObject, Vector3.one, animationPeriod).setEase(easeType);
            yield return new WaitForSecondsRealtime(animationPeriod);
        }

        yield return new WaitForSecondsRealtime(postDelay);
        onFinishCallback?.Invoke();
    }
}
