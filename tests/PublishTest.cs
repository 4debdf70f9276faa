/*
 * OpenPublish starts the API, builds the Publish component on an inactive object, fills each field
 * with bare UI, then activates it so its start-up sees every field set. The first test signs in,
 * adds two photos of different widths to tell them apart, walks the four steps and follows the
 * submit into the gallery. The second stops the server before submitting and checks that nothing
 * is granted and no load is left running.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 30 (publish a photo): the wizard picks a saved photo, takes a title and a description, shows the overview and
// submits; the album is created on the servers stand-in, 100 force points are given and the gallery opens on
// "my uploads" showing it.
[Collection("Engine")]
public class PublishTest : MediaScene
{
	static Text FittedText(string name)
	{
		// Each overview text gets its own parent box, with FitText on the text itself.
		RectTransform parent = Ui<RectTransform>(name + "Box");
		Text text = Ui<Text>(name, parent);
		text.gameObject.AddComponent<FitText>();
		return text;
	}

	static Publish OpenPublish()
	{
		StartApi();
		GameObject go = new GameObject("Publish");
		// Kept inactive until every field is set, since Unity runs Awake and OnEnable only once
		// the object is active.
		go.SetActive(false);
		Publish publish = go.AddComponent<Publish>();
		publish.step1Canvas = new GameObject("Step1");
		publish.step2Canvas = new GameObject("Step2");
		publish.step3Canvas = new GameObject("Step3");
		publish.step4Canvas = new GameObject("Step4");
		PublishThumb thumb = Prefab<PublishThumb>("PublishThumb");
		thumb.rawImage = Ui<RawImage>("Image", thumb.transform);
		thumb.checkbox = Ui<RawImage>("Check", thumb.transform);
		thumb.selectedGlow = Ui<RawImage>("Glow", thumb.transform);
		publish.publishThumbPrefab = thumb.transform;
		publish.contentHolder = Ui<RectTransform>("Content");
		publish.btnAccept = UiButton("Accept");
		publish.btnAccept.gameObject.AddComponent<CanvasGroup>();
		publish.titleEntry = Ui<InputField>("Title");
		publish.titleSubmit = UiButton("TitleSubmit");
		publish.descriptionEntry = Ui<InputField>("Description");
		publish.descriptionSubmit = UiButton("DescriptionSubmit");
		publish.overviewTitle = FittedText("OverviewTitle");
		publish.overviewUsername = FittedText("OverviewUser");
		publish.overviewDescription = FittedText("OverviewDescription");
		publish.overviewImage = Ui<RawImage>("OverviewImage");
		go.SetActive(true);
		EngineHost.Step();
		return publish;
	}

	[Fact]
	public void APickedPhotoIsPublishedRewardedAndShownInMyUploads()
	{
		LegoIDLogin login = StartServices();
		SignIn(login);
		AddPhoto("older.png", 30, 20);
		AddPhoto("ship.png", 64, 32);
		int points = ForcePointsManager.Instance.getAcquiredPoints();
		Publish publish = OpenPublish();

		PublishThumb[] thumbs = publish.contentHolder.GetComponentsInChildren<PublishThumb>();
		Assert.Equal(2, thumbs.Length);
		// ship.png, added last, is the first thumb: the overview image after picking it is 64
		// wide.
		Assert.Equal(new Vector2(1600, 800), ((RectTransform)thumbs[0].transform).sizeDelta);
		Assert.False(publish.btnAccept.interactable);
		thumbs[0].clickThumb();
		Assert.True(publish.btnAccept.interactable);
		Assert.True(thumbs[0].checkbox.enabled);

		publish.showTitleEntry();
		// With the title still empty the title button stays off.
		publish.updateTitleSubmit();
		Assert.False(publish.titleSubmit.interactable);
		publish.titleEntry.text = "Red Five";
		publish.updateTitleSubmit();
		Assert.True(publish.titleSubmit.interactable);
		publish.showDescriptionEntry();
		publish.descriptionEntry.text = "Fast and red";
		publish.updatedescriptionSubmit();
		publish.showOverview();
		Assert.True(publish.step4Canvas.activeSelf);
		// The overview shows the name of the user signed in by SignIn.
		Assert.Equal("Ann", publish.overviewUsername.text);
		Assert.Equal(64, publish.overviewImage.texture.width);

		publish.submit();
		LoadedLevel("Gallery");
		Assert.Equal(points + 100, ForcePointsManager.Instance.getAcquiredPoints());

		Gallery gallery = OpenGallery();
		// Waits until the only thumb also has its thumbnail shown, not just its entry.
		CoreScene.Until(() => Thumbs(gallery).Length == 1 && Thumbs(gallery)[0].thumbNail.enabled);
		GalleryThumb mine = Thumbs(gallery)[0];
		Assert.Equal("Red Five", mine.textTitle.text);
		Assert.Equal(64, mine.thumbNail.texture.width);
		Assert.Equal("MY UPLOADS", gallery.dropdown.label.text);
		Assert.Equal(0, PlayerPrefs.GetInt(Gallery.KEY_SHOW_MYUPLOADS));
	}
	[Fact]
	public void AFailedPublishShowsTheErrorAndGivesNothing()
	{
		LegoIDLogin login = StartServices();
		SignIn(login);
		AddPhoto("ship.png", 64, 32);
		int points = ForcePointsManager.Instance.getAcquiredPoints();
		Publish publish = OpenPublish();
		publish.contentHolder.GetComponentInChildren<PublishThumb>().clickThumb();
		publish.titleEntry.text = "Red Five";
		publish.descriptionEntry.text = "Fast and red";
		// With the server stopped the submit request fails.
		Server.Stop();
		publish.submit();
		CoreScene.Until(() => LegoApi.instance.errorCanvas.activeSelf);
		// Sixty more frames let any late reward or scene load show before the checks.
		EngineHost.Run(60);
		Assert.Equal(points, ForcePointsManager.Instance.getAcquiredPoints());
		Assert.False(GameStateManager.instance.IsCurrentlyLoading);
		// The my-uploads preference reads 0 here, as it does after a successful publish.
		Assert.Equal(0, PlayerPrefs.GetInt(Gallery.KEY_SHOW_MYUPLOADS));
	}
}
