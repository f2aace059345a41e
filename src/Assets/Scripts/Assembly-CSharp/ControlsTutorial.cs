/*
 * Steps through a sequence of control hints, one per sprite, pairing each icon with localized
 * text; Show restarts at the first hint, and proceeding past the last one plays the appearance
 * animation in reverse and then hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ControlsTutorial : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image iconImage;
    [SerializeField] private AppearanceAnimation appearanceAnimation;
    [SerializeField] private Sprite[] iconSprites;
    private int index;


    public void Show()
    {
        gameObject.SetActive(true);
        appearanceAnimation.StartAnimation();
        index = 0;
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        iconImage.sprite = iconSprites[index];
        // Keys are one-based, so index 0 reads CONTROLS1.
        descriptionText.text = HelperTools.Localize("CONTROLS" + (index + 1), ELocalizationCategory.Tutorial);
    }

    public void OnProceedClick()
    {
        if(index + 1 >= iconSprites.Length)
        {
            appearanceAnimation.RevertAnimation(() => gameObject.SetActive(false), 0, 0);
            return;
        }

        index++;
        UpdateDisplay();
    }
}
