using UnityEngine;
using Xunit;

// Job 33 (parental gate then legal page): the game's own sign-in code against the servers and sign-in stand-ins. The
// sign-in is in SignInTest, the config in ConfigTest; the gallery's calls are in GalleryTest and PublishTest.
[Collection("Engine")]
public class OnlineServicesTest : MediaScene
{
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
