/*
 * Checks the promotion billboard in the missions overview against a local game server that serves
 * a promotions list of twelve entries. The constructor writes the list for the server and Dispose
 * stops it, since xUnit makes a new instance for every test. OpenBillboard builds BillboardUI and
 * Billboard by hand and wires them to the overview. Each test taps the billboard's screen point,
 * waits with CoreScene.Until, and asserts on canvases, pages and loaded pictures.
 */
using System;
using System.IO;
using System.Linq;
using Analytics;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 27 (promotion billboard): a tap on the billboard downloads a list of promotions longer than a page page by page
// (NextPage) from the servers (stand-in) into the slider, whose pictures load around the current page; info, close back
// to the bay, and a later tap reopens the slider without a new download. A failed download shows the error screen.
[Collection("Engine")]
public class BillboardPagesTest : IDisposable
{
	/// <summary>
	/// Separate folders keep the game's saved data apart from the files the server serves.
	/// </summary>
	readonly string m_dataPath = CoreScene.NewDataPath("billboard-test");
	readonly string m_serverData = CoreScene.NewDataPath("billboard-server");
	readonly GameServerStandIn m_server;

	public BillboardPagesTest()
	{
		// The servers' promotions: twelve pages, more than one page of the list.
		m_server = CoreScene.StartServer(m_serverData, Path.Combine("files", "promotion.png"));
		File.WriteAllText(Path.Combine(m_serverData, "promotions.json"), "{\"Content\":[" + string.Join(",", Enumerable.Range(1, 12)
			.Select(i => "{\"Title\":\"Set " + i + "\",\"PrimaryImageUri\":\"{server}/files/promotion.png\"}").ToArray()) + "]}");
	}

	/// <summary>
	/// The server is stopped before its folder is deleted. The game data folder is deleted last.
	/// </summary>
	public void Dispose()
	{
		CoreScene.StopServer(m_server, m_serverData);
		CoreScene.Delete(m_dataPath);
	}

	/// <summary>
	/// Button.image reads targetGraphic as an Image, so without this the arrow-visibility
	/// assertions would read null.
	/// </summary>
	static Button UiButton(string name, Transform parent)
	{
		var button = MissionsScene.Ui<Button>(name, parent);
		button.targetGraphic = button.gameObject.AddComponent<Image>();
		return button;
	}

	static Billboard OpenBillboard(MissionsOverviewController overview)
	{
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var ui = MissionsScene.Ui<Canvas>("BillboardUI").gameObject.AddComponent<BillboardUI>();
		// Its width of 2560 sets the page step, as the second page sits at x 2560.
		ui.GetComponent<RectTransform>().sizeDelta = new Vector2(2560, 1440);
		ui.missionsOverviewController = overview;
		ui.scrollRect = MissionsScene.Ui<ScrollRect>("Slider", ui.transform);
		ui.scrollRect.content = MissionsScene.Ui<RectTransform>("Content", ui.scrollRect.transform);
		ui.slider = ui.scrollRect.gameObject;
		ui.disclaimer = MissionsScene.Ui<RectTransform>("Disclaimer", ui.transform).gameObject;
		// Reflection fills every public Button field of BillboardUI, so arrow, info, back and
		// close buttons all exist under the slider.
		foreach (var field in typeof(BillboardUI).GetFields().Where(f => f.FieldType == typeof(Button)))
			field.SetValue(ui, UiButton(field.Name, ui.slider.transform));
		// The page template hangs under the UI, not under the content, and stays inactive. The
		// count of twelve pages under the content therefore leaves it out.
		var item = MissionsScene.Ui<BillboardItem>("Page", ui.transform);
		item.preloader = MissionsScene.Ui<RectTransform>("Preloader", item.transform).gameObject;
		item.image = MissionsScene.Ui<RawImage>("Image", item.transform);
		item.darkenImage = MissionsScene.Ui<Image>("Darken", item.transform);
		item.text = MissionsScene.Ui<Text>("Text", item.transform);
		item.topTitle = MissionsScene.Ui<Text>("TopTitle", item.transform);
		item.bottomTitle = MissionsScene.Ui<Text>("BottomTitle", item.transform);
		item.gameObject.SetActive(false);
		ui.baseItem = item.gameObject;
		overview.billboardUI = ui;

		// The BoxCollider gives the tap at the billboard's screen point something to hit.
		var billboard = MissionsScene.Make("Billboard", new Vector3(8, 2, 15)).AddComponent<Billboard>();
		billboard.transform.localScale = new Vector3(4, 3, 0.2f);
		billboard.gameObject.AddComponent<BoxCollider>();
		billboard.billboardUI = ui;
		billboard.missionsOverviewController = overview;
		billboard.loadingCanvas = MissionsScene.Ui<Canvas>("Loading").gameObject;
		billboard.errorCanvas = MissionsScene.Ui<Canvas>("Error").gameObject;
		billboard.droidBackgroundError = MissionsScene.Ui<DroidBackground>("DroidBackground", billboard.errorCanvas.transform);
		// Both canvases start hidden, so their later activeSelf values show only what the
		// billboard itself switched.
		billboard.loadingCanvas.SetActive(false);
		billboard.errorCanvas.SetActive(false);
		overview.billBoard = billboard;
		EngineHost.Step();
		return billboard;
	}

