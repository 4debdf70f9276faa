/*
 * Turns pinch gestures into a pinch value kept within its limits and maps that value to the
 * viewport fit's distance offset, also showing it on a label while one is active. Each pinch delta
 * is subtracted from the value, and a zoomed signal from the core selection resets it to zero.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class BuilderPinchZoom : MonoBehaviour {
	public ReactiveTouch touchHandler;
	public Canvas canvas;
	public RedistanceToFitViewport viewportFit;
	public CoreSelectionTransition coreSelection;
	public Text tempLabel;

	IReadOnlyReactiveProperty<float> _pinch;

	public IReadOnlyReactiveProperty<float> Pinch{
		get{
			if(_pinch == null){
				// Built on first read; deltas are divided by the canvas scale factor when a canvas
				// is set.
				_pinch = touchHandler.Pinch.Select(x => (canvas == null) ? x : x/canvas.scaleFactor).ToReadOnlyReactiveProperty();
			}
			return _pinch;
		}
	}

	FloatReactiveProperty pinchValue = new FloatReactiveProperty();
	float maxPinchValue = 250f;
	float minPinchValue = -312.5f;
	float maxDistance = 15f;
	float minDistance = -5.5f;
	float pinchDistanceExponent = 1.5f;

	IReadOnlyReactiveProperty<bool> _multiTouching;

	public IReadOnlyReactiveProperty<bool> MultiTouching{
		get{
			if(_multiTouching == null){
				// Or-ing with the previous frame's value keeps this true for one frame after
				// multi-touch ends.
				_multiTouching = touchHandler.MultiTouching.CombineLatest(
					touchHandler.MultiTouching.DelayFrame(1),
					(mt, mtprev) => mt || mtprev
				).ToReadOnlyReactiveProperty();
			}
			return _multiTouching;
		}
	}
	
	// Use this for initialization
	void Start () {

		StartReactive();
	}

	protected virtual void StartReactive(){
		Pinch.Subscribe(
			x => pinchValue.Value = Mathf.Clamp(pinchValue.Value - x, minPinchValue, maxPinchValue)
		).AddTo(this);

		pinchValue.Where(x => viewportFit != null)
		.Subscribe(x => viewportFit.distanceOffset = PinchValueToDistance(x)).AddTo(this);

		pinchValue.Where(x => tempLabel != null && tempLabel.gameObject.activeInHierarchy).Select(x=>x.ToString()).Subscribe(x => tempLabel.text = x).AddTo(this);

		if(coreSelection != null){
			coreSelection.Zoomed.Where(x => x).Subscribe(x => pinchValue.Value = 0f).AddTo(this);
		}
	}

	/// <summary>
	/// Each side of zero is mapped separately, so 0 always gives distance 0: x = 125 gives
	/// InverseLerp 0.5, 0.5^1.5 ≈ 0.354, times 15 ≈ 5.3.
	/// </summary>
	float PinchValueToDistance(float x){
		if(minPinchValue <= 0f && maxPinchValue >= 0f){
			if(x <= 0f){
				return Mathf.Lerp(minDistance, 0f, Mathf.Pow(Mathf.InverseLerp(minPinchValue, 0f, x), pinchDistanceExponent));
			}
			else {
				return Mathf.Lerp(0f, maxDistance, Mathf.Pow(Mathf.InverseLerp(0f, maxPinchValue, x), pinchDistanceExponent));
			}
		}
		else {
			return Mathf.Lerp(minDistance, maxDistance, Mathf.Pow(Mathf.InverseLerp(minPinchValue, maxPinchValue, x), pinchDistanceExponent));
		}
	}
}
