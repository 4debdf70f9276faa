using UnityEngine;

public class TunnelShipSound : MonoBehaviour {
    public AudioSource engineSound;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(engineSound != null && engineSound.isPlaying){
            var distance = Vector3.Distance(this.transform.position, Vector3.zero);
            // Pitch drops as the ship moves off the origin: 4 units away targets 0.8, 20 units
            // targets 0.
            engineSound.pitch = Mathf.Lerp(engineSound.pitch, 1 - (distance / 20f), Time.deltaTime*20);
        }
	}
}
