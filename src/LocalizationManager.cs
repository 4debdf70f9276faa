/*
 * Wraps the static I2.Loc localization system in a lazily created singleton and maps its language
 * codes to other formats. The current language code is lowercased and used as the key into three
 * parallel tables that share the same set of keys. Each table lookup goes through TryGetValue, so
 * an unknown code gives null for the string tables and the enum's default value for the
 * legal-language table. Translation lookups fall back to a marked key, and CSV import merges into
 * the single loaded source before relocalizing everything.
 */
using System;
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class LocalizationManager
{
	const string LANG_EN_US = "en-us";
	const string LANG_DE = "de";
	const string LANG_ES = "es";
	const string LANG_NL = "nl";
	const string LANG_JA = "ja";
	const string LANG_KO = "ko";
	const string LANG_FR = "fr";
	const string LANG_DA = "da";
	const string LANG_FI = "fi";
	const string LANG_SV = "sv";
	const string LANG_NO = "nb";
	const string LANG_ZH = "zh-cn";
	const string LANG_CS = "cs";
	const string LANG_HU = "hu";
	const string LANG_IT = "it";
	const string LANG_PL = "pl";
	const string LANG_RU = "ru";

	/// <summary>
	/// Read through getLanguageTranslationCode, which returns null for a code not listed here.
	/// </summary>
	public static Dictionary<string, string> languageTranslationCodes = new Dictionary<string, string> //for Translation mgmt. platform
	{
		{ LANG_EN_US, "LANGUAGES/EN" },
		{ LANG_DE, "LANGUAGES/DE" },
		{ LANG_ES, "LANGUAGES/ES" },
		{ LANG_NL, "LANGUAGES/NL" },
		{ LANG_JA, "LANGUAGES/JA" },
		{ LANG_KO, "LANGUAGES/KO" },
		{ LANG_FR, "LANGUAGES/FR" },
		{ LANG_DA, "LANGUAGES/DA" },
		{ LANG_FI, "LANGUAGES/FI" },
		{ LANG_SV, "LANGUAGES/SV" },
		{ LANG_NO, "LANGUAGES/NO" },
		{ LANG_ZH, "LANGUAGES/ZHCN" },
		{ LANG_CS, "LANGUAGES/CS" },
		{ LANG_HU, "LANGUAGES/HU" },
		{ LANG_IT, "LANGUAGES/IT" },
		{ LANG_PL, "LANGUAGES/PO" },
		{ LANG_RU, "LANGUAGES/RU" }
	};

	/// <summary>
	/// Keys must match the lowercase form that getCurrentLanguage produces, or the lookup misses.
	/// </summary>
	static readonly Dictionary<string, LEGOSDKLegalLanguages> languageLegoCodeMapping = new Dictionary<string, LEGOSDKLegalLanguages>
	{
		{ LANG_EN_US, LEGOSDKLegalLanguages.LEGO_enUS },
		{ LANG_DE, LEGOSDKLegalLanguages.LEGO_deDE },
		{ LANG_ES, LEGOSDKLegalLanguages.LEGO_esES },
		{ LANG_NL, LEGOSDKLegalLanguages.LEGO_nlBE },
		{ LANG_JA, LEGOSDKLegalLanguages.LEGO_jaJP },
		{ LANG_KO, LEGOSDKLegalLanguages.LEGO_koKR },
		{ LANG_FR, LEGOSDKLegalLanguages.LEGO_frFR },
		{ LANG_DA, LEGOSDKLegalLanguages.LEGO_daDK },
		{ LANG_FI, LEGOSDKLegalLanguages.LEGO_fiFI },
		{ LANG_SV, LEGOSDKLegalLanguages.LEGO_svSE },
		{ LANG_NO, LEGOSDKLegalLanguages.LEGO_nbNO },
		{ LANG_ZH, LEGOSDKLegalLanguages.LEGO_zhCN },
		{ LANG_CS, LEGOSDKLegalLanguages.LEGO_csCZ },
		{ LANG_HU, LEGOSDKLegalLanguages.LEGO_huHU },
		{ LANG_IT, LEGOSDKLegalLanguages.LEGO_itIT },
		{ LANG_PL, LEGOSDKLegalLanguages.LEGO_plPL },
		{ LANG_RU, LEGOSDKLegalLanguages.LEGO_ruRU }
	};

	/// <summary>
	/// Expands a short code to a language-region code, so "de" becomes "de-de", while "en-us" and
	/// "zh-cn" already have that form and map to themselves.
	/// </summary>
	public static Dictionary<string, string> languageIsoCodes = new Dictionary<string, string>
	{
		{ LANG_EN_US, LANG_EN_US },
		{ LANG_DE, "de-de" },
		{ LANG_ES, "es-es" },
		{ LANG_NL, "nl-nl" },
		{ LANG_JA, "ja-jp" },
		{ LANG_KO, "ko-kr" },
		{ LANG_FR, "fr-fr" },
		{ LANG_DA, "da-dk" },
		{ LANG_FI, "fi-fi" },
		{ LANG_SV, "sv-se" },
		{ LANG_NO, "nb-no" },
		{ LANG_ZH, LANG_ZH },
		{ LANG_CS, "cs-cz" },
		{ LANG_HU, "hu-hu" },
		{ LANG_IT, "it-it" },
		{ LANG_PL, "pl-pl" },
		{ LANG_RU, "ru-ru" }
	};

	private static LocalizationManager instance;

	public static LocalizationManager Instance
	{
		get {
			// Created on first access; the private constructor keeps other code from making
			// further instances.
			if (instance == null) {
				instance = new LocalizationManager();
			}
			return instance;
		}
	}

	private LocalizationManager()
	{
	}

	public string getCurrentLanguage()
	{
		// Lowercasing lets a code such as "en-US" match the "en-us" keys of the tables.
		return I2.Loc.LocalizationManager.CurrentLanguageCode.ToLower();
	}

	public bool translationKeyExists(string localizationKey)
	{
		string text = ScriptLocalization.Get(localizationKey, false, 0);
		return !String.IsNullOrEmpty(text);
	}

	public void setCurrentLanguage(string language)
	{
		I2.Loc.LocalizationManager.CurrentLanguageCode = language;
	}

	public LEGOSDKLegalLanguages getLanguageLegoCode(string languageCode)
	{
		LEGOSDKLegalLanguages legalLanguages;
		// On a miss TryGetValue leaves the enum at its default value, which callers cannot tell
		// apart from a real match on that value.
		languageLegoCodeMapping.TryGetValue(languageCode, out legalLanguages);
		return legalLanguages;
	}

	public string Translate(string localizationKey)
	{
		string text = I2.Loc.ScriptLocalization.Get(localizationKey, false, 0);
		if (String.IsNullOrEmpty(text)) {
			UnityEngine.Debug.LogWarning("translation for key " + localizationKey + " not found");
			// A missing key "MENU/PLAY" comes back as "!!!MENU/PLAY", so the gap shows on screen
			// as well as in the log.
			return "!!!" + localizationKey;
		}
		return text;
	}
		
	public string getLanguageTranslationCode(string languageCode)
	{
		string translationCode;
		languageTranslationCodes.TryGetValue(languageCode, out translationCode);
		return translationCode;
	}

	public string getCurrentLanguageISOCode()
	{
		string languageCode;
		// With the current language "DE" this looks up "de" and returns "de-de".
		languageIsoCodes.TryGetValue(getCurrentLanguage(), out languageCode);
		return languageCode;
	}

	public bool importCSVData(string CSVstring)
	{
		// Refreshes the source list so that the count check below sees the sources that are
		// currently loaded.
		I2.Loc.LocalizationManager.UpdateSources();
		// When the count is not exactly one, nothing is imported and the method still returns
		// true.
		if (I2.Loc.LocalizationManager.Sources.Count == 1)
		{
			LanguageSource sc = I2.Loc.LocalizationManager.Sources[0];

			// Merges the rows into the existing terms, with ';' as the column separator.
			string error = sc.Import_CSV(string.Empty, CSVstring, eSpreadsheetUpdateMode.Merge, ';');

			if (!string.IsNullOrEmpty(error))
			{
				UnityEngine.Debug.Log(error);
				return false;
			}

			// Runs only after an import with no error, so the text on screen picks up the merged
			// terms.
			I2.Loc.LocalizationManager.LocalizeAll(true);
		}
		return true;
	}
}
