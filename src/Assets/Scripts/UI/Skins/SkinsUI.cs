/*
 * Lets the player enter unlock codes, checks them against the serialized codes table, and lists
 * the accepted ones as pooled buttons that remove a code when clicked. Codes are stored in
 * PlayerPrefs under "SKIN_CODES" as one comma-joined string. Show loads and filters that string,
 * and Hide writes the in-memory list back, so changes made while the panel is open are saved only
 * by Hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinsUI : MonoBehaviour
{
    [SerializeField] private RectTransform codesHolder;
    [SerializeField] private GameObject codePrefab;
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private CodeInfo[] codes;

    /// <summary>
    /// Tells Toggle whether to call Show or Hide.
    /// </summary>
    private bool isShowing;
    
    private List<ViewPoolButtonUI> codesUI = new List<ViewPoolButtonUI>();
    /// <summary>
    /// Holds codes that matched the table, in the order they were entered or stored. TryAddCode
    /// does not check for duplicates, and Remove takes out only the first copy.
    /// </summary>
    private List<string> properCodes = new List<string>();

    public void Show()
    {
        isShowing = true;
        LoadCodes();
        gameObject.SetActive(true);
    }

    [Serializable]
    private class CodeInfo
    {
        public string code;
        public string description;
    }

    /// <summary>
    /// Does a case-insensitive linear search of the table and returns null when no entry matches.
    /// </summary>
    private CodeInfo GetCodeInfo(string code)
    {
        foreach (CodeInfo c in codes)
        {
            if (c.code.Equals(code, StringComparison.OrdinalIgnoreCase))
            {
                return c;
            }
        }

        return null;
    }
    
    private void LoadCodes()
    {
        string saveCodes = PlayerPrefs.GetString("SKIN_CODES", "");
        if (string.IsNullOrEmpty(saveCodes))
        {
            HelperTools.NormalizePool(ref codesUI, codePrefab, codesHolder, 0);
            errorText.enabled = false;
            return;
        }

        // Splits on commas and keeps only entries that match a table row, so unknown or empty
        // pieces are dropped when loading.
        string[] splittedCodes = saveCodes.Split(",", StringSplitOptions.None);
        
        properCodes.Clear();
        foreach (string s in splittedCodes)
        {
            if (GetCodeInfo(s) != null)
            {
                properCodes.Add(s);
            }
        }
        
        UpdatePanel();
    }
    
    private void SaveCodes()
    {
        // Each code is appended with a trailing comma, and the last one is then cut off. For
        // example, ["A","B"] gives "A,B", and an empty list stores "".
        string codes = "";

        foreach (string s in properCodes)
        {
            codes += s + ",";
        }

        if (codes.Length > 0)
        {
            codes = codes.Remove(codes.Length - 1);
        }
        PlayerPrefs.SetString("SKIN_CODES", codes);
    }
    
    private void UpdatePanel()
    {
        HelperTools.NormalizePool(ref codesUI, codePrefab, codesHolder, properCodes.Count);
        for (int i = 0; i < properCodes.Count; i++)
        {
            // The lookup cannot return null here because only matching codes enter properCodes.
            // The label shows the table's spelling of the code, not the player's input.
            codesUI[i].Init(new ViewPoolItemUI.Detail(i.ToString(), new string[]{GetCodeInfo(properCodes[i]).code, GetCodeInfo(properCodes[i]).description}), null, true);
            // Copies the code so each button's lambda captures its own code rather than the loop
            // variable.
            string tempCode = properCodes[i];
            codesUI[i].InitButton(() => { RemoveCode(tempCode); }, true);
        }

        errorText.enabled = false;
    }
    
    private void RemoveCode(string code)
    {
        properCodes.Remove(code);
        UpdatePanel();
    }
    
    public void TryAddCode()
    {
        // Strips spaces before the lookup. The field is cleared whether or not the code is
        // accepted.
        string code = inputField.text.Replace(" ", "");
        inputField.text = "";
        
        if (GetCodeInfo(code) != null)
        {
            properCodes.Add(code);
            UpdatePanel();
        }
        else
        {
            errorText.enabled = true;
        }

    }
    
    public void Hide()
    {
        isShowing = false;
        SaveCodes();
        gameObject.SetActive(false);
    }

    public void Toggle()
    {
        if (!isShowing)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
}
