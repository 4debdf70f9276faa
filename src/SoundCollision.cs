/*
 * Plays this object's sound event through SoundManager when a collision's relative speed exceeds
 * 0.5, picking a random child sound of that event when hasMultipleSounds is set.
 */
using UnityEngine;

public class SoundCollision : MonoBehaviour 
{
	public SoundEvent soundEvent;
	public bool hasMultipleSounds;

	void Start () 
	{
	}
	
	void Update () 
	{
	
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (collision.relativeVelocity.magnitude>0.5f)
		{
			if (hasMultipleSounds)
			{
				SoundManager.instance.playRandomSound(soundEvent);
			}
			else
			{
				SoundManager.instance.playSound(soundEvent);
			}
		}
	}
}
