// Stand-in for the I2 Localization plug-in: the static manager (sources, current language, term lookup) and ScriptLocalization.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string PrefKey = "I2 Language";

        public static List<LanguageSource> Sources = new List<LanguageSource>();

        static string currentLanguage = string.Empty;
        static string currentLanguageCode = string.Empty;

        /// <summary>An engine reset is a fresh start of the game: no sources loaded, no language chosen yet.</summary>
        static LocalizationManager()
        {
            EngineHost.Resetting += () =>
            {
                Sources.Clear();
                currentLanguage = currentLanguageCode = string.Empty;
            };
        }

        /// <summary>
        /// Makes sure the game's language source exists, with the terms it ships: the plug-in's
        /// "I2Languages" resource, read here as a semicolon CSV text asset (Resources/I2Languages.csv)
        /// when there is one. More terms arrive later through Import_CSV.
        /// </summary>
        public static void UpdateSources()
        {
            if (Sources.Count > 0) return;
            var source = new LanguageSource();
            Sources.Add(source);
            var shipped = Resources.Load<TextAsset>("I2Languages");
            if (shipped != null && !string.IsNullOrEmpty(shipped.text))
            {
                string error = source.Import_CSV(string.Empty, shipped.text, null, ';');
                if (!string.IsNullOrEmpty(error)) Debug.LogError(error);
            }
        }

        /// <summary>
        /// Picks the starting language once languages are known: the one saved on the last change,
        /// else the first language of the sources.
        /// </summary>
        static void EnsureLanguage()
        {
            if (FindLanguage(currentLanguage, false) != null) return;
            UpdateSources();
            LanguageData lang = FindLanguage(PlayerPrefs.GetString(PrefKey, string.Empty), false);
            if (lang == null)
            {
                foreach (var s in Sources)
                    if (s.mLanguages.Count > 0) { lang = s.mLanguages[0]; break; }
            }
            if (lang != null)
            {
                currentLanguage = lang.Name;
                currentLanguageCode = lang.Code;
            }
        }

        /// <summary>Finds a language by name; with discardRegion "English (Canada)" also finds "English".</summary>
        static LanguageData FindLanguage(string name, bool discardRegion)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndex(name);
                if (i >= 0) return s.mLanguages[i];
            }
            if (!discardRegion) return null;
            string bare = WithoutRegion(name);
            foreach (var s in Sources)
                foreach (var l in s.mLanguages)
                    if (string.Equals(WithoutRegion(l.Name), bare, StringComparison.OrdinalIgnoreCase)) return l;
            return null;
        }

        static string WithoutRegion(string name)
        {
            int i = name.IndexOfAny(new[] { '(', '[' });
            return (i > 0 ? name.Substring(0, i) : name).Trim();
        }

        static LanguageData FindCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            UpdateSources();
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndexFromCode(code);
                if (i >= 0) return s.mLanguages[i];
            }
            return null;
        }

        static void SetLanguage(LanguageData lang)
        {
            if (lang == null) return;
            bool changed = currentLanguage != lang.Name;
            currentLanguage = lang.Name;
            currentLanguageCode = lang.Code;
            PlayerPrefs.SetString(PrefKey, lang.Name);
            if (changed) LocalizeAll(true);
        }

        /// <summary>The current language's name; setting an unknown name changes nothing.</summary>
        public static string CurrentLanguage
        {
            get { EnsureLanguage(); return currentLanguage; }
            set { UpdateSources(); SetLanguage(FindLanguage(value, true)); }
        }

        /// <summary>The current language's code as the source spells it (e.g. "en-US"); set case-insensitively, an unknown code changes nothing.</summary>
        public static string CurrentLanguageCode
        {
            get { EnsureLanguage(); return currentLanguageCode; }
            set { SetLanguage(FindCode(value)); }
        }

        public static List<string> GetAllLanguages()
        {
            UpdateSources();
            var names = new List<string>();
            foreach (var s in Sources)
                foreach (var l in s.mLanguages)
                    if (!names.Contains(l.Name)) names.Add(l.Name);
            return names;
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true)
        {
            if (Initialize) UpdateSources();
            return FindLanguage(Language, AllowDiscartingRegion) != null;
        }

        /// <summary>The term in the current language; null when no source has the term.</summary>
        internal static string GetTermTranslation(string Term)
        {
            EnsureLanguage();
            foreach (var s in Sources)
            {
                string translation;
                if (s.TryGetTermTranslation(Term, currentLanguage, out translation)) return translation;
            }
            return null;
        }

        /// <summary>Re-applies the current language to every active Localize component.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var l in Localize.Active.ToArray()) l.OnLocalize(Force);
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term, bool FixForRTL = false, int maxLineLengthForRTL = 0)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }
    }

    /// <summary>Extension helpers the plug-in ships; the project only names the type in an alias.</summary>
    public static class ObjectExtensions
    {
    }
}
