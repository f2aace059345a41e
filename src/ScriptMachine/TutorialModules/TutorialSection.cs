/*
 * Groups tutorial points into one tutorial step with display options, prerequisites and action
 * blocks. Callers check IsAvailable against the play state, forward dialogue advances to the
 * points and poll IsComplete, which requires every point to be met.
 */
using UnityEngine;
using System;

[Serializable]
public class TutorialSection
{
    [Header("Display")]
    public TutorialPoint[] tutorialPoints;
    [Range(0, 4)]
    public int displayPreviousSections;

    public bool dontShow;
    /// <summary>
    /// The section is treated as hidden when it is flagged or when it has no points.
    /// </summary>
    public bool DontShow { get { return dontShow || tutorialPoints == null || tutorialPoints.Length == 0; } }

    [Header("Prerequisite")]
    public int minumumTurn;
    public bool requireNegativeHappiness;
    public int minimumPopulation;
    public string[] restrictedTechnologiesToResearch = new string[0];

    [Header("Dialogue integration")]
    public string postDialogueMessage;

    [Header("Options")]
    public bool onlyMaxMigrationOption;

    public bool blockBuilding;

    public bool blockNextTurn;

    public void OnDialogueProceed()
    {
        foreach(TutorialPoint point in tutorialPoints)
        {
            point.OnDialogueProceed();
        }
    }

    /// <summary>
    /// A null or empty point array counts as complete. Otherwise the check stops at the first unmet
    /// point.
    /// </summary>
    public bool IsComplete(PlayData playData)
    {
        if (tutorialPoints == null)
        {
            return true;
        }

        float currentNumber;
        foreach (TutorialPoint tutorialPoint in tutorialPoints)
        {
            if (!tutorialPoint.IsComplete(playData, out currentNumber))
            {
                return false;
            }
        }

        return true;
    }

    public bool IsAvailable(PlayData playData)
    {
        // The section becomes available once the turn and population minimums are reached and,
        // when required, happiness is below zero.
        if(playData.header.turnNumber < minumumTurn || playData.header.population < minimumPopulation || (requireNegativeHappiness && playData.happiness >= 0))
        {
            return false;
        }

        return true;
    }
}
