using Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 33 (sign-in) through the settings button: a cancelled sign-in changes nothing, a sign-in without a cookie fails,
// a full one turns the label to log out, the next press logs out (the legal pages are in SettingsTest). Then the
// sign-in gates of the gallery: "my uploads", a like and a comment asked for while logged out (the last two twice)
// wait for the sign-in and then go through once.
[Collection("Engine")]
public class SignInTest : MediaScene
{
	static string LastSignInResult()
	{
		Flurry.Event e = Flurry.Events.FindLast(x => x.Name == AnalyticsManager.EVENT_LEGO_ID);
		return e == null ? null : e.Parameters[AnalyticsManager.PARAM_LOGGED_IN_SUCCESS];
	}

	[Fact]
	public void TheSettingsButtonSignsInAndOut()
	{
		LegoIDLogin login = StartServices();
		// The shipped languages name English with the code the game's language maps use.
		Assert.Equal("en-us", LocalizationManager.Instance.getCurrentLanguageISOCode());
		Button button = UiButton("LegoIDButton");
		Text label = Ui<Text>("Label", button.transform);
		login.LegoIDButton = button;
		Assert.Equal("LOG IN", label.text);

		LEGOSDKFacade.SignInUser = null;
		button.onClick.Invoke();
		EngineHost.Run(5);
		Assert.False(login.isLoggedIn());
		LEGOSDKFacade.SignInUser = "Ann|pub-7";
		Flurry.Events.Clear();
		button.onClick.Invoke();
		CoreScene.Until(() => LastSignInResult() == "false");
		Assert.False(login.isLoggedIn());

		LEGOSDKFacade.SignInUser = "Ann|pub-7|SID=c00kie|sess-42";
		button.onClick.Invoke();
		CoreScene.Until(() => login.isLoggedIn());
		Assert.Equal("LOG OUT ANN", label.text);
		Assert.Equal("true", LastSignInResult());
		button.onClick.Invoke();
		Assert.False(login.isLoggedIn());
		Assert.Equal("", login.getCookie());
		Assert.Equal("", login.getSessionId());
		CoreScene.Until(() => label.text == "LOG IN");
	}

	[Fact]
	public void GalleryActionsAskedForLoggedOutWaitForTheSignIn()
	{
		CoreScene.FirstScene(); // the sign-in popup the start builds
		LegoIDLogin login = LegoIDLogin.instance;
		CoreScene.Until(() => LEGOSDKFacade.Instance.IsSetUp);
		SignIn(login);
		LegoApi api = StartApi();
		System.IO.File.WriteAllBytes(DataPath + "/ship.png", new Texture2D(4, 2).EncodeToPNG());
		bool published = false;
		api.OnPublishComplete += () => published = true;
		api.publishPhoto("/ship.png", "Mine", "My ship");
		CoreScene.Until(() => published);
		login.logout();

		Gallery gallery = OpenGallery();
		CoreScene.Until(() => Thumbs(gallery).Length == 1 && !LegoApi.instance.loadingCanvas.activeSelf);
		GalleryThumb thumb = Thumbs(gallery)[0];
		// The like and the comment are each asked for twice, as after a closed popup.
		thumb.likeButton.GetComponent<Button>().onClick.Invoke();
		thumb.likeButton.GetComponent<Button>().onClick.Invoke();
		thumb.clickThumb();
		gallery.galleryComments.showComments();
		CoreScene.Until(() => gallery.galleryComments.commentsCanvas.activeSelf);
		gallery.galleryComments.inputComment.text = "First!";
		gallery.galleryComments.submitComment();
		gallery.galleryComments.submitComment();
		gallery.selectCategory("MY UPLOADS");
		Assert.True(login.loginPopup.activeSelf);
		EngineHost.Run(5);
		Assert.Equal(0, thumb.likeButton.likes);
		Assert.False(gallery.galleryComments.commentPostedText.activeSelf);

		SignIn(login);
		CoreScene.Until(() => thumb.likeButton.likes == 1 && gallery.galleryComments.commentPostedText.activeSelf);
		// "My uploads" adds the user's albums and hides the public list.
		CoreScene.Until(() => Thumbs(gallery).Length == 1 && Thumbs(gallery)[0] != thumb);
		Assert.Equal("Mine", Thumbs(gallery)[0].textTitle.text);
		// Each went through once.
		Assert.Equal(1, thumb.likeButton.likes);
		gallery.galleryComments.showComments();
		CoreScene.Until(() => gallery.galleryComments.commentContainer.childCount > 0);
		EngineHost.Run(30);
		Assert.Equal(1, gallery.galleryComments.commentContainer.childCount);
	}
}
