/*
 * Runs one shared modal dialog with a fixed set of button slots. Each Show overload either queues
 * itself, if a dialog is already up, or fills in the title, description and optional banner
 * through ShowMain. It then wires the buttons so a click calls Hide before the caller's action,
 * and activates the object. Hide puts the buttons back to interactable, releases pooled view items
 * and deactivates the object. After that it replays the most recently queued Show or, with nothing
 * queued, runs the single hide callback. CustomButtonDetails and ViewItemDetail carry per-button
 * and per-item data into the array-based overloads.
 */
using System.Collections.Generic;
using LeTai.Asset.TranslucentImage;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ModalDialog;


/// <summary>
/// Describes one dialog button: its label, an optional click action, whether it is interactable,
/// and whether a click leaves the dialog open; the shorter constructors default to interactable and
/// closing.
/// </summary>
public class CustomButtonDetails
{
    public string text;
    public UnityAction customAction;
    public bool isInteractable;
    public bool keepPopupAfterClick;

    public CustomButtonDetails(string text, UnityAction customAction, bool isInteractable)
    {
        this.text = text;
        this.customAction = customAction;
        this.isInteractable = isInteractable;
        this.keepPopupAfterClick = false;
    }

    public CustomButtonDetails(string text, UnityAction customAction, bool isInteractable, bool keepPopupAfterClick)
    {
        this.keepPopupAfterClick = keepPopupAfterClick;
        this.text = text;
        this.customAction = customAction;
        this.isInteractable = isInteractable;
    }

    public CustomButtonDetails(string text, UnityAction customAction)
    {
        this.text = text;
        this.customAction = customAction;
        isInteractable = true;
        this.keepPopupAfterClick = false;
    }

    public CustomButtonDetails(string text)
    {
        this.text = text;
        customAction = null;
        isInteractable = true;
        this.keepPopupAfterClick = false;
    }
}

public class ModalDialog : MonoBehaviour
{
    public bool IsShowing => isShowing;

