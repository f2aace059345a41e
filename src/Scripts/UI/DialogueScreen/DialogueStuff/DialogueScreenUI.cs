/*
 * Opens the escape menu when Escape is pressed and the menu is hidden, bringing it to the front
 * first.
 */
using TMPro;
using UnityEngine;

public class DialogueScreenUI : MonoBehaviour
{
    [SerializeField] private GameObject escapeMenuHolder;
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !escapeMenuHolder.gameObject.activeSelf)
        {
            escapeMenuHolder.transform.SetAsLastSibling();
            escapeMenuHolder.SetActive(true);
        }
    }
}
