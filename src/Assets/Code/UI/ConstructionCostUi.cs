/*
 * Lists a building's construction cost per resource, plus its construction time. Each cost is
 * coloured red when the player's current stock of that resource is below it, and white otherwise.
 * A row is hidden when its cost is zero.
 */
using UnityEngine;
using TMPro;

public class ConstructionCostUI : MonoBehaviour
{
    [SerializeField]
    private GameObject metalHolder;
    [SerializeField]
    private TextMeshProUGUI metalText;
    [SerializeField]
    private GameObject glassHolder;
    [SerializeField]
    private TextMeshProUGUI glassText;
    [SerializeField]
    private GameObject electronicsHolder;
    [SerializeField]
    private TextMeshProUGUI electronicsText;
    [SerializeField]
    private GameObject spicesHolder;
    [SerializeField]
    private TextMeshProUGUI spicesText;
    [SerializeField]
    private GameObject terraTechHolder;
    [SerializeField]
    private TextMeshProUGUI terraTechText;
    [SerializeField]
    private GameObject constructionWorkersHolder;
    [SerializeField]
    private TextMeshProUGUI constructionWorkersText;
    [SerializeField]
    private GameObject constructionTimeHolder;
    [SerializeField]
    private TextMeshProUGUI constructionTimeText;

    public void Init(BuildingInfo data)
    {
        // This local function uses Init's data parameter and fills one resource row.
        void SetCost(EResourceType type, GameObject holder, TextMeshProUGUI text)
        {
            int cost = data.GetResourceCost(type);

            // The holder hides for costs of zero or less, but the text is still written.
            holder.SetActive(cost > 0);
            bool hasNotEnough = GameManager.Instance.PlayData.GetResourceValue(type) < cost;
            // Builds a TextMeshPro rich-text colour tag. For example, a cost of 10 with 7 in stock
            // renders a red "10". Workers are checked the same way through GetResourceValue.
            text.text = "<color=\"" + (hasNotEnough ? "red\">" : "white\">") + cost.ToString();
        }

        SetCost(EResourceType.Metal, metalHolder, metalText);
        SetCost(EResourceType.Glass, glassHolder, glassText);
        SetCost(EResourceType.Electronics, electronicsHolder, electronicsText);
        SetCost(EResourceType.Spices, spicesHolder, spicesText);
        SetCost(EResourceType.TerraTech, terraTechHolder, terraTechText);
        SetCost(EResourceType.Workers, constructionWorkersHolder, constructionWorkersText);

        constructionTimeHolder.SetActive(data.constructionTime > 0);
        // Time is always white because there is no stock to compare against.
        constructionTimeText.text = "<color=\"white\">" + data.constructionTime.ToString();
    }
}
