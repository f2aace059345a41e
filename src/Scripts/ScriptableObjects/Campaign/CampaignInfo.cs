/*
 * Defines a campaign as an editor-created asset. It holds the chapters, each a sequence of
 * narrative files that normally includes one mission. It also holds the characters with their
 * sprite variants, the commenter overrides, the XP needed per level and the sprite sets per level.
 * Lookups by id ignore case. Sprite getters fall back to a default outfit or a "normal" mood when
 * the requested entry is missing. Chapter notifications combine these definitions with a mission's
 * saved progress and the character level to tell whether unread, unlocked files remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Campaign
{
    [CreateAssetMenu(fileName = "Campaign Info", menuName = "Data/Campaign Info")]
    public class CampaignInfo : ScriptableObject
    {
        public Chapter[] chapters;
        public Character[] characters;
        public Commenter[] commentersOverride;
        /// <summary>
        /// Each entry is the XP for one more level and is subtracted from the running total. The
        /// values are therefore per-level increments, not cumulative totals.
        /// </summary>
        public int[] levelsByXP;
        /// <summary>
        /// ProfileUI indexes this array by its zero-based level, so it needs one entry for every
        /// reachable level.
        /// </summary>
        public Set3<Sprite, Sprite, Sprite>[] levelsFaceOutfitBackground;

        /// <summary>
        /// Returns the first override whose id matches, ignoring case, or null when none does.
        /// </summary>
        public Commenter GetCommenter(string id)
        {
            for (int i = 0; i < commentersOverride.Length; ++i)
            {
                if (commentersOverride[i].id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase))
                    return commentersOverride[i];
            }
            return null;
        }

        public List<Character> GetCharacters(string[] inputCharacters)
        {
            List<Character> characters = new List<Character>();
            // Walks the requested ids from last to first, so the result comes out in reverse input
            // order. Ids with no matching character are skipped, and a repeated id is added once
            // per occurrence.
            for (int i = inputCharacters.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < this.characters.Length; j++)
                {
                    if (this.characters[j].id.Equals(inputCharacters[i], System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        characters.Add(this.characters[j]);
                        break;
                    }
                }
            }
            return characters;
        }

        /// <summary>
        /// Collects Dialogues-category terms that contain the prefix anywhere in the key, then
        /// sorts them. Positions in this sorted list are what IngameDialogueBridge event indexes
        /// refer to.
        /// </summary>
        public static List<string> GetLocalizationKeys(string prefix)
        {
            List<string> resultLocalizationKeys = null;
            ELocalizationCategory category = ELocalizationCategory.Dialogues;
            List<string> allCategoryKeys = I2.Loc.LocalizationManager.GetTermsList(category.ToString());
            resultLocalizationKeys = new List<string>();
            foreach (var key in allCategoryKeys)
            {
                // Keys containing TITLE are excluded, which drops the prefix-plus-TITLE keys that
                // GetTitle reads as file titles.
                if (key.Contains(prefix) && !key.Contains("TITLE"))
                    resultLocalizationKeys.Add(key);
            }
            resultLocalizationKeys.Sort();
            return resultLocalizationKeys;
        }

        [Serializable]
        public class Chapter
        {
            [SerializeField] private bool isLocked;
            [SerializeField] private bool isHidden;
            public Sprite backgroundSprite;
            public Vector2 backgroundOffset;
            public Vector2 innerBackgroundOffset;
            public File[] files;

            public bool IsLocked => isLocked;

            /// <summary>
            /// Returns the first file of type Mission, or null when there is none. Because
            /// FileType.None shares Mission's value, a file set to None also matches.
            /// </summary>
            public File Mission
            {
                get
                {
                    for (int i = 0; i < files.Length; ++i)
                    {
                        if (files[i].fileType == File.FileType.Mission)
                            return files[i];
                    }
                    return null;
                }
            }

            public bool HasNotification(int characterLevel, CampaignData.MissionData missionData)
            {
                // Only completed missions can notify. Files are scanned up to and including the
                // current narration index. The first file that is non-optional, unviewed, not a
                // mission and unlocked at this character level yields true.
                if (!missionData.IsComplete)
                    return false;

                for (int i = 0; i < Math.Min(files.Length, missionData.CurrentNarrationFileIndex(files) + 1); ++i)
                {
                    if (files[i].isOptional)
                        continue;
                    if (!missionData.IsFileWasViewed(i) && files[i].fileType != File.FileType.Mission && !files[i].IsLocked(characterLevel))
                        return true;
                }
                return false;
            }
        }

        [Serializable]
        public class File
        {
            public FileType fileType;

            public enum FileType
            {
                /// <summary>
                /// None is an alias of Mission, not a separate value, so a file left at the default
                /// zero is a Mission.
                /// </summary>
                Mission, Email, Chat, VideoBlog, Call, Article, Photo, Postcard, Scene, None = Mission
            }

            public bool isOptional; //if true, extra visuals will appear to signify this won't affect campaign progress

            /// <summary>
            /// Compared against CampaignData's character level, which starts at 1, so a value of 1
            /// never locks the file.
            /// </summary>
            [Range(1, 5)]
            public int minimumAccessLevel = 1;

            public bool IsLocked(int characterLevel) => characterLevel < minimumAccessLevel;
            public string[] characters;

            [Serializable]
            public struct SpecialEvent
            {
                public int textIndex;
                public string action;
            }
            public SpecialEvent[] specialEvents;

            public string GetTitle(CampaignInfo campaignInfo)
            {
                switch (fileType)
                {
                    case FileType.Email:
                    case FileType.Article:
                        // Emails and articles use the first line of their localized body as the
                        // title.
                        using (System.IO.StringReader reader = new System.IO.StringReader(HelperTools.Localize(localizationPrefix, ELocalizationCategory.Dialogues)))
                            return reader.ReadLine();
                    // Calls and chats append the participants' names, comma-separated, after a
                    // localized label. The names come in the reversed order produced by
                    // GetCharacters.
                    case FileType.Call:
                        {
                            string phoneCallTitle = HelperTools.Localize("CALL", ELocalizationCategory.Dialogues) + ": ";
                            List<Character> characters = campaignInfo.GetCharacters(this.characters);
                            for (int i = 0; i < characters.Count; i++)
                            {
                                phoneCallTitle += (i > 0 ? ", " : "") + characters[i].Name;
                            }
                            return phoneCallTitle;
                        }
                    case FileType.Chat:
                        {
                            string chatTitle = HelperTools.Localize("CHAT", ELocalizationCategory.Dialogues) + ": ";
                            List<Character> characters = campaignInfo.GetCharacters(this.characters);
                            for (int i = 0; i < characters.Count; i++)
                            {
                                chatTitle += (i > 0 ? ", " : "") + characters[i].Name;
                            }
                            return chatTitle;
                        }
                    case FileType.Mission:
                        // A regular mission shows the chapter number and mission name, with the
                        // name at 70% size via a rich-text tag. An optional mission is labelled as
                        // the epilogue.
                        if (!isOptional)
                            return $"{HelperTools.Localize("CHAPTER")} {scenarioInfo.missionNumber}:\n<size=70%>\"{scenarioInfo.MissionName}\"</size>";
                        else
                            return HelperTools.Localize("EPILOGUE", ELocalizationCategory.Missions);
                    case FileType.Postcard:
                        return HelperTools.Localize("POSTCARD", ELocalizationCategory.Dialogues);
                    case FileType.Photo:
                        return HelperTools.Localize("PHOTO", ELocalizationCategory.Dialogues);
                    // Any other type reads the localization prefix followed by TITLE.
                    default:
                        return HelperTools.Localize(localizationPrefix + "TITLE", ELocalizationCategory.Dialogues);
                }
            }


            //camera position offset for cutscenes
            public float charactersCameraZoom = 1.0F;
            public Vector2[] charactersCameraPositions;

            //for cutscenes only:
            public float charactersScale = 0.6F;
            public Vector2[] charactersPositions;
            public Sprite background;
            public Sprite[] foregrounds;
            public Color characterTint = Color.white;
            public Color backgroundTint = Color.white;
            public int positionY = -15;

            public string characterOutfit;
            public int[] parameters;
            public bool displayEffect;
            public bool displayShadow;
            public SoundInfo backgroundMusic;
            public AudioClip[] voiceovers;
            public bool appearanceAnimation;
            public SoundInfo appearanceSound;

            public Sprite picture;

            public ScenarioInfo scenarioInfo;
            public Vector2Int size;
            public string localizationPrefix;
            public string commentsPrefix;
            public bool showGameCredits;
        }

        [Serializable]
        public class Character
        {
            public bool isProtagonist;
            public string id;
            public Sprite avatar;
            public Set2<string, Sprite>[] emotions; //used by dialogue orator
            public Set2<string, Sprite>[] emotionBackgrounds; //used by DialogueSpeakerUI
            public Set2<string, Sprite>[] outfits; //items of clothing
            public Set2<string, Sprite>[] uniquePoses;

            public Sprite GetDefaultOutfit(string mood = "") => GetOutfit("default", mood);
            /// <summary>
            /// The localized, upper-case name stored under CHAR_NAME_ plus the id.
            /// </summary>
            public string Name => HelperTools.LocalizeUpper("CHAR_NAME_" + id, ELocalizationCategory.Dialogues);

            public Sprite GetOutfit(string outfit, string mood)
            {
                // A unique pose matching the mood overrides any outfit. Otherwise the named outfit
                // is used, and a missing outfit falls back once to "default". The result is null
                // when there are neither outfits nor poses, or when "default" is missing too.
                if (outfits.Length == 0 && uniquePoses.Length == 0)
                    return null;
                for (int i = 0; i < uniquePoses.Length; i++)
                {
                    if (uniquePoses[i].value1.Equals(mood, StringComparison.InvariantCultureIgnoreCase))
                        return uniquePoses[i].value2;
                }
                for (int i = 0; i < outfits.Length; i++)
                {
                    if (outfits[i].value1.Equals(outfit, StringComparison.InvariantCultureIgnoreCase))
                        return outfits[i].value2;
                }
                Debug.LogWarning("Can't find " + outfit + " outfit for " + Name);
                return outfit.ToLower() != "default" ? GetOutfit("default", mood) : null;
            }

            public Sprite GetPortrait(string mood)
            {
                for (int i = 0; i < emotions.Length; i++)
                {
                    if (emotions[i].value1.Equals(mood, StringComparison.InvariantCultureIgnoreCase))
                        return emotions[i].value2;
                }
                Debug.LogWarning("Can't find " + mood + " portrait for " + Name);
                // A missing mood falls back once to "normal". If "normal" itself is missing, the
                // result is null.
                return mood.Equals("normal", StringComparison.InvariantCultureIgnoreCase) == false ? GetPortrait("normal") : null;
            }

            public Sprite GetBackground(string mood)
            {
                for (int i = 0; i < emotionBackgrounds.Length; i++)
                {
                    if (emotionBackgrounds[i].value1.ToLower() == mood.ToLower())
                        return emotionBackgrounds[i].value2;
                }
                Debug.LogWarning("Can't find " + mood + " background for " + Name);
                // Uses the same one-step fallback to "normal" as GetPortrait.
                return mood.ToLower() != "normal" ? GetBackground("normal") : null;
            }
        }

        [Serializable]
        public class Commenter
        {
            public string id;
            public string name;
            public Sprite customAvatar;
            /// <summary>
            /// Each channel is divided by 255 to convert 8-bit values into Unity's 0–1 colour
            /// range.
            /// </summary>
            public Color titleColor = new Color(253.0F/255.0F, 154.0F/255.0F, 106.0F/255.0F);
        }
    }
}
