/*
 * Builds a spinning red warning light at runtime. Start() creates a container holding two red spot
 * lights, parents it to this object and tilts it 90° on X. Update() then turns both lights about
 * their local Y at 500 degrees per second, keeping the second one 180° from the first. A random
 * start angle keeps several beacons out of step.
 */
using UnityEngine;

public class TunnelRotatingBeacon : MonoBehaviour {
	GameObject _container;
	GameObject _lightGameObject;
    GameObject _secondLightGameObject;

    public Flare flare;

	float _rotation=0;

    /// <summary>
    /// Read only once in Start(), so changing it later does not affect the lights.
    /// </summary>
    public float intensity = 2.5f;

	// Use this for initialization
	void Start () {

		_rotation += Random.Range(0, 360f);
		_container = new GameObject();
		_container.name = "Light container";
		_lightGameObject = new GameObject();
		_lightGameObject.name = "Light";
        _secondLightGameObject = new GameObject();
        _secondLightGameObject.name = "Light";
		Light _lightComp = _lightGameObject.AddComponent<Light>();
		_lightComp.type = LightType.Spot;
		_lightComp.color = Color.red;
		_lightComp.spotAngle=70;
		_lightComp.bounceIntensity =0;
        _lightComp.intensity = intensity;
		// The first light reaches 20 units and the second reaches 100, giving a short bright lobe
		// opposite a long one.
		_lightComp.range = 20;
		
		_lightGameObject.transform.SetParent(_container.transform, false);

        Light _lightComp2 = _secondLightGameObject.AddComponent<Light>();
        _lightComp2.type = LightType.Spot;
        _lightComp2.color = Color.red;
        _lightComp2.spotAngle = 70;
        _lightComp2.bounceIntensity = 0;
        _lightComp2.intensity = intensity;
        _lightComp2.range = 100;

        _secondLightGameObject.transform.SetParent(_container.transform, false);
		
		// Passing false keeps the container's local values, so the 90° tilt is relative to this
		// object.
		_container.transform.SetParent(transform,false);
		_container.transform.localEulerAngles = new Vector3(90, 0, 0);
	}



	
	// Update is called once per frame
	void Update () {
		// At 60 fps each frame adds about 8.3 degrees.
		_rotation += Time.deltaTime*500;
        _lightGameObject.transform.localEulerAngles = new Vector3(0, _rotation, 0);
        _secondLightGameObject.transform.localEulerAngles = new Vector3(0, _rotation + 180f, 0);
        
    }
}