    /// <summary>
    /// Binds the blur source only while it is still null. If no camera behaviour exists, the image
    /// is disabled and the source stays null, so the binding is retried on the next enable.
    /// </summary>
    private void OnEnable()
    {
        if (translucentImage != null && translucentImage.source == null)
        {
            if (GameInputHandler.Instance.CameraBehavior != null)
            {
                translucentImage.source = GameInputHandler.Instance.CameraBehavior.TranslucentSource;
                translucentImage.enabled = true;
            }
            else
            {
                translucentImage.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs only once, because bannerWidth is cached; later calls, even with another sprite or
    /// divisor, reuse the first size. Width is the smaller of the parent's inner width and the
    /// texture width over divideBy (integer division), and height keeps the texture's aspect.
    /// Example: parent 600 wide with 20 and 20 padding gives 560; a 1200x400 texture with divideBy
    /// 3 gives 400, so width 400 and height 400*400/1200 ≈ 133.3.
    /// </summary>
    private void RefreshBannerWidth(int divideBy)
    {
        if (bannerWidth == null)
        {
            RectTransform rect = (RectTransform)banner.rectTransform.parent;
            var layoutGroup = rect.GetComponent<VerticalLayoutGroup>();
            float width = rect.rect.width - layoutGroup.padding.left - layoutGroup.padding.right;
            bannerWidth = Mathf.Min(width, banner.sprite.texture.width / divideBy);
            banner.GetComponent<LayoutElement>().preferredHeight = (bannerWidth.Value * banner.sprite.texture.height) / banner.sprite.texture.width;
            banner.GetComponent<LayoutElement>().preferredWidth = bannerWidth.Value;
        }
    }

    /// <summary>
    /// isShowing is cleared first so that a replayed queued Show displays instead of queuing itself
    /// again. Buttons are made interactable again because SetButtons may have disabled some.
    /// </summary>
    public void Hide()
    {
        isShowing = false;
        foreach (ExtendedButton button in buttons)
            button.interactable = true;
        foreach (var item in viewItems)
            item.Kill();
        viewItems.Clear();
        gameObject.SetActive(false);
        // The queue is taken from its end, so the latest deferred dialog appears first. The hide
        // callback runs only when nothing is queued, and then only once.
        if (queuedDialogs.Count > 0)
        {
            queuedDialogs[queuedDialogs.Count - 1]();
            queuedDialogs.RemoveAt(queuedDialogs.Count - 1);
        }
        else if (hideAction != null)
        {
            hideAction();
            hideAction = null;
        }
    }

    /// <summary>
    /// Replaces any earlier callback rather than adding to it.
    /// </summary>
    public void AddHideCallback(UnityAction hideCallback)
    {
        hideAction = hideCallback;
    }

    private void AddToQueue(UnityAction hideCallback)
    {
        queuedDialogs.Add(hideCallback);
    }

    /// <summary>
    /// The description object is hidden for a null or empty description. The banner shows only when
    /// an id is given and DataManager returns a sprite for it.
    /// </summary>
    private void ShowMain(string title, string description, string bannerId = null, int divideBannerSizeBy = 3)
    {
        isShowing = true;
        titleText.text = title;
        descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(description));
        descriptionText.text = description;
        bool showBanner = !string.IsNullOrEmpty(bannerId);
        if (showBanner)
        {
            Sprite bannerSprite = DataManager.Instance.GetBannerSprite(bannerId);
            showBanner = bannerSprite != null;
            if (showBanner)
            {
                banner.sprite = bannerSprite;
                RefreshBannerWidth(divideBannerSizeBy);
            }
        }
        banner.gameObject.SetActive(showBanner);
    }

    /// <summary>
    /// Single-button form. A null label becomes "Ok". Hide is added before the custom action, so by
    /// the time that action runs, Hide may already have put a queued dialog on screen.
    /// </summary>
    public void Show(string title, string description, string text1 = null, UnityAction customAction1 = null)
    {
        if (isShowing)
        {
            AddToQueue(() =>
            {
                Show(title, description, text1, customAction1);
            });
            return;
        }
        ShowMain(title, description);
        if (text1 == null)
        {
            buttons[0].buttonText.text = "Ok";
        }
        else
        {
            buttons[0].buttonText.text = text1;
        }
        buttons[0].onClick.RemoveAllListeners();
        buttons[0].onClick.AddListener(Hide);
        if (customAction1 != null)
        {
            buttons[0].onClick.AddListener(customAction1);
        }
        buttons[1].gameObject.SetActive(value: false);
        buttons[2].gameObject.SetActive(value: false);
        gameObject.SetActive(value: true);
    }

    /// <summary>
    /// Two-button form; unlike the three-button form, it passes bannerId on to ShowMain.
    /// </summary>
    public void Show(string title, string description, string text1, UnityAction customAction1, string text2, UnityAction customAction2 = null, string bannerId = null)
    {
        if (isShowing)
        {
            AddToQueue(() =>
            {
                Show(title, description, text1, customAction1, text2, customAction2, bannerId);
            });
            return;
        }
        ShowMain(title, description, bannerId);
        buttons[0].buttonText.text = text1;
        buttons[0].onClick.RemoveAllListeners();
        buttons[0].onClick.AddListener(Hide);
        buttons[0].onClick.AddListener(customAction1);
        buttons[1].buttonText.text = text2;
        buttons[1].onClick.RemoveAllListeners();
        buttons[1].onClick.AddListener(Hide);
        if (customAction2 != null)
        {
            buttons[1].onClick.AddListener(customAction2);
        }
        buttons[1].gameObject.SetActive(value: true);
        buttons[2].gameObject.SetActive(value: false);
        gameObject.SetActive(value: true);
    }

    /// <summary>
    /// Three-button form; it never shows a banner.
    /// </summary>
    public void Show(string title, string description, string text1, UnityAction customAction1, string text2, UnityAction customAction2, string text3, UnityAction customAction3 = null)
    {
        if (isShowing)
        {
            AddToQueue(() =>
            {
                Show(title, description, text1, customAction1, text2, customAction2, text3, customAction3);
            });
            return;
        }
        ShowMain(title, description);
        buttons[0].buttonText.text = text1;
        buttons[0].onClick.RemoveAllListeners();
        buttons[0].onClick.AddListener(Hide);
        buttons[0].onClick.AddListener(customAction1);
        buttons[1].buttonText.text = text2;
        buttons[1].onClick.RemoveAllListeners();
        buttons[1].onClick.AddListener(Hide);
        buttons[1].onClick.AddListener(customAction2);
        buttons[1].gameObject.SetActive(value: true);
        buttons[2].buttonText.text = text3;
        buttons[2].gameObject.SetActive(value: true);
        buttons[2].onClick.RemoveAllListeners();
        buttons[2].onClick.AddListener(Hide);
        if (customAction3 != null)
        {
            buttons[2].onClick.AddListener(customAction3);
        }
        gameObject.SetActive(value: true);
    }

    public void Show(string title, string description, CustomButtonDetails[] buttonDetails, string bannerId = null)
    {
        if (isShowing)
        {
            AddToQueue(() =>
            {
                Show(title, description, buttonDetails, bannerId);
            });
            return;
        }
        ShowMain(title, description, bannerId);
        SetButtons(buttonDetails);
        gameObject.SetActive(value: true);
    }

    /// <summary>
    /// View items are attached before delegating. The inner Show still sees isShowing false, so it
    /// shows at once instead of queuing.
    /// </summary>
    public void Show(string title, string description, ViewItemDetail[] viewItemDetails, CustomButtonDetails[] buttonDetails, string bannerId = null)
    {
        if (isShowing)
        {
            AddToQueue(() =>
            {
                Show(title, description, viewItemDetails, buttonDetails, bannerId);
            });
            return;
        }
        SetViewItems(viewItemDetails);
        Show(title, description, buttonDetails, bannerId);
    }

    /// <summary>
    /// Details beyond the number of slots are ignored, and slots beyond the details are hidden. For
    /// example, two details with three slots leaves slot 2 inactive. With keepPopupAfterClick, no
    /// Hide listener is added, so the dialog stays open after the action.
    /// </summary>
    private void SetButtons(CustomButtonDetails[] buttonDetails)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            if (i < buttonDetails.Length)
            {
                buttons[i].buttonText.text = buttonDetails[i].text;
                buttons[i].onClick.RemoveAllListeners();
                if (!buttonDetails[i].keepPopupAfterClick)
                {
                    buttons[i].onClick.AddListener(Hide);
                }

                if (buttonDetails[i].customAction != null)
                {
                    buttons[i].onClick.AddListener(buttonDetails[i].customAction);
                }
                buttons[i].interactable = buttonDetails[i].isInteractable;
                buttons[i].gameObject.SetActive(value: true);
            }
            else
            {
                buttons[i].gameObject.SetActive(value: false);
            }
        }
    }

