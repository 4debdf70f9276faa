/*
 * Exposes tuning values of the tunnel game on sliders and toggles, and writes each change straight
 * into the singleton instances of TunnelGameController, TunnelShipMovement,
 * TunnelSegmentsController and TunnelShip. The wiring happens once, on the first Update, which
 * Unity runs after every Start in the scene, so values set in TunnelGameController.Start are
 * already in place when they are read. Each handler both stores its value in the game and
 * refreshes its label. Setup also calls the same handlers directly to fill the labels. Changing
 * ship speed also rewrites the obstacle spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelDebugHUD : MonoBehaviour {


    public Slider minSpeedSlider;
    public Text minSpeedText;
    public Slider maxSpeedSlider;
    public Text maxSpeedText;
    public Slider minManeSlider;
    public Text minManeText;
    public Slider maxManeSlider;
    public Text maxManeText;
    public Slider segmentsBetweenObstaclesSlider;
    public Text segmentsBetweenObstaclesText;
    public Slider shipSpeedSlider;
    public Text shipSpeedText;
    public Slider shipManeSlider;
    public Text shipManeText;

    public Slider shipTurnDefaultSlider;
    public Text shipTurnDefaultText;

    public Slider shipTurnMultiplierSlider;
    public Text shipTurnMultiplierText;

    public Toggle invincibleToggle;

    public Toggle endlessToggle;


    /// <summary>
    /// Guards the one-time setup in Update; after the first frame Update returns at once.
    /// </summary>
    bool first = true;
    void Start () {
	
    }

    public void Show() {
        this.gameObject.SetActive(true);
    }

    public void Hide() {
        this.gameObject.SetActive(false);
    }

    void Update () {
        if (!first) {
            return;
        }
        first = false;
        // No listener is attached yet, so this assignment only moves the handle and fires no
        // handler; the label is filled by the direct maxSpeedChange call below.
        maxSpeedSlider.value = TunnelGameController.instance.maxSpeed;
        minSpeedSlider.onValueChanged.AddListener(minSpeedChange);
        maxSpeedSlider.onValueChanged.AddListener(maxSpeedChange);
        minManeSlider.onValueChanged.AddListener(minManeChange);
        maxManeSlider.onValueChanged.AddListener(maxManeChange);
        shipSpeedSlider.onValueChanged.AddListener(shipSpeedChange);
        shipManeSlider.onValueChanged.AddListener(shipManeChange);
        shipTurnDefaultSlider.onValueChanged.AddListener(turnDefaultChange);
        shipTurnMultiplierSlider.onValueChanged.AddListener(turnMultiplierChange);
        segmentsBetweenObstaclesSlider.onValueChanged.AddListener(segmentsBetweenObstaclesChange);
        invincibleToggle.onValueChanged.AddListener(invisibleChange);
        endlessToggle.onValueChanged.AddListener(endlessChange);

        // From here on listeners are attached, so assigning a slider value also fires its handler
        // whenever the value differs. A game value outside the slider's range is clamped by the
        // slider, and that clamped value is written back to the game.
        minSpeedSlider.value = TunnelGameController.instance.minSpeed;
        minSpeedChange(TunnelGameController.instance.minSpeed);
        maxSpeedChange(TunnelGameController.instance.maxSpeed);
        minManeChange(TunnelShipMovement.instance.minManouver);
        minManeSlider.value = TunnelShipMovement.instance.minManouver;
        maxManeChange(TunnelShipMovement.instance.maxMultiplier);
        maxManeSlider.value = TunnelShipMovement.instance.maxMultiplier;
        turnDefaultChange(TunnelShipMovement.instance.turnDurationDefault);
        shipTurnDefaultSlider.value = TunnelShipMovement.instance.turnDurationDefault;
        turnMultiplierChange(TunnelShipMovement.instance.turnDurationSpeedMultiplier);
        shipTurnMultiplierSlider.value = TunnelShipMovement.instance.turnDurationSpeedMultiplier;
        segmentsBetweenObstaclesSlider.value = TunnelSegmentsController.instance.spaceBetweenOstacles;
        // Runs after the spacing slider was set, and shipSpeedChange overwrites
        // spaceBetweenOstacles from the speed, so the speed-derived spacing is the one that
        // remains.
        shipSpeedChange(TunnelShip.instance.speed);
        shipSpeedSlider.value = TunnelShip.instance.speed;
        shipManeChange(TunnelShip.instance.maneuver);
        shipManeSlider.value = TunnelShip.instance.maneuver;

    }

    public void minSpeedChange(float f)
    {
        Debug.Log("float : " + f);
        minSpeedText.text = "GLOBAL MIN SPEED : " + f;
        TunnelGameController.instance.minSpeed = f;
    }

    public void maxSpeedChange(float f)
    {
        maxSpeedText.text = "GLOBAL MAX SPEED : " + f;
        TunnelGameController.instance.maxSpeed = f;
    }

    public void maxManeChange(float f)
    {
        maxManeText.text = "GLOBAL MAX MANEUVER : " + f;
        TunnelShipMovement.instance.maxMultiplier = f;
    }

    public void minManeChange(float f)
    {
        minManeText.text = "GLOBAL MIN MANEUVER : " + f;
        TunnelShipMovement.instance.minManouver = f;
    }

    public void shipSpeedChange(float f)
    {
        shipSpeedText.text = "CURRENT SHIP SPEED  : " + f;
        TunnelShip.instance.speed = f;
        // Clearing the flag makes TunnelGameController.updateShipStats push the new speed and
        // maneuver into ship movement and the HUD bars on its next Update.
        TunnelGameController.instance.shipStatsUpdated = false;
        // Obstacle spacing follows ship speed: the speed is passed with bounds 3 and 6 to
        // MathsHelper.Map01, then rounded to a whole segment count.
        segmentsBetweenObstaclesChange(Mathf.Round(MathsHelper.Map01(TunnelShip.instance.speed,3,6)));
    }

    public void shipManeChange(float f)
    {
        shipManeText.text = "CURRENT SHIP MANEUVER : " + f;
        TunnelShip.instance.maneuver = f;
        TunnelGameController.instance.shipStatsUpdated = false;
    }

    public void segmentsBetweenObstaclesChange(float f)
    {
        // The slider gives a float; the stored spacing and the label both use the same rounded
        // integer, e.g. 4.6 becomes 5.
        TunnelSegmentsController.instance.spaceBetweenOstacles = Mathf.RoundToInt(f);
        segmentsBetweenObstaclesText.text = "GLOBAL SEGMENTS BETWEEN OBSTACLE : " + Mathf.RoundToInt(f);
    }
    
    public void turnDefaultChange(float f)
    {
        TunnelShipMovement.instance.turnDurationDefault = f;
        shipTurnDefaultText.text = "SHIP TURN DEFAULT TIME : " + f;        
    }

    public void turnMultiplierChange(float f)
    {
        TunnelShipMovement.instance.turnDurationSpeedMultiplier = f;
        shipTurnMultiplierText.text = "SHIP TURN SPEED MULTIPLIER : " + f;
    }

    /// <summary>
    /// Turning invincibility on also sets the ship's timer to 999999, and turning it off zeroes the
    /// timer, so both fields always change together.
    /// </summary>
    public void invisibleChange(bool value) {
        Debug.Log("invisibleChange : " + value);
        TunnelShip.instance.invincible = value;
        if (value) {
            TunnelShip.instance.invincibleTimer = 999999;
        } else {
            TunnelShip.instance.invincibleTimer = 0;
        }
    }

    /// <summary>
    /// Endless mode sets both obstacle counts to 999999; switching it off restores 30 shooting and
    /// 5 static obstacles. These counts are also the totals the finish screen shows after the
    /// slash.
    /// </summary>
    public void endlessChange(bool value)
    {
        TunnelSegmentsController.instance.endless = value;
        if (value)
        {
            TunnelSegmentsController.instance.numberOfShootingObstacles = 999999;
            TunnelSegmentsController.instance.numberOfStaticObstacles = 999999;
        } else
        {
            TunnelSegmentsController.instance.numberOfShootingObstacles = 30;
            TunnelSegmentsController.instance.numberOfStaticObstacles = 5;
        }
    }
}
