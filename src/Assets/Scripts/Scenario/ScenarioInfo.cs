/*
 * Describes one scenario asset: how its generation seed is picked, mission texts whose
 * localization keys are built from the upper-cased id, and a star count stored in PlayerPrefs
 * under an id-based key. OnValidate copies the technology references in the cloned gameplay data
 * into their string ids. Both seed getters reseed Unity's global Random from the tick count before
 * drawing.
 */
using I2.Loc;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Terraforming events", menuName = "Scenario/Scenario")]
public class ScenarioInfo : ScriptableObject
{
    [Header("Generation seed")]
    public bool randomSeed;
    public string[] predefinedSeeds;

    [Header("General info")]
    public string id;
    public bool availableInDemo;
    public int missionNumber;
    public bool hasMissionDescription;
    public Sprite missionImage;
    public EPlayType playType;
    public EDifficulty difficulty;
    [SerializeField]
    private string missionShortDescriptionKey = default;

    #region exposed properties
    public int StarsNumber
    {
        get => PlayerPrefs.GetInt("SCENARIO_STARS_" + id.ToUpper(), 0);
        // The setter clamps to 0..5 and never lowers the stored value. With 3 stored, setting 2
        // keeps 3 and setting 7 stores 5. The key uses the upper-cased id, so ids that differ only
        // in case share one record.
        set
        {
            value = Mathf.Clamp(value, 0, 5);
            PlayerPrefs.SetInt("SCENARIO_STARS_" + id.ToUpper(), Mathf.Max(value, StarsNumber));
        }
    }
    public string MissionName => ("MISSION_TITLE_" + id.ToUpper()).Localize(ELocalizationCategory.Missions);
    /// <summary>
    /// When hasMissionDescription is false, the description is an empty string and no lookup is
    /// made.
    /// </summary>
    public string MissionDescription => hasMissionDescription ? ("DESCRIPTION_" + id.ToUpper()).Localize(ELocalizationCategory.Missions) : "";
    public string MissionShortDescription => LocalizationManager.GetTranslation(missionShortDescriptionKey, true);
    #endregion

    [Header("Gameplay info")]
    public ScenarioData dataForCloning;

    public enum EPlayType
    {
        Campaign,
        Custom,
        DailyChallenge
    }

    private void OnValidate()
    {
        // blockedTechsIDs is rebuilt to the same length as blockedTechs. A null entry becomes an
        // empty string, so the indexes of the two arrays stay aligned.
        dataForCloning.blockedTechsIDs = new string[dataForCloning.blockedTechs.Length];
        for (int i = 0; i < dataForCloning.blockedTechs.Length; i++)
        {
            dataForCloning.blockedTechsIDs[i] = dataForCloning.blockedTechs[i]?.id ?? "";
        }

        foreach (var section in dataForCloning.smallObjectives)
        {
            foreach (var point in section.tutorialPoints)
            {
                // A point without a technology reference keeps whatever technologyToResearchID it
                // already had.
                if (point.technologyToResearch != null)
                {
                    point.technologyToResearchID = point.technologyToResearch.id;
                }
            }
        }
        foreach (var section in dataForCloning.eventTriggers)
        {
            foreach (var point in section.tutorialPoints)
            {
                if (point.technologyToResearch != null)
                {
                    point.technologyToResearchID = point.technologyToResearch.id;
                }
            }
        }
    }

    /// <summary>
    /// Returns the index of the first seed equal to lookupSeed, or -1 when there is no match or the
    /// array is empty.
    /// </summary>
    public int GetSeedIndex(string lookupSeed)
    {
        int i = 0;
        foreach (var seed in predefinedSeeds)
        {
            if (seed == lookupSeed)
            {
                return i;
            }
            i++;
        }
        return -1;
    }

    public string GetSeed()
    {
        if (randomSeed)
        {
            return GetRandomSeed();
        }
        UnityEngine.Random.InitState(Environment.TickCount);
        return predefinedSeeds[UnityEngine.Random.Range(0, predefinedSeeds.Length)];
    }

    public static string GetRandomSeed()
    {
        UnityEngine.Random.InitState(Environment.TickCount);
        return HelperTools.RandomString(16);
    }

    public string GetSeed(string ignoredSeed)
    {
        string seed = GetSeed();
        // Retries only when a different result is possible, either in random mode or with more
        // than one predefined seed. With a single predefined seed equal to ignoredSeed, that same
        // seed is returned.
        while (seed == ignoredSeed && (randomSeed || predefinedSeeds.Length > 1))
        {
            // Retries do not reseed, so they continue from the state GetSeed set.
            seed = randomSeed ? HelperTools.RandomString(16) : predefinedSeeds[UnityEngine.Random.Range(0, predefinedSeeds.Length)];
        }
        return seed;
    }
}
