/*
 * Shows the comment list and the posting form for the album open in the Gallery detail view.
 * showComments takes the album id from gallery.detailThumb and requests its comments, and
 * OnGetComments rebuilds the list from the result. submitComment posts to that same stored id
 * after ensuring login, so showComments must run before posting. CommentItem is the per-comment
 * data the API delivers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommentItem
{
    public string comment;
    public string userId;
    public string date;
}

public class GalleryComments : MonoBehaviour
{
	public Gallery gallery;
	private LegoApi legoApi;
    public Text textComments;

    public GameObject commentsCanvas;
    public GameObject postCommentsCanvas;
    public GameObject commentPrefab;
    public RectTransform commentContainer;

    public InputField inputComment;
    public Button btnSubmitComment;
    public GameObject commentPostedText;
    public RectTransform commentScrollview;

    /// <summary>
    /// Set only by showComments; it is the album that posted comments go to.
    /// </summary>
    private string currentAlbumId;

    void Start()
    {
    	legoApi = LegoApi.instance;

    	commentsCanvas.SetActive(false);
    	postCommentsCanvas.SetActive(false);
    	hideCommentPosted();
    	legoApi.OnGetComments += OnGetComments;
    	btnSubmitComment.interactable = false;
    }

    void Update()
    {}

    public void setCommentCount(int commentsCount)
    {
        textComments.text = commentsCount.ToString();       
    }

    public void showComments()
    {
    	currentAlbumId = gallery.detailThumb.galleryItem.id;
        legoApi.getComments(currentAlbumId);         
    }

    private void OnGetComments(List<CommentItem> commentItems)
    {
        commentsCanvas.SetActive(true);

        // remove items already present
        for (int i = commentContainer.childCount - 1; i >= 0; i--)
        {
            GameObject go = commentContainer.GetChild(i).gameObject;
            Destroy(go);
        }

        // Comments stack downward from -80, and each one is as tall as its text plus 175. For
        // example, text heights of 50 and 100 give blocks of 225 and 275 at y -80 and -305. That
        // ends at -580, so the container becomes 580 tall and scrolls over all of them.
        float yOffset = -80f;
        foreach (CommentItem commentItem in commentItems)
        {
            GameObject go = Instantiate(commentPrefab);
            RectTransform rectTransform = go.GetComponent<RectTransform>();
            
            rectTransform.SetParent(commentContainer);
            rectTransform.anchoredPosition = new Vector2(0, yOffset);
            rectTransform.localScale = Vector3.one;
            // Insets the comment 490 units from each side of the container horizontally.
            rectTransform.offsetMin = new Vector2(490, rectTransform.offsetMin.y);
            rectTransform.offsetMax = new Vector2(-490, rectTransform.offsetMax.y);
            GalleryComment galleryComment = go.GetComponent<GalleryComment>();

            galleryComment.comment = commentItem.comment;
            galleryComment.textInfo.text = LegoApi.formatServerDate(commentItem.date);

            float height = galleryComment.textComment.preferredHeight + 175f;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

            yOffset -= height;
        }

        commentContainer.sizeDelta = new Vector2(commentContainer.sizeDelta.x, Mathf.Abs(yOffset));
    }

    public void hideComments()
    {
        hideCommentPosted();
        commentsCanvas.SetActive(false);
    }

    public void showPostComments()
    {
        postCommentsCanvas.SetActive(true);
    }

    public void hidePostComments()
    {
        postCommentsCanvas.SetActive(false);
    }

    public void updateCommentField()
    {
        // Submit is enabled only while the field holds at least one character.
        btnSubmitComment.interactable = inputComment.text.Length > 0;
    }

    public void submitComment()
    {
        if (LegoIDLogin.instance.isLoggedIn())
        {
            submitCommentToAPI();
        }
        else
        {
            // Removing before adding leaves a single login handler even if submit is tapped
            // repeatedly before logging in.
            LegoIDLogin.instance.OnLogin -= onLogin;
            LegoIDLogin.instance.OnLogin += onLogin;
            LegoIDLogin.instance.showLoginPopup();
        }
    }

    private void onLogin()
    {
        // Detaches itself so that only this one login posts the comment.
        LegoIDLogin.instance.OnLogin -= onLogin;
        submitCommentToAPI();
    }

    private void submitCommentToAPI()
    {
        legoApi.postComment(currentAlbumId, inputComment.text, "Album");
        legoApi.OnPostedComment += OnPostedComment;
    }

    private void OnPostedComment()
    {
        hidePostComments();
        inputComment.text = string.Empty;
        showCommentPosted();
    }

    private void showCommentPosted()
    {
        commentPostedText.SetActive(true);
        // Lowers the scroll view's top edge by 200 to make room for the posted notice;
        // hideCommentPosted restores it to 0.
        commentScrollview.offsetMax = new Vector2(commentScrollview.offsetMax.x, -200);
    }
    private void hideCommentPosted()
    {
        commentPostedText.SetActive(false);
        commentScrollview.offsetMax = new Vector2(commentScrollview.offsetMax.x, 0);
    }
}
