// Stand-in for the Dialogue System's TextMeshProTypewriterEffect (and its Wrappers subclass): puts a line in its text and types it out at a speed, frame by frame.
using TMPro;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class TextMeshProTypewriterEffect : MonoBehaviour
    {
        [SerializeField] private float charactersPerSecond = 50f;
        private float typed;
        private int length;
        private bool paused;

        public bool isPlaying { get; private set; }

        public float GetSpeed() => charactersPerSecond;

        public void PlayText(string text, int fromIndex = 0)
        {
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null) target.text = text;
            length = VisibleLength(text);
            typed = fromIndex;
            paused = false;
            isPlaying = typed < length;
        }

        public void Pause() => paused = true;

        public void Unpause() => paused = false;

        public void Stop()
        {
            typed = length;
            isPlaying = false;
        }

        private void Update()
        {
            if (!isPlaying || paused) return;
            // Only the counter advances: the whole text shows at once, while the Dialogue System's
            // typewriter reveals characters as it types.
            typed += charactersPerSecond * Time.deltaTime;
            if (typed >= length) Stop();
        }

        private void OnDisable() => Stop();

        private static int VisibleLength(string text)
        {
            int count = 0;
            bool inTag = false;
            foreach (char c in text ?? "")
            {
                if (c == '<') inTag = true;
                else if (c == '>' && inTag) inTag = false;
                else if (!inTag) count++;
            }
            return count;
        }
    }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class TextMeshProTypewriterEffect : PixelCrushers.DialogueSystem.TextMeshProTypewriterEffect
    {
    }
}
