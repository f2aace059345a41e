/*
 * Each frame, the canvas scaler matches height fully on screens narrower than 16:9 and balances
 * width and height otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasRatioAdjustment : MonoBehaviour
{
    [SerializeField] private CanvasScaler canvasScaler;
    const float widesScreenRatio = 16 / 9.0f;
    void Update()
    {
        float screenRatio = Screen.width / (float) Screen.height;
        canvasScaler.matchWidthOrHeight = screenRatio < widesScreenRatio ? 1 : 0.5f;
    }
}
