using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class BookUIPage : MonoBehaviour
{
    private const bool ALLOW_KEEP_ACTIVE = false;
    [SerializeField]
    protected Canvas canvas;
    [SerializeField]
    protected RectTransform rtContent;
    public bool showing { get; private set; }
    protected PlayData playData;
    public virtual void Init(PlayData playData)
    {
        this.playData = playData;
        gameObject.SetActive(true);
        if (canvas)
            canvas.enabled = true;
        // Hiding right after activating leaves each page set up but closed, with showing false,
        // until Show(true) is called.
        Show(false);
    }
    public virtual void OnOpenBook()
    {
    }
    public virtual void Show(bool show)
    {
        showing = show;
        gameObject.SetActive(show);
        // Hidden pages stop here, so Refresh runs only when a page is shown, and subclasses that
        // override Refresh redraw on every show.
        if (!show) return;
        Refresh();
    }
    public virtual void Refresh()
    {
    }
    public virtual void RefreshMechanicsViews()
    {
    }   
}
