/*
 * Adds a button to a pooled view item, keeps one click handler bound at a time, and clears
 * handlers before the item returns to the pool.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ViewPoolButtonUI : ViewPoolItemUI
{
    [SerializeField]
    private ExtendedButton button;

    public ExtendedButton Button => button;

    public bool Interactable
    {
        get
        {
            return button.interactable;
        }
        set
        {
            button.interactable = value;
        }
    }

    public void InitButton(ExtendedButton button, UnityAction onClick, bool interactable = true)
    {
        // This overload swaps in a different button; later Interactable and Kill calls act on the
        // new one.
        this.button = button;
        button.interactable = interactable;
        // Clearing first stops listeners from stacking when a pooled item is initialised again.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
    public void InitButton(UnityAction onClick, bool interactable = true)
    {
        button.interactable = interactable;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
    public override void Kill()
    {
        // Listeners are removed before base.Kill pools the object, so a reused item cannot fire
        // the old handler.
        button.onClick.RemoveAllListeners();
        base.Kill();
    }

}
