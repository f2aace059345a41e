/*
 * Base class for UI screens. Show runs Init once, refreshes the data and activates the object, and
 * subclasses can set triggerUpdate to defer a refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class UIScreen : MonoBehaviour
{
    protected bool triggerUpdate = false;
    protected bool isInitialized = false;
    public abstract void UpdateData(bool immediateUpdate = false);
    public abstract ScreenType GetScreenType();
    public virtual void OnTurnFinished(int turnNumber, ScenarioData scenarioData, PlayData playData, int freeHouseSpaces, UnityAction callback) { }

    /// <summary>
    /// A pending refresh runs here once, with immediateUpdate true, and the flag is cleared first.
    /// </summary>
    protected void LateUpdate()
    {
        if (triggerUpdate)
        {
            triggerUpdate = false;
            UpdateData(true);
        }
    }

    /// <summary>
    /// Overrides need to call base.Init. Otherwise isInitialized stays false and every Show runs
    /// Init again.
    /// </summary>
    public virtual void Init()
    {
        isInitialized = true;
    }

    public virtual void Show()
    {
        if (!isInitialized) Init();
        UpdateData(false);
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
