/*
 * Runs the publish flow as four canvases: pick a photo, enter a title, enter a description, then
 * review an overview and submit. Start lays out one fixed-width thumb per existing photo in a
 * horizontal row and keeps Accept disabled until a thumb is selected. The title and description
 * submit buttons stay disabled until their fields hold text, and each showStepN method steps back
 * one canvas. Submitting sends the selected image path, title and description to the API; its
 * completion event awards 100 force points, sets a preference flag and loads the gallery.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Publish : MonoBehaviour
{

    /// <summary>
    /// Thumbs are 1600 wide with 200 between them, and the first is placed 1270 from the content's
    /// left edge.
    /// </summary>
    const int IMAGE_WIDTH = 1600;
    const int IMAGE_PADDING = 200;
    const int IMAGE_START_X = 1270; // center it

    public GameObject step1Canvas;
    public GameObject step2Canvas;
    public GameObject step3Canvas;
    public GameObject step4Canvas;

    public Transform publishThumbPrefab;
    public RectTransform contentHolder;

    public Button btnAccept;

    PublishThumb currentThumb;

    public InputField titleEntry;
    public Button titleSubmit;

    public InputField descriptionEntry;
    public Button descriptionSubmit;

    public Text overviewTitle;
    public Text overviewUsername;
    public Text overviewDescription;
    public RawImage overviewImage;
    public LayoutElement layoutElement;

    void Start()
    {

        List<UserPhotoData> imagesOnDisk = UserPhotoData.loadImagesFromDisk();
      
        loadImagesToViewer(imagesOnDisk);

        step1Canvas.SetActive(true);
        step2Canvas.SetActive(false);

        btnAccept.interactable = false;
        // Half alpha marks Accept as disabled until setSelectedThumb restores full alpha.
        btnAccept.gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;

        titleSubmit.interactable = false;
        step3Canvas.SetActive(false);
        descriptionSubmit.interactable = false;
        step4Canvas.SetActive(false);

        // Start must run before submit so that the completion handler is attached.
        LegoApi.instance.OnPublishComplete += OnPublishComplete;
    }

    void loadImagesToViewer(List<UserPhotoData> photos)
    {
        // Create the thumbs

        foreach (var photo in photos)
        {
            var thumb = Instantiate(publishThumbPrefab);
            var publishThumb = thumb.GetComponent<PublishThumb>();
            publishThumb.publish = this;

            var rectTransform = publishThumb.GetComponent<RectTransform>();
            rectTransform.SetParent(contentHolder);

            // load texture

            var tex = new Texture2D(2, 2);
            // LoadImage replaces the 2x2 placeholder size with the decoded size.
            tex.LoadImage(DataManager.loadFile(photo.path));

            var aspect = (float)tex.width / (float)tex.height;
            // Height keeps the aspect ratio at the fixed width: a 1920x1080 image gives an aspect
            // of 1.78 and a height of 900.
            var height = Mathf.Round((IMAGE_WIDTH / aspect));

            rectTransform.sizeDelta = new Vector2(IMAGE_WIDTH, height);
            // Anchoring to the left middle makes anchoredPosition.x an offset from the content's
            // left edge.
            rectTransform.anchorMin = new Vector2(0, 0.5f);
            rectTransform.anchorMax = new Vector2(0, 0.5f);
            rectTransform.localScale = Vector3.one;

            publishThumb.rawImage.texture = tex;

            publishThumb.imagePath = photo.path;
        }

        repositionImages();
    }

    void repositionImages()
    {
        int i = 0;
        foreach (RectTransform thumb in contentHolder.transform)
        {
            // Thumb i sits at 1270 + i*1800, giving 1270, 3070 and 4870 for the first three.
            thumb.anchoredPosition = new Vector3(IMAGE_START_X + (i * (IMAGE_WIDTH + IMAGE_PADDING)), 0);
            i++;
        }

        // extra padding is added due to a racing condition which pushes the images to the left by 200 pixels 
        float extraPadding = 270 + 200;

        // With three thumbs the width is 1270 + 5400 - 200 - 470 = 6000.
        contentHolder.sizeDelta = new Vector2(IMAGE_START_X + (i * (IMAGE_WIDTH + IMAGE_PADDING)) - IMAGE_PADDING - extraPadding, contentHolder.sizeDelta.y);
    }

    //#############################################################
    public void setSelectedThumb(PublishThumb thumb)
    {
        // Reselecting the current thumb leaves it selected.
        if (currentThumb != null && thumb != currentThumb)
        {
            currentThumb.setSelected(false);
        }

        currentThumb = thumb;
        currentThumb.setSelected(true);

        btnAccept.interactable = true;
        btnAccept.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;

    }
    
    
    public void showTitleEntry()
    {
        step1Canvas.SetActive(false);
        step2Canvas.SetActive(true);
        titleEntry.Select();
    }

    public void updateTitleSubmit()
    {
        // Any non-empty text enables submit, including text that is only spaces.
        titleSubmit.interactable = (titleEntry.text.Length > 0);
    }

    public void showStep1()
    {
        step1Canvas.SetActive(true);
        step2Canvas.SetActive(false);
    }

    public void showDescriptionEntry()
    {
        step2Canvas.SetActive(false);
        step3Canvas.SetActive(true);
        descriptionEntry.Select();
    }

    public void updatedescriptionSubmit()
    {
        descriptionSubmit.interactable = (descriptionEntry.text.Length > 0);
    }

    public void showStep2()
    {
        step2Canvas.SetActive(true);
        step3Canvas.SetActive(false);
    }

    public void showOverview()
    {
        step3Canvas.SetActive(false);
        step4Canvas.SetActive(true);

        // Relies on a thumb having been selected, since the overview shows that thumb's texture.
        overviewTitle.text = titleEntry.text;
        overviewUsername.text = LegoIDLogin.instance.getUserName();
        overviewDescription.text = descriptionEntry.text;
        overviewImage.texture = currentThumb.getTexture();

        overviewTitle.GetComponent<FitText>().fitTextOnLine();
        overviewUsername.GetComponent<FitText>().fitTextOnLine();
        overviewDescription.GetComponent<FitText>().resizeParentToText();
    }

    public void showStep3()
    {
        step3Canvas.SetActive(true);
        step4Canvas.SetActive(false);
    }

    public void submit()
    {
        LegoApi.instance.publishPhoto (currentThumb.imagePath, titleEntry.text, descriptionEntry.text );               
    }

    void OnPublishComplete()
    {
        // Runs when the API reports completion, awarding 100 points before loading the gallery
        // with the my-uploads flag set to 1.
        ForcePointsManager.Instance.addForcePoints(100);
        PlayerPrefs.SetInt(Gallery.KEY_SHOW_MYUPLOADS, 1);
        GameStateManager.instance.loadScene(Scene.GALLERY, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
    }




}
