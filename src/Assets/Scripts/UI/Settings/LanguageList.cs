/*
 * A ScriptableObject asset listing the supported languages, with lookups by system language, by
 * language code ignoring case, and by list position.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Languages", menuName = "Localization/Language list")]
public class LanguageList : ScriptableObject
{
    public List<SupportedLanguage> list = new List<SupportedLanguage>();

    // The system language when it is supported, else the first one.
    public string GetLanguageCode(SystemLanguage systemLanguage)
    {
        // With no match the first entry is used; an empty list gives "en".
        SupportedLanguage language = list.Find(l => l.language == systemLanguage) ?? (list.Count > 0 ? list[0] : null);
        return language != null ? language.languageCode : "en";
    }

    public int GetLanguageIndex(string code)
    {
        // Returns -1 when no entry has the code.
        return list.FindIndex(l => string.Equals(l.languageCode, code, System.StringComparison.OrdinalIgnoreCase));
    }

    public SupportedLanguage GetLanguage(int index)
    {
        return list[index];
    }
}
