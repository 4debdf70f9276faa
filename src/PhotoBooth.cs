/*
 * Runs the photo booth. The user orbits the camera and ship, cycles skyboxes together with their
 * reflection probes and ambient sounds, and cycles engine effects. takePicture sets a flag that
 * OnPostRender consumes: after the frame renders, it copies a centered 280:160 crop of the screen
 * and opens the detail view. Accepting saves the crop as a PNG, records it with PhotoManager,
 * updates the thumbnail and count, and awards force points. Deleting just returns to the booth.
 * Skybox and effect counters are 1-based and map to array index value minus one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx;

public class PhotoBooth : MonoBehaviour {

    /// <summary>
    /// The layer given to spawned engine effects.
    /// </summary>
    private const int SCREENSHOT_EFFECT_LAYER = 28;
    private const string SKYBOX_PATH_PATTERN = "PhotoBooth/Skyboxes/{0}";

    public Text textMaxSkyboxes;
    public Text textCurrentSkybox;
    public Text textMaxEffects;
    public Text textCurrentEffect;
    
    public GameObject[] effectPrefabs;

    public string[] skyboxNames;

    public RawImage previewImage;
    public Image previewBackground;
    public Text textPhotoCount;
    public Image flash;
    public GameObject photoBoothCanvas;
    public GameObject detailViewCanvas;
    public RawImage detailViewImage;

    public Animator hideAnimation;
    public RawImage animationImage;
    

    public GameObject[] reflectionProbes;
    public Transform shipTransform;
    private float photoCount;

    public Button btnCamera;
    public Button btnShip;
    public GameObject btnAcceptImage;
    public GameObject btnDeleteImage;

    public SoundEvent[] ambients;

    public TouchGlobeRotation touchGlobeRotation;
    public PhotoBoothShip photoBoothShip;

    private PhotoBoothMode photoBoothMode;
    /// <summary>
    /// Holds one list per effect prefab index, each holding an instance for every engine position.
    /// Entries are appended in index order, so a list's position equals its prefab index.
    /// </summary>
    private List<List<GameObject>> effects = new List<List<GameObject>>(); 
    private Texture2D screenshotTexture;
    private int currentSkybox = 1;
    private int currentEffect = 1;
    private int maxSkyboxes = 1;
    private int maxEffects = 1;
    /// <summary>
    /// The capture aspect ratio is 1.75. It sizes both the screenshot crop and the preview frame.
    /// </summary>
    private float captureRatio = 280f / 160f;
    
    public float PhotoCount
    {
        get { return photoCount; }
        set
        {
            photoCount = value;
            // The setter also refreshes the on-screen counter, so the count should be changed
            // through the property.
            textPhotoCount.text = photoCount.ToString();
        }
    }

    public CanvasGroup photoboothControls;

    private float dragSpeedModifier = 5f;

    void Start()
    {
        if (reflectionProbes.Length != skyboxNames.Length)
        {
            Debug.LogWarning("warning not all reflection probes or skyboxes are set!");
        }
        
        var index = 0;
        foreach (var probe in reflectionProbes)
        {
            // Only the first probe is enabled, matching skybox 0, which is loaded below.
            probe.SetActive(index == 0);
			++index;
        }

        // The size here is provisional. OnPostRender resizes this texture to the crop on each
        // capture.
        screenshotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        
        maxEffects = effectPrefabs.Length;
        textMaxEffects.text = maxEffects.ToString();

        btnAcceptImage.SetActive(false);
        btnDeleteImage.SetActive(false);
        
        maxSkyboxes = skyboxNames.Length;
        textMaxSkyboxes.text = maxSkyboxes.ToString();

        textCurrentSkybox.text = textCurrentEffect.text = "1";

        detailViewCanvas.SetActive(false);
        flash.gameObject.SetActive(true);
        flash.CrossFadeAlpha(0, 0, true);

        animationImage.enabled = false;

        toggleCamera();
        
        // Sets the preview frame's height to its width divided by 1.75. A width of 280 gives a
        // height of 160.
        previewBackground.rectTransform.sizeDelta = new Vector2(previewBackground.rectTransform.sizeDelta.x, previewBackground.rectTransform.sizeDelta.x / captureRatio);

        if(ambients.Length > 0)
        {
            SoundManager.instance.playSound(ambients[0]);
        }

        // The loaded material is copied, so clickNextSkybox can later destroy the active skybox
        // without touching the resource.
        RenderSettings.skybox = new Material(Resources.Load<Material>(string.Format(SKYBOX_PATH_PATTERN, skyboxNames[0])));

        var photos = PhotoManager.Instance.getPhotos();
        PhotoCount = photos.Count;
        loadLastThumb();
        if (PhotoCount == 0)
        {
            previewBackground.gameObject.SetActive(false);
        }
        
        // Effect creation is deferred by 0.1 seconds. enginePositions stays null until loadEffects
        // runs.
        Invoke("loadEffects", 0.1f);
    }

    private void loadEffects()
    {
        enginePositions = photoBoothShip.getEnginePositions();
        if (effectPrefabs.Length > 0)
        {
            createEffect(0);
        }
    }

    private void createEffect(int index)
    {
        var effectListForIndex = new List<GameObject>();
        var prefab = effectPrefabs[index];
        foreach (var ep in enginePositions)
        {
            var effect = Instantiate(prefab);
            effect.transform.parent = ep;
            // Each effect instance sits at a small fixed offset from its engine anchor.
            effect.transform.localPosition = new Vector3(-0.004f, 0, 0);
            effect.gameObject.layer = SCREENSHOT_EFFECT_LAYER;
            effectListForIndex.Add(effect);
        }
        effects.Add(effectListForIndex);
    }

    private void loadLastThumb()
    {
        List<UserPhoto> photos = PhotoManager.Instance.getPhotos();

        if (photos.Count > 0)
        {
            // The thumbnail comes from the last photo in the manager's list. It is skipped if the
            // file is missing.
            UserPhoto photo = photos[photos.Count - 1];
            if (DataManager.fileExists(photo.filename)) 
            {
                byte[] fileData = DataManager.loadFile(photo.filename);
                // The texture starts at 2x2 and is replaced with the decoded image's size by
                // LoadImage.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(fileData);
                if (tex)
                {
                    previewImage.texture = tex;
                    previewBackground.gameObject.SetActive(true);
                }
            }
        }
    }

    void Update()
    {
        // Dragging moves the view only in camera mode and while no captured photo is being
        // reviewed.
        if(!detailViewCanvas.activeSelf && photoBoothMode == PhotoBoothMode.CAMERA)
        {
            updateCamera();
        }

        // Fades the controls toward their target at 2 alpha units per second, so a full hide or
        // show takes half a second.
        photoboothControls.alpha = Mathf.MoveTowards(photoboothControls.alpha, photoboothControlsAlphaTarget, Time.deltaTime * 2.0f);
   }

    private float mouseDownStartTime;
    private Vector3 mouseDownPos;

    public void pointerDown() {
        mouseDownStartTime = Time.time;
        mouseDownPos = Input.mousePosition;
    }

    public void pointerUp() {
        float touchLength = Mathf.Abs(Time.time - mouseDownStartTime);
        float touchDistance = Vector3.Distance(mouseDownPos, Input.mousePosition);

        // A press shorter than 0.2 seconds that moves less than 5 pixels counts as a tap. The tap
        // flips the controls' target alpha between 1 and 0.
        if (touchLength < 0.2f && touchDistance < 5)
        {

            photoboothControlsAlphaTarget = 1f - photoboothControlsAlphaTarget;
        }
    }

    private Vector3 lastMousePos;

    private void updateCamera() 
    {
        if (Input.GetMouseButtonDown(0))
        {
            lastMousePos = Input.mousePosition;
        }

        if (Input.GetMouseButton(0))
        {
            var touches = Input.mousePosition - lastMousePos;

            if (touches.magnitude > 0)
            {
                // Crossing the drag vector with -Z gives an axis perpendicular to the drag within
                // the screen plane. Dragging right therefore turns about a vertical axis.
                var up = Vector3.Cross(touches, new Vector3(0, 0, -1));

                // do the rotation
                Quaternion camRot = Camera.main.transform.rotation;
                Quaternion invertCam = Quaternion.Inverse(camRot);
                // Camera and ship orbit the world origin about the same axis by the same angle.
                // Their relative placement is kept and only the surroundings appear to turn. The
                // angle grows with drag length times 5 per second.
                Camera.main.transform.RotateAround(Vector3.zero, camRot * up.normalized, touches.magnitude * dragSpeedModifier * Time.deltaTime);               
                shipTransform.RotateAround(Vector3.zero, camRot * up.normalized, touches.magnitude * dragSpeedModifier * Time.deltaTime);
            }

            lastMousePos = Input.mousePosition;
        }
    }

    public void clickNextSkybox()
    {
        // reflectionProbes, ambients and skyboxNames are all indexed by the counter minus one, so
        // they are expected to have equal lengths. Start warns when the probe and skybox counts
        // differ.
        reflectionProbes[currentSkybox - 1].SetActive(false);
        SoundManager.instance.fadeOut(ambients[currentSkybox - 1]);
        currentSkybox++;

        // The counter wraps after the last skybox. With three skyboxes, the sequence runs 1, 2, 3,
        // 1.
        if(currentSkybox > maxSkyboxes)
        {
            currentSkybox = 1;
        }
        textCurrentSkybox.text = currentSkybox.ToString();

        var requestedSkybox = currentSkybox;
        Resources.LoadAsync<Material>(string.Format(SKYBOX_PATH_PATTERN, skyboxNames[currentSkybox - 1]))
            .ToAsyncOperationObservable()
            .Where(x => currentSkybox == requestedSkybox)
            .Last()
            .Select(x => x.asset as Material)
            .Subscribe(x => {
                var oldSkybox = RenderSettings.skybox;
                RenderSettings.skybox = new Material(x);
                // The previous material and its main texture are released after the swap, then
                // unused assets are purged.
                if (oldSkybox != null)
                {
                    Resources.UnloadAsset(oldSkybox.mainTexture);
                    Destroy(oldSkybox);
                }
                Resources.UnloadUnusedAssets();
            }).AddTo(this);

        reflectionProbes[currentSkybox - 1].SetActive(true);
        SoundManager.instance.fadeIn(ambients[currentSkybox - 1]);
    }

    public void clickNextEffect()
    {
        hideEffect(currentEffect - 1);
        currentEffect++;

        if (currentEffect > maxEffects)
        {
            currentEffect = 1;
        }
        textCurrentEffect.text = currentEffect.ToString();

        // Effects are created lazily the first time each index is reached. Wrapping back to 1
        // reuses the lists already built.
        if (currentEffect > effects.Count)
        {
            createEffect(currentEffect - 1);
        }
        showEffect(currentEffect - 1);

        SoundManager.instance.playSound(SoundEvent.PHOTOBOOTH_CHANGE_EFFECT);
    }

    private void hideEffect(int index)
    {
        List<GameObject> engines = effects[index];
        foreach (GameObject e in engines)
        {
            e.SetActive(false);
        }
    }

    private void showEffect(int index)
    {
        List<GameObject> engines = effects[index];
        foreach (GameObject e in engines)
        {
            e.SetActive(true);
        }
    }

    bool grab = false;
    private List<Transform> enginePositions;

    void OnPostRender()
    {
        if(grab)
        {
            photoboothControls.gameObject.SetActive(false);
            // grab screenshot
            int newScreenWidth, newScreenHeight;
            int offsetX = 0, offsetY = 0;
            float originalRatio = (float)Screen.width / (float)Screen.height;
            // A screen wider than 1.75 keeps its full height and trims both sides. For example,
            // 1920x1080 gives a 1890-wide crop with offsetX 15. Otherwise the full width is kept
            // and top and bottom are trimmed. For example, 1024x768 gives a height of 585 with
            // offsetY 91.
            if (originalRatio > captureRatio){ 
                newScreenHeight = Screen.height;
                newScreenWidth = Mathf.RoundToInt(Screen.height * captureRatio);
                offsetX = Mathf.RoundToInt((Screen.width - newScreenWidth) / 2);
            } else {
                newScreenWidth = Screen.width;
                newScreenHeight = Mathf.RoundToInt(Screen.width / captureRatio);
                offsetY = Mathf.RoundToInt((Screen.height - newScreenHeight) / 2);
            }

            // copy screen content to texture
            screenshotTexture.Resize(newScreenWidth, newScreenHeight);
            // ReadPixels copies from the current render target. This method runs after the camera
            // has rendered, so the finished frame is what gets copied.
            screenshotTexture.ReadPixels(new Rect(offsetX, offsetY, newScreenWidth, newScreenHeight), 0, 0, false);
            screenshotTexture.Apply();
            
            previewBackground.gameObject.SetActive(true);
            detailViewImage.texture = screenshotTexture;
            photoBoothCanvas.SetActive(false);
            detailViewCanvas.SetActive(true);
            btnAcceptImage.SetActive(true);
            btnDeleteImage.SetActive(true);

            flash.CrossFadeAlpha(1, 0.35f, true);
            // The flash fades up over 0.35 seconds, then flashOut fades it back down over 0.5
            // seconds.
            Invoke("flashOut", 0.35f);

            SoundManager.instance.playSoundDelayed(SoundEvent.PHOTOBOOTH_TAKE_PHOTO, 0.3f);

            photoboothControls.gameObject.SetActive(true);
            // Clearing the flag limits each takePicture call to one capture.
            grab=false;
        }
    }

    public void takePicture()
    {
        grab = true;
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_PHOTOBOOTH_TAKE_PHOTO, null, true, true);
    }

    private void flashOut()
    {
        flash.CrossFadeAlpha(0, 0.5f, true);
    }

    private void savePicture()
    {
        // encode PNG
        byte[] bytes = screenshotTexture.EncodeToPNG();
        // save to disk
        System.DateTime time = System.DateTime.Now;
        // The timestamp in the name has no zero padding for month and day.
        string filename = "/StarwarsForceBuilders" + string.Format("{0:yyyyMdHHmmss}", time) + ".png";

        DataManager.saveFile(filename, bytes);
        
        UserPhoto userPhoto = new UserPhoto();
        userPhoto.filename = filename;
        PhotoManager.Instance.addPhoto(userPhoto);

        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_PHOTOBOOTH_SAVE_PHOTO, null, true, true);
    }

    public void showMyPhotos()
    {
        // The capture texture is destroyed before leaving for the photos scene.
        DestroyImmediate(screenshotTexture);
        SoundManager.instance.playRandomSound(SoundEvent.PHOTOBOOTH_PRESS_PHOTO);
        GameStateManager.instance.loadSceneDelayed(Scene.PHOTOS, GameStateManager.LoadingScreenMode.ExcludeFromTransition, true);
    }

    public void acceptImage()
    {
        savePicture();
        showPhotoBooth();
        // The preview gets its own copy, because screenshotTexture is resized and overwritten by
        // the next capture.
        previewImage.texture = Instantiate(screenshotTexture);
        if (PhotoCount == 0)
        {
            previewBackground.gameObject.SetActive(true);
        }
        PhotoCount++;
        previewBackground.gameObject.SetActive(true);
        animationImage.enabled = true;
        animationImage.texture = screenshotTexture;
        hideAnimation.Play("capture-screenshot", -1, 0f);
        
        ForcePointsManager.Instance.addForcePoints(20);

        SoundManager.instance.playSound(SoundEvent.PHOTOBOOTH_ACCEPT_PHOTO);
    }

    public void deleteImage()
    {
        showPhotoBooth();
        animationImage.enabled = false;
    }

    private void showPhotoBooth()
    {
        photoBoothCanvas.SetActive(true);
        detailViewCanvas.SetActive(false);
        // Releases the detail view's reference to the capture by showing the blank white texture.
        detailViewImage.texture = Texture2D.whiteTexture;
        btnAcceptImage.SetActive(false);
        btnDeleteImage.SetActive(false);
    }

    private float photoboothControlsAlphaTarget = 1f;

    public void toggleCamera()
    {
        btnCamera.image.color = Color.white;
        btnShip.image.color = new Color(1, 1, 1, 0.5f);
        photoBoothMode = PhotoBoothMode.CAMERA;
        touchGlobeRotation.enabled = false;
    }

    public void toggleShip()
    {
        btnShip.image.color = Color.white;
        btnCamera.image.color = new Color(1, 1, 1, 0.5f);
        photoBoothMode = PhotoBoothMode.SHIP;
        touchGlobeRotation.enabled = true;
    }

}
