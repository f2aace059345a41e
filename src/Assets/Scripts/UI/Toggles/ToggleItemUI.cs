/*
 * Base class for list items backed by a toggle. Init stores an id and two callbacks, joins the
 * given group, and rewires the toggle so that on and off changes call onSelect or onDeselect with
 * that id.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class ToggleItemUI : MonoBehaviour
{
    [SerializeField] protected ExtendedToggle toggle;
    protected UnityAction<int> onSelect;
    protected UnityAction<int> onDeselect;

    public int Id { get; private set; }

    public void Init(int id, ToggleGroup toggleGroup, UnityAction<int> onSelect, UnityAction<int> onDeselect)
    {
        Id = id;
        toggle.group = toggleGroup;
        this.onSelect = onSelect;
        this.onDeselect = onDeselect;
        // Removes earlier listeners first, so calling Init again on a reused item does not stack
        // handlers.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(OnToggle);
        
    }

    public virtual void Select()
    {
        // Setting isOn raises the toggle's change event when the state changes, and that event
        // reaches OnToggle and onSelect.
        toggle.isOn = true;
    }

    public virtual void OnToggle(bool select)
    {
        if (select)
        {
            onSelect?.Invoke(Id);
        }
        else
        {
            onDeselect?.Invoke(Id);
        }
    }
}
