/*
 * Holds one save slot's campaign progress and derives the player's standing from it. Each mission
 * record keeps its earned XP flags and the narration files the player has viewed. CampaignData
 * grows the record list on demand and sums XP across chapters using each chapter's scenario
 * rewards. It then converts that sum into a character level. Static helpers build the slot's JSON
 * file path under the persistent data folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Campaign
{
    public class CampaignData : IData
    {
        public string gameVersion;
        public JsonDateTime dateTime;
        public string slotNumber;
        public ECampaign type;
        public int currentMissionIndex;
        public bool isMissionActive;
        public bool isObjectivesFinished;
        public List<MissionData> missionData = new List<MissionData>();


        [Serializable]
        public class MissionData
        {
            public int mainXP;
            public List<int> timedXP = new List<int>();
            public List<int> bonusXP = new List<int>();
            public List<int> viewedFilesIndexes = new List<int>(); //which narration files have been seen by the player?


            /// <summary>
            /// Starts at the highest viewed index and moves past files that are optional, already
            /// viewed or a mission. It stops on the first file still needing a view, or at the last
            /// index. For example, with viewed {0,1} and files [Email, Email, Mission, Chat], it
            /// skips 1 and 2 and returns 3.
            /// </summary>
            public int CurrentNarrationFileIndex(CampaignInfo.File[] files)
            {
                int biggestIndex = 0;
                foreach(int viewedIndex in viewedFilesIndexes)
                {
                    biggestIndex = Mathf.Max(biggestIndex, viewedIndex);
                }

                for(int i = biggestIndex; i < files.Length; ++i)
                {
                    biggestIndex = i;
                    if (files[i].isOptional || IsFileWasViewed(i) || files[i].fileType == CampaignInfo.File.FileType.Mission)
                        continue;
                    else break;
                }
                return biggestIndex;
            }

            public bool IsFileWasViewed(int fileIndex)
            {
                return viewedFilesIndexes.Contains(fileIndex);
            }

            //returns true if the file index hadn't been added previously
            public bool AddNarrationFileIndex(int fileIndex)
            {
                // Rejecting repeats keeps each index in the list only once.
                if (viewedFilesIndexes.Contains(fileIndex)) return false;
                viewedFilesIndexes.Add(fileIndex);

                return true;
            }

            /// <summary>
            /// A mission counts as complete once any main XP is recorded, or whenever the
            /// SETTING_DEBUG preference is positive.
            /// </summary>
            public bool IsComplete => mainXP > 0 || (PlayerPrefs.GetInt("SETTING_DEBUG") > 0);

            /// <summary>
            /// Sums every main, timed and bonus reward, regardless of what the player achieved.
            /// </summary>
            public int GetMaxXP(ScenarioInfo scenario)
            {
                int xp = 0;
                for (int i = 0; i < scenario.dataForCloning.mainVictoryConditions.Length; ++i)
                    xp += scenario.dataForCloning.mainVictoryConditions[i].experienceReward;
                for (int i = 0; i < scenario.dataForCloning.timedVictoryConditions.Length; ++i)
                    xp += scenario.dataForCloning.timedVictoryConditions[i].experienceReward;
                for (int i = 0; i < scenario.dataForCloning.bonusVictoryConditions.Length; ++i)
                    xp += scenario.dataForCloning.bonusVictoryConditions[i].experienceReward;
                return xp;
            }

            /// <summary>
            /// Recorded values act only as flags, and the payout comes from the scenario's rewards.
            /// All main rewards count once mainXP is nonzero. A timed reward counts when its entry
            /// is positive, or whenever an entry exists in a Classic campaign. A bonus reward needs
            /// a positive entry. Conditions past the end of the recorded lists are skipped.
            /// </summary>
            public int GetTotalXP(ECampaign campaignType, ScenarioInfo scenario)
            {
                if (mainXP == 0) return 0;
                int xp = 0;
                for (int i = 0; i < scenario.dataForCloning.mainVictoryConditions.Length; ++i)
                    xp += scenario.dataForCloning.mainVictoryConditions[i].experienceReward;
                for (int i = 0; i < scenario.dataForCloning.timedVictoryConditions.Length; ++i)
                {
                    if (timedXP.Count <= i)
                        break;
                    if (campaignType == ECampaign.Classic || timedXP[i] > 0)
                        xp += scenario.dataForCloning.timedVictoryConditions[i].experienceReward;
                }
                for (int i = 0; i < scenario.dataForCloning.bonusVictoryConditions.Length; ++i)
                {
                    if (bonusXP.Count <= i)
                        break;
                    if (bonusXP[i] > 0)
                        xp += scenario.dataForCloning.bonusVictoryConditions[i].experienceReward;
                }
                return xp;
            }
        }

        public MissionData GetMissionData(int index)
        {
            // Pads the list with empty records up to the given index. Any non-negative index
            // therefore returns a stored record that callers can modify.
            for (int i = 0; i <= index; ++i)
            {
                if (missionData.Count <= i)
                    missionData.Add(new MissionData());
            }
            return missionData[index];
        }

        public int GetTotalXP(CampaignInfo info)
        {
            int totalXP = 0;
            // The last chapter is left out of the sum, and so is any chapter without a stored
            // record.
            for (int i = 0; i < Mathf.Min(info.chapters.Length - 1, missionData.Count); ++i)
            {
                totalXP += missionData[i].GetTotalXP(type, info.chapters[i].Mission.scenarioInfo);
            }
            return totalXP;
        }

        public int GetCharacterLevel(CampaignInfo info)
        {
            if (GameManager.debugMode) return 5;
            int totalEarnedXP = GetTotalXP(info);
            // Level starts at 1 here, unlike the zero-based count in ProfileUI. For example,
            // thresholds {100, 200} and 350 XP pass both thresholds, giving level 3. Debug mode
            // always reports 5.
            int characterLevel = 1;
            for (int i = 0; i < info.levelsByXP.Length; ++i)
            {
                if (totalEarnedXP < info.levelsByXP[i])
                    break;
                ++characterLevel;
                totalEarnedXP -= info.levelsByXP[i];
            }
            return characterLevel;
        }

        public static string SaveLocation(string slotNumber) => Application.persistentDataPath + "/" + SaveName(slotNumber);
        public static string SaveName(string slotNumber) => "campaign" + slotNumber + ".json";
    }
}
