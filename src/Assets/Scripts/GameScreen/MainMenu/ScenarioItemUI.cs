/*
 * Tile for one scenario, showing its preview image and a star rating read from PlayerPrefs. The
 * five-argument Init wires the tile into a toggle group with select and deselect callbacks and
 * shows the title. The single-argument Init shows the same image and stars but blanks the title
 * and disables the toggle.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScenarioItemUI : ToggleItemUI
{
    [SerializeField]
    private Image previewImage;

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private Image[] stars;

    [SerializeField]
    private Color[] starColors;

    [SerializeField]
    private GameObject lockedGO;



    public void Init(int id, ToggleGroup toggleGroup, UnityAction<int> onSelect, UnityAction<int> onDeselect, ScenarioInfo scenarioInfo)
    {
        previewImage.sprite = scenarioInfo.missionImage;
        // The rating is stored under the scenario id in upper case; a missing key reads as 0.
        int starsCount = PlayerPrefs.GetInt("SCENARIO_STARS_" + scenarioInfo.id.ToUpper());
        for (int i = 0; i < stars.Length; i++)
        {
            // With three star images and a rating of 2, images 0 and 1 get the first colour and
            // image 2 gets the second.
            stars[i].color = i < starsCount ? starColors[0] : starColors[1];
        }

        Init(id, toggleGroup, onSelect, onDeselect);
        titleText.text = scenarioInfo.MissionName;
        lockedGO.SetActive(false);
    }
    public void Init(ScenarioInfo scenarioInfo)
    {
        previewImage.sprite = scenarioInfo.missionImage;
        int starsCount = PlayerPrefs.GetInt("SCENARIO_STARS_" + scenarioInfo.id.ToUpper());
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].color = i < starsCount ? starColors[0] : starColors[1];
        }

        titleText.text = "";
        // Without interaction, the tile shows the scenario but cannot be selected.
        toggle.interactable = false;
        lockedGO.SetActive(false);
    }

    public override void OnToggle(bool select)
    {
        base.OnToggle(select);
    }
}
