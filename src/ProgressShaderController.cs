/*
 * Drives a progress-ring material from two reactive inputs, Progress and Thickness. Init, run by
 * Start or Prepare, clones the target Graphic's material and hides the Graphic unless progress is
 * above zero. StartReactive then binds each lazily built derived value to a shader float, so any
 * input change updates the material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ProgressShaderController : MonoBehaviour
{
	private const float PI3 = 3f*Mathf.PI;
	private const float PI3_SQ = PI3*PI3;
	
	public FloatReactiveProperty Progress = new FloatReactiveProperty(0);
	public FloatReactiveProperty Thickness = new FloatReactiveProperty(0.3675f);
	
	public Graphic target;
	public Material material { get; private set; }
	
	IReadOnlyReactiveProperty<float> _width;
	public IReadOnlyReactiveProperty<float> Width
	{
		get
		{
			if (_width == null)
				_width = Thickness.CombineLatest(Progress, (thickness, progress) => thickness * Mathf.Clamp(progress * PI3_SQ/thickness, 0.0002f, 1)).DistinctUntilChanged().ToReadOnlyReactiveProperty();
			return _width;
		}
	}
	

	IReadOnlyReactiveProperty<float> _offsetMultiplier;
	public IReadOnlyReactiveProperty<float> OffsetMultiplier
	{
		get { return _offsetMultiplier = _offsetMultiplier ?? Width.Select(x => -2/x).DistinctUntilChanged().ToReadOnlyReactiveProperty(); }
	}

	IReadOnlyReactiveProperty<float> _offsetInner;
	public IReadOnlyReactiveProperty<float> OffsetInner
	{
		// When width equals thickness this reduces to 2/width − 1, since the inner term becomes
		// width − 1 and the multiplier is −2/width.
		get { return _offsetInner = _offsetInner ?? Width.CombineLatest(Thickness, (width, thickness) => width - 1 + (width - thickness) * -.5f).CombineLatest(OffsetMultiplier, (inner, offsetMultiplier) => offsetMultiplier * inner + 1).DistinctUntilChanged().ToReadOnlyReactiveProperty(); }
	}

	IReadOnlyReactiveProperty<float> _capMultiplier;
	public IReadOnlyReactiveProperty<float> CapMultiplier
	{
		get { return _capMultiplier = _capMultiplier ?? Width.Select(x => PI3/x).DistinctUntilChanged().ToReadOnlyReactiveProperty(); }
	}

	IReadOnlyReactiveProperty<float> _endCapOffset;
	public IReadOnlyReactiveProperty<float> EndCapOffset
	{
		get { return _endCapOffset = _endCapOffset ?? Progress.CombineLatest(CapMultiplier, (progress, capMultiplier) => -progress * capMultiplier).DistinctUntilChanged().ToReadOnlyReactiveProperty(); }
	}
	
	void Start()
	{
		Init();
		StartReactive();
	}

	bool _initialized;
	void Init()
	{
		if (_initialized) return;
		_initialized = true;
		
		if (target == null)
			target = GetComponent<Graphic>();
		// The clone gives this object its own material, so SetFloat calls don't touch other
		// Graphics sharing the original.
		if (material == null)
			target.material = material = new Material(target.material);
		
		Progress.Select(x => x > 0)
			.DistinctUntilChanged()
			.Where(x => target != null)
			.Subscribe(x => target.enabled = x)
			.AddTo(this);
	}

	protected virtual void StartReactive()
	{
		Width.BindShaderProperty(this, "_Width");
		OffsetMultiplier.BindShaderProperty(this, "_OffsetMultiplier");
		OffsetInner.BindShaderProperty(this, "_OffsetInner");
		CapMultiplier.BindShaderProperty(this, "_CapMultiplier");
		EndCapOffset.BindShaderProperty(this, "_EndCapOffset");
	}
	
	/// <summary>
	/// Lets callers get a ready material before Start runs; the initialized flag makes the later
	/// Init call from Start return at once.
	/// </summary>
	public static ProgressShaderController Prepare(GameObject go)
	{
		var controller  = go.GetComponent<ProgressShaderController>();
		if (controller == null)
		{
			controller = go.AddComponent<ProgressShaderController>();
		}
		controller.Init();
		return controller;
	}
}

public static class ProgressShaderControllerExts
{
	public static IDisposable BindShaderProperty(this IObservable<float> src, ProgressShaderController dst, string shaderProperty, bool addToController = true)
	{
		return src.BindShaderProperty(dst, Shader.PropertyToID(shaderProperty), addToController);
	}

	public static IDisposable BindShaderProperty(this IObservable<float> src, ProgressShaderController dst, int shaderPropertyId, bool addToController = true)
	{
		// With addToController the subscription is disposed when the controller's GameObject is
		// destroyed.
		var disposable = src.Subscribe(value => dst.material.SetFloat(shaderPropertyId, value));
		return addToController ? disposable.AddTo(dst.gameObject) : disposable;
	}
}
