/*
 * Only holds inspector references: a string whitelist and a blocking popup.
 */
using UnityEngine;

public class WebGlBlocker : MonoBehaviour
{
    [SerializeField] private string[] whitelist;
    [SerializeField] private GameObject blockingPopup;
}
