/*
 * Runs the photo viewer screen, building one thumb per saved photo with the newest first. On every
 * scroll change it loads textures only for thumbs near the current scroll index and destroys the
 * rest. Buttons delete the current photo after a confirmation canvas, copy it to the device
 * gallery, switch all thumbs in and out of detail mode, or open the publish scene, asking for a
 * login first if needed. After layout changes, a snap on the scroll list runs 0.1 seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LinqTools;
using UniRx;

public class Photos : MonoBehaviour
{

    public RectTransform thumbContentHolder;
    public ScrollRect scrollRectThumbs;
    public Transform photoThumbPrefab;
    public GameObject btnBar;
    public Button btnClose;
    public Button btnCloseDetail;
    public GameObject noPhotos;
    public Canvas deleteCanvas;
    public SnapScrollList snapScrollList;

    public CaptureAndSave snapShot;

    /// <summary>
    /// Parallel to photoList: the same index refers to the same photo in both lists.
    /// </summary>
    List<PhotoThumb> photoThumbList;
        
    List<UserPhotoData> photoList;
       
    [Range(2, 10), Tooltip("Keeps textureBuffer*2-1 in memory")]
    public int textureBuffer = 3;

    // For debugging
    //------------------------------
    public bool debugImages = false;
    public int debugImageCount = 20;
    public List<string> debugImagesPathList = new List<string>()
    {
        "/Scenes/Photos/Textures/test0.png",
        "/Scenes/Photos/Textures/test1.png",
        "/Scenes/Photos/Textures/test2.png"
    };
    //------------------------------

    // Use this for initialization
    void Start()
    {
        // The list is newest first, and thumbs are created in that order.
        photoList = UserPhotoData.loadImagesFromDisk ();

        // The no-photos notice is shown only here, not after the last photo is deleted.
        if (photoList.Count == 0)
        {
            noPhotos.SetActive(true);
        }

        loadImagesToViewer ();

        btnCloseDetail.gameObject.SetActive (false);
        deleteCanvas.gameObject.SetActive ( false );
        
        OnPhotoListChange ();

    }

    void OnPhotoListChange()
    {
        if (photoList.Count == 0)
        {
            // Only hides the button bar; nothing in this class shows it again.
            btnBar.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the same newest-first list of existing photo files as UserPhotoData does.
    /// </summary>
    List<UserPhotoData> loadImagesFromDisk()
    {
        List<UserPhoto> photos = PhotoManager.Instance.getPhotos ();

        List < UserPhotoData >  imagesOnDisk = new List<UserPhotoData>();

        foreach (UserPhoto photo in photos)
        {
            string path = photo.filename;

            if (DataManager.fileExists(path))
            {
                imagesOnDisk.Add(new UserPhotoData(path));
            }

        }

        // Stored order is the order photos were added, so reversing puts the most recent first.
        imagesOnDisk.Reverse();

        return imagesOnDisk;
    }

    void loadImagesToViewer()
    {

        // Create the thumbs

        photoThumbList = new List<PhotoThumb>();

        foreach (var p in photoList)
        {
            var thumb = Instantiate(photoThumbPrefab);
            var photoThumb = thumb.GetComponent<PhotoThumb>();

            thumb.SetParent(thumbContentHolder);

            photoThumb.imagePath = p.path;
            photoThumb.photos = this;
            photoThumb.detailView = this.GetComponent<RectTransform>();

            photoThumbList.Add(photoThumb);

        }
        
        // Snaps once, 0.1 seconds after the new thumbs are parented; AddTo ties the subscription
        // to this object's lifetime.
        Observable.Return(new UniRx.Unit())
            .Delay(System.TimeSpan.FromSeconds(0.1f))
            .Select(x => x)
            .Subscribe(x =>
            {
                snapScrollList.Snap();
            })
            .AddTo(this);
        

        scrollRectThumbs.OnValueChangedAsObservable()
            .Subscribe(x =>
            {
                photoThumbList.Select((e, i) => new
                {
                    i,
                    e
                })
                .ToList()
                .ForEach(d =>
                {
                    // Keeps a window strictly within textureBuffer of the current index: with
                    // index 5 and buffer 3, thumbs 3 to 7 load (2*3-1 = 5), and every other
                    // thumb's texture is destroyed.
                    if (d.i < CurrentIndexThumbs + textureBuffer && d.i > (CurrentIndexThumbs - textureBuffer))
                    {
                        d.e.LoadImage();
                    }
                    else
                    {
                        d.e.DestroyImage();
                    }
                    
                });

            }).AddTo(this);

    }

	public int CurrentIndexThumbs
	{
		get {
			// This maps scroll position 0..1 to an index; the pages sit at i / (Count - 1). For example,
			// 4 photos at position 0.6 give round(1.8) = 2, and position 1.0 gives 3.
			return Mathf.Clamp(Mathf.RoundToInt(scrollRectThumbs.horizontalNormalizedPosition * (photoList.Count - 1)), 0, photoList.Count - 1);
		}
	}

    /// <summary>
    /// Only opens the confirmation canvas; deletePhotoFromList does the actual removal.
    /// </summary>
    public void deletePhoto()
    {
        this.deleteCanvas.gameObject.SetActive(true);
    }

    public void hideDeleteConfirmation()
    {
        this.deleteCanvas.gameObject.SetActive(false);
    }

    public void deletePhotoFromList()
    {
        int index = 0;

        index = CurrentIndexThumbs;
        

        // The viewer list is the stored list reversed, so the index is mirrored: with 5 photos,
        // viewer index 1 is stored index 3; the count is read before photoList shrinks.
        Destroy(photoThumbList[index].gameObject);

        PhotoManager.Instance.deletePhoto(photoList.Count - 1 - index);

        photoList.RemoveAt(index);
        photoThumbList.RemoveAt(index);

        OnPhotoListChange ();

        deleteCanvas.gameObject.SetActive ( false );

		Observable.Return(new UniRx.Unit())
		.Delay(System.TimeSpan.FromSeconds(0.1f))
		.Subscribe(x =>
			{
	            snapScrollList.Snap();
			})
			.AddTo(this);
    }

    public void publishPhoto()
    {
        // When not logged in, onLogin waits for the next login event and removes itself before
        // opening the publish scene.
        if(LegoIDLogin.instance.isLoggedIn())
        {
            showPublish();
        }
        else
        {
            LegoIDLogin.instance.OnLogin += onLogin;
            LegoIDLogin.instance.showLoginPopup();
        }
    }

    void onLogin()
    {
        LegoIDLogin.instance.OnLogin -= onLogin;
        showPublish();
    }

    void showPublish()
    {
        // Removing a handler that is not subscribed does nothing, so the handler is cleared on
        // both paths.
        LegoIDLogin.instance.OnLogin -= onLogin;
        GameStateManager.instance.loadScene(Scene.PUBLISH, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
    }

    // Save the current photo to the device gallery
    public void addToAlbum()
    {
        int index = CurrentIndexThumbs;

        // The image is decoded from its file, so this works even when the thumb's texture was
        // destroyed outside the buffer window.
        var thumb = photoThumbList[index].GetComponent<PhotoThumb>();

        byte[] imageBytes = DataManager.loadFile(thumb.imagePath);

        Texture2D imageTexture = new Texture2D(1, 1);

        imageTexture.LoadImage(imageBytes);

       snapShot.SaveTextureToGallery(imageTexture);

       // The temporary texture is destroyed once the save call returns.
       Destroy(imageTexture);
    }

    public void enableDetail(bool b)
    {
        // Detail mode hides the bar and the main close button and shows the detail close button;
        // false reverses this.
        btnBar.SetActive(!b);
        btnClose.gameObject.SetActive(!b);
        btnCloseDetail.gameObject.SetActive(b);

        photoThumbList.ForEach(x => {
            x.SwitchDetailMode(b);
        });

        // trigger snap 
        Observable.Return(new UniRx.Unit())
            .Delay(System.TimeSpan.FromSeconds(0.1f))
            .Select(x => x)
            .Subscribe(x =>
            {
                snapScrollList.Snap();
            })
            .AddTo(this);


    }
}
