using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a status UI element that displays a penalty message and an icon.
/// </summary>
public class StatusUI : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private TooltipArea tooltipArea;

    /// <summary>
    /// Initializes the StatusUI with the specified penalty and its icon.
    /// </summary>
    /// <param name="penalty">The penalty to display.</param>
    /// <param name="isPenalty">Whether it is shown as a penalty or as a condition.</param>
    public void Init(Building.EPenalty penalty, bool isPenalty)
    {
        tooltipArea.Init("Tooltips/" + (isPenalty ? "" : "CONDITION_") + penalty.ToString().ToUpper());

        image.sprite = GameManager.Instance.GetPenaltyIcon(penalty, isPenalty);
    }
}
