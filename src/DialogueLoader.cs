/*
 * Hosts the dialogue scene: it moves the dialogue system's UI into a holder, switches music,
 * starts conversations and ends the story by loading gameplay or returning to the menu.
 * StartDialogue stores the scenario and campaign data that StartGameplay later reads, so it must
 * be called first. SpriteArray only wraps a sprite array so it can be serialized.
 */
using System;
using UnityEngine;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using UnityEngine.Events;

[Serializable]
public class SpriteArray
{
    public Sprite[] sprites;
}

public class DialogueLoader : MonoBehaviour
{
    private static DialogueLoader instance;

    public static DialogueLoader Instance
    {
        get
        {
            // Found lazily in the scene on first access and cached; returns null while no instance
            // exists.
            if (instance == null)
            {
                instance = FindObjectOfType<DialogueLoader>();
            }
            return instance;
        }
    }
    
    private ScenarioInfo scenarioInfo;
    public VoiceChatDisplay voiceChatDisplay;
    private Campaign.CampaignData campaignData;

    [SerializeField] private SoundInfo[] musicData;
    [SerializeField] private RectTransform dialogueHolder;

    private void Awake()
    {
        RectTransform rect = ((StandardDialogueUI)DialogueManager.Instance.DialogueUI).GetComponent<RectTransform>();
        rect.SetParent(dialogueHolder);
        rect.SetAsLastSibling();
        // Full-stretch anchors with a zero size delta make the dialogue UI fill the holder, and
        // being the last sibling draws it above the other children.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
    }

    public void ChangeMusic(int index)
    {
        // Out-of-range indices are clamped, so index 7 with three tracks plays the last one.
        SoundManager.Play(musicData[Mathf.Clamp(index, 0, musicData.Length - 1)], 0f, false);
    }

    public void StopMusic()
    {
        SoundPlayer.Instance.StopMusic();
    }
    
    public void StartDialogue(string conversationTitle, ScenarioInfo scenarioInfo, Campaign.CampaignData campaignData)
    {
        this.campaignData = campaignData;
        this.scenarioInfo = scenarioInfo;

        DialogueManager.Instance.StartConversation(conversationTitle);
    }

    public void StartGameplay()
    {
        if (scenarioInfo.dataForCloning.HasGameplay)
        {
            GameLoader.Instance.LoadGameFromDialogue(() =>
                GameManager.Instance.StartNewGame(scenarioInfo, "prologue", EGameMode.Campaign, null));
        }
        else
        {
            // Mission progress only moves forward: a current index of 4 with mission 2 stays 4.
            campaignData.currentMissionIndex = Mathf.Max(campaignData.currentMissionIndex, scenarioInfo.missionNumber);
            SaveLoad.SaveCampaign(campaignData);
            GameLoader.Instance.LoadMainMenu(true);
        }
    }

    public void SkipStory()
    {
        // StartGameplay runs only from the confirm button.
        UIManager.Instance.modalDialog.Show(LocalizationManager.GetTranslation("CONFIRMATION"),
            LocalizationManager.GetTranslation("SKIP_STORY"),
            LocalizationManager.GetTranslation("YES"), StartGameplay, LocalizationManager.GetTranslation("NO"));
    }
}
