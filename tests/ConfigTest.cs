using System;
using System.IO;
using System.Text;
using Servers;
using UnityEngine;
using Xunit;

// Job 5: the remote config against the servers stand-in: the endpoints it stores, kill switch and minimum-version
// screen (a config that cannot be read keeps the stored switch), the cache time of the config, and the language sheet
// it names.
[Collection("Engine")]
public class ConfigTest : IDisposable
{
	readonly string m_serverData = CoreScene.NewDataPath("config-server");
	readonly GameServerStandIn m_server;
	readonly string m_dataPath;
	ConfigManager m_config;
	int m_loaded;

	public ConfigTest()
	{
		m_server = CoreScene.StartServer(m_serverData, "config.json", Path.Combine("files", "languages.csv"));
		m_dataPath = CoreScene.NewGame();
	}

	public void Dispose()
	{
		CoreScene.StopServer(m_server, m_serverData);
		CoreScene.Delete(m_dataPath);
	}

	void ServerSays(string killswitch, string minimumVersion)
	{
		string file = Path.Combine(m_serverData, "config.json");
		string text = File.ReadAllText(file);
		text = System.Text.RegularExpressions.Regex.Replace(text, "\"killswitch\": \"[^\"]*\"", "\"killswitch\": \"" + killswitch + "\"");
		text = System.Text.RegularExpressions.Regex.Replace(text, "\"minimumversion\": \"[^\"]*\"", "\"minimumversion\": \"" + minimumVersion + "\"");
		File.WriteAllText(file, text);
	}

	/// <summary>The first scene as the start builds it, with the config object and its kill-switch screen; counts the
	/// config loads from here on.</summary>
	GameObject StartConfig()
	{
		CoreScene.FirstScene();
		m_config = ConfigManager.instance;
		m_config.OnConfigLoaded += () => m_loaded++;
		return m_config.killswitchScreen;
	}

	void Reload()
	{
		int before = m_loaded;
		m_config.killswitchScreen.SetActive(false);
		m_config.loadConfigFileFromServer();
		CoreScene.Until(() => m_loaded > before || m_config.killswitchScreen.activeSelf);
	}

	[Fact]
	public void KillSwitchAndOutdatedVersionShowTheBlockingScreen()
	{
		ServerSays("0", "1.0.0.3");
		GameObject screen = StartConfig();
		Assert.False(screen.activeSelf);
		CoreScene.Until(() => m_loaded == 1);
		Reload(); // the version of the game, 1.0.0.24, is the least one asked
		ServerSays("0", "1.0.0.24");
		Reload();
		Assert.Equal(3, m_loaded);
		Assert.False(screen.activeSelf);

		ServerSays("1", "1.0.0.24");
		Reload();
		Assert.True(screen.activeSelf);
		Assert.Equal("Notice", m_config.killswitchTitle.text);
		Assert.Equal("This app is switched off.", m_config.killswitchText.text);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(0f, AudioListener.volume);

		ServerSays("1", "1.0.1");
		Reload();
		Assert.Equal("Please update this app.", m_config.killswitchText.text);
		Assert.Equal(3, m_loaded);

		// The next start shows the stored screen at once, before the server is asked again.
		CoreScene.Restart(m_dataPath);
		m_loaded = 0;
		screen = StartConfig();
		Assert.True(screen.activeSelf);
		Assert.Equal("Please update this app.", m_config.killswitchText.text);
	}

	[Fact]
	public void AConfigThatCannotBeReadEndsTheLoadAndANullKillSwitchClearsTheSwitch()
	{
		ServerSays("1", "1.0.0.24");
		GameObject screen = StartConfig();
		CoreScene.Until(() => screen.activeSelf);
		string file = Path.Combine(m_serverData, "config.json");
		string text = File.ReadAllText(file);
		File.WriteAllText(file, "not a config");
		Reload();
		Assert.True(screen.activeSelf); // the stored switch
		File.WriteAllText(file, text.Replace("\"killswitch\": \"1\"", "\"killswitch\": null"));
		Reload();
		Assert.Equal(1, m_loaded);
		Assert.False(screen.activeSelf);
	}

