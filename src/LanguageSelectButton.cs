/*
 * Represents one language entry in the settings dropdown. Settings fills its NonSerialized fields
 * after instantiating it. A click switches the language, clears every entry's highlight, refreshes
 * the settings labels, reloads the config from the server and then highlights this entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectButton : MonoBehaviour
{
	[System.NonSerialized]
	public string languageKey;
	[System.NonSerialized]
	public string languageDisplay;

	[System.NonSerialized]
	public Settings settings;

	public Sprite normalSprite;
	public Sprite selectedSprite;

	public Text text;

	private Button btn;

	public void Awake()
	{
		btn = GetComponent<Button>();
	}

	public void Start()
	{
		
		btn.onClick.AddListener(() =>
		{
			LocalizationManager.Instance.setCurrentLanguage(languageKey);
			// Clearing all highlights before select() leaves only this entry marked.
			settings.resetDropdownButtons();
			settings.updateLanguage();

			ConfigManager.instance.loadConfigFileFromServer(true);

			select();
		});	
	}

	public void select()
	{
		// select and reset do nothing while no Button has been cached.
		if(btn){
			btn.image.overrideSprite = selectedSprite;
		}
	}

	public void reset()
	{
		if(btn){
			btn.image.overrideSprite = normalSprite;
		}
	}
}
