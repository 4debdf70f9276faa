/*
 * Shows one page of the billboard carousel: a data item's titles and text, plus an image loaded on
 * demand. BillboardUI calls display for the page it scrolls to, preloadTexture for nearby pages
 * and destroyTexture for far ones. The info and back methods switch between the title-only view
 * and the darkened text view.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;

public class BillboardItem : MonoBehaviour
{
	public GameObject preloader;
	public RawImage image;
	public Image darkenImage;
	public Text text;
	public Text topTitle;
	public Text bottomTitle;

	private BillboardDataItem dataItem;
	private Vector2 size;
		
	public void showForBillboardDataItem(BillboardDataItem dataItem, Vector2 screenSize)
	{
		name = "BillboardItem: " + dataItem.itemIndex;

		this.dataItem = dataItem;
		topTitle.text = bottomTitle.text = dataItem.itemTitle;
		text.text = dataItem.itemText;
		GetComponent<RectTransform> ().localScale = Vector3.one;
		// Each page is 2560 units wide, the same step BillboardUI uses when it scrolls to an
		// index.
		GetComponent<RectTransform> ().sizeDelta = new Vector2 (2560, 0);

		darkenImage.gameObject.SetActive (false);
		text.gameObject.SetActive (false);
		topTitle.gameObject.SetActive (false);

		gameObject.SetActive (true);
		// The image stays transparent until a texture is loaded, so an empty image never shows.
		image.color = Color.clear;

		preloader.SetActive (false);
	}

	public void backButtonSelected()
	{
		bottomTitle.gameObject.SetActive (true);
		darkenImage.gameObject.SetActive (false);
		topTitle.gameObject.SetActive (false);
		text.gameObject.SetActive (false);
	}



	public void infoButtonSelected()
	{
		bottomTitle.gameObject.SetActive (false);
		darkenImage.gameObject.SetActive (true);
		topTitle.gameObject.SetActive (true);
		text.gameObject.SetActive (true);
	}

	public void display(Action callback)
	{
		if (dataItem.itemTexture == null)
		{
			// Stops an earlier load on this page so that only one load reports back through a
			// callback.
			StopAllCoroutines ();
			preloader.SetActive (true);
			StartCoroutine(loadTexture(callback));
		}
		else
		{
			image.color = Color.white;
			callback ();
		}
	}

	public void preloadTexture()
	{
		if (dataItem.itemTexture == null)
		{
			StartCoroutine(loadTexture(null));
		}
		else
		{
			//do nothing
		}
	}

	public void destroyTexture()
	{
		if (dataItem.itemTexture != null)
		{
			// The field is not cleared, but Unity's null check treats a destroyed object as null,
			// so a later display or preloadTexture downloads the image again.
			DestroyImmediate (dataItem.itemTexture, true);
		}
		else
		{
			//do nothing
		}
	}

	private System.Collections.IEnumerator loadTexture(Action callback)
	{
		WWW www = new WWW (dataItem.imageURL);
			
		yield return www;
		LegoApi.Log (www);

		if (string.IsNullOrEmpty (www.error))
		{
			dataItem.itemTexture = new Texture2D (1, 1, TextureFormat.RGB24, false);
			www.LoadImageIntoTexture (dataItem.itemTexture);
			image.texture = dataItem.itemTexture;
		}

		www.Dispose ();
		www = null;

		preloader.SetActive (false);
		// These run even when the download failed, so the page is revealed and the callback fires
		// without an image.
		image.color = Color.white;

		if (callback != null)
		{
			callback ();
		}	
	}
}
