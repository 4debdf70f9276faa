/*
 * Drives the settings panel against engine state kept in a per-test data folder, with the game's
 * web requests sent to a local server. The helpers build a Settings component and every UI
 * reference it holds, then step the engine once so it starts. They click buttons by calling
 * OnPointerClick directly. The tests cover the sound and vibration switches, the language
 * dropdown, progress reset, the cheat actions that reload the hangar, and the legal pages.
 * Persistence is checked by resetting the engine or restarting the game on the same folder and
 * reading the state again.
 */
using System;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 7 (settings panel): the sound switch mutes the game and the choice outlives the session; the language dropdown lists
// every language and a pick becomes the game's language.
[Collection("Engine")]
public class SettingsTest : IDisposable
{
    readonly GameServerStandIn m_server = new GameServerStandIn();
    /// <summary>
    /// A field initializer, so the folder exists before the constructor body points the persistent
    /// data path at it.
    /// </summary>
    readonly string m_dataPath = CoreScene.NewDataPath("settings-test");

    public SettingsTest()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = m_dataPath;
        m_server.Start();
        WWW.ServerUrl = m_server.Url;
    }

    public void Dispose()
    {
        WWW.ServerUrl = null;
        LEGOSDKFacade.ParentalGateAnswer = null;
        m_server.Stop();
        CoreScene.Delete(m_dataPath);
    }

    /// <summary>
    /// The parent is set with worldPositionStays false, so the child keeps its own local layout.
    /// The size goes into sizeDelta.
    /// </summary>
    static RectTransform Rect(string name, float width = 100, float height = 40, Transform parent = null)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    /// <summary>
    /// The switch is given a 20 by 20 knob and two 40-high backgrounds, one for each state.
    /// </summary>
    static Switch MakeSwitch(string name)
    {
        var root = Rect(name);
        var sw = root.gameObject.AddComponent<Switch>();
        sw.knob = Rect("Knob", 20, 20, root);
        sw.selectedBackground = Rect("On", 0, 40, root);
        sw.notSelected = Rect("Off", 0, 40, root);
        return sw;
    }

    static Settings OpenSettings()
    {
        // Each serialized reference of Settings is assigned before the engine steps, so the
        // component's start-up finds them all in place.
        var settings = new GameObject("Settings", typeof(RectTransform)).AddComponent<Settings>();
        settings.soundSwitch = MakeSwitch("SoundSwitch");
        settings.vibrationSwitch = MakeSwitch("VibrationSwitch");
        settings.legoIDButton = Rect("LegoIDButton").gameObject.AddComponent<Button>();
        // Gives the login button a Text child for its label.
        Rect("Label", 100, 40, settings.legoIDButton.transform).gameObject.AddComponent<Text>();
        settings.soundText = Rect("SoundText").gameObject.AddComponent<Text>();
        settings.vibrationText = Rect("VibrationText").gameObject.AddComponent<Text>();
        settings.languageText = Rect("LanguageText").gameObject.AddComponent<Text>();
        settings.versionText = Rect("VersionText").gameObject.AddComponent<Text>();
        settings.soundButton = Rect("SoundButton");
        settings.vibrateButton = Rect("VibrateButton");
        settings.languageButton = Rect("LanguageButton");
        settings.legoIdButton = Rect("LegoIdButton");
        settings.languageDropdown = Rect("LanguageDropdown");
        settings.languageDropdownBackground = Rect("LanguageDropdownBackground");
        settings.languageDropdownContainer = Rect("LanguageDropdownContainer", 0, 0, settings.languageDropdown);
        // One step runs the component's start-up. The tests read labels and the dropdown's
        // children only after it.
        EngineHost.Step();
        return settings;
    }

    static void Click(Component target)
    {
        // A PointerEventData with no event system is enough to fire the click. A target with no
        // Button makes GetComponent return null and the call throw.
        target.GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
    }

    [Fact]
    public void TheSoundSwitchMutesTheGameAndTheNextSessionStaysMuted()
    {
        CoreScene.SignInServices();
        var settings = OpenSettings();
        // A fresh data folder starts with sound on and the listener volume at 1.
        Assert.True(settings.soundSwitch.on);
        Assert.Equal(1f, AudioListener.volume);
        var soundOnLabel = settings.soundText.text;

        Click(settings.soundSwitch);
        Assert.False(settings.soundSwitch.on);
        Assert.Equal(0f, AudioListener.volume);
        Assert.NotEqual(soundOnLabel, settings.soundText.text);

        // After the reset the volume is back to 1. The 0 seen after sign-in therefore comes from
        // the saved choice, not from state left in memory.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = m_dataPath;
        Assert.Equal(1f, AudioListener.volume);
        CoreScene.SignInServices();
        Assert.Equal(0f, AudioListener.volume);
        settings = OpenSettings();
        Assert.False(settings.soundSwitch.on);
    }

    [Fact]
    public void TheDropdownListsEveryLanguageAndAPickBecomesTheGameLanguage()
    {
        // Terms as the config's CSV download brings them.
        Assert.True(LocalizationManager.Instance.importCSVData(
            "Key;Type;Desc;English [en-US];German [de]\r\n" +
            "SETTINGS/LANGUAGE;Text;;Language;Sprache\r\n" +
            "LANGUAGES/EN;Text;;English;Englisch\r\n" +
            "LANGUAGES/DE;Text;;German;Deutsch\r\n"));
        // The header columns map language codes to the CSV's text columns. The label joins the
        // SETTINGS/LANGUAGE term with the current language's name, in capitals.
        LocalizationManager.Instance.setCurrentLanguage("en-us");
        CoreScene.SignInServices();
        var settings = OpenSettings();
        Assert.Equal("LANGUAGE : ENGLISH", settings.languageText.text);
        var container = settings.languageDropdownContainer;
        // One dropdown child for each entry in languageTranslationCodes.
        Assert.Equal(LocalizationManager.languageTranslationCodes.Count, container.childCount);

        settings.showLanguageSelect();
        // The step lets the shown dropdown update before its buttons are looked up.
        EngineHost.Step();
        LanguageSelectButton german = null;
        foreach (Transform item in container)
            if (item.GetComponent<LanguageSelectButton>().languageKey == "de") german = item.GetComponent<LanguageSelectButton>();
        Click(german);

        Assert.Equal("de", LocalizationManager.Instance.getCurrentLanguage());
        // A pick closes the dropdown and relabels the panel from the German column: SPRACHE :
        // DEUTSCH.
        Assert.False(settings.languageDropdown.gameObject.activeSelf);
        Assert.Equal("SPRACHE : DEUTSCH", settings.languageText.text);
    }

    /// <summary>A fresh game on the test's folder with its services and the objects the hangar holds.</summary>
    GameStateManager StartGame()
    {
        // Restarts on the same folder, so files saved earlier in the test stay in place.
        CoreScene.Restart(m_dataPath);
        CoreScene.SignInServices();
        GameStateManager state = CoreScene.StartGameState();
        Application.LoadLevel("Hangar");
        EngineHost.Step();
        // Made after LoadLevel. A level load removes scene objects, as the settings panel turning
        // null after the hangar reload below shows.
        new GameObject("SoundManager").AddComponent<SoundManager>();
        return state;
    }

    [Fact]
    public void TheVibrationChoiceIsKeptAndResetProgressStartsTheGameAnew()
    {
        GameStateManager state = StartGame();
        // Progress is set in each store the reset must clear: droid state, force points, parts and
        // user ships.
        state.setDroidAssebled(true);
        ForcePointsManager.Instance.addForcePoints(300);
        PartsManager.Instance.unlockAllParts();
        state.specificationsManager.addUserModelSpecification(new ModelSpecification { Core = new ModelSegmentSpecification { Model = "OB1_Core" } });
        var settings = OpenSettings();
        Assert.False(settings.vibrateButton.gameObject.activeSelf); // no vibrator on this device
        Assert.True(settings.vibrationSwitch.on);
        var vibrationOnLabel = settings.vibrationText.text;
        Click(settings.vibrationSwitch);
        // The choice lands in ConfigManager, not only on the switch.
        Assert.False(ConfigManager.instance.isVibrationOn());
        Assert.NotEqual(vibrationOnLabel, settings.vibrationText.text);

        settings.resetProgress();
        EngineHost.Step();
        // Unity's == reports destroyed objects as null, so both the game state and the panel were
        // destroyed by the reset.
        Assert.True(state == null);
        Assert.True(settings == null);
        // The reset also puts the vibration setting back on.
        Assert.True(ConfigManager.instance.isVibrationOn());
        Assert.Equal(0, ForcePointsManager.Instance.totalForcePoints());

        // A restart on the same folder checks the files as well as memory: droid, ships, parts and
        // points all start anew.
        CoreScene.Restart(m_dataPath);
        state = CoreScene.StartGameState();
        Assert.False(state.isDroidAssembled());
        Assert.Empty(state.specificationsManager.userModelSpecifications);
        Assert.True(PartsManager.Instance.isPartLocked("EscapePod_Engine_04"));
        Assert.Equal(0, ForcePointsManager.Instance.totalForcePoints());
    }

    [Fact]
    public void UnlockAllPartsAndCompleteAllMissionsReloadTheHangar()
    {
        GameStateManager state = StartGame();
        var settings = OpenSettings();
        Assert.True(PartsManager.Instance.isPartLocked("EscapePod_Engine_04"));
        // The unlock takes effect at once and then starts a hangar reload. RunUntil allows up to
        // 300 frames and returns false on timeout.
        settings.unlockAllParts();
        Assert.False(PartsManager.Instance.isPartLocked("EscapePod_Engine_04"));
        Assert.True(EngineHost.RunUntil(() => !state.IsCurrentlyLoading, 300));
        Assert.Equal("Hangar", Application.loadedLevelName);
        Assert.Equal(Scene.HANGAR, state.getParentScene());
        Assert.True(settings == null);

        new GameObject("SoundManager").AddComponent<SoundManager>();
        settings = OpenSettings();
        // The folder is new and points started at 0, so the total must equal the sum of every
        // mission's rewardForce.
        settings.completeAllMissions();
        int points = 0;
        foreach (Mission mission in MissionsManager.Instance.allMissions())
        {
            Assert.True(mission.completed && mission.unlocked && mission.givenReward);
            Assert.NotNull(mission.legoCharacter.unlockedAt);
            points += mission.rewardForce;
        }
        Assert.Equal(points, ForcePointsManager.Instance.totalForcePoints());
        Assert.True(state.hasVisitMissionBay());
        Assert.True(EngineHost.RunUntil(() => !state.IsCurrentlyLoading, 300));
        Assert.Equal("Hangar", Application.loadedLevelName);
    }

    [Fact]
    public void LegalPagesOpenInTheGameLanguageAfterTheParentalGate()
    {
        StartGame();
        // A CSV with no Type or Desc columns is still accepted.
        Assert.True(LocalizationManager.Instance.importCSVData("Key;English [en-US];German [de]\nSETTINGS/SOUND;Sound;Ton\n"));
        LocalizationManager.Instance.setCurrentLanguage("de");
        var settings = OpenSettings();
        // The answer is set in advance so each page request passes the parental gate without a
        // prompt.
        LEGOSDKFacade.ParentalGateAnswer = "1";
        settings.showPolicy();
        // Each page must open within 10 frames, named with the German locale suffix that follows
        // from the current language de.
        Assert.True(EngineHost.RunUntil(() => LEGOSDKFacade.Instance.PresentedPage == "PrivacyPolicy LEGO_deDE", 10));
        settings.showCookies();
        Assert.True(EngineHost.RunUntil(() => LEGOSDKFacade.Instance.PresentedPage == "CookiePolicy LEGO_deDE", 10));
        settings.showTerms();
        Assert.True(EngineHost.RunUntil(() => LEGOSDKFacade.Instance.PresentedPage == "TermsOfUse LEGO_deDE", 10));
    }
}
