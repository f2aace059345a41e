/*
 * Refreshes the colony status bar from a PlayData snapshot: happiness value, change and icon, the
 * turn counter, resource displays, a bankruptcy warning and counters for active trade and
 * terraform offers. UpdateData is the entry point and runs UpdateTurn first. oldHappiness carries
 * the last shown happiness between calls, so the happiness pulse plays only when the shown value
 * changes. Init only shows or hides the happiness block.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

public class ColonyInfoControllerUI : MonoBehaviour
{
    [SerializeField] private ResourceDisplayUI[] resourcesDisplay;
    [SerializeField] private TextMeshProUGUI bankruptcyText;
    [SerializeField] private Image happinessImage;
    [SerializeField] private TextMeshProUGUI happinessText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private SpringScaleAnimation timeAnimation;
    [SerializeField] private SpringScaleAnimation happinessAnimation;
    [SerializeField] private bool displayCap = true;

    [SerializeField] private TextMeshProUGUI[] tradeOffersText;
    [SerializeField] private Image notifyTransitNewTrade;
    [SerializeField] private Image notifyTransitNewTerraform;

    /// <summary>
    /// Happiness as last displayed, rounded to two decimals. It starts at 0, so a first update with
    /// any other value triggers the pulse.
    /// </summary>
    private float oldHappiness;

    public void Init(bool isHappinessAvailable)
    {
        happinessText.transform.parent.gameObject.SetActive(isHappinessAvailable);
    }

    public void UpdateData(PlayData playData)
    {
        UpdateTurn(playData);

        foreach (var item in resourcesDisplay)
        {
            item.UpdateDisplay(playData);
        }

        // The warning exists only while money is negative. Hiding it also clears the text, so no
        // stale limit stays behind.
        if (playData.GetResourceValue(EResourceType.Money) < 0)
        {
            bankruptcyText.text = string.Format("<color=red>{0}: <sprite name=money> {1}", HelperTools.Localize("BANKRUPTCYLIMIT"), playData.BankruptcyLimit);
            bankruptcyText.gameObject.SetActive(true);
        }
        else
        {
            bankruptcyText.gameObject.SetActive(false);
            bankruptcyText.text = String.Empty;
        }

        // Slots 0 and 1 show active offers for ETradingType values 1 and 2, and slot 2 shows
        // terraform offers, so tradeOffersText needs at least three entries. A slot with no offers
        // hides its parent container.
        for (int i = 0; i < 3; i++)
        {
            int count = 0;

            if (i == 2)
            {
                count = playData.Transit_GetActuveTerraformOffersNum();
            }
            else
            {
                count = playData.Transit_GetActiveOffersNum((ETradingType)(i + 1));
            }

            if (count > 0)
            {
                tradeOffersText[i].text = "+" + count;
                tradeOffersText[i].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                tradeOffersText[i].transform.parent.gameObject.SetActive(false);
            }
        }

        // Each new-offer badge needs both its notify flag and the matching colony mechanic to be
        // active.
        notifyTransitNewTrade.gameObject.SetActive(playData.Transit_NotifyNewTrade && playData.IsColonyMechanicsActive(EColonyMechanics.TradeBuy));
        notifyTransitNewTerraform.gameObject.SetActive(playData.Transit_NotifyNewTerraform && playData.IsColonyMechanicsActive(EColonyMechanics.TradeTerraform));
    }

    private void UpdateTurn(PlayData playData)
    {
        float delta = playData.GetHappinessDelta();

        // The change text is empty when delta is exactly 0. Otherwise gains are green with a
        // leading + and losses are red with their own minus sign: 0.5 gives green +0.50 and -1.234
        // gives red -1.23. Invariant culture keeps the decimal point a dot.
        string happinessDelta = delta == 0 ? "" : string.Format(CultureInfo.InvariantCulture, "<size=80%><color={0}>{1}{2:0.00}</color></size>", delta > 0 ? "green" : delta == 0 ? "white" : "red", delta >= 0 ? "+" : "", delta);

        float happinessValue = (float)Math.Round(playData.happiness, 2);

        happinessText.text = HelperTools.FormatValue(happinessValue, 2) + "\n" + happinessDelta;

        happinessImage.sprite = DataManager.Instance.GetSpriteFromAtlasUI(HelperTools.HappinessValueToName(happinessValue, false));
        // The comparison uses the rounded value, so changes below 0.01 don't restart the pulse,
        // and the pulse is skipped while its object is inactive.
        if (oldHappiness != happinessValue && happinessAnimation != null && happinessAnimation.gameObject.activeInHierarchy)
        {
            happinessAnimation.StartAnimation();
        }
        oldHappiness = happinessValue;

        string timeString = "<sprite name=time> " + playData.header.turnNumber;

        // The text is assigned only from the animation's callback, so the new turn number appears
        // when the animation invokes it, not at once.
        if (timeText.text != timeString)
        {
            timeAnimation.StartAnimation(() =>
            {
                timeText.text = timeString;
            });
        }
    }
}
