/*
 * Base behaviour for a transit offer page. Init stores the play data and an action callback, then
 * activates the object. Show switches the canvas and, when showing, resets the data on each pooled
 * offer item. OnAction refreshes the state of every entry in offersUI before it invokes the
 * callback. Refresh kills each entry in offersUI and then empties the list, so subclasses call it
 * first and then rebuild their offers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TransitUIPage : MonoBehaviour
{
    /// <summary>
    /// Show sets this even when no canvas is assigned, so it holds the requested state, not the
    /// canvas state.
    /// </summary>
    public bool showing { get; private set; }

    [SerializeField] protected Canvas canvas;
    [SerializeField] protected RectTransform rtContent;
    [SerializeField] protected PoolScrollVertical<ReworkedTerraformOffer> poolScroll;

    protected PlayData playData;
    protected UnityAction onAction;

    protected List<ReworkedTerraformOffer> offersUI = new List<ReworkedTerraformOffer>();

    public virtual void Init(PlayData playData, UnityAction onAction)
    {
        this.playData = playData;
        this.onAction = onAction;

        gameObject.SetActive(true);
    }

    public virtual void Show(bool show)
    {
        showing = show;
        if (canvas)
        {
            canvas.enabled = show;
        }

        if (!show)
            return;

        // Prepare data for each offer UI
        foreach (ReworkedTerraformOffer offerUI in poolScroll.ItemsAll)
        {
            offerUI.ResetData();
        }

    }

    public virtual void Refresh()
    {
        ClearOffers();
    }

    protected virtual void SortOffers() { }

    protected void OnAction()
    {
        RefreshStates();

        onAction?.Invoke();
    }

    protected virtual void RefreshStates()
    {
        for (int i = 0; i < offersUI.Count; i++)
        {
            offersUI[i].RefreshState();
        }
    }

    protected void ClearOffers()
    {
        for (int i = 0; i < offersUI.Count; i++)
        {
            offersUI[i].Kill();
        }
        offersUI.Clear();
    }
}
