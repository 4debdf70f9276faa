/*
 * Plays a random brick collision sound on trigger contact unless soundEnabled is cleared.
 */
using UnityEngine;

public class TunnelShipBrick : MonoBehaviour 
{
    public bool soundEnabled = true;

	void OnTriggerEnter (Collider collider) 
    {
        if (soundEnabled)
        {
        	SoundManager.instance.playRandomSound (SoundEvent.TUNNELTEST_BRICK_COLLISION);
        }
	}
}
