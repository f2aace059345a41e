/*
 * Runs the terraforming panel, which holds an array of slot views: index 0 receives new patterns
 * and the later indices store them. Init passes the level, the data and the host callbacks to
 * every slot and to the tab manager. Tab clicks come back through OnSlotSelected. It records
 * selectedSlotIndex and lets HandleAction act according to the current EMode. UpdateLooks then
 * refreshes the slot button animations, the tab visibility and the toolbar button.
 * IncomingTerraform and TransitTerraform fill slots, and TryTerraform writes the selected pattern
 * onto level tiles and then empties its slot.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static TerraformingControllerUI;

public class TerraformingControllerUI : MonoBehaviour
{
    /// <summary>
    /// The mode decides how HandleAction treats the next tab selection. Save and Erase each handle
    /// one selection and then fall back to Select.
    /// </summary>
    public enum EMode
    {
        Select = 0,
        Save = 1,
        Erase = 2,
        Terraform = 3
    }

    private TerraformingData terraformingData;
    [SerializeField]
    private TerraformingSlotUI[] terraformingSlots;
    [SerializeField]
    private TabsManager tabsManager;
    [SerializeField]
    private ExtendedButton toggleStore;
    [SerializeField]
    private SoundInfo terraformSound;
    [SerializeField]
    private SoundInfo waterTerraformSound;
    [SerializeField]
    private GameObject terraformingContent;
    [SerializeField]
    private Image buttonIconImage;
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    private Color[] fillColors;
    [SerializeField]
    private Sprite[] terraformIconSprites;
    [SerializeField]
    private Sprite[] chestSprites;
    [SerializeField]
    private SpringScaleAnimation buttonSpringScaleAnimation;
    [SerializeField]
    private FrameAnimation frameAnimation;

    private EMode mode;
    private Level level;
    /// <summary>
    /// Holds -1 when no tab is selected, and SelectedSlot is then null. It stays 0 until the first
    /// selection arrives.
    /// </summary>
    private int selectedSlotIndex;
    /// <summary>
    /// Holds the slot that was selected when erase mode was switched on. An erase happens only when
    /// the next click lands on this same slot. It can be -1 if no slot was selected then.
    /// </summary>
    private int eraseSlotIndex;
    /// <summary>
    /// Holds the number of unlocked storage slots, set by RefreshMechanicsViews. FreeSlots,
    /// SavedSlots and the toolbar fill only count slots 1 to activeSaveSlots.
    /// </summary>
    private int activeSaveSlots;
    private UnityAction<bool> onTerraformingSelect;
    private UnityAction<bool> onToggleNextTurnButton;
    private UnityAction<Location> onTerraformModification;
    /// <summary>
    /// Holds the last fill colour and amount that were animated, so the spring animation plays only
    /// when one of them changes.
    /// </summary>
    private Color oldButtonColor;
    private float oldButtonFill;

    /// <summary>
    /// True only in Terraform mode while some tab is selected.
    /// </summary>
    public bool IsTerraforming => mode == EMode.Terraform & selectedSlotIndex != -1;
    public bool IsReceivingTerraform => !MainSlot.IsEmpty;
    public TerraformingSlotUI SelectedSlot => selectedSlotIndex != -1 ? terraformingSlots[selectedSlotIndex] : null;
    public TerraformingSlotUI[] GetStorageSlots()
    {
        //the first slot is reserved as the receiver
        if (terraformingSlots.Length <= 1) return null;
        // With 4 slots the copy holds indices 1 to 3, so it has 3 entries.
        TerraformingSlotUI[] slots = new TerraformingSlotUI[terraformingSlots.Length - 1];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = terraformingSlots[i + 1];
        }
        return slots;
    }
    public TerraformingSlotUI MainSlot => terraformingSlots[0];
    public int FreeSlots
    {
        get
        {
            int result = 0;
            // The loop stops at the end of the array or at activeSaveSlots, whichever comes first.
            // For example, with 5 slots and 2 active it checks only indices 1 and 2.
            for (int i = 1; i < terraformingSlots.Length & i <= activeSaveSlots; i++)
            {
                if (terraformingSlots[i].IsEmpty) result++;
            }
            return result;
        }
    }
    public int SavedSlots
    {
        get
        {
            int result = 0;
            for (int i = 1; i < terraformingSlots.Length & i <= activeSaveSlots; i++)
            {
                if (!terraformingSlots[i].IsEmpty) result++;
            }
            return result;
        }
    }

    /// <summary>
    /// Must run before any other member, because level, data and the callbacks stay null until
    /// then. Each slot gets its array position as its index.
    /// </summary>
    public void Init(Level level, TerraformingData data, UnityAction<bool> onTerraformingSelect, UnityAction<bool> onToggleNextTurnButton, UnityAction<Location> onTerraformModification)
    {
        this.onTerraformModification = onTerraformModification;
        this.level = level;
        this.terraformingData = data;
        this.tabsManager.InitCallback(OnSlotSelected);
        this.onToggleNextTurnButton = onToggleNextTurnButton;
        this.onTerraformingSelect = onTerraformingSelect;
        int i = 0;
        foreach (var slot in terraformingSlots)
        {
            slot.Init(level, i, OnTerraformSelect, data);
            i++;
        }
        if (!MainSlot.IsEmpty)
        {
            this.tabsManager.SetTab(0, true);
            // Passing false disables the next-turn button, since the receiving slot is not empty
            // here.
            OnSkipSelect(false);
        }
        UpdateTabsVisibility();
        // The panel opens on load only if at least one slot already holds a pattern.
        terraformingContent.SetActive(terraformingSlots.Any(s => !s.IsEmpty));
    }
    private void UpdateButtonDisplay()
    {
        // The frame animation loops for as long as the data reports a pattern waiting in the
        // receiving slot.
        if (terraformingData.HasMainSlot)
        {
            frameAnimation.PlayLoop(0);
        }
        else
        {
            frameAnimation.StopLoop();
        }
        // A waiting pattern, or having no storage unlocked, shows the terraform icon, filled
        // completely or not at all. Otherwise the chest icon shows the used share of the storage,
        // for example 1 used of 2 gives a fill of 0.5.
        if (terraformingData.HasMainSlot | activeSaveSlots == 0)
        {
            buttonIconImage.sprite = terraformIconSprites[0];
            fillImage.fillAmount = terraformingData.HasMainSlot ? 1 : 0;
            fillImage.color = fillColors[0];
        }
        else
        {
            buttonIconImage.sprite = terraformingData.NumberOfUsedSlots == 0 ? chestSprites[0] : chestSprites[1];
            fillImage.fillAmount = (float)terraformingData.NumberOfUsedSlots / activeSaveSlots;
            fillImage.color = fillColors[1];
        }
        if (oldButtonColor != fillImage.color || fillImage.fillAmount != oldButtonFill)
        {
            buttonSpringScaleAnimation.StartAnimation();
            oldButtonColor = fillImage.color;
            oldButtonFill = fillImage.fillAmount;
        }
    }
    public void ToggleTerraformDisplay()
    {
        //deselect tabs
        if (terraformingContent.activeSelf)
        {
            for (int i = 0; i < terraformingSlots.Length; i++)
            {
                terraformingSlots[i].DeselectItems();
            }
            mode = EMode.Select;
        }
        terraformingContent.SetActive(!terraformingContent.activeSelf);
        if (terraformingContent.activeSelf)
        {
            UpdateLooks();
        }
    }
    public void RefreshMechanicsViews(int saveSlots, bool recycling, bool terraformStore)
    {
        activeSaveSlots = saveSlots;
        tabsManager.SetSaveSlots(saveSlots);
        for (int i = 0; i < terraformingSlots.Length; i++)
        {
            // Storing is enabled in the slots only when at least one save slot is unlocked.
            terraformingSlots[i].RefreshMechanics(saveSlots > 0, recycling);
        }
        toggleStore.gameObject.SetActive(terraformStore);
        //update current slots
        foreach (var slot in terraformingSlots)
        {
            if (slot.SlotData != null)
            {
                //init slot terrains with new mechanics
                slot.SlotData = slot.SlotData;
            }
        }
        UpdateButtonDisplay();
    }
    /// <summary>
    /// Each slot receives this callback in Init. Picking a pattern enters Terraform mode and
    /// dropping it returns to Select, and then the host is told.
    /// </summary>
    private void OnTerraformSelect(bool isSelected)
    {
        mode = isSelected ? EMode.Terraform : EMode.Select;
        UpdateLooks();
        this.onTerraformingSelect?.Invoke(isSelected);
    }
    private void OnSlotSelected(bool isSelected, int slotIndex, bool wasClicked)
    {
        // Deselecting a tab leaves Terraform mode before HandleAction runs. selectedSlotIndex is
        // updated first because the Save case reads SelectedSlot.
        if (!isSelected & mode == EMode.Terraform)
            mode = EMode.Select;
        this.selectedSlotIndex = isSelected ? slotIndex : -1;
        HandleAction(slotIndex, isSelected, wasClicked);
        // A click that deselected a tab also clears that slot's item selection.
        if (!isSelected & wasClicked)
        {
            terraformingSlots[slotIndex].DeselectItems();
        }
    }
    public void OnSkipSelect(bool isOn)
    {
        // The next-turn button is enabled when the receiving slot is empty or the caller passes
        // true.
        this.onToggleNextTurnButton.Invoke(MainSlot.IsEmpty | isOn);
    }
    public void OnSaveSelect(bool isOn)
    {
        mode = isOn ? EMode.Save : EMode.Select;
        UpdateLooks();
    }
    public void OnEraseSelect(bool isOn)
    {
        mode = isOn ? EMode.Erase : EMode.Select;
        if (isOn)
        {
            // Remembers the current tab as the erase target. With no tab selected this is -1, and
            // then no click can match it.
            eraseSlotIndex = selectedSlotIndex;
        }
        else
        {
            eraseSlotIndex = 0;
        }
        UpdateLooks();
    }
    private void HandleAction(int newSlotIndex, bool isSlotSelected, bool clickWasMade)
    {
        switch (mode)
        {
            // Terraform and Select react the same way. Picking a tab clears the receiving slot's
            // selection and, while it holds a pattern, keeps the next-turn button off.
            case EMode.Terraform:
                if (newSlotIndex >= 0 & isSlotSelected)
                {
                    MainSlot.DeselectItems();
                    if (!MainSlot.IsEmpty)
                    {
                        onToggleNextTurnButton.Invoke(false);
                    }
                }
                break;
            case EMode.Select:
                if (newSlotIndex >= 0 & isSlotSelected)
                {
                    MainSlot.DeselectItems();
                    if (!MainSlot.IsEmpty)
                    {
                        onToggleNextTurnButton.Invoke(false);
                    }
                }
                break;
            case EMode.Save:
                // Saving needs a selected storage slot. Only an empty one takes the receiving
                // slot's data, and then the receiving slot is emptied, that tab is shown and next
                // turn is enabled.
                if (selectedSlotIndex != -1 && !SelectedSlot.IsMainSlot)
                {
                    if (SelectedSlot.IsEmpty)
                    {
                        //save to slot
                        terraformingSlots[newSlotIndex].IncomingTerraform(MainSlot.SlotData, false);
                        MainSlot.EmptySlot(null, false);
                        this.tabsManager.SetTab(newSlotIndex, false);
                        this.onToggleNextTurnButton(true);
                    }
                    MainSlot.DeselectItems();
                    mode = EMode.Select;

                }
                break;
            case EMode.Erase:
                // The erase happens only for a click on the slot that was remembered when erase
                // mode began.
                if (clickWasMade && newSlotIndex == eraseSlotIndex)
                {
                    //erase saved terraform
                    int terraTechAmount = EraseTerraTechAmount(terraformingSlots[newSlotIndex].SlotData.Length);
                    terraformingSlots[newSlotIndex].EmptySlot(null, false);
                    terraformingSlots[newSlotIndex].DeselectItems();
                    GameManager.Instance.PlayData.AddResource(EResourceType.TerraTech, terraTechAmount);
                    HelperTools.Set(ESteamAchievement.RecycleTerraform, 1, false);
                }
                // The range check covers the -1 case left by OnEraseSelect.
                if (eraseSlotIndex >= 0 && eraseSlotIndex < terraformingSlots.Length)
                {
                    terraformingSlots[eraseSlotIndex].DeselectItems();
                }
                // Any selection in erase mode ends it, whether or not something was erased.
                eraseSlotIndex = 0;
                mode = EMode.Select;
                break;
        }
        // After every action the next-turn button is enabled exactly when the receiving slot is
        // empty.
        OnSkipSelect(MainSlot.IsEmpty);
        UpdateLooks();
    }

    private void UpdateLooks()
    {
        // The & operators bind tighter than ||, so the upload button animates when a waiting
        // pattern is not the selected tab outside erase mode, or whenever no tab is selected.
        MainSlot.ToggleAnimation(!MainSlot.IsEmpty & selectedSlotIndex != 0 & mode != EMode.Erase || SelectedSlot == null, //animate upload button
            !MainSlot.IsEmpty & mode == EMode.Erase & eraseSlotIndex == 0, //animate erase button
            0);
        for (int i = 1; i < terraformingSlots.Length; i++)
        {
            // The last argument i - 1 is the slot's position among the storage slots.
            terraformingSlots[i].ToggleAnimation(terraformingSlots[i].IsEmpty & mode == EMode.Save, //store button
                !terraformingSlots[i].IsEmpty & mode == EMode.Erase & i == eraseSlotIndex, i - 1); //erase button
        }
        // The receiving slot offers saving while storage slot 1 or 2 is empty.
        MainSlot.ToggleSaveButton(terraformingSlots[1].IsEmpty || terraformingSlots[2].IsEmpty);
        this.UpdateTabsVisibility();
        GameManager.Instance.RefreshUI();
    }

    /// <summary>
    /// Opens the panel if needed and puts the patterns in the receiving slot, which becomes the
    /// selected tab. Next turn stays disabled until that slot is emptied.
    /// </summary>
    public void IncomingTerraform(TerraformPattern[] terraformingPatterns)
    {
        if (!terraformingContent.activeSelf) ToggleTerraformDisplay();
        onToggleNextTurnButton.Invoke(false);//disable skip button
        MainSlot.IncomingTerraform(terraformingPatterns, true);
        tabsManager.SetTab(0, true);
        selectedSlotIndex = 0;
        UpdateTabsVisibility();
    }

    public void TransitTerraform(TerraformPattern terraformingPatterns)
    {
        if (!terraformingContent.activeSelf) ToggleTerraformDisplay();
        // Checks the second-to-last slot and then the last one, and places the pattern in the
        // first empty one. With 4 slots it tries index 2 and then 3. If both are full, nothing is
        // stored.
        int i = 2;
        for (; i > 0; i--)
        {
            if (terraformingSlots[terraformingSlots.Length - i].IsEmpty)
            {
                tabsManager.SetTab(terraformingSlots.Length - i, true);
                terraformingSlots[terraformingSlots.Length - i].IncomingTerraform(new[] { terraformingPatterns }, true);
                break;
            }
        }
        UpdateTabsVisibility();
        i = Mathf.Clamp(terraformingSlots.Length - i, 1, terraformingSlots.Length - 1);
        HelperTools.Set(ESteamAchievement.BuyTerraform, 1, false);
    }

    public void RotateTerraform(Location newTile, bool clockwise)
    {
        // Needs a selected slot that has a selected pattern.
        SelectedSlot.SelectedTerraform.RotateTerraform(clockwise);
        OnModifyTerraform(newTile);
    }

    public void FlipTerraform(Location newTile, bool horizontal)
    {
        // The host and the slot are told only when the flip succeeded.
        if (SelectedSlot.SelectedTerraform.TryFlipTerraform(horizontal))
        {
            OnModifyTerraform(newTile);
        }
    }

    private void OnModifyTerraform(Location newTile)
    {
        onTerraformModification?.Invoke(newTile);
        SelectedSlot.UpdateTerraformOptions();
    }

    public void OnRightClick()
    {
        if (selectedSlotIndex != -1)
        {
            // Right-click cancels an active pattern pick in the selected slot and does nothing
            // otherwise.
            if (SelectedSlot.IsTerraforming)
            {
                SelectedSlot.DeselectItems();
            }
        }
    }

    public bool TryTerraform(Location startTile, ScenarioData.DesignatedTerraformingArea designatedTerraformingArea)
    {
        // The level returns the resulting terrain grid, indexed [row, column] from startTile,
        // together with the per-tile animations, and reports whether anything was applied.
        var displayTerraform = level.DisplayTerraform(SelectedSlot.SelectedTerraform, startTile, out bool wasTerraformed, out var tileAnimations, out var notTerra, designatedTerraformingArea);
        if (wasTerraformed)
        {
            GameManager.Instance.SoftShake();
            int terrHeight = SelectedSlot.SelectedTerraform.Height;
            int terrWidth = SelectedSlot.SelectedTerraform.Width;
            bool playWaterSound = false;
            float timeCounter = 0;
            for (int i = 0; i < terrHeight; i++)
            {
                for (int j = 0; j < terrWidth; j++)
                {
                    var baseTile = level.GetTile(new Location(startTile.x + j, startTile.y + i, startTile.z));
                    // Pattern cells that fall off the map are skipped.
                    if (baseTile == null) continue;
                    if (displayTerraform[i, j] != baseTile.TerrainType)
                    {
                        // The shake delay grows by 0.1 s for each tile rewritten before it, so the
                        // third changed tile waits 0.2 s.
                        baseTile.ShakeAnimation(timeCounter);
                    }
                    // Deposit tiles are rewritten even when their terrain type does not change.
                    if (baseTile.TerrainType != displayTerraform[i, j] | HelperTools.IsDeposit(baseTile.TerrainType))
                    {
                        if (displayTerraform[i, j] == ETerrainType.Water)
                        {
                            playWaterSound = true;
                        }
                        baseTile.SetTerrain(displayTerraform[i, j], false, true, true, tileAnimations[i, j]);
                        baseTile.UpdateOrder();
                        timeCounter += 0.1f;
                    }
                    baseTile.OnPointerExit(ELayerType.Surface);
                }
            }

            // If any tile became water, the water sound plays instead of the normal one.
            if (playWaterSound)
            {
                SoundManager.PlaySeparate(waterTerraformSound);
            }
            else
            {
                SoundManager.PlaySeparate(terraformSound);
            }

            mode = EMode.Select;
            UpdateLooks();
            // The callback runs after the slot has been emptied. It refreshes the tabs, enables
            // next turn if nothing waits, and reselects a storage tab.
            SelectedSlot.EmptySlot(() =>
            {
                this.UpdateTabsVisibility();
                if (MainSlot.IsEmpty) this.onToggleNextTurnButton.Invoke(true);
                if (selectedSlotIndex > 0)
                {
                    tabsManager.SetTab(selectedSlotIndex, false);
                }
            }, true);
            HelperTools.Add(ESteamAchievement.Terraforms, 1);
        }

        return wasTerraformed;
    }

    public void UpdateTabsVisibility()
    {
        // Skips the last two slots. The receiving slot's tab is visible only while it holds a
        // pattern, and the other tabs always stay visible.
        for (int i = 0; i < terraformingSlots.Length - 2; i++)
        {
            tabsManager.ToggleTab(i, !terraformingSlots[i].IsMainSlot || !terraformingSlots[i].IsEmpty);
        }

        UpdateButtonDisplay();
    }

    public static int EraseTerraTechAmount(int patternsAmount)
    {
        // The refund is 0 for no patterns, 1 for one pattern, and otherwise 2, or 3 while the
        // Geologist specialist is active. For example, 3 patterns give 2, or 3 with the Geologist.
        return patternsAmount <= 0 ? 0 : patternsAmount == 1 ? 1 : !GameManager.Instance.PlayData.IsColonySpecialistActive(ESpecialist.Geologist) ? 2 : 3;
    }
}
