/*
 * Keeps three toggles, for full power, half power and off, in step with a building's player-set
 * power level. Init sets the toggles from the building's PlayerEnabledModifier before it attaches
 * the handlers. Each handler acts only when its own toggle turns on: it changes the building and
 * then calls the change callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class BuildingController : MonoBehaviour
{
    [SerializeField]
    private ExtendedToggle[] toggles;

    private Building building;
    private UnityAction onChangeCallback;

    public void SetOn(bool isOn) 
    { 
        // The false event from the toggle being switched away is ignored. onChangeCallback is
        // called without a null check, so Init must have run.
        if (isOn)
        {
            building.Enable(true);
            onChangeCallback();
        }
    }
    public void SetHalf(bool isOn)
    {
        if (isOn)
        {
            building.HalfEnable(true);
            onChangeCallback();
        }
    }
    public void SetOff(bool isOn)
    {
        if (isOn)
        {
            building.Disable(true);
            onChangeCallback();
        }
    }

    public void Init(BuildingDisplay buildingDisplay, UnityAction onChangeCallback, bool isHalfPowerPossible)
    {
        // The half toggle is offered only when half power is possible and the building is
        // constructed.
        toggles[1].gameObject.SetActive(isHalfPowerPossible && buildingDisplay.Building.IsConstructed);

        // Listeners are removed first so that setting isOn below fires no handler and repeated
        // Init calls don't stack handlers.
        toggles[0].onValueChanged.RemoveAllListeners();
        toggles[1].onValueChanged.RemoveAllListeners();
        toggles[2].onValueChanged.RemoveAllListeners();

        this.onChangeCallback = onChangeCallback;
        building = buildingDisplay.Building;
        // A modifier of 0.5 selects half, 1 selects on, and any other value selects off.
        if (building.PlayerEnabledModifier == 0.5f)
        {
            toggles[1].isOn = true;
        }
        else if (building.PlayerEnabledModifier == 1f)
        {
            toggles[0].isOn = true;
        }
        else
        {
            toggles[2].isOn = true;
        }
        toggles[0].onValueChanged.AddListener(SetOn);
        toggles[1].onValueChanged.AddListener(SetHalf);
        toggles[2].onValueChanged.AddListener(SetOff);
    }
}
