/*
 * Builds a TextMeshPro rich-text string for one colony level on a timeline and dims unresearched
 * blocks to 0.4 alpha. A researched block lists the available mechanics of levels 1 to
 * currentLevel, each wrapped in a link tag for tooltips. Any other block describes `level` alone.
 * It shows a header with the name and population, or a lock and an unavailable note if the level
 * is beyond MaxColonyLevel, followed by mechanics, rewards and a specialists line when unlocked.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class TimelineBlock : MonoBehaviour
{
    private const bool DISPLAY_LOCKED_TECHNOLOGIES = false;

    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TextLinkTooltip link;

    public void Set(ScenarioData scenarioData, int currentLevel, bool isResearched, UnityAction<string, Vector2> onLinkEnter, UnityAction<string, Vector2> onLinkExit, int level = 0)
    {
        string textStr = string.Empty;

        if (isResearched)
        {
            // The level argument is ignored here; with currentLevel 3, the mechanics of levels 1,
            // 2 and 3 are listed.
            for (int i = 1; i <= currentLevel; i++)
            {
                ColonyInfo.Level levelNfo = scenarioData.colonyInfo.GetLevelInfo(i);

                foreach (EColonyMechanics mechanicType in levelNfo.colonyMechanics)
                {
                    if (scenarioData.IsMechanicAvailable(mechanicType))
                    {
                        // The link ID is the upper-cased enum name, matching the hard-coded
                        // SPECIALISTS link below.
                        textStr += "<link=" + mechanicType.ToString().ToUpper() + ">";
                        textStr += string.Format("<sprite name={0}> {1}", mechanicType, ColonyInfo.Level.GetMechanicsName(mechanicType));
                        textStr += "</link>\n";
                    }
                }
            }
        }
        else
        {
            ColonyInfo.Level levelNfo = scenarioData.colonyInfo.GetLevelInfo(level);
            // A locked level shows only its header, with no mechanics or rewards.
            bool isLocked = level > scenarioData.MaxColonyLevel;
            textStr += "<line-height=110%><align=center>" +
                (isLocked ? "<sprite name=lock> " : "") +
                "<b>" + HelperTools.Localize(string.Format("Colony info/NAME_{0}", level)) + "</b>" +
                (isLocked ? "" : string.Format(" - <sprite name=population> {0}", levelNfo.units)) + 
                (isLocked ? "\n<size=90%>(" + HelperTools.Localize("UNAVAILABLE_IN_THIS_MISSION") + ")</size>" : "") +
                "</align>\n<line-height=100%>";

            if (!isLocked)
            {
                foreach (EColonyMechanics mechanicType in levelNfo.colonyMechanics)
                {
                    if (scenarioData.IsMechanicAvailable(mechanicType))
                    {
                        textStr += "<link=" + mechanicType.ToString().ToUpper() + ">";
                        textStr += string.Format("<sprite name={0}> {1}", mechanicType, ColonyInfo.Level.GetMechanicsName(mechanicType));
                        textStr += "</link>\n";
                    }
                }

                if (levelNfo.resourceRewards.Count > 0)
                {
                    foreach (Set2<EResourceType, int> reward in levelNfo.resourceRewards)
                    {
                        // Each reward is a sprite named after the lower-cased resource followed by
                        // its amount, all on one line.
                        textStr += string.Format("<sprite name={0}>{1} ", reward.value1.ToString().ToLower(), reward.value2);
                    }

                    textStr += "\n";
                }

                // Specialists appear only when some are dropped and the scenario makes that
                // mechanic available.
                if (levelNfo.specialistsToDrop > 0 && scenarioData.IsMechanicAvailable(EColonyMechanics.Specialists))                
                {
                    textStr += "<link=SPECIALISTS>";
                    textStr += string.Format("<sprite name={0}> {1}\n", EColonyMechanics.Specialists, ColonyInfo.Level.GetMechanicsName(EColonyMechanics.Specialists));
                    textStr += "</link>";
                }
            }
        }

        text.text = textStr;
        canvasGroup.alpha = isResearched ? 1f : 0.4f;

        link.Init(onLinkEnter, onLinkExit);
    }
}
