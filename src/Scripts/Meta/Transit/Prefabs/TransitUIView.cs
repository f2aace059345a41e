/*
 * Drives the transit panel. Init subscribes to the game's UI refresh event and sets up the Transit
 * model from the seed, scenario, executed offers and demands. It then sets the current turn, wires
 * the depot tooltip and the terraform page, and calls Open. Both Toggle and Hide go through Open,
 * which flips the open flag and, when opening, recomputes the turn and rebuilds the terraform page
 * and the counters. The static helpers build trading factors, depot counter text and the depot
 * tooltip. A test section lets the turn be stepped by hand and refreshes all three pages.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransitUIView : MonoBehaviour
{
    [SerializeField] private ExtendedButton bOpen;
    [SerializeField] private GameObject goPlane, goPanel;
    [SerializeField] private Canvas canvasPanel;

    [SerializeField] private ToggleGroup toggleGroup;
    /// <summary>
    /// Locking a tab makes its toggle non-interactive, hides the icon and shows the lock image and
    /// condition text; unlocking reverses all four.
    /// </summary>
    [Serializable] public struct Tab
    {
        public ExtendedToggle toggle;
        public Image imIcon, imLock;
        public TextMeshProUGUI textCondition;

        public void SetToggle(ToggleGroup toggleGroup, UnityEngine.Events.UnityAction<bool> onValueChanged)
        {
            this.toggle.group = toggleGroup;
            toggle.onValueChanged.AddListener(onValueChanged);
        }

        public void SetTabLock(bool lockTab)
        {
            this.toggle.interactable = !lockTab;
            this.imIcon.gameObject.SetActive(!lockTab);
            this.imLock.gameObject.SetActive(lockTab);
            this.textCondition.enabled = lockTab;
        }
    }
    [SerializeField] private Tab[] pageTabs;

    [SerializeField] private TransitUIPageTrading pageTradingBuy;
    [SerializeField] private TransitUIPageTrading pageTradingSell;
    [SerializeField] private TransitUIPageTerraform pageTerraform;

    [SerializeField] private TextMeshProUGUI tDepotPlatforms;
    [SerializeField] private TextMeshProUGUI tSlots;
    [SerializeField] private TextMeshProUGUI tDepotShuttles;
    [SerializeField] private TooltipArea tooltip;
    [SerializeField] private TextMeshProUGUI stormText;

    private bool open = false;
    private PlayData playData;

    #region TEST
    [Header("TEST")]
    [SerializeField] bool testRoundInput;
    [SerializeField] TMP_InputField testIFTurn;
    [SerializeField] Button testBPlus;
    [SerializeField] Button testBMinus;

    private int testTurn;
    #endregion

    /// <summary>
    /// Refreshes UI with depots occupied by offers.
    /// </summary>
    private void RefreshDepotsCount()
    {
        // Depot count
        RefreshDepotsCountUI(playData, tDepotPlatforms, tDepotShuttles, false, false);

        // Terraform depots
        int slotsLeft = GameInputHandler.Instance.terraformControllerUi.FreeSlots - playData.Transit_TerraformSlotsInUse;
        // Slots left goes negative when more terraform slots are in use than are free, and then
        // shows in red.
        tSlots.text = $"{slotsLeft}";
        tSlots.color = slotsLeft < 0 ? Color.red : Color.white;
    }

    #region INIT
    public void Init(PlayData playData)
    {
        this.playData = playData;

        // Events
        GameManager.Instance.OnRefreshUI += RefreshUI;

        //Define current round
        Transit.Init(GameManager.Instance.PlayData.header.seed, GameManager.Instance.ScenarioData.tradingScenario, DataManager.Instance.tradingInfo, null,
            playData.Transit_Offers_Executed, playData.Transit_Demands);
        // Transit takes a zero-based turn here, the header's turn number minus one.
        Transit.SetTurn(playData, playData.header.turnNumber - 1, GetFactors(playData));

        // Data
        playData.UpdateData();

        tooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
        tooltip.Init(() => GetDepotsTooltip(playData));

        // RefreshDepotsCount is the page's action callback, so the counters update after each
        // offer action.
        pageTerraform.Init(playData, RefreshDepotsCount);
        pageTerraform.Show(true);

        // Open panel
        open = true;
        // open is set true first, so Open skips its refresh block and flips the flag to false. The
        // panel therefore ends Init closed, and the first real open does the refresh.
        Open();

        TEST_Init();
    }

    private void TEST_Init()
    {
        // TEST
        testIFTurn.transform.parent.gameObject.SetActive(testRoundInput);
        if (testRoundInput)
        {
            testTurn = playData.header.turnNumber - 1;
            testIFTurn.text = testTurn.ToString();
            testIFTurn.onValueChanged.AddListener(TEST_OnIFTurn);
            testBPlus.onClick.AddListener(TEST_OnPlus);
            testBMinus.onClick.AddListener(TEST_OnMinus);
        }
    }

    private void TEST_OnIFTurn(string value)
    {
        if (int.TryParse(testIFTurn.text, out int t))
        {
            // A negative typed turn clamps to 0.
            testTurn = t < 0 ? 0 : t; ;
            TEST_SetTestTurn();
        }
    }

    private void TEST_OnPlus()
    {
        // Plus and minus step by 5, or by 1 while left Alt is held, and the result never goes
        // below 0.
        if (!Input.GetKey(KeyCode.LeftAlt))
            testTurn += 5;
        else
            testTurn++;

        if (testTurn < 0)
            testTurn = 0;
        testIFTurn.text = testTurn.ToString();

        TEST_SetTestTurn();
    }

    private void TEST_OnMinus()
    {
        if (!Input.GetKey(KeyCode.LeftAlt))
            testTurn -= 5;
        else
            testTurn--;

        if (testTurn < 0)
            testTurn = 0;
        testIFTurn.text = testTurn.ToString();
        TEST_SetTestTurn();
    }

    private void TEST_SetTestTurn()
    {
        // Moves the model to the chosen turn and refreshes all three pages from it.
        Transit.SetTurn(playData, testTurn, GetFactors(playData));
        pageTradingBuy.Refresh();
        pageTradingSell.Refresh();
        pageTerraform.Refresh();
    }

    private void TEST_ResetTurn()
    {
        testTurn = playData.header.turnNumber - 1;
        testIFTurn.text = testTurn.ToString();
    }

    private void OnDestroy()
    {
        // Skips the unsubscribe when the manager object has already been destroyed.
        if (GameManager.Instance)
            GameManager.Instance.OnRefreshUI -= RefreshUI;

        // Pairs with the Transit.Init call made in Init.
        Transit.Clear();
    }
    #endregion

    public void Toggle()
    {
        if (open)
            Hide();
        else
            Open();
    }

    #region OPEN / HIDE
    public void Open()
    {
        // The refresh work runs only when going from closed to open.
        if (!open)
        {
            // Data
            if (testRoundInput)
                TEST_ResetTurn();

            Transit.SetTurn(playData, playData.header.turnNumber - 1, GetFactors(playData));

            // UI
            pageTerraform.Refresh();
            RefreshDepotsCount();

            // Clears the new-terraform notice once the panel is seen and updates the resource
            // panel to match.
            if (playData.Transit_NotifyNewTerraform)
            {
                playData.Transit_NotifyNewTerraform = false;
                GameInputHandler.Instance.UpdateResourcePanelUI();
            }
        }
        // Open is also the closing path. Called while open, it only flips the flag and disables
        // the canvas, which is how Hide works.
        open = !open;

        // The storm text is set on both open and close; it shows while a dust storm is active and
        // trading during storms is disabled.
        stormText.enabled = (playData.levelData.dustStormEvent?.isActive ?? false) && !Config.ALLOW_TRADE_DURING_DUST_STORM;
        canvasPanel.enabled = open;
    }

    public void Hide()
    {
        if (!open)
            return;

        Open();
    }
    #endregion    

    #region REFRESH
    private void RefreshUI()
    {
        // Refresh events are ignored while the panel is closed, because Open rebuilds on the next
        // open.
        if (!open)
            return;
        RefreshDepotsCount();
        pageTerraform.RefreshUI();
    }
    #endregion

    #region EVENTS
    private void SelectPage(bool active, TransitUIPage page)
    {
        page.Show(active);
    }

    public void OnPlaneClickSound()
    {
        SoundManager.Play(DataManager.Instance.mouseUpAudio);
    }
    #endregion

    #region
    public static bool[] GetFactors(PlayData playData)
    {
        // The array has one slot per ETradingFactor value; only DustStorm and Winter are set, and
        // the rest stay false.
        bool[] factors = new bool[Enum.GetValues(typeof(ETradingFactor)).Length];

        factors[(int)ETradingFactor.DustStorm] = GameManager.Instance.CurrentLevel.IsDustStormFactor;
        factors[(int)ETradingFactor.Winter] = GameManager.Instance.CurrentLevel.WinterIsActive;

        return factors;
    }

    public static void RefreshDepotsCountUI(PlayData playData, TextMeshProUGUI tDepotPlatforms, TextMeshProUGUI tDepotShuttles, bool showTotal, bool showShuttles)
    {
        // Depot count
        int platforms = playData.GetBuildingsNum(EBuildingType.TradePlatform, false, EModuleType.TradeShuttle, true, true, true, true);
        int freePlatforms = platforms - playData.Transit_DepotsInUse(false);
        // Free is the total minus the depots in use, and showTotal picks "2/5" or "2" style text.
        tDepotPlatforms.text = showTotal ? $"{freePlatforms}/{platforms}" : $"{freePlatforms}";
        // A negative count, for example 3 total and 4 in use giving -1, shows in red.
        tDepotPlatforms.color = freePlatforms < 0 ? Color.red : Color.white;
        if (showShuttles)
        {
            int totalShuttles = playData.GetBuildingsNum(EBuildingType.TradePlatform, true, EModuleType.TradeShuttle, true, true, true, true);
            int freeShuttles = totalShuttles - playData.Transit_DepotsInUse(true);
            tDepotShuttles.text = showTotal ? $"{freeShuttles}/{totalShuttles}" : $"{freeShuttles}";
            tDepotShuttles.color = freeShuttles < 0 ? Color.red : Color.white;
        }
    }

    public static string GetDepotsTooltip(PlayData playData)
    {
        string text = string.Empty;

        int platforms = playData.GetBuildingsNum(EBuildingType.TradePlatform, false, EModuleType.TradeShuttle, true, true, true, true);
        int shuttles = playData.GetBuildingsNum(EBuildingType.TradePlatform, true, EModuleType.TradeShuttle, true, true, true, true);

        string buySummary = BookUIPageTrade.GetBuySummary(playData, null);
        if (!string.IsNullOrEmpty(buySummary))
            text += buySummary + "\n";
        string sellSummary = BookUIPageTrade.GetSellSummary(playData, null);
        if (!string.IsNullOrEmpty(sellSummary))
            text += sellSummary + "\n";

        // The summary heading is added only when a buy or sell summary exists.
        if (!string.IsNullOrEmpty(text))
            text = "\n<line-height=140%><size=115%>" + HelperTools.Localize("SUMMARY") + ":</size>\n" + text;

        // The capacity section appears only when there is at least one platform or shuttle, and
        // each sprite and count pair only when its own total is above zero.
        if (platforms > 0 || shuttles > 0)
        {
            int freePlatforms = platforms - playData.Transit_DepotsInUse(false);
            int freeShuttles = shuttles - playData.Transit_DepotsInUse(true);

            text += "\n<line-height=140%><size=115%>" + HelperTools.Localize("AVAILABLE_TRADING_CAPACITY", ELocalizationCategory.Tooltips) + ":</size>\n";
            if (platforms > 0)
                text += $"<sprite name=platform>{freePlatforms} ";
            if (shuttles > 0)
                text += $"<sprite name=shuttle>{freeShuttles}";
        }
        return text;
    }
    #endregion
}
