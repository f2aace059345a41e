/*
 * Drives one loan row in the colony book UI. Init binds the row to a loan from the play data by
 * index, fills the localized labels and hooks up the button. Refresh hides the row when the loan
 * is unavailable; otherwise it shows offer figures, or repayment figures if the loan is active.
 * The button either takes the loan and credits its money, or pays the remaining amount and closes
 * the loan. Afterwards the play data is updated and the owner's callback redraws the screen.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

public class BookColonyUI_Loan : MonoBehaviour
{
    [SerializeField] int Index;
    [SerializeField] CanvasGroup canvasGroup;
    [SerializeField] TextMeshProUGUI tTitle;
    [SerializeField] TextMeshProUGUI tAmountTitle;
    [SerializeField] TextMeshProUGUI tAmountValue;
    [SerializeField] TextMeshProUGUI tDurationTitle;
    [SerializeField] TextMeshProUGUI tDurationValue;
    [SerializeField] TextMeshProUGUI tInterestTitle;
    [SerializeField] TextMeshProUGUI tInterestValue;
    [SerializeField] TextMeshProUGUI tCostPerTurnTitle;
    [SerializeField] TextMeshProUGUI tCostPerTurnValue;
    [SerializeField] TextMeshProUGUI tTotalTitle;
    [SerializeField] TextMeshProUGUI tTotalValue;
    [SerializeField] TextMeshProUGUI tButton;
    [SerializeField] Button button;

    UnityAction onRefresh;

    PlayData playData;
    PlayData.Loan loan;

    /// <summary>
    /// Read through to the play data on each use, so the values follow the latest turn and
    /// population.
    /// </summary>
    int turn { get { return playData.header.turnNumber; } }
    int population { get { return playData.RealPopulation; } }


    public void Init(int index, PlayData playData, UnityAction onRefresh)
    {
        Index = index;
        this.onRefresh = onRefresh;

        this.playData = playData;
        // Looked up once and kept; Refresh and OnButton both act on this same instance.
        this.loan = playData.GetLoan(Index);

        // The key is built from the index, e.g. index 2 reads LOAN_TITLE_2.
        tTitle.text = HelperTools.Localize($"LOAN_TITLE_{Index}", ELocalizationCategory.Loans);

        tAmountTitle.text = HelperTools.Localize("AMOUNT", ELocalizationCategory.Loans) + ":";
        tDurationTitle.text = HelperTools.Localize("DURATION", ELocalizationCategory.Loans) + ":";
        tInterestTitle.text = HelperTools.Localize("INTEREST", ELocalizationCategory.Loans) + ":";
        tCostPerTurnTitle.text = HelperTools.Localize("COSTPERTURN", ELocalizationCategory.Loans) + ":";
        tTotalTitle.text = HelperTools.Localize("TOTAL", ELocalizationCategory.Loans) + ":";

        button.onClick.AddListener(OnButton);
    }
    public void Refresh()
    {
        bool active = loan.IsAvailable(playData);
        gameObject.SetActive(active);
        if (!active)
            return;

        // Active loans are drawn at half opacity.
        canvasGroup.alpha = loan.Active ? 0.5f : 1;

        // An active loan shows the body fixed when it was taken; an offer shows the body for the
        // current population.
        tAmountValue.text = $"<sprite name=money> {(loan.Active ? loan.ActivationBody : loan.GetBodyNow(population))}";
        tDurationValue.text = $"<sprite name=time> {(loan.Active ? loan.GetTurnsLeft(turn) : loan.Turns)}";
        // P0 formats the rate as a percentage with no decimals, e.g. 0.15 as 15 percent.
        tInterestValue.text = $"{loan.Rate:P0}";
        tCostPerTurnValue.text = $"<sprite name=money> {loan.GetAmountPerTurn(population)}";

        tTotalValue.text = $"<sprite name=money> {loan.GetAmounTotal(population)}";

        // Taking a loan never needs money, so only repayment can be blocked, and repaying needs at
        // least the remaining amount.
        bool enoughMoney = loan.Active ? playData.GetResourceValue(EResourceType.Money) >= loan.GetAmountLeft(turn) : true;
        // When money is short, the repay amount is coloured red and the button below is disabled.
        tButton.text = loan.Active ? $"{HelperTools.Localize("REPAY", null)} <color={(enoughMoney ? "white" : "red")}><sprite name=money> {loan.GetAmountLeft(turn)}" : $"{HelperTools.Localize("TAKE", null)} <sprite name=money> {loan.GetBodyNow(population)}";
        button.interactable = enoughMoney;
    }
    public void OnButton()
    {
        if (loan.Active)
        {
            // Repayment deducts the full amount left at the current turn before the loan is
            // closed.
            playData.AddResource(EResourceType.Money, -loan.GetAmountLeft(turn));

            loan.HardClose();

            SoundInfo sound = SoundManager.Sound(EUISoundType.LoanPay);
            if (sound != null)
                SoundManager.PlaySeparate(sound);
        }
        else
        {
            // Activate reports the money granted through amount, which is then credited.
            loan.Activate(turn, population, out var amount);
            playData.AddResource(EResourceType.Money, amount);

            SoundInfo sound = SoundManager.Sound(EUISoundType.LoanTake);
            if (sound != null)
                SoundManager.PlaySeparate(sound);
        }

        // UpdateData runs before the callback, so the redraw sees the recalculated data.
        playData.UpdateData();
        onRefresh?.Invoke();
    }
}
