/*
 * A generic pooled UI item that places sprites and strings into its image and text slots by index,
 * and shows a tooltip while the pointer is over it. Callers build a Detail and take an instance
 * from Pool by its poolId through InitNew or InitNewWithKill. They later call Kill, which returns
 * the object under that same id and clears the stored detail and tooltip mode. The button and
 * toggle subclasses override Kill to clear their own state before calling this one.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ViewPoolItemUI : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    /// <summary>
    /// Holds one item's content: the pool id it belongs to, plus sprites and texts placed by index
    /// into the matching slots. Constructors that take no sprites or texts use empty arrays, so
    /// Init can read Length directly.
    /// </summary>
    public struct Detail
    {
        public string poolId;

        public Sprite[] sprites;

        public string[] texts;

        public Detail(string poolId)
        {
            this.poolId = poolId;
            this.sprites = new Sprite[0];
            this.texts = new string[0];
        }
        public Detail(string poolId, Sprite[] sprites, string[] texts)
        {
            this.poolId = poolId;
            this.sprites = sprites;
            this.texts = texts;
        }
        public Detail(string poolId, params Sprite[] sprites)
        {
            this.poolId = poolId;
            this.sprites = sprites;
            this.texts = new string[0];
        }
        public Detail(string poolId, params string[] texts)
        {
            this.poolId = poolId;
            this.sprites = new Sprite[0];
            this.texts = texts;
        }
        /// <summary>
        /// The single sprite becomes slot 0, and the texts follow as given.
        /// </summary>
        public Detail(string poolId, Sprite sprite, params string[] texts)
        {
            this.poolId = poolId;
            this.sprites = new Sprite[] { sprite };
            this.texts = texts;
        }
    }


    [SerializeField]
    private Image[] images;

    [SerializeField]
    private TextMeshProUGUI[] texts;

    [SerializeField]
    private TooltipArea tooltip;

    /// <summary>
    /// When set, an unused image slot has its whole GameObject switched off rather than only the
    /// Image component. disableGO_Text does the same for text slots.
    /// </summary>
    [SerializeField]
    private bool disableGO_Image;

    [SerializeField]
    private bool disableGO_Text;


    private Detail detail;

    
    public void Init(Detail detail, RectTransform parent = null, bool setActive = true)
    {
        this.detail = detail;

        // Slot i shows sprite i when one exists, and extra slots are hidden. Example: 3 images and
        // 1 sprite show image 0 and hide images 1 and 2. A hidden slot keeps its old sprite, since
        // only shown slots are assigned.
        for (int i = 0; i < images.Length; i++)
        {
            bool fine = detail.sprites.Length > i;
            if (fine) images[i].sprite = detail.sprites[i];
            if (disableGO_Image)
                images[i].gameObject.SetActive(fine);
            else
                images[i].enabled = fine;
        }

        for (int i = 0; i < texts.Length; i++)
        {
            bool fine = detail.texts.Length > i;
            if (fine) texts[i].text = detail.texts[i];
            if (disableGO_Text)
                texts[i].gameObject.SetActive(fine);
            else
                texts[i].enabled = fine;
        }

        // A null parent keeps the current parent. Passing setActive false lets the caller finish
        // setup before the item appears.
        if (parent != null)
            transform.SetParent(parent);
        if (setActive)
            gameObject.SetActive(true);
    }
    /// <summary>
    /// Returns false and null when index is at or past the slot count.
    /// </summary>
    public bool TryGetImage(int index, out Image image)
    {
        if (images.Length > index)
        {
            image = images[index];
            return true;
        }
        image = null;
        return false;
    }
    public bool TryGetText(int index, out TextMeshProUGUI text)
    {
        if (texts.Length > index)
        {
            text = texts[index];
            return true;
        }
        text = null;
        return false;
    }

    /// <summary>
    /// Будет вызываться, когда тултип включится, чтобы сгенерить и выставить сообщение
    /// </summary>
    public void InitTooltip(Func<string> onTooltip)
    {
        // A missing tooltip makes this do nothing. A null delegate switches the tooltip off rather
        // than keeping the previous delegate.
        if (tooltip)
        {
            if (onTooltip != null)
            {
                tooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
                tooltip.Init(onTooltip);
            }
            else
            {
                tooltip.tooltipType = TooltipArea.ETooltipType.None;
            }
        }
    }
    public bool TryGetTooltip(out TooltipArea tooltipArea)
    {
        if (tooltip)
        {
            tooltipArea = tooltip;
            return true;
        }
        tooltipArea = null;
        return false;
    }

    /// <summary>
    /// Show and hide follow pointer enter and exit directly; an item without a tooltip ignores
    /// both.
    /// </summary>
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (tooltip)
            tooltip.ShowTooltip();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (tooltip)
            tooltip.HideTooltip();
    }

    public virtual void Kill()
    {
        // Uses the poolId stored by the last Init. The detail is then reset and the tooltip type
        // set to None, so a reused item shows nothing stale until it is set up again.
        Pool.Set(this.detail.poolId, gameObject, true);
        detail = new Detail();
        if (tooltip)
            tooltip.tooltipType = TooltipArea.ETooltipType.None;
    }


    #region Static Methods
    /// <summary>
    /// Takes an instance for detail.poolId, fills it under parent, and returns its Kill as a
    /// UnityAction. The caller can then release the item without holding a reference to it.
    /// </summary>
    public static UnityAction InitNewWithKill(Detail detail, RectTransform parent)
    {
        var res = Pool.Get<ViewPoolItemUI>(detail.poolId);

        res.Init(detail, parent);

        return res.Kill;
    }
    /// <summary>
    /// Same as InitNewWithKill, but returns the item itself for further setup.
    /// </summary>
    public static ViewPoolItemUI InitNew(Detail detail, RectTransform parent)
    {
        var res = Pool.Get<ViewPoolItemUI>(detail.poolId);

        res.Init(detail, parent);

        return res;
    }
    #endregion
}
