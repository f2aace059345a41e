/*
 * Shows one save slot in either of two states. The Init overload with a PlayDataHeader shows the
 * preview image, turn, population and save time. The overload without it marks the slot free with
 * a gray tint and a localized label. Both store the slot number and the callback, which OnSelect
 * forwards together with whether the slot holds a save.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class SaveSlotUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI saveSlotText;
    [SerializeField] private Image slotImage;

    [SerializeField] private GameObject shortInfoHolder;
    [SerializeField] private TextMeshProUGUI turnText;
    [SerializeField] private TextMeshProUGUI populationText;

    private int slotNumber = 0;
    private bool hasSaveGame = false;
    private UnityAction<bool, int, bool> onSelectCallback;

    public void Init(int slotNumber, UnityAction<bool, int, bool> callback, Sprite saveImage, PlayDataHeader playDataHeader)
    {
        // When the header has no preview image, the slot keeps whatever sprite it already had.
        if(playDataHeader.previewImage != null)
        {
            slotImage.sprite = HelperTools.CreateSprite(playDataHeader.previewImage);
        }
        turnText.text = playDataHeader.turnNumber.ToString();
        populationText.text = playDataHeader.population.ToString();
        shortInfoHolder.SetActive(true);

        this.slotNumber = slotNumber;
        onSelectCallback = callback;

        slotImage.color = Color.white;
        hasSaveGame = true;
        // The first line holds the day, full month name and year and the second holds the 24-hour
        // time, both formatted with the current culture.
        saveSlotText.text = string.Format("{0}\n{1}", playDataHeader.dateTime.ToString("dd MMMM yyyy"), playDataHeader.dateTime.ToString("HH:mm"));
    }

    public void Init(int slotNumber, UnityAction<bool, int, bool> callback)
    {
        shortInfoHolder.SetActive(false);

        this.slotNumber = slotNumber;
        onSelectCallback = callback;

        slotImage.sprite = null;
        // A free slot has no sprite and shows a dark gray tint instead of white.
        slotImage.color = new Color(0.19607843137254902f, 0.19607843137254902f, 0.19607843137254902f, 1f);
        saveSlotText.text = I2.Loc.LocalizationManager.GetTranslation("FREE_SLOT");
        hasSaveGame = false;
    }

    public void OnSelect(bool isSelected)
    {
        // One of the Init overloads must run first, because they set the callback and slot number
        // passed here.
        onSelectCallback.Invoke(isSelected, slotNumber, hasSaveGame);
    }
}
