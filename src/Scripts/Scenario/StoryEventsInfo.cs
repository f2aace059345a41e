/*
 * Holds story events and lets callers copy the list or find one event by id.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Terraforming events", menuName = "Scenario/Story events")]
public class StoryEventsInfo : ScriptableObject
{
    [SerializeField]
    List<StoryEvent> storyEvents = default;

    /// <summary>
    /// Returns a new list on each read, so callers can change it without changing the asset's own
    /// list.
    /// </summary>
    public List<StoryEvent> StoryEvents => new List<StoryEvent>(storyEvents);

    /// <summary>
    /// Searches for an exact id match and returns the first one, or null.
    /// </summary>
    public StoryEvent GetStoryEvent(string id)
    {
        foreach (var storyEvent in storyEvents)
        {
            if (storyEvent.id == id)
            {
                return storyEvent;
            }
        }
        return null;
    }
}
