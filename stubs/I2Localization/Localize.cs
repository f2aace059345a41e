// Stand-in for I2 Localization's Localize component: shows the translation of its term in the text on its GameObject, again when the language changes.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string mTerm;

        public void SetTerm(string primaryTerm)
        {
            mTerm = primaryTerm;
            OnLocalize();
        }

        private void OnEnable()
        {
            LocalizationManager.LanguageChanged += OnLocalize;
            OnLocalize();
        }

        private void OnDisable() => LocalizationManager.LanguageChanged -= OnLocalize;

        private void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            string translation = LocalizationManager.GetTranslation(mTerm);
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null) tmp.text = translation;
            else if (GetComponent<Text>() is Text text) text.text = translation;
        }
    }
}
