/*
 * Rebuilds the 2D scroll content as one clickable, fully transparent panel per saved ship, laid
 * out in 2560-unit slots, where clicking any panel selects the ship through the HUD.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GarageShipContainer : MonoBehaviour {

	public GameObject shipContainerPrefab;
	public GarageHUD mainHud;

	public void Reload()
	{
		foreach (Transform child in transform) {
			// Destroy is deferred, so old children remain until the end of the frame.
			GameObject.Destroy (child.gameObject);
		}
		RectTransform rt = gameObject.GetComponent<RectTransform>();
		var numberOfShips = GameStateManager.instance.specificationsManager.userModelSpecifications.Count;
		var width = 2560f;
		// Three ships give a width of 2560 * 3 + 1 = 7681.
		rt.sizeDelta = new Vector2(width * numberOfShips + 1f, rt.sizeDelta.y);

		for (int i = 0; i < numberOfShips; i++) {
			GameObject go = GameObject.Instantiate(shipContainerPrefab) as GameObject;
			RectTransform rtTransform = go.GetComponent<RectTransform>();
			rtTransform.SetParent(transform);
			rtTransform.sizeDelta = new Vector3(600f,1440f);

			Image go_image = go.GetComponent<Image>();
			// Alpha 0 makes the panel invisible while its button stays clickable.
			go_image.color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 0);
			Button go_button = go.GetComponent<Button>();
			go_button.onClick.AddListener(()=>{
				mainHud.SelectClicked();
			});
			Vector3 temp = go.transform.localPosition;
			// Centres each panel in its slot, e.g. index 1 sits at 3840, and moves it down by half
			// its height.
			temp.x = i * width + width/2f;
			temp.y = -rtTransform.sizeDelta.y/2f;
			go.transform.localPosition = temp;
		}
	}
}
