/*
 * Base for menu panels: Init prepares the panel, and Show records visibility and toggles the
 * object.
 */
using UnityEngine;

public abstract class PanelUI : MonoBehaviour
{
    protected bool show;

    public abstract void Init();

    public virtual void Show(bool show)
    {
        this.show = show;
        gameObject.SetActive(show);
    }
}
