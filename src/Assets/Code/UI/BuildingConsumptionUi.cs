/*
 * Shows a building's energy, water, worker and spice use, its happiness, and one status icon per
 * penalty. The public Show reads current and maximum figures from the building and passes them to
 * the private Show. The private Show turns each row on or off, writes "current" or "current/max",
 * and colours the row red when the matching penalty is present. The public Show then sets the
 * happiness row and the opacity. The panel stays active only while at least one of the four
 * resource rows is visible.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingConsumptionUI : MonoBehaviour
{
    [SerializeField]
    private Image energyImage;
    [SerializeField]
    private TextMeshProUGUI energyText;
    [SerializeField]
    private Image waterImage;
    [SerializeField]
    private TextMeshProUGUI waterText;
    [SerializeField]
    private Image workerImage;
    [SerializeField]
    private TextMeshProUGUI workersText;
    [SerializeField]
    private Image spicesImage;
    [SerializeField]
    private TextMeshProUGUI spicesText;
    [SerializeField]
    private Image happinessImage;
    [SerializeField]
    private TextMeshProUGUI happinessText;
    [SerializeField]
    private GameObject statusPrefab;
    [SerializeField]
    private Transform statusHolder;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Sprite[] happinessSprites;

    /// <summary>
    /// Pooled status icons, kept across calls and resized to the penalty count on each update.
    /// </summary>
    private List<StatusUI> statuses = new List<StatusUI>();

    private void UpdateStatuses(List<Building.EPenalty> penalties)
    {
        // NormalizePool gets the list by ref with the penalty count. The loop below indexes
        // statuses from 0 to penalties.Count - 1, so it relies on the list holding at least that
        // many entries afterwards.
        HelperTools.NormalizePool(ref statuses, statusPrefab, statusHolder, penalties.Count);

        int i = 0;
        foreach (Building.EPenalty p in penalties)
        {
            statuses[i].Init(p, true);
            i++;
        }
    }

    public void Show(Building building, bool isPreview)
    {
        // Happiness depends on the current population and scenario data from the GameManager's
        // play data.
        float happiness = building.GetHappiness(GameManager.Instance.PlayData.header.population, GameManager.Instance.PlayData.scenarioData);

        // The maximum worker count is workersCost once the building is constructed and
        // constructionWorkers while it is still being built, so the worker row describes the
        // construction crew before completion. The two Spices calls supply the current and maximum
        // spice figures.
        Show(building, building.EnergyConsumption(), building.BuildingInfo.energyConsumption,
            building.WaterConsumption(), building.BuildingInfo.waterConsumption,
            building.WorkersNumber(),
            building.IsConstructed ? building.BuildingInfo.workersCost : building.BuildingInfo.constructionWorkers,
            building.GetConsumption(EResourceType.Spices, false), building.GetConsumption(EResourceType.Spices, 1f),
            building.GetPenalties());

        // Happiness of 2 or more picks sprite 2 and anything below 0 picks sprite 0. Values in
        // between, such as 1.5, pick sprite 1, so happinessSprites needs at least three entries.
        happinessImage.sprite = happiness >= 2f ? happinessSprites[2] : happiness < 0f ? happinessSprites[0] : happinessSprites[1];
        happinessText.text = happiness.ToString();
        // The icon appears only for constructed houses outside preview. The text only checks the
        // global switch, so it can show without its icon.
        happinessImage.gameObject.SetActive(!isPreview && !GameManager.Instance.DisableHappiness && building.BuildingInfo.IsHouse && building.IsConstructed);
        happinessText.gameObject.SetActive(!GameManager.Instance.DisableHappiness);

        if (!GameManager.Instance.DisableHappiness)
        {
            // Expects a TooltipArea component on the happiness image.
            happinessImage.GetComponent<TooltipArea>().Init(building);
        }

        // Previews are drawn at half opacity.
        canvasGroup.alpha = !isPreview ? 1f : 0.5f;

        // Only the four resource rows decide visibility; a happiness row alone does not keep the
        // panel shown.
        gameObject.SetActive(energyImage.gameObject.activeSelf ||
            waterImage.gameObject.activeSelf ||
            workerImage.gameObject.activeSelf ||
            spicesImage.gameObject.activeSelf);
    }

    private void Show(Building building, int energyConsumption, int maxEnergy, int waterConsumption, int maxWater, 
        int currentWorkers, int maxWorkers, int spicesConsumption, int maxSpicesConsumption, List<Building.EPenalty> penalties)
    {
        // Energy, water and spice rows need a constructed building. The worker row below also
        // shows during construction.
        energyImage.gameObject.SetActive(maxEnergy > 0 && building.IsConstructed);
        energyText.gameObject.SetActive(maxEnergy > 0 && building.IsConstructed);

        waterImage.gameObject.SetActive(maxWater > 0 && building.IsConstructed);
        waterText.gameObject.SetActive(maxWater > 0 && building.IsConstructed);

        workerImage.gameObject.SetActive(maxWorkers > 0);
        workersText.gameObject.SetActive(maxWorkers > 0);

        spicesImage.gameObject.SetActive(maxSpicesConsumption > 0 && building.IsConstructed);  
        spicesText.gameObject.SetActive(maxSpicesConsumption > 0 && building.IsConstructed);

        UpdateStatuses(penalties);

        // For example, 3 energy used with a maximum of 5 shows "3/5" when NoElectricity applies,
        // and just "3" otherwise.
        energyText.text = energyConsumption.ToString() + (penalties.Contains(Building.EPenalty.NoElectricity) ? "/" + maxEnergy.ToString() : "");
        waterText.text = waterConsumption.ToString() + (penalties.Contains(Building.EPenalty.NoPipes) ? "/" + maxWater.ToString() : "");
        workersText.text = currentWorkers.ToString() + (penalties.Contains(Building.EPenalty.NoWorkers) ? "/" + maxWorkers.ToString() : "");       
        spicesText.text = spicesConsumption.ToString() + (penalties.Contains(Building.EPenalty.NoSpices) ? "/" + maxSpicesConsumption.ToString() : "");       

        energyText.color = penalties.Contains(Building.EPenalty.NoElectricity) ? Color.red : Color.white;
        waterText.color = penalties.Contains(Building.EPenalty.NoPipes) ? Color.red : Color.white;
        workersText.color = penalties.Contains(Building.EPenalty.NoWorkers) ? Color.red : Color.white;
        spicesText.color = penalties.Contains(Building.EPenalty.NoSpices) ? Color.red : Color.white;

        gameObject.SetActive(energyImage.gameObject.activeSelf ||
            waterImage.gameObject.activeSelf ||
            workerImage.gameObject.activeSelf ||
            spicesImage.gameObject.activeSelf);
    }

    /// <summary>
    /// Also hides the happiness image and text, which Show sets again each time.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
        happinessImage.gameObject.SetActive(false);
        happinessText.gameObject.SetActive(false);
    }
}
