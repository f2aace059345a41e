// Stand-in for TMPro.TMP_InputField: the text typed, shown in its text component, with onValueChanged on change.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        // A scene gives the field its child text; without one, the child text is found, else made as a blank placeholder.
        public TMP_Text textComponent
        {
            get
            {
                if (m_TextComponent == null)
                {
                    m_TextComponent = GetComponentInChildren<TMP_Text>(true);
                }
                if (m_TextComponent == null)
                {
                    GameObject child = new GameObject("Text", typeof(RectTransform));
                    child.transform.SetParent(transform, false);
                    m_TextComponent = child.AddComponent<TextMeshProUGUI>();
                    m_TextComponent.text = m_Text;
                }
                return m_TextComponent;
            }
        }

        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value)
            {
                return;
            }
            // The text is kept as given, unlike TMP_InputField, which also applies its character
            // limit and content-type validation.
            m_Text = value;
            textComponent.text = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }
    }
}
