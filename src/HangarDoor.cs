/*
 * Tracks whether the hangar door is open. Opening hides the upper door object and closing shows it
 * again. Both calls return early while _animating is set, and Open's animated argument only
 * reaches the log.
 */
using UnityEngine;
using UniRx;

public class HangarDoor : MonoBehaviour {
	public Transform _upperDoor;
	public Transform _lowerDoor;

	public bool IsOpen{ get; private set; }

	private bool _animating;
	private float _animationProgress;

	void Start()
	{
	}

	void Update()
	{
		if (_animating)
		{
			_animationProgress -= Time.deltaTime;
			if (_animationProgress <= 0f)
			{
				_animating = false;
			}
		}
	}

	public void Open(bool animated=true)
	{
		if (_animating)
		{
			return;
		}
		Debug.Log ("OPEN DOOR : " + animated);
		_upperDoor.gameObject.SetActive (false);
		IsOpen = true;
	}

	public void Close()
	{
		if (_animating)
		{
			return;
		}

		Debug.Log ("CLOSE DOOR");
		_upperDoor.gameObject.SetActive (true);
		IsOpen = false;
	}

	/// <summary>
	/// Open is called with its default argument here.
	/// </summary>
	public void ToggleDoors()
	{
		if (IsOpen)
		{
			Close();
		} else {
			Open();
		}

	}


}
