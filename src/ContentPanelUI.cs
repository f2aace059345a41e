/*
 * Holds a panel's active and showing flags, enables its GameObject and plays an optional animation
 * as they change, and keeps its CanvasGroup interactable only while both flags hold and its id is
 * not in GameManager.BlockedContentPanels. Until Init runs, neither component is used.
 */
using UnityEngine;

public class ContentPanelUI : MonoBehaviour
{
    [SerializeField] private EContentPanelUI id;

    private bool isActive;
    private bool isShowing;

    private CanvasGroup _canvasGroup;
    private IAnimation _animation;

    public EContentPanelUI Id { get => id; }
    public bool Active { get => isActive; private set => isActive = value; }
    public bool Showing { get => isShowing; private set => isShowing = value; }

    public void Init()
    {
        Active = true;
        Showing = true;
        _canvasGroup = GetComponent<CanvasGroup>();
        _animation = GetComponent<IAnimation>();
    }

    public void Activate(bool active)
    {
        if(Active == active)
        {
            return;
        }

        Active = active;
        RefreshInteractable();

        if (Active)
        {
            // Reactivating always resets Showing to true, so an earlier Show(false) does not carry
            // over.
            Showing = true;
            RefreshInteractable();
            gameObject.SetActive(true);

            _animation?.StartAnimation();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Show(bool show)
    {
        if(Showing == show)
        {
            return;
        }

        Showing = show;
        RefreshInteractable();

        // While inactive the flag still changes, but no animation plays.
        if (!Active)
        {
            return;
        }

        if (Showing)
        {
            _animation?.StartAnimation();
        }
        else
        {
            _animation?.RevertAnimation();
        }
    }


    public void RefreshInteractable()
    {
        // Returns without change when Init has not run or the panel has no CanvasGroup.
        if (!_canvasGroup)
        {
            return;
        }

        _canvasGroup.interactable = (Active && Showing) && !HelperTools.Contains(GameManager.BlockedContentPanels, Id);
    }
}
