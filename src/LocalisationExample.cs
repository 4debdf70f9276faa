/*
 * Logs a translated term and every available language at start, and offers public handlers that
 * insert a score into the current translation or switch language.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class LocalisationExample : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		Debug.Log(ScriptLocalization.Get("INTRO/INTRO1"));

		List<string> langs = I2.Loc.LocalizationManager.GetAllLanguages ();
		foreach (string l in langs) {
						print (l);
				}
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}

	public void translateCallback()
	{
		Debug.Log ("translate callback");
	
		int val = 34;
		// Replaces every {PLAYER_SCORE} placeholder, so "Score: {PLAYER_SCORE}" becomes "Score:
		// 34".
		Localize.MainTranslation = Localize.MainTranslation.Replace ("{PLAYER_SCORE}", val.ToString ());
	}

	public void clickSetEN()
	{
		setLanguage ("English");
	}

	public void clickSetSV()
	{
		setLanguage ("Swedish");
	}

	private void setLanguage(string lang)
	{
		print ("set lang " + lang + " " + I2.Loc.LocalizationManager.HasLanguage(lang, true, true));
				// An unknown language name leaves CurrentLanguage unchanged.
				if (I2.Loc.LocalizationManager.HasLanguage (lang, true, true))
				{
						I2.Loc.LocalizationManager.CurrentLanguage = lang;
				}

	}
}
