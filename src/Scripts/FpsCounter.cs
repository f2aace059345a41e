/*
 * Serialized FPS text label, refresh rate defaulting to 1, and a timer.
 */
using TMPro;
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _fpsText;
    [SerializeField] private float _hudRefreshRate = 1f;
    private float _timer;
}
