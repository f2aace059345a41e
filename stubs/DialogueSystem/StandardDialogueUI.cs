// Stand-in for the Dialogue System's StandardDialogueUI, its controls (subtitle panels) and StandardUISubtitlePanel, which shows a line through its typewriter.
using System;
using TMPro;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardDialogueUI : MonoBehaviour
    {
        [SerializeField] private StandardUIDialogueControls controls = new StandardUIDialogueControls();

        public StandardUIDialogueControls conversationUIElements
        {
            get
            {
                // Builds a bare NPC panel with text and a typewriter when none is assigned; the
                // Dialogue System's UI uses the panels set up for it and does not create one on
                // demand.
                if (controls.defaultNPCSubtitlePanel == null) controls.defaultNPCSubtitlePanel = NewPanel();
                return controls;
            }
        }

        public StandardUIDialogueControls dialogueControls => conversationUIElements;

        private StandardUISubtitlePanel NewPanel()
        {
            GameObject go = new GameObject("NPC Subtitle Panel", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<TextMeshProTypewriterEffect>();
            return go.AddComponent<StandardUISubtitlePanel>();
        }
    }

    [Serializable]
    public class StandardUIDialogueControls
    {
        public StandardUISubtitlePanel defaultNPCSubtitlePanel;
        public StandardUISubtitlePanel defaultPCSubtitlePanel;
        private StandardUISubtitlePanel changedPanel;

        public void ChangeSubtitleLocation(StandardUISubtitlePanel panel) => changedPanel = panel;

        public void ResetSubtitleLocation() => changedPanel = null;

        internal StandardUISubtitlePanel PanelFor(Actor actor)
        {
            if (changedPanel != null) return changedPanel;
            return actor != null && actor.IsPlayer && defaultPCSubtitlePanel != null ? defaultPCSubtitlePanel : defaultNPCSubtitlePanel;
        }
    }

    public class StandardUISubtitlePanel : MonoBehaviour
    {
        public bool HasTypewriter() => GetTypewriter() != null;

        public TextMeshProTypewriterEffect GetTypewriter() => GetComponentInChildren<TextMeshProTypewriterEffect>(true);

        internal void ShowSubtitle(Subtitle subtitle)
        {
            gameObject.SetActive(true);
            TextMeshProTypewriterEffect typewriter = GetTypewriter();
            if (typewriter != null) typewriter.PlayText(subtitle.formattedText.text);
            else if (GetComponentInChildren<TMP_Text>(true) is TMP_Text text) text.text = subtitle.formattedText.text;
        }
    }
}