	/// <summary>
	/// A page counts as loaded once its texture is wider than one pixel. Including inactive pages
	/// keeps the array index equal to the page number.
	/// </summary>
	static bool[] Loaded(BillboardUI ui)
	{
		return ui.scrollRect.content.GetComponentsInChildren<BillboardItem>(true).Select(x => x.image.texture != null && x.image.texture.width > 1).ToArray();
	}

	[Fact]
	public void APagedListFillsTheSliderWhosePicturesLoadAroundTheCurrentPage()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview", Scene.HANGAR);
		Camera camera;
		var overview = MissionsScene.OpenOverview(out camera);
		var billboard = OpenBillboard(overview);
		var ui = overview.billboardUI;
		Assert.False(ui.GetComponent<Canvas>().enabled);

		// Clearing first lets Single() find exactly the event the tap logs.
		Flurry.Events.Clear();
		MissionsScene.Tap(camera.WorldToScreenPoint(billboard.transform.position));
		Assert.Equal("missions-billboard", Flurry.Events.Single().Name);
		Assert.True(billboard.loadingCanvas.activeSelf);
		CoreScene.Until(() => !billboard.loadingCanvas.activeSelf);
		Assert.False(billboard.errorCanvas.activeSelf);
		Assert.True(ui.GetComponent<Canvas>().enabled && ui.slider.activeSelf);
		Assert.False(overview.enabled || overview.cameraSwipeController.enabled);
		var pages = ui.scrollRect.content.GetComponentsInChildren<BillboardItem>(true);
		Assert.Equal(12, pages.Length);
		Assert.Equal(new Vector2(2560, 0), pages[1].GetComponent<RectTransform>().anchoredPosition);

		// The first page's picture, then those within the buffer of 3 around it.
		CoreScene.Until(() => Loaded(ui).Take(3).All(x => x));
		// With page 0 current, pages 0 to 2 have pictures and page 3 does not.
		Assert.Equal(new[] { true, true, true, false }, Loaded(ui).Take(4).ToArray());
		Assert.False(ui.leftButton.image.enabled);
		Assert.True(ui.rightButton.image.enabled);
		ui.rightArrowSelected();
		ui.rightArrowSelected();
		// After two right arrows page 2 is current, so the buffer now reaches page 4.
		CoreScene.Until(() => Loaded(ui)[4]);
		Assert.True(ui.leftButton.image.enabled);
		EngineHost.Run(40);
		// Two pages to the right puts the content at -5120, compared to one decimal place after 40
		// frames of scrolling.
		Assert.Equal(-2 * 2560f, ui.scrollRect.content.anchoredPosition.x, 1);

		// The info view swaps the arrows for the back button and shows the current page's text and
		// titles.
		ui.infoButtonSelected();
		Assert.True(ui.backButton.gameObject.activeSelf && !ui.leftButton.gameObject.activeSelf);
		Assert.True(pages[2].text.gameObject.activeSelf);
		Assert.Equal("Set 3", pages[2].topTitle.text);
		Assert.Equal("Set 3", pages[2].bottomTitle.text);
		Assert.NotEmpty(pages[2].text.text);
		ui.backButonSelected();
		Assert.False(pages[2].text.gameObject.activeSelf);

		// Closing hands input back to the overview and its camera swipe.
		ui.closeButtonSelected();
		Assert.False(ui.GetComponent<Canvas>().enabled);
		Assert.True(overview.enabled && overview.cameraSwipeController.enabled);
		// Reopened at once from what was downloaded.
		MissionsScene.Tap(camera.WorldToScreenPoint(billboard.transform.position));
		Assert.False(billboard.loadingCanvas.activeSelf);
		Assert.True(ui.GetComponent<Canvas>().enabled);
		Assert.Equal(12, ui.scrollRect.content.GetComponentsInChildren<BillboardItem>(true).Length);
	}

	[Fact]
	public void AFailedDownloadShowsTheErrorScreen()
	{
		MissionsScene.Begin(m_dataPath, "MissionsOverview", Scene.HANGAR);
		Camera camera;
		var overview = MissionsScene.OpenOverview(out camera);
		var billboard = OpenBillboard(overview);
		// With the server stopped before the tap, the promotions download fails.
		m_server.Stop();

		MissionsScene.Tap(camera.WorldToScreenPoint(billboard.transform.position));
		CoreScene.Until(() => billboard.errorCanvas.activeSelf);
		Assert.False(billboard.loadingCanvas.activeSelf);
		// On failure the slider stays closed and the overview keeps input.
		Assert.False(overview.billboardUI.GetComponent<Canvas>().enabled);
		Assert.True(overview.enabled);
	}
}
