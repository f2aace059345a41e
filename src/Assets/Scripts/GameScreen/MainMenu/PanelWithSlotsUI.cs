/*
 * Base for menu panels that sit beside a shared slot picker. SetSlot must supply that picker
 * before Show, which initialises it with this panel's mode and slot count. Show also subscribes to
 * its select and deselect events and clears any selection. Hiding the panel unsubscribes from
 * those events. Selecting a free slot reveals the main panel and action button; an occupied slot
 * keeps them hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PanelWithSlotsUI : PanelUI
{
    [SerializeField]
    protected bool needFreeSlot;
    [SerializeField]
    protected GameObject mainPanel;
    [SerializeField]
    protected ExtendedButton bAction;

    protected SlotsPanelUI slotsPanel;
    public abstract EGameMode GameMode { get; }
    public abstract int SlotsCount { get; }

    protected abstract void OnActionButton();

    /// <summary>
    /// Selected slot number as text, used as the save identifier.
    /// </summary>
    protected string SlotId => slotsPanel.SelectedSlot.ToString();

    public override void Init()
    {
        bAction.onClick.AddListener(OnActionButton); 
    }

    public void SetSlot(SlotsPanelUI slotsPanel)
    {
        this.slotsPanel = slotsPanel;
    }

    public override void Show(bool show)
    {
        base.Show(show);
        // Content and the action button start hidden whether showing or hiding, until a slot is
        // selected.
        mainPanel.SetActive(false);
        bAction.gameObject.SetActive(false);
        if (show)
        {
            slotsPanel.Init(GameMode, SlotsCount);
            slotsPanel.OnSlotAction += OnSelectSlot;
            slotsPanel.OnDeselectSlot += OnDeselectSlot;
            slotsPanel.DeselectAll();
        }
        else
        {
            slotsPanel.OnSlotAction -= OnSelectSlot;
            slotsPanel.OnDeselectSlot -= OnDeselectSlot;
        }
    }

    protected virtual void RefreshPanel(bool freeSlot) { }


    protected virtual void OnSelectSlot(int id, bool free)
    {
        // Ignores slot events arriving while this panel is meant to be hidden.
        if (!show) return;
        gameObject.SetActive(true);
        mainPanel.SetActive(free);
        bAction.gameObject.SetActive(free);
    }

    protected virtual void OnDeselectSlot(int id)
    {
        gameObject.SetActive(false);
    }
}
