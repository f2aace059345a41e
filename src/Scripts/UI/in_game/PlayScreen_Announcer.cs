/*
 * Keeps the play screen's row of event badges in step with the scenario at the start of each turn.
 * OnTurnStarted lists the events due in the next ANNOUNCE_THRESHOLD turns and retires the badges
 * whose turn has arrived. It then refreshes the matching badges, or creates new ones inserted in
 * order by turn and then by event type. The sibling indices under parent are computed from
 * positions in announces.
 */
using System.Collections.Generic;
using UnityEngine;

public class Announcer : MonoBehaviour
{
    public const int ANNOUNCE_THRESHOLD = 5;
    public const int ANNOUNCE_TO_SHOW = 6;

    [SerializeField] AnnounceUI prefab;
    [SerializeField] RectTransform parent;

    List<AnnounceUI> announces = new List<AnnounceUI>();
    /// <summary>
    /// Badges retired this turn; they stay under parent while their hide animation plays, so their
    /// count offsets sibling indices. Cleared at the end of each call.
    /// </summary>
    List<AnnounceUI> announcesToDestroy = new List<AnnounceUI>();
    public void OnTurnFinished(int turnNumber, ScenarioData scenarioData)
    {
        
    }
    public void OnTurnStarted(ScenarioData scenarioData, PlayData playData)
    {
        int turn = playData.header.turnNumber;

        List<(AnnounceUI.EAnnounceType, int)> events = new List<(AnnounceUI.EAnnounceType, int)>();

        // value1 is the turn of the next migration and value2 the count passed to its badge.
        Set2<int, int> turn_count = scenarioData.migrationScenario.GetNextMigration(turn, playData.RealPopulation);
        List<int> terraforms = scenarioData.terraformingScenario.GetNextTerraformsNumber(turn + 1, ANNOUNCE_THRESHOLD);

        // Covers turn + 1 through turn + ANNOUNCE_THRESHOLD, e.g. turn 10 checks turns 11 to 15.
        // Within one turn, events are added in a fixed order.
        for (int i = turn + 1; i < turn + 1 + ANNOUNCE_THRESHOLD; i++)
        {
            // Dust storms are forecast only while no dust storm event is active.
            if (scenarioData.HasAttribute(EMapAttribute.DustStorms) && (playData.levelData.dustStormEvent == null || !playData.levelData.dustStormEvent.isActive))
            {
                Level.DustStormTurn(playData, i, out var ev);
                if (ev != null)
                    events.Add((AnnounceUI.EAnnounceType.DustStorm, i));
            }
            
            if (scenarioData.HasAttribute(EMapAttribute.Winter))
            {
                Level.WinterTurn(playData, i, out var nextWinter, out var winterIsActive);
                if (nextWinter)
                    events.Add((AnnounceUI.EAnnounceType.Winter, i));
            }
            
            if (playData.IsColonyMechanicsActive(EColonyMechanics.TradeBuy) && Transit.TransitHasRefreshRound(i, playData.RealPopulation))
            {
                events.Add((AnnounceUI.EAnnounceType.TradeUpdate, i));
            }

            if (turn_count.value1 == i)
            {
                events.Add((AnnounceUI.EAnnounceType.Migration, i));
            }

            if (terraforms.Contains(i))
            {
                events.Add((AnnounceUI.EAnnounceType.Terraformation, i));
            }
        }

        // Delete old events
        for (int i = 0; i < announces.Count; i++)
        {
            // A badge due this turn gets Set so it starts hiding and destroys itself; i is stepped
            // back after RemoveAt so the next badge is not skipped.
            if (announces[i].Turn == turn)
            {
                announces[i].Set(turn);
                announcesToDestroy.Add(announces[i]);
                announces.RemoveAt(i);
                i--;
            }
        }

        // Handle new events
        for (int i = 0; i < events.Count; i++)
        {
            var ev = events[i];
            int index = announces.Count;
            for (int j = 0; j < announces.Count; j++)
            {
                // A badge with the same turn and type is only refreshed, and index -1 stops a
                // duplicate from being created.
                if (announces[j].Turn == ev.Item2 && announces[j].Type == ev.Item1)
                {
                    announces[j].Set(turn);
                    index = -1;
                    break;
                }
            }

            if (index >= 0)
            {
                for (int j = 0; j < announces.Count; j++)
                {
                    // The insertion point keeps announces sorted by turn, then by the type's enum
                    // order.
                    if (announces[j].Turn > ev.Item2 || announces[j].Turn == ev.Item2 && announces[j].Type > ev.Item1)
                    {
                        index = j;
                        break;
                    }
                }

                var an = Instantiate(prefab, parent);
                if (index < announces.Count)
                {
                    // The count of retiring badges still under parent is added to the list
                    // position to get the sibling index.
                    an.transform.SetSiblingIndex(index + announcesToDestroy.Count);
                }

                if (ev.Item1 == AnnounceUI.EAnnounceType.Migration)
                    an.Init(ev.Item1, ev.Item2, turn_count.value2);
                else
                    an.Init(ev.Item1, ev.Item2);
                an.Set(turn);

                if (index >= announces.Count)
                    announces.Add(an);
                else
                    announces.Insert(index, an);    
            }

            // From the event at index ANNOUNCE_TO_SHOW onward, the loop stops right after handling
            // the first event beyond next turn; events for next turn are always handled.
            if (ev.Item2 > turn + 1 && i >= ANNOUNCE_TO_SHOW)
                break;
        }

        announcesToDestroy.Clear();
    }
}
