/*
 * Pulses an Image's alpha back and forth between fromAlpha and toAlpha on a real-time loop until
 * StopAnimation clears isAnimating. Stopping is deferred: the loop notices only at a cycle
 * boundary, then waits postDelay and invokes the last stored callback. A new StartAnimation stops
 * the previous coroutine before starting another.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FadeAnimation : IAnimation
{
    [Range(0, 1)][SerializeField] private float fromAlpha = 0.5f;
    [Range(0, 1)][SerializeField] private float toAlpha = 1f;
    [SerializeField] private float animationPeriod = 0.2f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeInOutCubic;
    [SerializeField] private bool startOnEnable;

    private bool isAnimating;
    private UnityAction onFinishCallback;
    private Coroutine animationCoroutine;

  private void OnEnable() {
    if (startOnEnable) {
      // Reuses whatever callback was stored by an earlier start or stop, which is null on the
      // first enable.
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

        // Activated first because a coroutine cannot be started on an inactive object.
        gameObject.SetActive(true);
        if (animationCoroutine != null) {
            StopCoroutine(animationCoroutine);
        }
        animationCoroutine = StartCoroutine(AnimationCoroutine(preDelay, postDelay));
    }

    /// <summary>
    /// Only marks the loop to end; a null argument keeps the previously stored callback.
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

        Color backgroundColor = GetComponent<Image>().color;
        // Keeps the colour's RGB and resets only alpha to the starting value.
        GetComponent<Image>().color = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, fromAlpha);
        // One cycle lasts 2 × animationPeriod, 0.4s by default. Stopping mid-cycle still completes
        // that cycle before postDelay starts.
        while (isAnimating)
        {
            LeanTween.alpha(GetComponent<RectTransform>(), toAlpha, animationPeriod).setEase(easeType);
            yield return new WaitForSecondsRealtime(animationPeriod);
            LeanTween.alpha(GetComponent<RectTransform>(), fromAlpha, animationPeriod).setEase(easeType);
            yield return new WaitForSecondsRealtime(animationPeriod);
        }

        yield return new WaitForSecondsRealtime(postDelay);
        onFinishCallback?.Invoke();
    }
}
