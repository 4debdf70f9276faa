/*
 * Fetches a paged list of promoted items from a web service when the player taps this object, then
 * hands them to a BillboardUI. Update raycasts each tap: the first tap starts the download, and
 * later taps reopen the billboard through the missions controller. The download coroutine follows
 * each page's NextPage link and appends to the shared items list. Only after the last page does it
 * hide the loading canvas and build the UI. A failed request sets items back to null, so the next
 * tap starts the download again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.Collections.Generic;

public class Billboard : MonoBehaviour
{
	public BillboardUI billboardUI;
	public MissionsOverviewController missionsOverviewController;
	public TextMesh billboardTitle;

	public GameObject loadingCanvas;
	public GameObject errorCanvas;

	public DroidBackground droidBackgroundError;

	private List<BillboardDataItem> items;

	#region MonoBehaviour

	private void Start()
	{

	}


	private void Update()
	{
		// Taps over UI elements are ignored so the billboard does not react through overlays.
		if (InputHelper.didTap() && !EventSystem.current.IsPointerOverGameObject())
		{		
			Ray ray = Camera.main.ScreenPointToRay(InputHelper.inputPosition());
			RaycastHit hit;
			// The hit flag is not read; a RaycastHit that hit nothing has a null transform, which
			// the check below relies on.
			Physics.Raycast(ray, out hit);
			if (hit.transform && hit.transform.gameObject == gameObject)
			{
				if (items == null)
				{
					getBillboard();
				}
				else
				{
					missionsOverviewController.billBoardSelected();
				}
			}

			// Logged for every tap outside UI, whether or not the ray hit this billboard.
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_MISSIONS_BILLBOARD, null, true, true);
		}
	}

	#endregion

	public void getBillboard()
	{
		items = new List<BillboardDataItem> ();
		showLoading ();

		items.Clear ();
		getBillboardItems ();
	}

	private void getBillboardItems()
	{
		StartCoroutine (getBillboardItemsCoroutine("https://content.example/services/contentpromotionapi/api/v1/contentpromotion/list-of-items/YOUR_LIST_ID/Product/com.lego.starwars.forcebuilders/iPad/7.0/0/1?languageVersion=en-US&time=635844780000000000"));
	}

	private System.Collections.IEnumerator getBillboardItemsCoroutine(string url)
	{
		Debug.Log ("Billoard::getBillboardItemsCoroutine: " + url);

		WWW www = new WWW (url);

		yield return www;
		global::LegoApi.Log (www);

		// On error this shows the error canvas and stops all coroutines on this object; the rest
		// of this step still runs, so the error branch below clears the items.
		checkResponseError (www);

		if (!string.IsNullOrEmpty (www.error))
		{
			items = null;
		}
		else
		{
			I2.Loc.SimpleJSON.JSONNode jsonData = I2.Loc.SimpleJSON.JSON.Parse (www.text);

			if (checkJsonIsValid(jsonData))
			{
				parseBillboardItems (jsonData);

				if (!string.IsNullOrEmpty ((string)jsonData ["NextPage"]))
				{
					// Pages nest: each page waits for the next one, so items from all pages
					// collect in one list before the final page triggers the UI.
					yield return StartCoroutine (getBillboardItemsCoroutine ((string)jsonData ["NextPage"]));
				} else {
					Debug.Log ("Billoard::Loading pages done! ItemCount: " + items.Count);

					hideLoading ();
					missionsOverviewController.billBoardSelected ();
					billboardUI.setUpForDataItems (items);
				}
			}
			else{
				Debug.Log ("Billboard::Invalid json");
			}
		}
			
		www.Dispose ();
	}

	private void parseBillboardItems(I2.Loc.SimpleJSON.JSONNode jsonData)
	{
		I2.Loc.SimpleJSON.JSONNode jsonDataItems = jsonData["Content"];

		for (int i = 0; i < jsonDataItems.Count; i++)
		{
			BillboardDataItem newItem = new BillboardDataItem ();
			newItem.imageURL = (string)jsonDataItems [i] ["PrimaryImageUri"];
			newItem.itemTitle = (string)jsonDataItems [i] ["Title"];
				
			newItem.SKUNumber = "75083 (NYI API)";
			// Read before the Add, so indices run on across pages: a first page of 3 items gives
			// 0–2 and the second page starts at 3.
			newItem.itemIndex = items.Count;

			newItem.itemText = "Patrol the streets of Capital City in the twin-legged LEGO® Star Wars AT-DP military walker! Rebels have been reported in the area, so jump into the cockpit, close the hatch, load the twin spring-loaded shooters and get ready to escort Agent Kallus and the Stormtrooper as they go in search of rebels. Includes 4 minifigures with assorted weapons: Agent Kallus, Stormtrooper and 2 AT-DP Pilots (NYI API)";

			items.Add (newItem);
		}
	}

	private void checkResponseError(WWW www)
	{
		if (!string.IsNullOrEmpty (www.error))
		{
			showError ();
			StopAllCoroutines ();
		}
	}

	private bool checkJsonIsValid(I2.Loc.SimpleJSON.JSONNode json)
	{
		if (json == null)
		{
			showError ();
			StopAllCoroutines ();
			return false;
		}

		return true;
	}

	private System.Collections.IEnumerator loadImage(BillboardDataItem item)
	{
		WWW www = new WWW (item.imageURL);

		yield return www;
		global::LegoApi.Log (www);

		if (string.IsNullOrEmpty (www.error))
		{			
			// The 1x1 texture is only a target; LoadImageIntoTexture replaces its size and
			// contents with the downloaded image.
			item.itemTexture = new Texture2D (1,1, TextureFormat.RGB24, false);
			www.LoadImageIntoTexture (item.itemTexture);
		}
			
		www.Dispose ();
		www = null;
	}

	private void showError()
	{
		loadingCanvas.SetActive (false);
		errorCanvas.SetActive (true);

		// Hiding before showing makes the background's show step run again even if it is already
		// shown.
		droidBackgroundError.hide ();
		droidBackgroundError.show ();
	}

	private void showLoading()
	{
		loadingCanvas.SetActive (true);
		errorCanvas.SetActive (false);
	}

	private void hideError()
	{
		errorCanvas.SetActive (false);
	}

	private void hideLoading()
	{
		loadingCanvas.SetActive (false);
	}
}
