/*
 * Lazily creates one hidden, unsaved GameObject hosting a CoroutineManager on first pInstance
 * read, then keeps returning it.
 */
using UnityEngine;

using I2.Loc;

namespace I2.Loc
{
public class CoroutineManager : MonoBehaviour
{
	private static CoroutineManager mInstance;
	public static CoroutineManager pInstance
	{
		get 
		{
			// Unity's == also reports a destroyed component as null, so a new host gets built.
			if (mInstance==null)
	
			{
				GameObject obj = new GameObject("GoogleTranslation");
	            obj.hideFlags = obj.hideFlags | HideFlags.HideAndDontSave;
				mInstance = obj.AddComponent<CoroutineManager>();
			}

			return mInstance;
		}
	}
}
}
