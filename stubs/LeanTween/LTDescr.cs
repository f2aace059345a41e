// Stand-in for LeanTween's LTDescr: one tween (target, duration, delay, easing, callbacks), advanced by LeanTween each frame.
using System;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal bool hasTarget;
    internal float time;
    internal float delay;
    internal float passed;
    internal float speed;
    internal bool started;
    internal bool done;
    internal bool paused;
    internal bool ignoreTimeScale;
    internal bool isValue;
    internal float from;
    internal float to;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action begin;
    internal Action<float> apply;
    internal Func<float> distance;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal Action onStart;

    internal LTDescr(GameObject target, float time)
    {
        this.target = target;
        hasTarget = !ReferenceEquals(target, null);
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);

    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);

    public LTDescr setEaseInCubic() => setEase(LeanTweenType.easeInCubic);

    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);

    public LTDescr setEaseOutElastic() => setEase(LeanTweenType.easeOutElastic);

    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);

    public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        ignoreTimeScale = useUnScaledTime;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setPassed(float passed)
    {
        this.passed = passed;
        return this;
    }

    public LTDescr setSpeed(float speed)
    {
        this.speed = speed;
        return this;
    }

    public LTDescr pause()
    {
        paused = true;
        return this;
    }

    public LTDescr resume()
    {
        paused = false;
        return this;
    }

    internal void Advance(float dt)
    {
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return;
            dt = -delay;
            delay = 0f;
        }
        if (!started)
        {
            started = true;
            begin?.Invoke();
            if (speed > 0f && distance != null) time = distance() / speed;
            onStart?.Invoke();
        }
        passed += dt;
        float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        float eased = LeanEase.Apply(ease, ratio);
        apply?.Invoke(eased);
        onUpdate?.Invoke(isValue ? from + (to - from) * eased : eased);
        if (ratio >= 1f && !done)
        {
            done = true;
            onComplete?.Invoke();
        }
    }
}
