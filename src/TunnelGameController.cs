/*
 * Runs one tunnel run from countdown to finish. Start sets up the ship and the tunnel. Each Update
 * then counts down, moves the tunnel forward by the ship's speed, and updates the HUD time,
 * progress and crash hint. When the travelled distance reaches the run length, it records the
 * score, saves it as a possible highscore and fills the finish screen. After a two-second record
 * animation it awards points and leaves the scene. The static instance, the public speed range and
 * the shipStatsUpdated flag are shared with other scripts, including the debug HUD.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelGameController : MonoBehaviour {
    public const bool debug = true;

    public TunnelSegmentsController segmentController;
    public TunnelShipController shipController;
    public TunnelHUDController hudController;
    public TunnelFinishHUDController finishHudController;
    public TunnelForceHands forceHands;

    TunnelHighScoreModel highscoreModel;
    TunnelHighScoreModel scoreModel;

    TunnelShip ship;
    public bool shipStatsUpdated;

    int time;
    public bool started;
    public bool finished;

    float startTimer = 4f;
    float hintAlpha;
    float targetHintAlpha;

    public float minSpeed;
    public float maxSpeed;

    public static TunnelGameController instance;

    /// <summary>
    /// Gives the world speed factor from the ship's speed. In the tutorial it uses
    /// (spaceBetweenOstacles - 3) * 0.1 instead, so spacing 5 gives 0.2. The value is clamped to
    /// 0..1 and passed with minSpeed and maxSpeed to MathsHelper.Map01.
    /// </summary>
    public float ShipSpeed {
        get {
            float spd = ship.speed;
            if (TunnelTutorial.instance.showTutorial) {
                spd = (TunnelSegmentsController.instance.spaceBetweenOstacles - 3) * 0.1f;                
            }
            return MathsHelper.Map01(Mathf.Clamp01(spd), minSpeed, maxSpeed);
        }
    }
    /// <summary>
    /// Setting the instance in Awake lets other scripts reach it from their own Start; the default
    /// speed range is 0.85 to 2.15.
    /// </summary>
    void Awake() {
        instance = this;
        maxSpeed = 2.15f;
        minSpeed = 0.85f;
    }

    void Start() {
        TunnelHighScoreModel.currentModel = new TunnelHighScoreModel();
        highscoreModel = TunnelHighScoreModel.getHighscore();
        ship = shipController.ship;
        ship.SetupShip();
        // A ship whose speed is exactly 1 gets a higher top speed of 3.15.
        if (ship.speed == 1) {
            maxSpeed = 3.15f;
        }
        int highscoreTime = highscoreModel != null ? highscoreModel.totalTime : 0;
        hudController.setHighscoreTime(highscoreTime);
        // canShoot must be set before SetupTunnel so the tunnel is built for this ship, and the
        // obstacle totals are read only after setup.
        segmentController.canShoot = ship.canShoot;
        segmentController.SetupTunnel();
        TunnelHighScoreModel.currentModel.obstaclesPassed = TunnelSegmentsController.instance.numberOfStaticObstacles;
        TunnelHighScoreModel.currentModel.targetShootDown = TunnelSegmentsController.instance.numberOfShootingObstacles;

    }

    void Update() {
        updateShipStats();
        if (hudController.paused)
            return;
        hudController.countdownProgress = startTimer;
        // Fraction of the run done, where the run length is segmentToPass - 1 segment lengths;
        // e.g. 11 segments of length 10 give 100 units, so distance 50 gives 0.5.
        float progress = segmentController.distance / ((segmentController.segmentToPass - 1) * TunnelSegmentsController.segmentLenght);
        if (progress < 1) {
            startTimer -= Time.deltaTime;
            hudController.setProgress(progress);
            if (startTimer < 0) {
                started = true;
                // startTimer starts at 4 and keeps falling past zero, so its rounded negation is
                // the elapsed run time in whole seconds. Movement stays disabled until the timer
                // goes below zero.
                time = Mathf.RoundToInt(startTimer * -1); 
                hudController.setTime(time);
                shipController.movment.disabled = false;
                if (!SoundManager.instance.isPlaying(SoundEvent.TUNNELTEST_ENGINE_LOOP) && !shipController.hasCrashed) {
                    SoundManager.instance.playSound(SoundEvent.TUNNELTEST_ENGINE_LOOP);
                }
            } else {
                shipController.movment.disabled = true;
            }
        } else {
            // finish guards itself with the finished flag, so calling it on every frame past the
            // end runs its body only once.
            finish();
            SoundManager.instance.stopSound(SoundEvent.TUNNELTEST_ENGINE_LOOP);
        }

        if (!shipController.hasCrashed) {
            if (startTimer < 0) {
            ship.currentWorldVelocity = SHIP_WORLD_VELOCITY_SCALE * ShipSpeed;
                segmentController.UpdateDistance(Time.deltaTime* ship.currentWorldVelocity);
            }
        } else {
            segmentController.velocityMultiplyer = 0f;
            SoundManager.instance.stopSound(SoundEvent.TUNNELTEST_ENGINE_LOOP);
        }

        ship.currentSpeed = segmentController.currentSpeed;

        if (ship.hasCrashed) {

            if (ship.rebuilding) {
                targetHintAlpha = 0f;
            } else {
                targetHintAlpha = 1f;
            }
            // Starting from -10 delays the hint. Lerping 1% of the gap per frame toward 1 needs
            // about 239 frames before alpha rises above zero.
            hintAlpha = Mathf.Lerp(hintAlpha, targetHintAlpha, 0.01f);
        } else {
            targetHintAlpha = 0;
            // Reset so that the next crash begins the delay again.
            hintAlpha = -10f;
        }
        hudController.SetPressHintAlpha(hintAlpha);
        if (ship.rebuilding) {
            hudController.ApplyProgress(ship.rebuildingProgress);
            if (ship.hasCrashed) {
                forceHands.UpdateHandProgress(1.0f);
            }
        } else {
            hudController.ApplyProgress(0);
        }
    }

    public const float SHIP_WORLD_VELOCITY_SCALE = 40f;

    /// <summary>
    /// While shipStatsUpdated is false, copies the ship's maneuver into movement and its stats into
    /// the HUD bars each frame; the debug HUD clears the flag after its edits.
    /// </summary>
    void updateShipStats() {
        if (shipStatsUpdated) {
            return;
        }
        shipController.movment.movementShipFactor = ship.maneuver;
        hudController.firePowerBar.power = ship.firepower;
        hudController.speedBar.power = ship.speed;
        hudController.maneuverBar.power = ship.maneuver;

    }

    void finish() {
        if (finished) return;
        finished = true;
        shipController.movment.disabled = true;
        TunnelHighScoreModel.currentModel.totalTime = time;
		// Integer arithmetic runs left to right and only segmentLenght is cast, so the division
		// truncates before the multiplication by 10. For example, length 10, 30 segments and 60 s
		// give 300/60 = 5, then 50.
		TunnelHighScoreModel.currentModel.averageSpeed = (int)TunnelSegmentsController.segmentLenght * segmentController.segmentToPass / time *10;
        bool saved = TunnelHighScoreModel.saveHighscore(TunnelHighScoreModel.currentModel);
        SoundManager.instance.playSound(SoundEvent.TUNNELTEST_ENGINE_STOPS);
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_TEST_TUNNEL_COMPLETE);

        finishHudController.currentScoreModel = TunnelHighScoreModel.currentModel;
        finishHudController.highScoreModel = TunnelHighScoreModel.getHighscore();
        // For two seconds with a cubic ease-out, scales and fades the new-record label using
        // MathsHelper.Map01 of the tween progress. The points award and the scene change wait
        // until the tween completes.
        LeanTween.value(gameObject, 0, 1, 2f).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float progress) => {
            float scaleValue = MathsHelper.Map01(progress,0,2);
            float alphaValue = MathsHelper.Map01(progress,2,0);
            hudController.newRecordLabel.transform.localScale = new Vector3(scaleValue,scaleValue,scaleValue);
            Color color = hudController.newRecordLabel.color;
            color.a = alphaValue;
            hudController.newRecordLabel.color = color ;
        }).setOnComplete((object param) => {
            ForcePointsManager.Instance.addForcePoints(100);
            GameStateManager.instance.loadScene(Scene.BACK);
        });
    }
}
