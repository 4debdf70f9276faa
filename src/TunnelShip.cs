/*
 * Builds the player's tunnel ship from the current model specification, fires it, and runs its
 * crash-and-rebuild cycle. SetupShip loads the model, sums and normalizes part stats, adds flares
 * to nozzle transforms and cannons to muzzle transforms, then shifts the pivot. A trigger hit from
 * a live obstacle calls Crash, which scatters every segment as a physics body and starts a
 * one-second delay. After that, Update advances a rebuild while the rebuilding flag is held and
 * calls Rebuild, which pulls segments back and on completion grants at least two seconds of
 * invincibility that InvincibleUpdate counts down. LateUpdate eases the camera out while crashed
 * and back in afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LinqTools;
using MoreLinq;

public class TunnelShip : MonoBehaviour 
{
    /// <summary>
    /// Multiplies currentWorldVelocity into the forward velocity change each segment receives in
    /// Crash; at 1 the velocity passes through unchanged.
    /// </summary>
    private const float CRASH_INERTIA_FACTOR = 1;
    private GameObject shipGameObject;
    public ModelSegment modelSegment;
    public TunnelShipBullet bullet;
    private MinifigScript miniFig;
    private Camera mainCamera;
    public TunnelShipFlare flarePrefab;
    private List<TunnelShipCannon> cannons = new List<TunnelShipCannon>();
    public float currentSpeed;
    /// <summary>
    /// Read by Crash as the forward speed given to every scattered segment.
    /// </summary>
    public float currentWorldVelocity;

    /// <summary>
    /// These four stats are summed from the parts in SetupShip and divided by their maxima; only
    /// speed and maneuver are clamped to 0..1 afterwards.
    /// </summary>
    public float size;
    public float speed;
    public float maneuver;
    public float firepower;
    /// <summary>
    /// Set by Crash and cleared only when Rebuild reaches 1; it gates the Update branches, Shoot,
    /// trigger crashes and the flares.
    /// </summary>
    public bool hasCrashed;
    /// <summary>
    /// Held true by the controller while input is pressed; letting go with partial progress cancels
    /// the rebuild in Update.
    /// </summary>
    public bool rebuilding;
    /// <summary>
    /// Runs 0..1 during a rebuild; a value of 0 marks the first frame of a new attempt.
    /// </summary>
    public float rebuildingProgress;
    /// <summary>
    /// Parent's local position when an attempt starts; Rebuild moves the parent from here back to
    /// the local origin.
    /// </summary>
    Vector3 rebuildStartPosition;
    public bool invincible;
    public float invincibleTimer;
    /// <summary>
    /// Makes the rebuild sound, force-point reward and analytics event happen once per attempt;
    /// cleared when the delay ends, on cancel, and while idle.
    /// </summary>
    bool playedRebuildSound;
    public bool canShoot;
    public bool canRebuild;
    /// <summary>
    /// Seconds left before rebuilding is allowed after a crash; Crash sets it to 1.
    /// </summary>
    public float rebuildDelay;
    /// <summary>
    /// When true, each flare's ProFlare children get RaycastPhysics turned on in SetupShip.
    /// </summary>
    public bool REENABLE_FLARE_OCCLUSION = true;
  
	void Awake()
    {
		// The static instance points at the most recently awakened ship.
		instance = this;
	}
    
	void Start()
	{
		// LateUpdate moves this cached camera every frame.
		this.mainCamera = Camera.main;
	}
    
    /// <summary>
    /// The camera's z is eased toward the target; the target is -10 in flight and -20 after a
    /// crash.
    /// </summary>
    float cameraZPosition = -5f;
    float cameraTargetZPosition = -10f;
	
    /// <summary>
    /// Scales the offset left by re-centering: x and y keep 75 percent, z keeps 25 percent.
    /// </summary>
    static readonly Vector3 PIVOT_OFFSET_SCALE = new Vector3(0.75f,0.75f,0.25f);
    
	// Update is called once per frame
	void Update ()
    {
        if (hasCrashed)
        {
            if (!canRebuild)
            {
                // While crashed, count down the delay before rebuilding is allowed.
                rebuildDelay -= Time.deltaTime;
                if (rebuildDelay < 0)
                {
                    canRebuild = true;
                    playedRebuildSound = false;
                }
            }
            else if (rebuilding)
            {
                // Progress of zero means this is the first frame of an attempt, so the parent's
                // start position is captured now.
                bool newAttempt = rebuildingProgress <= 0;
                if (newAttempt)
                {
                    rebuildStartPosition = transform.parent.localPosition;
                }
                // Progress rises 0.6 per second and is capped at 1, so a full rebuild takes about
                // 1.67 seconds; at 60 fps each frame adds 0.01.
                rebuildingProgress = Mathf.Min(1, rebuildingProgress + Time.deltaTime * 0.6f);
                if(!playedRebuildSound)
                {
                    playedRebuildSound = true;
                	SoundManager.instance.playSound(SoundEvent.TUNNELTEST_REBUILD);
					ForcePointsManager.Instance.addForcePoints (10);
					AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_TEST_TUNNEL_REBUILD);
                }
				// On the first frame 0 is passed, so Rebuild records the segments' scattered pose
				// as their start instead of moving them; later frames pass the real progress.
				Rebuild(!newAttempt ? rebuildingProgress : 0);
            }
            else if (rebuildingProgress > 0)
            {
            	// Input released mid-rebuild: glows are cleared, the rebuild sound stops and a
            	// long or short cancel sound plays depending on whether progress passed 0.5.
            	playedRebuildSound = false;
                ModelSegmentGlow[] segments = this.gameObject.GetComponentsInChildren<ModelSegmentGlow>();
                foreach (ModelSegmentGlow segment in segments)
                {
                    segment.rebuildingProgress = 0;
                    segment.rebuilding = false;
                    segment.Glow = 0;
                }
                SoundManager.instance.stopSound(SoundEvent.TUNNELTEST_REBUILD);
                if(rebuildingProgress>0.5)
                {
                    SoundManager.instance.playSound(SoundEvent.TUNNELTEST_REBUILD_CANCELED_LONG);
                }
                else
                {
                    SoundManager.instance.playSound(SoundEvent.TUNNELTEST_REBUILD_CANCELED_SHORT);
                }
                // Zeroing progress makes the next press a new attempt that starts from wherever
                // the segments now are.
                rebuildingProgress = 0;
                this.Crash(this.gameObject);
            }
            else
            {
                playedRebuildSound = false;
            }
        }
        else 
        {
            // Invincibility only counts down while the ship is flying.
            InvincibleUpdate();
        }
    }
    
    void LateUpdate()
    {
        // Each frame closes 5 percent of the gap, so the easing speed depends on frame rate; from
        // -10 toward -20 the first frame lands at -10.5.
        cameraZPosition = Mathf.Lerp(cameraZPosition, cameraTargetZPosition, 0.05f);
        // The camera follows half the ship's x and y, raised by 2.
        mainCamera.transform.localPosition = new Vector3(transform.position.x * 0.5f, transform.position.y * 0.5f + 2.0f, cameraZPosition);        
    }
    
    public void SetupShip()
    {
        ModelSpecification spec = GameStateManager.instance.specificationsManager.currentShip;
        // With no current ship nothing is built, so the stats, flares and cannons stay as they
        // were.
        if(spec == null)
            return;
        
        shipGameObject = modelSegment.LoadSpecification(spec).gameObject;
        
        // Only the loaded root's own components are checked: everything except Transform and
        // BoxCollider is destroyed, and the box is made a solid, enabled collider.
        Component[] shipComponents = shipGameObject.GetComponents<Component>();
        foreach(Component comp in shipComponents)
        {
            if(comp.GetType() != typeof(Transform))
            {
                if(comp.GetType() == typeof(BoxCollider))
                {
                    BoxCollider box = (BoxCollider)comp;
                    box.enabled = true;
                    box.isTrigger = false;
                }
                else
                {
                    GameObject.Destroy(comp);
                }
            } 
        }
        
        Transform shipObject = shipGameObject.transform;
        // Passing false keeps the local values, which the next lines then overwrite.
        shipObject.SetParent(this.modelSegment.transform, false);
        
        shipObject.position = new Vector3(0,0,0);
        shipObject.rotation = Quaternion.Euler(new Vector3(0,0,0));
        shipObject.localRotation = Quaternion.Euler(new Vector3(270, 270, 0));
        shipObject.localScale = new Vector3(30,30,30);
        
        // Part stats add onto the fields' existing values rather than replacing them.
        foreach(Part part in spec.allPartsDictionary().Values)
        {
            this.firepower += part.firePower;
            this.maneuver += part.maneuver;
            this.size += part.size;
            this.speed += part.speed;
        }
        Debug.Log("TunnelShip: int Ship loaded with size : " + this.size + " speed : " + this.speed + "  maneuver : " + this.maneuver + " firepower : " + this.firepower);
        
        // Sums become fractions of the maximum; for example a speed sum of 30 against a maximum of
        // 20 gives 1.5, which the clamp below cuts to 1.
        this.size = (this.size / ModelStatsController.MAX_SIZE);
        this.speed = (this.speed / ModelStatsController.MAX_SPEED);
        this.maneuver = (this.maneuver / ModelStatsController.MAX_STEERING);
        this.firepower = (this.firepower / ModelStatsController.MAX_FIREPOWER);
        
        // CLAMP SO THAT WE DON'T EXCEED LIMITS
        this.speed = Mathf.Clamp01(this.speed);
        this.maneuver = Mathf.Clamp01(this.maneuver);
        
        Debug.Log("TunnelShip: Ship loaded with size : " + this.size + " speed : " + this.speed + "  maneuver : " + this.maneuver + " firepower : " + this.firepower);
       
        // FindTransforms matches a case-insensitive name prefix anywhere under the model, so a
        // transform named "nozzle_02" is found.
        List<Transform> nozzles = FindTransforms(shipObject, "Nozzle");

        foreach(Transform nozzle in nozzles)
        {
            if(nozzle != null)
            {
                TunnelShipFlare flare = GameObject.Instantiate(flarePrefab);
                
                flare.ship = this;
                
                // Each nozzle gets its own flare as a child; the world position set next is
                // replaced by the local offset that follows, leaving the flare just behind the
                // nozzle on its x axis.
                flare.transform.parent = nozzle;
                
                flare.transform.rotation = Quaternion.Euler(Vector3.zero);
                
                flare.transform.position = Vector3.zero;
                
                flare.transform.localPosition = new Vector3(-0.004f, 0.0f, 0.0f);
                
                if(REENABLE_FLARE_OCCLUSION)
                    flare.GetComponentsInChildren<ProFlare>().ForEach(x=>{

                        x.RaycastPhysics = true;

                    });

            }
        }
        // Compares the name of this ship's own first child exactly: a match gives red lasers,
        // anything else green.
        var tieCoreConnector = transform.GetChild(0).name.Equals("Tie_Core_Connectors");
        List<Transform> muzzles = FindTransforms(shipObject, "Muzzle");
        foreach(Transform muzzle in muzzles)
        {
            if(muzzle != null)
            {
                // Shooting is enabled as soon as at least one muzzle is found.
                canShoot = true;
                TunnelShipCannon cannon = muzzle.transform.gameObject.AddComponent<TunnelShipCannon>();
                cannon.damage = 1;
                cannon.bullet = bullet;
                cannon.laserColor = tieCoreConnector ? TunnelShipCannon.LaserColor.Red : TunnelShipCannon.LaserColor.Green;
                // Damage comes from the part named like the muzzle's parent object; if no part
                // matches, the default of 1 stays.
                Part p = PartsManager.Instance.partForName(muzzle.transform.parent.gameObject.name);
                if(p != null)
                    cannon.damage = p.firePower;
                cannons.Add(cannon);
            }
        }
        
        // APPLY BOX COLLIDERS
        var me = transform;
        // Temporary box colliders are added to every mesh renderer, including inactive ones, for
        // the ReCenter call and destroyed just after it.
        var rendererColliders = me.GetComponentsInChildren<MeshRenderer>(true)
            .Select(x=>x.gameObject.AddComponent<BoxCollider>())
            .ToArray();
        
        ModelRecenter.ReCenter(me, ModelRecenter.CENTER_MODE.Minimum, autoRotate:false);
        
        // After re-centering, the offset is scaled down; for example (4, 2, 8) becomes (3, 1.5,
        // 2).
        var delta = me.localPosition;
        delta.Scale(PIVOT_OFFSET_SCALE);
        me.localPosition = delta;
        
        rendererColliders.ForEach(x=>Destroy(x));
        
        var c = FitColliderToChildren(gameObject);
        // The box keeps a fixed size and is offset by the negated local position.
        c.center = -me.localPosition;
    }
    
    void OnTriggerEnter (Collider collider)
    {
        // The obstacle is looked up through the collider's parent chain; destroyed obstacles and
        // hits while already crashed are ignored.
        TunnelObstacle objectHit = collider.gameObject.GetComponentInParent<TunnelObstacle>();
        if (objectHit!=null && !objectHit.isDestroyed && !hasCrashed)
        {
            TunnelHighScoreModel.currentModel.amountOfCrashes++;
            // Every crash is counted, and the obstacle type picks which score counter loses one:
            // maneuver obstacles reduce the passed count, any other type reduces the shoot-down
            // count.
            if (objectHit.type == TunnelObstacle.Type.Manouver)
            {
                TunnelHighScoreModel.currentModel.obstaclesPassed--;
            }
            else
            {
                TunnelHighScoreModel.currentModel.targetShootDown--;
            }
            Crash(this.gameObject);
        }
    }
    
    /// <summary>
    /// Takes the object's existing BoxCollider and sets it to a fixed 2 by 2 by 2 size without
    /// measuring any children.
    /// </summary>
    BoxCollider FitColliderToChildren(GameObject parentObject)
    {
        BoxCollider bc = parentObject.GetComponent<BoxCollider>();
        bc.size = new Vector3(2, 2, 2);
        return bc;
    }
    
    //START BULLET STUFF
    
    public void Shoot ()
    {
        // Firing is ignored while crashed and outside the started-but-not-finished window of the
        // game.
        if (hasCrashed)
            return;
        
        if (!TunnelGameController.instance.started)
            return;

        if (TunnelGameController.instance.finished)
            return;

        foreach(TunnelShipCannon cannon in cannons)
        {
            if(cannon != null)
            {
                cannon.Fire ();
            }
        }
    }
    public static TunnelShip instance;

	/// <summary>
	/// Walks the tree depth first, collecting descendants whose lowercased name starts with the
	/// given name; matches under a child come before the child itself, and the root is never
	/// included.
	/// </summary>
	public List<Transform> FindTransforms (Transform parent, string name)
    {
        if (parent == null)
            return null;
        
        
        name = name.ToLower();
        // GetComponentInChildren checks the object itself first, so this returns the parent's own
        // Transform, and looping over it visits the direct children.
        Transform temp = parent.GetComponentInChildren<Transform>();
        List<Transform> transforms = new List<Transform>();
        if (temp!=null)
        {
      		foreach(Transform t in parent.GetComponentInChildren<Transform>())
	        {
	            foreach (Transform x in FindTransforms(t, name))
	            {
	                transforms.Add(x);
	            }
	            
	            string t_name = t.name.ToLower();
	            // Names shorter than the prefix are skipped before Substring, which would
	            // otherwise throw.
	            if (t_name.Length < name.Length)
	                continue;
	            
	            string prefix = t_name.Substring(0, name.Length);
	            
	            if(prefix.Equals(name))
	            {
	                transforms.Add(t);
	            }
	        }
        }
        
        return transforms;
	}

	//END BULLET STUFF

    
    public void Crash(GameObject obj)
    {
        // A second crash while already crashed does nothing.
        if (hasCrashed)
        {
            return;
        }
        if (!SoundManager.instance.isPlaying(SoundEvent.TUNNELTEST_CRASH))
        {
            SoundManager.instance.playSound(SoundEvent.TUNNELTEST_CRASH);
        }
        SoundManager.instance.fadeOut(SoundEvent.TUNNELTEST_AMBIENT);
        SoundManager.instance.fadeIn(SoundEvent.GENERAL_AMBIENT);  
        
        // The pilot minifig is spawned once under the ship's grandparent and reused on later
        // crashes.
        if (GameStateManager.instance.tunnelCharacter!=null)
        {
            if (miniFig==null)
            {
                miniFig = MinifigScript.spawnMinifigForCharacterAtSpawnPoint(GameStateManager.instance.tunnelCharacter,this.gameObject.transform.parent.parent.gameObject);
            }
            miniFig.transform.localPosition = new Vector3(0, 0, 1);
            miniFig.transform.localScale = new Vector3(30, 30, 30);
            Vector3 preRotation = new Vector3(0, 180, 0);
            Vector3 postRotation = new Vector3(UnityEngine.Random.Range(180,360), UnityEngine.Random.Range(0,360), 0);
            // Over 5 seconds with a cubic ease-out, the minifig is driven from height 0 to 3 and
            // depth 1 to -25, while its rotation goes from facing backwards to a random end
            // rotation.
            LeanTween.value(gameObject,0,1,5).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float progress)=>{
                miniFig.transform.localPosition = new Vector3(0,MathsHelper.Map01(progress, 0, 3),MathsHelper.Map01(progress, 1, -25));
                    miniFig.transform.localEulerAngles = new Vector3(MathsHelper.Map01(progress, preRotation.x, postRotation.x),
                                                                     MathsHelper.Map01(progress, preRotation.y, postRotation.y),
                                                                     MathsHelper.Map01(progress, preRotation.z, postRotation.z));
            }).setOnComplete((object param)=>{
            });
        }
        
        this.hasCrashed = true;
        this.cameraTargetZPosition = -20f;
        
        //EXPLODE THE SHIP
        this.canRebuild = false;
        this.rebuildDelay = 1.0f;
        ModelSegmentGlow[] segments = obj.GetComponentsInChildren<ModelSegmentGlow>();
        foreach(ModelSegmentGlow segment in segments)
        {
            Transform segmentTransform = segment.transform;
            ModelSegmentGlow glow = segmentTransform.GetComponent<ModelSegmentGlow>();
            if(glow == null)
            {
                glow = segmentTransform.gameObject.AddComponent<ModelSegmentGlow>();
            }
            
            glow.rebuildingProgress = 1;
            glow.startLocalPosition = Vector3.zero;
            glow.startRotation = Vector3.zero;
            // An x of -1 in originalLocalPosition is treated as "not yet recorded", so the rest
            // pose Rebuild returns to is captured on the first crash.
            if (glow.originalLocalPosition.x==-1)
            {
                glow.originalRotation = glow.transform.localRotation.eulerAngles;
                glow.originalLocalPosition = glow.transform.localPosition;
            }
            Rigidbody rb = glow.GetComponent<Rigidbody>();
            if(rb == null)
            {
                rb = glow.gameObject.AddComponent<Rigidbody>();
            }
            
            Collider coll = glow.GetComponent<Collider>();
            if(coll == null)
            {
                coll = glow.gameObject.AddComponent<BoxCollider>();
            }
            
            if(glow.GetComponent<TunnelShipBrick>() == null)
            {
                TunnelShipBrick brick = glow.gameObject.AddComponent<TunnelShipBrick>();
            } 
            coll.enabled = true;
            // Gravity is off, so the pieces drift in a line instead of falling.
            rb.useGravity = false;
            rb.detectCollisions = true;
            
            // VelocityChange ignores mass, so each segment gains the same forward velocity.
            rb.AddForce(Vector3.forward * currentWorldVelocity * CRASH_INERTIA_FACTOR, ForceMode.VelocityChange);
        }
        
        //Reset parent object rotation, because several artifacts assume their forward is their transform.forward, however if the parent has a rotation
        //it will make this falsey and cause a bug.
        this.transform.parent.rotation = Quaternion.Euler(Vector3.zero);
    }
    
    public void Rebuild(float progress)
    {
        // Progress zero only records the scattered pose as each segment's start and sets its glow;
        // nothing moves yet.
        if (progress <= 0)
        {
            ModelSegmentGlow[] segments = this.gameObject.GetComponentsInChildren<ModelSegmentGlow>();
            foreach(ModelSegmentGlow segment in segments)
            {
                segment.startLocalPosition = segment.transform.localPosition;
                segment.startRotation = segment.transform.localRotation.eulerAngles;
                segment.rebuilding = true;
                segment.rebuildingProgress = 1;
                segment.Glow = 0;
            }     
            return;
        }

        // Squaring the progress makes the return start slowly; progress 0.5 gives p = 0.25, a
        // quarter of the way back.
        var p = progress * progress;
        ModelSegmentGlow[] segments2 = this.gameObject.GetComponentsInChildren<ModelSegmentGlow>();

        foreach(ModelSegmentGlow segment in segments2)
        {
            // Once fully back, each segment loses its rigidbody, brick script and active collider,
            // so it is no longer a loose piece.
            if(p >= 1)
            {
                Rigidbody rb = segment.GetComponent<Rigidbody>();
                if(rb != null)
                {
                    GameObject.Destroy(rb);
                }
                
                segment.rebuildingProgress = 1;
                
                Collider coll = segment.GetComponent<Collider>();
                coll.enabled = false;
                GameObject.Destroy(segment.GetComponent<TunnelShipBrick>());
            }
            else 
            {
                // Glow progress falls from 1 toward 0 as the segment returns.
                segment.rebuildingProgress = 1.0f - p;
            }
            // Progress is always above zero here, so brick collision sounds stay muted during the
            // rebuild.
            if (progress>0)
            {
                segment.GetComponent<TunnelShipBrick>().soundEnabled = false;
            }
            else
            {
                segment.GetComponent<TunnelShipBrick>().soundEnabled = true;
            }
            //SEGMENT POSITION
            Vector3 startPosition = segment.startLocalPosition;
            Vector3 targetPosition = segment.originalLocalPosition;
            
            // Position and Euler angles are each interpolated per component between the recorded
            // start and the original rest values.
            float x = MathsHelper.Map(p,0,1, startPosition.x, targetPosition.x);
            float y = MathsHelper.Map(p,0,1, startPosition.y, targetPosition.y);
            float z = MathsHelper.Map(p,0,1, startPosition.z, targetPosition.z);
            
            segment.transform.localPosition = new Vector3(x,y,z);
            
            //SEGMENT ROTATION
            Vector3 startRotation = segment.startRotation;
            Vector3 targetRotation = segment.originalRotation;
            
            float ax = MathsHelper.Map(p,0,1, startRotation.x, targetRotation.x);
            float ay = MathsHelper.Map(p,0,1, startRotation.y, targetRotation.y);
            float az = MathsHelper.Map(p,0,1, startRotation.z, targetRotation.z);
            
            segment.transform.localEulerAngles = new Vector3(ax,ay,az);
        }
        
        //PARENT OBJECT POSITION
        Vector3 parentPos = this.transform.parent.localPosition;
        // The parent is pulled from its captured start back to the local origin on the same
        // squared curve.
        parentPos.z = MathsHelper.Map(p,0,1, rebuildStartPosition.z, 0);
        parentPos.x = MathsHelper.Map(p,0,1, rebuildStartPosition.x, 0);
        parentPos.y = MathsHelper.Map(p,0,1, rebuildStartPosition.y, 0);
        
        this.transform.parent.localPosition = parentPos;
        
        // At completion the crash state ends, invincibility lasts at least 2 seconds, the camera
        // moves back in and the ambient sounds swap back.
        if (progress >= 1)
        {
            this.transform.parent.localEulerAngles = Vector3.zero;
            this.hasCrashed = false;
            this.invincibleTimer = Mathf.Max(this.invincibleTimer, 2);
            this.invincible = true;
            this.cameraTargetZPosition = -10f;
            this.rebuildingProgress = 0;
            SoundManager.instance.fadeIn(SoundEvent.TUNNELTEST_AMBIENT);
            SoundManager.instance.fadeOut(SoundEvent.GENERAL_AMBIENT); 
        }
    }
    
    void InvincibleUpdate()
    {
        if(this.invincible)
        {
            // While time remains, the ship collider stays off so obstacles cannot crash it, and
            // every mesh gets a pulsing glow.
            if(invincibleTimer > 0)
            {
                invincibleTimer -= Time.deltaTime;
                
                MeshRenderer[] segments = this.GetComponentsInChildren<MeshRenderer>();
                // The glow peak rises as the timer runs out; assuming a linear remap, a timer of 2
                // gives 0.2 + (4 / 6) × 0.5 ≈ 0.53, and glowB swings between 0.2 and that peak.
                float glowA = MathsHelper.Map(invincibleTimer, 6f, 0, 0.2f, 0.7f);
                float glowB = MathsHelper.Map(Mathf.Sin(invincibleTimer * 6), -1, 1, 0.2f, glowA);
                
                foreach(MeshRenderer segment in segments)
                {
                    Transform t = segment.transform;
                    
                    ModelSegmentGlow glow = t.gameObject.GetComponent<ModelSegmentGlow>();
                    
                    if(glow == null)
                    {
                        glow = t.gameObject.AddComponent<ModelSegmentGlow>();
                    }
                    
                    glow.rebuilding = true;
                    glow.rebuildingProgress = glowB;
                }
                
                gameObject.GetComponent<BoxCollider>().enabled = false;
            }
            else 
            {
                // When time is up the collider returns, invincibility ends and every glow is set
                // to 1.
                gameObject.GetComponent<BoxCollider>().enabled = true;
                MeshRenderer[] segments = this.GetComponentsInChildren<MeshRenderer>();
                float glowA = 1.0f;
                
                this.invincible = false;
                
                foreach(MeshRenderer segment in segments)
                {
                    Transform t = segment.transform;
                    
                    ModelSegmentGlow glow = t.gameObject.GetComponent<ModelSegmentGlow>();
                    
                    if(glow == null)
                    {
                        glow = t.gameObject.AddComponent<ModelSegmentGlow>();
                    }
                    
                    glow.rebuilding = true;
                    glow.rebuildingProgress = glowA;
                }
            }
        }
    }

    bool V3Equal(Vector3 a, Vector3 b){
         // True when the squared distance is under 0.0001, meaning the points lie within 0.01 of
         // each other.
         return Vector3.SqrMagnitude(a - b) < 0.0001;
     }
}
