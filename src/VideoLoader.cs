/*
 * Builds a horizontally scrolling gallery of video thumbnails from a remote list. Start scales the
 * thumbnail size to the viewport, then a coroutine fetches the category list and starts one
 * coroutine per category to fetch its videos, following NextPage links. Each video becomes a
 * thumbnail at the end of the content row, and repositionThumbs packs only the thumbnails visible
 * in the selected category. A repeating timer activates only thumbnails near the visible area, and
 * that activation makes each VideoThumb load its image and likes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FullSerializer;
using LegoApiRequests;
using UnityEngine.UI;

public class VideoLoader : MonoBehaviour
{
	public GameObject errorView;
	public DroidBackground droidBackgroundError;
	public GameObject loadingView;

	public GameObject thumbPrefab;

	public RectTransform contentHolder;
	public RectTransform viewPort;
	public DropdownButton categorySelect;
	public Videos videos;
	public VideoScrollView videoScrollView;

	/* TUNABLES */
	private int IMAGE_PADDING = 200;

	/// <summary>
	/// Thumbnail width and height, like IMAGE_PADDING, start in canvas units and are scaled down in
	/// Start to fit the viewport height.
	/// </summary>
	private int IMAGE_WIDTH = 1800;
	private int IMAGE_HEIGHT = 1200;

	/// <summary>
	/// x of the first thumbnail; this one is not scaled.
	/// </summary>
	private int IMAGE_START_X = 1280;

	private string app_platform = "iPad";

	private const string APP_ID = "YOUR_APP_ID";
	private const string APP_CONTEXT = "Video";
	private const string APP_VERSION = "7.0";

	private List<VideoThumb> videoThumbs = new List<VideoThumb>();

	/// <summary>
	/// The braced placeholders are filled in by getCategoryListUrl.
	/// </summary>
	private const string VIDEO_LIST = "{endpoint}/api/v1/contentpromotion/{context}/{app_id}/{platform}/{version}/?languageVersion={locale}";
	/// <summary>
	/// Filled in per video by VideoThumb with its id and the detail endpoint.
	/// </summary>
	public static string VIDEO_DETAIL_URL = "{endpoint}/{id}";

	// Use this for initialization
	void Start ()
	{
		// The scale can only shrink, never grow. Example: a viewport 600 high gives 0.5, so
		// thumbnails become 900 by 600 with 100 padding and the scroll view snaps every 1000.
		float resizeScale = Mathf.Clamp(viewPort.rect.height / IMAGE_HEIGHT, 0, 1);

		
		IMAGE_WIDTH = Mathf.RoundToInt (IMAGE_WIDTH * resizeScale);
		IMAGE_HEIGHT = Mathf.RoundToInt (IMAGE_HEIGHT * resizeScale);
		IMAGE_PADDING = Mathf.RoundToInt (IMAGE_PADDING * resizeScale);

		videoScrollView.snapValue = IMAGE_WIDTH + IMAGE_PADDING;

		// Only the first existing child is removed.
		if (contentHolder.childCount > 0)
		{
			Destroy(contentHolder.GetChild(0).gameObject);
		}

		getVideoCategoryListFromAPI();

		errorView.SetActive(false);
		loadingView.SetActive(true);
		// refreshScrollview runs every 0.1 seconds from here on.
		InvokeRepeating("refreshScrollview", 0f, 0.1f);
	}

	private void getVideoCategoryListFromAPI()
	{
		StartCoroutine(loadVideoCategoryList());
	}

	private IEnumerator loadVideoCategoryList()
	{
		string videoListURL = getCategoryListUrl();

		WWW www = new WWW(videoListURL);
		yield return www;

		LegoApi.Log(www);

		bool hasError = false;

		if (string.IsNullOrEmpty(www.error))
		{
			fsData wwwData = fsJsonParser.Parse(www.text);

			Dictionary<string,fsData> jsonData =  wwwData.AsDictionary;

			if (jsonData.ContainsKey("PromotionLists"))
			{
				fsData promotionLists;
				jsonData.TryGetValue("PromotionLists", out promotionLists);
				if (!promotionLists.IsNull)
				{
					List<string> categories = new List<string>();

					// An empty list hides the loading view; the selector then receives an empty
					// category array.
					if (promotionLists.AsList.Count == 0)
					{
						Debug.LogWarning("no videos found for current language");
						loadingView.SetActive (false);
						StopAllCoroutines();
					}

					// Each category starts its own request, so thumbnails are appended in the
					// order responses arrive and categories can be interleaved in the row.
					foreach (fsData categoryRow in promotionLists.AsList)
					{
						fsData headerText;
						categoryRow.AsDictionary.TryGetValue("HeaderText", out headerText);

						fsData uri;
						categoryRow.AsDictionary.TryGetValue("Uri", out uri);

						StartCoroutine(getVideoList(uri.AsString, headerText.AsString));

						// Selector labels are the upper-cased header texts, in list order.
						categories.Add(headerText.AsString.ToUpper()); 

					}
					categorySelect.setItems(categories.ToArray());
				}
			} 
			else
			{
				// A response without PromotionLists counts as an error, just like a failed
				// request.
				hasError = true;
			}
		} 
		else
		{
			print("www.error" + www.error);
			hasError = true;
		}

		if (hasError)
		{
			showError();
		}

		www.Dispose();
	}

	private IEnumerator getVideoList(string uri, string category)
	{
		WWW www = new WWW(uri);
		yield return www;

		LegoApi.Log(www);

		if (string.IsNullOrEmpty(www.error))
		{

			fsData wwwData = fsJsonParser.Parse(www.text);

			Dictionary<string,fsData> jsonData =  wwwData.AsDictionary;

			if (jsonData.ContainsKey("Content"))
			{
				fsData content;
				jsonData.TryGetValue("Content", out content);
				if (!content.IsNull)
				{
					foreach (fsData videoDetail in content.AsList)
					{
						fsData id;
						videoDetail.AsDictionary.TryGetValue("Id", out id);

						fsData title;
						videoDetail.AsDictionary.TryGetValue("Title", out title);

						fsData thumbnailUri;
						videoDetail.AsDictionary.TryGetValue("ThumbnailUri", out thumbnailUri);

						// Entries missing an id, title or thumbnail URI are skipped.
						if (thumbnailUri.IsNull == false && title.IsNull == false && id.IsNull == false)
						{
							addVideoToGallery(title.AsString, thumbnailUri.AsString, id.AsString, category);
						}
					}
				}
			}

			if (jsonData.ContainsKey("NextPage"))
			{
				fsData nextPage;
				jsonData.TryGetValue("NextPage", out nextPage);
				
				// Each further page runs as a new coroutine with the same category label.
				if (!string.IsNullOrEmpty(nextPage.AsString))
				{
					StartCoroutine(getVideoList(nextPage.AsString, category));
				}
			}
		}
		www.Dispose();
	}

	private void addVideoToGallery(string description, string thumbNailUrl, string videoId, string category)
	{
		GameObject thumbObject = Instantiate(thumbPrefab) as GameObject;
		RectTransform thumbRect = thumbObject.GetComponent<RectTransform>();

		thumbRect.SetParent(contentHolder);
		
		thumbRect.localScale = Vector3.one;
		
		// childCount already includes this thumbnail, hence the minus one. Example at full scale:
		// the third thumbnail lands at 1280 + 2 * 2000 = 5280; repositionThumbs then recomputes
		// every position.
		int buttonPosX = IMAGE_START_X + (contentHolder.childCount - 1) * (IMAGE_WIDTH + IMAGE_PADDING);
		
		thumbRect.anchoredPosition = new Vector2(buttonPosX, 0);
		thumbRect.sizeDelta = new Vector2(IMAGE_WIDTH, IMAGE_HEIGHT);
		
		VideoThumb thumb = thumbObject.GetComponent<VideoThumb>();

		thumb.legoApi = LegoApi.instance;
		
		// Starts inactive; refreshScrollview activates it when it is near the view, and that
		// starts its loading.
		thumb.gameObject.SetActive(false);
		
		thumb.setDescription(description);
		thumb.thumbNailUrl = thumbNailUrl;
		thumb.videoId = videoId;
		thumb.videos = videos;
		thumb.category = category;

		videoThumbs.Add(thumb);

		repositionThumbs();
		loadingView.SetActive(false);
	}

	public void repositionThumbs()
	{
		// Visible thumbnails are packed left to right in child order; hidden ones keep their old
		// position.
		int i = 0;
		int buttonPosX = 0;
		foreach (Transform child in contentHolder)
		{
			if (child.GetComponent<VideoThumb>().visibleInCategory)
			{
				RectTransform rect = child.GetComponent<RectTransform>();
				
				buttonPosX = IMAGE_START_X + i * (IMAGE_WIDTH + IMAGE_PADDING);
				rect.anchoredPosition = new Vector2(buttonPosX, 0);

				++i;
			}
		}
		// The content's right edge is the last visible thumbnail's x plus half a width and one
		// padding; with none visible, buttonPosX stays 0.
		contentHolder.offsetMax = new Vector2(buttonPosX + (IMAGE_WIDTH / 2) + IMAGE_PADDING, contentHolder.offsetMax.y);
	}

	private string getCategoryListUrl()
	{
		string newListUrl = VIDEO_LIST;
		
		// The endpoint and locale are read from ConfigManager and LocalizationManager each time
		// the URL is built.
		newListUrl = newListUrl.Replace("{endpoint}", ConfigManager.instance.getVideoListUrl());
		newListUrl = newListUrl.Replace("{app_id}", APP_ID);
		newListUrl = newListUrl.Replace("{context}", APP_CONTEXT);
		newListUrl = newListUrl.Replace("{platform}", app_platform);
		newListUrl = newListUrl.Replace("{version}", APP_VERSION);
		newListUrl = newListUrl.Replace("{locale}", LocalizationManager.Instance.getCurrentLanguageISOCode());
		
		Debug.Log("VideoLoader.getCategoryListUrl: " + newListUrl);
		
		return newListUrl;
	}

	private void showError()
	{
		loadingView.SetActive(false);
		errorView.SetActive(true);
		droidBackgroundError.hide();
		droidBackgroundError.show();
	}

	public void closeErrorView()
	{
		errorView.SetActive(false);
	}

	private void refreshScrollview()
	{
		foreach (VideoThumb videoThumb in videoThumbs)
		{
			if (videoThumb.visibleInCategory)
			{
				// Position of the thumbnail after the content's scroll offset. Within 10000 units
				// it is activated, otherwise deactivated, which frees its texture in
				// VideoThumb.OnDisable; thumbnails hidden by category are left as they are.
				float videoObjectPosition = videoThumb.rectTransform.anchoredPosition.x + contentHolder.anchoredPosition.x;

				videoThumb.gameObject.SetActive(Mathf.Abs(videoObjectPosition) < 10000);
			}
		}
	}
}
