// Stand-in for I2 Localization's LocalizationManager: terms read from a JSON terms file shipped in src/Data, looked up in the current language.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public const string FileName = "I2Languages.json";

        private static TermsFile data;
        private static string loadedPath;
        private static readonly Dictionary<string, List<string>> byTerm = new Dictionary<string, List<string>>();
        private static int current;

        internal static event Action LanguageChanged;

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return current < data.codes.Count ? data.codes[current] : "";
            }
            set
            {
                Load();
                int index = data.codes.FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    Debug.LogWarning("I2 Localization: no language with code '" + value + "' in " + FileName);
                    return;
                }
                if (index == current) return;
                current = index;
                LanguageChanged?.Invoke();
            }
        }

        // Missing terms give "" (callers format and lower-case the result directly); a term without a value in the current language falls back to the first language.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            // FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored in this stub, while
            // I2 uses them to reshape right-to-left text. A missing term gives "" here, where I2
            // gives null.
            Load();
            if (Term == null || !byTerm.TryGetValue(Term, out List<string> values)) return "";
            if (current < values.Count && !string.IsNullOrEmpty(values[current])) return values[current];
            return values.Count > 0 && values[0] != null ? values[0] : "";
        }

        public static List<string> GetTermsList(string Category = null)
        {
            Load();
            List<string> list = new List<string>();
            foreach (TermData t in data.terms)
            {
                int slash = t.term.LastIndexOf('/');
                string category = slash < 0 ? "" : t.term.Substring(0, slash);
                if (string.IsNullOrEmpty(Category) || category == Category) list.Add(t.term);
            }
            return list;
        }

        private static void Load()
        {
            string path = Path.Combine(Engine.DataPath, FileName);
            if (data != null && path == loadedPath) return;
            loadedPath = path;
            data = new TermsFile();
            if (File.Exists(path)) data = JsonConvert.DeserializeObject<TermsFile>(File.ReadAllText(path)) ?? new TermsFile();
            else Debug.LogError("I2 Localization: terms file " + FileName + " not found");
            byTerm.Clear();
            foreach (TermData t in data.terms) byTerm[t.term] = t.values;
            current = 0;
        }


        private class TermsFile
        {
            public List<string> languages = new List<string>();
            public List<string> codes = new List<string>();
            public List<TermData> terms = new List<TermData>();
        }

        private class TermData
        {
            public string term;
            public List<string> values = new List<string>();
        }
    }
}
