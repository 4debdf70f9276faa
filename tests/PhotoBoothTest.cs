/*
 * OpenBooth puts a PhotoBooth on a camera, fills each of its scene fields with a bare UI object,
 * and steps one frame so its start-up runs before the test acts. The first test takes and accepts
 * a picture, checks the photo list and the file, then resets the engine on the same data path and
 * opens a second booth to read the preview back. The second stores a garage ship as a user
 * specification, passes a PhotoBoothShip and a flame prefab into OpenBooth, and checks how the
 * booth sets up that ship, the reward and the scene change.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 28 (photo booth): a picture is grabbed after the camera renders, cropped to 280:160, saved as a PNG file with the photo list,
// and the next visit shows that file as the last-photo preview.
[Collection("Engine")]
public class PhotoBoothTest : IDisposable
{
    /// <summary>
    /// A new game folder per test; Dispose deletes it, so the photo list starts from this test's
    /// data.
    /// </summary>
    readonly string m_dataPath = CoreScene.NewGame();

    public void Dispose()
    {
        CoreScene.Delete(m_dataPath);
    }

    static T Ui<T>(string name) where T : Component
    {
        // The RectTransform is given at creation so the UI component is added to a rect from the
        // start.
        return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
    }

    static Button UiButton(string name)
    {
        var button = Ui<Button>(name);
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        return button;
    }

    // The booth camera with the scene's fields; the ship and globe rotation stay inactive (the booth only reads them).
    static PhotoBooth OpenBooth(PhotoBoothShip ship = null, params GameObject[] effects)
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        // The MainCamera tag is what Unity's Camera.main looks for.
        camera.AddComponent<Camera>();
        var booth = camera.AddComponent<PhotoBooth>();
        booth.textMaxSkyboxes = Ui<Text>("MaxSkyboxes");
        booth.textCurrentSkybox = Ui<Text>("CurrentSkybox");
        booth.textMaxEffects = Ui<Text>("MaxEffects");
        booth.textCurrentEffect = Ui<Text>("CurrentEffect");
        booth.textPhotoCount = Ui<Text>("PhotoCount");
        booth.effectPrefabs = effects;
        booth.skyboxNames = new[] { "Space" };
        booth.reflectionProbes = new[] { new GameObject("Probe") };
        booth.ambients = new SoundEvent[0];
        booth.previewImage = Ui<RawImage>("Preview");
        booth.previewBackground = Ui<Image>("PreviewBackground");
        booth.flash = Ui<Image>("Flash");
        booth.animationImage = Ui<RawImage>("Animation");
        booth.detailViewImage = Ui<RawImage>("DetailImage");
        booth.photoBoothCanvas = new GameObject("PhotoBoothCanvas");
        booth.detailViewCanvas = new GameObject("DetailViewCanvas");
        booth.btnAcceptImage = new GameObject("Accept");
        booth.btnDeleteImage = new GameObject("Delete");
        booth.btnCamera = UiButton("Camera");
        booth.btnShip = UiButton("Ship");
        booth.photoboothControls = Ui<CanvasGroup>("Controls");
        booth.hideAnimation = new GameObject("HideAnimation").AddComponent<Animator>();
        booth.shipTransform = new GameObject("Ship").transform;
        var inactive = new GameObject("Inactive");
        // Components added to this inactive object never get Awake, Start or Update, so the
        // default ship and the globe rotation stay idle.
        inactive.SetActive(false);
        // The second test passes an active ship here; the first falls back to the idle one.
        booth.photoBoothShip = ship ?? inactive.AddComponent<PhotoBoothShip>();
        booth.touchGlobeRotation = inactive.AddComponent<TouchGlobeRotation>();
        EngineHost.Step();
        return booth;
    }

    [Fact]
    public void AnAcceptedPictureIsSavedAsAPngAndShownAsTheLastPhotoNextTime()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var booth = OpenBooth();
        // Counted first so the check below needs exactly one new entry.
        var photosBefore = PhotoManager.Instance.getPhotos().Count;

        booth.takePicture();
        // One frame after takePicture the grab has happened and the detail view is up for
        // accepting.
        EngineHost.Step();
        Assert.True(booth.detailViewCanvas.activeSelf);
        booth.acceptImage();

        var photos = PhotoManager.Instance.getPhotos();
        Assert.Equal(photosBefore + 1, photos.Count);
        // Stored file names carry their leading slash, so they are appended to the data path
        // directly.
        var file = m_dataPath + photos[photos.Count - 1].filename;
        Assert.True(File.Exists(file));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, new ArraySegment<byte>(File.ReadAllBytes(file), 0, 4));

        // Clearing the engine but keeping the data path makes the second booth a later visit
        // reading the same saved list and file.
        EngineHost.Reset();
        EngineHost.PersistentDataPath = m_dataPath;
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var again = OpenBooth();
        var preview = again.previewImage.texture;
        // A 1280x720 screen is wider than 280:160, so the sides were cropped: 720 * 1.75 = 1260 wide.
        Assert.Equal(1260, preview.width);
        Assert.Equal(720, preview.height);
        Assert.True(again.previewBackground.gameObject.activeSelf);
    }
    // The current ship from the garage stands in the booth on the screenshot layer with colliders, each engine nozzle
    // gets the first effect, an accepted picture gives 20 force points and "my photos" opens the photos scene.
    [Fact]
    public void TheCurrentShipIsShownWithEffectsAndAnAcceptedPictureGivesPoints()
    {
        new GameObject("SoundManager").AddComponent<SoundManager>();
        var game = CoreScene.StartGameState();
        game.specificationsManager.addUserModelSpecification(ModelSpecification.FromJson("{\"Core\":{\"Connectors\":{"
            + "\"Connector_Engine\":{\"Connectors\":{},\"Model\":\"EscapePod_Engine\",\"Palette\":[]}},"
            + "\"Model\":\"EscapePod_Core\",\"Palette\":[]},\"rotation\":{\"x\":0,\"y\":0,\"z\":0,\"w\":1}}"));
        var ship = new GameObject("Ship").AddComponent<PhotoBoothShip>();
        ship.segment = new GameObject("Segment").AddComponent<ModelSegment>();
        ship.segment.transform.SetParent(ship.transform);
        // The flame sits under an inactive holder so the prefab itself never runs; only the copies
        // placed on the nozzles do.
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var flame = new GameObject("Flame");
        flame.transform.SetParent(holder.transform);
        var booth = OpenBooth(ship, flame);
        EngineHost.Run(10);

        Assert.Equal(27, ship.segment.GetComponentInChildren<MeshRenderer>().gameObject.layer);
        Assert.NotNull(ship.segment.GetComponentInChildren<MeshRenderer>().GetComponent<MeshCollider>());
        var nozzles = ship.getEnginePositions();
        Assert.NotEmpty(nozzles);
        // Each nozzle must hold a copy of the first effect, found by the (Clone) suffix Unity
        // gives instantiated objects.
        Assert.All(nozzles, n => Assert.Equal(28, n.Find("Flame(Clone)").gameObject.layer));

        // Points are read before the picture so the check below isolates the reward for one
        // accepted picture.
        var points = ForcePointsManager.Instance.getAcquiredPoints();
        booth.takePicture();
        EngineHost.Step();
        booth.acceptImage();
        Assert.Equal(points + 20, ForcePointsManager.Instance.getAcquiredPoints());
        booth.showMyPhotos();
        // RunUntil gives up after 600 frames; the scene must be loaded and the game state no
        // longer loading.
        Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Photos" && !game.IsCurrentlyLoading, 600));
    }
}
