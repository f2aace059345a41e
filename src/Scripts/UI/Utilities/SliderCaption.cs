/*
 * Shows a Slider's value as caption text: Awake writes the initial value, OnChange writes each
 * value passed in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderCaption : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI captionText;

    public void OnChange(float val)
    {
        captionText.text = val.ToString();
    }

    private void Awake()
    {
        captionText.text = GetComponent<Slider>().value.ToString();
    }
}
