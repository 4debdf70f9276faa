/*
 * Switches off its own GameObject in Awake, hiding it at load.
 */
using UnityEngine;

public class HideIfLive : MonoBehaviour
{

	void Awake()
	{
		gameObject.SetActive (false);
	}
}
