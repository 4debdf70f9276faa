/*
 * Wraps the gallery, comments and likes web services in coroutines on one component that other
 * code reaches through the static instance. Each public call starts a coroutine that builds a
 * query string with buildUrl, usually adds headers from getHeaders carrying the login cookie,
 * sends a WWW request, logs it, and reports parsed results through one of the events. Most
 * requests toggle the loading and error canvases around them. checkResponseError and
 * checkJsonIsValid switch to the error canvas and stop every coroutine on this component. Album
 * lists from getAlbums and getMyAlbums build up in one shared list, which each call clears first
 * and which is handed to subscribers as is.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using I2.Loc.SimpleJSON;
using System;
using LinqTools;

public class LegoApi : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so this component must have woken before other code calls through it; if
	/// several instances exist, the last one to wake is kept.
	/// </summary>
	public static LegoApi instance;

	public GameObject loadingCanvas;
	public GameObject errorCanvas;
	/// <summary>
	/// showError calls hide and then show on this background.
	/// </summary>
	public DroidBackground droidBackgroundError;

	public delegate void OnPublishCompleteEvent();
	public event OnPublishCompleteEvent OnPublishComplete;

	public delegate void OnGetAlbumsEvent(List<GalleryItem> galleryItems);
	public event OnGetAlbumsEvent OnGetAlbums;

	public delegate void OnGetMyAlbumsEvent(List<GalleryItem> galleryItems);
	public event OnGetMyAlbumsEvent OnGetMyAlbums;

    public delegate void OnDeleteAlbumEvent();
	public event OnDeleteAlbumEvent OnDeleteAlbum;

    public delegate void OnGetCommentsEvent(List<CommentItem> commentItems);
	public event OnGetCommentsEvent OnGetComments;

    public delegate void OnPostedCommentEvent();
	public event OnPostedCommentEvent OnPostedComment;

    public delegate void OnPostedLikeEvent();
	public event OnPostedLikeEvent OnPostedLike;

    public delegate void OnGetLikesEvent(string itemId, int likes);
	public event OnGetLikesEvent OnGetLikes;

    public delegate void OnLoadPrivateImageEvent(string imgUrl, Texture2D texture);
	public event OnLoadPrivateImageEvent OnLoadPrivateImage;

    /// <summary>
    /// Sent as the FilterKey form field with every comment and like.
    /// </summary>
    private string FilterKey
    {
        get {return "Starwars Force Builder";}
    }

    private string EndPointGallery {
        get { return ConfigManager.instance.getGalleryUrl(); }
    }

    private string EndPointLikes {
        get { return ConfigManager.instance.getLikeUrl(); }
    }

    private string EndPointComments {
        // Resolves to the configured comments URL plus the suffix below, so a base of base becomes
        // base/comments; getComments adds .json to that.
        get { return ConfigManager.instance.getCommentsUrl() + COMMENTS_ENDPOINT_SUFFIX; }
    }
    private string COMMENTS_ENDPOINT_SUFFIX = "/comments";

	/// <summary>
	/// getAlbums and getMyAlbums both clear this list and then fill it, and subscribers get this
	/// same list object, so calling either again empties and refills a list a subscriber may still
	/// hold.
	/// </summary>
	private List<GalleryItem> galleryItems = new List<GalleryItem>();

    /// <summary>
    /// Both canvases start hidden.
    /// </summary>
    public void Awake() {
       instance = this;
       hideError();
       hideLoading();
    }

	/// <summary>
	/// texture is a file reference passed to DataManager.loadFile, not image data.
	/// </summary>
	public void publishPhoto(string texture, string title, string description)
	{
		StartCoroutine(publishPhotoCoroutine(texture, title, description));
    }

	/// <summary>
	/// The five POSTs share one header dictionary that is edited between steps, so a header set for
	/// one step carries into later steps unless overwritten; the Content-Type set for the title
	/// step is still in place for the description and finish steps. Every step sends the session id
	/// as csrfToken in the query string. Steps two to five address the album by the id returned in
	/// step one.
	/// </summary>
	private IEnumerator publishPhotoCoroutine(string texture, string title, string description)
	{		 
		showLoading();

		//Request headers
		Dictionary<string, string> requestHeaders = getHeaders(EndPointGallery, null, true);
		// The indexer replaces the Content-Type that getHeaders already added, where Add would
		// throw on the existing key.
		requestHeaders["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";

		string token = LegoIDLogin.instance.getSessionId();
		string userId = LegoIDLogin.instance.getUserId();
		string experience = ConfigManager.instance.getLegoIDExperience();
		string system = ConfigManager.instance.getSystem();

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("csrfToken", token);

        //Create Album. 1st POST request
        WWWForm form = new WWWForm();
        form.AddField("userId", userId);
        form.AddField("Culture", "en-US");
        form.AddField("Experiences[]", experience);
        form.AddField("SystemTags[]", WWW.EscapeURL(system));

        // getHeaders adds no Content-Length, so Add works here; later steps must use the indexer
        // to replace it.
        requestHeaders.Add("Content-Length", form.data.Length.ToString());
        string url = buildUrl(EndPointGallery + "/albums", getParameters);

        WWW www = new WWW(url, form.data, requestHeaders);
		yield return www;

		Log(www);

		// The album id is read before the error check because the response body is the quoted id.
		string albumId = www.text.Trim('\"'); //remove string quotes
        // On an error this shows the error canvas and stops every coroutine on this component; the
        // statements up to the next yield still run.
        checkResponseError(www);
        www.Dispose();


		//Publish Image. 2nd POST request
		form = new WWWForm ();
		// The file bytes are sent as the raw request body, and Content-Length is set from their
		// length.
		byte[] data = DataManager.loadFile (texture);
		
		requestHeaders ["Content-Type"] = "image/png";
        requestHeaders ["Content-Length"] = data.Length.ToString();

        url = buildUrl(EndPointGallery + "/albums/" + albumId + "/image", getParameters);

        www = new WWW (url, data, requestHeaders);
		yield return www;

		Log(www);

		checkResponseError(www);
		www.Dispose ();


		//Assign title. 3rd POST request
		form = new WWWForm ();
		form.AddField("text", title);

		requestHeaders ["Content-Type"] = "charset=UTF-8";
		requestHeaders ["Content-Length"] = form.data.Length.ToString();

        url = buildUrl(EndPointGallery + "/albums/" + albumId + "/title", getParameters);

        www = new WWW (url, form.data, requestHeaders);
		yield return www;

		Log(www);

		checkResponseError(www);
        www.Dispose ();


		//Assign description. 4th POST request
		form = new WWWForm ();
		form.AddField("text", description);

        requestHeaders ["Content-Length"] = form.data.Length.ToString();

        url = buildUrl(EndPointGallery + "/albums/" + albumId + "/description", getParameters);

        www = new WWW (url, form.data, requestHeaders);
		yield return www;

		Log(www);

		checkResponseError(www);
		www.Dispose ();


		//Finish Album creation. 5th POST request
		form = new WWWForm ();
		// The token goes both in the form body and, through getParameters, in the query string.
		form.AddField("csrfToken", token);
        
        requestHeaders ["Content-Length"] = form.data.Length.ToString();

        url = buildUrl(EndPointGallery + "/albums/" + albumId + "/finish", getParameters);

        www = new WWW (url, form.data, requestHeaders);
		yield return www;
		
		Log(www);
		
		checkResponseError(www);
		www.Dispose ();

		// Loading is hidden and OnPublishComplete raised only after the fifth response has been
		// checked.
		hideLoading();

        if (OnPublishComplete != null)
            OnPublishComplete();
	}

	/// <summary>
	/// Starts at page 1 with an emptied list; getAlbumsCoroutine itself chains the later pages.
	/// </summary>
	public void getAlbums(AlbumSortOrder order=AlbumSortOrder.RECENT)
	{
		galleryItems.Clear();
		getAlbumsAtPage(1, order);
	}

	private void getAlbumsAtPage(int page, AlbumSortOrder order)
	{
        StartCoroutine(getAlbumsCoroutine(page, order));
    }

	/// <summary>
	/// Each page runs as its own coroutine. When Page is below TotalPages, it starts the next page
	/// and ends without hiding the loading canvas, so the overlay stays up across the chain and
	/// OnGetAlbums fires once, after the last page. For example, with TotalPages 3, pages 1, 2 and
	/// 3 are fetched in turn and their items appended to galleryItems before the event passes the
	/// combined list.
	/// </summary>
	private IEnumerator getAlbumsCoroutine(int page=1, AlbumSortOrder order=AlbumSortOrder.RECENT)
	{		 
		showLoading();

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("Culture", LocalizationManager.Instance.getCurrentLanguage());
        getParameters.Add("Page", page.ToString());

        string experience = ConfigManager.instance.getLegoIDExperience();
        string system = ConfigManager.instance.getSystem();
        getParameters.Add("Experience", experience);
        // The key is written already percent-encoded because buildUrl inserts keys and values
        // without encoding them; %5B%5D is the encoded form of [].
        getParameters.Add("systemTag%5B%5D", WWW.EscapeURL(system));

        // RECENT is the default ordering and sends no Order parameter; any other order is sent as
        // its enum integer value.
        if (order != AlbumSortOrder.RECENT)
        	getParameters.Add("Order", ((int)order).ToString());

        string url = buildUrl(EndPointGallery + "/albums", getParameters);

        WWW www = new WWW (url);
        yield return www;

		Log(www);

		checkResponseError(www);

        JSONNode jsonData = JSON.Parse(www.text);
		if (checkJsonIsValid(jsonData))		
		{
			// Items are not filtered by experience or system here, since the query already names
			// both.
			parseAlbumItems(jsonData["Items"], false, false);
			
			int currentPage = jsonData["Page"].AsInt;
			int totalPages = jsonData["TotalPages"].AsInt;
			
			//pagination
			if (currentPage < totalPages)
			{
				getAlbumsAtPage(currentPage + 1, order);
			}
			else 
			{
				hideLoading();
                if(OnGetAlbums != null)
					OnGetAlbums(galleryItems);
			}
		}

        www.Dispose ();
	}


    /// <summary>
    /// Builds a GalleryItem for each entry in json and appends it to galleryItems unless a filter
    /// drops it. With a validation flag set, an entry is kept only when its SystemTags or
    /// Experiences array contains the configured value exactly, so an entry lacking that array is
    /// dropped. Each entry is read as having a first image with a Large URL.
    /// </summary>
    private void parseAlbumItems(JSONNode json, bool validateExperience=true, bool validateSystem=true)
    {
        string experience = ConfigManager.instance.getLegoIDExperience();
        string system = ConfigManager.instance.getSystem();

    	for (int i=0; i < json.Count; i++)
        {
            GalleryItem item = new GalleryItem();
            string imageUrl = json[i]["Images"][0]["ImageUrls"]["Large"]["Url"];

            item.imageUrl = imageUrl;
            item.title = json[i]["Title"];
            item.description = json[i]["Description"];
			item.id = json[i]["Id"];
			
			item.likes = json[i]["SocialStatistics"]["Likes"].AsInt;
			item.comments = json[i]["SocialStatistics"]["Comments"].AsInt;

			string reason = json[i]["Reason"];
			// A missing Reason and the literal text null both become an empty string.
			item.reason = string.IsNullOrEmpty(reason) || reason.Equals("null") ? string.Empty : reason;
			
            item.author = json[i]["UserName"];
            item.moderationStatus = json[i]["Status"];

			item.date = json[i]["Created"];

            //validate albums per experience and system

            JSONNode systemTags = json[i]["SystemTags"];
            JSONNode experiences = json[i]["Experiences"];
            if (validateSystem)
	            if (systemTags == null || systemTags.AsArray == null || !systemTags.AsArray.Cast<JSONNode>().Select(x=>x.Value).Contains(system))
	            	continue;

			if (validateExperience)
	            if (experiences == null || experiences.AsArray == null || !experiences.AsArray.Cast<JSONNode>().Select(x => x.Value).Contains(experience))
	            	continue;

            galleryItems.Add(item);
        }
	}

    /// <summary>
    /// Clears the shared list before the request, so only this response's items are reported.
    /// </summary>
    public void getMyAlbums()
    {
        galleryItems.Clear ();
		StartCoroutine(getMyAlbumsCoroutine());
    }

    private IEnumerator getMyAlbumsCoroutine()
    {
		showLoading();

		//Request headers
		Dictionary<string, string> requestHeaders = getHeaders(EndPointGallery, null, true);

        string token = LegoIDLogin.instance.getSessionId();
        string experience = ConfigManager.instance.getLegoIDExperience();
        string system = ConfigManager.instance.getSystem();

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("csrfToken", token);
        getParameters.Add("Experiences", experience);
        getParameters.Add("SystemTags", WWW.EscapeURL(system));

        // Appended after buildUrl because the status key repeats, which one dictionary can't hold.
        // It begins with & because buildUrl's result already has a query string.
        string statusParams = "&status%5B%5D=PendingModeration&status%5B%5D=InModeration&status%5B%5D=Approved&status%5B%5D=Rejected&status%5B%5D=PreModerated";

        string url = buildUrl(EndPointGallery + "/myalbums", getParameters);
        WWW www = new WWW (url + statusParams, null, requestHeaders);

        yield return www;

		Log(www);

        // Unlike getAlbums, the HTTP error is not checked here; only JSON that doesn't parse
        // switches to the error canvas.
        JSONNode jsonData = JSON.Parse(www.text);
		if (checkJsonIsValid(jsonData))		
		{
			// Both filters are on, so only albums tagged with the configured system and experience
			// are reported.
			parseAlbumItems(jsonData["Items"], true, true);

            if (OnGetMyAlbums != null)
                OnGetMyAlbums(galleryItems);
        }

        www.Dispose ();
		hideLoading();
    }

    public void deleteAlbum(string albumId)
    {
        StartCoroutine(deleteAlbumCoroutine(albumId));
    }

    /// <summary>
    /// Posts the configured experience with -deleted appended as the album's Experiences value on
    /// the experiences endpoint. parseAlbumItems compares experiences exactly, so an album carrying
    /// only that tag fails its experience check.
    /// </summary>
    private IEnumerator deleteAlbumCoroutine(string albumId)
    {
		showLoading();

		//Request headers
		Dictionary<string, string> requestHeaders = getHeaders(EndPointGallery, null, true);
		requestHeaders["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";

        string token = LegoIDLogin.instance.getSessionId();

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("csrfToken", token);

        string url = buildUrl(EndPointGallery + "/albums/" + albumId + "/experiences", getParameters);
        
        WWWForm form = new WWWForm();
        form.AddField("Experiences[]", ConfigManager.instance.getLegoIDExperience() + "-deleted");

        requestHeaders.Add("Content-Length", form.data.Length.ToString());

        WWW www = new WWW (url, form.data, requestHeaders);
        yield return www;

        Log(www);

        if(OnDeleteAlbum != null)
            OnDeleteAlbum();

        www.Dispose ();
		hideLoading();
    }

    public void getComments(string itemId)
    {
        StartCoroutine(getCommentsCoroutine(itemId));
    }

    /// <summary>
    /// Fetches only the first page of up to 100 comments, sorted Descending, in the current
    /// language.
    /// </summary>
    private IEnumerator getCommentsCoroutine(string itemId)
    {
		showLoading();

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("objectId", itemId);
        getParameters.Add("page", "1");
        getParameters.Add("pageSize", "100");
        getParameters.Add("Culture", LocalizationManager.Instance.getCurrentLanguage());
        getParameters.Add("SortDirection", "Descending");

        string url = buildUrl(EndPointComments + ".json", getParameters);
        WWW www = new WWW (url);
        yield return www;

		Log(www);
		checkResponseError(www);

        // Parse
        JSONNode jsonData = JSON.Parse(www.text);     
        // A response that doesn't parse raises no event and no error canvas; the loading canvas is
        // still hidden below.
        if (jsonData != null)
        {
            JSONNode json = jsonData["Items"];
            List<CommentItem> comments = new List<CommentItem>();
            for (int i=0; i < json.Count; i++)
            {
                CommentItem item = new CommentItem();
                item.date = json[i]["Created"];
                item.comment = json[i]["Text"];
                item.userId = json[i]["UserId"];
                
                comments.Add(item);
            }

            if(OnGetComments != null)
                OnGetComments(comments);
        }
			
        www.Dispose ();
		hideLoading();
    }

    public void postComment(string itemId, string comment, string objectType="Album")
    {
        StartCoroutine(postingComment(itemId, comment, objectType));
    }

    /// <summary>
    /// Each comment is sent with PreModerated set to true and the language currently in use.
    /// </summary>
    private IEnumerator postingComment(string itemId, string comment, string objectType)
    {
		showLoading();

		//Parameters
        string token = LegoIDLogin.instance.getSessionId();

        //Request headers
        Dictionary<string, string> requestHeaders = getHeaders(EndPointComments, null, true);

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("csrfToken", token);

        //POST parameters
        WWWForm form = new WWWForm();
        form.AddField("TargetObjectType", objectType);
        form.AddField("ObjectId", itemId);
        form.AddField("PreModerated", "true");
        form.AddField("FilterKey", FilterKey);
        form.AddField("Language", LocalizationManager.Instance.getCurrentLanguage());
        form.AddField("Comment", comment);
        form.AddField("ContextReference", "http://www.toybricks.example");

        string url = buildUrl(EndPointComments, getParameters);
        WWW www = new WWW (url, form.data, requestHeaders);
        yield return www;

		Log(www);
		checkResponseError(www);

        // The rest of this step still runs after checkResponseError stops the coroutine, so only a
        // comment the server took is reported as posted.
        if (string.IsNullOrEmpty(www.error) && OnPostedComment != null)
            OnPostedComment();

        www.Dispose ();
		hideLoading();
    }

    public void postLike(string itemId, string type)
    {
        StartCoroutine(postLikesCoroutine(itemId, type));
    }

    /// <summary>
    /// Runs without showing the loading canvas.
    /// </summary>
    private IEnumerator postLikesCoroutine(string itemId, string objectType)
	{
        string token = LegoIDLogin.instance.getSessionId();

        //REQUEST headers
        string endpoint = EndPointLikes + "/likes/";
        Dictionary<string, string> requestHeaders = getHeaders(endpoint, null, true);
        requestHeaders["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";

        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();
        getParameters.Add("csrfToken", token);

        //POST parameters
        WWWForm form = new WWWForm();
        form.AddField("TargetObjectType", objectType);
        form.AddField("Id", itemId);
        form.AddField("FilterKey", FilterKey);
        form.AddField("ContextReference", "http://www.toybricks.example");
        form.AddField("Type", "Like");

        string url = buildUrl(endpoint, getParameters);
        WWW www = new WWW (url, form.data, requestHeaders);
        yield return www;

		Log(www);
		checkResponseError(www);

        // The rest of this step still runs after checkResponseError stops the coroutine, so only a
        // like the server took is reported as posted.
        if (string.IsNullOrEmpty(www.error) && OnPostedLike != null)
            OnPostedLike();

        www.Dispose ();
    }

    public void getLikes(string ItemId)
    {
        StartCoroutine(getLikesCoroutine(ItemId));
    }

	/// <summary>
	/// No headers are passed and the query string is empty, so buildUrl only adds a trailing ?.
	/// </summary>
	private IEnumerator getLikesCoroutine(string itemId)
	{
        //GET parameters
        Dictionary<string, string> getParameters = new Dictionary<string, string>();

        string url = buildUrl(EndPointLikes + "/objects/"+itemId+".json", getParameters);
        WWW www = new WWW (url);
        yield return www;

		Log(www);

        JSONNode json = JSON.Parse(www.text);
        if (OnGetLikes != null && json != null)
            OnGetLikes(itemId, json["TotalLikes"].AsInt);

        www.Dispose ();
	}

    public void loadPrivateImage(string imgUrl) {
        StartCoroutine(loadPrivateImageCoroutine(imgUrl));
    }

    /// <summary>
    /// Passing false leaves out the Accept header. Passing imgUrl makes Host match the image's
    /// server while Referer stays the gallery endpoint, and the login cookie goes with the request.
    /// </summary>
    private IEnumerator loadPrivateImageCoroutine(string imgUrl)
	{
		//Request headers
		Dictionary<string, string> requestHeaders = getHeaders(EndPointGallery, imgUrl, false);

        WWW www = new WWW (imgUrl, null, requestHeaders);
        yield return www;

		Log(www);

        if (string.IsNullOrEmpty(www.error) && OnLoadPrivateImage != null)
            OnLoadPrivateImage(imgUrl, www.texture);

        www.Dispose ();
    }

	/// <summary>
	/// Host is taken from url, which defaults to endpoint; new Uri throws if that string isn't an
	/// absolute URI. Each call returns a new dictionary, so callers may edit it freely.
	/// </summary>
	private Dictionary<string, string> getHeaders(string endpoint, string url=null, bool includeAcceptEncoding=true)
    {
    	url = url ?? endpoint;

        //Request headers
        Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

        if (includeAcceptEncoding) {
	        requestHeaders.Add("Accept", "application/json");
	    }
        requestHeaders.Add("Cookie", LegoIDLogin.instance.getCookie());
        requestHeaders.Add("Content-Type", "charset=UTF-8");
		requestHeaders.Add("Accept-Encoding", "gzip, deflate");
        requestHeaders.Add("Accept-Language", "en-US,en;q=0.5");
        requestHeaders.Add("Host", new System.Uri(url).Host);
        requestHeaders.Add("Referer", endpoint);
        requestHeaders.Add("Connection", "keep-alive");
        requestHeaders.Add("Pragma", "no-cache");
        requestHeaders.Add("Cache-Control", "no-cache");

        return requestHeaders;
    }

    /// <summary>
    /// Joins pairs as key=value separated by &amp; in the dictionary's enumeration order, without
    /// encoding, and always adds ?. For example, {csrfToken: t, Page: 2} on base gives
    /// base?csrfToken=t&amp;Page=2, and an empty dictionary gives base?.
    /// </summary>
    private string buildUrl(string url, Dictionary<string, string> getParameters)
    {
    	string queryString = string.Empty;
    	int i=0;

    	foreach(KeyValuePair<string, string> pair in getParameters)
    	{
			queryString += pair.Key + "=" + pair.Value;
			if (i < (getParameters.Count-1))
				queryString += "&";

			i++;
    	}

    	string parametizedUrl = url + "?" + queryString;

    	return parametizedUrl;
    }

    /// <summary>
    /// StopAllCoroutines ends every coroutine started on this component, including other requests
    /// in flight, such as a likes lookup.
    /// </summary>
    private void checkResponseError(WWW www)
    {
		if (!string.IsNullOrEmpty(www.error))
		{
			showError();
			StopAllCoroutines();
		}
    }

    //Debugging Tools
	public static void Log(WWW www)
	{
		if (UnityEngine.Debug.isDebugBuild)
		{
			// Only the part before ? is logged, so query values such as csrfToken stay out of the
			// log.
			string url = www.url == null ? null : www.url.Split('?')[0];
			if (string.IsNullOrEmpty(www.error))
			{
                UnityEngine.Debug.Log("WWW.Url: " + url);
			}
			else
			{
				UnityEngine.Debug.LogWarning("WWW.Error: " + www.error + "   Url:" + url);
            }
        }
	}

    /// <summary>
    /// On null this reacts like checkResponseError and returns false, so the caller skips parsing.
    /// </summary>
    private bool checkJsonIsValid(JSONNode json)
    {
        if (json == null)
        {
			showError();
            StopAllCoroutines();
            return false;
        }

		return true;
    }

	/// <summary>
	/// If the date doesn't parse, d keeps DateTime.MinValue and the result is 01 Jan 0001, with the
	/// month name taken from the current language's culture.
	/// </summary>
	public static string formatServerDate(string date)
    {
		DateTime d;
		DateTime.TryParse(date, out d);
		return d.ToString("dd MMM yyyy", new CultureInfo(LocalizationManager.Instance.getCurrentLanguage())); 
    }

    /// <summary>
    /// Hides the loading canvas first, then calls hide and show on the droid background in that
    /// order.
    /// </summary>
    private void showError()
    {
        loadingCanvas.SetActive(false);
		errorCanvas.SetActive(true);
		droidBackgroundError.hide();
		droidBackgroundError.show();       
    }

	private void showLoading()
    {
		loadingCanvas.SetActive(true);
       	errorCanvas.SetActive(false);
    }

    private void hideError()
    {
        errorCanvas.SetActive(false);
    }

    private void hideLoading()
    {
        loadingCanvas.SetActive(false);
    }
}
