using UnityEngine;

public static class ScriptableObjectUtility {
	/// <summary>
	//	This makes it easy to create, name and place unique new ScriptableObject asset files.
	//  use like this: ScriptableObjectUtility.CreateAsset<AudioElement>();
	/// </summary>
	public static void CreateAsset<T>() where T : ScriptableObject {
		// This only logs: no asset is created and T is unused.
		Debug.Log("ScriptableObjectUtility.CreateAsset() is no-op unless run in UNITY_EDITOR");
	}
}
