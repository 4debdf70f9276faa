/*
 * A gallery thumbnail that loads its cover image and like count when activated and releases its
 * image texture when deactivated, so VideoLoader's visibility toggling decides what stays in
 * memory. Playing fetches the video's detail record once, caches the Medium Mp4 URL and hands the
 * thumbnail to Videos.playMovie; later plays reuse the cached URL.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LegoApiRequests;
using System.Text.RegularExpressions;
using FullSerializer;

public class VideoThumb : MonoBehaviour
{
	public RectTransform rectTransform;
	public Text textDescription;
	
	public Image mask;
	public RawImage imageThumb;
	public string videoId;
	public Videos videos;
	public string category;

	public string thumbNailUrl;
	private bool thumbLoaded;
	private string videoUrl;
	
	private bool likesLoaded;
	public LegoApi legoApi;
	public LikeButton likeButton;

	public bool visibleInCategory = true;

	void Awake()
	{
		// Starts inactive; all loading waits for OnEnable.
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () 
	{
	}

	public void setDescription(string description)
	{ 

		// Strips a leading run of digits, hyphens and spaces, then cuts to 30 characters plus an
		// ellipsis. Example: "12 - Build a ship" becomes "Build a ship".
		string newDescription = Regex.Replace(description, "^[0-9\\- ]*", string.Empty);
		
		if(newDescription.Length > 30)
		{
			newDescription = newDescription.Substring(0, 30) + "...";
		}
		
		textDescription.text = newDescription;
	}
	
	private void loadThumbNail()
	{		
		StartCoroutine(loadThumbNailIntoImage() );
	}
	
	public IEnumerator loadThumbNailIntoImage()
	{
		// Fetches the cover image variant of the thumbnail URL.
		string url = thumbNailUrl.Replace("_thumbnail", "_coverimage");

		WWW www = new WWW (url); 
		yield return www;
		
		if (string.IsNullOrEmpty(www.error))
		{ 
			int thumbWidth = (int)imageThumb.rectTransform.rect.width;
			int thumbHeight = (int) imageThumb.rectTransform.rect.height;
			
			// The texture is created at the image rect's size, and sizeDelta then pins the rect to
			// that same size.
			imageThumb.texture = new Texture2D (thumbWidth, thumbHeight, TextureFormat.RGB24, false);
			
			www.LoadImageIntoTexture(imageThumb.texture as Texture2D);
			imageThumb.rectTransform.sizeDelta = new Vector2(thumbWidth, thumbHeight);
			
			thumbLoaded = true;
		}
		
		www.Dispose();
		www = null;
	}

	public void playVideo()
	{
		videos.showLoading();

		// Details are fetched until a URL is cached; after that, play goes straight to Videos.
		if (videoUrl == null)
		{
			StartCoroutine(loadVideoDetails());
		}
		else
		{
			videos.playMovie(this);
		}
	}

	public string getVideoUrl()
	{
		return videoUrl;
	}

	private IEnumerator loadVideoDetails()
	{
		string uri = VideoLoader.VIDEO_DETAIL_URL;
		uri = uri.Replace("{id}", videoId);
		uri = uri.Replace("{endpoint}", ConfigManager.instance.getVideoDetailUrl());
		
		WWW www = new WWW(uri);
		yield return www;
		
		if (string.IsNullOrEmpty(www.error))
		{
			fsData wwwData = fsJsonParser.Parse(www.text);
			
			System.Collections.Generic.Dictionary<string,fsData> jsonData =  wwwData.AsDictionary;
			
			if (jsonData.ContainsKey("VideoFormats"))
			{
				fsData videoFormats;
				jsonData.TryGetValue("VideoFormats", out videoFormats);
				if (!videoFormats.IsNull)
				{
					foreach (fsData formatRow in videoFormats.AsList)
					{
						fsData quality;
						formatRow.AsDictionary.TryGetValue("Quality", out quality);
						
						fsData format;
						formatRow.AsDictionary.TryGetValue("Format", out format);
						
						// Only a Medium-quality Mp4 format plays.
						if (quality.AsString.Equals("Medium") && format.AsString.Equals("Mp4"))
						{
							fsData url;
							formatRow.AsDictionary.TryGetValue("Url", out url);

							videoUrl = url.AsString;

							// Each matching format row calls playMovie.
							videos.playMovie(this);
						}
					}
				}
			}
		}
		// A failed request or no Medium Mp4 format plays nothing, so the loading that playVideo
		// showed is hidden again.
		if (videoUrl == null)
		{
			videos.hideLoading();
		}
		www.Dispose();
		www = null;		
	}

	public int getLikes()
	{
		return likeButton.likes;
	}

	public void OnEnable()
	{
		// The flags skip work already done on repeated enables; thumbLoaded is reset on disable,
		// while likesLoaded is never reset here, so likes load once.
		if (!thumbLoaded)
		{
			loadThumbNail();
		}
		
		if (!likesLoaded)
		{
			likeButton.legoApi = legoApi;
			likeButton.itemId = videoId;
			loadLikes ( );
		}
	}

	public void OnDisable()
	{
		if(thumbLoaded)
		{
			thumbLoaded = false;
			// Destroys the texture and unloads unused assets, so the next enable fetches the image
			// again.
			DestroyImmediate(imageThumb.texture);
			imageThumb.texture = null;
			Resources.UnloadUnusedAssets();
		}
	}

	private void loadLikes()
	{
		// Unsubscribes in onGotLikes on the reply for its own video; if that reply never arrives the
		// handler stays attached.
		legoApi.OnGetLikes += onGotLikes;
		legoApi.getLikes(videoId);
	}
	
	private void onGotLikes(string itemId, int newLikes)
	{
		// Every thumb hears every reply; only the one for this video is taken.
		if (itemId != videoId)
		{
			return;
		}

		likeButton.likes = newLikes;
		
		legoApi.OnGetLikes -= onGotLikes;
		
		likesLoaded = true;
	}
}
