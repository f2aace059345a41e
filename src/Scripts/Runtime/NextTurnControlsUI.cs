/*
 * Shows either the next-turn button or a blocker object, and writes a localized error caption with
 * an icon that matches the error.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NextTurnControlsUI : MonoBehaviour
{
    public enum ENextTurnErrors
    {
        None,
        SELECT_TERRAFORM,
        NOT_ENOUGH_TRADEDEPOTS,
        NOT_ENOUGH_SHUTTLES,
        NOT_ENOUGH_TERRAFORMSLOTS,
        COMPLETE_OBJECTIVE,
    }

    public void DisplayError(ENextTurnErrors errorType)
    {
        if (errorType == ENextTurnErrors.None)
        {
            // None clears the text but leaves the last error icon in place.
            nextTurnButtonCaption.text = "";
        }
        else
        {
            nextTurnButtonCaption.text = LocalizationManager.GetTranslation("Tooltips/" + errorType.ToString(), true, 0, true);
            // Sprites are indexed from the first value after None, so COMPLETE_OBJECTIVE (5) uses
            // errorSprites[4]. The array needs one sprite per error, in declaration order.
            this.errorCaptionImage.sprite = errorSprites[((int)errorType - 1)];
        }
    }

    public void ToggleNextTurnButton(bool isOn)
    {
        this.nextTurnButton.gameObject.SetActive(isOn);
        this.blockerGO.gameObject.SetActive(!isOn);
    }

    [SerializeField]
    private Sprite[] errorSprites;
    [SerializeField]
    private Image errorCaptionImage;
    [SerializeField]
    private ExtendedButton nextTurnButton;
    [SerializeField]
    private GameObject blockerGO;
    [SerializeField]
    private TextMeshProUGUI nextTurnButtonCaption;
}
