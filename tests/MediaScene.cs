using System;
using System.IO;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The objects the photo, gallery, video and sign-in scenes hold, built as the scenes would, with the servers and
/// sign-in stand-ins behind them. Dispose ends the servers stand-in and removes the data folder.
/// </summary>
public class MediaScene : IDisposable
{
	public readonly GameServerStandIn Server = new GameServerStandIn();
	public readonly string DataPath = CoreScene.NewDataPath("media-test");

	public MediaScene()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = DataPath;
		// The photo list is a lazy singleton read from the data folder: a new folder needs a new list.
		CoreScene.Forget(typeof(PhotoManager));
		Server.Start();
		WWW.ServerUrl = Server.Url;
		LEGOSDKFacade.SignInUser = "Ann|pub-7|SID=c00kie|sess-42";
	}

	public void Dispose()
	{
		WWW.ServerUrl = null;
		LEGOSDKFacade.SignInUser = null;
		LEGOSDKFacade.ParentalGateAnswer = null;
		Server.Stop();
		CoreScene.Delete(DataPath);
	}

	public static T Ui<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static Button UiButton(string name, Transform parent = null)
	{
		Button button = Ui<Button>(name, parent);
		button.targetGraphic = button.gameObject.AddComponent<Image>();
		return button;
	}

	/// <summary>The persistent services: sounds, navigation, config and the sign-in object with its popup.</summary>
	public LegoIDLogin StartServices()
	{
		new GameObject("SoundManager").AddComponent<SoundManager>();
		CoreScene.StartGameState();
		LegoIDLogin login = CoreScene.SignInServices();
		login.droidBackground = Ui<DroidBackground>("LoginDroid");
		// Set up once the config has come; the language sheet it names follows.
		CoreScene.Until(() => LEGOSDKFacade.Instance.IsSetUp && I2.Loc.LocalizationManager.GetAllLanguages().Count > 0);
		return login;
	}

	public static void SignIn(LegoIDLogin login)
	{
		bool signedIn = false;
		LegoIDLogin.OnLoginEvent done = () => signedIn = true;
		login.OnLogin += done;
		login.login();
		CoreScene.Until(() => signedIn);
		login.OnLogin -= done;
	}

	/// <summary>The scene's LegoApi with its loading and error canvases.</summary>
	public static LegoApi StartApi()
	{
		GameObject go = new GameObject("LegoApi");
		go.SetActive(false);
		LegoApi api = go.AddComponent<LegoApi>();
		api.loadingCanvas = new GameObject("Loading");
		api.errorCanvas = new GameObject("Error");
		api.droidBackgroundError = Ui<DroidBackground>("ErrorDroid");
		go.SetActive(true);
		return api;
	}

	/// <summary>A saved photo as the booth leaves it: a PNG under the data folder listed in PhotoManager.</summary>
	public string AddPhoto(string name, int width, int height)
	{
		File.WriteAllBytes(DataPath + "/" + name, new Texture2D(width, height).EncodeToPNG());
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "/" + name });
		return "/" + name;
	}

	/// <summary>Waits until the navigation has loaded the scene (through "Empty").</summary>
	public static void LoadedLevel(string level)
	{
		CoreScene.Until(() => Application.loadedLevelName == level && !GameStateManager.instance.IsCurrentlyLoading);
	}
	/// <summary>A prefab: kept under an inactive holder so only its copies come to life.</summary>
	public static T Prefab<T>(string name) where T : Component
	{
		GameObject holder = new GameObject(name + " (prefab)");
		holder.SetActive(false);
		return Ui<T>(name, holder.transform);
	}

	public static LikeButton Like(string name, Transform parent = null)
	{
		Button button = UiButton(name, parent);
		button.gameObject.SetActive(false);
		LikeButton like = button.gameObject.AddComponent<LikeButton>();
		like.textLikes = Ui<Text>("Count", button.transform);
		button.gameObject.SetActive(true);
		return like;
	}

	/// <summary>The gallery scene: its LegoApi, the thumb grid in a 1500-high view, the category dropdown, the detail view
	/// and the comments panel.</summary>
	public static Gallery OpenGallery()
	{
		StartApi();
		GameObject go = new GameObject("Gallery");
		go.SetActive(false);
		Gallery gallery = go.AddComponent<Gallery>();
		GalleryThumb thumb = Prefab<GalleryThumb>("GalleryThumb");
		thumb.thumbNail = Ui<RawImage>("Image", thumb.transform);
		thumb.textTitle = Ui<Text>("Title", thumb.transform);
		thumb.likeButton = Like("Like", thumb.transform);
		thumb.pendingDisplay = new GameObject("Pending");
		thumb.pendingDisplay.transform.SetParent(thumb.transform);
		thumb.rejectedDisplay = new GameObject("Rejected");
		thumb.rejectedDisplay.transform.SetParent(thumb.transform);
		gallery.thumbPrefab = thumb.gameObject;
		gallery.viewPort = Ui<RectTransform>("ViewPort");
		gallery.viewPort.sizeDelta = new Vector2(2560, 1500);
		gallery.contentHolder = Ui<RectTransform>("Content", gallery.viewPort);
		gallery.dropdown = UiButton("Dropdown").gameObject.AddComponent<DropdownButton>();
		gallery.dropdown.items = new[] { "RECENT", "MOST LIKED", "MY UPLOADS" };
		gallery.dropdown.label = Ui<Text>("Label", gallery.dropdown.transform);
		gallery.btnAdd = new GameObject("Add");
		gallery.detailView = Ui<RectTransform>("Detail").gameObject;
		((RectTransform)gallery.detailView.transform).sizeDelta = new Vector2(2560, 1440);
		gallery.socialActions = new GameObject("SocialActions");
		gallery.detailInfoView = new GameObject("DetailInfo");
		gallery.detailImage = Ui<RawImage>("DetailImage", gallery.detailView.transform);
		gallery.dropdownFaded = new GameObject("Faded");
		gallery.detailTitle = Ui<Text>("DetailTitle");
		gallery.detailText = Ui<Text>("DetailText");
		gallery.detailAuthor = Ui<Text>("DetailAuthor");
		gallery.detailDate = Ui<Text>("DetailDate");
		gallery.detailLikeButton = Like("DetailLike", gallery.detailView.transform);
		gallery.detailComments = new GameObject("DetailComments");
		gallery.detailLikes = new GameObject("DetailLikes");
		gallery.rejectedPanel = new GameObject("RejectedPanel");
		gallery.rejectedText = Ui<Text>("RejectedText");
		gallery.deleteRejected = new GameObject("DeleteRejected");
		gallery.btnDeleteRejected = new GameObject("BtnDeleteRejected");

		GalleryComments comments = Ui<GalleryComments>("Comments");
		comments.gallery = gallery;
		comments.textComments = Ui<Text>("CommentCount");
		comments.commentsCanvas = new GameObject("CommentsCanvas");
		comments.postCommentsCanvas = new GameObject("PostCommentsCanvas");
		GalleryComment row = Prefab<GalleryComment>("Comment");
		row.textComment = Ui<Text>("Text", row.transform);
		row.textInfo = Ui<Text>("Info", row.transform);
		comments.commentPrefab = row.gameObject;
		comments.commentContainer = Ui<RectTransform>("CommentContainer");
		comments.inputComment = Ui<InputField>("Input");
		comments.btnSubmitComment = UiButton("Submit");
		comments.commentPostedText = new GameObject("Posted");
		comments.commentScrollview = Ui<RectTransform>("CommentScroll");
		gallery.galleryComments = comments;
		go.SetActive(true);
		return gallery;
	}

	public static GalleryThumb[] Thumbs(Gallery gallery)
	{
		return gallery.contentHolder.GetComponentsInChildren<GalleryThumb>();
	}
}
