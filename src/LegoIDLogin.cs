/*
 * Keeps the LEGO ID sign-in state and drives a toggle button and a login popup from it. login()
 * starts the SDK sign-in, and the callback chain then saves the user id and name, asks for
 * cookies, stores the cookie, asks for a session id, and finally stores the session, sets the
 * logged-in flag and raises OnLogin. All state lives in PlayerPrefs, so isLoggedIn and the getters
 * read it back across launches. A separate path opens a parental gate and, if it passes, shows the
 * legal document picked beforehand.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LegoIDLogin : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs keys for the sign-in state; logout deletes every one of them except
    /// KEY_LOGGEDIN, which it sets to 0.
    /// </summary>
    private const string KEY_COOKIE = "KEY_COOKIE";
    private const string KEY_SESSIONID = "KEY_SESSIONID";
    private const string KEY_USERID = "KEY_USERID";
    private const string KEY_USERNAME = "KEY_USERNAME";
    private const string KEY_LOGGEDIN = "KEY_LOGGEDIN";

    private const string LOCALIZATION_LOGIN = "SETTINGS/LOGIN";
    private const string LOCALIZATION_LOGOUT = "SETTINGS/LOGOUT";

    public delegate void OnInitEvent();
    /// <summary>
    /// Raised after initLegoID has configured the SDK, which happens through onConfigLoaded.
    /// </summary>
    public event OnInitEvent OnInit;

    public delegate void OnLoginEvent();
    /// <summary>
    /// Raised only at the end of the sign-in chain, once a session id is stored, so listeners can
    /// rely on getSessionId and getCookie.
    /// </summary>
    public event OnLoginEvent OnLogin;

    public delegate void loginStateUpdated(bool loggedIn);
    /// <summary>
    /// Gets true as soon as the SDK reports sign-in, before the cookie and session arrive, and
    /// false when logout completes.
    /// </summary>
    public loginStateUpdated LoginStateUpdated;


    public static LegoIDLogin instance;
    private Button legoIDButton;
    public Button LegoIDButton
    {
        get { return legoIDButton; }
        // Each assignment adds a listener that chooses login or logout from the stored flag at
        // click time, then sets the label from the current state.
        set
        {
            legoIDButton = value;
            legoIDButton.onClick.AddListener(delegate() {
                if (!isLoggedIn())
                {
                    login();
                }
                else
                {
                    logout();
                }
            });
            updateStatus();
        }
    }

    public GameObject loginPopupBackground;
    public GameObject loginPopup;
    public DroidBackground droidBackground;

    private LEGOSDKFacade legoSDKFacade;
    private LEGOIDCallback callbackHandler;

    [Header("Debug Login")]
    public bool editorLoggedIn = true;
    public Text debugLog;

    private string debugToken = "<DEBUG_TOKEN>";
    private string debugUserId = "<DEBUG_USER_ID>";
    private string debugCookie = "<DEBUG_COOKIE>";

    private void Awake()
    {
        // The object survives scene loads; the first instance becomes the shared instance and
        // later copies destroy their own game object.
        DontDestroyOnLoad(transform.gameObject);

        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }

        legoSDKFacade = LEGOSDKFacade.Instance;
        // SDK callbacks come from a LEGOIDCallback component that must sit on this same game
        // object.
        callbackHandler = GetComponent<LEGOIDCallback>();
        callbackHandler.OnLogin += onLoginComplete;
        callbackHandler.OnLoginError += OnLoginError;
        callbackHandler.OnLogout += onLogoutComplete;
        callbackHandler.OnGotCookie += onGotCookie;
        callbackHandler.OnGotSession += onGotSession;
        callbackHandler.OnParentalGate += OnParentalGate;

        debugLog.gameObject.SetActive(false);
    }

    void Start () 
    {
        hideLoginPopup();
    }

    /// <summary>
    /// Call this once ConfigManager has loaded, because the SDK setup reads the experience and
    /// endpoint from it.
    /// </summary>
    public void onConfigLoaded()
    {
        initLegoID();
    }

    private void initLegoID()
    {
        if (debugLog)
        {
            debugLog.text += ConfigManager.instance.getLegoIDEndpointConfiguration() + "\n";
            debugLog.text += "|" + ConfigManager.instance.getLegoIDExperience() + "\n";
        }

        legoSDKFacade.SetUpConfigurationURLAndExperience(ConfigManager.instance.getLegoIDExperience(), ConfigManager.instance.getLegoIDEndpointConfiguration());

        updateStatus();

        if (OnInit != null)
        {
            OnInit();
        }
    }

    /// <summary>
    /// The label is refreshed from PlayerPrefs; the debug text only reports whether the session id
    /// and cookie are set, never their values.
    /// </summary>
    public void updateStatus()
    {
        if (debugLog != null)
        {
            string log = string.Empty;
            log += "loggedin: " + (isLoggedIn() ? "yes" : "no") + "\n";
            log += "userid: " + getUserId() + "\n";
            log += "username: " + getUserName() + "\n";
            log += "sessionid: " + (string.IsNullOrEmpty(getSessionId()) ? "none" : "set") + "\n";
            log += "cookie: " + (string.IsNullOrEmpty(getCookie()) ? "none" : "set") + "\n";
            debugLog.text += log;
        }

        if (isLoggedIn())
        {
            showLoggedIn();
        }
        else
        {
            showLoggedOut();
        }
    }

    private void onLogoutComplete()
    {
        updateStatus();
        if (LoginStateUpdated != null)
        {
            LoginStateUpdated(false);
        }
    }

    /// <summary>
    /// First step of the chain: stores the user id and name, records a successful login event and
    /// requests cookies, which continue in onGotCookie.
    /// </summary>
    private void onLoginComplete()
    {
        showLoggedIn();
        if (LoginStateUpdated != null)
        {
            LoginStateUpdated(true);
        }
        if (loginPopup.activeSelf)
        {
            hideLoginPopup();
        }

        PlayerPrefs.SetString(KEY_USERID, callbackHandler.UserId);
        PlayerPrefs.SetString(KEY_USERNAME, callbackHandler.LogInName);

        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_LEGO_ID, new System.Collections.Generic.Dictionary<string, string>
        {
            {AnalyticsManager.PARAM_LOGGED_IN_SUCCESS, "true"}
        }, true, true);

        legoSDKFacade.GetLEGOCookies();
    }

    void OnLoginError()
    {
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_LEGO_ID, new System.Collections.Generic.Dictionary<string, string>
        {
            {AnalyticsManager.PARAM_LOGGED_IN_SUCCESS, "false"}
        }, true, true);
    }

    /// <summary>
    /// Second step: stores the cookie, then requests the session id that onGotSession receives.
    /// </summary>
    private void onGotCookie(string cookie)
    {
        PlayerPrefs.SetString(KEY_COOKIE, cookie);
        legoSDKFacade.GetSessionID();
    }

    /// <summary>
    /// Last step: only here is the logged-in flag set, so isLoggedIn stays false until a session id
    /// arrives.
    /// </summary>
    private void onGotSession(string sessionid)
    {
        PlayerPrefs.SetInt(KEY_LOGGEDIN, 1);
        PlayerPrefs.SetString(KEY_SESSIONID, sessionid);

        updateStatus();

        if (OnLogin != null)
        {
            OnLogin();
        }
    }

    private void showLoggedOut()
    {
        updateButtonDisplay(LocalizationManager.Instance.Translate(LOCALIZATION_LOGIN));
    }

    private void updateButtonDisplay(string status)
    {
        // Nothing happens while no button is assigned; otherwise the uppercased text goes to the
        // first Text under the button.
        if (legoIDButton)
        {
            legoIDButton.GetComponentInChildren<Text>().text = status.ToUpper();
        }
    }

    private void showLoggedIn()
    {
        // The label reads as the logout text followed by the stored user name.
        updateButtonDisplay(LocalizationManager.Instance.Translate(LOCALIZATION_LOGOUT) + " " + getUserName());
    }

    public void login()
    {
        debugLog.text += "issetup " + (legoSDKFacade.IsSetUp ? "yes" : "no") + "\n";
        legoSDKFacade.LogIn();
    }

    public void logout()
    {
        // Local state is cleared at once; the label and LoginStateUpdated(false) follow only when
        // the SDK reports logout through onLogoutComplete.
        legoSDKFacade.LogOutUser();
        PlayerPrefs.SetInt(KEY_LOGGEDIN, 0);
        PlayerPrefs.DeleteKey(KEY_COOKIE);
        PlayerPrefs.DeleteKey(KEY_SESSIONID);
        PlayerPrefs.DeleteKey(KEY_USERID);
        PlayerPrefs.DeleteKey(KEY_USERNAME);
    }
	
    public void showLoginPopup()
    {
        loginPopup.SetActive(true);
        loginPopupBackground.SetActive(true);
        droidBackground.hide();
        droidBackground.show();
    }

    public void hideLoginPopup()
    {
        loginPopup.SetActive(false);
        loginPopupBackground.SetActive(false);
    }

    public bool isLoggedIn()
    {
        // A missing key reads as 0, so a fresh install starts logged out; any stored value other
        // than 1 also counts as logged out.
        return PlayerPrefs.GetInt(KEY_LOGGEDIN, 0) == 1 ? true : false;
    }


    public string getUserName()
    {
        // Each getter returns an empty string when its key was never stored or was deleted by
        // logout.
        return PlayerPrefs.GetString(KEY_USERNAME, string.Empty);
    }

    public string getUserId()
    {
        return PlayerPrefs.GetString(KEY_USERID, string.Empty);
    }

    public string getSessionId()
    {
        return PlayerPrefs.GetString(KEY_SESSIONID, string.Empty);
    }

    public string getCookie()
    {
        return PlayerPrefs.GetString(KEY_COOKIE, string.Empty);
    }


    public enum LegoPopups
    {
        TERMS,
        COOKIES,
        POLICY
    }
    /// <summary>
    /// Remembers which document to open when the gate answers; until one of the show methods runs
    /// it holds TERMS, the enum's first value.
    /// </summary>
    LegoPopups currentPopup;

    /// <summary>
    /// The show methods only record the document and present the gate; the document itself opens in
    /// OnParentalGate.
    /// </summary>
    public void showTerms()
    {
        currentPopup = LegoPopups.TERMS;
        LEGOSDKFacade.Instance.PresentParentalGate();
    }

    internal void showPolicy()
    {
        currentPopup = LegoPopups.POLICY;
        LEGOSDKFacade.Instance.PresentParentalGate();
    }

    internal void showCookies()
    {
        currentPopup = LegoPopups.COOKIES;
        LEGOSDKFacade.Instance.PresentParentalGate();
    }

    /// <summary>
    /// Opens the recorded document in the app's language when the gate passes; a failed gate shows
    /// nothing.
    /// </summary>
    void OnParentalGate(bool success)
    {
        if (success)
        {
            switch (currentPopup) 
            {
                case LegoPopups.TERMS:
                    LEGOSDKFacade.Instance.PresentTermsOfUseInLEGOApps(getLegoLanguageCode());
                    break;
                case LegoPopups.POLICY:
                    LEGOSDKFacade.Instance.PresentPrivacyPolicy(getLegoLanguageCode());
                    break;
                case LegoPopups.COOKIES:
                    LEGOSDKFacade.Instance.PresentCookiePolicy(getLegoLanguageCode());
                    break;
            }
        }
    }

    /// <summary>
    /// Maps the current LocalizationManager language to the SDK's legal-language code.
    /// </summary>
    LEGOSDKLegalLanguages getLegoLanguageCode()
    {
        string lang = LocalizationManager.Instance.getCurrentLanguage();
        return LocalizationManager.Instance.getLanguageLegoCode(lang);
    }
}
