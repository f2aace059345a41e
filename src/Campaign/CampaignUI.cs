/*
 * Runs the campaign screen and its file popups. Init starts the chapter music, hands
 * OnChapterSelected to the mission selection screen and allocates one pooled view list per file
 * holder, so it must run before any chapter is chosen. Choosing a chapter, or stepping with the
 * navigation buttons, stores selectedTabIndex and calls UpdateFiles. UpdateFiles splits the
 * chapter's files around its mission file into four holders through GechFilesFromIndex, and calls
 * UpdateMissionDetails to fill the mission panel. Clicking a file runs OpenFile, which records and
 * saves the view, rebuilds the lists and opens the popup for that file type; the start button runs
 * StartMission.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Campaign {
    public class CampaignUI : MonoBehaviour {

        /// <summary>
        /// Edge length in pixels of a file icon when InitFile is told the file is big, which is
        /// every non-optional file.
        /// </summary>
        private const int BIG_ICON_SIZE = 64;

        /// <summary>
        /// Edge length in pixels of the icon for optional files.
        /// </summary>
        private const int REGULAR_ICON_SIZE = 52;

        private static CampaignUI instance;

        /// <summary>
        /// The first read searches the scene and caches the result; while no CampaignUI exists it
        /// returns null and searches again on the next read.
        /// </summary>
        public static CampaignUI Instance {
            get {
                if (instance == null) {
                    instance = FindObjectOfType<CampaignUI>();
                }

                return instance;
            }
        }

        #region INSPECTOR PROPERTIES
        [Header("Chapter screen")]
        [SerializeField]
        private int maxTitleLength = 32;

        /// <summary>
        /// Only element 0 is ever played here: at Init, after a video blog or scene closes, and
        /// from PlayBackgroundMusic.
        /// </summary>
        [SerializeField]
        private SoundInfo[] music;

        [SerializeField]
        private SoundInfo chapterSelection;
        [Header("Mission selection screen")]
        [SerializeField]
        private MissionSelectionScreen missionSelectionScreen; 

        [SerializeField]
        private GameObject chapterDisplayScreen;
        [SerializeField]
        private Material glowingMaterial;
        [SerializeField]
        private CampaignInfo campaignInfo;
        /// <summary>
        /// Indexed by (int)FileType. InitFile picks sprites[2] when the file is locked, sprites[0]
        /// when it was viewed and sprites[1] otherwise; the list detail uses sprites[0].
        /// </summary>
        [SerializeField]
        private SpriteArray[] fileIcons;
        [SerializeField]
        private GameObject filePrefab;
        /// <summary>
        /// UpdateFiles uses four holders in order: files reachable before the mission, unreachable
        /// files before it (not clickable), reachable files after a completed mission, and the
        /// remaining files (not clickable).
        /// </summary>
        [SerializeField]
        private Transform[] filesHolders;
        [SerializeField]
        private ProfileUI profileUI;
        [SerializeField]
        private Image backgroundImage;
        [Header("Mission section")]
        [SerializeField]
        private GameObject[] goalPanelSkins;
        [SerializeField]
        private ExtendedButton[] startGameButtons;
        [SerializeField]
        private ExtendedButton[] chaptersNavigationButtons;
        [Header("Popups")]
        [SerializeField]
        private ViewPoolButtonUI missionSelection;
        [SerializeField]
        private DialogueDisplay callDisplay;
        [SerializeField]
        private ViewPoolButtonUI emailDisplay;
        [SerializeField]
        private ViewPoolButtonUI articleDisplay;
        [SerializeField]
        private ViewPoolButtonUI photoDisplay;
        [SerializeField]
        private ViewPoolButtonUI postcardDisplay;
        [SerializeField]
        private DialogueDisplay chatDisplay;
        [SerializeField]
        private DialogueDisplay videoDisplay;
        [SerializeField]
        private DialogueDisplay sceneDisplay;
        
        #endregion

        /// <summary>
        /// One slot per holder, indexed like filesHolders; each slot is passed by ref to
        /// HelperTools.NormalizePool, which sizes it for the current file count.
        /// </summary>
        private List<ViewPoolButtonUI>[] filesView;

        private CampaignData campaignData;
        /// <summary>
        /// Index of the chapter on screen. OpenFile also uses it as the mission-data index, and the
        /// navigation buttons are shown or hidden against it.
        /// </summary>
        private int selectedTabIndex;

        public void Init(CampaignData campaignData) {
            // The ambient sources are stopped first, so only the chapter music plays on this
            // screen.
            SoundPlayer.Instance.ambientSource.Stop();
            SoundPlayer.Instance.extraAmbientSource.Stop();
            SoundManager.PlayBackgroundMusic(music[0]);
            chapterDisplayScreen.gameObject.SetActive(false);
            missionSelectionScreen.Init(campaignData, campaignInfo, OnChapterSelected);
            this.campaignData = campaignData;
            filesView = new List<ViewPoolButtonUI>[filesHolders.Length];
            profileUI.Init(campaignInfo);
            // Reports currentMissionIndex as the value of the Complete7CampaignMissions
            // achievement each time the screen opens.
            HelperTools.Set(ESteamAchievement.Complete7CampaignMissions, campaignData.currentMissionIndex);
        }

        /// <summary>
        /// Shared by chapter selection and the Next/Prev buttons. selectedTabIndex is stored before
        /// UpdateFiles because UpdateMissionDetails reads it to show or hide the navigation
        /// buttons.
        /// </summary>
        private void OnChapterSelected(int index) {
            SoundManager.Play(chapterSelection);
            chapterDisplayScreen.gameObject.SetActive(true);
            selectedTabIndex = index;
            UpdateFiles(index, campaignData);
        }

        void Awake() {
            // Element 0 is "previous" and element 1 is "next", matching the visibility rules at
            // the end of UpdateMissionDetails.
            chaptersNavigationButtons[0].onClick.AddListener(PrevMission);
            chaptersNavigationButtons[1].onClick.AddListener(NextMission);
        }
        
        /// <summary>
        /// Fills the mission popup for the chapter's mission file: objective lists, start/replay
        /// button, background and XP progress. It ends by updating the chapter navigation buttons.
        /// </summary>
        private void UpdateMissionDetails(CampaignInfo.Chapter chapter, CampaignInfo.File file) {
            backgroundImage.sprite = chapter.backgroundSprite;

            // An optional file hides the mission panel and only writes its title. Returning here
            // skips the navigation-button update at the end of the method.
            if (file.isOptional) {
                missionSelection.gameObject.SetActive(false);
                if (missionSelection.TryGetText(0, out TextMeshProUGUI unlockAccessLevel)) {
                    unlockAccessLevel.text = file.GetTitle(campaignInfo);
                }
                return;
            } else {
                missionSelection.gameObject.SetActive(true);
                ScenarioData scenarioData = file.scenarioInfo.dataForCloning;
                // missionNumber counts from 1 and GetMissionData takes a 0-based index, so mission
                // 3 reads entry 2.
                CampaignData.MissionData missionData = campaignData.GetMissionData(file.scenarioInfo.missionNumber - 1);

                // Each bonus condition becomes one line. It is struck through with a checkmark
                // when bonusXP holds a positive value at the same index, and dash-prefixed
                // otherwise; then the green reward tag is added. With two conditions and bonusXP =
                // [50], line one is checked and line two is dashed, because Count 1 is not greater
                // than 1.
                string bonusObjectivesStr = "";
                for (int i = 0; i < file.scenarioInfo.dataForCloning.bonusVictoryConditions.Length; i++) {
                    ScenarioData.VictoryCondition condition = file.scenarioInfo.dataForCloning.bonusVictoryConditions[i];
                    string conditionString = condition.GetDescription();
                    if (missionData.bonusXP.Count > i && missionData.bonusXP[i] > 0) {
                        conditionString = $"<sprite name=checkmark> <s>{conditionString}</s>";
                    }
                    else {
                        conditionString = $"- {conditionString}";
                    }
                    
                    conditionString += $" <color=green><size=80%>[+{condition.experienceReward} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                    
                    if (i > 0) {
                        bonusObjectivesStr += "\n";
                    }

                    bonusObjectivesStr += conditionString;
                }

                // Timed conditions are listed as campaign objectives only outside Type1 campaigns.
                // For Type1 the string stays empty, which hides that section below, and their
                // rewards are added to the last main goal instead.
                string campaignObjectivesStr = "";
                if (campaignData.type != GameManager.CampaignType.Type1) {
                    for (int i = 0; i < file.scenarioInfo.dataForCloning.timedVictoryConditions.Length; i++) {
                        ScenarioData.VictoryCondition condition = file.scenarioInfo.dataForCloning.timedVictoryConditions[i];
                        string conditionString = condition.GetDescription();
                        if (missionData.timedXP.Count > i && missionData.timedXP[i] > 0) {
                            conditionString = $"<sprite name=checkmark> <s>{conditionString}</s>";
                        }
                        else {
                            conditionString = $"- {conditionString}";
                        }

                        conditionString += $" <color=green><size=80%>[+{condition.experienceReward} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";

                        if (i > 0) {
                            campaignObjectivesStr += "\n";
                        }

                        campaignObjectivesStr += conditionString;
                    }
                }
                
                string goalsStr = "";
                var goalsCount = 0;
                foreach (var condition in scenarioData.mainVictoryConditions) {
                    if (!string.IsNullOrEmpty(goalsStr)) {
                        goalsStr += "\n";
                    }

                    var xpAmount = condition.experienceReward;
                    // On the last main goal of a Type1 campaign, every timed reward is added to
                    // its XP. Rewards [100, 200] with timed [30, 20] show the second goal as +250.
                    if (goalsCount == scenarioData.mainVictoryConditions.Length - 1 && campaignData.type == GameManager.CampaignType.Type1 
                        && scenarioData.timedVictoryConditions != null && scenarioData.timedVictoryConditions.Length > 0) {
                        for (int i = 0; i < scenarioData.timedVictoryConditions.Length; i++) {
                            xpAmount += scenarioData.timedVictoryConditions[i].experienceReward;
                        }
                    }
                    
                    // A completed mission shows every main goal struck through. Otherwise the
                    // first goal shows its text, the second shows the localized TO_BE_REVEALED
                    // placeholder, and later goals add only the separating newline.
                    if (missionData.IsComplete) {
                        goalsStr += missionData.IsComplete ? $"<sprite name=checkmark> <s>{condition.GetDescription()}</s>" : $"- {condition.GetDescription()}";
                        if (xpAmount > 0) {
                            goalsStr += $" <color=green><size=80%>[+{xpAmount} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                        }
                    }
                    else {
                        if (goalsCount == 0) {
                            goalsStr += "- " + condition.GetDescription();
                            if (xpAmount > 0) {
                                goalsStr += $" <color=green><size=80%>[+{xpAmount} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                            }
                        }
                        else if (goalsCount == 1) {
                            goalsStr += "- " + HelperTools.Localize("TO_BE_REVEALED", ELocalizationCategory.Missions);
                            if (xpAmount > 0) {
                                goalsStr += $" <color=green><size=80%>[+{xpAmount} {HelperTools.Localize("EXPERIENCE_SHORT").ToLower()}]</size></color>";
                            }
                        }
                    }

                    goalsCount++;
                }

                // The string order (title, goals, campaign objectives, bonus objectives) fills the
                // popup's text slots; the slot indices read below belong to the popup's own
                // layout.
                missionSelection.Init(new ViewPoolItemUI.Detail(file.GetTitle(campaignInfo),
                                        new string[] { file.GetTitle(campaignInfo), goalsStr, campaignObjectivesStr, bonusObjectivesStr }));
                // The bonus text and its title are hidden together when no bonus condition exists.
                if (missionSelection.TryGetText(5, out TextMeshProUGUI bonusObjectivesText)) { // bonus objectives
                    bonusObjectivesText.gameObject.SetActive(!string.IsNullOrEmpty(bonusObjectivesStr));
                    bonusObjectivesText.enabled = !string.IsNullOrEmpty(bonusObjectivesStr);

                    if (missionSelection.TryGetText(3, out TextMeshProUGUI bonusObjectivesTitle)) {
                        bonusObjectivesTitle.gameObject.SetActive(!string.IsNullOrEmpty(bonusObjectivesStr));
                    }
                }

                // The campaign-objectives text and its title follow the same rule, so Type1
                // campaigns never show them.
                if (missionSelection.TryGetText(4, out TextMeshProUGUI campaignObjectivesText)) { // campaign
                    var isActive = !string.IsNullOrEmpty(campaignObjectivesStr);
                    campaignObjectivesText.enabled = isActive;
                    campaignObjectivesText.gameObject.SetActive(isActive);

                    if (missionSelection.TryGetText(2, out TextMeshProUGUI campaignObjectivesTitle)) {
                        campaignObjectivesTitle.gameObject.SetActive(isActive);
                    }
                }

                if (missionSelection.TryGetText(6, out TextMeshProUGUI startButtonText)) { // startButtonText
                    startButtonText.enabled = true;
                    startButtonText.text = (missionData.IsComplete ? HelperTools.Localize("REPLAY") : HelperTools.Localize("START"));
                    // Replay uses white text and Start uses black, matching the two goal-panel
                    // skins chosen below.
                    missionSelection.Button.defaultFontColor = missionData.IsComplete ? Color.white : Color.black;
                }

                if (missionSelection.TryGetImage(0, out Image backImg)) { // background
                    backImg.enabled = true;
                    backImg.sprite = chapter.backgroundSprite;
                    backImg.GetComponent<RectTransform>().anchoredPosition = chapter.innerBackgroundOffset;
                }

                if (missionSelection.TryGetImage(1, out Image progressImg)) { // progressImg
                    progressImg.enabled = true;
                    // Fill is earned XP over the mission's maximum XP, as floats; 150 of 300 gives
                    // 0.5.
                    progressImg.fillAmount = (float)missionData.GetTotalXP(campaignData.type, file.scenarioInfo) / (float)missionData.GetMaxXP(file.scenarioInfo);
                }

                // Skin 0 is for a completed mission and skin 1 for one not yet completed.
                goalPanelSkins[0].SetActive(missionData.IsComplete);
                goalPanelSkins[1].SetActive(!missionData.IsComplete);
                
                // startGameButtons[0] is used for a replay and [1] for a first start; either one
                // launches StartMission for this file.
                missionSelection.InitButton(startGameButtons[missionData.IsComplete ? 0 : 1], () => StartMission(file), true);
                missionSelection.Button.interactable = true;
                missionSelection.Button.buttonText.text = (missionData.IsComplete ? HelperTools.Localize("REPLAY") : HelperTools.Localize("START"));
            }
            
            // "Previous" is shown on every chapter except the first.
            chaptersNavigationButtons[0].gameObject.SetActive(selectedTabIndex > 0);
            // Because && binds tighter than ||, "next" needs either selectedTabIndex <
            // currentMissionIndex, or debug mode on a chapter that is not the last; a following
            // chapter must also exist and not be locked. With 5 chapters, index 2 and
            // currentMissionIndex 2 outside debug mode, it is hidden.
            chaptersNavigationButtons[1].gameObject.SetActive((selectedTabIndex < campaignData.currentMissionIndex || 
                                             GameManager.debugMode && selectedTabIndex < campaignInfo.chapters.Length - 1)
                                             && (selectedTabIndex < campaignInfo.chapters.Length - 1 && !campaignInfo.chapters[selectedTabIndex + 1].IsLocked));
        }

        /// <summary>
        /// No bounds check here; the index stays in range only because UpdateMissionDetails hides
        /// the buttons at the ends.
        /// </summary>
        private void NextMission() {
            selectedTabIndex++;
            OnChapterSelected(selectedTabIndex);
        }

        private void PrevMission() {
            selectedTabIndex--;
            OnChapterSelected(selectedTabIndex);
        }

        /// <summary>
        /// Example: files [Email, Call, mission, Chat, Photo] with a narration index of 3. Holder 0
        /// gets 0 and 1, the mission is found at 2 and holder 1 is emptied. If the mission is
        /// complete, holder 2 gets 3, and holder 3 gets 4.
        /// </summary>
        private void UpdateFiles(int chapterIndex, CampaignData campaignData) {
            // The clamp applies only to the chapter lookup; the unclamped chapterIndex is still
            // passed on for mission data.
            CampaignInfo.Chapter currentChapter = campaignInfo.chapters[Mathf.Clamp(chapterIndex, 0, campaignInfo.chapters.Length - 1)];

            int startingIndex = 0;
            bool foundMission = false;
            startingIndex = GechFilesFromIndex(currentChapter, chapterIndex, 0, startingIndex, true, out foundMission);

            // The first pass stopped at the narration limit before reaching the mission. The files
            // between that limit and the mission are listed in holder 1 without interaction, and
            // this pass moves startingIndex onto the mission.
            if (!foundMission) {
                startingIndex = GechFilesFromIndex(currentChapter, chapterIndex, 1, startingIndex, false, out foundMission, false);
            } else {
                HelperTools.NormalizePool(ref filesView[1], filePrefab, filesHolders[1], 0);
            }

            // startingIndex now points at the mission file; the increment moves it to the first
            // file after the mission.
            UpdateMissionDetails(currentChapter, currentChapter.files[startingIndex]);
            startingIndex++;

            // Files after the mission become clickable only once the mission is complete and the
            // narration index has reached past it. Otherwise holder 2 is emptied and holder 3
            // lists them without interaction.
            if (campaignData.GetMissionData(chapterIndex).IsComplete && campaignData.GetMissionData(chapterIndex).CurrentNarrationFileIndex(currentChapter.files) >= startingIndex) {
                startingIndex = GechFilesFromIndex(currentChapter, chapterIndex, 2, startingIndex, true, out foundMission);
            } else {
                HelperTools.NormalizePool(ref filesView[2], filePrefab, filesHolders[2], 0);
            }

            startingIndex = GechFilesFromIndex(currentChapter, chapterIndex, 3, startingIndex, false, out foundMission, false);
        }

        /// <summary>
        /// Lists consecutive files from startingFileIndex into one holder and returns the index
        /// just past the last one listed. The run stops at a mission file (FileType None, which
        /// sets foundMission) or, when isAvailableFiles is set, after the index from
        /// CurrentNarrationFileIndex.
        /// </summary>
        private int GechFilesFromIndex(CampaignInfo.Chapter currentChapter, int chapterIndex, int holderIndex, int startingFileIndex, bool isAvailableFiles, out bool foundMission, bool isInteractable = true) {
            foundMission = false;

            int fileCount = 0;
            for (int i = startingFileIndex; i < currentChapter.files.Length; i++) {
                // The narration limit is tested before the type, so a mission lying beyond the
                // limit is not reported as found.
                if (isAvailableFiles && i > campaignData.GetMissionData(chapterIndex).CurrentNarrationFileIndex(currentChapter.files)) {
                    break;
                }
                if (currentChapter.files[i].fileType == CampaignInfo.File.FileType.None) {
                    foundMission = true;
                    break;
                }
                fileCount++;
            }
            HelperTools.NormalizePool(ref filesView[holderIndex], filePrefab, filesHolders[holderIndex], fileCount);

            // IsLocked compares each file's minimumAccessLevel with this level.
            int currentAccessLevel = campaignData.GetCharacterLevel(campaignInfo);
            for (int i = 0; i < fileCount; i++) {
                var file = currentChapter.files[startingFileIndex + i];
                // Text choice: a locked, interactive file shows ACCESS_RANK_LOCKED with the level
                // number and its LEVELn name; an unlocked, interactive file shows its shortened
                // title, in bold until viewed; a non-interactive file shows no text.
                filesView[holderIndex][i].Init(new ViewPoolItemUI.Detail((startingFileIndex + i).ToString(),
                                                                         new Sprite[] { fileIcons[(int)file.fileType]?.sprites[0] ?? null},
                                                                         new string[] { file.IsLocked(currentAccessLevel) && isInteractable ? 
                                                                         string.Format(HelperTools.Localize("ACCESS_RANK_LOCKED", ELocalizationCategory.Dialogues), file.minimumAccessLevel, HelperTools.Localize($"LEVEL{file.minimumAccessLevel}", ELocalizationCategory.Dialogues)) : 
                                                                         isInteractable ? (campaignData.GetMissionData(chapterIndex).IsFileWasViewed(startingFileIndex + i) ? HelperTools.TruncateString(file.GetTitle(campaignInfo), maxTitleLength) : 
                                                                         HelperTools.BoldString(HelperTools.TruncateString(file.GetTitle(campaignInfo), maxTitleLength))) : "" }));
                // A per-iteration copy: the lambda would otherwise capture the shared loop
                // variable i and see its last value.
                var fileIndex = startingFileIndex + i;
                // The button can be clicked only when the holder is interactive and the file is
                // unlocked.
                filesView[holderIndex][i].InitButton(() => OpenFile(file, fileIndex), isInteractable && !file.IsLocked(currentAccessLevel));

                // InitFile must run after InitButton, because its glow choice reads
                // Button.interactable.
                InitFile(filesView[holderIndex][i], file.fileType, !file.isOptional, campaignData.GetMissionData(chapterIndex).IsFileWasViewed(fileIndex), 
                        !campaignData.GetMissionData(chapterIndex).IsFileWasViewed(fileIndex) && isAvailableFiles, file.IsLocked(currentAccessLevel));
            }

            return startingFileIndex + fileCount;
        }

        private void InitFile(ViewPoolButtonUI fileUI, CampaignInfo.File.FileType fileType, bool isBig, bool isViewed, bool displayNotification, bool isLocked) {
            // Glow material marks only unviewed, clickable, unlocked files; big icons are also
            // raised 12 pixels.
            if (fileUI.TryGetImage(0, out Image img)) { // big / small image
                img.sprite = fileIcons[(int)fileType].sprites[isLocked ? 2 : (isViewed ? 0 : 1)];
                img.material = (isViewed || !fileUI.Button.interactable || isLocked) ? null : glowingMaterial;
                img.GetComponent<RectTransform>().sizeDelta = new Vector2(isBig ? BIG_ICON_SIZE : REGULAR_ICON_SIZE, isBig ? BIG_ICON_SIZE : REGULAR_ICON_SIZE);
                img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, isBig ? 12 : -0);
            }

            if (fileUI.TryGetImage(1, out img)) { // notifcationsGO
                // The notification badge shows only on big, unviewed, unlocked files in an
                // available holder.
                img.enabled = isBig && displayNotification && !isLocked;
                img.gameObject.SetActive(isBig && displayNotification && !isLocked);
            }

            // Viewed, unlocked files take the button's disabled font color so they look dimmed;
            // all others are white.
            fileUI.GetComponent<ExtendedButton>().defaultFontColor = (isViewed && !isLocked) ? fileUI.GetComponent<ExtendedButton>().disabledFontColor : Color.white;

            if (fileUI.TryGetText(0, out TextMeshProUGUI text)) {
                text.fontSize = isBig ? 14 : 12;
                text.color = (isViewed && !isLocked) ? fileUI.GetComponent<ExtendedButton>().disabledFontColor : Color.white;
            }
        }
        
        /// <summary>
        /// Closing a video blog or scene stops music and ambient sound and force-restarts the
        /// chapter music; other file types leave the sound as it is.
        /// </summary>
        private void OnDialogueClosed(CampaignInfo.File.FileType fileType) {
            if (fileType == CampaignInfo.File.FileType.VideoBlog || fileType == CampaignInfo.File.FileType.Scene) {
                SoundPlayer.Instance.musicSource.Stop();
                SoundPlayer.Instance.ambientSource.Stop();
                SoundManager.PlayBackgroundMusic(music[0], forcePlay: true);
            }
        }

        public void PlayBackgroundMusic() {
            SoundManager.PlayBackgroundMusic(music[0], forcePlay: true);
        }

        /// <summary>
        /// Opens the popup matching the file type. AddNarrationFileIndex returning true causes a
        /// save and a rebuild of the lists, so viewed state and the narration limit update before
        /// the popup opens.
        /// </summary>
        private void OpenFile(CampaignInfo.File file, int fileIndex) {
            chapterDisplayScreen.SetActive(false);

            if (campaignData.GetMissionData(selectedTabIndex).AddNarrationFileIndex(fileIndex)) {
                SaveLoad.SaveCampaign(campaignData);
                UpdateFiles(selectedTabIndex, campaignData);
            }
            
            if (file.fileType == CampaignInfo.File.FileType.None) {
                // Mission files stop the listing in GechFilesFromIndex, so they should not reach
                // this point.
                Debug.LogError("Mission was selected somehow.");
            }
            else if (file.fileType == CampaignInfo.File.FileType.Call) {
                callDisplay.Open(file, campaignInfo.GetCharacters(file.characters), campaignInfo, OnDialogueClosed);
            }
            else if (file.fileType == CampaignInfo.File.FileType.Email || file.fileType == CampaignInfo.File.FileType.Article) {
                // The localized text's first line is the title and the rest is the body.
                // "Hi\nBody" removes 3 characters and leaves "Body"; Math.Min keeps a single line
                // with no newline in range.
                string wholeText = HelperTools.Localize(file.localizationPrefix, ELocalizationCategory.Dialogues);
                using (System.IO.StringReader reader = new System.IO.StringReader(wholeText)) {
                    string title = reader.ReadLine();
                    wholeText = wholeText.Remove(0, Mathf.Min(wholeText.Length, title.Length + 1));

                    if (file.fileType == CampaignInfo.File.FileType.Email) {
                        emailDisplay.Init(new ViewPoolItemUI.Detail("email", new string[] { title, wholeText }));
                    }
                    else {
                        articleDisplay.Init(new ViewPoolItemUI.Detail("email", new string[] { title, wholeText }));
                    }
                }
            }
            else if (file.fileType == CampaignInfo.File.FileType.Photo) {
                photoDisplay.Init(new ViewPoolItemUI.Detail("photo", file.picture, new string[] { HelperTools.Localize(file.localizationPrefix, ELocalizationCategory.Dialogues) }));
            }
            else if (file.fileType == CampaignInfo.File.FileType.Chat) {
                // Chat receives a copy of every campaign character rather than the file's own
                // list.
                chatDisplay.Open(file, new List<CampaignInfo.Character>(campaignInfo.characters), campaignInfo, OnDialogueClosed);
            }
            else if (file.fileType == CampaignInfo.File.FileType.VideoBlog) {
                videoDisplay.Open(file, campaignInfo.GetCharacters(file.characters), campaignInfo, OnDialogueClosed);
            }
            else if (file.fileType == CampaignInfo.File.FileType.Scene) {
                List<CampaignInfo.Character> characters = campaignInfo.GetCharacters(file.characters);
                // Scene characters are passed in reverse order.
                characters.Reverse();
                sceneDisplay.Open(file, characters, campaignInfo, OnDialogueClosed);
            }
            else if (file.fileType == CampaignInfo.File.FileType.Postcard) {
                postcardDisplay.Init(new ViewPoolItemUI.Detail("postcard", file.picture, new string[] { HelperTools.Localize(file.localizationPrefix, ELocalizationCategory.Dialogues) }));
                if (postcardDisplay.TryGetImage(0, out Image image)) {
                    // The postcard image is sized per file.
                    image.GetComponent<RectTransform>().sizeDelta = file.size;
                }
            }
        }

        private void StartMission(CampaignInfo.File file) {
            Debug.Log($"START MISSION " + file.GetTitle(campaignInfo));
            // The game starts only in the callback run by LoadGameFromCampaign. The save slot
            // comes from GameManager.CampaignData, and the story data from the file's prefix and
            // characters.
            GameLoader.Instance.LoadGameFromCampaign(() =>
            {
                GameManager.Instance.StartNewGame(file.scenarioInfo, GameManager.CampaignData.slotNumber, EGameMode.Campaign, 
                                                    new PlayData.StoryData(file.localizationPrefix, file.characters));
            });
        }
        
        public void Exit() {
            // Saves GameManager.CampaignData, not the campaignData field, before the main menu
            // loads.
            SaveLoad.SaveCampaign(GameManager.CampaignData);
            GameLoader.Instance.LoadMainMenu();
        }
    }
}
