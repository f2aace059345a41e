/*
 * Serializable entry pairing a Unity system language with its code and native name.
 */
using System;
using UnityEngine;

[Serializable]
public class SupportedLanguage
{
    public SystemLanguage language;
    public string languageCode;
    public string languageNativeName;
}
