/*
 * Drives one pooled card that shows a terraform transit offer. Init binds the play data, the offer
 * and a callback, hooks the button and draws the card. A click activates the offer, updates the
 * play data, then runs the callback. RefreshState recomputes the offer's state before redrawing,
 * and Kill unhooks everything and returns the object to the pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReworkedTerraformOffer : MonoBehaviour
{
    [SerializeField]
    private ExtendedButton extendedButton;
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private Sprite[] backgroundSprites;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private PatternDisplayUI terraformingPattern;
    [SerializeField]
    private TextMeshProUGUI priceText;

    private UnityEngine.Events.UnityAction onAction;

    /// <summary>
    /// -1 marks that no pattern has been drawn yet; ResetData restores it so a reused card redraws
    /// even for the same offer id.
    /// </summary>
    private int lastOfferId = -1;
    private PlayData playData;

    public TransitOffer Offer { get; internal set; }

    /// <summary>
    /// Static, so every card compares its offer's Depots against this one shared count.
    /// </summary>
    public static int FreeDepots;

    public void ResetData()
    {
        lastOfferId = -1;
    }

    public void Init(PlayData playData, TransitOfferTerraform offer, RectTransform parent, UnityEngine.Events.UnityAction onAction)
    {
        this.playData = playData;

        Offer = offer;
        this.onAction = onAction;

        gameObject.SetActive(true);

        extendedButton.onClick.RemoveAllListeners();
        extendedButton.onClick.AddListener(OnActionClick);

        RefreshStateUI();
    }

    private void RefreshStateUI()
    {
        // backgroundSprites needs at least three entries: 1 for Active, 0 for Open, and 2 for any
        // other state, which is also dimmed and unclickable.
        if (Offer.State == EOfferState.Active)
        {
            extendedButton.interactable = true;
            backgroundImage.sprite = backgroundSprites[1];
            canvasGroup.alpha = 1f;
        }
        else if (Offer.State == EOfferState.Open)
        {
            extendedButton.interactable = true;
            backgroundImage.sprite = backgroundSprites[0];
            canvasGroup.alpha = 1f;
        }
        else
        {
            extendedButton.interactable = false;
            backgroundImage.sprite = backgroundSprites[2];
            canvasGroup.alpha = 0.6f;
        }

        // Each cost turns red when not affordable, unless the offer is Active. For example, Price
        // 50 with 30 money shows red.
        priceText.text = string.Format("<sprite name=money> <color={0}>{1}</color>, ",
            (((TransitOfferTerraform)Offer).Price <= playData.GetResourceValue(EResourceType.Money) || Offer.State == EOfferState.Active) ? ("white") : ("red"),
            ((TransitOfferTerraform)Offer).Price) +
            string.Format("<sprite name=platform> <color={0}>{1}</color>, ",
            (Offer.Depots <= FreeDepots || Offer.State == EOfferState.Active) ? ("white") : ("red"), Offer.Depots) +
            "<sprite name=TerraformSave> " +  ((TransitOfferTerraform)Offer).GetSlotsText(playData);

        if (lastOfferId != Offer.Id)
        {
            // Rebuilt only when the offer id changes, so plain state refreshes leave the pattern
            // as is.
            terraformingPattern.Init(((TransitOfferTerraform)Offer).TerraformPattern, null, null);
            lastOfferId = Offer.Id;
        }
    }

    private void OnActionClick()
    {
        // Play data is updated before the callback, so listeners see the result of activation.
        Offer.Activate(playData);
        playData.UpdateData();
        onAction?.Invoke();
    }

    public void RefreshState()
    {
        Offer.RefreshState(playData);

        RefreshStateUI();
    }


    public void Kill()
    {
        extendedButton.onClick.RemoveAllListeners();

        Offer = null;
        playData = null;

        Pool.Set("Pool.ID_UI_TransitOfferTerraform", gameObject);
    }

    internal void Show(bool show)
    {
        if (gameObject.activeSelf != show)
        {
            gameObject.SetActive(show);
        }
    }
}
