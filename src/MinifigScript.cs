/*
 * Spawns a character's minifig prefab from Resources at a spawn point, attaches this script to it
 * and prepares it for one screen. Every setUp method scales the figure and installs the minifig
 * animator. The missions overview also adds a mission icon, a collider and the layer; the builder
 * adds a tap callback, a collider, a frozen rigidbody and the layer. In the builder, Update
 * raycasts taps to fire the callback. Collisions with parts glowing at half alpha or more knock
 * the figure over, and two timers decide when it stands up again.
 */
using System;
using UnityEngine;

public class MinifigScript : MonoBehaviour
{
	public Mission mission;        
    public GameObject missionIcon; 
    private enum FallDirection { Front, Back }

    private Action callbackAction;
    private AnimatorControllerScript animatorControllerScript = null;
    /// <summary>
    /// Set by both spawn factories. The play methods and OnCollisionEnter read its characterID, so
    /// they expect a figure created through one of those factories.
    /// </summary>
    private LegoCharacter legoCharacter;
	private float scaleFactor = 30.0f;
	private bool clickable = true;
	/// <summary>
	/// Minimum time spent down: set to 1.5 s on a fall, and an earlier release only sets
	/// shouldStandUpAfterTime until this runs out.
	/// </summary>
	private float standUpTimer = 0;
	/// <summary>
	/// Refreshed to 3 s by glowing hits and by each frame of any contact; once no refresh arrives
	/// for 3 s, Update stands the figure up.
	/// </summary>
	private float standUpResetTimer = 0;
	private int onEnterCollisions = 0;
	private bool hasFallen = false;
	private FallDirection fallDirection = FallDirection.Front;
	private bool shouldStandUpAfterTime = false;


	/**
	* Base set up
	*/
	private void baseSetUp()
	{	
		// scale
		this.transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

		// add animation
		animatorControllerScript = gameObject.AddComponent<AnimatorControllerScript>();
		// Assumes the prefab already carries an Animator; only its controller is swapped for the
		// shared minifig controller.
		Animator animationController = gameObject.GetComponent(typeof(Animator)) as Animator;
		animationController.runtimeAnimatorController = Resources.Load("AnimatorControllers/AnimatorControllerMinifig") as RuntimeAnimatorController;
	}

    /**
	 * Animation
	 * */

    public void setUpForBriefingAnimations()
    {
        // base
        baseSetUp();
    }

    public void setUpForCompletedAnimations()
    {
        // base
        baseSetUp();

        // starting animation
        playHappyAnimation(true);
    }

    public void setUpForMissionsOverviewAnimations()
    {
        // The icon is created before setMinifigLayer runs, so the icon quad also ends up on the
        // minifig layer.
        addAvailableMissionIcon();

        // base
        baseSetUp();

        addCollider();

        // Put Minifigures on blocks that will block RCs
        setMinifigLayer();
    }

    public void setUpForMissionsLogAnimations()
    {
        // base
        baseSetUp();
    }

    public void setUpForBuilderAnimations(Action callbackAction)
    {
        this.callbackAction = callbackAction;

        // base
        baseSetUp();

        addCollider();

        // add a rigidbody
        addRigidBody();

        // Put Minifigures on blocks that will block RCs
        setMinifigLayer();
    }

    private void setMinifigLayer() {
        // The true argument includes inactive children, and the result also contains this object's
        // own transform.
        Transform[] children = GetComponentsInChildren<Transform>(true);
        // Minifigure
        foreach (var child in children)
            child.gameObject.layer = 21;
    }

    public void playHappyAnimation(bool shouldLoop = false)
    {
        // Has no effect before a setUp method has run, or for Darth Vader.
        if(animatorControllerScript != null && legoCharacter.characterID != LegoCharacterID.DarthVader)
        {
            animatorControllerScript.playHappyAnimation(shouldLoop);
        }
    }

    public void playDisappointedAnimation(bool shouldLoop = false)
    {
        if(animatorControllerScript != null && legoCharacter.characterID != LegoCharacterID.DarthVader)
        {
            animatorControllerScript.playDisappointedAnimation(shouldLoop);
        }
    }

    public void playForceReactAnimation(bool shouldLoop = false)
    {
        if(animatorControllerScript != null && legoCharacter.characterID != LegoCharacterID.DarthVader)
        {
            animatorControllerScript.playForceReactAnimation(shouldLoop);
        }
    }

    private void addAvailableMissionIcon()
    {
        missionIcon = GameObject.CreatePrimitive(PrimitiveType.Quad);
        missionIcon.transform.parent = this.gameObject.transform;
        // Local values are small because the parent is scaled by 30 in baseSetUp: 0.0326 × 30 ≈
        // 0.98.
        missionIcon.transform.localScale = new Vector3 (0.0326f, 0.0342f, -1);
        missionIcon.transform.localPosition = new Vector3 (0f, 0.06f, 0f);
        missionIcon.transform.rotation = this.transform.rotation;
        missionIcon.GetComponent<Renderer> ().material.shader = Shader.Find ("Unlit/Transparent");
        Texture2D mission_texture = Resources.Load("Icons/Indicator_mission") as Texture2D;
        missionIcon.GetComponent<Renderer> ().material.mainTexture = mission_texture;
    }

