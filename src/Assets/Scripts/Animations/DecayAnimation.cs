/*
 * Plays a fading copy of its own object. The copy drifts by moveOffset and scales to scaleFactor,
 * then fades out and is destroyed, and only then does the callback run. Reverting does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DecayAnimation : IAnimation {
  [SerializeField] private float scaleFactor = 1.0f;
  [SerializeField] private Vector3 moveOffset = new Vector3(30, -80);


  private Transform animationHolder;
  private bool isRunning;


  public override bool IsRunning => isRunning;

  public void Init(Transform animationHolder) {
    this.animationHolder = animationHolder;
  }

  public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
  }

  public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
    StartCoroutine(AnimationCoroutine(onFinishCallback, preDelay, postDelay));
  }

  private IEnumerator AnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
    isRunning = true;

    // Realtime waits match the tweens' setIgnoreTimeScale, so waits and tweens run on the same
    // clock.
    if (ignoreTimeScale) {
      yield return new WaitForSecondsRealtime(preDelay);
    } else {
      yield return new WaitForSeconds(preDelay);
    }

    /** Create DecayingObject instance */
    RectTransform decayingObject = Instantiate(gameObject, animationHolder).GetComponent<RectTransform>();
    // The clone is created under the holder given to Init, so Init must be called first. It gets
    // unit scale, its sprite's pixel size and this object's position.
    decayingObject.transform.localScale = Vector3.one;
    decayingObject.sizeDelta = new Vector2(decayingObject.GetComponent<Image>().sprite.rect.width, decayingObject.GetComponent<Image>().sprite.rect.height);
    decayingObject.transform.position = transform.position;

    LeanTween.move(decayingObject.gameObject, transform.position + moveOffset, 1.5f).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(ignoreTimeScale);
    LeanTween.scale(decayingObject.gameObject, new Vector3(scaleFactor, scaleFactor, scaleFactor), 1.5f).setEase(LeanTweenType.easeOutCubic).setIgnoreTimeScale(ignoreTimeScale);

    // The fade starts 0.3 s into the 1.5 s move and scale. The clone is destroyed 0.3 + 0.7 +
    // postDelay seconds after those tweens begin.
    if (ignoreTimeScale) {
      yield return new WaitForSecondsRealtime(0.3f);
    } else {
      yield return new WaitForSeconds(0.3f);
    }


    LeanTween.alpha(decayingObject, 0, 1.5f).setEase(LeanTweenType.easeOutSine).setIgnoreTimeScale(ignoreTimeScale);

    if (ignoreTimeScale) {
      yield return new WaitForSecondsRealtime(0.7f + postDelay);
    } else {
      yield return new WaitForSeconds(0.7f + postDelay);
    }

    isRunning = false;

    Destroy(decayingObject.gameObject);

    onFinishCallback?.Invoke();
  }
}
