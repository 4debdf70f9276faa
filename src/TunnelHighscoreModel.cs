/*
 * Keeps one best tunnel run in PlayerPrefs, with one integer key for each statistic. getHighscore
 * reads the total-time key first and treats its absence as "no record", returning null.
 * saveHighscore compares the candidate's total time with the stored one and overwrites all six
 * keys together only when the new time is not larger, so a lower total time ranks as better.
 */
using UnityEngine;

public class TunnelHighScoreModel
{
    private const string TotalTimeKey = "tunnel_highscore_total_time";
    private const string AverageSpeedKey = "tunnel_highscore_average_speed";
    private const string TargetShootDownKey = "tunnel_highscore_target_shoot_down";
    private const string AmountOfCrashesKey = "tunnel_highscore_amount_of_crashes";
    private const string AmountOfShotsFiredKey = "tunnel_highscore_amount_of_shots_fired";
    private const string ObstaclePassedKey = "tunnel_highscore_obstacle_passed";

    public static TunnelHighScoreModel currentModel;

    public int totalTime;
    public int averageSpeed;
    public int targetShootDown;
    public int amountOfCrashes;
    public int amountOfShotsFired;
    public int obstaclesPassed;


    public static TunnelHighScoreModel getHighscore()
    {
        // -1 means the key was never written; the other keys are read only once a total time
        // exists, and each also falls back to -1.
        var totalTime = PlayerPrefs.GetInt(TotalTimeKey, -1);
        if ( totalTime == -1)
        {
            return null;
        }
        var returnedModel = new TunnelHighScoreModel();
        returnedModel.totalTime = totalTime;
        returnedModel.averageSpeed = PlayerPrefs.GetInt(AverageSpeedKey, -1);
        returnedModel.targetShootDown = PlayerPrefs.GetInt(TargetShootDownKey, -1);
        returnedModel.amountOfCrashes = PlayerPrefs.GetInt(AmountOfCrashesKey, -1);
        returnedModel.amountOfShotsFired = PlayerPrefs.GetInt(AmountOfShotsFiredKey, -1);
        returnedModel.obstaclesPassed = PlayerPrefs.GetInt(ObstaclePassedKey, -1);

        return returnedModel;
    }

    public static bool saveHighscore( TunnelHighScoreModel highscoreModel )
    {
        // With no stored record, 999999 stands in, so any first run of at most 999999 is saved.
        // The strict comparison lets ties overwrite: stored 120 with new 120 saves, while new 121
        // returns false and writes nothing.
        var totalTime = PlayerPrefs.GetInt(TotalTimeKey, 999999);
        if( totalTime < highscoreModel.totalTime )
        {
            return false;
        }
        PlayerPrefs.SetInt(TotalTimeKey,highscoreModel.totalTime );
        PlayerPrefs.SetInt(AverageSpeedKey, highscoreModel.averageSpeed);
        PlayerPrefs.SetInt(TargetShootDownKey, highscoreModel.targetShootDown);
        PlayerPrefs.SetInt(AmountOfCrashesKey, highscoreModel.amountOfCrashes);
        PlayerPrefs.SetInt(AmountOfShotsFiredKey, highscoreModel.amountOfShotsFired);
        PlayerPrefs.SetInt(ObstaclePassedKey, highscoreModel.obstaclesPassed);
        return true;
    }
    
}