	private void addCollider()
	{
		BoxCollider minifigureCollider = gameObject.AddComponent(typeof(BoxCollider)) as BoxCollider;
		// Sizes are divided by scaleFactor to cancel the 30× scale: 0.75 / 30 = 0.025 locally, so
		// the box is 0.75 by 1.5 by 0.75 units before any parent scaling.
		minifigureCollider.size = new Vector3((1.0f/scaleFactor) * 0.75f, (1.0f/scaleFactor) * 1.50f, (1.0f/scaleFactor) * 0.75f);
		minifigureCollider.center = new Vector3(0f, 0.02f, 0f);
	}

	private void addRigidBody()
	{
		Rigidbody minifigureRigidbody = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        minifigureRigidbody.freezeRotation = true;
        // FreezeAll locks both position and rotation, so parts pushing into the figure cannot move
        // it.
        minifigureRigidbody.constraints = RigidbodyConstraints.FreezeAll;
	}

	/**
	 * Factory
	 * */
	public static MinifigScript spawnMinifigForMissionAtSpawnPoint(Mission mission, GameObject spawnPoint)
	{
		MinifigScript minifigScript = instantiateMinifig(mission.legoCharacter.characterMiniFigFileName, spawnPoint);
		minifigScript.mission = mission;
		minifigScript.legoCharacter = mission.legoCharacter;
		return minifigScript;
	}

	public static MinifigScript spawnMinifigForCharacterAtSpawnPoint(LegoCharacter legoCharacter, GameObject spawnPoint)
	{
		MinifigScript minifigScript = instantiateMinifig(legoCharacter.characterMiniFigFileName, spawnPoint);
		minifigScript.legoCharacter = legoCharacter;
		return minifigScript;
	}

	private static MinifigScript instantiateMinifig(string path, GameObject spawnPoint)
	{
		string basePath = "Characters/Minifigs/";
		// Loads the prefab under Characters/Minifigs/ and places it at the spawn point's position
		// and rotation before parenting it there.
		GameObject minifig = Instantiate(Resources.Load(basePath + path) as GameObject, spawnPoint.transform.position, spawnPoint.transform.rotation) as GameObject;
		MinifigScript minifigScript = minifig.AddComponent(typeof(MinifigScript)) as MinifigScript;
        minifig.transform.SetParent(spawnPoint.transform);
        return minifigScript;
	}

	/*
	 * Events
	 * */
    void Update()
    {
        if(callbackAction != null && InputHelper.didTap())
        {
            Ray ray = Camera.main.ScreenPointToRay(InputHelper.inputPosition());
            RaycastHit hit;
            Physics.Raycast(ray, out hit);

            // The first thing hit must be this root object itself, which holds the added
            // BoxCollider, and setClickable(false) suppresses the callback.
            if(hit.transform != null && hit.transform.gameObject == this.gameObject && clickable)
            {
                callbackAction();
            }
        }

		// count down the timer
		standUpTimer -= Time.deltaTime;

		if(standUpTimer < 0 && shouldStandUpAfterTime)
		{
			standUp();
		}

		standUpResetTimer -= Time.deltaTime;

        // This also fires at start, when both timers are 0, but standUp returns early because
        // nothing has fallen.
        if (standUpResetTimer < 0)
        {
            standUp();
        }
    }

	void OnCollisionEnter(Collision collision)
	{
		onEnterCollisions ++;

		// Contacts are counted before this check, so Darth Vader's contacts still balance the
		// decrement in OnCollisionExit.
		if(legoCharacter.characterID == LegoCharacterID.DarthVader)
		{
			return;
		}

        ModelSegmentGlow glow = collision.gameObject.GetComponent<ModelSegmentGlow>();

		if(glow == null)
		{
			return;
		}

		if(glow.Alpha < 0.5)
		{
			return;
		}

		standUpResetTimer = 3.0f;

		if(shouldStandUpAfterTime)
		{
			shouldStandUpAfterTime = false;
		}

		if(!hasFallen)
		{
			hasFallen = true;
			standUpTimer = 1.5f;

			// check front or back
			if(collision.contacts[0].normal.x < 0)
			{
				animatorControllerScript.playFallForward();
				fallDirection = FallDirection.Front;
			}
			else
			{
				animatorControllerScript.playFallBack();
				fallDirection = FallDirection.Back;
			}
		}
	}

	void OnCollisionExit(Collision col)
	{
		onEnterCollisions --;

		// Example: a hit at 0 s with contact ending at 0.5 s leaves standUpTimer at 1.0, so
		// standing up is deferred and Update stands the figure up at 1.5 s.
		if(hasFallen && onEnterCollisions == 0)
		{
			if(standUpTimer < 0)
			{
				standUp();
			}
			else
			{
				shouldStandUpAfterTime = true;
			}
		}
	}

	void OnCollisionStay(Collision col)
	{
		standUpResetTimer = 3.0f;
	}

	private void standUp()
	{
		if(!hasFallen)
		{
			return;
		}

		hasFallen = false;
		shouldStandUpAfterTime = false;

		if(fallDirection == FallDirection.Front)
		{
			animatorControllerScript.playFallForwardStandUp();
		}
		else
		{
			animatorControllerScript.playFallBackStandUp();
		}
	}

	public void setClickable(bool clickable)
	{
		this.clickable = clickable;
	}
}
