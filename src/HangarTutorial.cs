/*
 * Steps the hangar tutorial from saved progress. Awake picks one of four stages: no ship yet, a
 * ship but no tunnel test visit, a tunnel test but no mission bay visit, or everything visited. It
 * hides or shows the hangar arrows and buttons to match. Stages that open an InfoText message
 * attach a close handler that restores the buttons, shows the ship icon and sets the droid moving.
 * Two PlayerPrefs keys make the mission and completion messages appear once, and shouldShowTip
 * goes false whenever a message opens or no ship exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class HangarTutorial : MonoBehaviour
{
	/// <summary>
	/// These PlayerPrefs flags are written as 1 when their message first opens, and only their
	/// presence is checked.
	/// </summary>
	private const string KEY_MISSIONSBAY_COMPLETE_TUTORIAL = "KEY_MISSIONSBAY_COMPLETE_TUTORIAL";
	private const string KEY_TUNNELTEST_COMPLETE_TUTORIAL = "KEY_TUNNELTEST_COMPLETE_TUTORIAL";

	public MonoBehaviour[] disabledDuringTutorial;

	public GameObject garageArrow;
	public GameObject missionBayArrow;
	public GameObject missionBayButton;
	public GameObject galleryButton;
	public GameObject tunneltestShipArrow;
	public GameObject tunneltestArrow;
    public GameObject garageButton;

	public HangarShip hangarShip;
	public Droid droid;

	[System.NonSerialized]
	public bool shouldShowTip = true;

    private bool showGarageArrowAfterDroidAssembly = true;

	private void startDroidMovement()
	{
		droid.startMoving ();
	}

	private void stopDroid()
	{
		// Invoke calls the method by name, so the string must match stopDroidDelayed. The droid
		// turns to the user half a second later.
		Invoke ("stopDroidDelayed", 0.5f);
	}

	private void stopDroidDelayed()
	{
		droid.lookAtUser ();
	}

	void Awake()
	{
		if(!GameStateManager.instance.hasCreatedShip()){
			galleryButton.SetActive(false);
			missionBayArrow.SetActive(false);
			missionBayButton.SetActive(false);
			tunneltestShipArrow.SetActive(false);

			// Before the first ship, the garage arrow appears only once the droid is assembled and
			// hideGarageUI has not cleared the flag.
			if (GameStateManager.instance.isDroidAssembled () && showGarageArrowAfterDroidAssembly) {
				garageArrow.SetActive (true);
			}

			shouldShowTip = false;
		}else if(!GameStateManager.instance.hasVisitTunnelTest()){
			hideAll();
			// With at least one saved model specification, the tunnel test message opens and its
			// close handler reveals the tunnel test arrows. Otherwise only the garage button is
			// shown again.
			if(GameStateManager.instance.specificationsManager.userModelSpecifications.Count > 0)
			{
				hangarShip.hideIcon();
				var infoText = InfoText.showMessage("TUTORIALNEW/TUNNELTEST");
				infoText.OnClose += onCloseTunnelTest;
				infoText.disabledDuringTutorial = disabledDuringTutorial;
				stopDroid();
				shouldShowTip = false;
			}
            else
            {
                garageButton.SetActive(true);
            }

		}else if(!GameStateManager.instance.hasVisitMissionBay()){
			hideAll();
			if (!PlayerPrefs.HasKey(KEY_TUNNELTEST_COMPLETE_TUTORIAL)) {
				var infoText = InfoText.showMessage ("TUTORIALNEW/BUILDMISSIONS");
				// Closing this message chains to the NEWMISSION message, whose close handler
				// restores the buttons.
				infoText.OnClose += tunnelTestTutorialClosed;
				// The key is written when the message opens rather than when it closes, so this
				// message appears at most once.
				PlayerPrefs.SetInt (KEY_TUNNELTEST_COMPLETE_TUTORIAL, 1);
				hangarShip.hideIcon();
				stopDroid();
				shouldShowTip = false;
			} else {
				// On later visits the buttons return at once without any message.
				tunnelTestTutorialClosed2 ();
			}
		}else{
			garageArrow.SetActive(false);
			missionBayArrow.SetActive(false);
			tunneltestArrow.SetActive(false);
			tunneltestShipArrow.SetActive(false);
			if (!PlayerPrefs.HasKey(KEY_MISSIONSBAY_COMPLETE_TUTORIAL)) {
				hideAll();
				hangarShip.hideIcon();
				// The buttons return when the completion message closes.
				showTutorialCompleteMessage();
				PlayerPrefs.SetInt (KEY_MISSIONSBAY_COMPLETE_TUTORIAL, 1);
				stopDroid();
				shouldShowTip = false;
			}
		}
	}

	private void hideAll(){
		missionBayArrow.SetActive(false);
		missionBayButton.SetActive(false);
		garageArrow.SetActive(false);
		tunneltestShipArrow.SetActive(false);
		tunneltestArrow.SetActive(false);
		garageButton.SetActive(false);
		galleryButton.SetActive(false);
	}

	/// <summary>
	/// Also clears the flag that Awake checks before showing the garage arrow.
	/// </summary>
	public void hideGarageUI(){
        showGarageArrowAfterDroidAssembly = false;
		garageArrow.SetActive(false);
		garageButton.SetActive(false);
	}

	public void showGarageUI()
	{
		garageArrow.SetActive(true);
		garageButton.SetActive(true);
	}

	private void tunnelTestTutorialClosed()
	{
		var infoText = InfoText.showMessage ("TUTORIALNEW/NEWMISSION");
		infoText.OnClose += tunnelTestTutorialClosed2;
		infoText.disabledDuringTutorial = disabledDuringTutorial;
	}

	private void tunnelTestTutorialClosed2()
	{
		missionBayArrow.SetActive(true);
		missionBayButton.SetActive(true);
		garageButton.SetActive(true);
		galleryButton.SetActive(true);
		hangarShip.showIcon(false);
		startDroidMovement ();
	}

	private void onCloseTunnelTest()
	{
		missionBayButton.SetActive(false);
		garageButton.SetActive(true);
		galleryButton.SetActive(true);
		tunneltestShipArrow.SetActive(true);
		tunneltestArrow.SetActive (true);
		hangarShip.showIcon(false);
		startDroidMovement ();
	}

	private void showTutorialCompleteMessage()
	{
		var infoText = InfoText.showMessage ("TUTORIALNEW/COMPLETE");
		infoText.OnClose += missionsBayTutorialClosedCompleted;
		infoText.disabledDuringTutorial = disabledDuringTutorial;
	}

	private void missionsBayTutorialClosedCompleted()
	{
		missionBayButton.SetActive(true);
		garageButton.SetActive(true);
		galleryButton.SetActive(true);
		hangarShip.showIcon(false);
		startDroidMovement ();
	}

	public void showShipInfo()
	{
		// Only while a ship exists and the tunnel test is unvisited, the ship arrow and the tunnel
		// test arrow swap places. hideShipInfo swaps them back.
		if(!GameStateManager.instance.hasVisitTunnelTest() && GameStateManager.instance.hasCreatedShip())
		{
			tunneltestShipArrow.SetActive (false);
			tunneltestArrow.SetActive (true);
		}
	}

	public void hideShipInfo()
	{
		if(!GameStateManager.instance.hasVisitTunnelTest() && GameStateManager.instance.hasCreatedShip())
		{
			tunneltestShipArrow.SetActive (true);
			tunneltestArrow.SetActive (false);
		}
	}

}
