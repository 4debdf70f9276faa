using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 29 (photos viewer): the saved photos are listed newest first, scrolling loads the textures near the current one,
// the current photo is deleted from the list and its file, saved to the device folder, and publishing asks for a
// sign-in first, then opens the publish scene.
[Collection("Engine")]
public class PhotosTest : MediaScene
{
	/// <summary>The viewer scene: a sideways scroll of thumbs (1700 wide each) in a 2560x1440 view.</summary>
	static Photos OpenPhotos()
	{
		Photos photos = Ui<Photos>("Photos");
		((RectTransform)photos.transform).sizeDelta = new Vector2(2560, 1440);
		ScrollRect scroll = Ui<ScrollRect>("Scroll", photos.transform);
		((RectTransform)scroll.transform).sizeDelta = new Vector2(2560, 1440);
		RectTransform content = Ui<RectTransform>("Content", scroll.transform);
		content.anchorMin = content.anchorMax = content.pivot = new Vector2(0, 0.5f);
		content.sizeDelta = new Vector2(3 * 1700, 1440);
		scroll.content = content;
		scroll.vertical = false;
		photos.scrollRectThumbs = scroll;
		photos.thumbContentHolder = content;
		SnapScrollList snap = scroll.gameObject.AddComponent<SnapScrollList>();
		snap.m_scrollRect = scroll;
		snap.Vertical.Value = false;
		photos.snapScrollList = snap;
		photos.btnBar = new GameObject("ButtonBar");
		photos.btnClose = UiButton("Close");
		photos.btnCloseDetail = UiButton("CloseDetail");
		photos.noPhotos = new GameObject("NoPhotos");
		photos.noPhotos.SetActive(false);
		photos.deleteCanvas = Ui<Canvas>("DeleteCanvas");
		photos.snapShot = new GameObject("CaptureAndSave").AddComponent<CaptureAndSave>();

		// The thumb prefab: kept under an inactive holder so only its copies come to life.
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		PhotoThumb thumb = Ui<PhotoThumb>("PhotoThumb", holder.transform);
		thumb.gameObject.AddComponent<LayoutElement>();
		thumb.thumbImage = Ui<RawImage>("Thumb", thumb.transform);
		thumb.detailImageContainer = Ui<RectTransform>("DetailContainer", thumb.transform).gameObject;
		thumb.detailImage = Ui<RawImage>("Detail", thumb.detailImageContainer.transform);
		photos.photoThumbPrefab = thumb.transform;
		EngineHost.Run(2);
		return photos;
	}

	static PhotoThumb[] Thumbs(Photos photos)
	{
		return photos.thumbContentHolder.GetComponentsInChildren<PhotoThumb>();
	}

	[Fact]
	public void PhotosAreBrowsedDeletedSavedToTheDeviceAndPublishedAfterSignIn()
	{
		LegoIDLogin login = StartServices();
		AddPhoto("oldest.png", 40, 20);
		AddPhoto("middle.png", 30, 20);
		string newest = AddPhoto("newest.png", 20, 20);
		Photos photos = OpenPhotos();

		PhotoThumb[] thumbs = Thumbs(photos);
		Assert.Equal(new[] { "/newest.png", "/middle.png", "/oldest.png" }, System.Array.ConvertAll(thumbs, t => t.imagePath));
		Assert.True(photos.btnBar.activeSelf);
		Assert.False(photos.noPhotos.activeSelf);

		// The pages sit at 0, 0.5 and 1: halfway is the middle photo.
		photos.scrollRectThumbs.horizontalNormalizedPosition = 0.5f;
		EngineHost.Step();
		Assert.Equal(1, photos.CurrentIndexThumbs);

		// Scrolled to the end: the oldest photo is the current one and the window of textures around it is loaded.
		photos.scrollRectThumbs.horizontalNormalizedPosition = 1;
		EngineHost.Step();
		Assert.Equal(2, photos.CurrentIndexThumbs);
		Assert.Equal(40, thumbs[2].thumbImage.texture.width);
		Assert.NotNull(thumbs[0].thumbImage.texture);

		// The detail view widens every thumb and swaps the button bar for the close-detail button.
		thumbs[2].EnableDetail(true);
		Assert.True(photos.btnCloseDetail.gameObject.activeSelf);
		Assert.False(photos.btnBar.activeSelf);
		Assert.Equal(2560, thumbs[0].GetComponent<LayoutElement>().preferredWidth);
		Assert.True(thumbs[0].detailImageContainer.activeSelf);
		thumbs[2].EnableDetail(false);
		Assert.True(photos.btnBar.activeSelf);

		photos.addToAlbum();
		string saved = Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Gallery")));
		Texture2D savedImage = new Texture2D(1, 1);
		savedImage.LoadImage(File.ReadAllBytes(saved));
		Assert.Equal(40, savedImage.width);

		// Back at the start, the newest photo is deleted after the confirmation.
		photos.scrollRectThumbs.horizontalNormalizedPosition = 0;
		EngineHost.Step();
		photos.deletePhoto();
		Assert.True(photos.deleteCanvas.gameObject.activeSelf);
		photos.deletePhotoFromList();
		EngineHost.Run(10);
		Assert.False(photos.deleteCanvas.gameObject.activeSelf);
		Assert.False(File.Exists(DataPath + newest));
		Assert.Equal(new[] { "/oldest.png", "/middle.png" }, PhotoManager.Instance.getPhotos().ConvertAll(p => p.filename).ToArray());
		Assert.Equal(2, Thumbs(photos).Length);

		// Publishing needs a signed-in user: the popup comes first, the publish scene after the sign-in.
		photos.publishPhoto();
		Assert.True(login.loginPopup.activeSelf);
		Assert.False(EngineHost.RunUntil(() => Application.loadedLevelName == "Publish", 30));
		SignIn(login);
		LoadedLevel("Publish");
	}
	[Fact]
	public void WithoutPhotosTheViewerSaysSoAndHidesItsButtons()
	{
		StartServices();
		// A listed photo whose file is gone is not shown.
		PhotoManager.Instance.addPhoto(new UserPhoto { filename = "/gone.png" });
		Photos photos = OpenPhotos();
		Assert.Empty(Thumbs(photos));
		Assert.True(photos.noPhotos.activeSelf);
		Assert.False(photos.btnBar.activeSelf);
	}
	[Fact]
	public void TheThumbsStayInPlaceFromTheStartWhileDraggedThrough()
	{
		StartServices();
		AddPhoto("older.png", 20, 20);
		AddPhoto("newer.png", 20, 20);
		RectTransform content = OpenPhotos().thumbContentHolder;
		GameObject scroll = content.parent.gameObject;
		// The delayed snap 0.1 s after the start, then a drag to the left and its release.
		PointerEventData pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(-100, 0) };
		for (int frame = 0; frame < 60; frame++)
		{
			if (frame == 20) ExecuteEvents.Execute<IBeginDragHandler>(scroll, pointer, (h, d) => h.OnBeginDrag((PointerEventData)d));
			if (frame >= 20 && frame < 30) ExecuteEvents.Execute<IDragHandler>(scroll, pointer, (h, d) => h.OnDrag((PointerEventData)d));
			if (frame == 30) ExecuteEvents.Execute<IEndDragHandler>(scroll, pointer, (h, d) => h.OnEndDrag((PointerEventData)d));
			EngineHost.Step();
			Assert.False(float.IsNaN(content.anchoredPosition.x), "NaN at frame " + frame);
		}
	}
}
