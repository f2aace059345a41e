/*
 * Lets the player shift a building's area offset one step at a time with four direction buttons,
 * and reports each new offset through the callback given to Init. Init must run first, because
 * OnMove, UpdateControls and ResetOffset all use the building, offset and callback it stores.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AreaOffsetControlsUI : MonoBehaviour
{
    [SerializeField]
    private ExtendedButton[] buttons;

    private UnityAction<Location> onOffsetChangeCallback;
    private Building building;
    private Location offset;

    public void Init(Building building, UnityAction<Location> onOffsetChangeCallback)
    {
        offset = building.AreaOffset;

        this.onOffsetChangeCallback = onOffsetChangeCallback;
        this.building = building;
        UpdateControls();
    }

    public void OnMove(int direction)
    {
        // The int from the button is cast to EDirection, and ToLocation gives the one-step delta
        // that is added to the running offset.
        offset += ((EDirection)direction).ToLocation();
        onOffsetChangeCallback?.Invoke(offset);
        UpdateControls();
    }

    private void UpdateControls()
    {
        for (int i = 0; i < 4; i++)
        {
            // Button i stands for EDirection i, so buttons needs at least four entries. A button
            // is enabled only while the building reports the cell at its Location minus that
            // direction's step as inside its area effect.
            buttons[i].interactable = building.IsInAreaEffect(building.Location - ((EDirection)i).ToLocation()) ;
        }
    }

    public void ResetOffset()
    {
        offset = Location.Zero;
        onOffsetChangeCallback?.Invoke(offset);

        for (int i = 0; i < 4; i++)
        {
            buttons[i].interactable = true;
        }
    }

    public void Disable()
    {
        // With the callback cleared, later OnMove or ResetOffset calls still change the offset but
        // notify no one.
        onOffsetChangeCallback = null;
        gameObject.SetActive(false);
    }
}
