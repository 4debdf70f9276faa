// Stand-in for the I2 Localization plug-in: a language source holding terms and their translations, filled by Import_CSV.
// The plug-in's enums are the project's own copy (src/I2, built into the game), so the update mode is taken as System.Enum and read by name.
using System;
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    class LanguageData
    {
        public string Name;
        public string Code;
    }

    class TermData
    {
        public string Term;
        public string TermType = "Text";
        public string Description = string.Empty;
        public List<string> Languages = new List<string>();
    }

    public class LanguageSource
    {
        internal List<LanguageData> mLanguages = new List<LanguageData>();
        internal List<TermData> mTerms = new List<TermData>();
        readonly Dictionary<string, TermData> termsByName = new Dictionary<string, TermData>();

        /// <summary>Names for languages a CSV header gives without a "[code]" part.</summary>
        static readonly Dictionary<string, string> KnownCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "en" }, { "German", "de" }, { "Spanish", "es" }, { "Dutch", "nl" },
            { "Japanese", "ja" }, { "Korean", "ko" }, { "French", "fr" }, { "Danish", "da" },
            { "Finnish", "fi" }, { "Swedish", "sv" }, { "Norwegian", "nb" }, { "Chinese", "zh-CN" },
            { "Chinese (Simplified)", "zh-CN" }, { "Czech", "cs" }, { "Hungarian", "hu" },
            { "Italian", "it" }, { "Polish", "pl" }, { "Russian", "ru" }, { "Portuguese", "pt" },
        };

        internal int GetLanguageIndex(string name)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal int GetLanguageIndexFromCode(string code)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal TermData GetTermData(string term)
        {
            TermData data;
            return term != null && termsByName.TryGetValue(term, out data) ? data : null;
        }

        /// <summary>The term's text in the named language; false when the term or language is unknown.</summary>
        internal bool TryGetTermTranslation(string term, string language, out string translation)
        {
            translation = null;
            TermData data = GetTermData(term);
            int index = GetLanguageIndex(language);
            if (data == null || index < 0) return false;
            translation = index < data.Languages.Count ? data.Languages[index] : string.Empty;
            return true;
        }

        /// <summary>
        /// Reads a spreadsheet: a header row "Key;Type;Desc;English [en];German [de]..." (Type and Desc
        /// optional, a language column named with or without "[code]"), then one row per term.
        /// Fields may be quoted ("" inside quotes is a quote; quotes may hold separators and line breaks).
        /// Returns an error text, or empty when the import worked.
        /// </summary>
        public string Import_CSV(string Category, string CSVstring, Enum UpdateMode, char Separator = ',')
        {
            if (CSVstring == null) CSVstring = string.Empty;
            string mode = UpdateMode == null ? "Replace" : UpdateMode.ToString();
            List<List<string>> rows = ReadCSV(CSVstring.TrimStart('\uFEFF'), Separator);
            if (rows.Count == 0) return "CSV file is empty";

            List<string> header = rows[0];
            int typeColumn = -1, descColumn = -1;
            var languageColumns = new List<KeyValuePair<int, LanguageData>>();
            for (int c = 1; c < header.Count; c++)
            {
                string h = header[c].Trim();
                if (h.Equals("Type", StringComparison.OrdinalIgnoreCase)) typeColumn = c;
                else if (h.Equals("Desc", StringComparison.OrdinalIgnoreCase) || h.Equals("Description", StringComparison.OrdinalIgnoreCase)) descColumn = c;
                else if (h.Length > 0) languageColumns.Add(new KeyValuePair<int, LanguageData>(c, ParseLanguage(h)));
            }
            if (languageColumns.Count == 0) return "Bad Spreadsheet Format: the header names no language";

            if (mode == "Replace")
            {
                mLanguages.Clear();
                mTerms.Clear();
                termsByName.Clear();
            }

            // Language column -> index in mLanguages, adding the languages this source does not have yet.
            var targetIndex = new int[languageColumns.Count];
            for (int i = 0; i < languageColumns.Count; i++)
            {
                LanguageData lang = languageColumns[i].Value;
                int index = GetLanguageIndex(lang.Name);
                if (index < 0)
                {
                    mLanguages.Add(lang);
                    index = mLanguages.Count - 1;
                }
                else if (string.IsNullOrEmpty(mLanguages[index].Code))
                {
                    mLanguages[index].Code = lang.Code;
                }
                targetIndex[i] = index;
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                string key = row.Count > 0 ? row[0].Trim() : string.Empty;
                if (key.Length == 0) continue;
                if (!string.IsNullOrEmpty(Category)) key = Category + "/" + key;

                TermData term = GetTermData(key);
                if (term != null && mode == "AddNewTerms") continue;
                if (term == null)
                {
                    term = new TermData { Term = key };
                    mTerms.Add(term);
                    termsByName[key] = term;
                }
                if (typeColumn >= 0 && typeColumn < row.Count && row[typeColumn].Length > 0) term.TermType = row[typeColumn].Trim();
                if (descColumn >= 0 && descColumn < row.Count) term.Description = row[descColumn];
                while (term.Languages.Count < mLanguages.Count) term.Languages.Add(string.Empty);
                for (int i = 0; i < languageColumns.Count; i++)
                {
                    int c = languageColumns[i].Key;
                    term.Languages[targetIndex[i]] = c < row.Count ? row[c] : string.Empty;
                }
            }
            return string.Empty;
        }

        static LanguageData ParseLanguage(string header)
        {
            string name = header, code = null;
            int open = header.LastIndexOf('[');
            int close = header.LastIndexOf(']');
            if (open >= 0 && close > open)
            {
                code = header.Substring(open + 1, close - open - 1).Trim();
                name = header.Substring(0, open).Trim();
            }
            if (string.IsNullOrEmpty(code) && !KnownCodes.TryGetValue(name, out code)) code = string.Empty;
            return new LanguageData { Name = name, Code = code };
        }

        static List<List<string>> ReadCSV(string text, char separator)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                    continue;
                }
                if (c == '"' && field.Length == 0) { quoted = true; any = true; }
                else if (c == separator) { row.Add(field.ToString()); field.Length = 0; any = true; }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Length = 0;
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
