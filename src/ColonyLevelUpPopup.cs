/*
 * Drives the colony level-up popup: the new colony name and banner, a list of unlocked mechanics
 * and resource rewards, and up to two specialist picks. Init wires the buttons once. Open fills
 * the reward list and decides whether a pick is required. A plus button switches to the specialist
 * panel through OpenSelectSpecialist, and OnSelectSpecialist records the choice and switches back.
 * Close hands the collected picks to the callback given to Open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ColonyLevelUpPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tTitle;
    [SerializeField] private TextMeshProUGUI tColonyName;
    [SerializeField] private Image imBanner;
    [SerializeField] private SoundInfo sound;

    [Header("Reward")]
    [SerializeField] private GameObject goReward;
    [SerializeField] private ViewPoolItemUI itemSpecialist0;
    [SerializeField] private ExtendedButton itemSpecialist0PlusButton;
    [SerializeField] private ViewPoolItemUI itemSpecialist1;
    [SerializeField] private ExtendedButton itemSpecialist1PlusButton;
    [SerializeField] private ViewPoolItemUI itemForClone;
    [SerializeField] private ViewPoolButtonUI buttonClose;

    [Header("Specialists")]
    [SerializeField] private GameObject specialistsGO;
    [SerializeField] private ViewPoolButtonUI[] specialistsButtons;

    /// <summary>
    /// Reward rows are cloned from itemForClone, which stays hidden as the template.
    /// </summary>
    private List<ViewPoolItemUI> itemsReward = new List<ViewPoolItemUI>();
    /// <summary>
    /// Picks made since the last Open. This same list is handed to onClose.
    /// </summary>
    private List<ColonyInfo.Specialist> selectedSpecialists;
    /// <summary>
    /// Candidates per pick slot: group 0 feeds the first slot and group 1 the second.
    /// </summary>
    private ColonyInfo.Specialist[][] specialists;
    private UnityAction<List<ColonyInfo.Specialist>> onClose;

    public void Init()
    {
        tTitle.text = HelperTools.Localize("COLONYLEVELUP");
        itemSpecialist0PlusButton.onClick.AddListener(() => OpenSelectSpecialist(0));
        itemSpecialist1PlusButton.onClick.AddListener(() => OpenSelectSpecialist(1));
        itemForClone.gameObject.SetActive(false);

        buttonClose.Init(new ViewPoolItemUI.Detail(string.Empty, new string[] { HelperTools.Localize("OK") }));
        buttonClose.InitButton(Close);
    }

    public void Open(int levelValue, ScenarioData scenarioData, ColonyInfo.Level levelInfo, ColonyInfo.Specialist[][] specialists, UnityAction<List<ColonyInfo.Specialist>> onClose)
    {
        this.specialists = specialists;
        this.onClose = onClose;

        tColonyName.text = HelperTools.Localize("NAME_" + levelValue, ELocalizationCategory.Colony_info);
        imBanner.sprite = levelInfo.banner;

        //Selected specialist
        selectedSpecialists = new();

        //Rewards

        int count = 0; ;
        // Rows needed are the available mechanics plus the resource rewards. For example, two
        // mechanics with one unavailable plus three resources gives 4. Mechanics fill rows from 0,
        // and resources continue where count stopped.
        foreach (var mechanic in levelInfo.colonyMechanics)
        {
            if (scenarioData.IsMechanicAvailable(mechanic))
            {
                count++;
            }
        }
        count += levelInfo.resourceRewards.Count;

        // The two loops below index itemsReward from 0 to count-1, so the pool must hold at least
        // count rows after this call.
        HelperTools.NormalizePool(ref itemsReward, itemForClone.gameObject, itemForClone.transform.parent, count);

        //Unlocks
        count = 0;
        for (int i = 0; i < levelInfo.colonyMechanics.Count; i++)
        {
            if (scenarioData.IsMechanicAvailable(levelInfo.colonyMechanics[i]))
            {
                string details = string.Format("<b><sprite name={0}> {1}</b>\n<size=85%>{2}", levelInfo.colonyMechanics[i], ColonyInfo.Level.GetMechanicsName(levelInfo.colonyMechanics[i]), ColonyInfo.Level.GetMechanicsDescription(levelInfo.colonyMechanics[i]));
                itemsReward[count].Init(new ViewPoolItemUI.Detail(string.Empty, new string[] { details }));
                count++;
            }
        }

        //Resources
        for (int i = 0; i < levelInfo.resourceRewards.Count; i++)
        {
            // value1 is lower-cased to form the sprite name, and value2 is printed as the amount.
            itemsReward[count].Init(new ViewPoolItemUI.Detail(string.Empty,
            new string[] { string.Format("<size=150%><sprite name={0}></size> <b>{1}</b>", 
                levelInfo.resourceRewards[i].value1.ToString().ToLower(),
                levelInfo.resourceRewards[i].value2) }));
            count++;
        }

        goReward.SetActive(true);

        //Select reward
        if (specialists.Length > 0 && specialists[0].Length > 0 && scenarioData.IsMechanicAvailable(EColonyMechanics.Specialists))
        {
            // A first pick is offered only when group 0 is non-empty and the scenario has the
            // Specialists mechanic.
            itemSpecialist0.Init(new ViewPoolItemUI.Detail(string.Empty, new string[] { HelperTools.Localize("PICK_SPECIALIST") }));
            itemSpecialist0PlusButton.gameObject.SetActive(true);
        }
        else
        {
            itemSpecialist0.gameObject.SetActive(false);
        }
        // The second slot always starts hidden. OnSelectSpecialist reveals it only after a
        // Scientist is chosen for the first slot.
        itemSpecialist1.gameObject.SetActive(false);

        // This condition is the exact complement of the pick condition above, so when a pick is
        // offered the popup can't be closed until a specialist is chosen.
        buttonClose.gameObject.SetActive(specialists.Length == 0 || specialists[0].Length == 0 || !scenarioData.IsMechanicAvailable(EColonyMechanics.Specialists));

        gameObject.SetActive(true);

        if (sound is not null)
        {
            SoundManager.PlaySeparate(sound, false, 1f);
        }
    }

    private void OpenSelectSpecialist(int id)
    {
        // Each candidate in the chosen group gets one button, and buttons past the group's length
        // are hidden.
        for (int i = 0; i < specialistsButtons.Length; i++)
        {
            if (i > specialists[id].Length - 1)
            {
                specialistsButtons[i].gameObject.SetActive(false);
            }
            else
            {
                // cur is declared inside the loop, so each button's callback captures its own
                // candidate.
                var cur = specialists[id][i];
                specialistsButtons[i].Init(new ViewPoolItemUI.Detail(string.Empty, cur.sprite, new string[] { cur.Specialty, cur.Description }));
                specialistsButtons[i].InitButton(() => OnSelectSpecialist(id, cur));
            }
        }

        // The reward view and the selection panel replace each other, and OnSelectSpecialist swaps
        // them back.
        goReward.SetActive(false);
        specialistsGO.SetActive(true);
    }

    /// <summary>
    /// Records the pick, fills the slot's row with the specialist's sprite and texts, and hides
    /// that slot's plus button.
    /// </summary>
    public void OnSelectSpecialist(int id, ColonyInfo.Specialist specialist)
    {
        selectedSpecialists.Add(specialist);

        ViewPoolItemUI item = id == 1 ? itemSpecialist1 : itemSpecialist0;
        ExtendedButton plusItem = id == 1 ? itemSpecialist1PlusButton : itemSpecialist0PlusButton;

        if (specialist != null)
        {
            item.Init(new ViewPoolItemUI.Detail(string.Empty, specialist.sprite, new string[] { specialist.Specialty, specialist.Description }));
            plusItem.gameObject.SetActive(false);
        }
        else
        {
            item.gameObject.SetActive(false);
        }


        // A Scientist chosen in slot 0, with a non-empty group 1, opens the second slot. Any other
        // choice ends picking by showing the OK button.
        if (id == 0 && specialist.specialty == ESpecialist.Scientist && specialists.Length > 1 && specialists[1].Length > 0)
        {
            itemSpecialist1.Init(new ViewPoolItemUI.Detail(string.Empty, new string[] { HelperTools.Localize("PICK_SPECIALIST") }));
            itemSpecialist1PlusButton.gameObject.SetActive(true);
        }
        else
        {
            buttonClose.gameObject.SetActive(true);
        }

        goReward.SetActive(true);
        specialistsGO.SetActive(false);

        // Reports the chosen specialty with the current gameplay id, mission, turn and population.
        var dx = new Dictionary<string, object>
        {
            {"gameplayID", GameManager.Instance.PlayData.header.gameplayID},
            {"missionName", GameManager.Instance.PlayData.header.scenarioId},
            {"gameplayTurnNumber", GameManager.Instance.PlayData.header.turnNumber},
            {"gameplayPopulation", GameManager.Instance.PlayData.header.population},
            {"specialist", specialist.specialty.ToString()}
        };
        HelperTools.SendAnalytics("specialistSelect", dx);
    }

    private void Close()
    {
        // Picks are delivered before the popup hides, and onClose may be unset.
        onClose?.Invoke(selectedSpecialists);
        
        gameObject.SetActive(false);
    }
}
