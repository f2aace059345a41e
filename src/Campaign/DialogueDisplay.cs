/*
 * Shows campaign dialogue one line at a time in one of several layouts: phone call, staged scene,
 * chat log, video blog, or an in-mission overlay. The lines are the localization keys that share a
 * prefix. Either Open overload sets up the layout and calls Play on the first line. OnProceedClick
 * then moves the shared index forward, and Play parses the current key to find the speaker and
 * mood, types the text, and updates portraits, camera, chat bubbles or the overlay. In missions,
 * IngameDialogueBridge events can hold a line until a matching tutorial message arrives through
 * OnMessageSent, run pre and post actions, and pan the game camera first. Hide tears everything
 * down, with credits first when configured, and clears storyData.isOn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem.Wrappers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Campaign
{
    public class DialogueDisplay : MonoBehaviour
    {
        /// <summary>
        /// Seconds the call sound waves stay visible after the typewriter stops, so they don't
        /// flicker off between bursts of typing.
        /// </summary>
        public const float SPEAKER_ANIMATION_PROLONGATION = 0.1f;
        /// <summary>
        /// Fade duration used when the mission overlay's canvas group fades in and out.
        /// </summary>
        public const float MISSION_ANIMATION_TIME = 0.2f;

        [SerializeField] private GameObject mainPanel;
        [SerializeField] private CampaignInfo.File.FileType type;

        [SerializeField] private GameObject soundWaves;
        [SerializeField] private DialogueSpeakerUI[] uiSpeakers;

        /// <summary>
        /// Speaker UIs in use for the current file, filled in character order with no gaps. A
        /// speaker's position in this list is therefore its character index, which
        /// TryGetSpeakerIndex uses to pick camera positions.
        /// </summary>
        private List<DialogueSpeakerUI> relevantSpeakersUI = new List<DialogueSpeakerUI>();

        [SerializeField] private GameObject background;
        [SerializeField] private TextMeshProTypewriterEffect typewriterEffect;
        [SerializeField] private GameObject messagePrefab;
        [SerializeField] private Transform holder;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private Image sceneImage;
        [SerializeField] private Image[] sceneForegrounds;
        [SerializeField] private RectTransform[] characterHolders;
        public RectTransform zoomHolder;
        [SerializeField] private Image effectsImage;
        [SerializeField] private Image shadowImage;
        [SerializeField] private Material doodleMaterial;
        [SerializeField] private Sprite defaultBackground;

        [SerializeField] private RectTransform portraitHolder;
        [SerializeField] private TextMeshProUGUI[] videoStatsText;
        [SerializeField] private AudioSource subtitlesAudioSource;

        [SerializeField] private GameObject commentPrefab;
        [SerializeField] private RectTransform commentsHolder;

        [SerializeField] private GoalsChecklistUI goalsChecklistUI;
        

        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private Image illustrationImage;
        [SerializeField] private CanvasGroup canvasGroup;


        /// <summary>
        /// Position in relevantTerms of the line now on screen. Mission dialogues copy it to and
        /// from storyData.index so progress survives reopening.
        /// </summary>
        private int index;
        /// <summary>
        /// Localization keys for the current prefix, one per line. After Play strips the category
        /// name, one separator and the prefix, the rest is split on '_': part [1] is the character
        /// id and part [2] the mood. For example, a remainder of "3_ALEX_ANGRY" gives id ALEX and
        /// mood ANGRY.
        /// </summary>
        private List<string> relevantTerms = new List<string>();
        private List<ChatMessage> chatMessages = new List<ChatMessage>();
        private List<VideoCommentUI> videoComments = new List<VideoCommentUI>();

        private string localizationPrefix;
        /// <summary>
        /// Chooses the behaviour of Update, Play, Show and Hide. The mission Open always sets it to
        /// Mission.
        /// </summary>
        private CampaignInfo.File.FileType dialogueType;
        private CampaignInfo.File file;
        private List<CampaignInfo.Character> relevantCharacters;
        private IngameDialogueBridge dialogueBridge;
        private PlayData.StoryData storyData;

        /// <summary>
        /// The message passed to the Show call that made the display visible. Play compares against
        /// it to decide whether a tutorial wait should hide the display, and OnProceedClick passes
        /// it back into Play.
        /// </summary>
        private string displayingMessage = "";

        public float zoomDuration = .5f;
        public LeanTweenType zoomType = LeanTweenType.easeInOutCubic;

        public float moveDuration = 1f;
        public LeanTweenType moveType = LeanTweenType.easeInOutCubic;

        /// <summary>
        /// Countdown that Update refills while the typewriter plays and drains afterwards.
        /// </summary>
        private float speakTimer;

        /// <summary>
        /// Second display opened alongside this one for missions. It takes the lines whose bridge
        /// events carry a cutscene sprite.
        /// </summary>
        [SerializeField] public DialogueDisplay cutsceneDialogueDisplay;
        [SerializeField] private CreditsScreenUI creditsScreen;

        /// <summary>
        /// Only the file-based Open sets this. Hide invokes it with the dialogue type as its last
        /// step.
        /// </summary>
        private UnityAction<CampaignInfo.File.FileType> onCloseAction;
        
        /// <summary>
        /// Set from the bridge event in ShowIngameDialoge. It keeps its last value for later
        /// mission lines that have no event of their own.
        /// </summary>
        private bool hasInterference;
        /// <summary>
        /// Lets Show run its setup only once per showing. Hide clears it.
        /// </summary>
        private bool isShowing;

        /// <summary>
        /// Only calls animate here. For example, sound waves stay on while text types and for about
        /// 0.1 s after the typewriter stops, because speakTimer is reset to the prolongation every
        /// frame during typing.
        /// </summary>
        private void Update()
        {
            switch (dialogueType)
            {
                case CampaignInfo.File.FileType.Call:
                    if (typewriterEffect.isPlaying)
                    {
                        speakTimer = SPEAKER_ANIMATION_PROLONGATION;
                    }
                    else if (speakTimer > 0f)
                    {
                        speakTimer -= Time.deltaTime;
                    }

                    soundWaves.SetActive(typewriterEffect.isPlaying || speakTimer > 0f);
                    break;
            }
        }

        /// <summary>
        /// Mission entry point: resumes at storyData.index and shows the line only on the display
        /// that matches it.
        /// </summary>
        public void Open(PlayData.StoryData storyData, CampaignInfo.File file, List<CampaignInfo.Character> characters,
            IngameDialogueBridge dialogueBridge)
        {
            this.file = file;
            // The cutscene display runs this same method with the same data, so both displays hold
            // identical state.
            if (cutsceneDialogueDisplay != null)
            {
                cutsceneDialogueDisplay.Open(storyData, file, characters, dialogueBridge);
            }

            this.dialogueBridge = dialogueBridge;
            this.storyData = storyData;
            relevantCharacters = characters;
            dialogueType = CampaignInfo.File.FileType.Mission;
            localizationPrefix = storyData.localizationPrefix;
            index = storyData.index;
            relevantTerms = CampaignInfo.GetLocalizationKeys(localizationPrefix);

            // The two displays split the lines between them. One with an illustration image plays
            // only when the bridge event at the index has a cutscene sprite, and one without plays
            // only when it doesn't. Passing storyData.isOn as forceShow lets a dialogue that was
            // already running resume past any tutorial wait.
            if (dialogueType == CampaignInfo.File.FileType.Mission &&
                dialogueBridge?.HasEvent(index) == true &&
                dialogueBridge.GetEvent(index).cutsceneSprite != null)
            {
                if (illustrationImage != null)
                {
                    Play(index, "", storyData.isOn);
                }
            }
            else if(illustrationImage == null)
            {
                Play(index, "", storyData.isOn);
            }
        }

        /// <summary>
        /// File-based entry point used outside missions. It always starts at the first line and
        /// lays out the UI for the file type before playing it.
        /// </summary>
        public void Open(CampaignInfo.File file, List<CampaignInfo.Character> characters, CampaignInfo campaignInfo,
            UnityAction<CampaignInfo.File.FileType> onCloseAction)
        {
            this.onCloseAction = onCloseAction;
            
            relevantCharacters = characters;
            localizationPrefix = file.localizationPrefix;
            dialogueType = file.fileType;
            this.file = file;
            index = 0;

            if (titleText != null)
            {
                titleText.text = file.GetTitle(campaignInfo);
            }

            relevantTerms = CampaignInfo.GetLocalizationKeys(localizationPrefix);

            if (sceneImage != null)
            {
                sceneImage.color = file.backgroundTint;
            }

            switch (file.fileType)
            {
                case CampaignInfo.File.FileType.Call:
                    // One speaker UI per character, up to the number of UI slots. Characters
                    // beyond the slots get no UI, and unused slots are hidden.
                    relevantSpeakersUI.Clear();

                    for (int i = 0; i < uiSpeakers.Length; i++)
                    {
                        uiSpeakers[i].gameObject.SetActive(i < characters.Count);

                        if (i < characters.Count)
                        {
                            uiSpeakers[i].Init(characters[i], Color.white, "Normal", file.characterOutfit, false);
                            uiSpeakers[i].ToggleHighlight(false, false);
                            relevantSpeakersUI.Add(uiSpeakers[i]);
                        }
                    }

                    Play(index, "", false);
                    break;
                case CampaignInfo.File.FileType.Scene:
                    // Stops whatever music is playing before the scene's own track, so a scene
                    // without music plays in silence.
                    SoundPlayer.Instance.musicSource.Stop();
                    if(file.backgroundMusic != null)
                        SoundManager.Play(file.backgroundMusic);
                    sceneImage.sprite = file.background;
                    // Foreground slots beyond the file's foreground sprites are disabled rather
                    // than left showing old sprites.
                    for (int i = 0; i < sceneForegrounds.Length; i++)
                    {
                        sceneForegrounds[i].enabled = i < file.foregrounds.Length;
                        if (i < file.foregrounds.Length)
                            sceneForegrounds[i].sprite = file.foregrounds[i];
                    }

                    relevantSpeakersUI.Clear();

                    for (int i = 0; i < uiSpeakers.Length; i++)
                    {
                        // A scene speaker needs both a character and a stage position. The shorter
                        // of the two arrays limits how many speakers appear.
                        uiSpeakers[i].gameObject.SetActive(i < characters.Count && i < file.charactersPositions.Length);

                        if (i < characters.Count && i < file.charactersPositions.Length)
                        {
                            characterHolders[i].anchoredPosition = file.charactersPositions[i];
                            characterHolders[i].localScale = new Vector3(file.charactersScale,file.charactersScale,file.charactersScale);
                            uiSpeakers[i].Init(characters[i], file.characterTint, "Normal", file.characterOutfit, false);
                            relevantSpeakersUI.Add(uiSpeakers[i]);
                        }
                    }

                    Play(index, "", false);
                    break;
                case CampaignInfo.File.FileType.Chat:
                    // Sizes the pool to one message per line so Play can fill chatMessages[index]
                    // directly. All messages start hidden here.
                    HelperTools.NormalizePool(ref chatMessages, messagePrefab, holder, relevantTerms.Count);
                    for (int i = 0; i < relevantTerms.Count; i++)
                    {
                        chatMessages[i].gameObject.SetActive(false);
                    }

                    if (file.background != null) sceneImage.sprite = file.background;
                    else sceneImage.sprite = defaultBackground;

                    Play(index, "", false);
                    break;
                // Video blogs always use the first speaker slot and the first character, and show
                // a title, stats, comments and an optional portrait entrance.
                case CampaignInfo.File.FileType.VideoBlog:
                    effectsImage.gameObject.SetActive(file.displayEffect);
                    // The speaker gets this shadow image, which is only shown when the file asks
                    // for a shadow.
                    uiSpeakers[0].shadowImage = shadowImage;

                    shadowImage.gameObject.SetActive(file.displayShadow);
                    sceneImage.sprite = file.background;
                    effectsImage.sprite = file.background;
                    uiSpeakers[0].gameObject.SetActive(true);
                    uiSpeakers[0].Init(characters[0], file.characterTint, "Normal", file.characterOutfit, false);
                    
                    videoStatsText[0].text = file.GetTitle(campaignInfo);
                    // Stats start at 0 percent; the tweens below raise them.
                    UpdateVideoStats(0f);
                    videoStatsText[2].text = HelperTools.Localize("BEST_COMMENTS", ELocalizationCategory.Dialogues) + ":";
                    // Builds the comment list from keys under commentsPrefix. An empty prefix
                    // empties the pool. After stripping, part [1] is the commenter id, and either
                    // part [2] is a count, or part [2] is "nested" (any case) and part [3] is the
                    // count. Example: "2_FAN_NESTED_3" gives commenter FAN, nested, count 3, while
                    // "1_FAN_2" gives not nested, count 2.
                    void UpdateComments()
                    {
                        if (string.IsNullOrEmpty(file.commentsPrefix))
                        {
                            HelperTools.NormalizePool(ref videoComments, commentPrefab, commentsHolder, 0);
                        }
                        else
                        {
                            var commentKeys = CampaignInfo.GetLocalizationKeys(file.commentsPrefix);
                            HelperTools.NormalizePool(ref videoComments, commentPrefab, commentsHolder, commentKeys.Count);

                            for (int j = 0; j < commentKeys.Count; j++)
                            {
                                var key = commentKeys[j];
                                var commentLocalizationData = key
                                    .Remove(0, ELocalizationCategory.Dialogues.ToString().Length + 1 +
                                               file.commentsPrefix.Length)
                                    .Split('_');

                                string commenterId = commentLocalizationData[1];
                                var commenter = campaignInfo.GetCommenter(commenterId);
                                bool nestedComment = commentLocalizationData.Length > 2 &&
                                                     commentLocalizationData[2].Equals("nested",
                                                         StringComparison
                                                             .OrdinalIgnoreCase); // if nested, second element is dunder it and third is index
                                // int.Parse throws a FormatException if the count part isn't a
                                // number, and a missing count becomes 0.
                                int nestedComments = nestedComment
                                    ? commentLocalizationData.Length > 3 ? int.Parse(commentLocalizationData[3]) : 0
                                    : commentLocalizationData.Length > 2
                                        ? int.Parse(commentLocalizationData[2])
                                        : 0; // number of dunder its below
                                // Commenter ids that campaignInfo doesn't know are passed to Init
                                // as the raw id string.
                                if (commenter != null)
                                {
                                    videoComments[j].Init(commenter, key, nestedComment, nestedComments);
                                }
                                else
                                {
                                    videoComments[j].Init(commenterId, key, nestedComment, nestedComments);
                                }
                            }
                        }
                    }

                    UpdateComments();

                    SoundPlayer.Instance.musicSource.Stop();
                    if (file.backgroundMusic != null)
                        SoundManager.PlayBackgroundMusic(file.backgroundMusic);

                    // Clears tweens on this object before the stats tweens begin.
                    LeanTween.cancelAll(gameObject);
                    // Two phases: the counts rise to 95 percent in 2 s, then creep to 100 percent
                    // over 300 s after a 2 s delay. For example, 10000 views show 9500 after 2 s
                    // and reach 10000 about 302 s in.
                    LeanTween.value(0, 95f, 2f)
                        .setEase(LeanTweenType.easeOutExpo)
                        .setOnUpdate(UpdateVideoStats);

                    LeanTween.value(95f, 100f, 300f)
                        .setEase(LeanTweenType.easeOutSine)
                        .setOnUpdate(UpdateVideoStats)
                        .setDelay(2f);


                    uiSpeakers[0].ToggleHighlight(true, false);
                    
                    // The entrance starts the portrait 700 units below its resting height and
                    // springs it up over 0.7 s, with the file's appearance sound if it has one.
                    if (file.appearanceAnimation)
                    {
                        portraitHolder.anchoredPosition = new Vector3(0f, file.positionY - 700);
                        var sound = file.appearanceSound;
                        sound?.Play();
                        LeanTween.move(portraitHolder, new Vector3(0f, file.positionY), 0.7f)
                            .setEase(LeanTweenType.easeSpring);
                    }
                    else
                    {
                        portraitHolder.anchoredPosition = new Vector3(0f, file.positionY);
                    }

                    Play(index, "", false);
                    break;
                // Mission is not handled here; missions use the other Open overload.
                default:
                    Debug.LogError("Not supported type: " + file.fileType.ToString());
                    break;
            }
        }

        /// <summary>
        /// Voiceover clips are matched to lines by index. Files with no clip array, or lines past
        /// its end, play nothing. A clip still playing is stopped before the new one starts.
        /// </summary>
        private void TryPlayVoiceover(int index)
        {
            if(file == null || file.voiceovers == null || index >= file.voiceovers.Length)
                return;
            if (subtitlesAudioSource.isPlaying)
            {
                subtitlesAudioSource.Stop();
            }

            subtitlesAudioSource.clip = file.voiceovers[index];
            subtitlesAudioSource.Play();
        }

        /// <summary>
        /// percentage runs from 0 to 100. parameters[0] holds the views and parameters[1] the
        /// subscribers, both truncated to int and formatted with group separators. For example,
        /// 12345 at 50 percent gives 6172.5, which truncates to 6172 and shows as "6,172" in an
        /// English culture.
        /// </summary>
        private void UpdateVideoStats(float percentage)
        {
            videoStatsText[1].text = ((int)(file.parameters[0] * percentage / 100))
                                     .ToString("N0") + " " + HelperTools.Localize("VIEWS", ELocalizationCategory.Dialogues).ToLower()
                                     + " | " + ((int)(file.parameters[1] * percentage / 100)).ToString("N0") + " " + HelperTools.Localize("SUBSCRIBERS", ELocalizationCategory.Dialogues).ToLower();
        }

        /// <summary>
        /// Returns the first character whose id matches, ignoring case. characterOut is null when
        /// nothing matches.
        /// </summary>
        private bool TryGetCharacter(string id, out CampaignInfo.Character characterOut)
        {
            characterOut = null;
            foreach (var relevantCharacter in relevantCharacters)
            {
                if (relevantCharacter.id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    characterOut = relevantCharacter;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as TryGetCharacter, but it logs an error and returns null when the id is
        /// unknown.
        /// </summary>
        private CampaignInfo.Character GetCharacter(string id)
        {
            foreach (var relevantCharacter in relevantCharacters)
            {
                if (relevantCharacter.id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return relevantCharacter;
                }
            }

            Debug.LogError("Can't find a character " + id);
            return null;
        }

        private bool TryGetSpeakerUI(string id, out DialogueSpeakerUI speakerOut)
        {
            speakerOut = null;
            foreach (var speaker in relevantSpeakersUI)
            {
                if (speaker.IsSpeaker(id))
                {
                    speakerOut = speaker;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The out index counts entries passed before the match. On failure it equals the list
        /// length, so callers must check the return value before using it.
        /// </summary>
        private bool TryGetSpeakerIndex(string id, out int index)
        {
            index = 0;
            foreach (var speaker in relevantSpeakersUI)
            {
                if (speaker.IsSpeaker(id))
                {
                    return true; 
                }

                index++;
            }

            return false;
        }

        /// <summary>
        /// Logs an error and returns null for an unknown id. Leave, Join and Hide use ?. so an
        /// unknown actor is ignored there.
        /// </summary>
        private DialogueSpeakerUI GetSpeakerUI(string id)
        {
            foreach (var speaker in relevantSpeakersUI)
            {
                if (speaker.IsSpeaker(id))
                {
                    return speaker;
                }
            }

            Debug.LogError("Can't find a relevent speaker " + id);
            return null;
        }

        /// <summary>
        /// Leave and Hide differ only in the second flag passed to ToggleEnabled; Join uses it like
        /// Leave.
        /// </summary>
        private void LeaveConversation(string actorName)
        {
            GetSpeakerUI(actorName)?.ToggleEnabled(false, true);
        }

        private void JoinConversation(string actorName)
        {
            GetSpeakerUI(actorName)?.ToggleEnabled(true, true);
        }

        private void HideConversation(string actorName)
        {
            GetSpeakerUI(actorName)?.ToggleEnabled(false, false);
        }

        /// <summary>
        /// Runs scripted actions written as VERB_ACTOR or VERB_ACTOR_EXTRA. The whole string is
        /// uppercased first, so "emotion_alex_angry" reaches SetPortrait as actor ALEX with emotion
        /// ANGRY. Verbs not listed here are ignored.
        /// </summary>
        private void DoSpecialAction(string customAction)
        {
            customAction = customAction.ToUpper();
            var split = customAction.Split('_');
            switch (split[0])
            {
                case "HIDE":
                    HideConversation(split[1]);
                    break;
                case "LEAVE":
                    LeaveConversation(split[1]);
                    break;
                case "JOIN":
                    JoinConversation(split[1]);
                    break;
                case "EMOTION":
                    //split[1] - character id;
                    //split[2] - new emotion name
                    GetSpeakerUI(split[1]).SetPortrait(split[2], file.characterOutfit);
                    break;
                // STAND and SIT move the speaker's parent container 100 units up or down over 1 s,
                // relative to where it is now. Repeating a verb keeps moving it.
                case "STAND":
                    //split[1] - character id;
                    var speakerContToStand = GetSpeakerUI(split[1]).transform.parent;
                    LeanTween.moveLocalY(speakerContToStand.gameObject, speakerContToStand.localPosition.y + 100f, 1f);
                    break;
                case "SIT":
                    //split[1] - character id;
                    var speakerContToSit = GetSpeakerUI(split[1]).transform.parent;
                    LeanTween.moveLocalY(speakerContToSit.gameObject, speakerContToSit.localPosition.y - 100f, 1f);
                    break;
                // Moves the speaker's container 700 units down, enables the speaker and springs it
                // back to its saved spot over 0.7 s. Because the spot is saved before moving, the
                // speaker ends where it started.
                case "EMERGE":
                    var ui = GetSpeakerUI(split[1]);
                    var rt = ui.transform.parent.GetComponent<RectTransform>();
                    var oldAnchoredPos = rt.anchoredPosition;
                    rt.anchoredPosition -= new Vector2(0f, 700f);
                    
                    ui.ToggleEnabled(true, false);
                    
                    var sound = file.appearanceSound;
                    sound?.Play();
                    
                    LeanTween.move(rt, oldAnchoredPos, 0.7f).setEase(LeanTweenType.easeSpring);
                    break;
            }
        }

        /// <summary>
        /// Shows line index. message is the tutorial message that triggered the line, or empty.
        /// forceShow skips the mission tutorial gating. An index past the last line hides the
        /// display.
        /// </summary>
        private void Play(int index, string message = "", bool forceShow = false)
        {
            if (index >= relevantTerms.Count)
            {
                Debug.LogWarning("No relevant terms for prefix " + localizationPrefix);
                Hide();
                return;
            }

            var term = relevantTerms[index];

            //Handle Special stuff
            if (file is {specialEvents: not null})
            {
                string customAction = "";
                for (int i = 0; i < file.specialEvents.Length; i++)
                {
                    if (file.specialEvents[i].textIndex == index)
                    {
                        customAction = file.specialEvents[i].action;
                        if (!string.IsNullOrEmpty(customAction))
                        {
                            DoSpecialAction(customAction);
                        }
                    }
                }
            }
            
            //Handle an animated dialog
            if (!forceShow && dialogueType == CampaignInfo.File.FileType.Mission)
            {
                if (dialogueBridge?.HasEvent(index) == true)
                {
                    var bridgeEvent = dialogueBridge.GetEvent(index);
                    if (bridgeEvent.waitForTutorial &&
                        !message.Equals(bridgeEvent.waitForTutorialMessage, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            var possibleEvent = dialogueBridge.GetPossibleEvent(index, message);
                            if (possibleEvent != null)
                            {
                                // Jumping moves the stored index too, so OnProceedClick continues
                                // from the new line.
                                this.index = possibleEvent.index;
                                Play(this.index, message, forceShow);
                                return;
                            }
                        }

                        if (goalsChecklistUI == null ||
                            !goalsChecklistUI.WasMessageAlreadyPlayed(bridgeEvent.waitForTutorialMessage))
                        {
                            Debug.Log("Waiting for a tutorial message: " + bridgeEvent.waitForTutorialMessage);
                            if (displayingMessage.Equals(message))
                            {
                                Hide();
                            }

                            return;
                        }
                    }

                    if (bridgeEvent != null && illustrationImage != null)
                    {
                        illustrationImage.sprite = bridgeEvent.cutsceneSprite;
                    }

                    // The pre-action runs after gating passes and before the text appears.
                    bridgeEvent.preAction?.Invoke();
                }
            }
            
            // Has no effect if the display is already showing, so displayingMessage keeps the
            // message that first opened it.
            Show(message);

            var split = term.Remove(0, ELocalizationCategory.Dialogues.ToString().Length + 1 + localizationPrefix.Length)
                .Split('_');

            // Video blogs always take the file's first character as the speaker; other types take
            // the id from the key.
            TryGetCharacter(dialogueType == CampaignInfo.File.FileType.VideoBlog ? file.characters[0] : split[1],
                out var character);
            var includeNameFirst = dialogueType == CampaignInfo.File.FileType.Call || dialogueType == CampaignInfo.File.FileType.Scene;
            // If the speaker isn't in this file's characters, the name comes from the CHAR_NAME_
            // plus id localization key, uppercased.
            var characterName = character != null ? character.Name : HelperTools.LocalizeUpper("CHAR_NAME_" + split[1], ELocalizationCategory.Dialogues);
            // Only calls and scenes put a bold "Name:" line above the text, and the name length
            // plus one is passed with it.
            typewriterEffect?.PlayText(includeNameFirst ? "<b>" + characterName + ":</b>" + "\n" + HelperTools.Localize(term)
                    : HelperTools.Localize(term),
                includeNameFirst ? characterName.Length + 1 : 0);


            switch (dialogueType)
            {
                // Sets the speaker's mood portrait and highlights only the speaker, dimming every
                // other UI slot, including hidden ones.
                case CampaignInfo.File.FileType.Call:
                    var speakerUI = GetSpeakerUI(split[1]);
                    speakerUI.SetPortrait(split[2], file.characterOutfit);

                    foreach (var dialogueSpeakerUI in uiSpeakers)
                    {
                        if (dialogueSpeakerUI != speakerUI)
                        {
                            dialogueSpeakerUI.ToggleHighlight(false, true);
                        }
                    }

                    speakerUI.ToggleHighlight(true, true);

                    break;
                case CampaignInfo.File.FileType.VideoBlog:
                    // The portrait name is every part after the first joined back with '_'. For
                    // example, "4_SMILE_WIDE" gives "SMILE_WIDE", since the speaker is fixed by
                    // the file.
                    var portraitString = "";
                    for (int i = 1; i < split.Length; i++)
                    {
                        if (i > 1)
                        {
                            portraitString += "_";
                        }

                        portraitString += split[i];
                    }

                    uiSpeakers[0].SetPortrait(portraitString, file.characterOutfit);
                    // Integer Random.Range excludes the upper bound, so the portrait tilts by -1,
                    // 0 or 1 degrees on each line.
                    portraitHolder.rotation = Quaternion.Euler(0f, 0f, Random.Range(-1, 2));
                    TryPlayVoiceover(index);
                    break;
                case CampaignInfo.File.FileType.Scene:
                    // The first line snaps the camera to the speaker. Later lines tween it with
                    // ZoomCameraTo. A speaker with no camera position, or one not found, resets to
                    // zoom 1 at the origin.
                    if (index == 0)
                    {
                        if (TryGetSpeakerUI(split[1], out var speaker))
                        {
                            speaker.SetPortrait(split[2], file.characterOutfit);
                        }

                        if (TryGetSpeakerIndex(split[1], out var speakerIndex) &&
                            speakerIndex < file.charactersCameraPositions.Length)
                        {
                            zoomHolder.localScale = new Vector3(file.charactersCameraZoom,file.charactersCameraZoom,file.charactersCameraZoom);
                            zoomHolder.anchoredPosition = file.charactersCameraPositions[speakerIndex];
                        }
                        else
                        {
                            zoomHolder.localScale = Vector3.one;
                            zoomHolder.anchoredPosition = Vector2.zero;
                        }
                    }
                    else
                    {
                        if (TryGetSpeakerUI(split[1], out var speaker))
                        {
                            speaker.SetPortrait(split[2], file.characterOutfit);


                            if (TryGetSpeakerIndex(split[1], out var speakerIndex))
                            {
                                if (speakerIndex < file.charactersCameraPositions.Length)
                                {
                                    ZoomCameraTo(file.charactersCameraZoom, file.charactersCameraPositions[speakerIndex]);
                                }
                                else
                                {
                                    ZoomCameraTo(1f, Vector2.zero);
                                }
                            }
                            else
                            {
                                ZoomCameraTo(1f, Vector2.zero);
                            }
                        }
                        else
                        {
                            ZoomCameraTo(1f, Vector2.zero);
                        }
                    }

                    break;
                // Lines with a bridge event show through the coroutine, after a delay and possible
                // camera move. Other lines fade in right away, using the key's mood and the last
                // interference setting.
                case CampaignInfo.File.FileType.Mission:
                {
                    if (dialogueBridge?.HasEvent(index) == true)
                    {
                        var bridgeEvent = dialogueBridge.GetEvent(index);
                        StartCoroutine(ShowIngameDialoge(bridgeEvent, character, split[2]));
                    }
                    else
                    {
                        uiSpeakers[0]?.typewriterReference.Unpause();
                        LeanTween.alphaCanvas(canvasGroup, 1f, MISSION_ANIMATION_TIME);
                        uiSpeakers[0].Init(character, Color.white, split[2], file?.characterOutfit ?? "", hasInterference);
                    }

                    break;
                }
                case CampaignInfo.File.FileType.Chat:
                    // The final flag is true only for a known character who is a protagonist or
                    // the file's first listed character; unknown speakers always get false.
                    chatMessages[index].Init(characterName, HelperTools.Localize(term),
                        character?.avatar,
                        character != null && (character.isProtagonist || (file.characters.Length > 0 &&
                                                    file.characters[0].Equals(character.id,
                                                        StringComparison.OrdinalIgnoreCase))));

                    // Zero is the bottom of a vertical ScrollRect, so the newest message stays in
                    // view.
                    scrollRect.verticalNormalizedPosition = 0f;

                    break;
            }
        }

        
        /// <summary>
        /// Tweens start only when the target differs, so repeated lines by the same speaker don't
        /// restart the motion. Scale is compared by its x component only.
        /// </summary>
        private void ZoomCameraTo(float zoomAmount, Vector2 anchoredPosition)
        {
            if (zoomHolder.localScale.x != zoomAmount)
            {
                LeanTween.scale(zoomHolder, new Vector3(zoomAmount, zoomAmount), zoomDuration).setEase(zoomType);
            }

            if (zoomHolder.anchoredPosition != anchoredPosition)
            {
                LeanTween.move(zoomHolder, anchoredPosition, moveDuration).setEase(moveType);
            }
        }

        /// <summary>
        /// Pauses typing while the overlay is still invisible and waits the event's pre-dialogue
        /// delay. Then it either fades in at once, or fades in after the camera animation finishes.
        /// </summary>
        private IEnumerator ShowIngameDialoge(IngameDialogueBridge.DialogueGameEvent bridgeEvent,
            CampaignInfo.Character character,
            string mood)
        {
            uiSpeakers[0]?.typewriterReference.Pause();
            yield return new WaitForSeconds(bridgeEvent.preDialogueDelay);

            hasInterference = bridgeEvent?.displayInterference ?? false;
            if (bridgeEvent?.animateCamera == IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.None)
            {
                uiSpeakers[0]?.typewriterReference.Unpause();
                LeanTween.alphaCanvas(canvasGroup, 1f, MISSION_ANIMATION_TIME);
                uiSpeakers[0].Init(character, Color.white, mood, file?.characterOutfit ?? "", hasInterference);
            }
            else
            {
                AnimateCamera(() =>
                {
                    // After a camera move the fade waits another second, and typing resumes only
                    // when the fade starts.
                    LeanTween.alphaCanvas(canvasGroup, 1f, MISSION_ANIMATION_TIME).setDelay(1f).setOnStart(() =>
                    {
                        uiSpeakers[0]?.typewriterReference.Unpause();
                    });
                    uiSpeakers[0].Init(character, Color.white, mood, file?.characterOutfit ?? "", hasInterference);
                }, bridgeEvent.animateCamera, bridgeEvent.moveToBuilding);
            }
        }

        /// <summary>
        /// Switches input to the surface layer, then pans to the event's target. The callback runs
        /// when the pan finishes, or at once when there is no target, so the dialogue always
        /// continues.
        /// </summary>
        private void AnimateCamera(Action callback,
            IngameDialogueBridge.DialogueGameEvent.ECameraAnimation cameraAnimationType, EBuildingType moveTo = EBuildingType.Base)
        {
            GameInputHandler.Instance.ChangeLayer(ELayerType.Surface);
            switch (cameraAnimationType)
            {
                // Building targets use the first building found and a 1 s pan. Anomaly targets
                // take the first scouted one with a 3 s pan and log an error when none is scouted.
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.ToBase:
                    var buildings = GameManager.Instance.PlayData.GetBuildings(EBuildingType.Base);
                    if (buildings != null && buildings.Count > 0)
                    {
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(buildings[0].Location, callback: callback, customDuration: 1f);
                        return;
                    }
                    
                    callback?.Invoke();
                    break;
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.ToSuperquarck:
                    var foundSuperquarck = false;
                    foreach (var superquark in GameManager.Instance.PlayData.levelData.GetAnomalies(EAnomalyType.QuarkDeposit))
                    {
                        if (!GameManager.Instance.CurrentLevel.GetDiscoveryState(superquark.location).HasFlag(EDiscoveryLocationState.Scouted)) continue;
                        foundSuperquarck = true;
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(superquark.location, callback: callback, customDuration: 3f);
                        break;
                    }

                    if (!foundSuperquarck)
                    {
                        callback?.Invoke();
                        Debug.LogError("Can\'t find a visible superquark");
                    }
                    break;
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.ToAbandonedBase:
                    var foundAbandonedBase = false;
                    foreach (var abandonedBase in GameManager.Instance.PlayData.levelData.GetAnomalies(EAnomalyType.AbandonedBase))
                    {
                        if (!GameManager.Instance.CurrentLevel.GetDiscoveryState(abandonedBase.location).HasFlag(EDiscoveryLocationState.Scouted)) continue;
                        foundAbandonedBase = true;
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(abandonedBase.location, callback: callback, customDuration: 3f);
                        break;
                    }

                    if (!foundAbandonedBase)
                    {
                        callback?.Invoke();
                        Debug.LogError("Can\'t find a visible AbandonedBase");
                    }
                    break;
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.ToElevator:
                    var elevators = GameManager.Instance.PlayData.GetBuildings(EBuildingType.ElevatorBottom);
                    if (elevators != null && elevators.Count > 0)
                    {
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(elevators[0].Location, callback: callback, customDuration: 1f);
                        return;
                    }
                    
                    callback?.Invoke();
                    break;
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.ToTradeShuttle:
                    var tradePlatforms = GameManager.Instance.PlayData.GetBuildings(EBuildingType.TradePlatform);
                    // Walks backwards so RemoveAt doesn't shift entries still to be checked. Only
                    // platforms that have a trade shuttle remain.
                    for (int i = tradePlatforms.Count - 1; i >= 0; i--)
                    {
                        if (!tradePlatforms[i].HasModule(EModuleType.TradeShuttle))
                        {
                            tradePlatforms.RemoveAt(i);
                        }
                    }
                    if (tradePlatforms != null && tradePlatforms.Count > 0)
                    {
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(tradePlatforms[0].Location, callback: callback, customDuration: 1f);
                        return;
                    }
                    
                    callback?.Invoke();
                    break;
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.Custom:
                    var buildingsForMove = GameManager.Instance.PlayData.GetBuildings(moveTo);
                    if (buildingsForMove != null && buildingsForMove.Count > 0)
                    {
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(buildingsForMove[0].Location, callback: callback, customDuration: 1f);
                        return;
                    }
                    
                    callback?.Invoke();
                    break;
                // A dust storm is a target only while its event exists and is active.
                case IngameDialogueBridge.DialogueGameEvent.ECameraAnimation.DustStorm:
                    if (GameManager.Instance.PlayData.levelData.dustStormEvent?.isActive == true)
                    {
                        GameInputHandler.Instance.CameraBehavior.MoveToLocAnim(GameManager.Instance.PlayData.levelData.dustStormEvent.currentLocation, callback: callback, customDuration: 1f);
                        return;
                    }
                    
                    callback?.Invoke();
                    break;
                default:
                    callback?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Makes the display visible once per showing. Missions start at alpha 0 so the overlay can
        /// fade in later; other types appear at full alpha. It also marks the story as running.
        /// </summary>
        private void Show(string message)
        {
            if (isShowing) return;
            
            displayingMessage = message;
            isShowing = true;
            
            if(background != null)
                background.SetActive(true);
            
            if (dialogueType == CampaignInfo.File.FileType.Mission)
            {
                canvasGroup.alpha = 0f;
            }
            else if(canvasGroup != null)
                canvasGroup.alpha = 1f;
            gameObject.SetActive(true);
            if(storyData != null)
                storyData.isOn = true;
        }

        /// <summary>
        /// Reads file, so it expects one of the Open overloads to have run. With game credits
        /// enabled and a credits screen assigned, all teardown waits for the credits fade callback.
        /// Otherwise it runs at once. Both paths do the same steps.
        /// </summary>
        private void Hide()
        {
           
            if (file.showGameCredits && creditsScreen != null)
            {
                creditsScreen.ShowWithFade(() =>
                {
                    isShowing = false;
                    displayingMessage = "";

                    if (mainPanel != null)
                    {
                        mainPanel.SetActive(true);
                    }

                    if (background != null)
                        background.SetActive(false);
                    
                    // Missions fade out before deactivating; the other types deactivate at once.
                    if(dialogueType == CampaignInfo.File.FileType.Mission)
                    {
                        LeanTween.alphaCanvas(canvasGroup, 0f, MISSION_ANIMATION_TIME)
                            .setOnComplete(() => { gameObject.SetActive(false); });
                    } else
                        gameObject.SetActive(false);
                    
                    if(storyData != null)
                        storyData.isOn = false;

                    // A tutorial's goals checklist is told the dialogue is finished before the
                    // close callback runs.
                    if (GameManager.Instance != null && GameManager.Instance.IsTutorial(out GoalsChecklistUI goalsChecklistUI))
                    {
                        goalsChecklistUI.OnDialogueComplete();
                    }
                    
                    onCloseAction?.Invoke(dialogueType);
                });
            }
            else
            { 
                isShowing = false;
                   displayingMessage = "";

                if (mainPanel != null)
                {
                    mainPanel.SetActive(true);
                }

                if (background != null)
                    background.SetActive(false);
                
                if(dialogueType == CampaignInfo.File.FileType.Mission)
                {
                    LeanTween.alphaCanvas(canvasGroup, 0f, MISSION_ANIMATION_TIME)
                        .setOnComplete(() => { gameObject.SetActive(false); });
                } else
                    gameObject.SetActive(false);
                
                if(storyData != null)
                    storyData.isOn = false;

                if (GameManager.Instance != null && GameManager.Instance.IsTutorial(out GoalsChecklistUI goalsChecklistUI))
                {
                    goalsChecklistUI.OnDialogueComplete();
                }
                
                onCloseAction?.Invoke(dialogueType);
            }
        }

        public void OnExitClick()
        {
            Hide();
        }

        /// <summary>
        /// The first click during typing only finishes the text. Later clicks run the current
        /// event's post-action, advance, store progress in storyData and play the next line, hiding
        /// after the last one. Clicks are ignored while a story is switched off.
        /// </summary>
        public void OnProceedClick()
        {
            if (storyData?.isOn == false)
            {
                return;
            }


            if (typewriterEffect?.isPlaying == true)
            {
                typewriterEffect.Stop();
                return;
            }

            if (dialogueBridge?.HasEvent(index) == true)
            {
                dialogueBridge.GetEvent(index).postAction?.Invoke();
            }

            index++;

            if (index >= relevantTerms.Count)
            {
                if (storyData != null)
                {
                    storyData.isOn = false;
                    storyData.index = index;
                }

                Hide();
                return;
            }

            if (storyData != null)
            {
                storyData.isOn = true;
                storyData.index = index;
            }

            // Passing displayingMessage lets tutorial gating compare against the message that
            // opened the display.
            Play(index, displayingMessage);
        }

        /// <summary>
        /// Only mission dialogues with story data react. Both displays resync to the stored index,
        /// then the cutscene display takes the line when the event this message fits has a cutscene
        /// sprite, and this display takes it otherwise.
        /// </summary>
        internal void OnMessageSent(string postDialogueMessage)
        {
            Debug.Log($"OnMessageSent: {postDialogueMessage} = {dialogueBridge?.HasEvent(index) == true}");
            
            if(storyData == null)
                return;
            
            index = storyData.index;
            if (cutsceneDialogueDisplay != null)
                cutsceneDialogueDisplay.index = storyData.index;

            var possibleEvent = dialogueBridge?.GetPossibleEvent(index, postDialogueMessage);
            if (dialogueType == CampaignInfo.File.FileType.Mission && cutsceneDialogueDisplay != null &&
                possibleEvent != null && possibleEvent.cutsceneSprite != null)
            {
                cutsceneDialogueDisplay.Play(index, postDialogueMessage);
            }
            else
            {
                Play(index, postDialogueMessage);
            }
        }
    }
}
