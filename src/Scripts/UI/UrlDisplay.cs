/*
 * Holds only a serialized reference to a legacy UI Text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UrlDisplay : MonoBehaviour
{
     [SerializeField] private Text textField;
}
