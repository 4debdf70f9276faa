using UnityEngine;

public class TunnelAnimateLaserWall : MonoBehaviour {
	Material _material;
	float _offset=-0.133333f;

	// Use this for initialization
	void Start () {
		_material = GetComponent<Renderer>().material;
	}
	
	// Update is called once per frame
	void Update () {
			// The offset falls without limit; scrolling relies on the texture wrapping.
			_offset -=Time.deltaTime *.3f;
			_material.SetTextureOffset("_MainTex", new Vector2(_offset, 0));
	}
}
