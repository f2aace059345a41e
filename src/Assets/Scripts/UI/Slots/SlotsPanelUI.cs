/*
 * Lists the save slots of one game mode and drives the buttons for the selected slot. Init(mode,
 * count) fills pooled SlotItemUI entries that share one toggle group and hides every action
 * button. Selection callbacks from the items then show erase and load for a used slot, or
 * start-new for a free one. The load, start and delete handlers act on SelectedSlot and report
 * through the events. SelectedSlot is -1 after a deselect or a failed SelectFirstSlot search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SlotsPanelUI : PanelUI
{
    [SerializeField] private ToggleGroup toggleGroup;
    [SerializeField] private SlotItemUI slotItemPrefab;
    [SerializeField] private ExtendedButton eraseButton;
    [SerializeField] private ExtendedButton eraseVerificationButton;
    [SerializeField] private ExtendedButton loadButton;
    [SerializeField] private ExtendedButton startNew;

    protected List<SlotItemUI> slotItems = new List<SlotItemUI>();

    public EGameMode GameMode { get; private set; }
    /// <summary>
    /// Starts at 0, not -1, until a slot is selected or deselected.
    /// </summary>
    public int SelectedSlot { get; private set; }

    public int SlotsCount => slotItems.Count;

    public event UnityEngine.Events.UnityAction<int, bool> OnSlotAction;
    public event UnityEngine.Events.UnityAction<int> OnDeselectSlot;
    public event UnityEngine.Events.UnityAction<int> OnDeleteSlot;

    public override void Init()
    {
        
    }
    
    public void Init(EGameMode mode, int count)
    {
        GameMode = mode;
        // Pool items are created under the prefab's own parent, so the prefab must sit in the list
        // container.
        HelperTools.NormalizePool(ref slotItems, slotItemPrefab.gameObject, slotItemPrefab.transform.parent, count);

        for (int i = 0; i < count; i++)
        {
            slotItems[i].Init(i, mode, toggleGroup, OnSlotSelect, OnSlotDeselect);
        }

        eraseVerificationButton.gameObject.SetActive(false);
        eraseButton.gameObject.SetActive(false);
        loadButton.gameObject.SetActive(false);
        startNew.gameObject.SetActive(false);
    }

    private void OnSlotSelect(int id)
    {
        SelectedSlot = id;
        // Checks freeness again from SaveLoad instead of the item's Free, so a slot whose save
        // failed to load still counts as used here.
        bool free = GameMode == EGameMode.Campaign ? !SaveLoad.HasSavedCampaign(id.ToString()) : !SaveLoad.HasSaveGame(GameMode, id.ToString());
        
        eraseButton.gameObject.SetActive(!free);
        loadButton.gameObject.SetActive(!free);
        eraseVerificationButton.gameObject.SetActive(false);
        startNew.gameObject.SetActive(free);
    }

    public void OnLoadButton()
    {
        if (GameMode == EGameMode.Campaign)
        {
            // The loaded campaign is published before the scene changes. If its mission is active
            // and a game save exists, that game is loaded; otherwise the campaign screen opens.
            var campaignData = SaveLoad.LoadCampaign(SelectedSlot.ToString());
            GameManager.CampaignData = campaignData;
            if (campaignData.isMissionActive && SaveLoad.HasSaveGame(GameMode, SelectedSlot.ToString()))
            {
                GameLoader.Instance.LoadGameFromMenu(() =>
                {
                    // The callback reads SelectedSlot when it runs, not when the button was
                    // pressed. A false return from SetState sends the slot to
                    // HandleLoadGameException.
                    if (!GameManager.Instance.SetState(SaveLoad.LoadGame(GameMode, SelectedSlot.ToString())))
                    {
                        HelperTools.HandleLoadGameException(GameMode, SelectedSlot.ToString());
                    }
                });    
            }
            else
            {
                GameLoader.Instance.LoadCampaign(() => { Campaign.CampaignUI.Instance.Init(campaignData);});
            }
        }
        else
        {
            // Other modes clear any campaign data left from an earlier campaign load.
            GameManager.CampaignData = null;
            GameLoader.Instance.LoadGameFromMenu(() =>
            {
                if (!GameManager.Instance.SetState(SaveLoad.LoadGame(GameMode, SelectedSlot.ToString())))
                {
                    HelperTools.HandleLoadGameException(GameMode, SelectedSlot.ToString());
                }
            });
        }
    }

    private void OnSlotDeselect(int id)
    {
        if (SelectedSlot != id) return;  //if selected another slot, keep buttons state
            
        eraseVerificationButton.gameObject.SetActive(false);
        eraseButton.gameObject.SetActive(false);
        loadButton.gameObject.SetActive(false);
        startNew.gameObject.SetActive(false);
        // -1 marks that nothing is selected; SelectFirstSlot tests for this.
        SelectedSlot = -1;
        
        OnDeselectSlot?.Invoke(id);
    }
    
    public void OnStartButton()
    {
        // Freeness is checked again at click time and sent with the slot id to OnSlotAction
        // listeners, and the panel then hides itself.
        bool free = GameMode == EGameMode.Campaign ?
            !SaveLoad.HasSavedCampaign(SelectedSlot.ToString()) :
            !SaveLoad.HasSaveGame(GameMode, SelectedSlot.ToString()); 
        
        OnSlotAction?.Invoke(SelectedSlot, free);
        Show(false);
    }

    public void OnSlotDelete()
    {
        if (GameMode != EGameMode.Campaign)
        {
            SaveLoad.HasSaveGame(GameMode, SelectedSlot.ToString());
        }
        else
        {
            SaveLoad.HasSavedCampaign(SelectedSlot.ToString());
        }

        if (GameMode == EGameMode.Campaign)
        {
            // A campaign slot loses both its campaign record and its game save; other modes delete
            // only the game save.
            SaveLoad.DeleteCampaign(SelectedSlot.ToString());
        }
        SaveLoad.DeleteGame(GameMode, SelectedSlot.ToString());
            
        DeselectAll();
        // Rebuilds the list with four slots, whatever count was used before.
        Init(GameMode, 4);
        
        OnDeleteSlot?.Invoke(SelectedSlot);
    }

    public void DeselectAll()
    {
        toggleGroup.SetAllTogglesOff();
    }

    public void SelectFirstSlot(bool free, bool selectAny = false)
    {
        // Keeps the current selection when it already has the wanted freeness. SelectedSlot must
        // be below the item count here.
        if (SelectedSlot >= 0 && slotItems[SelectedSlot].Free == free)
        {
            return;
        }
        
        for (int i = 0; i < slotItems.Count; i++)
        {
            // Picks the first slot in list order with the wanted freeness. Select turns its toggle
            // on, and the item callback then sets SelectedSlot.
            if (slotItems[i].Free == free)
            {
                slotItems[i].Select();    
                return;
            }
        }

        // When no slot matches, selectAny falls back to the first slot of the opposite kind.
        if (selectAny)
        {
            for (int i = 0; i < slotItems.Count; i++)
            {
                if (slotItems[i].Free == !free)
                {
                    slotItems[i].Select();    
                    return;
                }
            }
        }
        
        // Reached only when no slot was selected, so the selection is cleared.
        SelectedSlot = -1;
        toggleGroup.SetAllTogglesOff();
    }
}
