/*
 * Pulses a nozzle flare's scale around 80, plus or minus 4, while the ship flies, and shows no
 * flare while it is crashed.
 */
using UnityEngine;

public class TunnelShipFlare : MonoBehaviour {

	ProFlare flare;
    
    public TunnelShip ship;
    
    float pulsePhase = 0.0f;
    
    float targetScale;
    
    float currentScale;
	// Use this for initialization
	void Start () 
    {
	    flare = GetComponent<ProFlare>();        
        // A random start phase keeps flares on different nozzles out of step.
        this.pulsePhase = UnityEngine.Random.Range(0.0f, Mathf.PI);
	}
	
	// Update is called once per frame
	void Update () 
    {
        this.pulsePhase += Time.deltaTime * 2.0f;
	    
        if(this.ship.hasCrashed)
        {
            this.targetScale = 0;
            this.currentScale = 0;
        }
        else 
        {
            this.targetScale = Mathf.Sin(this.pulsePhase) * 4.0f + 80;

            
            // After a rebuild, the scale eases up from zero by 5 percent of the gap each frame.
            this.currentScale = Mathf.Lerp(this.currentScale, this.targetScale, 0.05f);
            
        }
        
        this.flare.GlobalScale = currentScale;
	}
}
