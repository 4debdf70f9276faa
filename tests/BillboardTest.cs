using System;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 27 (promotion billboard): tapping the billboard in the missions scene downloads the promotion pages from the
// server stand-in, opens the paged slider and loads the first page's picture.
[Collection("Engine")]
public class BillboardTest : IDisposable
{
    readonly GameServerStandIn m_server = new GameServerStandIn();

    public BillboardTest()
    {
        EngineHost.Reset();
        m_server.Start();
        WWW.ServerUrl = m_server.Url;
    }

    public void Dispose()
    {
        WWW.ServerUrl = null;
        m_server.Stop();
        EngineHost.Reset();
    }

    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static Button UiButton(string name)
    {
        var button = Ui<Button>(name);
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        return button;
    }

    // The page template the slider copies for each promotion.
    static GameObject PageTemplate()
    {
        var page = Ui<BillboardItem>("BaseItem");
        page.preloader = new GameObject("Preloader");
        page.preloader.transform.SetParent(page.transform);
        page.image = Ui<RawImage>("Image", page.transform);
        page.darkenImage = Ui<Image>("Darken", page.transform);
        page.text = Ui<Text>("Text", page.transform);
        page.topTitle = Ui<Text>("TopTitle", page.transform);
        page.bottomTitle = Ui<Text>("BottomTitle", page.transform);
        page.gameObject.SetActive(false);
        return page.gameObject;
    }

    static BillboardUI SliderUi()
    {
        var ui = Ui<BillboardUI>("BillboardUI");
        ui.gameObject.AddComponent<Canvas>();
        ((RectTransform)ui.transform).sizeDelta = new Vector2(2560, 1440);
        ui.scrollRect = Ui<ScrollRect>("ScrollRect", ui.transform);
        ui.scrollRect.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
        ui.scrollRect.content.SetParent(ui.scrollRect.transform, false);
        ui.baseItem = PageTemplate();
        ui.slider = new GameObject("Slider");
        ui.disclaimer = new GameObject("Disclaimer");
        ui.infoButton = UiButton("Info");
        ui.backButton = UiButton("Back");
        ui.closeButton = UiButton("Close");
        ui.leftButton = UiButton("Left");
        ui.rightButton = UiButton("Right");
        return ui;
    }

    [Fact]
    public void ATapOnTheBillboardOpensThePromotionPagesWithTheFirstPicture()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);

        var ui = SliderUi();
        var hidden = new GameObject("Missions Overview (not running)");
        hidden.SetActive(false);
        var overview = hidden.AddComponent<MissionsOverviewController>();
        overview.billboardUI = ui;
        overview.cameraSwipeController = hidden.AddComponent<CameraSwipeController>();
        ui.missionsOverviewController = overview;

        var billboard = new GameObject("Billboard").AddComponent<Billboard>();
        billboard.gameObject.AddComponent<BoxCollider>();
        billboard.billboardUI = ui;
        billboard.missionsOverviewController = overview;
        billboard.loadingCanvas = new GameObject("Loading");
        billboard.errorCanvas = new GameObject("Error");
        billboard.droidBackgroundError = Ui<DroidBackground>("ErrorBackground");
        EngineHost.Step();
        Assert.False(ui.GetComponent<Canvas>().enabled);

        // A tap in the middle of the screen, where the billboard stands in front of the camera.
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        Input.SetMouseButton(0, false);
        EngineHost.Step();

        var pages = ui.scrollRect.content;
        var deadline = DateTime.Now.AddSeconds(20);
        while ((pages.childCount == 0 || pages.GetChild(0).GetComponent<BillboardItem>().image.texture == null) && DateTime.Now < deadline)
            EngineHost.Step();

        Assert.True(ui.GetComponent<Canvas>().enabled);
        Assert.True(ui.slider.activeSelf);
        Assert.False(billboard.loadingCanvas.activeSelf);
        Assert.Equal(2, pages.childCount);
        var picture = pages.GetChild(0).GetComponent<BillboardItem>().image.texture;
        Assert.Equal(4, picture.width);
        Assert.Equal(4, picture.height);
        Assert.False(ui.leftButton.image.enabled);
        Assert.True(ui.rightButton.image.enabled);
    }
}
