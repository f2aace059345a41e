/*
 * Draws the link between a source technology and a target rect as UILine children made from
 * linePrefab. Nearly aligned rects get one vertical segment; otherwise the link is a vertical,
 * horizontal, vertical elbow. A dot is added at each end. Every created line is kept in lines, so
 * Learn, Select, Deselect, ResetConnection and UpdateResearched can recolor them all at once.
 * UpdateResearched takes its state from the stored source technology.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIConnection : MonoBehaviour
{
    private const float HORIZONTAL_OFFSET = 30;
    private const float CENTER_OFFSET = 5;
    /// <summary>
    /// Because xMid is the midpoint, the straight case holds when the two x positions are less than
    /// 2 × EPSILON = 8 units apart.
    /// </summary>
    private const float EPSILON = 4;

    [SerializeField] private GameObject linePrefab;
    [SerializeField] private List<UILine> lines = new List<UILine>();
    [SerializeField] private UITechnology fromTechnology;
    private bool isLearned;

    public void Generate(UITechnology fromTechnology, RectTransform to, float VERTICAL_OFFSET)
    {
        this.fromTechnology = fromTechnology;
        RectTransform from = fromTechnology.GetComponent<RectTransform>();
        float xMid = Mathf.Abs((from.position.x + to.position.x) / 2);
        // Moves the end points from the rect centers toward the source's lower edge and the
        // target's upper edge, and VERTICAL_OFFSET pulls them back. Both ends use the source
        // rect's height.
        float distanceToCenter = from.rect.height / 2 - CENTER_OFFSET;
        // Line is straight
        if (Mathf.Abs(from.position.x - xMid) < EPSILON)
        {
            GenerateLine((from.position + to.position) / 2,
                Mathf.Abs(from.position.y - to.position.y),
                isVertical: true);
            GenerateDot(from.position + new Vector3(0, -distanceToCenter + VERTICAL_OFFSET));
            GenerateDot(to.position + new Vector3(0, +distanceToCenter - VERTICAL_OFFSET));
        }
        else // Not straight
        {
            // Each end point moves 30 units sideways toward xMid. For example, with from.x = 100
            // and xMid = 200, |130 − 200| = 70 is less than |70 − 200| = 130, so +30 is chosen.
            Vector3 _from = from.position + new Vector3(
                            Mathf.Abs(from.position.x + HORIZONTAL_OFFSET - xMid) < Mathf.Abs(from.position.x - HORIZONTAL_OFFSET - xMid) ? HORIZONTAL_OFFSET : -HORIZONTAL_OFFSET
                                , -distanceToCenter + VERTICAL_OFFSET);
            Vector3 _to = to.position + new Vector3(
                            Mathf.Abs(to.position.x + HORIZONTAL_OFFSET - xMid) < Mathf.Abs(to.position.x - HORIZONTAL_OFFSET - xMid) ? HORIZONTAL_OFFSET : -HORIZONTAL_OFFSET
                                , +distanceToCenter - VERTICAL_OFFSET);
            Generate(_from, _to);
            GenerateDot(_from);
            GenerateDot(_to);
        }
    }

    void GenerateDot(Vector2 location)
    {
        // Passing true keeps the prefab's world placement when it is parented, and Init then sets
        // the world position directly.
        UILine line = Instantiate(linePrefab, transform, true).GetComponent<UILine>();
        line.InitDot(location, 8);
        lines.Add(line);
    }

    void Generate(Vector2 from, Vector2 to)
    {
        // The first vertical covers the half of the vertical span nearest from, the horizontal
        // spans the full x gap at mid height, and the last vertical covers the other half. For
        // from (0,0) to (100,−200), the three centers are (0,−50), (50,−100) and (100,−150), and
        // each length is 100.
        GenerateLine(new Vector2(from.x, from.y + (to.y - from.y) / 4), Mathf.Abs((from.y - to.y) / 2), isVertical: true);
        GenerateLine(new Vector2((from.x + to.x) / 2, (from.y + to.y) / 2), Mathf.Abs(from.x - to.x), isVertical: false);
        GenerateLine(new Vector2(to.x, to.y - (to.y - from.y) / 4), Mathf.Abs((from.y - to.y) / 2), isVertical: true);
    }

    void GenerateLine(Vector2 center, float length, bool isVertical)
    {
        UILine line = Instantiate(linePrefab, transform, true).GetComponent<UILine>();
        line.Init(center, length, isVertical);
        lines.Add(line);
    }

    public void Learn(Color color)
    {
        isLearned = true;
        // Moving this connection to the end of its siblings draws it above the others, so
        // highlighted lines are not hidden beneath crossing ones.
        transform.SetAsLastSibling();
        foreach (var line in lines)
        {
            line.Learn(color);
        }
    }

    public void Select()
    {
        transform.SetAsLastSibling();
        foreach (var line in lines)
        {
            line.Select();
        }
    }

    public void Deselect()
    {
        foreach (var line in lines)
        {
            line.Deselect();
        }
    }
    /// <summary>
    /// Clears the learned flag and returns every line to its researched-dependent default color.
    /// </summary>
    public void ResetConnection()
    {
        isLearned = false;
        foreach (var line in lines)
        {
            line.Deselect();
        }
    }
    
    public void UpdateResearched()
    {
        foreach (var line in lines)
        {
            // Lines adopt the source technology's learned state, so a connection shows as
            // researched once its origin is learned.
            line.ToggleResearched(fromTechnology.IsLearned);
        }
    }
}
