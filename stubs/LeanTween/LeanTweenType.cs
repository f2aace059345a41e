// Stand-in for LeanTween's LeanTweenType: the easing curves the game names, with their functions on a 0..1 ratio.
using System;

/// <summary>
/// Only these curves exist, and their numbers differ from LeanTween's, whose enum starts with
/// notUsed, so integer casts or stored values do not line up.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeOutQuart,
    easeOutSine,
    easeInOutSine,
    easeOutExpo,
    easeOutElastic,
    easeInBack,
    easeOutBack,
    easeSpring
}

internal static class LeanEase
{
    private const float Back = 1.70158f;

    public static float Apply(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return Cube(t - 1f) + 1f;
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * Cube(t - 1f);
            case LeanTweenType.easeOutQuart: return 1f - Cube(t - 1f) * (t - 1f);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case LeanTweenType.easeOutElastic:
                return t <= 0f ? 0f : t >= 1f ? 1f : (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
            case LeanTweenType.easeInBack: return (Back + 1f) * t * t * t - Back * t * t;
            case LeanTweenType.easeOutBack: return 1f + (Back + 1f) * Cube(t - 1f) + Back * (t - 1f) * (t - 1f);
            case LeanTweenType.easeSpring:
                return (float)((Math.Sin(t * Math.PI * (0.2 + 2.5 * t * t * t)) * Math.Pow(1 - t, 2.2) + t) * (1 + 1.2 * (1 - t)));
            default: return t;
        }
    }

    private static float Cube(float x) => x * x * x;
}
