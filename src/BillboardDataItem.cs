/*
 * Holds one billboard entry: title, text, index, image location and loaded texture.
 */
using UnityEngine;

public class BillboardDataItem {

	public Sprite itemSprite;
	public Texture2D itemTexture;
	public string itemTitle;
	public string itemText;
	public int itemIndex;

	public string SKUNumber;
	public string imageURL;
}
