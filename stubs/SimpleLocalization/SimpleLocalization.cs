// Stand-in for Simple Localization: LocalizationManager (reads the CSV sheets under Resources/Localization, holds the
// current language, localizes keys), Sheet (a spreadsheet tab named in LocalizationSync) and LocalizedTextMeshPro.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Assets.SimpleLocalization
{
    public static class LocalizationManager
    {
        const string DefaultLanguage = "English";
        static readonly Dictionary<string, Dictionary<string, string>> sheets = new Dictionary<string, Dictionary<string, string>>();
        static readonly HashSet<string> reported = new HashSet<string>();
        static bool read;
        static string language = DefaultLanguage;

        /// <summary>Raised each time Language is set.</summary>
        public static event Action LocalizationChanged;

        static LocalizationManager()
        {
            // A new start: the scene's components are gone without OnDestroy, so their handlers go too.
            Engine.OnReset += () => { LocalizationChanged = null; language = DefaultLanguage; reported.Clear(); };
        }

        public static string Language
        {
            get => language;
            set { language = value; LocalizationChanged?.Invoke(); }
        }

        /// <summary>Reads every CSV sheet under Resources/path: a header "Key,language,...", then a row per key.
        /// Reading again starts from empty.</summary>
        public static void Read(string path = "Localization")
        {
            sheets.Clear();
            read = true;
            foreach (var asset in Resources.LoadAll<TextAsset>(path))
            {
                var rows = ParseCsv(asset.text);
                if (rows.Count == 0) continue;
                var header = rows[0];
                for (int c = 1; c < header.Count; c++)
                    if (!sheets.ContainsKey(header[c].Trim())) sheets[header[c].Trim()] = new Dictionary<string, string>();
                for (int r = 1; r < rows.Count; r++)
                {
                    var row = rows[r];
                    if (row.Count == 0 || row[0].Trim() == "") continue;
                    string key = row[0].Trim();
                    for (int c = 1; c < header.Count; c++)
                        sheets[header[c].Trim()][key] = c < row.Count ? row[c] : "";
                }
            }
        }

        /// <summary>The current language's text for the key; English where the language is not in the sheet (as before
        /// any language is chosen); the key itself where the sheet lacks the key.</summary>
        public static string Localize(string localizationKey)
        {
            if (!read) Read();
            string key = localizationKey?.Trim() ?? "";
            if ((sheets.TryGetValue(language ?? "", out var texts) || sheets.TryGetValue(DefaultLanguage, out texts)) && texts.TryGetValue(key, out var text))
                return text;
            if (reported.Add(key)) Debug.LogWarning("Localization key not found: " + key);
            return localizationKey;
        }

        static List<List<string>> ParseCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char ch = csv[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { cell.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else cell.Append(ch);
                }
                else if (ch == '"') { quoted = true; any = true; }
                else if (ch == ',') { row.Add(cell.ToString()); cell.Clear(); any = true; }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                    if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
                    row = new List<string>(); cell.Clear(); any = false;
                }
                else { cell.Append(ch); any = true; }
            }
            if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
            return rows;
        }
    }

    /// <summary>A tab of the online spreadsheet that LocalizationSync would download (not used at run time).</summary>
    [Serializable]
    public class Sheet { }

    /// <summary>Shows the text of LocalizationKey on the TextMeshProUGUI of its object, again at each language change.</summary>
    public class LocalizedTextMeshPro : MonoBehaviour
    {
        public string LocalizationKey;

        public void Start()
        {
            LocalizeIt();
            LocalizationManager.LocalizationChanged += LocalizeIt;
        }

        public void OnDestroy()
        {
            LocalizationManager.LocalizationChanged -= LocalizeIt;
        }

        public void LocalizeIt()
        {
            var text = GetComponent<TextMeshProUGUI>();
            if (text != null) text.text = LocalizationManager.Localize(LocalizationKey);
        }
    }
}
