/*
 * One tab of the book: a toggle in a shared group that shows or hides its page and reports each
 * change to the owner. Init joins the group, adds the listener, switches the toggle off, localises
 * the title and initialises the page. Refresh locks the tab when its colony mechanic is inactive,
 * by disabling or hiding the toggle and swapping the icon for a lock.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class BookUITab : MonoBehaviour
{
    [SerializeField]
    private BookUIPage page;
    [SerializeField]
    private ExtendedToggle toggle;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image iconLock;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private string titleKey;
    [SerializeField]
    private EColonyMechanics colonyMechanics;
    [SerializeField]
    private bool addLockToText;
    [SerializeField]
    private bool disableButtonCompletely;

    private PlayData playData;
    private UnityAction<bool, BookUITab> onValueChanged;

    public BookUIPage Page => page;
    public bool IsOpen => toggle.isOn;

    public void Init(PlayData playData, ToggleGroup toggleGroup, UnityAction<bool, BookUITab> onValueChanged)
    {
        this.playData = playData;
        this.onValueChanged = onValueChanged;
        toggle.group = toggleGroup;
        toggle.onValueChanged.AddListener(OnValueChanged);
        // Turned off after the listener is added, so a toggle that was on fires OnValueChanged and
        // hides its page.
        toggle.isOn = false;

        if (!string.IsNullOrEmpty(titleKey))
        {
            title.text = HelperTools.Localize(titleKey);
        }

        page?.Init(playData);
    }

    #region Button events
    public void OnOpenBook()
    {
        page?.OnOpenBook();
        Refresh();
    }
    #endregion

    public void Refresh()
    {
        // The Default mechanic is always usable; any other needs the play data to report it
        // active.
        bool isInteractable = colonyMechanics == EColonyMechanics.Default || playData.IsColonyMechanicsActive(colonyMechanics);

        // A locked tab is either made non-interactable or hidden entirely.
        if (!disableButtonCompletely)
        {
            toggle.interactable = isInteractable;
        }
        else
        {
            toggle.gameObject.SetActive(isInteractable);
        }

        icon?.gameObject.SetActive(isInteractable);
        iconLock?.gameObject.SetActive(!isInteractable);

        if (title != null)
        {
            title.color = isInteractable ? Color.white : new Color(1f, 1f, 1f, 0.6f);
        }

        if (addLockToText && title != null)
        {
            if (isInteractable)
            {
                title.text = HelperTools.Localize(titleKey);
            }
            else
            {
                title.text = "<sprite name=lock> " + HelperTools.Localize(titleKey);
            }
        }

        page?.Refresh();
    }

    public void Select()
    {
        toggle.isOn = true;
    }

    /// <summary>
    /// The owner is told first, then the page is shown or hidden.
    /// </summary>
    private void OnValueChanged(bool isOn)
    {
        onValueChanged?.Invoke(isOn, this);
        page?.Show(isOn);
    }
}
