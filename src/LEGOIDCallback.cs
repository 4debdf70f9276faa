/*
 * Receives the SDK's result callbacks by overriding the handler base class. Most handlers only
 * log, while login, logout, current-user, session, cookie and parental-gate results update state
 * or raise C# events. A login or current-user result is parsed into logInInformation, from which
 * LogInName, Authenticated and UserId read the Data fields, and logging out sets it back to null.
 * OnLoginError is raised by a failed login and by a missing session id or missing cookies. Init
 * must run, so that InitCallbacks hands this GameObject's name to the facade.
 */
using System;
using LEGOSDK;
using LPI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking.Types;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class LEGOIDCallback : LEGOIDCallbackHandler
{
	/// <summary>
	/// Must be assigned: the login, dismiss and endpoint handlers append lines to it without a null
	/// check.
	/// </summary>
	public Text debugLog;

	/// <summary>
	/// Parsed login or current-user JSON. It is null before login and after logout, which makes the
	/// properties below return empty or false.
	/// </summary>
	private JsonObject logInInformation;

	public delegate void OnLoginEvent();

	public event OnLoginEvent OnLogin;

	public delegate void OnLogoutEvent();

	public event OnLogoutEvent OnLogout;

	public delegate void OnGotCookieEvent(string cookie);

	public event OnGotCookieEvent OnGotCookie;

	public delegate void OnGotSessionEvent(string sessionid);

	public event OnGotSessionEvent OnGotSession;

	public delegate void OnLoginErrorEvent();

	public event OnLoginErrorEvent OnLoginError;

	public delegate void OnParentalGateEvent(bool success);

	public event OnParentalGateEvent OnParentalGate;

	public string LogInName
	{
		get
		{
			if (logInInformation != null)
			{
				return logInInformation ["Data"] ["UserName"].GetRaw();
			}
			else
			{
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Returns whatever GetAsBool writes for Data.Authenticated, and false when no data is stored.
	/// </summary>
	public bool Authenticated
	{
		get
		{
			if (logInInformation != null)
			{
				bool auth;

				logInInformation ["Data"] ["Authenticated"].GetAsBool (out auth);
				return auth;
			}
			else
			{
				return false;
			}
		}
	}

	public string UserId
	{
		get
		{
			if (logInInformation != null)
			{
				return logInInformation ["Data"] ["PublicUserId"].GetRaw();
			}
			else
			{
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Replaces any earlier login data before raising OnLogin, so subscribers can read LogInName
	/// and UserId right away.
	/// </summary>
	public override void LEGOIDLogInUpdateImplementation(string json)
	{
		logInInformation = JSonParser.Parse(json);
		debugLog.text += "LoginOk \n";
		if (OnLogin != null)
		{
			OnLogin();
		}
	}

	public override void LEGOIDLoginFailedImplementation(string error)
	{
		Debug.Log("LoginFailed - did you call the endpoint configurator?");
		debugLog.text += "LoginFailed - did you call the endpoint configurator? \n";
		if (OnLoginError != null)
		{
			OnLoginError();
		}
	}

	public override void LEGOIDLogInDismissedImplementation()
	{
		Debug.Log("LogInDismissed");
		debugLog.text += "LogInDismissed \n";
	}

	public override void LEGOIDRegisterCompleteImplementation()
	{
		Debug.Log("RegisterComplete");
	}

	public override void LEGOIDRegisterFailedImplementation(string error)
	{
		Debug.Log("RegisterFailed - did you call the endpoint configurator?");
	}

	public override void LEGOIDRegisterDismissedImplementation()
	{
		Debug.Log("Register Dismissed");
	}

	public override void LEGOIDSetupEndpointCompleteImplementation()
	{
		Debug.Log("Endpoint set up");
		debugLog.text += "Endpoint set up \n";
	}

	public override void LEGOIDSetupEndpointFailedImplementation(string error)
	{
		Debug.Log("Endpoint set up failed with error message: " + error);
		debugLog.text += "Endpoint set up failed with error message:" + error + " \n";
	}

	public override void LEGOIDSetupEndpointCanceledImplementation(string status)
	{
		Debug.Log("Endpoint set up canceled with status: " + status);
		debugLog.text += "Endpoint set up canceled with status: " + status + "\n";
	}

	/// <summary>
	/// Logging out clears logInInformation, so Authenticated and UserId return false and empty.
	/// </summary>
	public override void LEGOIDLoggedOutImplementation(string json)
	{
		Debug.Log(json);
		logInInformation = null;
		// The logout payload is parsed only for printing; nothing from it is kept.
		JsonObject jsonObject = JSonParser.Parse(json);
		jsonObject.Print();
		if (OnLogout != null)
		{
			// OnLogout fires after the data is cleared, so subscribers see Authenticated as false.
			OnLogout();
		}
	}

	public override void LEGOIDLogOutFailedImplementation(string error)
	{
		Debug.Log("Log out failed with error: " + error);
	}

	public override void LEGOIDLogOutCanceledImplementation(string status)
	{
		Debug.Log("Log out canceled with status: " + status);
	}

	public override void LEGOIDCurrentUserImplementation(string json)
	{
		Debug.Log("Current user information: " + json);
		// Replaces the stored data without raising OnLogin.
		logInInformation = JSonParser.Parse(json);
	}

	public override void LEGOIDCurrentUserFailedImplementation(string error)
	{
		Debug.Log("Current user information request failed with error: " + error);
	}

	public override void LEGOIDCurrentUserCanceledImplementation(string status)
	{
		Debug.Log("Current user information request canceled with status: " + status);
	}

	public override void LEGOIDGetRequestUpdateImplementation(string data)
	{
		// Errors while parsing or printing are caught, and only their stack trace is logged. The
		// parsed result is printed and then discarded.
		try
		{
			Debug.Log(data);
			JsonObject jsonObject = JSonParser.Parse(data);
			jsonObject.Print();
		} catch (Exception e)
		{
			Debug.Log(e.StackTrace);
		}
	}

	public override void LEGOIDGetRequestFailedImplementation(string error)
	{
		Debug.Log("Get request failed with error: " + error);
	}

	public override void LEGOIDGetProgressUpdateImplementation(string progress)
	{
		Debug.Log("Get Progress Update :" + progress);
	}

	public override void LEGOIDGetRequestCanceledImplementation(string status)
	{
		Debug.Log("Get request canceled with status: " + status);
	}

	public override void LEGOIDPostRequestUpdateImplementation(byte[] dataBytes)
	{
		//data set once per request
		string data = System.Text.Encoding.UTF8.GetString(dataBytes);
		// The UTF-8 decode runs before the try, so only parsing and printing are guarded.
		try
		{
			Debug.Log(data);
			JsonObject jsonObject = JSonParser.Parse(data);
			jsonObject.Print();
		} catch (Exception e)
		{
			Debug.Log(e.StackTrace);
		}
	}

	public override void LEGOIDPostRequestFailedImplementation(string error)
	{
		Debug.Log("Post request failed with error: " + error);
	}

	public override void LEGOIDPostProgressUpdateImplementation(string progress)
	{
		Debug.Log("Post Progress Update :" + progress);
	}

	public override void LEGOIDPostRequestCanceledImplementation(string status)
	{
		Debug.Log("Post request canceled with status: " + status);
	}

	public override void LEGOIDPostFileRequestUpdateImplementation(byte[] dataBytes)
	{
		//data set once per request
		string data = System.Text.Encoding.UTF8.GetString(dataBytes);
		// Same pattern as the post handler: decode outside the try, then print the parsed payload
		// and discard it.
		try
		{
			Debug.Log(data);
			JsonObject jsonObject = JSonParser.Parse(data);
			jsonObject.Print();
		} catch (Exception e)
		{
			Debug.Log(e.StackTrace);
		}
	}

	public override void LEGOIDPostFileRequestFailedImplementation(string error)
	{
		Debug.Log("Post files request failed with error: " + error);
	}

	public override void LEGOIDPostFileProgressUpdateImplementation(string progress)
	{
		Debug.Log("Post File Progress Update :" + progress);
	}

	public override void LEGOIDPostFileRequestCanceledImplementation(string status)
	{
		Debug.Log("Post files request canceled with status: " + status);
	}

	public override void LEGOIDGenericPostRequestUpdateImplementation(byte[] dataBytes)
	{
		//data set once per request
		string data = System.Text.Encoding.UTF8.GetString(dataBytes);
		// Same pattern again; nothing from the payload is stored.
		try
		{
			Debug.Log(data);
			JsonObject jsonObject = JSonParser.Parse(data);
			jsonObject.Print();
		} catch (Exception e)
		{
			Debug.Log(e.StackTrace);
		}
	}

	public override void LEGOIDGenericPostProgressUpdateImplementation(string progress)
	{
		Debug.Log("GenericPostProgressUpdate :" + progress);
	}

	public override void LEGOIDGenericPostRequestFailedImplementation(string error)
	{
		Debug.Log("GenericPostRequestFailed with error: " + error);
	}

	public override void LEGOIDGenericPostRequestCanceledImplementation(string status)
	{
		Debug.Log("GenericPostRequestCanceled with status: " + status);
	}

	public override void LEGOIDGenericViewLoadStartedImplementation()
	{
		Debug.Log("GenericWebViewStartedComplete");
	}

	public override void LEGOIDGenericViewLoadCompleteImplementation()
	{
		Debug.Log("GenericWebViewLoadComplete");
	}

	public override void LEGOIDGenericViewErrorImplementation(string message)
	{
		Debug.Log("GenericWebViewError: " + message);
	}

	public override void LEGOIDGenericViewClosedImplementation()
	{
		Debug.Log("GenericWebViewClosed");
	}

	public override void LEGOIDGetTextsUpdateImplementation(string keyValueJson)
	{
		// An empty payload logs a hint. In both branches the texts are only logged, not stored.
		if (keyValueJson == string.Empty)
		{
			Debug.Log("No content in texts - did you call endpoint configurator?");
		} else
		{
			Debug.Log("GetTextsUpdate: " + keyValueJson);
		}
	}

	public override void LEGOIDGetTextsFailedImplementation(string errorMessage)
	{
		Debug.Log("GetTextsFailed: " + errorMessage);
	}

	public override void LEGOIDSessionIDUpdateImplementation(string ssid)
	{
		Debug.Log("SessionIDUpdate");
		// The session id is passed only to OnGotSession subscribers; it is not kept here.
		if (OnGotSession != null)
		{
			OnGotSession(ssid);
		}
	}

	public override void LEGOIDNoSessionIDImplementation()
	{
		Debug.Log("NoSessionID");
		// Shares OnLoginError with a failed login and missing cookies, so subscribers cannot tell
		// these cases apart.
		if (OnLoginError != null)
		{
			OnLoginError();
		}
	}

	public override void LEGOIDCookiesUpdateImplementation(string cookies)
	{
		Debug.Log("Cookie values received.");
		if (OnGotCookie != null)
		{
			// The cookie string is forwarded unchanged to subscribers and not kept here.
			OnGotCookie(cookies);
		}
	}

	public override void LEGOIDNoCookiesImplementation()
	{
		Debug.Log("No cookie values present.");
		if (OnLoginError != null)
		{
			OnLoginError();
		}
	}

	public override void LEGOIDCancelAllRequestsImplementation(string status)
	{
		Debug.Log("CancelAllRequests With Status: " + status);
	}

	public override void LEGOSDKLegalPrivacyPolicyFailedImplementation()
	{
		Debug.Log("PrivacyPolicyFailed");
	}

	public override void LEGOSDKLegalPrivacyPolicyDismissedImplementation()
	{
		Debug.Log("PrivacyPolicyDismissed");
	}

	public override void LEGOSDKLegalCookiePolicyFailedImplementation()
	{
		Debug.Log("CookiePolicyFailed");
	}

	public override void LEGOSDKLegalCookiePolicyDismissedImplementation()
	{
		Debug.Log("Cookie Policy Dismissed");
	}

	public override void LEGOSDKLegalTermsOfUseFailedImplementation()
	{
		Debug.Log("TERMSOFUSEOFLEGOAPPSFailed");
	}

	public override void LEGOSDKLegalTermsOfUseDismissedImplementation()
	{
		Debug.Log("Terms Of Use In Apps Dismissed");
	}

	public override void LEGOSDKLegalParentalGateCompletedImplementation(string completed)
	{
		// int.Parse throws FormatException on non-numeric input. Example: "1" logs
		// "ParentalGateCompleted true" and raises OnParentalGate(true); "0" or "2" give false.
		string result = int.Parse(completed) == 1 ? "true" : "false";
		string answer = "ParentalGateCompleted " + result;
		Debug.Log(answer);
		if (OnParentalGate != null)
		{
			OnParentalGate(int.Parse(completed) == 1);
		}
	}

	public override void LEGOSDKLegalParentalGateFailedImplementation()
	{
		// No event is raised here, so OnParentalGate subscribers hear only about completed gates.
		Debug.Log("Parental gate failed..");
	}

	public override void Init()
	{
		
		// Init does nothing but register the callback target.
		InitCallbacks();
	}

	public void InitCallbacks()
	{
		// Passes this GameObject's current name and the inherited methodName field. Renaming the
		// object changes what is registered.
		LEGOSDKFacade.Instance.SetUpCallbackParameters(gameObject.name, methodName);
	}
}
