/*
 * Plays and fades a screen's audio according to the camera swipe controller's rotation value.
 */
using UnityEngine;

public class MissionsOverviewSound : MonoBehaviour {

    private const float SCREEN_AUDIO_ANGLE_OUT = 365.0f;
    private const float SCREEN_AUDIO_ANGLE_IN = 385.0f;

    public AudioSource screenAudio;
    public CameraSwipeController cameraSwipeController;
    private float screenAudioVolume;
    	
	void Start () {
        screenAudio.Stop();
	}
	
	void Update () {
        var angle = cameraSwipeController.rotation;
        // Below 365 the sound is stopped and its target volume is zero. From 365 upward it is
        // started if it isn't already playing.
        if (angle < SCREEN_AUDIO_ANGLE_OUT)
        {
            screenAudioVolume = 0.0f;
            if (screenAudio.isPlaying)
            {
                screenAudio.Stop();
            }
        }
        else if (!screenAudio.isPlaying)
        {
            screenAudio.Play();
        }

        if(angle > SCREEN_AUDIO_ANGLE_IN)
        {
            screenAudioVolume = 1.0f;
        }

        if(angle >= SCREEN_AUDIO_ANGLE_OUT && angle <= SCREEN_AUDIO_ANGLE_IN)
        {
            // 20 is the gap between the two thresholds, so the volume rises linearly. For example,
            // an angle of 375 gives a volume of 0.5.
            screenAudioVolume = (angle - SCREEN_AUDIO_ANGLE_OUT) / 20.0f;
        }

        // The lerp factor is Time.time * 4. Once 0.25 seconds have passed since startup it is at
        // least 1, so the volume takes the target directly.
        screenAudio.volume = Mathf.Lerp(screenAudio.volume, screenAudioVolume, Time.time * 4.0f);
	}
}
