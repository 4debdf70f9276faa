/*
 * Builds the billboard carousel from loaded data items and pages through it one item at a time.
 * setUpForDataItems lays the items side by side in the scroll content. scrollToIndex waits for the
 * target item to display, then slides the content and keeps textures loaded only in a window
 * around that item. The info and back buttons swap the arrow and close buttons for the item's text
 * view. A PlayerPrefs key decides between the disclaimer and the slider.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class BillboardUI : MonoBehaviour
{
	const string KEY_APPROVED = "KEY_APPROVED";

	public MeshRenderer billboardImageRenderer;
	public MissionsOverviewController missionsOverviewController;
	public ScrollRect scrollRect;

	public GameObject baseItem;
	public GameObject slider;
	public GameObject disclaimer;

	public Button infoButton;
	public Button backButton;
	public Button closeButton;
	public Button leftButton;
	public Button rightButton;

	private List<BillboardItem> billboardItems = new List<BillboardItem>();
	private int currentIndex = 0;

	/// <summary>
	/// With the default of 3 the window covers five items: the current one and two on each side.
	/// </summary>
	[Range(2, 10)]
	[Tooltip("Keeps textureBuffer*2-1 in memory")]
	public int textureBuffer = 3;

	#region Monobehavior

	private void Start()
	{
		// Because the key is stored here, any later showDisclaimer(true) call goes straight to the
		// slider.
		PlayerPrefs.SetInt (KEY_APPROVED, 1);

		showSlider (false);
	}

	#endregion

	public void setUpForDataItems(List<BillboardDataItem> dataItems)
	{
		backButton.gameObject.SetActive (false);
        
		float width = 0;

		foreach (BillboardDataItem dataItem in dataItems)
		{
			BillboardItem item = Instantiate(baseItem).GetComponent<BillboardItem> ();
			item.transform.SetParent (scrollRect.content);
			item.showForBillboardDataItem (dataItem, GetComponent<RectTransform> ().sizeDelta);
			item.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (width, 0);

			// Positions accumulate: three items 2560 wide sit at x 0, 2560 and 5120, and the
			// content becomes 7680 wide.
			width += item.GetComponent<RectTransform> ().rect.width;
			billboardItems.Add(item);
		}

		scrollRect.content.GetComponent<RectTransform> ().sizeDelta = new Vector2 (width, scrollRect.content.GetComponent<RectTransform> ().sizeDelta.y);

		scrollToIndex (0);
	}

	public void showDisclaimer(bool shouldShow)
	{
		if (shouldShow && PlayerPrefs.HasKey(KEY_APPROVED))
		{
			showSlider (true);
			return;
		}

		GetComponent<Canvas> ().enabled = shouldShow;
		disclaimer.SetActive (shouldShow);
		slider.SetActive (!shouldShow);
	}

	public void showSlider(bool shouldShow)
	{
		if (shouldShow && !PlayerPrefs.HasKey(KEY_APPROVED))
		{
			PlayerPrefs.SetInt (KEY_APPROVED, 1);
		}

		GetComponent<Canvas> ().enabled = shouldShow;
		disclaimer.SetActive (!shouldShow);
		slider.SetActive (shouldShow);
	}

	private void scrollToIndex(int index)
	{
		// The arrows stay hidden until the item has its texture, so the player cannot page away
		// mid-load.
		leftButton.image.enabled = false;
		rightButton.image.enabled = false;

		billboardItems [index].display (delegate() {
			leftButton.image.enabled = currentIndex > 0;
			rightButton.image.enabled = currentIndex < (billboardItems.Count - 1);

			// Moving the content to -index*2560 over half a second brings that item into view; for
			// example, index 2 moves it to -5120.
			LeanTween.move (scrollRect.content.GetComponent<RectTransform> (), new Vector2 (-index*2560, 0), 0.5f).setEase (LeanTweenType.easeOutQuad);

			for (int i = 0; i < billboardItems.Count; i++)
			{
				// Both bounds are exclusive: index 5 with a buffer of 3 keeps items 3 to 7 loaded
				// and frees the rest.
				if (i < index + textureBuffer && i > index - textureBuffer)
				{
					billboardItems [i].preloadTexture ();
				}
				else
				{
					billboardItems [i].destroyTexture ();
				}
			}
		});
	}

	public void leftArrowSelected()
	{
		currentIndex = Mathf.Clamp (currentIndex - 1, 0, billboardItems.Count-1);
		scrollToIndex (currentIndex);
	}

	public void rightArrowSelected()
	{
		currentIndex = Mathf.Clamp (currentIndex + 1, 0, billboardItems.Count-1);
		scrollToIndex (currentIndex);
	}

	public void closeButtonSelected()
	{
		missionsOverviewController.billBoardCloseSelected ();
	}

	public void backButonSelected()
	{
		billboardItems [currentIndex].backButtonSelected ();

		closeButton.gameObject.SetActive (true);
		backButton.gameObject.SetActive (false);
		infoButton.gameObject.SetActive (true);
		leftButton.gameObject.SetActive (true);
		rightButton.gameObject.SetActive (true);
	}

	public void infoButtonSelected()
	{
		billboardItems [currentIndex].infoButtonSelected ();

		closeButton.gameObject.SetActive (false);
		backButton.gameObject.SetActive (true);
		infoButton.gameObject.SetActive (false);
		leftButton.gameObject.SetActive (false);
		rightButton.gameObject.SetActive (false);
	}
}
