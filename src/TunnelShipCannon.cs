/*
 * Fires bullets from one muzzle using a pool created in Start. Each Fire plays a sound and counts
 * the shot, then styles the pooled bullet by damage and laser colour.
 */
using UnityEngine;

public class TunnelShipCannon : MonoBehaviour 
{
    public enum LaserColor
    {
        Red,
        Green
    }
    public TunnelShipBullet bullet;
    public float damage;
    public LaserColor laserColor = LaserColor.Green;
    EZObjectPool objectPool;
	
    
	public static int totalBullets = 1;

	// Use this for initialization
	void Start () 
	{
		// Each cannon builds its own pool of 120 copies of the bullet prefab.
		objectPool = EZObjectPool.CreateObjectPool(this.bullet.gameObject, "bulletPool", 20 * 6, true, true, true);
	}
	
	public void Fire ()
    {
        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_FIRE);
        TunnelHighScoreModel.currentModel.amountOfShotsFired++;
        GameObject newBullet = null; 
		// If the pool gives no object, no bullet appears, but the fire sound and shot count have
		// already happened.
		if(objectPool.TryGetNextObject(this.transform.position, bullet.transform.rotation, out newBullet))
		{
			TunnelShipBullet bulletScript = newBullet.GetComponent<TunnelShipBullet>();
            bulletScript.laserColor = this.laserColor;
            // Damage above 2 gives a larger, stretched bolt; anything else is reset to unit scale,
            // since pooled bullets keep earlier settings.
            if (this.damage > 2)
            {
                bulletScript.transform.localScale = new Vector3(2, 2, 5);
            }
            else
            {
                bulletScript.transform.localScale = new Vector3(1, 1, 1);
            }
            bulletScript.damage = this.damage;
                
            var laserRenderer = bulletScript.GetComponentInChildren<MeshRenderer>();
            var laserLight = bulletScript.GetComponent<Light>();
            if (laserColor==LaserColor.Green)
            {
	            // The laser mesh is half transparent, and the light is recoloured only when the
	            // bullet has one.
	            laserRenderer.material.color = new Color(0, 1, 0, 0.5f);
				if (laserLight!=null)
				{
	            	laserLight.color = new Color(0,1,0);
				}
            }
            else if (laserColor == LaserColor.Red)
            {
           		laserRenderer.material.color = new Color(1, 0, 0, 0.5f);
				if (laserLight!=null)
				{
	            	laserLight.color = new Color(1,0,0);
				}
            }
			// This counter is static and shared by all cannons, starting from 1.
			totalBullets++;
		}
    }
}
