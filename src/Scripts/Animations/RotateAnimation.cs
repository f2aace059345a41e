/*
 * Rocks a game object back and forth around one local axis with LeanTween. A coroutine waits an
 * optional real-time delay, reads the current angle, then keeps tweening to that angle plus
 * rotateAmount and back, each leg lasting animationPeriod. StartAnimation begins or restarts the
 * loop. StopAnimation only clears the running flag, so the loop ends after its current swing, and
 * the stored callback then fires after postDelay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class RotateAnimation : IAnimation
{
    /// <summary>
    /// Degrees added to the starting angle at the peak of each swing; e.g. a start of 30 with the
    /// default 10 swings between 30 and 40.
    /// </summary>
    [SerializeField] private float rotateAmount = 10;
    [SerializeField] private float animationPeriod = 0.2f;
    [SerializeField] private LeanTweenType easeType = LeanTweenType.easeInOutCubic;
    [SerializeField] private EAxis axis = EAxis.Z;
    [SerializeField] private bool startOnEnable = false;
    
    private bool isAnimating;
    /// <summary>
    /// Shared by StartAnimation, StopAnimation and OnEnable; the coroutine invokes whatever this
    /// holds when the loop ends.
    /// </summary>
    private UnityAction onFinishCallback;

    private float startingRotation;
    private Coroutine animationCoroutine;
    
    private void OnEnable()
    {
        if (startOnEnable)
        {
            StartAnimation(onFinishCallback);
        }
    }

    public override bool IsRunning => isAnimating;

    public override void RevertAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f)
    {
    }

    public override void StartAnimation(UnityAction onFinishCallback, float preDelay = 0f, float postDelay = 0f)
    {
        isAnimating = true;
        this.onFinishCallback = onFinishCallback;
        gameObject.SetActive(true);
        // A previous loop is stopped without running its callback, so a restart does not call the
        // finish callback for the old run.
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }
        animationCoroutine = StartCoroutine(AnimationCoroutine(preDelay, postDelay));
    }

    public void StopAnimation(UnityAction onFinishCallback = null)
    {
        if (onFinishCallback != null)
        {
            this.onFinishCallback = onFinishCallback;
        }

        isAnimating = false;
    }
    
    private IEnumerator AnimationCoroutine(float preDelay = 0f, float postDelay = 0f)
    {
        yield return new WaitForSecondsRealtime(preDelay);

        // Read after preDelay, so any rotation applied during the delay becomes the rest angle;
        // any axis other than X or Y falls back to Z, as in Rotate.
        startingRotation = axis switch
        {
            EAxis.X => transform.localEulerAngles.x,
            EAxis.Y => transform.localEulerAngles.y,
            _ => transform.localEulerAngles.z,
        };
        // The flag is only checked between full cycles, so after StopAnimation the object finishes
        // its return leg first, up to two animationPeriods later.
        while (isAnimating)
        {
            Rotate(gameObject, startingRotation + rotateAmount, animationPeriod).setEase(easeType);

            // Waits use real time, so the loop's pacing does not follow Time.timeScale.
            yield return new WaitForSecondsRealtime(animationPeriod);

            Rotate(gameObject, startingRotation, animationPeriod).setEase(easeType);

            yield return new WaitForSecondsRealtime(animationPeriod);
        }

        yield return new WaitForSecondsRealtime(postDelay);

        onFinishCallback?.Invoke();
    }

    private LTDescr Rotate(GameObject gameObject, float to, float time)
    {
        return axis switch
        {
            EAxis.Z => LeanTween.rotateZ(gameObject, to, time),
            EAxis.X => LeanTween.rotateX(gameObject, to, time),
            EAxis.Y => LeanTween.rotateY(gameObject, to, time),
            _ => LeanTween.rotateZ(gameObject, to, time),
        };
    }
}
