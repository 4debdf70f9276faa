/*
 * At start, shows the number of new parts as badge text, or marks itself hidden and deactivates
 * when there are none. HangarFollowObject reads hidden to keep the badge off.
 */
using UnityEngine;
using UnityEngine.UI;

public class HangarNewPartsContainer : MonoBehaviour {
	public Text text;
	public bool hidden;

	void Start () {

		if (PartsManager.Instance.getAllNewParts ().Count == 0) {
			hidden = true;
			gameObject.SetActive (false);
		} else {
			hidden = false;
			text.text = PartsManager.Instance.getAllNewParts ().Count.ToString ();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
