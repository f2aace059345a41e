/*
 * One segment or dot of a connection. Its Image color is a default derived from whether it is a
 * dot and whether it is researched, and Learn or Select can override that color until the next
 * Deselect or ToggleResearched.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILine : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private Image imageRenderer;
    [SerializeField] private int width;
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color researchedColor;
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color unresearchedDotColor;
    [SerializeField] private Color dotColor;

    /// <summary>
    /// Serialized but hidden from the inspector, and set only by Init or InitDot.
    /// </summary>
    [SerializeField, HideInInspector] private bool isDot;
    private bool isResearched;

    /// <summary>
    /// Four cases: a researched dot uses dotColor, an unresearched dot uses unresearchedDotColor, a
    /// researched segment uses researchedColor, and any other segment uses defaultColor.
    /// </summary>
    Color DefaultColor => isDot ? (isResearched ? dotColor : unresearchedDotColor) : (isResearched ? researchedColor : defaultColor);
    Color SelectedColor => selectedColor;

    public void Init(Vector2 center, float length, bool isVertical)
    {
        isDot = false;
        imageRenderer.color = DefaultColor;
        rectTransform.position = center;
        // width is the thickness, so a vertical segment is width by length and a horizontal one is
        // length by width.
        if (isVertical)
        {
            rectTransform.sizeDelta = new Vector2(width, length);
        }
        else
        {
            rectTransform.sizeDelta = new Vector2(length, width);
        }
    }

    public void InitDot(Vector2 location, int size)
    {
        isDot = true;
        imageRenderer.color = DefaultColor;
        rectTransform.position = location;
        rectTransform.sizeDelta = new Vector2(size, size);
    }

    public void Learn(Color color)
    {
        imageRenderer.color = color;
    }

    public void Select()
    {
        imageRenderer.color = SelectedColor;
    }

    public void Deselect()
    {
        imageRenderer.color = DefaultColor;
    }

    /// <summary>
    /// Any learned or selected color is overwritten at once by the new default.
    /// </summary>
    internal void ToggleResearched(bool isResearched)
    {
        this.isResearched = isResearched;
        imageRenderer.color = DefaultColor;
    }
}
