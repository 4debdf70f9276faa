/*
 * Reads the device's total RAM in bytes from Android's ActivityManager through Unity's Java
 * bridge. The class handles are created on first use and cached in static fields. The current
 * activity and its activity service are fetched again on each read.
 */
using UnityEngine;

public static class RamMemoryUtil {

	private static AndroidJavaClass _class_UnityPlayer;
	private static AndroidJavaClass _class_ActivityManager;

	private static AndroidJavaClass Class_UnityPlayer {
		get {
			if (_class_UnityPlayer == null) {
				_class_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			}
			return _class_UnityPlayer;
		}
	}

	private static AndroidJavaClass Class_ActivityManager {
		get {
			if (_class_ActivityManager == null) {
				_class_ActivityManager = new AndroidJavaClass("android.app.ActivityManager");
			}
			return _class_ActivityManager;
		}
	}

	private static AndroidJavaObject CurrentActivity {
		get {
			return Class_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}

	private static AndroidJavaObject ActivityManager {
		get {
			return CurrentActivity.Call<AndroidJavaObject>("getSystemService", "activity");
		}
	}

	// unit: bytes
	public static long TotalRamMemory {
		get {
			var memoryInfo = new AndroidJavaObject("android.app.ActivityManager$MemoryInfo");
			var activityManager = ActivityManager;
			// getMemoryInfo fills the passed MemoryInfo object in place, so totalMem can only be
			// read after this call.
			activityManager.Call("getMemoryInfo", memoryInfo);
			return memoryInfo.Get<long>("totalMem");
		}
	}

}
