/*
 * Drives the settings panel. Start loads the sound and vibration states from ConfigManager into
 * the switches and labels, builds the language dropdown from LocalizationManager's code table, and
 * links the LegoID button. Language buttons call back into resetDropdownButtons and
 * updateLanguage, which redraw every label in the new language. Close raises OnCloseSettings and
 * destroys the panel. The remaining public methods reset or unlock game progress and then reload a
 * scene.
 */
using System;
using LinqTools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using FullSerializer;

public class Settings : MonoBehaviour 
{
	public delegate void OnCloseSettingsEvent();
	public event OnCloseSettingsEvent OnCloseSettings;

	public Switch soundSwitch;
	public Switch vibrationSwitch;
	public Button legoIDButton;

	public Text soundText;
	public Text vibrationText;
	public Text languageText;

	public RectTransform soundButton;
	public RectTransform vibrateButton;
	public RectTransform languageButton;
	public RectTransform legoIdButton;

	public RectTransform languageDropdown;
	public RectTransform languageDropdownBackground;
	public RectTransform languageDropdownContainer;

	public Text versionText;

	private string soundLocalisationKey = "SETTINGS/SOUND";
	private string vibrationLocalisationKey = "SETTINGS/VIBRATION";
	private string onLocalisationKey = "SETTINGS/ON";
	private string offLocalisationKey = "SETTINGS/OFF";
	private string languageLocalisationKey = "SETTINGS/LANGUAGE";

