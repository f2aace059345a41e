/*
 * Attaches scene behaviour to numbered dialogue lines. Each event is keyed by an index into the
 * sorted list of dialogue keys that share the prefix. It carries a delay, a camera move, a
 * building target, a cutscene sprite and actions to run before and after the line. Callers look
 * events up by exact index, or ask for one that waits on a tutorial message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Campaign
{
    public class IngameDialogueBridge : MonoBehaviour
    {
        public string localizationPrefix;
        public DialogueGameEvent[] gameEvents;

        [ContextMenu("Refresh previews")]
        private void RefreshPreviews()
        {
            if (string.IsNullOrEmpty(localizationPrefix) || gameEvents == null || gameEvents.Length == 0)
            {
                Debug.LogWarning("prefix is empty or game events empty");
                return;
            }

            List<string> localizationKeys = CampaignInfo.GetLocalizationKeys(localizationPrefix);
            for (int i = 0; i < gameEvents.Length; i++)
            {
                if (gameEvents[i].index < 0 || gameEvents[i].index >= localizationKeys.Count)
                {
                    gameEvents[i].dialoguePreview = "INDEX IS OUT OF BOUNDS";
                    continue;
                }
                gameEvents[i].dialoguePreview = HelperTools.Localize(localizationKeys[gameEvents[i].index]);
            }
        }

        public bool HasEvent(int index)
        { 
            for(int i=0;i<gameEvents.Length;i++)
                if(gameEvents[i].index == index)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the first event with this index, or null when no event uses it.
        /// </summary>
        public DialogueGameEvent GetEvent(int index)
        {
            if(! HasEvent(index))
                return null;
            for(int i=0;i<gameEvents.Length;i++)
                if(gameEvents[i].index == index)
                    return gameEvents[i];
            return null;
        }

        /// <summary>
        /// Returns the first event that waits for this tutorial message, ignoring case. The event
        /// must sit exactly at minIndex, or later with canIgnorePreviousDialogue set. For example,
        /// with minIndex 3, an event at index 5 qualifies only when that flag is on.
        /// </summary>
        public DialogueGameEvent GetPossibleEvent(int minIndex, string message)
        {
            for (int i = 0; i < gameEvents.Length; i++)
            {
                if (gameEvents[i].index == minIndex
                    || (gameEvents[i].index >= minIndex && gameEvents[i].canIgnorePreviousDialogue))
                {
                    if (gameEvents[i].waitForTutorial && gameEvents[i].waitForTutorialMessage.Equals(message, StringComparison.InvariantCultureIgnoreCase))
                        return gameEvents[i];
                }
            }
            return null;
        }

        [Serializable]
        public class DialogueGameEvent
        {
            public int index;

            //only for inspector
            public string dialoguePreview;
            public bool waitForTutorial;
            public bool canIgnorePreviousDialogue;
            public string waitForTutorialMessage;

            public float preDialogueDelay;
            public bool displayInterference;

            public ECameraAnimation animateCamera;
            public enum ECameraAnimation
            {
                None, ToSuperquarck, ToBase, ToElevator, ToTradeShuttle, Custom, DustStorm, ToAbandonedBase
            }
            public EBuildingType moveToBuilding;
            public Sprite cutsceneSprite;

            public UnityEvent preAction;
            public UnityEvent postAction;
        }
    }
}
