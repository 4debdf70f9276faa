/*
 * Runs the garage ship-selection screen. A snap-scrolling list holds the current ship index, and
 * the 3D ships container slides horizontally in step with the scroll rect's normalized position.
 * Each frame only the ship at the current index is spun and the arrows are shown or hidden. An
 * index change, arriving through a reactive subscription, recomputes the stat bars from the summed
 * part stats. ReloadShips rebuilds both containers and snaps back to the current ship one frame
 * later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MoreLinq;
using System.Linq;
using UniRx;

public class GarageHUD : MonoBehaviour
{
	public GarageDeleteHUD _deleteHud;
	public PowerBar _speedBar;
	public PowerBar _maneuverBar;
	public PowerBar _firePowerBar;
	public PowerBar _sizeBar;
	public ScrollRect _scrollRect;
	public SnapScrollList _snapScrollList;
	public GarageShipContainer _shipContainer;
	public Garage3DShipContainer _ship3DContainer;
	public Button _deleteButton;
	public Button _leftArrow;
	public Button _rightArrow;
	public GameObject _shipsContainer;

	public float _numberOfShips
	{
		get 
		{
			return GameStateManager.instance.specificationsManager.userModelSpecifications.Count;
		}
	}

	private int scrollIndex
	{
		get 
		{
			return _snapScrollList.CurrentItemIndex.Value;
		}
	}

	void Update()
	{
		var horizontalNormalizedPosition = _scrollRect.horizontalNormalizedPosition;
		// Moves one unit per ship: with 3 ships and normalized position 0.5, posX is -(0.5 * 2) =
		// -1.
		var posX = -(horizontalNormalizedPosition * (_numberOfShips - 1f));
		_shipsContainer.transform.localPosition = new Vector3(posX, 0, 0);
		UpdateArrowState();

		// Only the child at position scrollIndex + 1 is rotated; if no such child exists nothing
		// spins.
		_shipsContainer.transform.Cast<Transform> ()
			.Skip (scrollIndex + 1)
			.Take (1)
			.ForEach (RotateShip);
	}
	private const float speed = 20.0f;
	private Vector3 shipAxis;
	private Quaternion shipRotation;
	private Quaternion shipRotationFlat;
	private Quaternion shipRotationInv;

	private void RotateShip(Transform toRotate)
	{
		// angleY sweeps 0 to -360 at 20 degrees per second; cosAngle is 1 at -10 degrees and -1 at
		// -190 degrees, which equals 170.
		var angleY = -((speed * Time.time) % 360f);
		var cosAngle = -Mathf.Cos (Mathf.PI * Mathf.Abs (Mathf.DeltaAngle(angleY, 170)) / 180f);
		Quaternion toRot;
		float tValue;
		if(cosAngle >= 0)
		{
			toRot = shipRotation;
			tValue = cosAngle;
		}
		else
		{
			toRot = shipRotationInv;
			// With c = -cosAngle, t is Lerp(c, c/2, c): c = 1 gives 0.5 and c = 0.5 gives 0.375,
			// so the mirrored tilt reaches only half strength.
			tValue = Mathf.Lerp(-cosAngle, (-cosAngle) * 0.5f, -cosAngle);
		}
		toRotate.rotation = Quaternion.AngleAxis(angleY, Vector3.up) * Quaternion.Slerp(shipRotationFlat, toRot, tValue);
	}
	void UpdateArrowState()
	{
		// Arrows hide with zero or one ship or when showArrows is false; left hides at the first
		// ship, right at the last.
		var vis = _numberOfShips > 1 && showArrows;
		_leftArrow.gameObject.SetActive (vis && scrollIndex != 0);
		_rightArrow.gameObject.SetActive (vis && scrollIndex != (int)_numberOfShips - 1);
	}

	public bool showArrows = true;
	// Use this for initialization
	void Start () {
		StartReactive ();
		shipRotation = _shipsContainer.transform.Cast<Transform> ().FirstOrDefault ().rotation;
		shipRotationFlat = Quaternion.Euler (shipRotation.eulerAngles.x, shipRotation.eulerAngles.y, 0);
		// The first child's rotation is the reference tilt; the flat version drops its Z roll, and
		// the inverse applies the roll in the opposite direction.
		shipRotationInv = shipRotationFlat * Quaternion.Inverse(Quaternion.Inverse(shipRotationFlat) * shipRotation);
		shipAxis = _shipsContainer.transform.Cast<Transform> ().FirstOrDefault ().up;
		ReloadShips ();
	}

	protected virtual void StartReactive()
	{
		(_snapScrollList.CurrentItemIndex)
			.Subscribe (index => {
				RefreshStatistics();
			})
			.AddTo (this);
	}

	void RefreshStatistics()
	{
		var firePower = 0.0f; 
		var maneuver = 0.0f;
		var size = 0.0f;
		var speed = 0.0f;
		// With no specifications or an index past the end, all sums stay 0 and the bars read
		// empty.
		if (_ship3DContainer.modelSpecifications.Count > 0 && scrollIndex <= _ship3DContainer.modelSpecifications.Count - 1)
		{
			foreach (var part in _ship3DContainer.modelSpecifications[scrollIndex].allPartsDictionary().Values) 
			{
				firePower += part.firePower;
				maneuver += part.maneuver;
				size += part.size;
				speed += part.speed;
			}
		}
		_sizeBar.power = size/ModelStatsController.MAX_SIZE;
		_speedBar.power = speed/ModelStatsController.MAX_SPEED;
		_maneuverBar.power = maneuver/ModelStatsController.MAX_STEERING;
		_firePowerBar.power = firePower/ModelStatsController.MAX_FIREPOWER;
	}

	public void BackClicked()
	{
		GameStateManager.instance.loadSceneDelayed (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}

	public void DeleteClicked()
	{
		// The delete HUD receives the index to remove before it is shown.
		_deleteHud.indexToRemove = scrollIndex;
		_deleteHud.Show ();
	}

	public void SelectClicked()
	{
		GameStateManager.instance.specificationsManager.currentShip = GameStateManager.instance.specificationsManager.userModelSpecifications[scrollIndex];


		GameStateManager.instance.loadScene (Scene.HANGAR, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}

	public void AddClicked()
	{
		AnalyticsManager.Instance.LogEvent (AnalyticsManager.EVENT_GARAGE_ADD_SHIP, 
			new List<Tuple<string, string>> {	
				Tuple.Create(AnalyticsManager.PARAM_NUMBER_OF_SHIPS, (GameStateManager.instance.specificationsManager.userModelSpecifications.Count + 1).ToString())
			}
			.ToDictionary (k => k.Item1, v => v.Item2));
		GameStateManager.instance.loadSceneDelayed (Scene.BUILDER, GameStateManager.LoadingScreenMode.ExcludeFromTransition);
	}

	public void LeftClicked()
	{
		_snapScrollList.Snap (scrollIndex - 1, false);
	}

	public void RightClicked()
	{
		_snapScrollList.Snap (scrollIndex + 1, false);
	}

	public void ReloadShips()
	{
		var shipIndex = GameStateManager.instance.specificationsManager.currentShipIndex;
		_shipContainer.Reload ();
		_ship3DContainer.Reload ();
		RefreshStatistics ();

		// The snap waits until the end of the next frame, after the reloaded children exist; a
		// negative current index snaps to the first ship.
		Observable.Return (true)
			.DelayFrame (1, FrameCountType.EndOfFrame)
			.Subscribe (x => {
				_snapScrollList.Snap (shipIndex < 0 ? 0 : shipIndex, immediate: true);
			})
			.AddTo (this);

		var shipsAvailable = GameStateManager.instance.specificationsManager.userModelSpecifications.Count > 0;
		_deleteButton.transform.parent.gameObject.SetActive (shipsAvailable);
		_firePowerBar.gameObject.SetActive (shipsAvailable);
		_maneuverBar.gameObject.SetActive (shipsAvailable);
		_speedBar.gameObject.SetActive (shipsAvailable);
		// The size bar is always hidden; the others follow whether any ship exists.
		_sizeBar.gameObject.SetActive (false);

		_shipsContainer.transform.Cast<Transform>().ForEach (RotateShip);
	}
}
