/*
 * Moves a pooled laser bolt along world z each physics step and deactivates it after three
 * seconds, or at once when it hits an obstacle's box collider.
 */
using UnityEngine;

public class TunnelShipBullet : MonoBehaviour 
{
	public float speed = 2000;
    public float damage;
    public TunnelShipCannon.LaserColor laserColor;
    public ParticleSystem explosion;
    
    float startTime;
    float secondsUntilDestroy = 3.0f;
    
    void FixedUpdate()
    {
        Vector3 newPos = gameObject.transform.position;
        newPos.z += speed * Time.deltaTime;
        gameObject.transform.position = newPos;
     	
     	// OnEnable resets startTime, so a bolt reused from the pool gets a full lifetime again.
     	if (Time.time-startTime >= secondsUntilDestroy)
     		gameObject.SetActive(false);
    }
    
    void OnEnable()
    {
     	startTime = Time.time;   
    }
    
    void OnTriggerEnter (Collider collider)
    {
		if (collider is BoxCollider)
		{
			TunnelObstacle obstacle = collider.gameObject.GetComponentInParent<TunnelObstacle>();
			if (obstacle!=null)
			{
                obstacle.Hit();
				Explode();
                
                
				gameObject.SetActive(false);
                
                var sound = SoundManager.instance.playRandomSound(SoundEvent.TUNNELTEST_LASER_HIT_WALL);
                // Volume falls with the hit's distance from the world origin: 0.75 at the origin,
                // 0.375 at 100 units and 0 from 200 onwards.
                sound.volume = ((1 - Mathf.Clamp01(Vector3.Distance(collider.transform.position, Vector3.zero)/200))*0.75f);
			}
		}
	}
    
    void Explode()
    {
    }    
}
