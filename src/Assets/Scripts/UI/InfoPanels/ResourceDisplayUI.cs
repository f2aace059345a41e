/*
 * Renders one resource's value, optional income and storage into TextMeshPro labels from a
 * PlayData snapshot, and animates a shortage marker in or out. UpdateDisplay is the entry point:
 * it builds the main string, writes income inline or to its own label, sets the storage text and
 * cap icon, then calls RefreshShortage. RefreshShortage keeps shortageIsShown between calls so the
 * animation runs only when the shortage state changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

#pragma warning disable 649
public class ResourceDisplayUI : MonoBehaviour
{
	[SerializeField] private EResourceType resourceType;
	[SerializeField] private TextMeshProUGUI resourceText;

	[SerializeField] private bool displayIncome;
	[SerializeField] private bool showZeroIncome = true;
	[SerializeField] private int incomeFontSizePercent = 80;
	[SerializeField] private TextMeshProUGUI incomeText;

	[SerializeField] private bool displayStorage;
	[SerializeField] private TextMeshProUGUI storageText;
	[SerializeField] private Image capImage;
	[SerializeField] private Sprite[] capIcons;

	[SerializeField] private RectTransform shortageRT;
	[SerializeField] private SoundInfo shortageSound;

    [SerializeField] private bool hideIfValue0;
    [SerializeField] private GameObject goToHide;
    private bool shortageIsShown;

    public void UpdateDisplay(PlayData playData)
    {
        string toDisplay = "";

        if (hideIfValue0)
        {
            goToHide.SetActive(playData.GetResourceValue(resourceType) != 0);
        }

        if (resourceType == EResourceType.House || resourceType == EResourceType.Population)
        {
            // House and Population are tinted red whenever population exceeds HouseCapacity, and
            // white otherwise.
            toDisplay = string.Format("<color=\"{0}\">{1}</color>", playData.header.population > playData.HouseCapacity ? "red" : "white", playData.GetResourceValue(resourceType));
        }
        else
        {
            toDisplay += playData.GetResourceValue(resourceType).ToString();
        }

        if (displayIncome)
        {
            var inc = playData.GetIncome(resourceType);
            string incom = "";
            if (showZeroIncome || inc != 0)
            {
                // Invariant culture keeps the number format fixed. For example, inc = 5 gives
                // "<color=green>+5</color>", 0 gives a white "+0", and -3 gives a red "-3" with no
                // extra sign.
                incom = string.Format(CultureInfo.InvariantCulture, "<color={0}>{1}{2}</color>", inc > 0 ? "green" : inc == 0 ? "white" : "red", inc >= 0 ? "+" : "", inc);

                if (incomeFontSizePercent != 100)
                {
                    incom = string.Format("<size={0}%>{1}</size>", incomeFontSizePercent, incom);
                }
            }

            //Hide income if zero income    
            if (!string.IsNullOrEmpty(incom) || (incomeText != null && incomeText != resourceText))
            {
                // Income goes inline when there is no separate label or that label is
                // resourceText. A separate label is still written even with an empty string, so a
                // hidden zero income clears its old text.
                if (incomeText == null || incomeText == resourceText)
                {
                    toDisplay += " " + incom;
                }
                else
                {
                    incomeText.text = incom;
                }
            }
        }

        if (displayStorage)
        {
            storageText.text = playData.GetResourceStorage(resourceType).ToString();
            if (capImage != null)
            {
                // Picks capIcons[0] when value plus income stays within storage, [1] when only the
                // current value is below storage, and [2] otherwise. For example, value 90, income
                // 20 and storage 100 gives [1]. The array needs at least three sprites.
                capImage.sprite = (playData.GetResourceValue(resourceType) + playData.GetIncome(resourceType)) <= playData.GetResourceStorage(resourceType) ? capIcons[0] : (playData.GetResourceValue(resourceType)) < playData.GetResourceStorage(resourceType) ? capIcons[1] : capIcons[2];
            }
        }

        resourceText.text = toDisplay;

        //Shortage
        if (shortageRT)
        {
            RefreshShortage(playData);
        }
    }

    private void RefreshShortage(PlayData playData)
    {
        var current = playData.IsResourceShortage(resourceType);
        // Returning early when the state is unchanged keeps repeated updates from restarting the
        // animation or replaying the sound.
        if (current == shortageIsShown)
            return;

        if (current)
        {
            // Cancelling first stops a running hide tween from deactivating the marker. The scale
            // restarts from zero, and the object is activated when the grow tween starts.
            shortageRT.LeanCancel();
            shortageRT.localScale = Vector3.zero;

            shortageRT.LeanScale(Vector3.one, 1f).setEaseOutElastic().setOnStart(() => { shortageRT.gameObject.SetActive(true); });

            if (shortageSound)
                SoundManager.PlaySeparate(shortageSound);
        }
        else
        {
            shortageRT.LeanCancel();
            // Only an active marker is shrunk; an inactive one is left as it is.
            if (shortageRT.gameObject.activeSelf)
                shortageRT.LeanScale(Vector3.zero, 0.25f).setEaseInBack().setOnComplete(() => { shortageRT.gameObject.SetActive(false); });
        }

        shortageIsShown = current;
    }
}
