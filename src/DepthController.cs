/*
 * Drives up/down buttons that move the current level's selected depth between 0 and the deepest
 * discovered depth, storing the choice in GameManager. Init must run first: it stores the
 * callback, resets the selection to depth 0 and draws the buttons. Each accepted change notifies
 * the callback, redraws the buttons and may play a transition sound.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DepthController : MonoBehaviour
{
    public void Init(PlayData playData, UnityAction<int> onDepthChange)
    {
        this.onDepthChange = onDepthChange;
        this.playData = playData;
        
        GameManager.Instance.OnSelectDepth(0, false);
        UpdateButtons(GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth(true));
    }

    public void Refresh()
    {
        UpdateButtons(GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth(true));
    }

    private UnityAction<int> onDepthChange;
    private PlayData playData;
    [SerializeField] private ExtendedButton upButton;
    [SerializeField] private ExtendedButton downButton;
    [SerializeField] private TextMeshProUGUI layerText;
    [SerializeField] private Color disabledButtonColor;
    [SerializeField] private Color enabledButtonColor;
    [SerializeField] private Image upArrow;
    [SerializeField] private Image downArrow;



    public void OnClick(bool isGoingUnderground)
    {
        // Going underground means one level deeper, so depth rises by 1; results outside the
        // discovered range are dropped by ChangeDepth.
        ChangeDepth(GameManager.Instance.CurrentLevel.SelectedDepth + (isGoingUnderground ? 1 : -1));
    }

    public void ChangeDepth(int depth, bool updateButtons = true)
    {
      
        int maxDiscoveredDepth = GameManager.Instance.CurrentLevel.GetMaxDiscoveredDepth(true);
        // Rejected depths return before anything is selected, notified or played.
        if (depth < 0 || depth > maxDiscoveredDepth) return;
        
        int prevDepth = GameManager.Instance.CurrentLevel.SelectedDepth;
        // Positive when the new depth is shallower than the previous one, e.g. moving from 2 to 1
        // gives 1.
        int isGoingUnderground = prevDepth - depth;

        GameManager.Instance.OnSelectDepth(depth, false);
        onDepthChange?.Invoke(depth);

        if (updateButtons)
        {
            UpdateButtons(maxDiscoveredDepth);
        }

        // Worked: with a max of 3, moving from 2 to 1 gives 1 + 0.1 * (3 - 1 - 1) = 1.1; moving
        // down to 2 gives 1 - 0.2 = 0.8.
        float offset = 1f + 0.1f * (isGoingUnderground > 0 ? (maxDiscoveredDepth - depth - 1) : (- depth));
        if (updateButtons)
        {
            SoundInfo sound = SoundManager.Sound(ESfxType.FloorTransition);
            // A missing sound entry only skips playback; the depth change has already been
            // applied.
            if (sound == null) return;
            SoundManager.PlaySeparate(sound, true, offset);
        }
    }

    private void UpdateButtons(int maxDiscoveredDepth)
    {
        int depth = GameManager.Instance.CurrentLevel.SelectedDepth;
        upButton.interactable = (depth != 0);
        upButton.targetRect.GetComponent<Image>().color = (depth != 0) ? enabledButtonColor : disabledButtonColor;
        // Disabled arrows stay white but drop to an alpha of 20/255.
        upArrow.color = upButton.interactable ? Color.white : new Color(1f, 1f, 1f, 20f / 255f) ;

        // Depth is shown negated, so depth 2 reads as -2 and the surface as 0.
        layerText.SetText((-depth).ToString());

        downButton.interactable = (depth < maxDiscoveredDepth);
        downButton.targetRect.GetComponent<Image>().color = (depth < maxDiscoveredDepth) ? enabledButtonColor : disabledButtonColor;
        downArrow.color = downButton.interactable ? Color.white : new Color(1f, 1f, 1f, 20f / 255f);
    }
}
