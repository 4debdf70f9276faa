/*
 * Builds the videos screen by hand in OpenVideos, linking VideoLoader and Videos to each other and
 * to UI objects made by the MediaScene helpers. Services are started and sometimes signed in
 * first; lists, thumbnails, likes and video details then arrive asynchronously, so tests wait with
 * CoreScene.Until before asserting. Server.Stop before opening makes the list fail, and after the
 * list has loaded it makes only the details request fail.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 32 (videos): the category list and each category's videos come from the servers stand-in as thumbs with their
// like counts; a category filters them; a thumb plays its video, which pauses, seeks, is liked, plays to its end and
// plays again; each thumb shows its own video's likes; a failed list shows the error view, and failed video details
// hide the loading again.
[Collection("Engine")]
public class VideosTest : MediaScene
{
	static VideoLoader OpenVideos()
	{
		StartApi();
		GameObject go = new GameObject("Videos");
		go.SetActive(false);
		VideoLoader loader = go.AddComponent<VideoLoader>();
		Videos videos = go.AddComponent<Videos>();
		loader.videos = videos;
		videos.videoLoader = loader;
		loader.errorView = new GameObject("Error");
		loader.droidBackgroundError = Ui<DroidBackground>("ErrorDroid");
		loader.loadingView = new GameObject("Loading");
		// The prefab's fields are filled here; loader.thumbPrefab is then the source of one thumb
		// per video.
		VideoThumb thumb = Prefab<VideoThumb>("VideoThumb");
		thumb.rectTransform = (RectTransform)thumb.transform;
		thumb.textDescription = Ui<Text>("Description", thumb.transform);
		thumb.imageThumb = Ui<RawImage>("Image", thumb.transform);
		thumb.imageThumb.rectTransform.sizeDelta = new Vector2(900, 600);
		thumb.likeButton = Like("Like", thumb.transform);
		loader.thumbPrefab = thumb.gameObject;
		loader.viewPort = Ui<RectTransform>("ViewPort");
		loader.viewPort.sizeDelta = new Vector2(2560, 600);
		loader.contentHolder = videos.contentHolder = Ui<RectTransform>("Content", loader.viewPort);
		// One DropdownButton serves as both the loader's category selector and the player's
		// dropdown.
		loader.categorySelect = videos.dropdown = UiButton("Categories").gameObject.AddComponent<DropdownButton>();
		loader.videoScrollView = loader.viewPort.gameObject.AddComponent<VideoScrollView>();

		videos.videoUI = new GameObject("VideoUI");
		videos.mediaPlayer = new GameObject("MediaPlayer").AddComponent<MediaPlayerCtrl>();
		videos.videoTexture = Ui<RawImage>("VideoTexture");
		videos.videoLoading = new GameObject("VideoLoading");
		videos.slider = Ui<Slider>("Slider");
		// With a 0 to 100 slider, moving it to 50 gives a seek position of 5000 in the test below.
		videos.slider.maxValue = 100;
		videos.btnSound = UiButton("Sound");
		videos.btnPlay = UiButton("Play");
		videos.texPlay = new Sprite();
		videos.texPause = new Sprite();
		videos.likeButton = Like("VideoLike");
		videos.likeButton.likeType = LikeType.VIDEO;
		videos.videoControls = Ui<CanvasGroup>("Controls");
		go.SetActive(true);
		return loader;
	}

	static VideoThumb[] Thumbs(VideoLoader loader)
	{
		return loader.contentHolder.GetComponentsInChildren<VideoThumb>();
	}

	[Fact]
	public void AVideoIsListedFilteredPlayedPausedSeekedLikedAndReplayed()
	{
		SignIn(StartServices());
		VideoLoader loader = OpenVideos();
		Videos videos = loader.videos;
		CoreScene.Until(() => Thumbs(loader).Length == 3 && Array.TrueForAll(Thumbs(loader), t => t.imageThumb.texture != null));
		Assert.Equal(new[] { "SHIPS", "DROIDS" }, loader.categorySelect.items);
		Assert.False(loader.loadingView.activeSelf);
		Assert.Contains("Droid at work", Array.ConvertAll(Thumbs(loader), t => t.textDescription.text));

		loader.categorySelect.GetComponent<Button>().onClick.Invoke();
		// Opening the dropdown and taking its second entry, DROIDS, leaves a single thumb,
		// video-3, with no likes.
		loader.categorySelect.transform.Find("Dropdown List").GetChild(1).GetComponent<Button>().onClick.Invoke();
		VideoThumb droid = Assert.Single(Thumbs(loader));
		Assert.Equal("video-3", droid.videoId);
		Assert.Equal("0", droid.likeButton.textLikes.text);

		// The loading view shows at once and must be gone within 40 frames after playback starts.
		droid.playVideo();
		Assert.True(videos.videoLoading.activeSelf);
		CoreScene.Until(() => videos.mediaPlayer.isMoviePlaying());
		Assert.True(videos.videoUI.activeSelf);
		Assert.EndsWith("/files/video-3.mp4", videos.mediaPlayer.m_strFileName);
		EngineHost.Run(40);
		Assert.False(videos.videoLoading.activeSelf);

		videos.clickPlayButton();
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, videos.mediaPlayer.GetCurrentState());
		Assert.Same(videos.texPlay, videos.btnPlay.image.sprite);
		videos.startSliderDrag();
		videos.slider.value = 50;
		videos.stopSliderDrag();
		Assert.Equal(5000, videos.mediaPlayer.GetSeekPosition());
		// A frame later the slider still reads 50 and is not reset by the playing position.
		EngineHost.Step();
		Assert.Equal(50f, videos.slider.value);
		videos.clickPlayButton();
		Assert.True(videos.mediaPlayer.isMoviePlaying());

		videos.likeButton.GetComponent<Button>().onClick.Invoke();
		CoreScene.Until(() => videos.likeButton.likes == 1);

		EngineHost.Run(30, 0.2f);
		Assert.True(videos.mediaPlayer.isEnded());
		Assert.Same(videos.texPlay, videos.btnPlay.image.sprite);
		// Playing an ended video starts again below one second.
		videos.clickPlayButton();
		CoreScene.Until(() => videos.mediaPlayer.isMoviePlaying());
		Assert.Equal(0, videos.mediaPlayer.GetSeekPosition() / 1000);

		videos.stopMovie();
		Assert.False(videos.videoUI.activeSelf);
	}

	[Fact]
	public void EachThumbShowsTheLikesOfItsOwnVideo()
	{
		SignIn(StartServices());
		bool posted = false;
		// The like for video-2 is posted before the screen opens, so exactly one thumb should show
		// 1.
		StartApi().OnPostedLike += () => posted = true;
		LegoApi.instance.postLike("video-2", "Video");
		CoreScene.Until(() => posted);

		// The three thumbs ask for their likes at once.
		VideoLoader loader = OpenVideos();
		CoreScene.Until(() => Array.Exists(Thumbs(loader), t => t.videoId == "video-2" && t.getLikes() == 1));
		// Ten more frames let any late like reply land before every thumb is checked against its
		// own video.
		EngineHost.Run(10);
		Assert.All(Thumbs(loader), t => Assert.Equal(t.videoId == "video-2" ? 1 : 0, t.getLikes()));
	}

	[Fact]
	public void AVideoWhoseDetailsFailHidesTheLoadingAgain()
	{
		StartServices();
		VideoLoader loader = OpenVideos();
		CoreScene.Until(() => Thumbs(loader).Length == 3);
		// Stopping after the thumbs load makes only the details request fail; the loading view
		// must hide again with no player shown.
		Server.Stop();
		Thumbs(loader)[0].playVideo();
		Assert.True(loader.videos.videoLoading.activeSelf);
		CoreScene.Until(() => !loader.videos.videoLoading.activeSelf);
		Assert.False(loader.videos.videoUI.activeSelf);
	}

	[Fact]
	public void AFailedVideoListShowsTheErrorView()
	{
		StartServices();
		// Stopped before opening, the list fails: loading hides, the error view shows with no
		// thumbs, and closeErrorView hides it.
		Server.Stop();
		VideoLoader loader = OpenVideos();
		EngineHost.Step();
		CoreScene.Until(() => !loader.loadingView.activeSelf);
		Assert.True(loader.errorView.activeSelf);
		Assert.Empty(Thumbs(loader));
		loader.closeErrorView();
		Assert.False(loader.errorView.activeSelf);
	}
}
