/*
 * Posts a like for one item and shows its count. A click posts at once when the user is logged in;
 * otherwise it opens the login popup and posts after LegoIDLogin raises OnLogin. Once the post
 * succeeds, it asks the API for the item's likes and shows the reply, and each handler
 * unsubscribes itself when its reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LikeButton : MonoBehaviour {

    public Text textLikes;

    int _likes = 0;
    /// <summary>
    /// Setting the count also writes it to the label.
    /// </summary>
    public int likes
    {
        get { return _likes; }
        set 
        {
            _likes = value;
            textLikes.text = "" + _likes;
        }
    }

    public LegoApi legoApi;

    public LikeType likeType;

    /// <summary>
    /// Set from code rather than the inspector, and sent with both the post and the count request.
    /// </summary>
    [System.NonSerialized]
    public string itemId;

    /// <summary>
    /// Like types missing here make postLikeToApi throw a KeyNotFoundException.
    /// </summary>
    Dictionary<LikeType, string> likeTypeMapping = new Dictionary<LikeType, string>()
    {
        {LikeType.ALBUM, "Album"},
        {LikeType.VIDEO, "Video"}
    };

    void Awake()
    {
        Button b = GetComponent<Button>();
        if (b != null)
        {
            b.onClick.AddListener(delegate()
            {
                clickHandler();
            }
            );
        }
    }

	void Start () {
	}

    void clickHandler()
    {
        if (LegoIDLogin.instance.isLoggedIn())
        {
            postLikeToApi();
        }
        else
        {
            // Posts the like after a successful sign-in. The handler is removed before it is
            // added, so several clicks while logged out post one like.
            LegoIDLogin.instance.OnLogin -= onLogin;
            LegoIDLogin.instance.OnLogin += onLogin;
            LegoIDLogin.instance.showLoginPopup();
        }
    }

    public void setLegoApi(LegoApi api)
    {
        legoApi = api;
    }

    void onGetLikes(string id, int newLikes)
    {
        // Replies for other items, such as the list's thumbs, are left to their own handlers.
        if (id != itemId)
        {
            return;
        }

        legoApi.OnGetLikes -= onGetLikes;

        likes = newLikes;
    }

    /// <summary>
    /// After the post completes, the button subscribes to counts and requests them for itemId.
    /// </summary>
    void onPostedLike()
    {
        legoApi.OnPostedLike -= onPostedLike;
        legoApi.OnGetLikes += onGetLikes;

        legoApi.getLikes(itemId);
    }

    void onLogin()
    {
        LegoIDLogin.instance.OnLogin -= onLogin;
        postLikeToApi();
    }

    void postLikeToApi()
    {
        // Falls back to the shared LegoApi.instance; the handler is subscribed before posting so
        // the reply cannot arrive unheard.
        if (legoApi == null)
        {
            legoApi = LegoApi.instance;
        }

        legoApi.OnPostedLike += onPostedLike;
        legoApi.postLike(itemId, likeTypeMapping[likeType]);
    }
}
