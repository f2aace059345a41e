/*
 * A slot in the terraforming panel that shows one stored array of patterns. Its index selects
 * which field of the shared TerraformingData it reads and writes: 0 main, 1 and 2 stash. Init must
 * run first to bind the level, the index, the selection callback and the data. IncomingTerraform
 * then stores an array and wires a pooled PatternDisplayUI per pattern into the toggle group.
 * EmptySlot clears the data and hides the slot, optionally after a reverse animation. Toggle
 * changes flow through OnPatternSelect to set isTerraforming and selectedTerraform and to report
 * true or false to the owner's callback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TerraformingSlotUI : MonoBehaviour
{
   [SerializeField]
   private Sprite[] stashSprites;
	[SerializeField]
	private FrameAnimation arrowAnimation;

	[SerializeField]
	private JumpingAnimation jumpAnimation;

	[SerializeField]
	private Image deleteImage;

	[SerializeField]
	private bool isMainSlot;

	[SerializeField]
	private TextMeshProUGUI slotText;

	[SerializeField]
	private ExtendedToggle eraseSaveButton;

   [SerializeField]
   private ExtendedToggle eraseRecycleButton;

   [SerializeField]
   private TextMeshProUGUI eraseTerraTechText;

	[SerializeField]
	public ToggleGroup patternsToggleGroup;

	[SerializeField]
	private GameObject patternDisplayPrefab;

	[SerializeField]
	private Transform patternsHolder;

	[SerializeField]
	private AppearanceAnimation appearanceAnimation;

	[SerializeField]
	private Image iconImage;

	[SerializeField]
	private LayoutElement layoutElement;

	private TerraformPattern selectedTerraform;

	private bool isTerraforming;

	private Level currentLevel;

	private UnityAction<bool> onTerraformSelect;

	private TerraformingData terraformingData;

	private int slotIndex;

	private List<PatternDisplayUI> patternDisplayUI = new List<PatternDisplayUI>();

	public bool IsMainSlot => isMainSlot;

	public TerraformPattern SelectedTerraform => selectedTerraform;

	public bool IsTerraforming => isTerraforming;

	/// <summary>
	/// Null data, including the state before Init while terraformingData is still null, and a
	/// zero-length array both count as empty.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			if (SlotData != null)
			{
				return SlotData.Length == 0;
			}
			return true;
		}
	}

	public TerraformPattern[] SlotData
	{
	get
	{
		return terraformingData?.GetTerraform(slotIndex);
	}
	set
	{
		// Writes one of three fields chosen by index; any other index stores nothing but still
		// updates the label below.
		switch (slotIndex)
		{
		case 0:
			terraformingData.mainTerraform = value;
			break;
		case 1:
			terraformingData.stash1Terraform = value;
			break;
		case 2:
			terraformingData.stash2Terraform = value;
			break;
		}

		// The erase TerraTech label is updated only for non-null arrays, so clearing the slot
		// leaves the previous amount in the text.
		if (value != null)
		{
			eraseTerraTechText.text = $"<color=green><size=125%><sprite name=terratech>{TerraformingControllerUI.EraseTerraTechAmount(value.Length)}</color>";
		}
	}
	}

	public void Init(Level currentLevel, int slotIndex, UnityAction<bool> onTerraformSelect, TerraformingData terraformingData)
	{
		this.slotIndex = slotIndex;
		this.currentLevel = currentLevel;
		this.onTerraformSelect = onTerraformSelect;
		this.terraformingData = terraformingData;
		// Restores previously saved data without the appearance animation.
		if (!IsEmpty)
		{
			IncomingTerraform(SlotData, playAnimation: false);
		}
		UpdateSlot();
	}

	public void ToggleAnimation(bool isWaitingClick, bool isErasing, int animationIndex)
	{
		deleteImage.enabled = isErasing;
		if (isWaitingClick || isErasing)
		{
			// Passes animationIndex × 0.2 as the animation's second argument, for example 0.4 for
			// index 2.
			jumpAnimation.StartAnimation(null, (float)animationIndex * 0.2f);
		}
		else
		{
			jumpAnimation.StopAnimation();
		}
		if (isWaitingClick)
		{
			// The main slot always passes 0; stash slots pass a random value from 0 to 9.
			arrowAnimation.PlayLoop((!IsMainSlot) ? Random.Range(0, 10) : 0);
		}
		else
		{
			arrowAnimation.StopLoop();
		}
	}

	public void DeselectItems()
	{
		// sendCallback is true, so each toggle switched off runs OnPatternSelect and reports a
		// deselection.
		patternsToggleGroup.SetAllTogglesOff(sendCallback: true);
		currentLevel.ResetTilesUI();
	}

	private void OnTerraformSelected(TerraformPattern data)
	{
		onTerraformSelect(arg0: true);
		isTerraforming = true;
		selectedTerraform = data;
	}

	private void OnTerraformDeselected(TerraformPattern data)
	{
		onTerraformSelect(arg0: false);
		isTerraforming = false;
		selectedTerraform = null;
	}

	public void UpdateTerraformOptions()
	{
		// Re-initialises existing display items only while a pattern is selected. It relies on the
		// pool already holding SlotData.Length items from IncomingTerraform.
		if (SlotData != null && SelectedTerraform != null)
		{
			for (int i = 0; i < SlotData.Length; i++)
			{
				patternDisplayUI[i].Init(SlotData[i], patternsToggleGroup, OnPatternSelect);
			}
		}
	}

	private void OnPatternSelect(bool isSelected, TerraformPattern terraformData)
	{
		if (isSelected)
		{
			OnTerraformSelected(terraformData);
		}
		else
		{
			OnTerraformDeselected(terraformData);
		}
	}

	private void OnDisable()
	{
		// Resets the scale, so a slot disabled while scaled down by the appearance animation comes
		// back at full size.
		base.transform.localScale = Vector3.one;
	}

	public void IncomingTerraform(TerraformPattern[] data, bool playAnimation = true)
	{
		// The data is stored first so that the erase label and UpdateSlot see the new array.
		SlotData = data;
		if (playAnimation)
		{
			// Scale is set to zero before the slot is activated, so the appearance animation grows
			// it from nothing.
			base.transform.localScale = Vector3.zero;
			base.gameObject.SetActive(value: true);
			appearanceAnimation.StartAnimation();
		}
		// Clears any earlier selection with callbacks, so the owner hears of the deselection
		// before the new patterns appear.
		patternsToggleGroup.SetAllTogglesOff(sendCallback: true);
		eraseSaveButton.isOn = false;
		// Called with data.Length, and the loop below indexes the pool from 0 to data.Length − 1;
		// a null array fails here.
		HelperTools.NormalizePool(ref patternDisplayUI, patternDisplayPrefab, patternsHolder, data.Length);
		for (int i = 0; i < data.Length; i++)
		{
			patternDisplayUI[i].Init(data[i], patternsToggleGroup, OnPatternSelect);
		}
		UpdateSlot();
	}

	public void EmptySlot(UnityAction onAnimationFinish = null, bool playAnimation = true)
	{
		// The data is cleared and the tiles reset at once; hiding the slot waits for the animation
		// when one plays.
		SlotData = null;
		eraseSaveButton.isOn = false;
		if (currentLevel != null)
		{
			currentLevel.ResetTilesUI();
		}
		if (playAnimation)
		{
			// When the reverse animation ends, this hides the patterns and the slot, runs
			// onAnimationFinish and then restores the scale.
			appearanceAnimation.RevertAnimation(delegate
			{
				patternsToggleGroup.SetAllTogglesOff(sendCallback: true);
     			foreach (PatternDisplayUI item in patternDisplayUI)
     			{
     				if (item != null)
     				{
     					item.gameObject.SetActive(value: false);
     				}
     			}
				base.gameObject.SetActive(value: false);
				onAnimationFinish?.Invoke();
				base.transform.localScale = Vector3.one;
			});
			// Runs immediately, so the empty-slot text shows while the slot is still animating
			// out.
			UpdateSlot();
			return;
		}
		UpdateSlot();
		patternsToggleGroup.SetAllTogglesOff(sendCallback: true);
		foreach (PatternDisplayUI item2 in patternDisplayUI)
		{
			if (item2 != null)
			{
				item2.gameObject.SetActive(value: false);
			}
		}
		base.gameObject.SetActive(value: false);
		onAnimationFinish?.Invoke();
		base.transform.localScale = Vector3.one;
	}

	public void ToggleSaveButton(bool isInteractable)
	{
		eraseSaveButton.interactable = isInteractable;
	}

	private void UpdateSlot()
	{
		slotText.gameObject.SetActive(IsEmpty);
		// Each erase button appears only when its mechanic is enabled and the slot holds patterns.
		eraseSaveButton.gameObject.SetActive(StashMechanicsAvailable && !IsEmpty);
		eraseRecycleButton.gameObject.SetActive(RecyclingMechanicsAvailable && !IsEmpty);
		if (isMainSlot)
		{
			iconImage.enabled = !IsEmpty;
		}
		else
		{
			// Stash slots swap sprites, element 0 when empty and 1 when filled, while the main
			// slot just hides its icon.
			iconImage.sprite = stashSprites[IsEmpty ? 0 : 1];
		}
	}

    /// <summary>
    /// Both default to false, so the erase buttons stay hidden until RefreshMechanics enables them.
    /// </summary>
    public bool StashMechanicsAvailable { get; private set; } = false;
    public bool RecyclingMechanicsAvailable { get; private set; } = false;

    /// <summary>
    /// Updates only the erase buttons; the text and icon keep whatever UpdateSlot last set.
    /// </summary>
    public void RefreshMechanics(bool stash, bool recycling)
    {
        StashMechanicsAvailable = stash;
        RecyclingMechanicsAvailable = recycling;
         
        eraseSaveButton.gameObject.SetActive(StashMechanicsAvailable && !IsEmpty);
        eraseRecycleButton.gameObject.SetActive(RecyclingMechanicsAvailable && !IsEmpty);
    }
}
