using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 33 (sign-in, parental gate then legal page): the game's own sign-in code against the servers and sign-in
// stand-ins. The config is in ConfigTest; the gallery's calls are in GalleryTest and PublishTest.
[Collection("Engine")]
public class OnlineServicesTest : MediaScene
{
	[Fact]
	public void SignInStoresUserCookieAndSessionAndSignOutClearsThem()
	{
		LegoIDLogin login = StartServices();
		SignIn(login);
		Assert.True(login.isLoggedIn());
		Assert.Equal("Ann", login.getUserName());
		Assert.Equal("pub-7", login.getUserId());
		Assert.Equal("SID=c00kie", login.getCookie());
		Assert.Equal("sess-42", login.getSessionId());

		var states = new List<bool>();
		login.LoginStateUpdated += state => states.Add(state);
		login.logout();
		Assert.False(login.isLoggedIn());
		Assert.Equal("", login.getCookie());
		Assert.Equal("", login.getSessionId());
		CoreScene.Until(() => states.Count > 0);
		Assert.Equal(new[] { false }, states.ToArray());
	}

	[Fact]
	public void LegalPageOpensOnlyAfterTheParentalGateIsPassed()
	{
		LegoIDLogin login = StartServices();
		// The gate failed (no answer), then answered wrongly.
		login.showTerms();
		EngineHost.Run(5);
		Assert.Null(LEGOSDKFacade.Instance.PresentedPage);
		LEGOSDKFacade.ParentalGateAnswer = "0";
		login.showTerms();
		EngineHost.Run(5);
		Assert.Null(LEGOSDKFacade.Instance.PresentedPage);

		LEGOSDKFacade.ParentalGateAnswer = "1";
		login.showTerms();
		CoreScene.Until(() => LEGOSDKFacade.Instance.PresentedPage != null);
		Assert.Equal("TermsOfUse LEGO_enUS", LEGOSDKFacade.Instance.PresentedPage);
	}
}
