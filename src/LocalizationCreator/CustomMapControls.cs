/*
 * Backs the custom sandbox map setup: it builds scenario data from a reference scenario and lets
 * the player choose generator type, map size and seed. The ScenarioData property clones the
 * reference data on first read. On every read it reapplies the sandbox flag and the current map
 * attributes. Start fills the generator and map size selectors, and their callbacks write straight
 * into the cloned data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class CustomMapControls : MonoBehaviour
{
    private const int NUMBER_OF_DAILY_CHALLENGE_DAYS = 3;

    [SerializeField] private ObjectiveUI objectiveUI;
    [SerializeField] private SettingController dateController;
    [SerializeField] private MapAttributesController mapAttributesController;
    [SerializeField] private SettingController generatorTypeSetting;
    [SerializeField] private SettingController mapSizeSetting;
    [SerializeField] private SettingController populationGoalSetting;
    [SerializeField] private SettingController timeLimitSetting;
    [SerializeField] private SettingController mineralsSetting;
    [SerializeField] private SettingController waterSetting;
    [SerializeField] private SettingController mountainSetting;
    [SerializeField] private SettingController sandSetting;
    [SerializeField] private SettingController canyonSetting;
    [SerializeField] private SettingController wastelandSetting;
    [SerializeField] private TMP_InputField seedInputField;
    [SerializeField] private ScenarioInfo referenceScenarioInfo;

    private DateTime nowDate = DateTime.Now;
    private int dailyChallengeDelta = 0;

    private ScenarioData scenarioData;

    private int populationGoalIndex;
    private int timeLimitIndex;

    public string ScenarioID { get => referenceScenarioInfo.id; }
    public ScenarioData ScenarioData
    {
        get
        {
            // The clone is made only on the first read, and later reads return and update the same
            // instance.
            scenarioData ??= referenceScenarioInfo.dataForCloning.Copy();
            scenarioData.isSandbox = true;
            scenarioData.mapAttributes = mapAttributesController.Attributes;
            return scenarioData;
        }
    }
    public bool IsRandomSeed => string.IsNullOrEmpty(seedInputField.text);
    /// <summary>
    /// With an empty seed field, each read calls RandomString anew, so a caller needing one seed
    /// should read it once.
    /// </summary>
    public string RngSeed => IsRandomSeed ? HelperTools.RandomString(16) : seedInputField.text;

    private void Start()
    {
        List<string> types = new List<string>(Enum.GetNames(typeof(LevelGeneratorData.EGeneratorType)));
        List<string> sizes = new List<string>(Enum.GetNames(typeof(LevelGeneratorData.EMapSize)));
        // Reading ScenarioData here creates the clone before the next line uses the scenarioData
        // field directly and before any selector callback runs. Each enum's integer value is used
        // as the selector index, and the chosen index is cast back.
        generatorTypeSetting.Init((int)ScenarioData.levelGeneratorData.generatorType, types.Count, types, value => OnGeneratorTypeChange((LevelGeneratorData.EGeneratorType)value), true);
        mapSizeSetting.Init((int)scenarioData.levelGeneratorData.mapSize, sizes.Count, sizes, value => OnMapSizeChange((LevelGeneratorData.EMapSize)value), true);
        mapAttributesController.Init();
    }

    private void OnGeneratorTypeChange(LevelGeneratorData.EGeneratorType value)
    {
        scenarioData.levelGeneratorData.generatorType = value;
        // Base placement is automatic for every generator type except Random.
        scenarioData.autoPlaceBase = value != LevelGeneratorData.EGeneratorType.Random;
    }

    private void OnMapSizeChange(LevelGeneratorData.EMapSize value)
    {
        scenarioData.levelGeneratorData.mapSize = value;
    }
}
