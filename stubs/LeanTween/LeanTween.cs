// Stand-in for LeanTween: starts tweens on transforms, alphas and values, and advances them every frame through Engine.BeforeUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static int lastFrame;

    /// <summary>
    /// The count is ignored here: tweens go into a list that grows without limit, unlike LeanTween,
    /// which sets up that many slots and refuses tweens beyond them.
    /// </summary>
    public static void init(int maxSimultaneousTweens) => Hook();

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, () => t.position, v => t.position = v, to);
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return Vector(rectTrans.gameObject, time, () => rectTrans.anchoredPosition, v => rectTrans.anchoredPosition = v, to);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, () => t.localPosition, v => t.localPosition = v, to);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Float(gameObject, time, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), to);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, () => t.localScale, v => t.localScale = v, to);
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, () => t.localEulerAngles, v => t.localEulerAngles = v, to);
    }

    public static LTDescr rotateX(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 0, to, time);

    public static LTDescr rotateY(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 1, to, time);

    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => RotateAxis(gameObject, 2, to, time);

    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        SpriteRenderer[] sprites = null;
        Graphic[] graphics = null;
        float[] starts = null;
        LTDescr d = new LTDescr(gameObject, time);
        d.begin = () =>
        {
            sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            graphics = gameObject.GetComponentsInChildren<Graphic>(true);
            starts = new float[sprites.Length + graphics.Length];
            for (int i = 0; i < sprites.Length; i++) starts[i] = sprites[i].color.a;
            for (int i = 0; i < graphics.Length; i++) starts[sprites.Length + i] = graphics[i].color.a;
        };
        d.apply = r =>
        {
            for (int i = 0; i < sprites.Length; i++) sprites[i].color = WithAlpha(sprites[i].color, starts[i] + (to - starts[i]) * r);
            for (int i = 0; i < graphics.Length; i++)
            {
                float from = starts[sprites.Length + i];
                graphics[i].color = WithAlpha(graphics[i].color, from + (to - from) * r);
            }
        };
        return Add(d);
    }

    public static LTDescr alpha(RectTransform rectTrans, float to, float time) => alpha(rectTrans.gameObject, to, time);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return Float(canvasGroup.gameObject, time, () => canvasGroup.alpha, a => canvasGroup.alpha = a, to);
    }

    public static LTDescr value(float from, float to, float time) => Value(null, from, to, time);

    public static LTDescr value(GameObject gameObject, float from, float to, float time) => Value(gameObject, from, to, time);

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        LTDescr d = new LTDescr(null, delayTime);
        d.onComplete = callback;
        return Add(d);
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
        {
            if (d.hasTarget && ReferenceEquals(d.target, gameObject)) d.done = true;
        }
        tweens.RemoveAll(d => d.done);
    }

    public static void cancel(RectTransform rectTransform) => cancel(rectTransform.gameObject);

    // The game calls cancelAll(gameObject): in Unity that binds to cancelAll(bool) through Object's bool conversion.
    public static void cancelAll(bool callComplete)
    {
        LTDescr[] all = tweens.ToArray();
        tweens.Clear();
        foreach (LTDescr d in all)
        {
            if (d.done) continue;
            d.done = true;
            if (callComplete) Call(d, () => d.onComplete?.Invoke());
        }
    }

    public static void pause(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
        {
            if (d.hasTarget && ReferenceEquals(d.target, gameObject)) d.paused = true;
        }
    }

    public static bool isTweening(GameObject gameObject)
    {
        CheckReset();
        return tweens.Exists(d => !d.done && d.hasTarget && ReferenceEquals(d.target, gameObject));
    }

    public static bool isTweening(RectTransform rectTransform) => isTweening(rectTransform.gameObject);

    public static float linear(float start, float end, float val) => start + (end - start) * val;

    public static float easeInOutQuad(float start, float end, float val) => start + (end - start) * LeanEase.Apply(LeanTweenType.easeInOutQuad, val);

    private static LTDescr Value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = new LTDescr(gameObject, time);
        d.isValue = true;
        d.from = from;
        d.to = to;
        return Add(d);
    }

    private static LTDescr Vector(GameObject gameObject, float time, Func<Vector3> get, Action<Vector3> set, Vector3 to)
    {
        Vector3 from = Vector3.zero;
        LTDescr d = new LTDescr(gameObject, time);
        d.begin = () => from = get();
        d.apply = r => set(from + (to - from) * r);
        d.distance = () => Vector3.Distance(from, to);
        return Add(d);
    }

    private static LTDescr Float(GameObject gameObject, float time, Func<float> get, Action<float> set, float to)
    {
        float from = 0f;
        LTDescr d = new LTDescr(gameObject, time);
        d.begin = () => from = get();
        d.apply = r => set(from + (to - from) * r);
        d.distance = () => Math.Abs(to - from);
        return Add(d);
    }

    private static LTDescr RotateAxis(GameObject gameObject, int axis, float to, float time)
    {
        Transform t = gameObject.transform;
        return Float(gameObject, time, () => axis == 0 ? t.localEulerAngles.x : axis == 1 ? t.localEulerAngles.y : t.localEulerAngles.z, a =>
        {
            Vector3 e = t.localEulerAngles;
            if (axis == 0) e.x = a;
            else if (axis == 1) e.y = a;
            else e.z = a;
            t.localEulerAngles = e;
        }, to);
    }

    private static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

    private static LTDescr Add(LTDescr d)
    {
        CheckReset();
        Hook();
        tweens.Add(d);
        return d;
    }

    private static void Hook()
    {
        Engine.BeforeUpdate -= Update;
        Engine.BeforeUpdate += Update;
    }

    // Engine.Reset restarts the frame count: tweens of the previous run are dropped.
    private static void CheckReset()
    {
        if (Time.frameCount < lastFrame) tweens.Clear();
        lastFrame = Time.frameCount;
    }

    private static void Update()
    {
        CheckReset();
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done || d.paused) continue;
            if (d.hasTarget && d.target == null)
            {
                d.done = true;
                continue;
            }
            Call(d, () => d.Advance(Time.deltaTime));
        }
        tweens.RemoveAll(d => d.done);
    }

    /// <summary>
    /// An exception in one tween ends only that tween and is logged, and the other tweens still
    /// advance this frame, whereas LeanTween runs its callbacks without catching anything.
    /// </summary>
    private static void Call(LTDescr d, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            d.done = true;
            Debug.LogException(e);
        }
    }
}
