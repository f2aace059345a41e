/*
 * On Start, sets every listed GameObject's active state to the enable flag, then invokes each
 * configured UnityEvent in array order.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnableOnAwake : MonoBehaviour
{
    [SerializeField] private bool enable = true;
    [SerializeField] private GameObject[] goToEnable;
    [SerializeField] private UnityEvent[] onStartActions;

    private void Start()
    {
        foreach (var t in goToEnable)
        {
            t.SetActive(enable);
        }

        if (onStartActions!=null)
        {
            foreach (var t in onStartActions)
            {
                t.Invoke();
            }
        }
    }
}
