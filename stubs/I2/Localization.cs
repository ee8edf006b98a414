// Stand-in for I2 Localization: terms from Resources/I2Languages.csv (Key,English,Polish,Ukrainian,Russian) beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string term) => LocalizationManager.Get(term);
    }

    public static class LocalizationManager
    {
        const string PrefsKey = "I2 Language";
        static List<string> languages;
        static Dictionary<string, string[]> terms;

        public static string CurrentLanguage
        {
            get => PlayerPrefs.GetString(PrefsKey, "English");
            set { Load(); if (languages.Contains(value)) PlayerPrefs.SetString(PrefsKey, value); }
        }

        internal static string Get(string term)
        {
            Load();
            if (term == null || !terms.TryGetValue(term, out var row)) return term;
            int i = languages.IndexOf(CurrentLanguage);
            if (i >= 0 && i < row.Length && row[i] != "") return row[i];
            return row.Length > 0 && row[0] != "" ? row[0] : term;
        }

        static void Load()
        {
            if (terms != null) return;
            terms = new Dictionary<string, string[]>();
            languages = new List<string> { "English" };
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.csv");
            if (!File.Exists(path)) return;
            var rows = ParseCsv(File.ReadAllText(path));
            if (rows.Count == 0) return;
            languages = rows[0].GetRange(1, rows[0].Count - 1);
            for (int r = 1; r < rows.Count; r++)
                if (rows[r].Count > 1 && rows[r][0] != "") terms[rows[r][0]] = rows[r].GetRange(1, rows[r].Count - 1).ToArray();
        }

        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(cell.ToString()); cell.Clear(); rows.Add(row); row = new List<string>();
                }
                else cell.Append(c);
            }
            if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
