// Stand-in for LeanTween's extension methods on Transform and RectTransform.
using UnityEngine;

public static class LeanTweenExt
{
    public static LTDescr LeanMoveLocal(this Transform transform, Vector3 to, float time) => LeanTween.moveLocal(transform.gameObject, to, time);

    public static LTDescr LeanScale(this Transform transform, Vector3 to, float time) => LeanTween.scale(transform.gameObject, to, time);

    public static void LeanCancel(this RectTransform rectTransform) => LeanTween.cancel(rectTransform.gameObject);
}