	[Fact]
	public void TheConfigStoresItsEndpointsLivesOnAndIsNotAskedAgainUntilItsMaxAgeHasPassed()
	{
		StartConfig();
		CoreScene.Until(() => m_loaded == 1);
		string url = m_server.Url;
		Assert.Equal(url + "/api/v1", m_config.getGalleryUrl());
		Assert.Equal(url + "/v3", m_config.getLikeUrl());
		Assert.Equal(url + "/api/v2", m_config.getCommentsUrl());
		Assert.Equal(url + "/services/contentpromotionapi", m_config.getVideoListUrl());
		Assert.Equal(url + "/mediaplayer/api/video.json", m_config.getVideoDetailUrl());
		Assert.Equal(url + "/account/apiconfigservice", m_config.getLegoIDEndpointConfiguration());
		Assert.Equal("builder-app", m_config.getSystem());
		Assert.Equal("builder", m_config.getLegoIDExperience());

		var copy = new GameObject("ConfigManager").AddComponent<ConfigManager>(); // a scene holding another copy
		EngineHost.Step();
		Assert.True(copy == null);
		Assert.Same(m_config, ConfigManager.instance);
		ServerSays("1", "1.0.0.0");
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(2, m_loaded);
		Assert.False(m_config.killswitchScreen.activeSelf);

		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		PlayerPrefs.SetString("KEY_UPDATE_TIMESTAMP", (now - 61).ToString());
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		CoreScene.Until(() => m_config.killswitchScreen.activeSelf);
	}

	[Fact]
	public void TheLanguageSheetIsImportedAndFetchedAgainOnlyWhenForced()
	{
		// The server's sheet (UTF-16) says otherwise than the shipped terms.
		string sheet = Path.Combine(Path.Combine(m_serverData, "files"), "languages.csv");
		File.WriteAllBytes(sheet, Encoding.Unicode.GetBytes("Key;Type;Desc;English [en];German [de]\nSETTINGS/SOUND;Text;;Sounds;Ton\n"));
		StartConfig();
		CoreScene.Until(() => LocalizationManager.Instance.Translate("SETTINGS/SOUND") == "Sounds");

		// A sheet sent as plain UTF-8 is taken when the UTF-16 reading fails.
		File.WriteAllText(sheet, "Key;Type;Desc;English [en];German [de]\nSETTINGS/SOUND;Text;;Audio;Ton\n", new UTF8Encoding(false));
		Reload();
		EngineHost.Run(30);
		Assert.Equal("Sounds", LocalizationManager.Instance.Translate("SETTINGS/SOUND"));

		m_config.loadConfigFileFromServer(true);
		CoreScene.Until(() => LocalizationManager.Instance.Translate("SETTINGS/SOUND") == "Audio");
	}

	[Fact]
	public void TheShippedLanguagesNameTheLocaleAndOutliveARestart()
	{
		StartConfig();
		Assert.Equal("en-us", LocalizationManager.Instance.getCurrentLanguageISOCode()); // the first config request's locale
		CoreScene.Until(() => m_loaded == 1);
		LocalizationManager.Instance.setCurrentLanguage("de");

		// The next start asks for the config again (its max-age has passed), not for the sheet it already has.
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		PlayerPrefs.SetString("KEY_UPDATE_TIMESTAMP", (now - 61).ToString());
		CoreScene.Restart(m_dataPath);
		m_loaded = 0;
		StartConfig();
		CoreScene.Until(() => m_loaded == 1);
		Assert.Equal(17, I2.Loc.LocalizationManager.GetAllLanguages().Count);
		Assert.Equal("de-de", LocalizationManager.Instance.getCurrentLanguageISOCode());
		Assert.Equal("Ton", LocalizationManager.Instance.Translate("SETTINGS/SOUND"));
	}
}
