// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: the text as written (rich-text tags kept) and its style.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;

        public string text { get => m_text; set => m_text = value; }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>
        /// Rebuilt on each read with link ids only; TMP_Text holds full layout data from its last
        /// mesh update.
        /// </summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo(text);

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public enum FontStyles
    {
        Normal = 0,
        Underline = 4,
    }
}
