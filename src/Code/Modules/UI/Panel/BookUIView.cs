/*
 * Runs a book-style panel whose pages are chosen through tabs in a shared ToggleGroup. Init hooks
 * both close buttons to Hide, initialises every tab, selects the first tab and marks the book
 * open. Start waits for Init, then calls ToggleOpen(0) at the end of the frame. ToggleOpen
 * switches tabs while the book is open on another tab; otherwise it flips the open state and the
 * object's active state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookUIView : MonoBehaviour
{
    [SerializeField]
    private Button bCloseBack;
    [SerializeField]
    private ExtendedButton bCloseButton;
    [SerializeField]
    private ToggleGroup toggleGroup;
    [SerializeField]
    private BookUITab[] tabs;
    [SerializeField]
    private BookUITab[] sideTabs;

    private bool inited = false;
    private bool open = false;
    private PlayData playData;

    public bool IsOpen => open;

    public void Init(PlayData playData)
    {
        this.playData = playData;
        bCloseBack.onClick.AddListener(Hide);
        bCloseButton.onClick.AddListener(Hide);

        foreach (BookUITab tab in tabs)
        {
            tab.Init(playData, toggleGroup, OnTabChange);
        }

        // tabs must hold at least one entry.
        tabs[0].Select();

        open = true;
        gameObject.SetActive(true);
        inited = true;
    }

    #region Book logic

    /// <summary>
    /// Because Init has already selected tab 0, this ToggleOpen(0) finds that tab open and closes
    /// the book, so the panel starts hidden.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitUntil(() => inited);
        yield return new WaitForEndOfFrame();
        ToggleOpen(0);
    }

    public void ToggleSideTabOpen(int tabId)
    {
        ToggleOpen(0);
        if (!sideTabs[tabId].IsOpen)
        {
            sideTabs[tabId].Select();
        }
    }

    public void ToggleOpen(int tabId)
    {
        SoundPlayer.Instance.PlaySound(EUISoundType.PageFlip);

        // tabId is clamped into range; with 3 tabs, 7 becomes 2. If the book is open on another
        // tab, it only refreshes the tabs and switches, without closing.
        if (open && !tabs[Mathf.Clamp(tabId, 0, tabs.Length - 1)].IsOpen)
        {
            if (open)
            {
                foreach (BookUITab tab in tabs)
                {
                    tab.OnOpenBook();
                }
            }

            tabs[Mathf.Clamp(tabId, 0, tabs.Length - 1)].Select();
            return;
        }

        open = !open;

        if (open)
        {
            foreach (BookUITab tab in tabs)
            {
                tab.OnOpenBook();
            }
        }

        gameObject.SetActive(open);
        tabs[Mathf.Clamp(tabId, 0, tabs.Length - 1)].Select();
    }

    /// <summary>
    /// Does nothing when the book is already closed, so the page-flip sound is not played twice.
    /// </summary>
    public void Hide()
    {
        if (!open)
        {
            return;
        }

        SoundPlayer.Instance.PlaySound(EUISoundType.PageFlip);
        open = false;
        gameObject.SetActive(false);
    }
    #endregion

    private void OnTabChange(bool isOn, BookUITab tab)
    {

    }

    /// <summary>
    /// Returns the first tab page of type T, or null if none matches; sideTabs are not searched.
    /// </summary>
    public T GetPage<T>() where T : BookUIPage
    {
        foreach (BookUITab tab in tabs)
        {
            if (tab.Page && (tab.Page as T) != null)
            {
                return (tab.Page as T);
            }
        }

        return default(T);
    }

    public void RefreshMechanicsViews()
    {
        foreach (BookUITab tab in tabs)
        {
            tab.Page?.RefreshMechanicsViews();
        }
    }

    #region Event sounds

    public void OnPlaneClickSound()
    {
        SoundManager.Play(DataManager.Instance.mouseUpAudio, 0f);
    }

    #endregion Event sounds
}
