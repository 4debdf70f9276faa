/*
 * One thumbnail in the photo viewer. It loads its image file into a texture on demand and shares
 * that texture with a detail image sized to cover the viewer. It frees the texture when asked and
 * switches between thumbnail (1700) and detail (2560) layout widths.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoThumb : MonoBehaviour
{
    public Photos photos;
    public string imagePath;
	public RawImage thumbImage;
	public RawImage detailImage;
    public GameObject detailImageContainer;

    [System.NonSerialized]
    public RectTransform detailView;


	// Use this for initialization
	LayoutElement layoutElement;
	void Start () {
		
		layoutElement = GetComponent<LayoutElement> ();
		layoutElement.preferredWidth = 1700;

        detailImageContainer.gameObject.SetActive(false);

        transform.localScale = Vector3.one;
	}

    public void EnableDetail(bool b)
    {
        photos.enableDetail(b);
    }

	public void LoadImage()
	{
		// Returns early while a texture is loaded; after DestroyImage the destroyed texture
		// compares equal to null, so the image is read again.
		if (thumbImage.texture != null) {
			return;
		}

		// The 2x2 size is replaced by the decoded image size.
		Texture2D tex = new Texture2D (2, 2);
        if (DataManager.fileExists(imagePath))
        {
			tex.LoadImage (DataManager.loadFile(imagePath));

            thumbImage.texture = tex;
            detailImage.texture = tex;

            PhotoManager.scaleImageToScreen(detailImage, detailView);

            var rect = detailImageContainer.GetComponent<RectTransform>();

            rect.sizeDelta = detailView.sizeDelta;
        }
           
	}

	public void DestroyImage()
	{
		if (thumbImage.texture != null) {
			// The texture is shared with detailImage, so both images lose it.
			DestroyImmediate(thumbImage.texture, true);
		}
	}

	public void SwitchDetailMode(bool b)
	{
        detailImageContainer.gameObject.SetActive(b);

        layoutElement.preferredWidth = b ? 2560 : 1700;
	}
}
