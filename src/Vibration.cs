using UnityEngine;


public static class Vibration  {

	#if UNITY_ANDROID && !UNITY_EDITOR
	public static AndroidJavaClass  unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	public static AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	public static AndroidJavaObject vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
	#else
	public static AndroidJavaClass  unityPlayer;
	public static AndroidJavaObject currentActivity;
	public static AndroidJavaObject vibrator;
	#endif

		
	// runs continuously until cancel
	public static void Vibrate() {
		if (isAndroid())
			vibrator.Call("vibrate", new long[] { 0, 1000 }, 0);
		else
			Handheld.Vibrate();
	}
		
	public static void Vibrate(long milliseconds) {
		if (isAndroid())
			vibrator.Call("vibrate", milliseconds);
		else
			Handheld.Vibrate();
	}
		
	public static void Vibrate(long[] pattern, int repeat) {
		if (isAndroid())
			vibrator.Call("vibrate", pattern, repeat);
		else
			Handheld.Vibrate();
	}
		
	public static bool HasVibrator() {
		return isAndroid() && vibrator.Call<bool>("hasVibrator");
	}
		
	public static void Cancel() {
		if (isAndroid())
			vibrator.Call("cancel");
	}
		
	private static bool isAndroid() {
		#if UNITY_ANDROID && !UNITY_EDITOR
		return true;
		#else
		return false;
		#endif
	}


	// intensity = [0, 1]
	public static long[] GenerateVibratorPattern(float intensity, long duration) {

		// on-time is actually pretty low when intensity is low
		float onPart = Mathf.Abs(intensity * 2 - 1);

		long onTime  = (long)(onPart * (duration - 1)) + 1;
		long offTime = onPart == 1 ? 0 : 1;

		// number of times to turn on and off
		// both cycles should make up for duration
		int times = (int)(2 * ((float)duration / (onTime + offTime)));
		
		// construct vibration pattern
		long[] pattern = new long[times];
		for (int i = 0; i < times; i++) {
			pattern[i] = ( intensity < 0.5f ) 
			           ? ( (i % 2 == 0) ? onTime  : offTime) 
			           : ( (i % 2 == 0) ? offTime : onTime);
		}

		return pattern;

	}

	// [0, 1]
	public static void Vibrate(float intensity, long duration) {
		Vibrate (GenerateVibratorPattern(intensity, duration), -1);
	}
}
