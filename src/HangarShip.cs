/*
 * Builds the current ship model for the hangar, adds colliders to its mesh pieces, recenters it
 * and attaches a billboard icon quad that the hangar shows and hides. iconHidden remembers hide
 * requests made before the icon exists, so addShipIcon creates the icon hidden. The hangar's ship
 * view turns a per-frame spin on and off.
 */
using UnityEngine;
using UniRx;
using MoreLinq;

public class HangarShip : MonoBehaviour {
	public ModelSegment segment;
	public GameObject shipIcon;

	private bool rotating;
	private bool iconHidden;

	public HangarFollowObject followObject;

	void Start () {

		ModelSpecification specs = GameStateManager.instance.specificationsManager.currentShip;

		if(specs != null)
		{
			segment.LoadSpecification(specs);

			// Colliders are added after LoadSpecification so the loaded meshes receive them and
			// raycasts can hit each piece.
			segment.GetComponentsInChildren<MeshRenderer> ().ForEach (
				(MeshRenderer x) => {
					x.gameObject.AddComponent<BoxCollider> ();
				}
			);
			ModelRecenter.ReCenter (segment.transform.GetChild (0), ModelRecenter.CENTER_MODE.Minimum, true);

			addShipIcon();
		}

		rotating = false;
	}

	void Update ()
	{
		if(rotating){
			// Spins at 20 degrees per second about local z, independent of frame rate.
			transform.Rotate(0, 0, -20 * Time.deltaTime);
		}
	}

	public void addShipIcon(){

		shipIcon = GameObject.CreatePrimitive (PrimitiveType.Quad);
		shipIcon.transform.parent = transform;
		// A z scale of 0 keeps the quad flat.
		shipIcon.transform.localScale = new Vector3(0.08f, 0.08f, 0f);
		shipIcon.transform.localPosition = new Vector3(0,0,0.09f);
		shipIcon.transform.localRotation = Quaternion.Euler(0, 270, 270);
		
		Material material = shipIcon.GetComponent<Renderer>().material;
		material.shader = Shader.Find ("Custom/Billboard with Alpha and Z Offset (fixed size)");
		material.SetVector("ScreenSize", Vector4.one * 0.03f);
		material.SetFloat("ZOffset", 0f);
		
		Texture2D texture = Resources.Load ("Icons/indicator_ship") as Texture2D;
		shipIcon.GetComponent<Renderer>().material.mainTexture = texture;


		if(followObject)
		{
			// Handing over the icon makes the new-parts badge track the icon's screen position and
			// renderer state.
			followObject.objectToFollow = shipIcon;
		}

		if(iconHidden)
		{
			shipIcon.GetComponent<Renderer>().enabled = false;
		}

	}

	public void hideIcon(){
		if (iconHidden) {
			return;
		}

		if (shipIcon != null) {
			shipIcon.GetComponent<Renderer> ().enabled = false;
		}
		iconHidden = true;
	}

	public void showIcon(bool animated = false){
		if (!iconHidden) {
			return;
		}

		if (shipIcon != null) {
			// iconHidden is cleared only when an icon exists, so calling showIcon before
			// addShipIcon keeps the hidden request.
			iconHidden = false;
			shipIcon.GetComponent<Renderer>().enabled = true;

			if (animated) {
				shipIcon.transform.localScale = Vector3.zero;
				// Grows the icon from 0 to the 0.08 scale set in addShipIcon over 0.3 s, after a
				// 0.4 s delay.
				LeanTween.value (shipIcon, (float x) => {
					shipIcon.transform.localScale = new Vector3(x, x, x);
				}, 0f, 0.08f, 0.3f).setDelay(0.4f).setEase (LeanTweenType.easeOutBack);
			}
		}
	}

	public void startRotation(){
		rotating = true;
	}

	public void endRotation(){
		rotating = false;

		// Eases over 0.3 s back to the same resting angles that Hangar.FromTunnel ends at.
		iTween.RotateTo (this.gameObject, iTween.Hash ("x", 274f, "y", 198f, "z", 256f, "islocal", true, "time", 0.3f, "easetype", iTween.EaseType.easeOutQuad));
	}
}
