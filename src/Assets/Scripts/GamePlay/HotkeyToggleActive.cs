/*
 * Each frame the configured key is first pressed, flips the assigned object between active and
 * inactive.
 */
using UnityEngine;

public class HotkeyToggleActive : MonoBehaviour
{
    [SerializeField] private KeyCode keyCode;
    [SerializeField] private GameObject objectToToggle;
    
    public void Update()
    {
        if (Input.GetKeyDown(keyCode))
        {
            objectToToggle.SetActive(!objectToToggle.activeSelf);
        }
    }
}
