/*
 * A left/right selector steps through a list of names, keeps the index between 0 and maxIndex-1,
 * reports changes through a callback and hides each arrow at its end of the range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class SettingController : MonoBehaviour
{
    [SerializeField] private Image captionImage;
    [SerializeField] private TextMeshProUGUI captionText;
    [SerializeField] private TextMeshProUGUI settingsText;
    [SerializeField] private ExtendedButton leftArrow;
    [SerializeField] private ExtendedButton rightArrow;

    private int maxIndex;
    private int currentIndex;
    private List<string> settingNames;
    private UnityAction<int> onChangeCallback;
    private bool isInteractable;

    /// <summary>
    /// currentIndex starts at 0, so a nonzero defaultIndex fires the callback during Init.
    /// isInteractable only controls whether the arrow images show.
    /// </summary>
    public void Init(int defaultIndex, int maxIndex, List<string> settingNames, UnityAction<int> onChangeCallback, bool isInteractable)
    {
        this.onChangeCallback = onChangeCallback;
        this.settingNames = settingNames;
        this.maxIndex = maxIndex;
        this.isInteractable = isInteractable;
        SetSetting(defaultIndex);
    }

    public void NextItem()
    {
        // Clamping stops at the ends: with maxIndex 3 at index 2, NextItem stays at 2 and no
        // callback fires.
        SetSetting(Mathf.Clamp(currentIndex + 1, 0, maxIndex - 1));
    }

    public void PreviousItem()
    {
        SetSetting(Mathf.Clamp(currentIndex - 1, 0, maxIndex - 1));
    }

    private void SetSetting(int index)
    {
        //fix random bug where the index is out of range
        index = Mathf.Clamp(index, 0, maxIndex - 1);

        // The callback runs only on a real change, and before currentIndex and the label update.
        if (currentIndex != index)
        {
            onChangeCallback.Invoke(index);
        }

        currentIndex = index;
        settingsText.text = settingNames[index];

        leftArrow.GetComponent<Image>().enabled = isInteractable && index > 0;
        rightArrow.GetComponent<Image>().enabled = isInteractable && index < (maxIndex - 1);
    }
}
