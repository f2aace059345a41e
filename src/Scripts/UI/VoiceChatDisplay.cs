/*
 * Drives character portraits for dialogue conversations, matched to dialogue actors by name. In
 * radio mode each line plays a talk emotion and shows only the speaker's portrait; otherwise,
 * after EnableVoiceChat, each line plays the emotion and lays out frames with the speaker
 * highlighted. Adding or removing a caller animates the portrait and then reapplies the layout,
 * and a player response makes the player actor the speaker.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

public class VoiceChatDisplay : MonoBehaviour
{
    [SerializeField] private DialogueActor[] dialogueActors;
    [SerializeField] private Transform[] frames;
    [SerializeField] private StandardUISubtitlePanel dialogueText;
    [SerializeField] private ExtendedButton skipButton;
    [SerializeField] private ExtendedButton menuButton;

    [SerializeField] private bool isRadioChat;
    
    
    private bool isChatEnabled;
    private string speakingActor;

    /// <summary>
    /// Linear search by actor name; returns the first match's StoryCharacterDisplay or null, which
    /// callers log or skip.
    /// </summary>
    private StoryCharacterDisplay GetActorUI(string name)
    {
        for (int i = 0; i < dialogueActors.Length; i++)
        {
            if (dialogueActors[i].GetActorName() == name)
            {
                return dialogueActors[i].GetComponent<StoryCharacterDisplay>();
            }
        }

        return null;
    }

    public void AddCaller(string name)
    {
        StoryCharacterDisplay scd = GetActorUI(name);
        if (scd==null)
        {
            Debug.LogError($"Can't find actor: {name}");
            return;
        }
        // The lambda reads speakingActor when Show invokes it, so the layout uses whoever is
        // speaking at that moment.
        scd.Show(() => SwitchSpeakingActor(speakingActor));
    }
    
    public void RemoveCaller(string name)
    {
        StoryCharacterDisplay scd = GetActorUI(name);
        if (scd==null)
        {
            Debug.LogError($"Can't find actor: {name}");
            return;
        }

        // Clearing the speaker first keeps the departing actor from being highlighted when the
        // layout is rebuilt after Hide.
        if (name==speakingActor)
        {
            speakingActor = null;
        }
        scd.Hide(() => SwitchSpeakingActor(speakingActor));
    }

    /// <summary>
    /// Activates only the portrait whose actor name matches and deactivates all others.
    /// </summary>
    private void SwitchAvatar(string name)
    {
        for (int i = 0; i < dialogueActors.Length; i++)
        {
            dialogueActors[i].GetComponent<StoryCharacterDisplay>().gameObject
                .SetActive(dialogueActors[i].GetActorName() == name);
        }
    }
    
    
    public void OnConversationLine(Subtitle subtitle)
    {
        if (subtitle==null || subtitle.dialogueEntry.ActorID==-1)
        {
            return;
        }

        string name = DialogueManager.instance.DatabaseManager.DefaultDatabase
            .GetActor(subtitle.dialogueEntry.ActorID).Name;
        
        if (isRadioChat)
        {

            var ui = GetActorUI(name);
            if (ui==null || dialogueText==null || !dialogueText.HasTypewriter())
            {
                return;
            }
            // Talk duration is text length divided by typewriter speed: 60 characters at speed 30
            // give 2.
            ui.PlaySingleEmotion(ECharacterEmotion.Talk, 
                subtitle.formattedText.text.Length/dialogueText.GetTypewriter().GetSpeed());
            SwitchAvatar(name);

            return;
        }
        
        
        // Outside radio mode, lines are ignored until EnableVoiceChat sets isChatEnabled; unknown
        // actors skip the emotion but still reach the layout.
        if (!isChatEnabled)
        {
            return;
        }
        GetActorUI(name)?.PlaySingleEmotion(ECharacterEmotion.Talk, 
                subtitle.formattedText.text.Length/dialogueText.GetTypewriter().GetSpeed());

        SwitchSpeakingActor(name);
    }

    public void PlaySingleEmotion(string actorName, ECharacterEmotion emotion, float duration)
    {
        GetActorUI(actorName)?.PlaySingleEmotion(emotion, duration);
    }
    
    public void SetEmotion(string actorName, ECharacterEmotion emotion)
    {
        GetActorUI(actorName)?.SetDefaultEmotion(emotion);
    }


    

    /// <summary>
    /// The named actor goes to frames[3], highlighted; other active portraits fill frames 0, 1, 2
    /// in array order, unhighlighted. With A, B, C active and B speaking, A lands in frame 0, C in
    /// frame 1, B in frame 3.
    /// </summary>
    private void SwitchSpeakingActor(string actorName)
    {
        speakingActor = actorName;
        int lastFrame = 0;
        for (int i = 0; i < dialogueActors.Length; i++)
        {
            if (dialogueActors[i].GetActorName() == actorName)
            {
                dialogueActors[i].GetComponent<RectTransform>().SetParent(frames[3],false);
                dialogueActors[i].GetComponent<StoryCharacterDisplay>().ToggleHighlightMode(true);
                continue;
            }
            if (dialogueActors[i].GetComponent<StoryCharacterDisplay>().IsActive)
            {
                dialogueActors[i].GetComponent<RectTransform>().SetParent(frames[lastFrame],false);
                dialogueActors[i].GetComponent<StoryCharacterDisplay>().ToggleHighlightMode(false);
                lastFrame++;
            }
        }
    }
    
    /// <summary>
    /// Responses themselves are ignored; the first actor flagged as player becomes the speaker, and
    /// nothing changes if there is none.
    /// </summary>
    public void OnResponse(Response[] responses)
    {

        Actor player = null;
        foreach (var actor in DialogueManager.instance.DatabaseManager.DefaultDatabase.actors)
        {
            if (actor.IsPlayer)
            {
                player = actor;
                break;
            }
        }

        if (player==null)
        {
            return;
        }
        SwitchSpeakingActor(player.Name);
    }

    /// <summary>
    /// Moves skip and menu buttons to the grandparent as last siblings so they draw above its other
    /// children.
    /// </summary>
    public void EnableVoiceChat()
    {
        isChatEnabled = true;
        ((StandardDialogueUI) DialogueManager.Instance.dialogueUI).dialogueControls.ChangeSubtitleLocation(dialogueText);
        skipButton.transform.SetParent(transform.parent.parent);
        skipButton.transform.SetAsLastSibling();
        skipButton.gameObject.SetActive(true);
        menuButton.gameObject.SetActive(true);
        menuButton.transform.SetParent(transform.parent.parent);
        menuButton.transform.SetAsLastSibling();
    }
    /// <summary>
    /// The buttons are hidden but stay parented where EnableVoiceChat moved them.
    /// </summary>
    public void DisableVoiceChat()
    {
        isChatEnabled = false;
        ((StandardDialogueUI) DialogueManager.Instance.dialogueUI).dialogueControls.ResetSubtitleLocation();
        skipButton.gameObject.SetActive(false);
        menuButton.gameObject.SetActive(false);
    }
}
