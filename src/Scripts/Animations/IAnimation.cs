/*
 * Base for animated components. Each one starts or reverts with an optional finish callback and
 * pre/post delays, and ignoreTimeScale chooses real or scaled time.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class IAnimation : MonoBehaviour
{
    [SerializeField] protected bool keepLocalPos;
    [SerializeField] protected bool ignoreTimeScale;
    [SerializeField] public abstract bool IsRunning { get; }

    public abstract void StartAnimation(UnityAction onFinishCallback = null, float preDelay = 0f, float postDelay = 0f);

    public abstract void RevertAnimation(UnityAction onFinishCallback = null, float preDelay = 0f, float postDelay = 0f);
}
