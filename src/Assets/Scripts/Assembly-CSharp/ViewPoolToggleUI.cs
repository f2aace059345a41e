/*
 * Adds a toggle to a pooled view item, with an optional ToggleGroup and a callback keyed by an int
 * or a string id. InitToggle stores the callbacks and sets the state, and OnToggle passes a state
 * to whichever callback is set. Kill clears the callbacks and the group before the base class
 * pools the object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ViewPoolToggleUI : ViewPoolItemUI
{
    /// <summary>
    /// Each constructor fills one callback and nulls the other. The string form sets id to -1, and
    /// the int forms set stringId to empty.
    /// </summary>
    public struct DetailToggle
    {
        public int id;
        public string stringId;
        public UnityEngine.UI.ToggleGroup toggleGroup;
        public UnityEngine.Events.UnityAction<int, bool> onToggle;
        public UnityEngine.Events.UnityAction<string, bool> onStringToggle;

        public DetailToggle(string id, UnityEngine.UI.ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<string, bool> onToggle)
        {
            this.id = -1;
            this.stringId = id;
            this.toggleGroup = toggleGroup;
            this.onToggle = null;
            this.onStringToggle = onToggle;
        }
        public DetailToggle(int id, UnityEngine.UI.ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<int, bool> onToggle)
        {
            this.id = id;
            this.stringId = string.Empty;
            this.toggleGroup = toggleGroup;
            this.onToggle = onToggle;
            this.onStringToggle = null;
        }
        public DetailToggle(int id, UnityEngine.Events.UnityAction<int, bool> onToggle)
        {
            this.id = id;
            this.stringId = string.Empty;
            this.toggleGroup = null;
            this.onToggle = onToggle;
            this.onStringToggle = null;
        }
    }

    [SerializeField]
    private ExtendedToggle toggle;

    private DetailToggle detailToggle;

    public bool IsOn => toggle.isOn;

    public void InitToggle(DetailToggle detailToggle, bool on = false, bool isInteractable = true)
    {
        this.detailToggle = detailToggle;
        // The group is assigned before SetToggle, so when on is true the group can switch its
        // other members off.
        toggle.group = detailToggle.toggleGroup;
        toggle.interactable = isInteractable;
        SetToggle(on);
    }

    public override void Kill()
    {
        detailToggle = new DetailToggle();
        // Detaching from the group before pooling keeps a stored item out of the group.
        toggle.group = null;
        base.Kill();
    }
    public void SetToggle(bool on)
    {
        toggle.isOn = on;
    }
    public void OnToggle(bool on)
    {
        // Both callbacks are tried. Since each constructor sets only one, a call normally fires
        // just one of them. A default DetailToggle, as left after Kill, fires neither.
        detailToggle.onToggle?.Invoke(detailToggle.id, on);
        detailToggle.onStringToggle?.Invoke(detailToggle.stringId, on);
    }
}
