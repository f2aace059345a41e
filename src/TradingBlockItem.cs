/*
 * Drives one buy or sell panel for a single resource in the trading screen: the player picks an
 * amount with the input field or the plus and minus buttons, and the panel shows the price, the
 * total and which limit blocks the trade. Init wires the callbacks and listeners, Set loads a
 * price and an existing order, and the two Refresh overloads feed in the external caps and error
 * flags. Every change to Amount rebuilds the cached TradingOrder, redraws the amount and total,
 * and reports the order back through OnValueChange. Pressing trade passes the current amount to
 * OnTrade and then resets the panel to zero.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TradingBlockItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI tPrice;
    [SerializeField]
    private TMP_InputField tAmountInput;
    [SerializeField]
    private TextMeshProUGUI tAmountCap;
    [SerializeField]
    private ExtendedButton bAmountPlus;
    [SerializeField]
    private ExtendedButton bAmountMinus;
    [SerializeField]
    private TextMeshProUGUI tTotal;
    [SerializeField]
    private TextMeshProUGUI tTotalCapacity;
    [SerializeField]
    private ExtendedButton bTrade;
    [SerializeField]
    private GameObject goFactorsContainer;
    [SerializeField]
    private Image[] imFactors;

    /// <summary>
    /// Resource this panel trades, also stored in the order's Type during Init.
    /// </summary>
    private EResourceType resourceType;
    private TradingInfo info;
    private TradingPrice price;    
    private PlayData playData;
    /// <summary>
    /// Colors indexed by TradingPrice.Mood to tint the price text.
    /// </summary>
    private Color[] moodColors;
    private UnityEngine.Events.UnityAction<int, int> OnTrade;
    private UnityEngine.Events.UnityAction<int, TradingOrder> OnValueChange;

    private int amount = 0;
    /// <summary>
    /// Upper limits from the owner: depot capacity, what the player can pay for, and what storage
    /// allows; CapMin is the tightest of them.
    /// </summary>
    private int capCapacity = 0;
    private int capMoney = 0;
    private int capStorage = 0;
    /// <summary>
    /// Extra blocking flags set from outside; each forces the matching "not enough" message even
    /// when the amount fits its cap.
    /// </summary>
    private bool errorCapacity = false;
    private bool errorMoney = false;
    private bool errorStorage = false;
    private TradingOrder order;

    private string IconNameMoney => EResourceType.Money.ToString().ToLower();

    public int Id { get; private set; }
    public bool Buy { get; private set; }
    public int Amount
    {
        get => amount;
        private set
        {
            // Clamped to 0..99999; the setter then rebuilds the order and both text areas, and
            // notifies the owner last so the reported order carries the clamped amount.
            amount = Mathf.Clamp(value, 0, 99999);

            RefreshOrder();
            RefreshUIAmount();
            RefreshUITotal();

            OnValueChange?.Invoke(Id, order);
        }
    }
    /// <summary>
    /// The smallest of the three caps, i.e. the largest amount that is currently allowed.
    /// </summary>
    private int CapMin => Mathf.Min(capCapacity, capMoney, capStorage);

    public void Init(int id, bool buy, EResourceType type, PlayData playData, Color[] moodColors,
        UnityEngine.Events.UnityAction<int, int> onTrade, UnityEngine.Events.UnityAction<int, TradingOrder> onValueChange)
    {
        Id = id;
        Buy = buy;
        resourceType = type;
        info = DataManager.Instance.GetTradingData(this.resourceType);
        this.playData = playData;
        this.moodColors = moodColors;
        OnTrade = onTrade;
        OnValueChange = onValueChange;

        order.Type = type;
        RefreshOrder();

        tAmountInput.onValueChanged.AddListener(InputAmount);
        bAmountPlus.onClick.AddListener(PlusAmount);
        bAmountMinus.onClick.AddListener(MinusAmount);
        bTrade.onClick.AddListener(Trade);
    }

    public void Set(TradingPrice price, bool[] factorsValue, TradingOrder order)
    {
        this.price = price;
        this.order = order;
        // Writes the field directly rather than the property, so loading an order neither rebuilds
        // it nor fires OnValueChange.
        amount = order.Amount;

        var value = "<sprite name={0}><color=#{1}>{2}</color>";
        // Price line with the money sprite, tinted by the mood color at index price.Mood.
        tPrice.text = string.Format(value, IconNameMoney, ColorUtility.ToHtmlStringRGB(moodColors[price.Mood]), price.Value);

        RefreshUIFactors(factorsValue);
    }

    public void SetAmount(int value) => Amount = value;

    public void Refresh(int capCapacity, int capMoney, int capStorage)
    {
        this.capCapacity = capCapacity;
        this.capMoney = capMoney;
        this.capStorage = capStorage;

        // Self-assignment re-runs the setter so the clamp, the order, the red tint and the total
        // are re-evaluated against the new caps.
        Amount = Amount;

        tAmountCap.text = string.Format("/{0}", capCapacity);
    }

    public void Refresh(bool errorCapacity, bool errorMoney, bool errorStorage)
    {
        this.errorCapacity = errorCapacity;
        this.errorMoney = errorMoney;
        this.errorStorage = errorStorage;

        RefreshUIAmount();
        RefreshUITotal();
    }

    private void RefreshOrder()
    {
        order.Amount = Amount;
        order.Price = Amount * price.Value;
        // Depots needed, rounded up: 25 units at 10 per depot gives 3.
        order.Depots = Mathf.CeilToInt((float)Amount / info.AmountPerCapacity(Buy));
    }

    private void PlusAmount()
    {
        // At or above the tightest cap, or with Left Shift held, the step is 1; otherwise the
        // amount jumps to the next whole depot, capped at CapMin.
        if (Amount >= CapMin || Input.GetKey(KeyCode.LeftShift))
        {
            Amount++;
        }
        else
        {
            // Next multiple of the per-depot amount: with 10 per depot, 13 becomes 10*(1+1)=20,
            // and 20 becomes 30.
            var apd = info.AmountPerCapacity(Buy) * (Amount / info.AmountPerCapacity(Buy) + 1);
            Amount = Mathf.Min(CapMin, apd);
        }
    }

    private void MinusAmount()
    {
        // Left Shift steps by one; the setter's clamp keeps it from going below 0.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            Amount--;
        }
        else if (Amount > CapMin)
        {
            // An amount over the tightest cap snaps straight down to it.
            Amount = CapMin;
        }
        else
        {
            // Previous multiple strictly below the amount: with 10 per depot, 13 gives
            // 10*(12/10)=10, 20 gives 10*(19/10)=10, and 0 gives 0 because integer division of -1
            // by 10 truncates to 0.
            var apd = info.AmountPerCapacity(Buy) * ((Amount - 1) / info.AmountPerCapacity(Buy));
            Amount = Mathf.Min(CapMin, apd);
        }
    }

    private void InputAmount(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            Amount = 0;
        }
        else if (int.TryParse(value, out var newAmount))
        {
            Amount = newAmount;
        }
        else
        {
            // Unparseable text reassigns the current value, which rewrites the field text and so
            // restores the last valid number.
            Amount = Amount;
        }
    }

    private void RefreshUIAmount()
    {
        // Updates the field without notify so this write does not re-enter InputAmount.
        tAmountInput.SetTextWithoutNotify(Amount.ToString());
        // Red marks a nonzero amount above the tightest cap.
        tAmountInput.textComponent.color = Amount > 0 && Amount > CapMin ? Color.red : Color.white;
    }

    private void RefreshUIFactors(bool[] factorsValue)
    {
        var n = 0;
        for (var i = 0; i < imFactors.Length; i++)
        {
            // A factor icon shows only when this resource has a nonzero entry for that factor and
            // the view reports the factor as currently on.
            var active = i < info.factors.Length && info.factors[i].value != 0 && factorsValue[i];
            imFactors[i].gameObject.SetActive(active);
            if (active)
            {
                n++;
            }
        }
        // The container is hidden when no icon is visible.
        goFactorsContainer.SetActive(n > 0);
    }

    private void RefreshUITotal()
    {
        // Shows a "not enough X" message and disables trading; colorName, when given, wraps the
        // whole template in a color tag before the placeholders are filled.
        void NotEnough(string title, string colorName)
        {
            var value = "<align=center>{0}\n{1}";
            void colorTxt(string col) => value = string.Format("<color={0}>{1}</color>", col, value);

            if (!string.IsNullOrEmpty(colorName)) colorTxt(colorName);

            tTotal.text = string.Format(value, LocalizationManager.GetTranslation("NOT_ENOUGH"), title);
            tTotal.fontSize = 18;
            tTotalCapacity.enabled = false;
            bTrade.interactable = false;
        }

        // Without any depot capacity the panel always shows the uncolored capacity message,
        // whatever the amount.
        if (capCapacity > 0)
        {
            if (Amount == 0)
            {
                tTotal.text = string.Format("<align=left>{0}\n<align=right><sprite name={1}>{2}", LocalizationManager.GetTranslation(Buy ? "BUY_FOR" : "SELL_FOR"), IconNameMoney, 0);
                tTotal.fontSize = 22;

                tTotalCapacity.enabled = false;

                bTrade.interactable = false;
            }
            else
            {
                // Checks run in order capacity, money, storage, so only the first failing limit is
                // named.
                if (errorCapacity || Amount > capCapacity)
                {
                    NotEnough(LocalizationManager.GetTranslation("CAPACITY").ToLower(), "red");
                }
                else if (errorMoney || Amount > capMoney)
                {
                    NotEnough(LocalizationManager.GetTranslation("CREDITS_TITLE").ToLower(), "red");
                }
                else if (errorStorage || Amount > capStorage)
                {
                    NotEnough(LocalizationManager.GetTranslation("STORAGE").ToLower(), "red");
                }
                else
                {
                    tTotal.text = string.Format("<color=green><align=left>{0}\n<align=right><sprite name={1}>{2}</color>",
                        LocalizationManager.GetTranslation(Buy ? "BUY_FOR" : "SELL_FOR"), IconNameMoney, price.Value * Amount);
                    tTotal.fontSize = 22;

                    bTrade.interactable = true;
                }

                tTotalCapacity.text = string.Format("{0}: <size=140%>x{1}</size>",
                    LocalizationManager.GetTranslation("CAPACITY").ToLower(), Mathf.CeilToInt(Amount / (float)info.AmountPerCapacity(Buy)));
                tTotalCapacity.enabled = true;
            }
        }
        else
        {
            NotEnough(LocalizationManager.GetTranslation("CAPACITY").ToLower(), "");
        }
    }

    private void Trade()
    {
        OnTrade?.Invoke(Id, Amount);

        // Resetting after the callback also sends the emptied order through OnValueChange.
        Amount = 0;
    }
}
