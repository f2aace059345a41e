/*
 * Text helpers over I2 Localization and rich-text tags, number formatting in the invariant
 * culture, and mapping of happiness values to mood names. Localize builds a category-qualified
 * term and falls back to the bare key; the other overloads uppercase the key or turn an
 * ELocalizationCategory into a category name. The happiness lookups pick the highest threshold
 * reached in one of two Config arrays and name it through a six-entry name table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using I2.Loc;
using UnityEngine;

public static partial class HelperTools
{
    #region Localization

    // A term is "Category/KEY"; a missing translation shows the key.
    public static string Localize(this string term, string category = null)
    {
        if (!string.IsNullOrEmpty(category))
        {
            term = category + "/" + term;
        }

        string translation = LocalizationManager.GetTranslation(term);
        // The fallback drops everything up to the last slash, so "UI/OK" with no translation shows
        // "OK".
        return string.IsNullOrEmpty(translation) ? term.Substring(term.LastIndexOf('/') + 1) : translation;
    }

    public static string Localize(this string key, ELocalizationCategory category)
    {
        // Underscores in the category's name become spaces, so a value named A_B gives the
        // category "A B"; None gives no category.
        return Localize(key, category == ELocalizationCategory.None ? null : category.ToString().Replace('_', ' '));
    }

    public static string LocalizeUpper(this string key)
    {
        // Uppercases before the lookup, so such terms must be stored in capitals.
        return Localize(key.ToUpper());
    }

    public static string LocalizeUpper(this string key, ELocalizationCategory category)
    {
        return Localize(key.ToUpper(), category);
    }

    #endregion

    #region Text

    public static string BoldString(string text)
    {
        return "<b>" + text + "</b>";
    }

    public static string ToRed(this string text)
    {
        return "<color=red>" + text + "</color>";
    }

    public static string ToQuestions(this string text)
    {
        StringBuilder result = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            // Keeps whitespace so the shape of the words stays visible.
            result.Append(char.IsWhiteSpace(c) ? c : '?');
        }
        return result.ToString();
    }

    public static string TruncateString(string text, int maxLength)
    {
        // The ellipsis is added after maxLength characters, so the result can be maxLength + 3
        // long.
        return text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
    }

    public static string CombineWith(this List<string> items, string separator, string color)
    {
        List<string> colored = new List<string>();
        foreach (string item in items)
        {
            colored.Add($"<color={color}>{item}</color>");
        }
        // An empty list gives an empty string.
        return string.Join(separator, colored);
    }

    public static string RandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder result = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            // The int Range excludes its maximum, so each of the 36 characters can appear.
            result.Append(chars[UnityEngine.Random.Range(0, chars.Length)]);
        }
        return result.ToString();
    }

    public static string FormatResourceString(EResourceType resourceType, int amount)
    {
        // The sprite name is the resource name in lower case.
        return $"<sprite name={resourceType.ToString().ToLower()}>{amount}";
    }

    #endregion

    #region Numbers

    public static string FormatValue(float value, int digits)
    {
        // Up to digits decimals with trailing zeros dropped and a dot in any locale: 3.10 with 2
        // digits gives "3.1", 5 gives "5".
        return value.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
    }

    // Green above greenAbove, red below redBelow; prefix and suffix (an icon) stay uncoloured.
    public static string FormatValue(float value, float greenAbove, float redBelow, bool showPlusSign = false, string prefix = "", string suffix = "")
    {
        // A value equal to a threshold stays white; green is tested first.
        string color = value > greenAbove ? "green" : value < redBelow ? "red" : "white";
        string sign = showPlusSign && value > 0 ? "+" : "";
        return $"{prefix}<color={color}>{sign}{value.ToString("0.##", CultureInfo.InvariantCulture)}</color>{suffix}";
    }

    public static int Round(float value, int multiple)
    {
        // Example: 47 with multiple 5 gives 9.4, rounded to 9, so 45; Mathf.RoundToInt rounds
        // halves to even.
        return Mathf.RoundToInt(value / multiple) * multiple;
    }

    // Keeps precision + 1 significant digits: 1234 -> 1200 for precision 1.
    public static int RoundSmart(this int value, int precision)
    {
        // Digits of the absolute value are counted, so -1234 with precision 1 gives -1200; the
        // step is at least 1, so 56 with precision 2 stays 56.
        int digits = Math.Abs(value).ToString(CultureInfo.InvariantCulture).Length;
        int step = (int)Math.Pow(10, Math.Max(0, digits - 1 - precision));
        return Mathf.RoundToInt((float)value / step) * step;
    }

    public static int FindClosestNumberIndex(List<float> list, float value)
    {
        // An empty list still returns 0; on a tie the earlier index is kept.
        int closest = 0;
        for (int i = 1; i < list.Count; i++)
        {
            if (Mathf.Abs(list[i] - value) < Mathf.Abs(list[closest] - value))
            {
                closest = i;
            }
        }
        return closest;
    }

    #endregion

    #region Happiness

    // The six moods of Config.HAPPINESS_VALUES_EXTRA; with createSpriteToken false the four steps of Config.HAPPINESS_VALUES.
    private static readonly string[] HappinessNames = { "unhappy", "sad", "neutral", "content", "happy", "joyful" };

    private static float[] HappinessSteps(bool createSpriteToken)
    {
        return createSpriteToken ? Config.HAPPINESS_VALUES_EXTRA : Config.HAPPINESS_VALUES;
    }

    public static int HappinessValueToIndex(float happiness, bool createSpriteToken = true)
    {
        float[] steps = HappinessSteps(createSpriteToken);
        int index = 0;
        // Index 0 is the floor for any value, even one below steps[0]; the last threshold reached
        // wins, so the steps must ascend.
        for (int i = 1; i < steps.Length; i++)
        {
            if (happiness >= steps[i])
            {
                index = i;
            }
        }
        return index;
    }

    public static string HappinessIndexToName(int index, bool createSpriteToken = true)
    {
        // Finds the same threshold in the extra table to get the name, so each value in
        // Config.HAPPINESS_VALUES must also appear in Config.HAPPINESS_VALUES_EXTRA.
        return HappinessNames[Array.IndexOf(Config.HAPPINESS_VALUES_EXTRA, HappinessSteps(createSpriteToken)[index])];
    }

    public static string HappinessValueToName(float happiness, bool createSpriteToken = true)
    {
        return HappinessIndexToName(HappinessValueToIndex(happiness, createSpriteToken), createSpriteToken);
    }

    #endregion
}
