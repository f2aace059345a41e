/*
 * Shows the victory dialog with a localized title, hides the tooltip and parks the panel
 * transparent at y 1080, then a coroutine stages the reveal. It waits a second, waits while the
 * optional awaiter returns true, hides content panels, and pans the camera to the first base
 * building when that lies on the selected depth. Then the music fades, the victory sound plays,
 * the group fades in over half a second and the panel springs to the center.
 */
using System.Collections;
using UnityEngine;

public class VictoryModalDialog : ModalDialog
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform panelRT;

    public void ShowVictory(ViewItemDetail[] viewItemDetails = null, CustomButtonDetails[] buttonDetails = null,
        System.Func<bool> awaiter = null)
    {
        Show(HelperTools.Localize("VICTORY"), string.Empty, viewItemDetails, buttonDetails);
        UIManager.Instance.Tooltip.Hide();
        canvasGroup.alpha = 0;
        panelRT.anchoredPosition = new Vector2(0, 1080);
        StartCoroutine(ShowVictoryCor(awaiter));
    }

    IEnumerator ShowVictoryCor(System.Func<bool> awaiter)
    {
        yield return new WaitForSeconds(1f);
        if (awaiter != null) yield return new WaitWhile(awaiter);
        GameInputHandler.Instance.ShowContentPanelsAll(false);
        yield return new WaitForSeconds(1f);
        // Requires at least one base building; only the first is used.
        var headQuarters = GameManager.Instance.PlayData.GetBuildings(EBuildingType.Base)[0];
        Location hqLoc = headQuarters.Location;
        bool wait = true;
        if (GameManager.Instance.CurrentLevel.SelectedDepth == hqLoc.z)
        {
            GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(hqLoc, 128, () => wait = false);
        }
        else
        {
            wait = false;
        }

        yield return new WaitWhile(() => wait);
        yield return new WaitForSeconds(0.5f);
        SoundManager.StopWithFade(SoundPlayer.Instance.musicSource);
        SoundManager.PlaySeparate(SoundManager.Sound(EUISoundType.Victory));
        LeanTween.value(gameObject, (t) => canvasGroup.alpha = t, 0, 1, 0.5f).setEase(LeanTweenType.easeInCubic);
        panelRT.anchoredPosition = new Vector2(0, 1080);
        yield return new WaitForSeconds(0.5f);
        LeanTween.move(panelRT, Vector3.zero, 0.7f).setEase(LeanTweenType.easeSpring);
        yield return new WaitForSeconds(0.7f);
    }
}
