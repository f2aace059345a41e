/*
 * Keeps a row of tab toggles in step with their content panels: each toggle change shows the
 * panels whose toggles are on and reports the change to a registered callback. OnClick must be
 * called before the toggle's change handler so that the callback can tell a user click apart from
 * a change made in code. Other methods hide tabs beyond the save slot count, dim inactive tabs,
 * and show or hide single tabs with an optional scale animation.
 */
using I2.Loc;


using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabsManager : MonoBehaviour
{
    [SerializeField]
    private ExtendedToggle[] tabToggles;
    [SerializeField]
    private GameObject[] content;
    [SerializeField]
    private AppearanceAnimation[] appearanceAnimations;

    private UnityAction<bool, int, bool> onChangeCallback;

    private int currentIndex;
    public int SelectedTab => currentIndex;

    public void InitCallback(UnityAction<bool, int, bool> callback)
    {
        onChangeCallback = callback;
    }

    /// <summary>
    /// Tab 0 is left untouched; tabs 1 to slots are shown and the rest hidden. With 4 toggles and
    /// slots 2, tabs 1 and 2 show and tab 3 hides.
    /// </summary>
    public void SetSaveSlots(int slots)
    {
        for (int i = 1; i < tabToggles.Length; i++)
        {
            tabToggles[i].gameObject.SetActive((i <= slots));
        }
    }

    /// <summary>
    /// Index of the tab last clicked, or -1 when no click is pending.
    /// </summary>
    private int clickIndex = -1;
    public void OnTabChange(int index)
    {
        currentIndex = index;
        // The third argument is true only if OnClick registered the same index first; the pending
        // click is cleared afterwards. Content panels are matched to toggles by index.
        onChangeCallback?.Invoke(tabToggles[index].isOn, index, (index == clickIndex));
        clickIndex = -1;
        
        for (int i = 0; i < content.Length; i++)
        {
            content[i].SetActive(tabToggles[i].isOn);
        }
    }
    public void OnClick (int index)
    {
        clickIndex = index;
    }
    
    public void SetTab(int index, bool isOn)
    {
        tabToggles[index].isOn = isOn;
    }

    public void ToggleInteractable(bool isInteractable)
    {
        int tabIndex = 0;
        foreach (var tab in tabToggles)
        {
            // The selected tab keeps its text and image visible even when tabs are not
            // interactable; the others are hidden.
            tab.buttonText.enabled = (tabIndex == currentIndex) || isInteractable;
            tab.image.enabled = (tabIndex == currentIndex) || isInteractable;
            tab.interactable = isInteractable;
            tabIndex++;
        }
    }

    public void EnableTabs(bool isOn, int startFromIndex = 0)
    {
        for (int i = startFromIndex; i < tabToggles.Length; i++)
        {
            tabToggles[i].gameObject.SetActive(isOn);
        }

        // When tabs are hidden, the first content panel is forced visible.
        if (!isOn)
        {
            content[0].SetActive(true);
        }
    }

    public void ToggleTab(int tabIndex, bool isEnabled)
    {
        // A tab being disabled is switched off first, so OnTabChange can hide its content.
        if (!isEnabled && tabToggles[tabIndex].isOn)
        {
            tabToggles[tabIndex].isOn = false;
        }

        // Nothing more happens when the tab is already in the requested visible state, which also
        // avoids restarting an animation.
        if (isEnabled == tabToggles[tabIndex].gameObject.activeSelf)
        {
            return;
        }

        // animate
        if (appearanceAnimations != null)
        {
            if (isEnabled)
            {
                if (appearanceAnimations[tabIndex].gameObject.activeInHierarchy)
                {
                    // The scale starts at zero before the appear animation plays.
                    tabToggles[tabIndex].transform.localScale = Vector3.zero;
                    tabToggles[tabIndex].gameObject.SetActive(true);
                    
                    appearanceAnimations[tabIndex].StartAnimation();
                }
                else
                {
                    // Enables without animation
                    tabToggles[tabIndex].transform.localScale = Vector3.one;
                    tabToggles[tabIndex].gameObject.SetActive(true);
                }
            }
            else
            {
                if (appearanceAnimations[tabIndex].gameObject.activeInHierarchy)
                {
                    // The tab is deactivated only when the reverse animation completes.
                    appearanceAnimations[tabIndex].RevertAnimation(() => tabToggles[tabIndex].gameObject.SetActive(false));
                }
                else
                {
                    // Disables without animation
                    tabToggles[tabIndex].gameObject.SetActive(false);
                }
            }
        }
        // change immediately
        else
        {
            tabToggles[tabIndex].gameObject.SetActive(isEnabled);
        }
    }
}
