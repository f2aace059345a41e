/*
 * Writes a localized "TURN" title with a time sprite and the number into the text, then plays the
 * dropdown animation and reverts it from the animation's completion callback.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class TurnTitleDisplay:MonoBehaviour
{
   [SerializeField] private float displayTime=3;
   [SerializeField] private TextMeshProUGUI titleText;
   [SerializeField] private DropdownAnimation dropdownAnimation;
   public void DisplayTurn(int turnNumber)
   {
      titleText.text = $"{LocalizationManager.GetTranslation("TURN")} <sprite name=\"time\">{turnNumber}";
      dropdownAnimation.StartAnimation(()=>dropdownAnimation.RevertAnimation(null),0,displayTime);
   }
}
