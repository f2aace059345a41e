// Stand-in for the Dialogue System's DialogueManager and DialogueSystemController: runs a conversation of the database line by line in the dialogue UI, with the lines' SendMessage sequences.
using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        internal static DialogueSystemController controller;
        private static int lastSearch = -1;

        public static DialogueSystemController instance
        {
            get
            {
                if (controller == null && lastSearch != Time.frameCount)
                {
                    lastSearch = Time.frameCount;
                    controller = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                }
                return controller;
            }
        }

        public static DialogueSystemController Instance => instance;
    }

    public class DialogueSystemController : MonoBehaviour
    {
        [SerializeField] private StandardDialogueUI standardDialogueUI;
        [SerializeField] private float subtitleHoldSeconds = 1f;
        private Coroutine running;

        public DatabaseManager DatabaseManager { get; } = new DatabaseManager();

        public StandardDialogueUI dialogueUI
        {
            get
            {
                if (standardDialogueUI == null) standardDialogueUI = GetComponentInChildren<StandardDialogueUI>(true);
                if (standardDialogueUI == null)
                {
                    GameObject go = new GameObject("Dialogue UI", typeof(RectTransform));
                    go.SetActive(false);
                    go.transform.SetParent(transform, false);
                    standardDialogueUI = go.AddComponent<StandardDialogueUI>();
                }
                return standardDialogueUI;
            }
        }

        public StandardDialogueUI DialogueUI => dialogueUI;

        private void Awake() => DialogueManager.controller = this;

        public void StartConversation(string title)
        {
            Conversation conversation = DatabaseManager.DefaultDatabase.GetConversation(title);
            if (conversation == null)
            {
                Debug.LogWarning("Dialogue System: no conversation titled '" + title + "'");
                return;
            }
            if (running != null) StopCoroutine(running);
            running = StartCoroutine(Run(conversation));
        }

        private IEnumerator Run(Conversation conversation)
        {
            StandardDialogueUI ui = dialogueUI;
            ui.gameObject.SetActive(true);
            // Entries play in list order, each once, without following links or offering
            // responses; the Dialogue System walks a conversation along its entries' links and can
            // branch on player responses.
            foreach (DialogueEntry entry in conversation.entries)
            {
                RunSequence(entry.sequence);
                if (string.IsNullOrEmpty(entry.text)) continue;
                Subtitle subtitle = new Subtitle(entry);
                StandardUISubtitlePanel panel = ui.conversationUIElements.PanelFor(DatabaseManager.DefaultDatabase.GetActor(entry.ActorID));
                panel.ShowSubtitle(subtitle);
                Broadcast("OnConversationLine", subtitle);
                TextMeshProTypewriterEffect typewriter = panel.GetTypewriter();
                while (typewriter != null && typewriter.isPlaying) yield return null;
                // Each line stays up for a fixed hold after typing and then advances by itself,
                // whereas the Dialogue System times lines through its subtitle settings or a
                // continue button.
                yield return new WaitForSeconds(subtitleHoldSeconds);
            }
            running = null;
            ui.gameObject.SetActive(false);
        }

        // The sequencer's SendMessage(methodName, arg, subject) commands, separated by ';': the method of the object named subject, with arg when it takes one.
        private static void RunSequence(string sequence)
        {
            foreach (string command in (sequence ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                Match m = Regex.Match(command, @"^SendMessage\(\s*(\w+)\s*(?:,\s*([^,)]*?)\s*(?:,\s*([^,)]*?)\s*)?)?\)$");
                if (!m.Success)
                {
                    // Only SendMessage commands run here; every other command is logged and
                    // skipped, though the Dialogue System's sequencer supports many more commands.
                    Debug.LogWarning("Dialogue System: unsupported sequencer command " + command);
                    continue;
                }
                foreach (MonoBehaviour mb in FindObjectsOfType<MonoBehaviour>())
                {
                    MethodInfo method = mb.gameObject.name == m.Groups[3].Value ? mb.GetType().GetMethod(m.Groups[1].Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                    if (method == null) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    method.Invoke(mb, parameters.Length == 0 ? null : new[] { Convert.ChangeType(m.Groups[2].Value, parameters[0].ParameterType) });
                }
            }
        }

        // As the Dialogue System's messages: every active component with a handler of that name gets the line.
        private static void Broadcast(string message, object argument)
        {
            foreach (MonoBehaviour mb in FindObjectsOfType<MonoBehaviour>())
            {
                MethodInfo m = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { argument.GetType() }, null);
                if (m == null || !mb.isActiveAndEnabled) continue;
                try
                {
                    m.Invoke(mb, new[] { argument });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }
}
