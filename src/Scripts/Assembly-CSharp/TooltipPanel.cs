/*
 * Shows one text tooltip under a caller-given holder, and hides it only for the caller whose id
 * was shown last. Show stores the id, places and scales the panel, fills the text and activates
 * it. Hide(string) checks that id first, so an older caller cannot close a newer tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TooltipPanel : MonoBehaviour
{
    [SerializeField]
    private Canvas canvas;

    [SerializeField]
    private TextMeshProUGUI textField;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private HorizontalLayoutGroup horizontalLayoutGroup;

    private string id;

    public void Show(string id, Transform tooltipHolder, Vector2 tooltipPivot, string text, bool displayBackground = false, Transform specialTooltipHolder = null, bool resetScale = false, float uiScale = 1f)
    {
        // The id is stored before the empty-text check, so an empty call still takes over the id
        // but leaves the panel's visibility as it was.
        this.id = id;
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        canvas.sortingLayerName = "ui";
        // A pivot x of 0 aligns left, 1 aligns right, and any other value centres.
        horizontalLayoutGroup.childAlignment = ((tooltipPivot.x == 0f) ? TextAnchor.UpperLeft : ((tooltipPivot.x == 1f) ? TextAnchor.UpperRight : TextAnchor.MiddleCenter));
        backgroundImage.enabled = displayBackground;
        base.transform.SetParent(tooltipHolder);
        base.GetComponent<RectTransform>().pivot = tooltipPivot;
        base.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        base.GetComponent<RectTransform>().localScale = Vector3.one;
        if (resetScale)
        {
            // Dividing by lossyScale makes the world scale equal uiScale; a parent lossy scale of
            // 0.5 with uiScale 1 gives a local scale of 2.
            base.GetComponent<RectTransform>().localScale = new Vector3(uiScale / base.GetComponent<RectTransform>().lossyScale.x, uiScale / base.GetComponent<RectTransform>().lossyScale.y, uiScale / base.GetComponent<RectTransform>().lossyScale.y);
        }
        textField.text = text;
        if (specialTooltipHolder != null)
        {
            // SetParent keeps the world position by default, and the local scale reset then drops
            // any resetScale adjustment.
            base.transform.SetParent(specialTooltipHolder);
            base.transform.localScale = Vector3.one;
        }
        base.gameObject.SetActive(value: true);
    }

    public void Hide(string id)
    {
        if (this.id == id)
        {
            Hide();
        }
    }

    public void Hide()
    {
        base.gameObject.SetActive(value: false);
    }
}
