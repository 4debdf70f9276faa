using UnityEngine;

public class SilenceWhenNotInView : MonoBehaviour {

	public Animator anim;

	// Use this for initialization
	void Start () {
		anim.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// This fires only if the object has a Renderer, and the Scene view camera counts too.
	/// </summary>
	void OnBecameVisible() {
		anim.enabled = true;
	}

	void OnBecameInvisible() {
		anim.enabled = false;
	}
}
