/*
 * Pops a resource icon in, flies it to a target, then destroys it. Init sets the target, sprite
 * and size. StartAnimation runs the appearance animation with the pre-delay. When that ends, it
 * moves the object to the target over 0.5 s, waits 0.5 s plus postDelay, invokes the callback and
 * destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResourceAnimation : IAnimation {
  [SerializeField] private AppearanceAnimation scaleAnimation; // popping up animation
  [SerializeField] private Image spriteImage;

  private Transform targetTransform;

  private float sizeModifier = 1.0f;

  public void Init(Transform targetTransform, Sprite sprite, float sizeModifier) {
    this.targetTransform = targetTransform;
    this.sizeModifier = sizeModifier;
    
    spriteImage.sprite = sprite;
    scaleAnimation.Init(sizeModifier);
  }

  /// <summary>
  /// True while any LeanTween tween is active on this object.
  /// </summary>
  public override bool IsRunning => LeanTween.isTweening(gameObject);

  public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
  }

  public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f) {
    scaleAnimation.Init(sizeModifier);
    scaleAnimation.StartAnimation(() => {
      StartCoroutine(AnimationCoroutine(onFinishCallback, 0, postDelay));
    }, preDelay: preDelay);
  }

  private IEnumerator AnimationCoroutine(UnityAction onFinishCallback, float preDelay = 0, float postDelay = 0) {
    

    /** delay before start */
    if (ignoreTimeScale) {
      yield return new WaitForSecondsRealtime(preDelay);
    } else {
      yield return new WaitForSeconds(preDelay);
    }

    // The target position is read once here, so a target that moves afterwards is not followed.
    LeanTween.move(gameObject, targetTransform.position, 0.5f).setEase(LeanTweenType.easeOutQuad).setIgnoreTimeScale(ignoreTimeScale);

    if (ignoreTimeScale) {
      yield return new WaitForSecondsRealtime(0.5f + postDelay);
    } else {
      yield return new WaitForSeconds(0.5f + postDelay);
    }

    onFinishCallback?.Invoke();
    Destroy(gameObject);
  }
}
