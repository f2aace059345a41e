/*
 * Shows one upcoming event badge on the play screen: an icon, a turn countdown, a fill that grows
 * as the event nears, and a tooltip. Init stores the event type, its turn and an optional value.
 * Set is then called each turn to choose a scale animation and redraw. The badge shrinks to a
 * small size when first shown well ahead, grows to full size one turn before the event, and on its
 * turn shrinks to zero and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnnounceUI : MonoBehaviour
{
    static Vector3 SMALL_SCALE = new Vector3(0.75f, 0.75f, 0.75f);
    /// <summary>
    /// The enum order indexes eventIcons and fillColors, so both arrays need one entry per value in
    /// this order.
    /// </summary>
    public enum EAnnounceType { TradeUpdate, Migration, Terraformation, DustStorm, Winter }
    /// <summary>
    /// Countdown length mapped onto the fill: 5 turns left gives an empty fill and 1 turn left
    /// gives 0.8.
    /// </summary>
    const int MAX_TURN_NUMBER = 5;

    [SerializeField] Color[] fillColors;
    [SerializeField] Sprite[] eventIcons;
    [SerializeField] TextMeshProUGUI turnsNumberText;
    [SerializeField] TextMeshProUGUI eventNumberText;
    [SerializeField] Image eventImage;
    [SerializeField] Image fillImage;
    [SerializeField] Image crossImage;
    [SerializeField] TooltipArea tooltip;
    [SerializeField] SpringScaleAnimation springScaleAnimation;
    [SerializeField] AppearanceAnimation appearanceAnimation;

    public EAnnounceType Type { get; private set; }
    public int Turn { get; private set; }
    public int OptionalValue { get; private set; }
    bool isDisplaying = false;
    /// <summary>
    /// False until the first Set, so the small-scale entry animation plays only once.
    /// </summary>
    bool setted = false;


    // === API ===============================================
    public void Init(EAnnounceType type, int turn, int optionalValue = 0)
    {
        Type = type;
        Turn = turn;
        OptionalValue = optionalValue;

        // Starting at full scale means the first Set of a distant event visibly shrinks it to
        // SMALL_SCALE.
        transform.localScale = Vector3.one;
        gameObject.SetActive(true);

        tooltip.Init(OnTooltip);
        tooltip.tooltipType = TooltipArea.ETooltipType.Delegate;
    }
    string OnTooltip()
    {
        if (Type == EAnnounceType.Migration)
        {
            // Depots needed, rounded up: an OptionalValue equal to MIGRATION_UNITSPERDEPOT gives
            // 1, and one more unit gives 2.
            int total = (OptionalValue - 1) / Config.MIGRATION_UNITSPERDEPOT + 1;
            // The depot count turns red when more depots are needed than are free.
            string count = $"<color={((total > GameManager.Instance.PlayData.Transit_DepotsFree(false)) ? "red" : "white")}>{total}</color>";
            // The localized pattern receives the turns left, the migrant count and the coloured
            // depot count.
            string res = string.Format(HelperTools.Localize("ANNOUNCE_" + Type.ToString().ToUpper(), ELocalizationCategory.Tooltips), Turn - GameManager.Instance.PlayData.header.turnNumber, OptionalValue, count);

            if (GameManager.Instance.CurrentLevel.IsDustStorm)
                res += "\n<color=red>(" + HelperTools.Localize("UNAVAILABLE_DUE_TO", ELocalizationCategory.Tooltips) + " " + HelperTools.Localize("DUSTSTORMS", ELocalizationCategory.None) + ")</color>";

            return res;
        }

        return string.Format(HelperTools.Localize("ANNOUNCE_" + Type.ToString().ToUpper(), ELocalizationCategory.Tooltips), Turn - GameManager.Instance.PlayData.header.turnNumber, OptionalValue);
    }
    public void Set(int turnNow)
    {
        // The hide check comes first, so an event that is due or past is removed even if it was
        // never shown.
        if (turnNow >= Turn)
            AnimHide();
        else if (turnNow + 1 >= Turn)
            AnimNextTurn();
        else if (!setted)
            AnimShow();


        Refresh(Turn - turnNow);

        setted = true;
    }

    void AnimShow()
    {
        LeanTween.scale(gameObject, SMALL_SCALE, 1).setEase(LeanTweenType.easeOutCubic);
    }
    void AnimNextTurn()
    {
        LeanTween.scale(gameObject, Vector3.one * 1, 1).setEase(LeanTweenType.easeOutCubic);
    }
    void AnimHide()
    {
        // The parent layout is rebuilt on each update of the shrink so neighbouring badges move
        // into place, and the object is destroyed when the tween completes.
        LeanTween.scale(gameObject, Vector3.zero, 1).setEase(LeanTweenType.easeOutCubic).setOnUpdate(OnUpdate).setOnComplete(() => { Destroy(gameObject); return; });
    }
    void OnUpdate(float t)
    {
        LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
    }


    void Refresh(int turnsRemain)
    {
        eventImage.sprite = eventIcons[(int)Type];
        turnsNumberText.text = $"<sprite name=time>{turnsRemain}";
        eventNumberText.gameObject.SetActive(Type == EAnnounceType.Migration);
        eventNumberText.text = $"{OptionalValue}";

        eventImage.sprite = eventIcons[(int)Type];
        fillImage.color = fillColors[(int)Type];
        // Tweens from the current fill instead of jumping, e.g. 3 turns left fills to 0.4.
        LeanTween.value(fillImage.fillAmount, 1 - (float)turnsRemain / MAX_TURN_NUMBER, 0.8f).setEase(LeanTweenType.easeOutCubic).setOnUpdate(OnFillUpdate);

        // The cross marks migration as blocked during a dust storm, matching the note in the
        // tooltip.
        crossImage.gameObject.SetActive(Type == EAnnounceType.Migration && GameManager.Instance.CurrentLevel.IsDustStorm);
    }
    void OnFillUpdate(float value)
    {
        fillImage.fillAmount = value;
    }
}