    /// <summary>
    /// Each item comes from the pool by its poolId and goes into rtContainer. rtButtons is then
    /// moved to the last sibling so the buttons stay after every item in the layout. The items are
    /// recorded so that Hide can Kill them.
    /// </summary>
    private void SetViewItems(ViewItemDetail[] viewItemDetails)
    {
        foreach (var item in viewItemDetails)
        {
            var viewItem = Pool.Get<ModalDialogViewItem>(item.poolId);
            viewItem.Init(item);
            viewItem.gameObject.SetActive(true);
            viewItem.transform.SetParent(rtContainer);
            rtButtons.SetAsLastSibling();
            viewItems.Add(viewItem);
        }
    }

    [SerializeField]
    private RectTransform rtContainer;
    [SerializeField]
    private RectTransform rtButtons;
    [SerializeField]
    private TranslucentImage translucentImage;
    public TextMeshProUGUI titleText;
    public Image banner;
    public TextMeshProUGUI descriptionText;
    public ExtendedButton[] buttons;
    /// <summary>
    /// Gate that decides whether a Show call displays now or is deferred.
    /// </summary>
    private bool isShowing;
    private UnityAction hideAction;
    /// <summary>
    /// Stays null until the first banner is sized, then holds that width for the life of the
    /// component.
    /// </summary>
    private float? bannerWidth;
    /// <summary>
    /// Deferred Show calls, replayed one per Hide from the end of the list.
    /// </summary>
    private List<UnityAction> queuedDialogs = new List<UnityAction>();
    private List<ModalDialogViewItem> viewItems = new List<ModalDialogViewItem>();

    /// <summary>
    /// Data for one pooled row in the dialog: poolId selects what Pool.Get returns, and the sprite
    /// and texts go to that item's Init. The four-argument constructor packs the title and text
    /// into a two-element array.
    /// </summary>
    public class ViewItemDetail
    {
        public string poolId;
        public Sprite sprite;
        public string[] texts;

        public ViewItemDetail(string id, Sprite sprite, string title, string text)
        {
            this.poolId = id;
            this.sprite = sprite;
            this.texts = new string[] { title, text };
        }

        public ViewItemDetail(string id, Sprite sprite, params string[] texts)
        {
            this.poolId = id;
            this.sprite = sprite;
            this.texts = texts;
        }
    }
}
