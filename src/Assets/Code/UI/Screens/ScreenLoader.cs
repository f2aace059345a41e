/*
 * Registers each serialized screen with the UIManager singleton on Awake. It does nothing when no
 * UIManager instance exists yet.
 */
using UnityEngine;
using Unity.Services.Analytics;

public class ScreenLoader : MonoBehaviour
{
    [SerializeField]
    private UIScreen[] screens;

    private void Awake()
    {
        if (UIManager.Instance == null)
        {
            return;
        }

        foreach (var screen in screens)
        {
            UIManager.Instance.RegisterScreen(screen);
        }
    }
}
