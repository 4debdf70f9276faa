/*
 * Fetches albums through the LegoApi singleton and shows each one as a thumbnail in a horizontally
 * scrolling panel laid out in two rows. It also drives a detail view with likes, comments,
 * rejection info and deletion. Start scales the layout constants to the viewport height,
 * subscribes to the API events, and requests either the user's own albums or recent public albums.
 * Dropdown choices either refetch with a sort order, fetch the user's albums after login, or
 * filter the thumbs already loaded; fetch results rebuild the thumbs and call repositionThumbs.
 * detailThumb is shared state: showDetail sets it, and the info, delete and GalleryComments code
 * reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One album as delivered by LegoApi's album events. moderationStatus decides whether its thumb
/// counts as public, and reason is shown in the rejected panel.
/// </summary>
[Serializable]
public class GalleryItem
{
	public Texture2D tex;
	public string id;
	public string imageUrl;
	public string title;
	public string description;
	public string reason;
	public int likes;
	public int comments;
	public string category;
	public string author;
	public string moderationStatus;
	public string date;
}

public class Gallery : MonoBehaviour
{
	public GameObject thumbPrefab;
	public RectTransform contentHolder;

	public RectTransform viewPort;
	public DropdownButton dropdown;
	public GameObject btnAdd;
	public GameObject detailView;
	public GameObject socialActions;
	public GameObject detailInfoView;
	public RawImage detailImage;
	public GalleryComments galleryComments;
	public GameObject dropdownFaded;
	public Text detailTitle;
	public Text detailText;
	public Text detailAuthor;
	public Text detailDate;
	public LikeButton detailLikeButton;
	public GameObject detailComments;
	public GameObject detailLikes;

	[NonSerialized]
	public GalleryThumb detailThumb;

	public GameObject rejectedPanel;
	public Text rejectedText;

	public GameObject deleteRejected;
	public GameObject btnDeleteRejected;

	/// <summary>
	/// True once the user's own albums are in contentHolder. OnGetAlbums clears it, so the next
	/// my-uploads selection fetches again.
	/// </summary>
	private bool gotMyAlbums;

	private LegoApi legoApi;
	
	/// <summary>
	/// Unscaled layout values. Start multiplies each of them once by the same ratio, so layout that
	/// reads them is only correct after Start.
	/// </summary>
	private int IMAGE_WIDTH = 1000;
	private int IMAGE_HEIGHT = 700;
	private int IMAGE_PADDING = 50;

	private int IMAGE_START_X = 600;
	private int IMAGE_START_Y = -350;

	List<GalleryThumb> galleryThumbs = new List<GalleryThumb>();

	public static string KEY_SHOW_MYUPLOADS = "KEY_SHOW_MYUPLOADS";

	void Awake()
	{
		detailView.SetActive(false);
		detailInfoView.SetActive(false);
		dropdownFaded.SetActive(false);
		rejectedPanel.SetActive(false);
		deleteRejected.SetActive(false);
		btnDeleteRejected.SetActive(false);
	}

	void Start()
	{
		// The ratio makes two rows of height plus padding fill the viewport. For example, a height
		// of 750 gives 750 / 750 * 0.5 = 0.5, so thumbs become 500x350 with 25 padding, and the
		// two rows take 2 * 375 = 750.
		float resizeRatio = viewPort.rect.height / (IMAGE_HEIGHT + IMAGE_PADDING) * 0.5f;

		IMAGE_WIDTH = Mathf.RoundToInt(IMAGE_WIDTH * resizeRatio);
		IMAGE_HEIGHT = Mathf.RoundToInt(IMAGE_HEIGHT * resizeRatio);
		IMAGE_PADDING = Mathf.RoundToInt(IMAGE_PADDING * resizeRatio);

		IMAGE_START_X = Mathf.RoundToInt(IMAGE_START_X * resizeRatio);
		IMAGE_START_Y = Mathf.RoundToInt(IMAGE_START_Y * resizeRatio);
		
		// Publishing is only offered when at least one photo is stored on disk.
		btnAdd.SetActive(UserPhotoData.loadImagesFromDisk().Count > 0);

		// Culls far-off thumbs ten times a second for the lifetime of this component.
		InvokeRepeating("refreshScrollview", 0.0f, 0.1f);

		dropdown.itemSelected += selectCategory;
		dropdown.OnDropdownClosed += hideFadedBg;
		
		legoApi = LegoApi.instance;
        legoApi.OnGetMyAlbums += OnGetMyAlbums;
        legoApi.OnGetAlbums += OnGetAlbums;
		legoApi.OnDeleteAlbum += OnDeleteAlbum;
		
		// A value of 1 opens directly on the user's uploads, the last dropdown item. It is reset
		// so that later visits default to recent public albums at index 0.
		if (PlayerPrefs.GetInt(Gallery.KEY_SHOW_MYUPLOADS, 0) == 1) {
			legoApi.getMyAlbums();
			PlayerPrefs.SetInt(Gallery.KEY_SHOW_MYUPLOADS, 0);
			this.dropdown.SelectedIndex = this.dropdown.items.Length - 1;
		} else {
			legoApi.getAlbums(AlbumSortOrder.RECENT);
			this.dropdown.SelectedIndex = 0;
		}
	}

	private void OnGetMyAlbums(List<GalleryItem> galleryItems)
    {
    	// Unsubscribed after each result, so a getMyAlbums call from elsewhere is not added to the
    	// gallery; this class's getMyAlbums subscribes again.
    	legoApi.OnGetMyAlbums -= OnGetMyAlbums;
        addItemsToGallery(galleryItems);
        this.gotMyAlbums = true;
		repositionThumbs();
    }

    private void OnGetAlbums(List<GalleryItem> galleryItems)
    {
		// remove items already present
		for (int i = contentHolder.childCount - 1; i >= 0; i--)
		{
		    GameObject go = contentHolder.GetChild(i).gameObject;
			Destroy(go);
		}
		// The user's albums were just destroyed with the other children, so choosing my uploads
		// again must refetch.
		this.gotMyAlbums = false;

        addItemsToGallery(galleryItems);
		repositionThumbs();
    }

    private void addItemsToGallery(List<GalleryItem> galleryItems)
    {
		foreach (GalleryItem galleryItem in galleryItems)
		{
			GameObject go = Instantiate(thumbPrefab);
			RectTransform rectTransform = go.GetComponent<RectTransform>();

			rectTransform.sizeDelta = new Vector2(IMAGE_WIDTH, IMAGE_HEIGHT);
			rectTransform.SetParent(contentHolder);
			rectTransform.localScale = Vector3.one;

			GalleryThumb galleryThumb = go.GetComponent<GalleryThumb>();
			galleryThumb.setTitle(galleryItem.title);
			galleryThumb.imgUrl = galleryItem.imageUrl;
			galleryThumb.category = galleryItem.category;
			galleryThumb.galleryItem = galleryItem;
			galleryThumb.gallery = this;
			galleryThumb.setupLikeButton(legoApi, galleryItem.id, galleryItem.likes);

			// An item with no moderation status, or one marked "Approved", is public; anything
			// else is treated as the user's moderated upload.
			galleryThumb.isPublic = string.IsNullOrEmpty(galleryItem.moderationStatus) || galleryItem.moderationStatus.Equals("Approved");
			galleryThumb.moderationStatus = galleryItem.moderationStatus;

			galleryThumb.loadThumbNail();
			this.galleryThumbs.Add(galleryThumb);

		}
    }

	public void selectCategory(string selectedItem)
	{
		// The last dropdown entry is the my-uploads category; every other entry is a public sort
		// order.
		bool showModeratedItems = dropdown.items[dropdown.items.Length - 1].Equals(selectedItem);
		// My albums are fetched once and kept until another category's fetch destroys the thumbs;
		// until then, choosing the category only filters the thumbs already loaded.
		if (showModeratedItems && !this.gotMyAlbums)
		{
			if (LegoIDLogin.instance.isLoggedIn()){
                getMyAlbums();            
            } else {
                LegoIDLogin.instance.OnLogin += getMyAlbums;
                LegoIDLogin.instance.showLoginPopup();
            }
		}
		else if (!showModeratedItems)
		{
			AlbumSortOrder albumSortOrder = AlbumSortOrder.RECENT;
			// Index 1 sorts by likes; every other public index sorts by recency.
			if (dropdown.SelectedIndex == 1){
				albumSortOrder = AlbumSortOrder.LIKES;
			}
			legoApi.getAlbums(albumSortOrder);
			// Old thumbs stay hidden until OnGetAlbums destroys them and lays out the new results.
			hideAllItems();
		} else 
		{
			// Reached only when the user's albums are already loaded. Because showModeratedItems
			// is true here, only non-public thumbs are shown.
			foreach (Transform child in contentHolder)
			{ 
				GalleryThumb childGalleryThumb = child.GetComponent<GalleryThumb>();
				bool show = childGalleryThumb.isPublic != showModeratedItems;
				child.gameObject.SetActive(show);
				childGalleryThumb.visibleInCategory = show;
			}
			repositionThumbs();
		}
		// Resets the content's left and bottom offsets to zero whichever branch ran.
		contentHolder.offsetMin = new Vector2 (0, 0);
		hideFadedBg();
	}

    private void getMyAlbums()
    {
        LegoIDLogin.instance.OnLogin -= getMyAlbums;
        // Removing before adding keeps exactly one subscription even if this runs several times.
        legoApi.OnGetMyAlbums -= OnGetMyAlbums;
        legoApi.OnGetMyAlbums += OnGetMyAlbums;
    	legoApi.getMyAlbums();
        hideAllItems();
    }
	
	private void hideAllItems()
	{
		foreach (Transform child in contentHolder)
		{ 
			child.gameObject.SetActive(false);
			child.GetComponent<GalleryThumb>().visibleInCategory = false;
		}
	}
	
	private void repositionThumbs()
	{
		// Visible thumbs fill columns top-then-bottom: column i / 2, row i % 2. With the scaled
		// values from the Start example, i = 3 gives x = 300 + 1 * 525 = 825 and y = -175 - 375 =
		// -550.
		int i = 0;
		int xPos = 0;
		foreach (Transform child in contentHolder)
		{ 
			if (child.GetComponent<GalleryThumb>().visibleInCategory)
			{
				child.gameObject.SetActive(true);
				RectTransform rectTransform = child.GetComponent<RectTransform>();
				xPos = IMAGE_START_X + Mathf.FloorToInt(i / 2) * (IMAGE_WIDTH + IMAGE_PADDING);
				int yPos = IMAGE_START_Y - ((i % 2) * (IMAGE_HEIGHT + IMAGE_PADDING));
				rectTransform.anchoredPosition = new Vector2(xPos, yPos);
				i++;
			} else 
			{
				child.gameObject.SetActive(false);
			}
		}
		// Sizes the scrollable width from the last visible thumb's x, which is 0 when none are
		// visible. The right edge then lies half a thumb plus padding past that thumb's centre,
		// measured against the viewport width.
		contentHolder.offsetMax = new Vector2 (xPos - this.viewPort.rect.width + IMAGE_WIDTH / 2 + IMAGE_PADDING, contentHolder.offsetMax.y);
	}

	private void refreshScrollview()
	{
		foreach (var thumb in galleryThumbs)
		{
		    if (thumb.visibleInCategory)
		    {
	            // The thumb's x in viewport terms, after adding the scroll offset. Deactivating a
	            // thumb beyond 3500 either side triggers GalleryThumb.OnDisable, which frees its
	            // texture; reactivating it reloads the image.
	            float realX = thumb.rectTransform.anchoredPosition.x + contentHolder.anchoredPosition.x;
	            thumb.gameObject.SetActive(Mathf.Abs(realX) < 3500);
		    }
		}
	}

	public void imageLoaded(GalleryThumb thumb)
	{
		// Thumbs report every finished load. Only the one currently open in detail updates the
		// large image, so a detail opened before its image arrived fills in later.
		if (thumb == detailThumb)
		{
			detailImage.texture = thumb.thumbNail.texture;
			PhotoManager.scaleImageToScreen(detailImage, detailView.GetComponent<RectTransform>());
			detailImage.enabled = true;
		}
	}

	public void showDetail(GalleryThumb thumb)
	{
		// Must be set before any other detail action, because the info, delete and comments code
		// all read detailThumb.
		detailThumb = thumb;
		detailLikeButton.itemId = thumb.galleryItem.id;
		detailLikeButton.likes = thumb.likeButton.likes;
		detailView.SetActive(true);
		if (thumb.thumbNail.texture != null){
			imageLoaded(thumb);
		} else {
			detailImage.enabled = false;
		}

		galleryComments.setCommentCount(thumb.galleryItem.comments);

		// Non-public uploads get no comment or like controls.
		detailComments.SetActive(thumb.isPublic);
		detailLikes.SetActive(thumb.isPublic);

		// The delete button is shown only for rejected items and hidden for all others.
		if (thumb.moderationStatus != null && thumb.moderationStatus == GalleryThumb.STATUS_REJECTED)
		{
			rejectedPanel.SetActive(true);
			rejectedText.text = LocalizationManager.Instance.Translate("GALLERY/REJECTED") + " : " + thumb.galleryItem.reason;
			btnDeleteRejected.SetActive(true);
		} else
		{
			rejectedPanel.SetActive(false);
			btnDeleteRejected.SetActive(false);
		}

	}

	public void showDetailInfo()
	{
		detailTitle.text = detailThumb.title;
		detailText.text = detailThumb.galleryItem.description;
		detailAuthor.text = detailThumb.galleryItem.author;
		detailDate.text = LegoApi.formatServerDate(detailThumb.galleryItem.date);
		
		this.detailInfoView.SetActive(true);
		this.socialActions.SetActive(false);
	}

	public void hideDetailInfo()
	{
		this.detailInfoView.SetActive(false);
		this.socialActions.SetActive(true);
	}

	public void hideDetail()
	{
		detailView.SetActive(false);
	}

	public void showFadedBg()
	{
		dropdownFaded.SetActive(true);
	}

	public void hideFadedBg()
	{
		dropdownFaded.SetActive(false);
	}

	public void clickPublishHandler()
    {
        if (LegoIDLogin.instance.isLoggedIn()){
            gotoPublish();  
        } else {
            LegoIDLogin.instance.OnLogin += gotoPublish;
            LegoIDLogin.instance.showLoginPopup();
        }
    }

    private void gotoPublish()
    {
        // Unsubscribes first so that a later login does not load the publish scene again.
        LegoIDLogin.instance.OnLogin -= gotoPublish;
        GameStateManager.instance.loadScene(Scene.PUBLISH, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
    }

    public void showDeleteConfirmation()
    {
    	deleteRejected.SetActive(true);
    	btnDeleteRejected.SetActive(false);
    }

    public void hideDeleteConfirmation()
    {
    	deleteRejected.SetActive(false);
    	btnDeleteRejected.SetActive(true);
    }

    public void deleteRejectedImage()
	{
		legoApi.deleteAlbum(detailThumb.galleryItem.id);
	}

	private void OnDeleteAlbum()
    {
		// Runs on the API's delete event, which assumes the deleted album is still the one open in
		// detail.
		galleryThumbs.Remove(detailThumb);
		Destroy(detailThumb.gameObject);
        repositionThumbs();
        hideDeleteConfirmation();
        hideDetail();
    }

}
