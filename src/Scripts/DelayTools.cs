/*
 * Runs a callback at the end of the current frame through a coroutine on a DelayTools instance,
 * which Instance finds in the scene on first use and returns null when none exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class DelayTools : MonoBehaviour
{
    private static DelayTools instance;

    public static DelayTools Instance
    {
        get
        {
            if (instance==null)
            {
                instance=FindObjectOfType<DelayTools>();
            }
            return instance;
        }
    }
    
    
    public void DelayByFrame(UnityAction callback)
    {
        StartCoroutine(DelayByFrameCoroutine(callback));
    }

    IEnumerator DelayByFrameCoroutine(UnityAction callback)
    {
        yield return new WaitForEndOfFrame();
        callback();
    }
}
