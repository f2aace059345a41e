/*
 * Shows one map attribute as a square icon button sized through its LayoutElement, with a tooltip
 * key built from the attribute name. The first Init sets up a fixed display that is on and cannot
 * be clicked. The second Init makes it clickable, and Toggle then flips the on state, dims the
 * icon when off and reports the attribute and new state to the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MapAttributeUI : MonoBehaviour
{
    /// <summary>
    /// Alpha for an icon that is off: 100 of 255, about 0.39.
    /// </summary>
    private const float ALPHA_VALUE = 100f / 255f;
    [SerializeField] private Image image;
    [SerializeField] private ExtendedButton button;
    [SerializeField] private TooltipArea tooltipArea;

    private bool isOn;
    private bool isInteractable;
    private UnityAction<EMapAttribute, bool> onSelectedCallback;
    private EMapAttribute mapModifier;

    public bool IsOn { get { return isOn; } }
    public EMapAttribute Attribute { get { return mapModifier; } }

    public void Init(EMapAttribute eMapModifier, Sprite sprite, int size)
    {
        isInteractable = false;
        image.sprite = sprite;
        isOn = true;
        image.color = new Color(1f, 1f, 1f, 1f);
        button.interactable = false;
        mapModifier = eMapModifier;
        GetComponent<LayoutElement>().preferredHeight = size;
        GetComponent<LayoutElement>().preferredWidth = size;
        // The key uses the upper-cased enum name, so an attribute named Foo gives Tooltips/FOO.
        tooltipArea.localizationKey = "Tooltips/" + eMapModifier.ToString().ToUpper();
    }

    public void Init(EMapAttribute eMapModifier, Sprite sprite, int size, UnityAction<EMapAttribute, bool> onSelected, bool isOn = false)
    {
        mapModifier = eMapModifier;
        onSelectedCallback = onSelected;
        isInteractable = true;
        image.sprite = sprite;
        this.isOn = isOn;
        image.color = new Color(1f, 1f, 1f, isOn ? 1f : ALPHA_VALUE);
        button.interactable = true;
        GetComponent<LayoutElement>().preferredHeight = size;
        GetComponent<LayoutElement>().preferredWidth = size;
        tooltipArea.localizationKey = "Tooltips/" + eMapModifier.ToString().ToUpper();
    }

    public void Toggle()
    {
        isOn = !isOn;
        image.color = new Color(1f, 1f, 1f, isOn ? 1f : ALPHA_VALUE);
        onSelectedCallback?.Invoke(mapModifier, isOn);
    }
}
