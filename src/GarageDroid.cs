using UnityEngine;

public class GarageDroid : MonoBehaviour 
{
    public Droid droid;
    public WaypointTarget startWaypoint;
    public WaypointTarget endWaypoint;
    public GameObject emptyHud;
    
    private int lastKnownNumberOfShips;

	// Use this for initialization
	void Start () 
    {
        //If we just created a ship, don't start the droid at the side of the garage, avoid the teleport.
        if (GameStateManager.instance.hasCreatedShip())
        {
            //Shutup.
            droid.stopAllSounds();
            //Destroy it on start.
            Destroy(droid.gameObject); //Obvs has to be gameObject not droid.
        }
        else
            InitDroid();
	}

    void droidArrivedAtWaypoint(Waypoint waypoint)
    {
        droid.stopMoving();
        droid.lookAtUser();

        //Show the tutorial message advising user to press the big new ship button.
        InfoText info = InfoText.showMessage("TUTORIALNEW/GARAGEEMPTY");
        info.OnClose += onCloseTutorial;
    }

    void onCloseTutorial()
    {
        //Now show the speech bubble with the start me message.
        emptyHud.SetActive(true);
    }
    
    void Update()
    {
        // Any change in the ship count, including a delete, resets the droid and the empty-garage
        // prompt.
        if (droid != null && GameStateManager.instance.specificationsManager.userModelSpecifications.Count != lastKnownNumberOfShips)
        {
            InitDroid();
        }
    }

    private void InitDroid()
    {
        lastKnownNumberOfShips = GameStateManager.instance.specificationsManager.userModelSpecifications.Count;

        droid.stopMoving();
        droid.placeAtWaypoint(startWaypoint.waypoint);
		
        // The speech bubble is hidden on reset and shown again only after the tutorial message is
        // closed.
        emptyHud.SetActive(false);
        
        if(GameStateManager.instance.specificationsManager.userModelSpecifications.Count < 1)
        {
            droid.moveToWaypointTarget(endWaypoint);
            // The handler is added on every reset to an empty garage and is never removed, so it
            // may run more than once after several resets.
            droid.OnDroidArrived += droidArrivedAtWaypoint;
        }
    }
}
