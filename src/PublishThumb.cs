/*
 * A selectable photo tile in the publish flow. Clicking it hands the tile to its Publish owner,
 * which toggles the checkbox and glow through setSelected and later reads the tile's texture and
 * image path.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class PublishThumb : MonoBehaviour {
	/// <summary>
	/// Set at runtime by Publish rather than serialized.
	/// </summary>
	[NonSerialized]
	public string imagePath;
	public RawImage rawImage;
	[NonSerialized]
	public Publish publish;
    public RawImage checkbox;
    public RawImage selectedGlow;

   

    // Use this for initialization
    void Start () {

        setSelected(false);

    }

    // Update is called once per frame
    void Update () {
	
	}

    public void clickThumb()
    {
        publish.setSelectedThumb(this);
    }

    public void setSelected(bool status)
    {
        checkbox.enabled = status;
        selectedGlow.enabled = status;
    }

    public Texture2D getTexture()
    {
        // Returns null when the texture is not a Texture2D.
        return rawImage.texture as Texture2D;
    }
}
