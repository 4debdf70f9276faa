/*
 * Fills the end-of-run screen with the player's result and the stored best result side by side.
 * Assigning currentScoreModel or highScoreModel stores the model and at once rewrites the matching
 * column of labels, so callers only need to set the properties. Shot-down targets and passed
 * obstacles are shown against the totals held by TunnelSegmentsController at the moment of
 * display.
 */
using UnityEngine;
using UnityEngine.UI;

public class TunnelFinishHUDController : MonoBehaviour {
    public Image pilotImage;
    public Text totalTimeLabel;
    public Text highscoreTotalTimeLabel;
	public Text averageSpeedTimeLabel;
    public Text highscoreAverageSpeedTimeLabel;
	public Text targetsShootDownLabel;
    public Text highscoreTargetsShootDownLabel;
	public Text amountOfCrashesLabel;
    public Text highscoreAmountOfCrashesLabel;
	public Text amountOfShotsFiredLabel;
    public Text highscoreAmountOfShotsFiredLabel;
	public Text obstaclePassedLabel;
    public Text highscoreObstaclePassedLabel;

    TunnelHighScoreModel _currentScoreModel;
    public TunnelHighScoreModel currentScoreModel {
        get { return _currentScoreModel; }
        set {
            _currentScoreModel = value;
            UpdateForCurrent(value);
        }
    }

    TunnelHighScoreModel _highScoreModel;
    public TunnelHighScoreModel highScoreModel {
        get { return _highScoreModel; }
        set {
            _highScoreModel = value;
            UpdateForHighScore(value);
        }
    }
    void Start () {
        // When no tunnel character has been chosen, the pilot sprite stays as set in the scene.
        if (GameStateManager.instance.tunnelCharacter != null) {
            pilotImage.sprite = GameStateManager.instance.tunnelCharacter.characterSprite;
        }
    }

    void UpdateForCurrent(TunnelHighScoreModel model) {
	    totalTimeLabel.text = intToTime(model.totalTime);
		averageSpeedTimeLabel.text = model.averageSpeed  + "KM/H";
		// Shown as count/total, e.g. 12 with 30 shooting obstacles gives "12/30"; the total is
		// read when the label is written, not stored in the model.
		targetsShootDownLabel.text = model.targetShootDown + "/" + TunnelSegmentsController.instance.numberOfShootingObstacles ;
		amountOfCrashesLabel.text = model.amountOfCrashes  + "";
		amountOfShotsFiredLabel.text = model.amountOfShotsFired + "";
		obstaclePassedLabel.text = model.obstaclesPassed + "/" + TunnelSegmentsController.instance.numberOfStaticObstacles;
    
    }
    void UpdateForHighScore(TunnelHighScoreModel model) {
        highscoreTotalTimeLabel.text = intToTime(model.totalTime);
        highscoreAverageSpeedTimeLabel.text = model.averageSpeed + "KM/H";
        highscoreTargetsShootDownLabel.text = model.targetShootDown + "/" + TunnelSegmentsController.instance.numberOfShootingObstacles;
        highscoreAmountOfCrashesLabel.text = model.amountOfCrashes + "";
        highscoreAmountOfShotsFiredLabel.text = model.amountOfShotsFired + "";
        highscoreObstaclePassedLabel.text = model.obstaclesPassed + "/" + TunnelSegmentsController.instance.numberOfStaticObstacles;
    }

    /// <summary>
    /// Splits whole seconds into zero-padded minutes and seconds, e.g. 125 gives 2 minutes and 5
    /// seconds, shown as "02:05"; minutes are not capped at 59.
    /// </summary>
    string intToTime(int time) {
        int mins = time / 60;
        int secs = time - (mins * 60);
        return string.Format("{0:00}:{1:00}",mins,secs);
    }
}
