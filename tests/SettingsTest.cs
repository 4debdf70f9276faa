using System;
using System.IO;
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
    readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "settings-test-" + Guid.NewGuid().ToString("N"));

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
        m_server.Stop();
        EngineHost.Reset();
        if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
    }

    static RectTransform Rect(string name, float width = 100, float height = 40, Transform parent = null)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    static Switch MakeSwitch(string name)
    {
        var root = Rect(name);
        var sw = root.gameObject.AddComponent<Switch>();
        sw.knob = Rect("Knob", 20, 20, root);
        sw.selectedBackground = Rect("On", 0, 40, root);
        sw.notSelected = Rect("Off", 0, 40, root);
        return sw;
    }

    // The scene's services: sign-in (its label and button) and the config manager.
    static void StartServices()
    {
        var go = new GameObject("LegoIDLogin");
        go.SetActive(false);
        var debugLog = new GameObject("DebugLog").AddComponent<Text>();
        go.AddComponent<LEGOIDCallback>().debugLog = debugLog;
        var login = go.AddComponent<LegoIDLogin>();
        login.debugLog = debugLog;
        login.loginPopup = new GameObject("LoginPopup");
        login.loginPopupBackground = new GameObject("LoginPopupBackground");
        go.SetActive(true);
        new GameObject("ConfigManager").AddComponent<ConfigManager>();
    }

    static Settings OpenSettings()
    {
        var settings = new GameObject("Settings", typeof(RectTransform)).AddComponent<Settings>();
        settings.soundSwitch = MakeSwitch("SoundSwitch");
        settings.vibrationSwitch = MakeSwitch("VibrationSwitch");
        settings.legoIDButton = Rect("LegoIDButton").gameObject.AddComponent<Button>();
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
        EngineHost.Step();
        return settings;
    }

    static void Click(Component target)
    {
        target.GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
    }

    [Fact]
    public void TheSoundSwitchMutesTheGameAndTheNextSessionStaysMuted()
    {
        StartServices();
        var settings = OpenSettings();
        Assert.True(settings.soundSwitch.on);
        Assert.Equal(1f, AudioListener.volume);
        var soundOnLabel = settings.soundText.text;

        Click(settings.soundSwitch);
        Assert.False(settings.soundSwitch.on);
        Assert.Equal(0f, AudioListener.volume);
        Assert.NotEqual(soundOnLabel, settings.soundText.text);

        EngineHost.Reset();
        EngineHost.PersistentDataPath = m_dataPath;
        Assert.Equal(1f, AudioListener.volume);
        StartServices();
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
        LocalizationManager.Instance.setCurrentLanguage("en-us");
        StartServices();
        var settings = OpenSettings();
        Assert.Equal("LANGUAGE : ENGLISH", settings.languageText.text);
        var container = settings.languageDropdownContainer;
        Assert.Equal(LocalizationManager.languageTranslationCodes.Count, container.childCount);

        settings.showLanguageSelect();
        EngineHost.Step();
        LanguageSelectButton german = null;
        foreach (Transform item in container)
            if (item.GetComponent<LanguageSelectButton>().languageKey == "de") german = item.GetComponent<LanguageSelectButton>();
        Click(german);

        Assert.Equal("de", LocalizationManager.Instance.getCurrentLanguage());
        Assert.False(settings.languageDropdown.gameObject.activeSelf);
        Assert.Equal("SPRACHE : DEUTSCH", settings.languageText.text);
    }
}
