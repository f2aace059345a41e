/*
 * Walks a highlight circle through up to three UI targets in turn. AttachTo clears the queue and
 * shows the circle on the first target, and AttachToSecond and AttachToThird fill the later slots.
 * Each pointer-over hides the circle and moves it to the next filled slot.
 */
using UnityEngine;

public class TutorialHighlightCircle : MonoBehaviour
{
    private RectTransform[] targets = new RectTransform[3];
    private int currentIndex;    

    public void OnPointerOver()
    {
        SetComplete();
    }

    public void ResetAttachment()
    {
        for(int i = 0; i < targets.Length; i++)
        {
            targets[i] = null;
        }
        gameObject.SetActive(false);
        currentIndex = 0;
    }

    /// <summary>
    /// With only targets A and B set, the first hover moves the circle to B. The second hover finds
    /// slot 2 empty, so the circle stays hidden and the index returns to 0.
    /// </summary>
    void SetComplete()
    {
        gameObject.SetActive(false);
        targets[currentIndex] = null;

        currentIndex++;

        if(currentIndex < 3 && targets[currentIndex] != null)
        {
            MoveTo(targets[currentIndex]);
        }
        else
        {
            currentIndex = 0;
        }
    }

    /// <summary>
    /// Reparents the circle to the target, centered, as the last sibling so it draws above the
    /// target's other children.
    /// </summary>
    void MoveTo(RectTransform rect)
    {
        transform.SetParent(rect);
        transform.SetAsLastSibling();
        transform.localScale = Vector3.one;
        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = Vector2.zero;

        gameObject.SetActive(true);
    }

    public void AttachTo(RectTransform rect)
    {
        ResetAttachment();
        targets[0] = rect;

        MoveTo(rect);
    }

    public void AttachToSecond(RectTransform rect)
    {
        targets[1] = rect;
    }

    public void AttachToThird(RectTransform rect)
    {
        targets[2] = rect;
    }
}
