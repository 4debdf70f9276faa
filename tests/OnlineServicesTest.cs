using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 5, 30, 31, 33 (sign-in, parental gate then legal page): the game's own config, sign-in and gallery code against the servers and sign-in stand-ins.
[Collection("Engine")]
public class OnlineServicesTest : IDisposable
{
	readonly GameServerStandIn m_server = new GameServerStandIn();
	readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "online-test-" + Guid.NewGuid().ToString("N"));

	public OnlineServicesTest()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = m_dataPath;
		m_server.Start();
		WWW.ServerUrl = m_server.Url;
		LEGOSDKFacade.SignInUser = "Ann|pub-7|SID=c00kie|sess-42";
	}

	public void Dispose()
	{
		WWW.ServerUrl = null;
		LEGOSDKFacade.SignInUser = null;
		LEGOSDKFacade.ParentalGateAnswer = null;
		m_server.Stop();
		EngineHost.Reset();
		if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
	}

	/// <summary>Steps frames until the condition holds; the servers answer in real time.</summary>
	static void Until(Func<bool> condition)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
			EngineHost.Step();
			Thread.Sleep(1);
		}
	}

	/// <summary>The scene's sign-in object: the callback handler and LegoIDLogin with the fields they read.</summary>
	static LegoIDLogin StartSignIn()
	{
		GameObject go = new GameObject("LegoIDLogin");
		go.SetActive(false);
		Text debugLog = new GameObject("DebugLog").AddComponent<Text>();
		go.AddComponent<LEGOIDCallback>().debugLog = debugLog;
		LegoIDLogin login = go.AddComponent<LegoIDLogin>();
		login.debugLog = debugLog;
		login.loginPopup = new GameObject("LoginPopup");
		login.loginPopupBackground = new GameObject("LoginPopupBackground");
		go.SetActive(true);
		return login;
	}

	static ConfigManager StartConfig()
	{
		return new GameObject("ConfigManager").AddComponent<ConfigManager>();
	}

	static LegoIDLogin SignIn()
	{
		LegoIDLogin login = StartSignIn();
		StartConfig();
		Until(() => LEGOSDKFacade.Instance.IsSetUp);
		bool signedIn = false;
		login.OnLogin += () => signedIn = true;
		login.login();
		Until(() => signedIn);
		return login;
	}

	static LegoApi StartApi()
	{
		GameObject go = new GameObject("LegoApi");
		go.SetActive(false);
		LegoApi api = go.AddComponent<LegoApi>();
		api.loadingCanvas = new GameObject("Loading");
		api.errorCanvas = new GameObject("Error");
		api.droidBackgroundError = new GameObject("ErrorBackground").AddComponent<DroidBackground>();
		go.SetActive(true);
		return api;
	}

	static void Publish(LegoApi api, string title, string description)
	{
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "ship.png"), new Texture2D(2, 2).EncodeToPNG());
		bool published = false;
		LegoApi.OnPublishCompleteEvent done = () => published = true;
		api.OnPublishComplete += done;
		api.publishPhoto("/ship.png", title, description);
		Until(() => published);
		api.OnPublishComplete -= done;
	}

	static List<GalleryItem> Albums(LegoApi api)
	{
		List<GalleryItem> albums = null;
		LegoApi.OnGetAlbumsEvent got = items => albums = new List<GalleryItem>(items);
		api.OnGetAlbums += got;
		api.getAlbums();
		Until(() => albums != null);
		api.OnGetAlbums -= got;
		return albums;
	}

	static List<GalleryItem> MyAlbums(LegoApi api)
	{
		List<GalleryItem> albums = null;
		LegoApi.OnGetMyAlbumsEvent got = items => albums = new List<GalleryItem>(items);
		api.OnGetMyAlbums += got;
		api.getMyAlbums();
		Until(() => albums != null);
		api.OnGetMyAlbums -= got;
		return albums;
	}

	[Fact]
	public void ConfigFromTheServerStoresItsEndpoints()
	{
		// Subscribed before Awake starts the load: an answer may come within that frame.
		GameObject go = new GameObject("ConfigManager");
		go.SetActive(false);
		ConfigManager config = go.AddComponent<ConfigManager>();
		bool loaded = false;
		config.OnConfigLoaded += () => loaded = true;
		go.SetActive(true);
		Until(() => loaded);

		string url = m_server.Url;
		Assert.Equal(url + "/api/v1", config.getGalleryUrl());
		Assert.Equal(url + "/v3", config.getLikeUrl());
		Assert.Equal(url + "/api/v2", config.getCommentsUrl());
		Assert.Equal(url + "/services/contentpromotionapi", config.getVideoListUrl());
		Assert.Equal(url + "/mediaplayer/api/video.json", config.getVideoDetailUrl());
		Assert.Equal(url + "/account/apiconfigservice", config.getLegoIDEndpointConfiguration());
		Assert.Equal("builder-app", config.getSystem());
		Assert.Equal("builder", config.getLegoIDExperience());
	}

	[Fact]
	public void SignInStoresUserCookieAndSessionAndSignOutClearsThem()
	{
		LegoIDLogin login = SignIn();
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
		Until(() => states.Count > 0);
		Assert.Equal(new[] { false }, states.ToArray());
	}

	[Fact]
	public void LegalPageOpensOnlyAfterTheParentalGateIsPassed()
	{
		LegoIDLogin login = StartSignIn();
		LEGOSDKFacade.ParentalGateAnswer = "0";
		login.showTerms();
		EngineHost.Run(5);
		Assert.Null(LEGOSDKFacade.Instance.PresentedPage);

		LEGOSDKFacade.ParentalGateAnswer = "1";
		login.showTerms();
		Until(() => LEGOSDKFacade.Instance.PresentedPage != null);
		Assert.Equal("TermsOfUse LEGO_enUS", LEGOSDKFacade.Instance.PresentedPage);
	}

	[Fact]
	public void PublishedPhotoIsListedInTheAlbums()
	{
		SignIn();
		LegoApi api = StartApi();
		Publish(api, "Red Five", "Fast and red");

		GalleryItem album = Assert.Single(Albums(api));
		Assert.Equal("Red Five", album.title);
		Assert.Equal("Fast and red", album.description);
		Assert.Equal("pub-7", album.author);
		Assert.False(api.errorCanvas.activeSelf);
	}

	[Fact]
	public void LikeRaisesTheCountAndCommentIsListed()
	{
		SignIn();
		LegoApi api = StartApi();
		bool liked = false, commented = false;
		api.OnPostedLike += () => liked = true;
		api.OnPostedComment += () => commented = true;
		api.postLike("video-1", "Video");
		api.postComment("video-1", "Great flight");
		Until(() => liked && commented);

		int likes = -1;
		List<CommentItem> comments = null;
		api.OnGetLikes += n => likes = n;
		api.OnGetComments += items => comments = items;
		api.getLikes("video-1");
		api.getComments("video-1");
		Until(() => likes >= 0 && comments != null);
		Assert.Equal(1, likes);
		Assert.Equal("Great flight", Assert.Single(comments).comment);
	}

	[Fact]
	public void RejectedAlbumIsOnlyInMyAlbumsUntilDeleted()
	{
		SignIn();
		LegoApi api = StartApi();
		Publish(api, "Red Five", "Fast and red");
		string id = Assert.Single(MyAlbums(api)).id;

		m_server.Moderate(id, "Rejected", "Not a ship");
		Assert.Empty(Albums(api));
		GalleryItem mine = Assert.Single(MyAlbums(api));
		Assert.Equal("Rejected", mine.moderationStatus);
		Assert.Equal("Not a ship", mine.reason);

		bool deleted = false;
		api.OnDeleteAlbum += () => deleted = true;
		api.deleteAlbum(id);
		Until(() => deleted);
		Assert.Empty(MyAlbums(api));
	}
}
