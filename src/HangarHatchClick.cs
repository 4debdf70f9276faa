/*
 * Forwards a release on the hatch to Hangar.HatchClicked only while no drag is in progress, so
 * drags do not count as clicks.
 */
using UnityEngine;

public class HangarHatchClick : MonoBehaviour {

	public Hangar hangar;
	private bool _draging;

	public void MouseUp()
	{
		if(!_draging){
			hangar.HatchClicked();
		}
	}

	public void MouseDrag()
	{
		_draging = true;
	}

	public void MouseEndDrag()
	{
		_draging = false;
	}

}
