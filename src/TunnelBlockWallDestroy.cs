/*
 * Turns a block wall into falling debris when Crash() is called. First it disables every collider
 * under this object. Then it plays a wall-fall sound and four delayed brick sounds. Last, it gives
 * each mesh piece of wallToDestroy a gravity-driven rigidbody and a shrunken box collider, and
 * pushes the piece with an explosion force.
 */
using UnityEngine;

public class TunnelBlockWallDestroy : MonoBehaviour {
    public GameObject wallToDestroy;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Crash(){
        // Colliders are disabled before the wall is crashed; pieces that sit under this object get
        // their box colliders switched back on further down, so only the debris keeps colliding.
        foreach (var _c in GetComponentsInChildren<Collider>()) {
            _c.enabled = false;   
        }

        Crash(wallToDestroy);
	}


	void Crash(GameObject obj){
        var _renderers = obj.GetComponentsInChildren<MeshRenderer>();
        SoundManager.instance.playRandomSound(SoundEvent.TUNNELTEST_WALL_FALL_DOWN);
        SoundManager.instance.playRandomSoundDelayed(SoundEvent.TUNNELTEST_LARGE_BRICKS, .3f);
        SoundManager.instance.playRandomSoundDelayed(SoundEvent.TUNNELTEST_LARGE_BRICKS, .5f);
        SoundManager.instance.playRandomSoundDelayed(SoundEvent.TUNNELTEST_LARGE_BRICKS, .6f);
        SoundManager.instance.playRandomSoundDelayed(SoundEvent.TUNNELTEST_LARGE_BRICKS, 1f);
        foreach (var _renderer in _renderers) {
            var _t = _renderer.transform;


            // Reuses any Rigidbody or BoxCollider the piece already has, and adds one only when it
            // is missing.
            var r = _t.GetComponent<Rigidbody>();
            if(r == null){
                r = _t.gameObject.AddComponent<Rigidbody>();
            }

            var c = _t.GetComponent<BoxCollider>();
            if(c == null){
                c = _t.gameObject.AddComponent<BoxCollider>();
            }

            float ratio = 0.75f;
            // Each axis is scaled by 0.75, so a 2×1×1 box becomes 1.5×0.75×0.75, which lets the
            // pieces fall apart more loosely.
            c.size = new Vector3(c.size.x*ratio, c.size.y*ratio, c.size.z*ratio);

            c.enabled = true;

            r.useGravity = true;
            r.detectCollisions = true;
            
            
            // The explosion centre is 20 units down the z axis from each piece, which pushes every
            // piece toward +z; with radius 42, that 20-unit gap is well inside the radius.
            var vector = _t.position;
            vector.z -= 20;
            r.AddExplosionForce(2000, vector, 42f);
        }
    }
}
