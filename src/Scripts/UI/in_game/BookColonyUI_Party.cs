/*
 * Drives one party row in the colony book UI. Init binds the row to a party from the play data by
 * index and fills the static labels, the required building's name and its first skin sprite.
 * Refresh hides the row when the party is unavailable, marks a missing building or a missing
 * amount of money in red, and sets the button to either a reset countdown or an organize action.
 * Pressing the button calls TakeParty, updates the play data, asks the owner to redraw and plays
 * the serialized sound.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

public class BookColonyUI_Party : MonoBehaviour
{
    [SerializeField] int Index;
    [SerializeField] CanvasGroup canvasGroup;
    [SerializeField] TextMeshProUGUI tTitle;
    [SerializeField] TextMeshProUGUI tHappinessTitle;
    [SerializeField] TextMeshProUGUI tHappinessValue;
    [SerializeField] TextMeshProUGUI tRequiresTitle;
    [SerializeField] TextMeshProUGUI tRequiresValue;
    [SerializeField] Image tRequiresImage;
    [SerializeField] TextMeshProUGUI tPricePerColonistTitle;
    [SerializeField] TextMeshProUGUI tPricePerColonistValue;
    [SerializeField] TextMeshProUGUI tPriceTotalTitle;
    [SerializeField] TextMeshProUGUI tPriceTotalValue;
    [SerializeField] TextMeshProUGUI tButton;
    [SerializeField] Button button;
    [SerializeField] SoundInfo sound;
    [SerializeField] TooltipArea requiresTooltip;

    UnityAction onRefresh;

    PlayData playData;
    PlayData.Party party;

    int turn { get { return playData.header.turnNumber; } }


    public void Init(int index, PlayData playData, UnityAction onRefresh)
    {
        Index = index;
        this.onRefresh = onRefresh;

        this.playData = playData;
        this.party = playData.GetParty(Index);

        tTitle.text = HelperTools.Localize($"PARTY_TITLE_{Index}");

        tHappinessTitle.text = HelperTools.Localize("BONUS_HAPPINESS") + ":";
        tRequiresTitle.text = HelperTools.Localize("REQUIRES") + ":";
        // The building's enum name is upper-cased into the key, e.g. a value Farm gives
        // TITLE_FARM.
        tRequiresValue.text = HelperTools.Localize("TITLE_"+ party.RequiredBuilding.ToString().ToUpper(), ELocalizationCategory.Buildings);
        // Skin 0 supplies the icon shown beside the requirement.
        tRequiresImage.sprite = DataManager.Instance.GetBuildingInfo(party.RequiredBuilding).GetSkin(0).DefaultSprite;
        tPricePerColonistValue.text = party.PricePerColonist.ToString();
        tPriceTotalTitle.text = HelperTools.Localize("PRICE_TOTAL") + ":";

        button.onClick.AddListener(OnButton);

        requiresTooltip.Init(OnRequiresTooltip);
    }
    public void Refresh()
    {
        bool active = party.IsAvailable(playData);
        gameObject.SetActive(active);
        if (!active)
            return;

        tHappinessValue.text = $"+{party.DeltaHappiness} <size=140%><sprite name=happy>";

        // Returns whether the party can be organized now; the two out flags say which requirement
        // failed, so each is coloured on its own.
        bool activateAvailable = party.IsActive(playData, out var buildingUnavailable, out var moneyUnavailable);
        tRequiresTitle.color = tRequiresValue.color = buildingUnavailable ? Color.red : Color.white;
        // A light red tint marks a missing building while keeping its icon readable.
        tRequiresImage.color = buildingUnavailable ? new Color(1, 0.3f, 0.3f, 1) : Color.white;
        tPriceTotalValue.text = party.PriceTotal(playData).ToString();
        tPriceTotalTitle.color = tPriceTotalValue.color = moneyUnavailable ? Color.red : Color.white;

        // Until the party has reset, the row is dimmed and the button shows the turns left and
        // stays disabled, whatever activateAvailable says.
        bool reseted = party.IsReseted(playData);
        canvasGroup.alpha = reseted ? 1 : 0.5f;
        if (!reseted)
        {
            tButton.text = $"{HelperTools.Localize("RESET_IN")} {party.TurnToReset(playData)} <sprite name=time>";
            button.interactable = false;
            return;
        }
        else
        {
            tButton.text = HelperTools.Localize("ORGANIZE");
            // Once the party has reset, the button is enabled only when both the building and the
            // money requirements are met.
            button.interactable = activateAvailable;
        }
    }
    public void OnButton()
    {
        // UpdateData and the refresh callback follow, so this row and the rest of the screen show
        // the changed state.
        party.TakeParty(playData);
        playData.UpdateData();
        onRefresh?.Invoke();

        SoundInfo sound = this.sound;
        if (sound != null)
            SoundManager.PlaySeparate(sound);
    }

    string OnRequiresTooltip()
    {
        // Uses the default localization category, unlike the label in Init, which uses Buildings.
        return "<color=yellow>" + HelperTools.Localize("TITLE_" + party.RequiredBuilding.ToString().ToUpper());
    }
}
