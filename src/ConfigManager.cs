/*
 * Fetches a remote JSON app configuration, stores its values in PlayerPrefs, and blocks the app
 * with a full-screen dialog when the minimum version or kill switch requires it. Awake keeps one
 * surviving instance, restores the sound setting and calls loadConfigFile. That call skips the
 * network when offline or when the stored copy is still inside its cache lifetime, and
 * OnApplicationPause repeats the check on resume. The coroutine downloads the config, reads the
 * cache lifetime from the response headers, and hands each JSON section to a Parse method that
 * writes PlayerPrefs keys; it then calls configLoadComplete whether or not parsing worked.
 * configLoadComplete reads only PlayerPrefs, so values from an earlier session apply when nothing
 * was downloaded, and the public getters fall back to built-in defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using FullSerializer;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// handles loading the app config file from the server
/// </summary>
public class ConfigManager : MonoBehaviour {

	public const bool LIVE								= true;
	public const bool ALLOW_OPEN_WITHOUT_CONNECTION		= true;
	public const string FILTER_KEY 						= "Starwars Force Builder";
	
	/// <summary>
	/// getConfigUrl fills the {LOCALE}, {PLATFORM} and {VERSION} placeholders before each download.
	/// </summary>
	private const string CONFIG_URL 					= "https://www.company.example/{LOCALE}/applicationconfiguration/api/config/starwars/ForceBuilderApp/{PLATFORM}/{VERSION}?format=json";
	/// <summary>
	/// getLegoIDEndpointConfiguration fills {LOCALE} only when building the default it returns.
	/// </summary>
	private const string INITIAL_LEGO_ENDPOINT			= "https://account2.company.example/r/account2/{LOCALE}/services/account/apiconfigservice.ashx?version=2";

	/// <summary>
	/// PlayerPrefs keys under which parsed values persist between launches; the Parse methods map
	/// the server's JSON names onto them.
	/// </summary>
	private const string KEY_EXPERIENCE					= "KEY_EXPERIENCE";
	private const string KEY_KILLSWITCH					= "KEY_KILLSWITCH";
	private const string KEY_MIN_VERSION				= "KEY_MIN_VERSION";

	private const string KEY_KILLSWITCH_TITLE			= "KEY_KILLSWITCH_TITLE";
	private const string KEY_KILLSWITCH_MSG				= "KEY_KILLSWITCH_MSG";
	private const string KEY_MIN_VERSION_FAILED_TITLE	= "KEY_MIN_VERSION_FAILED_TITLE";
	private const string KEY_MIN_VERSION_FAILED_MSG		= "KEY_MIN_VERSION_FAILED_MSG";

	private const string KEY_ENDPOINT_CONFIGURATION 	= "KEY_ENDPOINT_CONFIGURATION";
	private const string KEY_ENDPOINT_VIDEO_LIST 		= "KEY_ENDPOINT_VIDEO_LIST";
	private const string KEY_ENDPOINT_VIDEO_DETAIL 		= "KEY_ENDPOINT_VIDEO_DETAIL";
	private const string KEY_ENDPOINT_LIKES 			= "KEY_ENDPOINT_LIKES";
	private const string KEY_ENDPOINT_GALLERY 			= "KEY_ENDPOINT_GALLERY";
	private const string KEY_ENDPOINT_COMMENTS 			= "KEY_ENDPOINT_COMMENTS";
	
	private const string KEY_UPDATE_TIMESTAMP 			= "KEY_UPDATE_TIMESTAMP";
	private const string KEY_CACHE_TIME 				= "KEY_CACHE_TIME";
	private const string KEY_SYSTEM						= "KEY_SYSTEM";
	
	private const string KEY_CSV_UPDATE_TIME 			= "KEY_CSV_UPDATE_TIME";
	private const string KEY_LAST_CSV_UPDATE 			= "KEY_LAST_CSV_UPDATE";

	/// <summary>
	/// Shown by configLoadComplete when the config never supplied a dialog title or message, or
	/// supplied an empty one.
	/// </summary>
	private const string MIN_VERSION_TITLE_FALLBACK		= "warning";
	private const string MIN_VERSION_TEXT_FALLBACK		= "New features have been added to this app. Please upgrade your app through your store.";
	private const string KILLSWITCH_TITLE_FALLBACK		= "warning";
	private const string KILLSWITCH_TEXT_FALLBACK		= "This app is no longer being maintained by The LEGO Group. Please delete it from your device.";
	

	/// <summary>
	/// Defaults returned by the getters until a config has written the matching key.
	/// </summary>
	private const string initialLegoIDExperience 		= "starwars";
	private const string initialVideoListEndPoint 		= "https://wwwsecure.company.example/services/contentpromotionapi/";
	private const string initialVideoDetailEndPoint 	= "https://wwwsecure.company.example/en-US/mediaplayer/api/video.json";
	private const string initialLikeEndPoint 			= "http://services.likes.company.example/v3";					
	private const string initialGalleryEndPoint 		= "http://services.gallery.company.example/api/v1";				
	private const string initialCommentsEndPoint 		= "http://services.comments.company.example/api/v2";
	private const string initialSystem					= "starwars-force-builder-app";

	/// <summary>
	/// Set by the first Awake to run, and used by later Awake calls to tell which object survives.
	/// </summary>
	public static ConfigManager instance;
	
	/// <summary>
	/// Hidden in Awake and shown only by showKillSwitch, which also fills both texts.
	/// </summary>
	public GameObject killswitchScreen;
	public Text killswitchText;
	public Text killswitchTitle;
	
	/// <summary>
	/// True while no load is running. Because it starts true, the first loadConfigFile can proceed,
	/// and configLoadComplete acts only while it is false.
	/// </summary>
	private bool configLoadingComplete = true;
	public delegate void OnConfigLoadedEvent();
	/// <summary>
	/// Raised only when neither the minimum version check nor the kill switch stops the app.
	/// </summary>
	public event OnConfigLoadedEvent OnConfigLoaded;
	
	/// <summary>
	/// The first object to arrive claims the static instance and starts loading. Any later one
	/// destroys every ConfigManager other than the stored instance, itself included, so the first
	/// object, kept across scenes by DontDestroyOnLoad, carries on alone.
	/// </summary>
	void Awake () {
		DontDestroyOnLoad(transform.gameObject);
		if (killswitchScreen != null) {
			killswitchScreen.SetActive(false);
		} 
		
		Object[] objects = Resources.FindObjectsOfTypeAll(typeof(ConfigManager));
		if (instance != null) {
			foreach (Object o in objects) {
				ConfigManager cm = (ConfigManager)o;
				if (o != (Object)instance) {
					Destroy(cm.gameObject);
				}
			}
		} else {
			instance = this;
			instance.init();
		}
	}
	
	/// <summary>
	/// Sound is restored before loading so the volume matches the saved setting before any dialog
	/// mutes it.
	/// </summary>
	private void init () {
		initSoundStatus();
		loadConfigFile();
	}
	
	private void loadConfigFile () {
		// Drops a call made while a download is still running.
		if (!configLoadingComplete) {
			return;
		}
		configLoadingComplete = false;
		
		long cacheTime = getCacheTime();
		long lastUpdateTime = getUpdateTimestamp();
		
		// All times are in seconds. Example: last update 1000, cache time 60, now 1030; 1030 <
		// 1060, so the server is skipped and configLoadComplete checks the values already stored.
		// With nothing stored, the update time is 0 and the cache time 60, so the first online
		// launch always downloads.
		if (Application.internetReachability == NetworkReachability.NotReachable || GetCurrentTimestamp() < cacheTime + lastUpdateTime) {
			configLoadComplete();
			return;
		}
		
		loadConfigFileFromServer(false);
	}
	
	/*-------------------------------------------------------------------------------
	 * Load the config file from the server, this is run when an update is needed,
	 * and after the login dialogue has closed to grab new locale
	 * ------------------------------------------------------------------------------*/
	public void loadConfigFileFromServer ( bool forceCSVUpdate = false ) {

		// Deleting the last CSV fetch time makes ParseAssets compare against 0, so the language
		// CSV is fetched again whenever the config lists one.
		if(forceCSVUpdate)
		{
			resetCSVTimestamp();
		}
		
		// Clearing the flag lets configLoadComplete, called at the end of the coroutine, run the
		// version and kill-switch checks.
		configLoadingComplete = false;
		StartCoroutine(loadConfigFileFromServerCoroutine());
	}
	
	/*
	 * Load config file
	 */
	private IEnumerator loadConfigFileFromServerCoroutine() {
		string url = getConfigUrl();
		WWW www = new WWW(url);
		// Waits for the request, so the rest of the coroutine runs on a later frame.
		yield return www;
		LegoApi.Log(www);
	
		if (string.IsNullOrEmpty(www.error)) {
			// Headers, JSON and timestamp share one try. If any step throws, the update timestamp
			// stays as it was, so the cache window still counts from the last successful load.
			// Values the Parse methods wrote before the exception remain stored.
			try {
				parseResponseHeaders(www.responseHeaders);
				parseJSON(www.text);
				updateTimestampToCurrent();
			} catch (Exception e) {
				Debug.LogWarning("couldn't parse config: " + e.Message);
			}
		} else {
			Debug.LogWarning("couldn't load config url (VPN?)");
		}
		
		// Runs after success, network error and parse failure alike, so the checks and the loaded
		// event use whatever values are stored.
		configLoadComplete();
		
	}
	
	/*
	 * Parse response headers for config file response
	 */
	private void parseResponseHeaders (Dictionary<string, string> responseHeaders) {
		if (responseHeaders.Count > 0) {
			foreach (KeyValuePair<string, string> response in (responseHeaders)) {
				// A header value containing max-age supplies the cache lifetime from its first run
				// of digits, so "public, max-age=300" stores 300. With no digits, int.Parse throws
				// and the coroutine's catch skips the JSON as well.
				if (response.Value.IndexOf("max-age") > -1) {
					string numStr = Regex.Match(response.Value, @"\d+").Value;
					int cacheTime = int.Parse(numStr);
					setCacheTime(cacheTime);
				}
			}
		}
	}
	
	private void parseJSON (string json) {
		fsData data = fsJsonParser.Parse(json);
		Dictionary<string, fsData> results = data.AsDictionary;
		// Every section lives under the top-level configuration object. Without it nothing is
		// written and earlier stored values stay in force.
		if (results.ContainsKey("configuration")) {
			fsData configurationData;
			results.TryGetValue("configuration", out configurationData);

			Dictionary<string, fsData> configuration = configurationData.AsDictionary;
			ParseKillSwitch(json, configuration);
            ParseExperience(configuration);
            ParseMinimumVersion(json, configuration);
			ParseLikes(configuration);

			// ParseCustomValues must run before ParseAssets, which reads the CSV update value it
			// has just stored. ParseEndPoints runs after ParseCommonConfigurations, so its likes
			// endpoint overwrites the one from likes.endpoints.postaction when both exist.
			ParseCommonConfigurations(configuration);
			ParseCustomValues(configuration);
			ParseAssets(configuration);
			ParseEndPoints(configuration);
			
		} else {
			Debug.LogWarning("Config: missing key -> configuration");
		}
	}
	
	private void ParseKillSwitch (string json, Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("killswitch"	)) {
			I2.Loc.SimpleJSON.JSONNode jsonNode;
			fsData killswitchData;
			configurationData.TryGetValue("killswitch", out killswitchData);
			
			// Title and message come from reparsing the whole JSON along
			// configuration.commonconfigurations.appdialogue.customvalues. Any failure here is
			// swallowed, so the flag below is still written.
			try {
				jsonNode = I2.Loc.SimpleJSON.JSON.Parse(json);
				PlayerPrefs.SetString(KEY_KILLSWITCH_TITLE, jsonNode["configuration"]["commonconfigurations"]["appdialogue"]["customvalues"]["warning"]);
				PlayerPrefs.SetString(KEY_KILLSWITCH_MSG, jsonNode["configuration"]["commonconfigurations"]["appdialogue"]["customvalues"]["killswitchtext"]);
			} catch (Exception) {
				
			}
				
			// Only the string "1" engages the switch. A number 1, "true" or null stores 0, while a
			// missing key leaves the previous flag untouched.
			if (killswitchData != null && killswitchData.IsString && killswitchData.AsString.Equals("1")) {
				PlayerPrefs.SetInt(KEY_KILLSWITCH, 1);
			} else {
				PlayerPrefs.SetInt(KEY_KILLSWITCH, 0);
			}
		} else {
			Debug.LogWarning("Config: missing key -> killswitch");
		}
	}
	
	private void ParseExperience (Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("experience"	)) {
			fsData experienceData;
			configurationData.TryGetValue("experience", out experienceData);
			string exp = experienceData.AsString;
			// An empty value leaves the older stored experience, or the getter's default, in
			// place.
			if (!string.IsNullOrEmpty(exp)) {
				PlayerPrefs.SetString(KEY_EXPERIENCE, exp);
			}
		} else {
			Debug.LogWarning("Config: missing key -> experience");
		}
	}

	private void ParseMinimumVersion (string json, Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("minimumversion")) {
			I2.Loc.SimpleJSON.JSONNode jsonNode;
			fsData miniumumVersionData;
			configurationData.TryGetValue("minimumversion", out miniumumVersionData);
			if (miniumumVersionData != null) {
				string mv = miniumumVersionData.AsString;
				// Stored as given; configLoadComplete compares it through appHasMinimumVersion.
				// The dialog texts use the same appdialogue block as the kill switch, with
				// minimumversiontext as the message.
				PlayerPrefs.SetString(KEY_MIN_VERSION, mv);

				try {
					jsonNode = I2.Loc.SimpleJSON.JSON.Parse(json);
					PlayerPrefs.SetString(KEY_MIN_VERSION_FAILED_TITLE, jsonNode["configuration"]["commonconfigurations"]["appdialogue"]["customvalues"]["warning"]);
					PlayerPrefs.SetString(KEY_MIN_VERSION_FAILED_MSG, jsonNode["configuration"]["commonconfigurations"]["appdialogue"]["customvalues"]["minimumversiontext"]);
				} catch (Exception) {
					
				}
			}
		} else {
			Debug.LogWarning("Config: missing key -> minimumversion");
		}
	}
	
	private void ParseLikes (Dictionary<string, fsData> configurationData) {
		
	}

	private void ParseCommonConfigurations (Dictionary<string, fsData> configurationData) {
		// Walks two nested paths under commonconfigurations, one ending in the login endpoint
		// configuration and one in likes.endpoints.postaction, and logs the first missing level of
		// each. Only non-empty strings are stored.
		if (configurationData.ContainsKey("commonconfigurations"	)) {
			fsData commonConfigurationsData;
			configurationData.TryGetValue("commonconfigurations", out commonConfigurationsData);

			Dictionary<string, fsData> commonConfigurations = commonConfigurationsData.AsDictionary;
			if (commonConfigurations.ContainsKey("legoid")) {
				fsData legoIdData;
				commonConfigurations.TryGetValue("legoid", out legoIdData);

				Dictionary<string, fsData> legoId = legoIdData.AsDictionary;
				if (legoId.ContainsKey("endpoints")) {
					fsData endpointsData;
					legoId.TryGetValue("endpoints", out endpointsData);

					Dictionary<string, fsData> endPoints = endpointsData.AsDictionary;

					if (endPoints.ContainsKey("legoidconfiguration")) {
						fsData legoIdConfig;
						endPoints.TryGetValue("legoidconfiguration", out legoIdConfig);
						if (legoIdConfig != null) {
							string legoEndpointConfiguration = legoIdConfig.AsString;
							if (!string.IsNullOrEmpty(legoEndpointConfiguration)) {
								PlayerPrefs.SetString(KEY_ENDPOINT_CONFIGURATION, legoEndpointConfiguration);
							}
						}
					} else {
						Debug.LogWarning("Config: missing key -> legoid.endpoints.legoidconfiguration");
					}
				} else {
					Debug.LogWarning("Config: missing key -> legoid.endpoints");
				}
			} else {
				Debug.LogWarning("Config: missing key -> legoid");
			}

			if (commonConfigurations.ContainsKey("likes")) {
				fsData likesData;
				commonConfigurations.TryGetValue("likes", out likesData);

				Dictionary<string, fsData> likes = likesData.AsDictionary;
				if (likes.ContainsKey("endpoints")) {
					fsData endpointsData;
					likes.TryGetValue("endpoints", out endpointsData);

					Dictionary<string, fsData> endPoints = endpointsData.AsDictionary;
					if (endPoints.ContainsKey("postaction")) {
						fsData likeEndpoint;
						endPoints.TryGetValue("postaction", out likeEndpoint);
						if (likeEndpoint != null) {
							string likePostAction = likeEndpoint.AsString;
							if (!string.IsNullOrEmpty(likePostAction)) {
								PlayerPrefs.SetString(KEY_ENDPOINT_LIKES, likePostAction);
							}
						}
					} else {
						Debug.LogWarning("Config: missing key -> likes.endpoints.postaction");
					}
				} else {
					Debug.LogWarning("Config: missing key -> likes.endpoints");
				}
			} else {
				Debug.LogWarning("Config: missing key -> likes");
			}
		} else {
			Debug.LogWarning("Config: missing key -> commonconfigurations");
		}
	}

	private void ParseCustomValues(Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("customvalues")) {
			fsData customValuesData;
			configurationData.TryGetValue("customvalues", out customValuesData);

			Dictionary<string, fsData> customValues = customValuesData.AsDictionary;
			if (customValues.ContainsKey("system")) {
				fsData systemData;
				customValues.TryGetValue("system", out systemData);
				if (systemData != null) {
					string system = systemData.AsString;
					if (!string.IsNullOrEmpty(system)) {
						PlayerPrefs.SetString(KEY_SYSTEM, system);
					}
				}
			} else {
				Debug.LogWarning("Config: missing key -> customvalues.system");
			}

			// Unlike system, this value is stored even when empty. ParseAssets then parses it as a
			// long, so a non-numeric value throws there, and ParseEndPoints and the timestamp
			// update are skipped.
			if (customValues.ContainsKey("csv_update_date")) {
				fsData csvUpdateTimeData;
				customValues.TryGetValue("csv_update_date", out csvUpdateTimeData);
				if (csvUpdateTimeData != null) {
					string csv_update_value = csvUpdateTimeData.AsString;
					PlayerPrefs.SetString(KEY_CSV_UPDATE_TIME, csv_update_value.ToString());
				}
			} 
		} else {
			Debug.LogWarning("Config: missing key -> customvalues");
		}
	}
	
	private void ParseAssets(Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("assets")) {
			fsData assetsData;
			configurationData.TryGetValue("assets", out assetsData);

			Dictionary<string, fsData> assets = assetsData.AsDictionary;
			if (assets.ContainsKey("languagecsv")) {
				fsData csvData;
				assets.TryGetValue("languagecsv", out csvData);
				if (csvData != null) {
					long last_date_update = long.Parse(PlayerPrefs.GetString(KEY_LAST_CSV_UPDATE, "0"));
					long date_update = long.Parse(PlayerPrefs.GetString(KEY_CSV_UPDATE_TIME, "0"));

					// Fetches when the config's update value is at least the time of the last
					// fetch. Example: last fetch 500, config 700; 700 >= 500, so a fetch starts
					// and the stored time becomes the current Unix seconds. A later config still
					// saying 700 falls below that and skips. With neither stored, 0 >= 0 fetches.
					if (date_update >= last_date_update){
						loadCopyFromServer(csvData.AsString);
						// Written when the request starts, not when it ends, so a failed download
						// is not repeated until the config value passes this time or
						// resetCSVTimestamp clears it.
						PlayerPrefs.SetString(KEY_LAST_CSV_UPDATE, GetCurrentTimestamp().ToString());
					}
				}
			} else {
				Debug.LogWarning("Config: missing key -> assets.languagecsv");
			}
		} else {
			Debug.LogWarning("Config: missing key -> assets");
		}
	}
	
	private void ParseEndPoints (Dictionary<string, fsData> configurationData) {
		if (configurationData.ContainsKey("endpoints")) {
			fsData endpointsData;
			configurationData.TryGetValue("endpoints", out endpointsData);

			// A JSON null here is reported and skipped before AsDictionary is used.
			if (endpointsData.IsNull) {
				Debug.LogWarning("Config: missing keys -> endpoints");
				return;
			}

			Dictionary<string, fsData> endPoints = endpointsData.AsDictionary;
			fsData contentPromotionEndPoint;
			endPoints.TryGetValue("contentpromotion", out contentPromotionEndPoint);
			// Each endpoint is written whenever TryGetValue finds its key, even with an empty
			// string. A missing key only logs and keeps the stored value or default.
			if (contentPromotionEndPoint != null) {
				PlayerPrefs.SetString(KEY_ENDPOINT_VIDEO_LIST, contentPromotionEndPoint.AsString);
			} else {
				Debug.LogWarning("Config: missing key -> endpoints.contentpromotion");
			}

			fsData videoPortalLinkEndPoint;
			endPoints.TryGetValue("videoportallink", out videoPortalLinkEndPoint);
			if (videoPortalLinkEndPoint != null) {
				PlayerPrefs.SetString(KEY_ENDPOINT_VIDEO_DETAIL, videoPortalLinkEndPoint.AsString);
			} else {
				Debug.LogWarning("Config: missing key -> endpoints.videoportallink");
			}

			fsData galleryBackendEndPoint;
			endPoints.TryGetValue("gallerybackend", out galleryBackendEndPoint);
			if (galleryBackendEndPoint != null) {
				PlayerPrefs.SetString(KEY_ENDPOINT_GALLERY, galleryBackendEndPoint.AsString);
			} else {
				Debug.LogWarning("Config: missing key -> endpoints.gallerybackend");
			}

			fsData likesEndPoint;
			endPoints.TryGetValue("likes", out likesEndPoint);
			if (likesEndPoint != null) {
				PlayerPrefs.SetString(KEY_ENDPOINT_LIKES, likesEndPoint.AsString);
			} else {
				Debug.LogWarning("Config: missing key -> endpoints.likes");
			}

			fsData commentsEndPoint;
			endPoints.TryGetValue("comments", out commentsEndPoint);
			if (commentsEndPoint != null) {
				PlayerPrefs.SetString(KEY_ENDPOINT_COMMENTS, commentsEndPoint.AsString);
			} else {
				Debug.LogWarning("Config: missing key -> endpoints.comments");
			}
		} else {
			Debug.LogWarning("Config: missing key -> endpoints");
		}
	}

	private void showKillSwitch (string title, string text) {
		// Without the screen reference the app is not blocked at all; only a log line is written.
		if (killswitchScreen == null) {
			Debug.Log ("Failed to show killswitch, reference was null");
			return;
		}

        // Freezing the time scale and muting the listener stop the app behind the screen. Nothing
        // here restores either value, and the mute is not saved, so isSoundOn still reports the
        // user's setting.
        Time.timeScale = 0f;
		AudioListener.volume = 0f;

		killswitchScreen.SetActive(true);
		killswitchText.text = text;
		killswitchTitle.text = title;
	}
	
	private bool appHasMinimumVersion (string requiredVersion) {
		string[] requiredVersionParts = requiredVersion.Split('.');
		string[] currentVersionParts = "1.0.0.24".Split('.');
		
		for (int i = 0; i < Mathf.Min(currentVersionParts.Length, requiredVersionParts.Length); i++) {
			int currentNum = 0;
			int requiredNum = 0;
			
			try {
				currentNum = int.Parse(currentVersionParts[i]);
			} catch (Exception) {
				
			}
			
			try {
				requiredNum = int.Parse(requiredVersionParts[i]);
			} catch (Exception) {
				
			}
			
			if (currentNum < requiredNum) {
				return false;
			}
			if (currentNum > requiredNum) {
				return true;
			}
		}
		
		return true; //no hit
	}
	
	/* --------------------------------------------------------------------------------
	 * format string for config file url
	 * ------------------------------------------------------------------------------*/
	private string getConfigUrl () {
		// The locale is the current language ISO code, and the platform is ios on every platform
		// except Android, including the editor.
		string configUrl = CONFIG_URL
			.Replace("{LOCALE}", LocalizationManager.Instance.getCurrentLanguageISOCode());
		
		string platformISO = "ios";
		if (Application.platform == RuntimePlatform.Android) {
			platformISO = "android";
		}
		configUrl = configUrl.Replace("{PLATFORM}", platformISO);
		
		configUrl = configUrl.Replace("{VERSION}", "1");
		
		return configUrl;
	}

	/*-------------------------------------------------------------------------------
	 * Any time the app comes into focus, check  for update in Config
	 * ------------------------------------------------------------------------------*/
	public void OnApplicationPause(bool pause) {
		// Called with false on resume. The Time.time check skips a call made before the first
		// frame, and loadConfigFile still applies the in-progress check and the cache window.
		if (!pause && Time.time > 0) {
			loadConfigFile();
		}
	}
	
	void configLoadComplete () {
		// Acts only when a load cleared the flag, so a second call does nothing. The minimum
		// version check takes priority over the kill switch, and the loaded notifications go out
		// only when neither dialog is shown.
		if (!configLoadingComplete) {
			string minVersion = PlayerPrefs.GetString(KEY_MIN_VERSION);
			long last_update = getUpdateTimestamp();
			if (!appHasMinimumVersion(minVersion)) {
				
				//show min version screen
				string title = PlayerPrefs.GetString(KEY_MIN_VERSION_FAILED_TITLE);
				string msg = PlayerPrefs.GetString(KEY_MIN_VERSION_FAILED_MSG);
				
				showKillSwitch(string.IsNullOrEmpty(title) ? MIN_VERSION_TITLE_FALLBACK : title, string.IsNullOrEmpty(msg) ? MIN_VERSION_TEXT_FALLBACK : msg);
				
				Debug.Log(string.Format("Failed minimum version check: {0}, must be {1}", "1.0.0.24", minVersion));
				
			} else if (PlayerPrefs.GetInt(KEY_KILLSWITCH, 0) != 0) {
				
				//show killswitch
				string title = PlayerPrefs.GetString(KEY_KILLSWITCH_TITLE);
				string msg = PlayerPrefs.GetString(KEY_KILLSWITCH_MSG);
				
				showKillSwitch(string.IsNullOrEmpty(title) ? KILLSWITCH_TITLE_FALLBACK : title, string.IsNullOrEmpty(msg) ? KILLSWITCH_TEXT_FALLBACK : msg);
				
				Debug.Log("Killswitch engaged");
				
			} else {
				
				//pass config loaded event to anyone waiting on that data
				if (LegoIDLogin.instance != null) {
					LegoIDLogin.instance.onConfigLoaded();
				}
				
				if (OnConfigLoaded != null) {
					OnConfigLoaded();
				}
				
			}
		}

		// Reset in every branch, including when a dialog is shown, so a later resume can start
		// another load.
		configLoadingComplete = true;
	}

	/// <summary>
	/// Stored as a string holding Unix seconds, because PlayerPrefs has no long setter.
	/// </summary>
	private void updateTimestampToCurrent () {
		PlayerPrefs.SetString(KEY_UPDATE_TIMESTAMP, GetCurrentTimestamp().ToString());
	}
	
	private long getUpdateTimestamp () {
		if (PlayerPrefs.HasKey(KEY_UPDATE_TIMESTAMP)) {
			return long.Parse(PlayerPrefs.GetString(KEY_UPDATE_TIMESTAMP));
		}
		return 0;
	}
	
	private void setCacheTime (long time) {
		PlayerPrefs.SetString(KEY_CACHE_TIME, time.ToString());
	}
	
	private long getCacheTime () {
		// The 60-second default applies until a response has carried max-age.
		return PlayerPrefs.HasKey(KEY_CACHE_TIME) ? long.Parse(PlayerPrefs.GetString(KEY_CACHE_TIME)) : 60;
	}
	
	/// <summary>
	/// Each getter returns the value written by the last parsed config, or its built-in default if
	/// that key was never stored.
	/// </summary>
	public string getLegoIDExperience () {
		return PlayerPrefs.GetString (KEY_EXPERIENCE, initialLegoIDExperience);
	}
	
	public string getLegoIDEndpointConfiguration () {
		// The default is rebuilt on each call from the current language, while a stored value is
		// returned unchanged whatever the language.
		string endpoint = INITIAL_LEGO_ENDPOINT.Replace("{LOCALE}", LocalizationManager.Instance.getCurrentLanguageISOCode());
		return PlayerPrefs.GetString (KEY_ENDPOINT_CONFIGURATION, endpoint);
	}
	
	public string getVideoListUrl () {
		return PlayerPrefs.GetString (KEY_ENDPOINT_VIDEO_LIST, initialVideoListEndPoint);
	}
	
	public string getVideoDetailUrl () {
		return PlayerPrefs.GetString (KEY_ENDPOINT_VIDEO_DETAIL, initialVideoDetailEndPoint);
	}
	
	public string getLikeUrl () {
		return PlayerPrefs.GetString (KEY_ENDPOINT_LIKES, initialLikeEndPoint);
	}

	public string getGalleryUrl () {
		return PlayerPrefs.GetString (KEY_ENDPOINT_GALLERY, initialGalleryEndPoint);
	}
	
	public string getCommentsUrl () {
		return PlayerPrefs.GetString (KEY_ENDPOINT_COMMENTS, initialCommentsEndPoint);
	}
	
	public string getSystem () {
		return PlayerPrefs.GetString (KEY_SYSTEM, initialSystem);
	}

	private long GetCurrentTimestamp() {
		// Whole seconds since the Unix epoch in UTC, the unit shared by the cache time and every
		// stored timestamp.
		return (long)(System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;
	}

	private void resetCSVTimestamp()
	{
		PlayerPrefs.DeleteKey(KEY_LAST_CSV_UPDATE);
	}

	public void loadCopyFromServer (string csvUrl) {
		// Starts on this MonoBehaviour, so the download stops if this object is destroyed.
		StartCoroutine (loadCopyFromServerCoroutine (csvUrl));
	}
	
	private IEnumerator loadCopyFromServerCoroutine (string csvUrl) {
		WWW www = new WWW (csvUrl);
		
		yield return www;

		string CSVresult = System.Text.Encoding.Unicode.GetString (www.bytes);

		if (string.IsNullOrEmpty (www.error)) {
			bool success = LocalizationManager.Instance.importCSVData (CSVresult);
			if (!success) {
				LocalizationManager.Instance.importCSVData (www.text);
			}
		} else {
			Debug.Log ("warning : CSV not loaded from server");
		}
	}
	
	private const string KEY_SOUND = "key_sound";
	private const string KEY_VIBRATION = "key_vibration";
	
	public void setSoundStatus (bool status) {
		// Applies the volume at once and saves 1 or 0. isSoundOn treats only 1 as on and defaults
		// to on when nothing is saved.
		int volume = status ? 1 : 0;
		AudioListener.volume = volume;
		PlayerPrefs.SetInt(KEY_SOUND, volume);
	}
	
	public bool isSoundOn () {
		return PlayerPrefs.GetInt (KEY_SOUND, 1) == 1;
	}
	
	private void initSoundStatus () {
		// Restores the saved sound setting, which is on by default.
		AudioListener.volume = isSoundOn () ? 1 : 0;
	}
	
	public void setVibrationStatus (bool status) {
		// Only saves the preference; isVibrationOn reads it back, defaulting to on.
		PlayerPrefs.SetInt(KEY_VIBRATION, status ? 1 : 0);
	}
	
	public bool isVibrationOn () {
		return PlayerPrefs.GetInt (KEY_VIBRATION, 1) == 1;
	}
	
}