	private void Start()
	{
		versionText.text = "1.0.0.24";

		// setSoundStatus writes the value back to ConfigManager as well as setting the label.
		setSoundStatus(ConfigManager.instance.isSoundOn());
		soundSwitch.on = ConfigManager.instance.isSoundOn();
		soundSwitch.UpdateForState(false);

		// Devices without a vibrator hide the vibration row.
		vibrateButton.gameObject.SetActive(Vibration.HasVibrator());

		vibrationSwitch.on = ConfigManager.instance.isVibrationOn();
		setVibrationStatus(ConfigManager.instance.isVibrationOn());
		vibrationSwitch.UpdateForState(false);

		// The switch callbacks are attached only after both switches have their initial states.
		soundSwitch.switchUpdate = toggleSound;
		vibrationSwitch.switchUpdate = VibrateUpdated;

        setupLanguageDropdown();

		updateLanguage();
		closeLanguageSelect();

		LegoIDLogin.instance.LegoIDButton = legoIDButton;
        
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_SETTINGS, null);
	}
  
    private void setupLanguageDropdown(){
        string currentLanguage = LocalizationManager.Instance.getCurrentLanguage();
        
        // Each item adds its height plus 20 before it is placed, so 60-high items land at y 5,
        // -75, -155, and three of them leave y at 155.
        float y = -85;

        foreach (var localizationCode in LocalizationManager.languageTranslationCodes) {
            // Key is the language code the button applies, and Value is the translation key for
            // its displayed name.
            var go = Instantiate(Resources.Load("Prefabs/LanguageDropdownItem")) as GameObject;
            go.transform.SetParent(languageDropdownContainer);

            RectTransform rect = go.GetComponent<RectTransform>();
            y += rect.sizeDelta.y + 20f;
            rect.localScale = new Vector3(1,1,1);
            rect.anchoredPosition = new Vector2(20,-y);

            Text text = go.GetComponentInChildren<Text>();
            text.text = LocalizationManager.Instance.Translate(localizationCode.Value).ToUpper();

            LanguageSelectButton languageSelectButton = go.GetComponent<LanguageSelectButton>();
            languageSelectButton.languageKey = localizationCode.Key;
            languageSelectButton.languageDisplay = localizationCode.Value;

            languageSelectButton.settings = this;


            if (localizationCode.Key.Equals(currentLanguage))
            {
                languageSelectButton.select();
            }
        }

        // The container is 150 taller than the last y, e.g. 305 for the three items above.
        languageDropdownContainer.sizeDelta = new Vector2(0, y + 150);
    }

    public void closeLanguageSelect(){
        languageDropdown.gameObject.SetActive(false);
        languageDropdownBackground.gameObject.SetActive(false);
    }

    public void resetDropdownButtons()
    {
        // Iterates the container's child transforms, so every child must carry a
        // LanguageSelectButton.
        foreach (RectTransform rect in languageDropdownContainer)
        {
            rect.GetComponent<LanguageSelectButton>().reset();
        }
    }

	public void updateLanguage(){
		string currentLanguage = LocalizationManager.Instance.getCurrentLanguage();
		string currentTranslateCode = LocalizationManager.Instance.getLanguageTranslationCode(currentLanguage);

		// Builds the label as the translated word for language, " : ", and the current language's
		// translated name, all in upper case.
		languageText.text = ((LocalizationManager.Instance.Translate(languageLocalisationKey) + " : " + LocalizationManager.Instance.Translate(currentTranslateCode))).ToUpper();

		closeLanguageSelect();

		LegoIDLogin.instance.updateStatus();

		// Rebuilding these labels puts them in the newly chosen language too.
		setSoundStatus(ConfigManager.instance.isSoundOn());
		setVibrationStatus(ConfigManager.instance.isVibrationOn());
	}

	public void showLanguageSelect()
	{
		languageDropdown.gameObject.SetActive(true);
		languageDropdownBackground.gameObject.SetActive(true);
	}

	private void VibrateUpdated(bool on)
	{
		// Vibration is saved here, because setVibrationStatus only changes the label.
		ConfigManager.instance.setVibrationStatus(on);
		setVibrationStatus(on);
	}

	private void setSoundStatus(bool on){
		string localizationString = LocalizationManager.Instance.Translate(soundLocalisationKey)+ " : ";

		if (on){
			ConfigManager.instance.setSoundStatus(true);

			localizationString += LocalizationManager.Instance.Translate(onLocalisationKey);
		} else {
			ConfigManager.instance.setSoundStatus(false);

			localizationString += LocalizationManager.Instance.Translate(offLocalisationKey);
		}

		soundText.text = localizationString.ToUpper();
	}

	private void setVibrationStatus(bool on){
		string localizationString = LocalizationManager.Instance.Translate(vibrationLocalisationKey) + " : ";

		if (on){
			localizationString += LocalizationManager.Instance.Translate(onLocalisationKey);
		} else {
			localizationString += LocalizationManager.Instance.Translate(offLocalisationKey);
		}

		vibrationText.text = localizationString.ToUpper();
	}

	public void toggleSound(bool on)
	{
		setSoundStatus(on);
	}

	public void Accept()
	{
		Close();
	}

	public void Close()
	{	
		// Subscribers hear of the close before the panel is destroyed.
		if (OnCloseSettings != null)
			OnCloseSettings();

        Destroy(gameObject);
	}
    
	public void resetProgress()
	{
		// Clears specifications, characters, missions, parts, force points and every PlayerPrefs
		// key.
		GameStateManager.instance.specificationsManager.deleteAll();
		CharactersManager.Instance.resetCharactersProgress();
		MissionsManager.Instance.resetMissionsProgress();
		PartsManager.Instance.resetPartsProgress();
		ForcePointsManager.Instance.resetForcePoints();
		PlayerPrefs.DeleteAll();

		// GameStateManager's object is destroyed before scene 0 loads, so it does not carry over
		// into the reloaded scene.
		Destroy(GameStateManager.instance.gameObject);

		Application.LoadLevel(0);
	}

	public void unlockAllParts()
	{
		PartsManager.Instance.unlockAllParts ();
		// Reloading the hangar shows the newly unlocked parts.
		GameStateManager.instance.loadScene (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}

	public void completeAllMissions()
	{
		// Every mission is marked completed, rewarded and unlocked, and its character unlocked,
		// before the hangar reloads.
		MissionsManager.Instance.allMissions().ForEach (x => {
			MissionsManager.Instance.completedMission(x, null);
			MissionsManager.Instance.giveRewardForMission(x);
			MissionsManager.Instance.unlockMission(x);
			CharactersManager.Instance.unlockCharacter(x.legoCharacter);
		});
		GameStateManager.instance.loadScene (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}

	public void showTerms()
	{
		LegoIDLogin.instance.showTerms();
	}

	public void showPolicy()
	{
		LegoIDLogin.instance.showPolicy();
	}

	public void showCookies()
	{
		LegoIDLogin.instance.showCookies();
	}
}
