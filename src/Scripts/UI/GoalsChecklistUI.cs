/*
 * Drives the tutorial goals checklist from an ordered array of sections, using the shared PlayData
 * to store the active section index and whether the panel is showing. Init sets the current
 * section, and UpdateTutorial then decides whether to show it (after a delayed call), refresh its
 * text or hide it once complete. Hiding advances PlayData to the next section, notifies the caller
 * and re-runs UpdateTutorial, so sections chain one after another. A drop-down animation plays on
 * show and hide, and requests that arrive while it runs are counted and replayed when it ends.
 * While a section is current, the public queries restrict building and terraforming to what its
 * points allow.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Each section consists of tutorials - each checked on its own
/// PlayData tracks what tutorial section is currently active (next to complete)
/// Once last tutorial of the section is complete then next section is set to active
/// </summary>
public class GoalsChecklistUI : MonoBehaviour
{
    /// <summary>
    /// Ordered sections; PlayData.tutorialSectionNumber indexes into this array.
    /// </summary>
    private TutorialSection[] tutorialSections;

    [SerializeField]
    private DropdownAnimation dropDownAnimation;

    [SerializeField]
    private TextMeshProUGUI[] tutorialPoints;
    [SerializeField]
    private TextMeshProUGUI minimizedText;
    [SerializeField]
    private Image fillerImage;
    [SerializeField]
    private GameObject fullGO;
    [SerializeField]
    private GameObject minimizedGO;

    private PlayData playData;
    private bool isInitialized;

    /// <summary>
    /// Number of show or hide requests that arrived while the drop-down animation was running; each
    /// one is replayed through UpdateTutorial when an animation finishes.
    /// </summary>
    private int animationsQueue;

    /// <summary>
    /// Called with the section that was just completed, before currentSection moves to the next
    /// one.
    /// </summary>
    private UnityAction<TutorialSection> onCompleteSection;
    /// <summary>
    /// Null before Init when no section remains, and after the last section is completed, which
    /// makes every restriction query below permissive.
    /// </summary>
    private TutorialSection currentSection;
    /// <summary>
    /// Set only between OnShowSection and OnHideSection; it gates IsBuildLocation and
    /// IsTerraformLocation, so highlights apply only while a section is shown.
    /// </summary>
    private bool isSectionActive;

    private bool IsDisplaying => playData.isTutorialActive;
    public bool TryGetSection(out TutorialSection section)
    {
        section = currentSection;
        return currentSection != null;
    }

    /// <summary>
    /// True only when the current section asks to block the next turn, is available and is not yet
    /// complete.
    /// </summary>
    public bool IsBlockingNextTurn
    {
        get
        {
            if (currentSection == null)
            {
                return false;
            }

            return currentSection.blockNextTurn && currentSection.IsAvailable(playData) && !currentSection.IsComplete(playData);
        }
    }

    /// <summary>
    /// The panel starts hidden; TryDisplayTutorial activates it once a section becomes available.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks only the sections before the current one, comparing their post-dialogue messages
    /// without regard to case; with no current section, every section is checked.
    /// </summary>
    public bool WasMessageAlreadyPlayed(string message)
    {
        if (!isInitialized || string.IsNullOrEmpty(message))
        {
            return false;
        }

        foreach (var section in tutorialSections)
        {
            if (section == currentSection)
            {
                break;
            }

            if (section.postDialogueMessage.Equals(message, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// When the saved section index is past the end, currentSection stays null. Passing
    /// isTutorialActive as forceDisplay re-shows a section that was on screen when the state was
    /// saved.
    /// </summary>
    public void Init(PlayData playData, TutorialSection[] tutorialSections, UnityAction<TutorialSection> onCompleteSection)
    {
        this.onCompleteSection = onCompleteSection;
        this.tutorialSections = tutorialSections;
        
        if (playData.tutorialSectionNumber < tutorialSections.Length)
        {
            currentSection = tutorialSections[playData.tutorialSectionNumber];
        }

        isInitialized = true;
        this.playData = playData;

        UpdateTutorial(playData.isTutorialActive);
    }

    /// <summary>
    /// Lets the current section advance past its dialogue, then re-evaluates completion and
    /// display.
    /// </summary>
    public void OnDialogueComplete()
    {
        currentSection.OnDialogueProceed();
        UpdateTutorial();
    }

    public void ToggleMinimize(bool isMinimized)
    {
        fullGO.SetActive(!isMinimized);
        minimizedGO.SetActive(isMinimized);
    }

    /// <summary>
    /// Returns up to displayPreviousSections sections that directly precede the current one, oldest
    /// first, skipping negative indices. With section number 5 and 2 to display, it adds indices 3
    /// and 4; with section number 1 and 3 to display, i = 0 and 1 give -2 and -1 and are skipped,
    /// so only index 0 is added.
    /// </summary>
    private List<TutorialSection> GetPreviousSections()
    {
        var result = new List<TutorialSection>();
        for (var i = 0; i < currentSection.displayPreviousSections; i++)
        {
            if (playData.tutorialSectionNumber - currentSection.displayPreviousSections + i >= 0)
            {
                result.Add(tutorialSections[playData.tutorialSectionNumber - currentSection.displayPreviousSections + i]);
            }
        }
        
        return result;
    }

    /// <summary>
    /// Returns early before Init, after the last section, or while user interaction is blocked. The
    /// checks use the section at the stored index, while display uses currentSection; Init and
    /// CompleteSection keep these two the same.
    /// </summary>
    public void UpdateTutorial(bool forceDisplay = false)
    {
        if (!isInitialized || playData.tutorialSectionNumber >= tutorialSections.Length || GameManager.BlockUserInteraction)
        {
            return;
        }

        var section = tutorialSections[playData.tutorialSectionNumber];
        if (playData.isTutorialActive)
        {
            // A shown section that is complete gets its final text, then starts the hide path.
            if (section.IsComplete(playData))
            {
                UpdateText(currentSection, GetPreviousSections());
                TryHideTutorial();
            }
            else
            {
                if (forceDisplay)
                {
                    // Forced display, such as restoring a saved active tutorial, re-runs the show
                    // path after a delay of 2 even though the panel is already marked active.
                    GameManager.Instance.DelayMethod(() => TryDisplayTutorial(currentSection, true), 2);
                }
                else
                {
                    UpdateText(currentSection, GetPreviousSections());
                }
            }
        }
        else
        {
            if (section.IsAvailable(playData))
            {
                // A hidden section is shown, after a delay of 2, only once it reports it is
                // available.
                GameManager.Instance.DelayMethod(() => TryDisplayTutorial(currentSection), 2);
            }
        }
    }
    
    /// <summary>
    /// The order matters: the callback gets the finished section because currentSection is changed
    /// only afterwards. The closing UpdateTutorial may show the next section at once.
    /// </summary>
    private void CompleteSection(TutorialSection section)
    {
        if (section == null)
        {
            return;
        }
        
        playData.isTutorialActive = false;
        playData.tutorialSectionNumber++;
        onCompleteSection.Invoke(currentSection);
        
        if (playData.tutorialSectionNumber >= tutorialSections.Length)
        {
            currentSection = null;
            return;
        }
        
        currentSection = tutorialSections[playData.tutorialSectionNumber];
        UpdateTutorial();
    }

    /// <summary>
    /// Does nothing unless the panel is marked as displaying.
    /// </summary>
    private void TryHideTutorial()
    {
        if (!IsDisplaying)
        {
            return;
        }

        // This isn't the last => just move along
        if (playData.tutorialSectionNumber + 1 < tutorialSections.Length && tutorialSections[playData.tutorialSectionNumber + 1].displayPreviousSections > 0)
        {
            // When the next section lists previous sections, the panel skips the collapse
            // animation and moves straight on, so completed points stay visible (dimmed) under the
            // next section.
            OnHideSection(currentSection);
            CompleteSection(currentSection);
            return;
        }
        
        if (dropDownAnimation.IsRunning)
        {
            // The hide is deferred; OnAnimationFinish will call UpdateTutorial again, which
            // repeats this check.
            animationsQueue++;
        }
        else
        {
            OnHideSection(currentSection);
            // The section is completed only after the collapse animation ends, so the next section
            // is not shown during it.
            dropDownAnimation.RevertAnimation(() =>
            {
                CompleteSection(currentSection);
                OnAnimationFinish();
            });
        }
    }

    /// <summary>
    /// Consumes one deferred request per finished animation and re-evaluates state.
    /// </summary>
    private void OnAnimationFinish()
    {
        if (animationsQueue > 0)
        {
            animationsQueue--;
            UpdateTutorial();
        }
    }

    /// <summary>
    /// Gives up if an animation is running, the section is unavailable or interaction is blocked; a
    /// later UpdateTutorial retries.
    /// </summary>
    private void TryDisplayTutorial(TutorialSection section, bool forceDisplay = false)
    {
        if (dropDownAnimation.IsRunning || !section.IsAvailable(playData) || GameManager.BlockUserInteraction)
        {
            return;
        }

        UpdateText(section, GetPreviousSections());

        // Text is refreshed every call, but the show steps run only when the panel is not yet
        // displaying or when forced.
        if (!IsDisplaying || forceDisplay)
        {
            gameObject.SetActive(true);
            playData.isTutorialActive = true;

            // A DontShow section is marked active without the drop-down animation, but still
            // drains one queued request.
            if (section.DontShow)
            {
                OnAnimationFinish();
            }
            else
            {
                // The drop-down plays only for the last section or for a section that does not
                // list previous ones; other sections open without it.
                if (playData.tutorialSectionNumber + 1 >= tutorialSections.Length || tutorialSections[playData.tutorialSectionNumber].displayPreviousSections <= 0)
                {
                    if (dropDownAnimation.IsRunning)
                    {
                        animationsQueue++;
                    }
                    else
                    {
                        // After opening, UpdateTutorial runs again in case the section was
                        // completed while the animation played.
                        dropDownAnimation.StartAnimation(() =>
                        {
                            OnAnimationFinish();
                            UpdateTutorial();
                        }, 0.5f);
                    }
                }
            }

            OnShowSection(section);
        }
    }

    /// <summary>
    /// Fills the label slots in order: points from previous sections first, always dimmed and
    /// counted as done, then the current section's points, dimmed and counted only when complete.
    /// Example: one previous section with 2 points and a current section with 3 points, 1 complete,
    /// gives count 3 and i 5, so the text is "3/5" and the fill is 0.6. Slots after i are disabled,
    /// so the tutorialPoints array must hold at least as many labels as there are points.
    /// </summary>
    private void UpdateText(TutorialSection section, List<TutorialSection> previousSectionsToDisplay)
    {
        var totalPoints = section.tutorialPoints.Length;
        foreach (var previousSection in previousSectionsToDisplay)
        {
            totalPoints += previousSection.tutorialPoints.Length;
        }
        
        var i = 0;
        var count = 0;

        foreach (var previousSection in previousSectionsToDisplay)
        {
            for (var j = 0; j < previousSection.tutorialPoints.Length; j++)
            {
                tutorialPoints[i].text = previousSection.tutorialPoints[j].GetMessage(playData, out _, true);
                count++;
                tutorialPoints[i].alpha = 0.5f;
                tutorialPoints[i].enabled = true;
                i++;
            }
        }

        for (var j = 0; j < section.tutorialPoints.Length; j++)
        {
            tutorialPoints[i].text = section.tutorialPoints[j].GetMessage(playData, out var isComplete);
            if (isComplete)
            {
                count++;
            }
            tutorialPoints[i].alpha = isComplete ? 0.5f : 1;
            tutorialPoints[i].enabled = true;
            i++;
        }

        minimizedText.text = $"<sprite name=checkmark> {count}/{i}";
        fillerImage.fillAmount = (float)count / i;

        for (var j = i; j < tutorialPoints.Length; j++)
        {
            tutorialPoints[j].enabled = false;
        }
    }
    
    /// <summary>
    /// Resets the tutorial values in PlayData, loads preset terraform patterns for the section's
    /// points, then refreshes the tiles those points reference so they redraw with isSectionActive
    /// already set.
    /// </summary>
    private void OnShowSection(TutorialSection section)
    {
        isSectionActive = true;
        playData.TutorialResetValues();
        
        // OVERLAYS
        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            var tutorialPoint = currentSection.tutorialPoints[i];
            if (tutorialPoint.tutorialType == TutorialPoint.ETutorialType.Terraform && tutorialPoint.predefinedTerraformPatterns != null &&
                tutorialPoint.predefinedTerraformPatterns.Length > 0)
            {
                GameInputHandler.Instance.terraformControllerUi.IncomingTerraform(tutorialPoint.predefinedTerraformPatterns);
            }
        
            if (tutorialPoint.tutorialType == TutorialPoint.ETutorialType.SaveTerraform)
            {
                // Saved terraforming storage is erased before any preset save patterns are loaded.
                GameInputHandler.Instance.EraseTerraformingStorage();
                if (tutorialPoint.predefinedSaveTerraformPatterns != null && tutorialPoint.predefinedSaveTerraformPatterns.Length > 0)
                {
                    GameInputHandler.Instance.terraformControllerUi.IncomingTerraform(tutorialPoint.predefinedSaveTerraformPatterns);
                }
            }
        }
        
        // Refresh locations
        for (var i = 0; i < section.tutorialPoints.Length; i++)
        {
            GameManager.Instance.CurrentLevel.RefreshTiles(section.tutorialPoints[i].GetBuildLocations());
            GameManager.Instance.CurrentLevel.RefreshTiles(section.tutorialPoints[i].GetTerraformLocations());
        }
    }
    
    /// <summary>
    /// Clears isSectionActive before refreshing the section's tiles, so the tiles redraw with the
    /// section no longer active.
    /// </summary>
    private void OnHideSection(TutorialSection section)
    {
        isSectionActive = false;
        playData.TutorialResetValues();

        // Refresh locations
        for (var i = 0; i < section.tutorialPoints.Length; i++)
        {
            GameManager.Instance.CurrentLevel.RefreshTiles(section.tutorialPoints[i].GetBuildLocations());
            GameManager.Instance.CurrentLevel.RefreshTiles(section.tutorialPoints[i].GetTerraformLocations());
        }
    }
    
    /// <summary>
    /// This deals with buildings - it's restricting a specific building(s) in given location(s)
    /// </summary>
    public bool IsBuildPossible(BuildingInfo buildingInfo, Location location)
    {
        if (currentSection == null)
        {
            return true;
        }

        if (currentSection.blockBuilding)
        {
            return false;
        }

        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (currentSection.tutorialPoints[i].IsBuildPossible(buildingInfo, location))
            {
                return true;
            }
        }
            
        return false;
    }

    /// <summary>
    /// True when any point of the current section restricts this building; false with no section.
    /// </summary>
    public bool HasBuildRestriction(BuildingInfo buildingInfo)
    {
        if (currentSection == null)
        {
            return false;
        }
        
        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (currentSection.tutorialPoints[i].IsRestrictingBuilding(buildingInfo))
            {
                return true;
            }
        }
            
        return false;
    }

    /// <summary>
    /// Only points that are not yet complete count, and only while a section is shown.
    /// </summary>
    public bool IsBuildLocation(Location location)
    {
        if (!isSectionActive || currentSection == null)
        {
            return false;
        }
        
        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (!currentSection.tutorialPoints[i].IsComplete(playData, out _) && currentSection.tutorialPoints[i].IsBuildLocation(location))
            {
                return true;
            }
        }
            
        return false;
    }
    
    /// <summary>
    /// This deals with terraforms - it's restricting a specific terraform(s) in given location(s)
    /// </summary>
    public bool IsTerraformPossible(ETerraformType terraform, Location location)
    {
        if (currentSection == null)
        {
            return true;
        }

        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (currentSection.tutorialPoints[i].IsTerraformPossible(terraform, location))
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Same rule as the overload above, checked for a whole pattern starting at startTile.
    /// </summary>
    public bool IsTerraformPossible(TerraformPattern selectedTerraform, Location startTile)
    {
        if (currentSection == null)
        {
            return true;
        }

        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (currentSection.tutorialPoints[i].IsTerraformPossible(selectedTerraform, startTile))
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Collects the distinct value2 entries of points flagged hasRequiredTerraform, in the order
    /// first seen, leaving out None.
    /// </summary>
    public List<ETerraformType> GetRequiredTerraforms()
    {
        var result = new List<ETerraformType>();
        if (currentSection == null)
        {
            return result;
        }

        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (!currentSection.tutorialPoints[i].hasRequiredTerraform)
            {
                continue;
            }

            foreach (var value in currentSection.tutorialPoints[i].requiredTerraforms)
            {
                if (!result.Contains(value.value2) && value.value2 != ETerraformType.None)
                {
                    result.Add(value.value2);
                }
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// terraformType starts as None, and on a true result it holds the type reported by the first
    /// incomplete point that matches.
    /// </summary>
    public bool IsTerraformLocation(Location location, out ETerraformType terraformType)
    {
        terraformType = ETerraformType.None;
        
        if (!isSectionActive || currentSection == null)
        {
            return false;
        }

        for (var i = 0; i < currentSection.tutorialPoints.Length; i++)
        {
            if (!currentSection.tutorialPoints[i].IsComplete(playData, out _) && currentSection.tutorialPoints[i].IsTerraformLocation(location, out terraformType))
            {
                return true;
            }
        }
            
        return false;
    }
}
