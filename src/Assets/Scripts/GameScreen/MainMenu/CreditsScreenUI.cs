/*
 * Shows the scrolling credits screen. ShowWithFade fades the canvas in over one second while the
 * music fades out. After the fade it runs the caller's callback and starts the scroll. Scrolling
 * plays the credits sound, shows the placeholder, hides the back button, and tweens the content
 * upward; the back button returns when the tween completes.
 */
using UnityEngine;
using UnityEngine.Events;

public class CreditsScreenUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform contentHolder;

    [SerializeField]
    private ExtendedButton backButton;

    [SerializeField]
    private GameObject placeholder;

    [SerializeField]
    private SoundInfo soundInfo;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private bool autoPlayScroll;

    public void ShowWithFade(UnityEngine.Events.UnityAction showCallback = null)
    {
        canvasGroup.alpha = 0;
        gameObject.SetActive(true);
        // Resetting the scroll position makes each showing start from the top of the credits.
        contentHolder.anchoredPosition = Vector2.zero;
        LeanTween.alphaCanvas(canvasGroup, 1, 1f).setOnComplete(() => 
        {
            showCallback?.Invoke();
            StartScrollPlaying();
        });
        SoundManager.StopWithFade(SoundPlayer.Instance.musicSource, 0.5f);
    }

    private void OnEnable()
    {
        if (autoPlayScroll) { StartScrollPlaying(); }
    }

    public void StartScrollPlaying()
    {
        if (soundInfo != null) SoundManager.Play(soundInfo);
        placeholder.SetActive(true);
        ToggleStartAutoScroll(true);
    }

    public void ToggleStartAutoScroll(bool isOn)
    {
        backButton.gameObject.SetActive(!isOn);

        if (isOn)
        {
            // The target height equals the content's own height, so the content rises by its full
            // length; on completion this method is called with false.
            LeanTween.move(contentHolder, new Vector3(0, contentHolder.rect.height), 60f).setSpeed(50f).setOnComplete(() => ToggleStartAutoScroll(false));
        }
        else
        {
            // Stopping manually runs the same cleanup as completion: the back button is shown
            // again and the placeholder hidden.
            LeanTween.pause(contentHolder.gameObject);
            placeholder.SetActive(false);
        }
    }
}
