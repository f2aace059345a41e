// The main menu's saves: the slot item's saved-game captions and the erase buttons (erase asks, the verification deletes).
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    private static void SaveSlots(SlotsPanelUI slots)
    {
        SlotItemUI item = (SlotItemUI)FieldOf(slots, "slotItemPrefab");
        Transform save = Add<RectTransform>("goSave", item.transform);
        Set(item, "goSave", save.gameObject);
        Set(item, "tTitle", Add<TextMeshProUGUI>("tTitle", save));
        Set(item, "tTime", Add<TextMeshProUGUI>("tTime", save));
        ExtendedButton verify = Add<ExtendedButton>("eraseVerificationButton", slots.transform, true, button => button.onClick.AddPersistentListener(slots.OnSlotDelete));
        Set(slots, "eraseVerificationButton", verify);
        Set(slots, "eraseButton", Add<ExtendedButton>("eraseButton", slots.transform, true, button => button.onClick.AddPersistentListener(() => verify.gameObject.SetActive(true))));
    }
}
