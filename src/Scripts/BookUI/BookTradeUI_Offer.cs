/*
 * Shows one pooled trade-offer row: the amount, price and depot cost of one offer. Each value
 * turns red when the player can't cover it, and up to two mood icons each way mark the offer's
 * mood. Init binds the row to an offer and a parent. It has to run before RefreshState or a click,
 * since both use Offer and playData. Kill clears these and returns the object to the pool under
 * POOL_ID. A click activates the offer, updates the play data, then invokes the callback given to
 * Init.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;

public class BookTradeUI_Offer : MonoBehaviour
{
    [SerializeField]
    Image imBack;
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    TextMeshProUGUI amountText;
    [SerializeField]
    TextMeshProUGUI priceText;
    [SerializeField]
    ExtendedButton button;
    [SerializeField]
    TooltipArea tooltip;
    [SerializeField]
    Image[] imsMood;
    [SerializeField]
    Sprite[] backSprites;
    PlayData playData;
    UnityAction onAction;
    public TransitOfferTrading Offer { get; private set; }
    /// <summary>
    /// The pool id Kill returns the row under. It has to match the id the column uses with
    /// Pool.Get.
    /// </summary>
    protected virtual string POOL_ID => "BookTrade_Offer";
    public void Init(PlayData playData, TransitOfferTrading offer, Transform parent, UnityAction onAction)
    {
        this.playData = playData;
        this.onAction = onAction;
        this.Offer = offer;
        transform.SetParent(parent);
        // Moving the row to the end keeps rows in the order Init is called, which is the sorted
        // offer order.
        transform.SetAsLastSibling();
        gameObject.SetActive(true);
        // The amount text is the first child on buy rows and the last on sell rows, which mirrors
        // the two layouts.
        if (offer.TradingType == ETradingType.Buy)
            amountText.transform.SetAsFirstSibling();
        else amountText.transform.SetAsLastSibling();
        RefreshPriceDisplay();
        tooltip.Init(() => Offer.GetBookOfferTooltip(playData));
        // Pooled rows are reused, so old listeners are removed first. Otherwise a reused button
        // would also fire the handler of its previous offer.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnActionClick);
        // For example, mood -2 shows imsMood[0] and [1], mood 1 shows only [2], and 0 shows none.
        // The array needs at least four entries.
        int mood = offer.Mood;
        imsMood[0].gameObject.SetActive(mood < 0);
        imsMood[1].gameObject.SetActive(mood < -1);
        imsMood[2].gameObject.SetActive(mood > 0);
        imsMood[3].gameObject.SetActive(mood > 1);
        RefreshStateUI();
    }
    private void RefreshPriceDisplay()
    {
        // A red value marks a shortfall. On sells, the amount is checked against the resource
        // stock. On buys, the price is checked against money. On both, the depots are checked
        // against the free depots of the matching kind. An Active offer always shows white.
        bool resourceAvailable = Offer.Amount <= playData.GetResourceValue(Offer.ResourceType);
        amountText.text = $"<color={(resourceAvailable || Offer.TradingType == ETradingType.Buy || Offer.State == EOfferState.Active ? "white" : "red")}>{Offer.Amount}</color>";
        priceText.text = $"<sprite name=money><color={(Offer.Price <= playData.GetResourceValue(EResourceType.Money) || Offer.TradingType == ETradingType.Sell || Offer.State == EOfferState.Active ? "white" : "red")}>{Offer.Price}</color>" +
            $", <color={(Offer.Depots <= playData.Transit_DepotsFree(Offer.TradingType == ETradingType.Sell) || Offer.State == EOfferState.Active ? "white" : "red")}><sprite name={(Offer.TradingType == ETradingType.Buy ? "platform" : "shuttle")}> {Offer.Depots}</color>";
    }
    public void Kill()
    {
        button.onClick.RemoveAllListeners();
        Offer = null;
        playData = null;
        Pool.Set(POOL_ID, this.gameObject, false);
    }
    void OnActionClick()
    {
        // The offer is activated and the data updated before the callback, so the refresh it
        // triggers sees the new state.
        Offer.Activate(playData);
        playData.UpdateData();
        onAction?.Invoke();
    }
    public void RefreshState()
    {
        // The offer's state is recomputed from the play data before both the look and the colours
        // are redrawn.
        Offer.RefreshState(playData);
        RefreshStateUI();
        RefreshPriceDisplay();
    }
    void RefreshStateUI()
    {
        // An Active offer uses back sprite 1 and an Open one uses sprite 0. Any other state is
        // dimmed to 0.6 alpha, uses sprite 2 and disables the button, so backSprites needs three
        // entries.
        if (Offer.State == EOfferState.Active)
        {
            canvasGroup.alpha = 1;
            imBack.sprite = backSprites[1];
            button.interactable = true;
        }
        else if (Offer.State == EOfferState.Open)
        {
            canvasGroup.alpha = 1;
            imBack.sprite = backSprites[0];
            button.interactable = true;
        }
        else
        {
            canvasGroup.alpha = 0.6f;
            imBack.sprite = backSprites[2];
            button.interactable = false;
        }
    }
}
