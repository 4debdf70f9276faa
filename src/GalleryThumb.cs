/*
 * One gallery thumbnail: it holds its GalleryItem, title, like button and moderation badges.
 * Non-public images load through LegoApi's private-image event, and public ones load by URL in a
 * coroutine. Either path then calls the owning Gallery's imageLoaded. The texture is destroyed on
 * disable and reloaded on enable, so the Gallery's culling of far-off thumbs frees memory. Gallery
 * must set gallery, imgUrl and isPublic before calling loadThumbNail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GalleryThumb : MonoBehaviour
{

	public RawImage thumbNail;
	public Text textTitle;

	[NonSerialized]
	public string title;

	[NonSerialized]
	public string description;

	[NonSerialized]
	public string category;
	
	[NonSerialized]
	public string imgUrl;

	[NonSerialized]
	public Gallery gallery;

	[NonSerialized]
	public RectTransform rectTransform;
	
	[NonSerialized]
	public bool visibleInCategory = true;
	
	[NonSerialized]
	public bool isPublic;

	bool thumbLoaded;
	public GalleryItem galleryItem;

	public LikeButton likeButton;

	public GameObject pendingDisplay;
	public GameObject rejectedDisplay;

	public static string STATUS_INMODERATION = "InModeration";

	public static string STATUS_REJECTED = "Rejected";

	private string _moderationStatus;

	public string moderationStatus
	{
		get
		{
			return _moderationStatus;
		}
		set
		{
			_moderationStatus = value;
			// A non-empty status hides likes. It also shows the pending or the rejected badge when
			// the status matches; other statuses show neither badge.
			if (!string.IsNullOrEmpty(_moderationStatus))
			{
				this.likeButton.gameObject.SetActive(false);
				if (_moderationStatus.Equals(GalleryThumb.STATUS_INMODERATION)){
					pendingDisplay.SetActive(true);
				}
				if (_moderationStatus.Equals(GalleryThumb.STATUS_REJECTED)){
					rejectedDisplay.SetActive(true);
				}
			}
		}
	}

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		thumbNail.enabled = false;
		pendingDisplay.SetActive(false);
		rejectedDisplay.SetActive(false);
	}

	void Update()
	{}

	public void loadThumbNail()
	{
		if (imgUrl != null)
        {
			if (!isPublic)
			{
				LegoApi.instance.loadPrivateImage(imgUrl);
				LegoApi.instance.OnLoadPrivateImage += OnLoadPrivateImage;
			} else 
			{
				StartCoroutine(loadThumbNailIntoImage());
			}
        }
	}

	private void OnLoadPrivateImage(string imgUrl, Texture2D texture)
	{
		// The event reaches every subscribed thumb, so each one filters by its own URL and
		// unsubscribes only on a match.
		if (this.imgUrl.Equals(imgUrl) && thumbNail != null)
		{
			LegoApi.instance.OnLoadPrivateImage -= OnLoadPrivateImage;
			thumbNail.enabled = true;
			thumbNail.texture = texture;
			thumbLoaded = true;
			gallery.imageLoaded(this);
		}
	}

	public IEnumerator loadThumbNailIntoImage()
	{
        WWW www = new WWW(imgUrl);
		yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // A 1x1 placeholder that LoadImageIntoTexture resizes to the downloaded image. On an
            // error, thumbLoaded stays false, so the next OnEnable retries.
            thumbNail.texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture((Texture2D)thumbNail.texture);
			thumbNail.enabled = true;
			thumbLoaded = true;
			gallery.imageLoaded(this);
        }
        www.Dispose();
        www = null;
	}

	public void OnEnable(){
		// Right after instantiation imgUrl is still null, so nothing loads until Gallery calls
		// loadThumbNail.
		if(!thumbLoaded)
			loadThumbNail();
	}

	public void OnDisable(){
		if(thumbLoaded) {
			thumbLoaded = false;
			DestroyImmediate(thumbNail.texture);
            thumbNail.texture = null;
            Resources.UnloadUnusedAssets();
		}
	}

	internal void setTitle(string title)
	{
		textTitle.text = title;
		this.title = title;
	}

	public void clickThumb()
	{
		gallery.showDetail(this);
	}

	public void setupLikeButton(LegoApi legoApi, string itemId, int likes)
	{
		likeButton.setLegoApi(legoApi);
		likeButton.itemId = itemId;
		likeButton.likes = likes;
	}
}
