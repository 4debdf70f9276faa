// Stand-in for the sign-in SDK: the facade the game calls. Sign-in is not rebuilt: no web view, no account service.
// It answers through the registered callback handler, one frame later as the SDK's messages arrive, with the account
// named by a setting or a test: GAME_SIGNIN_USER or LEGOSDKFacade.SignInUser, "UserName|PublicUserId|Cookie|SessionId"
// (parts left out are not there; none at all = the user cancels the sign-in). It makes up no credentials.
// The parental gate answers with GAME_PARENTAL_GATE or LEGOSDKFacade.ParentalGateAnswer ("1" passes; none = failed).
using System;
using System.Collections;
using LEGOSDK;
using UnityEngine;

public enum LEGOSDKLegalLanguages
{
	LEGO_enUS, LEGO_deDE, LEGO_esES, LEGO_nlBE, LEGO_jaJP, LEGO_koKR, LEGO_frFR, LEGO_daDK, LEGO_fiFI,
	LEGO_svSE, LEGO_nbNO, LEGO_zhCN, LEGO_csCZ, LEGO_huHU, LEGO_itIT, LEGO_plPL, LEGO_ruRU
}

public class LEGOSDKFacade
{
	static LEGOSDKFacade instance;

	// A fresh engine is a fresh start of the app: the SDK starts unconfigured, with no handler and no one signed in.
	static LEGOSDKFacade()
	{
		EngineHost.Resetting += () => instance = null;
	}

	public static LEGOSDKFacade Instance
	{
		get { return instance ?? (instance = new LEGOSDKFacade()); }
	}

	static string signInUser, parentalGateAnswer;
	static bool signInUserSet, parentalGateAnswerSet;

	public static string SignInUser
	{
		get { return signInUserSet ? signInUser : Environment.GetEnvironmentVariable("GAME_SIGNIN_USER"); }
		set { signInUser = value; signInUserSet = true; }
	}

	public static string ParentalGateAnswer
	{
		get { return parentalGateAnswerSet ? parentalGateAnswer : Environment.GetEnvironmentVariable("GAME_PARENTAL_GATE"); }
		set { parentalGateAnswer = value; parentalGateAnswerSet = true; }
	}

	string callbackObject;
	string[] account;

	public bool IsSetUp { get; private set; }

	/// <summary>The legal page last opened and its language (the page itself is not shown here).</summary>
	public string PresentedPage { get; private set; }

	public void SetUpConfigurationURLAndExperience(string experience, string configurationUrl)
	{
		IsSetUp = !string.IsNullOrEmpty(experience) && !string.IsNullOrEmpty(configurationUrl);
		if (IsSetUp)
			Answer(h => h.LEGOIDSetupEndpointCompleteImplementation());
		else
			Answer(h => h.LEGOIDSetupEndpointFailedImplementation("no experience or configuration url"));
	}

	public void SetUpCallbackParameters(string gameObjectName, string methodName)
	{
		callbackObject = gameObjectName;
	}

	public void LogIn()
	{
		if (!IsSetUp)
		{
			Answer(h => h.LEGOIDLoginFailedImplementation("not set up"));
			return;
		}
		string user = SignInUser;
		if (string.IsNullOrEmpty(user))
		{
			Answer(h => h.LEGOIDLogInDismissedImplementation());
			return;
		}
		account = user.Split('|');
		string json = "{\"Data\":{\"UserName\":" + Quote(Part(0)) + ",\"PublicUserId\":" + Quote(Part(1)) + ",\"Authenticated\":true}}";
		Answer(h => h.LEGOIDLogInUpdateImplementation(json));
	}

	public void LogOutUser()
	{
		string name = Part(0);
		account = null;
		Answer(h => h.LEGOIDLoggedOutImplementation("{\"Data\":{\"UserName\":" + Quote(name) + ",\"Authenticated\":false}}"));
	}

	public void GetLEGOCookies()
	{
		string cookie = Part(2);
		if (string.IsNullOrEmpty(cookie))
			Answer(h => h.LEGOIDNoCookiesImplementation());
		else
			Answer(h => h.LEGOIDCookiesUpdateImplementation(cookie));
	}

	public void GetSessionID()
	{
		string session = Part(3);
		if (string.IsNullOrEmpty(session))
			Answer(h => h.LEGOIDNoSessionIDImplementation());
		else
			Answer(h => h.LEGOIDSessionIDUpdateImplementation(session));
	}

	public void PresentParentalGate()
	{
		string answer = ParentalGateAnswer;
		if (string.IsNullOrEmpty(answer))
			Answer(h => h.LEGOSDKLegalParentalGateFailedImplementation());
		else
			Answer(h => h.LEGOSDKLegalParentalGateCompletedImplementation(answer));
	}

	public void PresentTermsOfUseInLEGOApps(LEGOSDKLegalLanguages language)
	{
		PresentedPage = "TermsOfUse " + language;
		Answer(h => h.LEGOSDKLegalTermsOfUseDismissedImplementation());
	}

	public void PresentPrivacyPolicy(LEGOSDKLegalLanguages language)
	{
		PresentedPage = "PrivacyPolicy " + language;
		Answer(h => h.LEGOSDKLegalPrivacyPolicyDismissedImplementation());
	}

	public void PresentCookiePolicy(LEGOSDKLegalLanguages language)
	{
		PresentedPage = "CookiePolicy " + language;
		Answer(h => h.LEGOSDKLegalCookiePolicyDismissedImplementation());
	}

	/// <summary>The part of the signed-in account (0 name, 1 id, 2 cookie, 3 session), or null.</summary>
	string Part(int index)
	{
		return account != null && index < account.Length && account[index].Length > 0 ? account[index] : null;
	}

	static string Quote(string s)
	{
		return s == null ? "null" : Newtonsoft.Json.JsonConvert.ToString(s);
	}

	/// <summary>Calls the registered handler on the next frame; with none registered the answer is lost, as the SDK's
	/// message to a missing object would be.</summary>
	void Answer(Action<LEGOIDCallbackHandler> callback)
	{
		GameObject target = callbackObject == null ? null : GameObject.Find(callbackObject);
		LEGOIDCallbackHandler handler = target == null ? null : target.GetComponent<LEGOIDCallbackHandler>();
		if (handler == null)
			return;
		handler.StartCoroutine(NextFrame(handler, callback));
	}

	static IEnumerator NextFrame(LEGOIDCallbackHandler handler, Action<LEGOIDCallbackHandler> callback)
	{
		yield return null;
		callback(handler);
	}
}
