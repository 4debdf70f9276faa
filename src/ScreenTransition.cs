/*
 * Captures the current screen into a texture, either by reading the finished frame buffer or by
 * rendering a list of cameras, and shows it on a RawImage. A shader on that image then animates a
 * "Progress" value from 0 to 1 over the chosen config's duration. Reactive properties for texture,
 * config, start time and progress connect the parts: Prepare fills the texture and material copy,
 * Play drives progress and start time, and the subscriptions made in Start push those values into
 * the material. Static helpers clone a prefab or inactive instance, which then removes itself
 * after playing, and can defer playback until a new scene has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using ArabicSupport;
using UnityEngine.UI;
using LinqTools;
using CaptureAndSaveLib;

public class ScreenTransition : MonoBehaviour {
	const float TRANSITION_DELAY = 0f;
	
	/// <summary>
	/// Resources path that PrepareTransition loads and clones when it is given no instance.
	/// </summary>
	public const string DEFAULT_PREFAB_PATH = "Prefabs/Transitions/Screen Transition";
	const ScreenTransitionCaptureMode CAPTURE_MODE_DEFAULT = ScreenTransitionCaptureMode.FrameBuffer;
	
	/// <summary>
	/// Pool Play and PlayAsync pick from at random when they receive no configs of their own.
	/// </summary>
	public ScreenTransitionConfig[] m_configs = new ScreenTransitionConfig[]{};
	public Camera[] m_cameraList = new Camera[]{};
	/// <summary>
	/// FrameBuffer reads the screen at end of frame; every other mode renders cameras chosen by
	/// ResolveCameras.
	/// </summary>
	public ScreenTransitionCaptureMode m_captureMode = CAPTURE_MODE_DEFAULT;
	/// <summary>
	/// Source material. If it is unassigned, the first Prepare takes the image's current material.
	/// CleanUp never destroys it; shader values are written only to the copy.
	/// </summary>
	public Material m_transitionMaterial;
	Material m_materialCopy;
	
	public RawImage m_displayImage;
	public RawImage DisplayImage {
		// When the field is unassigned, this searches the children again on every access.
		get { return m_displayImage != null ? m_displayImage : GetComponentInChildren<RawImage>(); }
	}
	
	/// <summary>
	/// When true, CleanUp destroys the whole GameObject and Play's Finally runs CleanUp.
	/// NewInstance and PlayOnLevelWasLoaded set it.
	/// </summary>
	public BoolReactiveProperty m_destroySelf = new BoolReactiveProperty(false);
	
	ReactiveProperty<Texture2D> m_texture = new ReactiveProperty<Texture2D>();
	IReadOnlyReactiveProperty<Texture2D> m_textureRO;
	/// <summary>
	/// The read-only wrapper is created on first access and reused afterwards; the three properties
	/// below follow the same pattern.
	/// </summary>
	public IReadOnlyReactiveProperty<Texture2D> Texture { get {
		if (m_textureRO == null) { m_textureRO = m_texture.ToReadOnlyReactiveProperty(); }
		return m_textureRO;
	}}

	ReactiveProperty<ScreenTransitionConfig> m_currentConfig = new ReactiveProperty<ScreenTransitionConfig>();
	IReadOnlyReactiveProperty<ScreenTransitionConfig> m_currentConfigRO;
	public IReadOnlyReactiveProperty<ScreenTransitionConfig> CurrentConfig { get {
		if (m_currentConfigRO == null) { m_currentConfigRO = m_currentConfig.ToReadOnlyReactiveProperty(); }
		return m_currentConfigRO;
	}}

	/// <summary>
	/// Stays null from the start of Play until its first update frame, so time spent before
	/// subscribing is not counted.
	/// </summary>
	ReactiveProperty<float?> m_transitionStartTime = new ReactiveProperty<float?>();
	IReadOnlyReactiveProperty<float?> m_transitionStartTimeRO;
	public IReadOnlyReactiveProperty<float?> TransitionStartTime { get {
		if (m_transitionStartTimeRO == null) { m_transitionStartTimeRO = m_transitionStartTime.ToReadOnlyReactiveProperty(); }
		return m_transitionStartTimeRO;
	}}

	ReactiveProperty<float> m_progress = new ReactiveProperty<float>();
	IReadOnlyReactiveProperty<float> m_progressRO;
	public IReadOnlyReactiveProperty<float> Progress { get {
		if (m_progressRO == null) { m_progressRO = m_progress.ToReadOnlyReactiveProperty(); }
		return m_progressRO;
	}}

	/// <summary>
	/// IDs cached so Shader.PropertyToID runs once per name for each instance.
	/// </summary>
	int? m_shaderPropertyIdProgress;
	int? m_shaderPropertyIdFeather;
	int? m_shaderPropertyIdDirection;
	int? m_shaderPropertyIdPivot;
	int? m_shaderPropertyIdCornerDistance;

	public int ShaderPropertyIdProgress { get { 
		if (m_shaderPropertyIdProgress == null) { m_shaderPropertyIdProgress = Shader.PropertyToID("Progress"); }
		return m_shaderPropertyIdProgress.Value;
	}}

	public int ShaderPropertyIdFeather { get { 
		if (m_shaderPropertyIdFeather == null) { m_shaderPropertyIdFeather = Shader.PropertyToID("Feather"); }
		return m_shaderPropertyIdFeather.Value;
	}}

	public int ShaderPropertyIdDirection { get { 
		if (m_shaderPropertyIdDirection == null) { m_shaderPropertyIdDirection = Shader.PropertyToID("Direction"); }
		return m_shaderPropertyIdDirection.Value;
	}}

	public int ShaderPropertyIdPivot { get { 
		if (m_shaderPropertyIdPivot == null) { m_shaderPropertyIdPivot = Shader.PropertyToID("Pivot"); }
		return m_shaderPropertyIdPivot.Value;
	}}

	public int ShaderPropertyIdCornerDistance { get { 
		if (m_shaderPropertyIdCornerDistance == null) { m_shaderPropertyIdCornerDistance = Shader.PropertyToID("CornerDistance"); }
		return m_shaderPropertyIdCornerDistance.Value;
	}}
	
	void Start() {
		StartReactive();
	}
	
	protected virtual void StartReactive() {
		Texture
			.Subscribe(texture => {
				// SetNativeSize resizes the RawImage to the texture's pixel size, so a full-screen
				// capture covers the screen.
				DisplayImage.texture = texture;
				if (texture != null) { DisplayImage.SetNativeSize(); }
			})
			.AddTo(this)
		;
		
		// Corner offsets are recomputed only when the config changes; each progress value reuses
		// them.
		Progress
			.CombineLatest(
				CurrentConfig.Select(config => {
					// Offsets of the four unit-square corners from the start and stop pivots; for
					// PivotStart (0.5,0.5), corner (1,1) gives (0.5,0.5).
					return new {
						config = config,
						corners = config == null
							? Enumerable.Empty<Tuple<Vector2, Vector2>>()
							: new Tuple<Vector2, Vector2>[]{
								Tuple.Create(-config.PivotStart, -config.PivotStop),
								Tuple.Create(new Vector2(0, 1) - config.PivotStart, new Vector2(0, 1) - config.PivotStop),
								Tuple.Create(new Vector2(1, 0) - config.PivotStart, new Vector2(1, 0) - config.PivotStop),
								Tuple.Create(new Vector2(1, 1) - config.PivotStart, new Vector2(1, 1) - config.PivotStop)
							}
					};
				}),
				(progress, extras) => {
					// Invert mirrors progress before use, so 0.25 becomes 0.75 for the lerps and
					// the shader.
					return new { config = extras.config, corners = extras.corners, progress = extras.config != null && extras.config.Invert ? 1f-progress : progress };
				}
			)
			.Where(x => x.config != null)
			.Subscribe(x => {
				// Both endpoints are unit vectors, but the lerp is not renormalised. For angles 0
				// and π at progress 0.5, the result is (0,0).
				var direction = Vector2.Lerp(new Vector2(Mathf.Cos(x.config.AngleRadiansStart), Mathf.Sin(x.config.AngleRadiansStart)), new Vector2(Mathf.Cos(x.config.AngleRadiansStop), Mathf.Sin(x.config.AngleRadiansStop)), x.progress);
				var pivot = Vector2.Lerp(x.config.PivotStart, x.config.PivotStop, x.progress);
				// For each corner, the start and stop offsets are projected onto direction.
				// Aggregate keeps the largest start value and the largest stop value across the
				// four corners, which gives the farthest corner along the sweep.
				var cornerDistancesSpread = x.corners
					.Select(y => y.Componentwise(z => Vector2.Dot(z, direction)).Componentwise(z => Mathf.Abs(z)))
					.Aggregate((acc, it) => Tuple.Create(Mathf.Max(acc.Item1, it.Item1), Mathf.Max(acc.Item2, it.Item2)))
				;
				// Moves from the start spread to the stop spread as progress rises, and is passed
				// to the shader as CornerDistance.
				var cornerDistance = Mathf.Lerp(cornerDistancesSpread.Item1, cornerDistancesSpread.Item2, x.progress);
				// After Prepare, DisplayImage.material is the per-instance copy, so these writes
				// leave the shared material unchanged.
				DisplayImage.material.SetVector(ShaderPropertyIdPivot, pivot);
				DisplayImage.material.SetVector(ShaderPropertyIdDirection, direction);
				DisplayImage.material.SetFloat(ShaderPropertyIdProgress, x.progress);
				DisplayImage.material.SetFloat(ShaderPropertyIdCornerDistance, cornerDistance);
			})
			.AddTo(this)
		;
		
		// The keyword and Feather change only with the config, so they are set here rather than on
		// every progress tick.
		CurrentConfig
			.Where(x => x != null)
			.Subscribe(config => {
				if (config.Invert) {
					DisplayImage.material.EnableKeyword("INVERT");
				} else {
					DisplayImage.material.DisableKeyword("INVERT");
				}

				DisplayImage.material.SetFloat(ShaderPropertyIdFeather, config.Feather);
			})
			.AddTo(this)
		;
	}

	/// <summary>
	/// Resets timing and progress, then destroys the captured texture and any material other than
	/// the source one. fromDestroy keeps that material alive. Finally it destroys the GameObject
	/// when m_destroySelf is set, then unloads unused assets.
	/// </summary>
	protected virtual void CleanUp(bool fromDestroy = false) {
		// Unity objects compare equal to null once destroyed, so this returns early if the
		// component or object is already gone.
		if (this == null || gameObject == null) { return; }

		m_transitionStartTime.Value = null;
		m_progress.Value = 0;

		// The property is cleared before destruction so the Start subscription sets the image's
		// texture to null, not to a destroyed texture.
		if (Texture.Value != null) {
			var tmp = Texture.Value;
			m_texture.Value = null;
			Destroy(tmp);
		}
		
		if (DisplayImage.material != null && DisplayImage.material != m_transitionMaterial) {
			var tmp = DisplayImage.material;
			DisplayImage.material = null;
			if (!fromDestroy) { Destroy(tmp); }
		}
		
		if (m_destroySelf.Value && gameObject != null) {
			Destroy(gameObject);
		}
		
		Resources.UnloadUnusedAssets();
	}
		
	/// <summary>
	/// Renders synchronously when called, not when subscribed. Enabled cameras draw in array order
	/// into one render texture sized from Camera.main, so Camera.main must exist.
	/// </summary>
	public static IObservable<Texture2D> CaptureCameras(Camera[] cameras) {
		var renderTexture = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 24);
		RenderTexture.active = renderTexture;
	
		foreach (var camera in cameras) { if (camera.enabled) {
			// Field of view is saved and restored around the render.
			var tmp_fieldOfView = camera.fieldOfView;
			camera.targetTexture = renderTexture;
			camera.Render();
			camera.targetTexture = null;
			camera.fieldOfView = tmp_fieldOfView;
		}}

		var texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false, false);
		// ReadPixels copies from RenderTexture.active, which is why the render texture was made
		// active above.
		texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
		texture.Apply();
	
		RenderTexture.active = null;
		DestroyImmediate(renderTexture);
		
		return Observable.Return(texture);
	}
	
	/// <summary>
	/// Waits until the end of the next frame so ReadPixels sees the finished image. The capture is
	/// RGB24, so it has no alpha.
	/// </summary>
	public IObservable<Texture2D> CaptureFrameBuffer() {
		return Observable
			.Return(Unit.Default)
			.DelayFrame(1, FrameCountType.EndOfFrame)
			.Select(foo => {
				var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false, false);
				texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
				texture.Apply();
				return texture;
			})
		;
	}
	
	/// <summary>
	/// A non-null override takes precedence over the matching field.
	/// </summary>
	IObservable<Texture2D> Capture(ScreenTransitionCaptureMode? captureModeOverride = null, Camera[] cameraListOverride = null) {
		var captureMode = captureModeOverride != null ? captureModeOverride.Value : m_captureMode;
		var cameraList = cameraListOverride != null ? cameraListOverride : m_cameraList;
		if (captureMode == ScreenTransitionCaptureMode.FrameBuffer) {
			return CaptureFrameBuffer();
		} else {
			return CaptureCameras(ResolveCameras(captureMode, cameraList));
		}
	}
	
	/// <summary>
	/// Stores the capture, destroying the previous texture unless it is the same object, and puts a
	/// fresh material copy on the image. It emits this instance so Play can follow. Camera capture
	/// happens when this is called; the Do step runs only on subscribe.
	/// </summary>
	public IObservable<ScreenTransition> Prepare(ScreenTransitionCaptureMode? captureModeOverride = null, Camera[] cameraListOverride = null) {
		return Capture(captureModeOverride, cameraListOverride)
			.Do(texture => {
				var previousTexture = m_texture.Value;
				m_texture.Value = texture;
				if (previousTexture != null && previousTexture != texture) { Destroy(previousTexture); }
				if (m_transitionMaterial == null) {
					m_transitionMaterial = DisplayImage.material;
				}
				// Prepare makes a new copy on every call and destroys the previous one. CleanUp
				// destroys the last one.
				var previousCopy = m_materialCopy;
				m_materialCopy = new Material(m_transitionMaterial);
				DisplayImage.material = m_materialCopy;
				if (previousCopy != null) { Destroy(previousCopy); }
			})
			.Select(x => this);
	}
	
	/// <summary>
	/// Progress goes to 0 before the image is shown, so the first visible frame is the start state.
	/// </summary>
	public void Display() {
		m_progress.Value = 0;
		DisplayImage.enabled = true;
	}

	public IObservable<Unit> Play(params ScreenTransitionConfig[] configs) {
		Display();
		
		// Passed configs take precedence over m_configs.
		m_currentConfig.Value = SelectConfig(configs != null && configs.Length > 0 ? configs : m_configs);
		m_transitionStartTime.Value = null;

		// Cold: progress advances only while subscribed. Each update sets the start time if it is
		// null, then progress = elapsed / Duration; with Duration 2 after 0.5 s, progress is 0.25.
		// A zero Duration gives 0/0 (NaN) on the first frame, which fails x < 1, so progress jumps
		// to 1.
		return TransitionStartTime
			.Where(x => x != null).Select(x => x.Value)
			.CombineLatest(
				Observable.EveryUpdate().Select(x => Time.unscaledTime).Do(x => {
					if (m_transitionStartTime.Value == null) {
						m_transitionStartTime.Value = x;
					}
				}),
				(start, cur) => cur - start
			)
			.CombineLatest(
				CurrentConfig.Where(x => x != null).Select(x => x.Duration),
				(elapsed, duration) => elapsed / duration
			)
			.TakeWhile(x => x < 1)
			.Do(x => m_progress.Value = x)
			.LastOrDefault()
			.Do(x => { m_progress.Value = 1; }) // be sure we have reached the end
			.DelayFrame(1)
			.Finally(() => {
				if (m_destroySelf.Value) { CleanUp(); }
			})
			.AsUnitObservable();
		;
	}
	
	/// <summary>
	/// Coroutine form of Play. Each frame it computes progress until progress reaches 1; the last
	/// value can go past 1. It always calls CleanUp at the end, whatever m_destroySelf holds.
	/// </summary>
	public IEnumerator PlayAsync(params ScreenTransitionConfig[] configs) {
		Display();
		
		yield return new WaitForEndOfFrame();
		
		m_currentConfig.Value = SelectConfig(configs != null && configs.Length > 0 ? configs : m_configs);
		m_transitionStartTime.Value = null;
		m_progress.Value = 0;
		
		yield return null;
		
		do {
			yield return null;
			if (m_transitionStartTime.Value == null) {
				m_transitionStartTime.Value = Time.unscaledTime;
			}
			m_progress.Value = ((Time.unscaledTime - m_transitionStartTime.Value) ?? 0) / m_currentConfig.Value.Duration;
		} while (m_progress.Value < 1);
		
		yield return new WaitForEndOfFrame();
		
		CleanUp();
	}
	
	/// <summary>
	/// The clone is forced enabled and active, and marked to destroy itself after playing.
	/// </summary>
	static ScreenTransition NewInstance(ScreenTransition toClone) {
		var st = GameObject.Instantiate(toClone);
		st.enabled = true;
		st.gameObject.SetActive(true);
		st.m_destroySelf.Value = true;
		return st;
	}
	
	/// <summary>
	/// With null, this loads and clones the default prefab. An inactive instance is cloned as a
	/// template, and an active instance is used as it is. A missing prefab yields an error
	/// observable with a NullReferenceException.
	/// </summary>
	public static IObservable<ScreenTransition> PrepareTransition(
		ScreenTransition gameObjectOrPrefab = null,
		ScreenTransitionCaptureMode? captureMode = null, Camera[] cameraList = null
	) {
		ScreenTransition st;
		if (gameObjectOrPrefab == null) {
			st = Resources.Load<ScreenTransition>(DEFAULT_PREFAB_PATH);
			if (st == null) {
				var e = new NullReferenceException(string.Format("Default {0} prefab could not be instantiated: {1}", typeof(ScreenTransition).Name, DEFAULT_PREFAB_PATH));
				return Observable.Throw<ScreenTransition>(e);
			}
			st = NewInstance(st);
		} else if (!gameObjectOrPrefab.gameObject.activeInHierarchy) {
			st = NewInstance(gameObjectOrPrefab);
		} else {
			st = gameObjectOrPrefab;
		}
		return st.Prepare(captureMode, cameraList);
	}

	public static IObservable<Unit> PlayTransition(
		ScreenTransition gameObjectOrPrefab,
		ScreenTransitionCaptureMode? captureMode = null, Camera[] cameraList = null,
		bool awaitLevelWasLoaded = false,
		params ScreenTransitionConfig[] configs
	) {
		return PrepareTransition(gameObjectOrPrefab, captureMode, cameraList)
			.SelectMany(x => awaitLevelWasLoaded ? x.PlayOnLevelWasLoaded(configs) : x.Play(configs))
		;
	}
	
	public static IObservable<ScreenTransition> PrepareDefaultTransition(
		ScreenTransitionCaptureMode? captureMode = null, Camera[] cameraList = null
	) {
		return PrepareTransition(null, captureMode, cameraList);
	}
	
	public static IObservable<Unit> PlayDefaultTransition(
		ScreenTransitionCaptureMode? captureMode = null, Camera[] cameraList = null,
		params ScreenTransitionConfig[] configs
	) {
		return PlayTransition(null, captureMode, cameraList: cameraList, awaitLevelWasLoaded: false, configs: configs);
	}

	public IObservable<Unit> PlayTransition(
		ScreenTransitionCaptureMode? captureMode = null, Camera[] cameraList = null,
		params ScreenTransitionConfig[] configs
	) {
		return PlayTransition(this, captureMode, cameraList: cameraList, awaitLevelWasLoaded: false, configs: configs);
	}

	/// <summary>
	/// Keeps this object through the scene change and marks it for destruction afterwards. Play
	/// starts on the first OnLevelWasLoaded, and Switch passes its completion through.
	/// </summary>
	public IObservable<Unit> PlayOnLevelWasLoaded(
		params ScreenTransitionConfig[] configs
	) {
		DontDestroyOnLoad(gameObject);
		m_destroySelf.Value = true;
		
		return this
			.OnLevelWasLoadedAsObservable()
			.Take(1)
			.Select(x =>
				Play(configs)
			)
			.Switch()
		;
	}
	
	/// <summary>
	/// The subscription is made before LoadLevel, so the capture and the level-loaded hook are in
	/// place before the scene changes.
	/// </summary>
	public void LoadLevelAndPlay(int levelIndex) {
		PrepareTransition(this)
			.SelectMany(x =>
				x.PlayOnLevelWasLoaded()
			)
			.Subscribe()
			.AddTo(this)
		;
		Application.LoadLevel(levelIndex);
	}
	
	public void LoadLevelAndPlay(string levelName) {
		PrepareTransition(this)
			.SelectMany(x =>
				x.PlayOnLevelWasLoaded()
			)
			.Subscribe()
			.AddTo(this)
		;
		Application.LoadLevel(levelName);
	}
	
	public void PrepareAndPlay() {
		PrepareAndPlay(false);
	}
	
	/// <summary>
	/// In FrameBuffer mode this switches to CamerasInclusive with an empty list, which
	/// ResolveCameras turns into all active cameras.
	/// </summary>
	public void PrepareAndPlayRenderTexture() {
		ScreenTransitionCaptureMode captureMode = m_captureMode;
		Camera[] cameraList = null;
		if (m_captureMode == ScreenTransitionCaptureMode.FrameBuffer) {
			captureMode = ScreenTransitionCaptureMode.CamerasInclusive;
			cameraList = new Camera[]{};
		}
		PlayTransition(this, captureMode, cameraList)
			.Subscribe()
			.AddTo(this)
		;
	}
	
	public void PrepareAndPlay(bool forceUseFrameBuffer) {
		// Passing null keeps m_captureMode; only the flag forces FrameBuffer.
		PlayTransition(this, forceUseFrameBuffer ? ScreenTransitionCaptureMode.FrameBuffer : (ScreenTransitionCaptureMode?)null, null)
			.Subscribe()
			.AddTo(this)
		;
	}
	
	/// <summary>
	/// Sorting by depth renders lower-depth cameras first, so later ones draw over them.
	/// </summary>
	static Camera[] GetActiveCameras() {
		return Camera.allCameras
			.Where(x => x.gameObject.activeInHierarchy && x.enabled)
			.OrderBy(x => x.depth)
			.ToArray()
		;
	}
	
	/// <summary>
	/// A null list, or an empty list outside CamerasExclusive mode, means all active cameras.
	/// CamerasExclusive returns the active cameras not in the list, so an empty list excludes none.
	/// Otherwise the list is used as given.
	/// </summary>
	static Camera[] ResolveCameras(ScreenTransitionCaptureMode captureMode, Camera[] cameraList) {
		if (cameraList == null || (captureMode != ScreenTransitionCaptureMode.CamerasExclusive && cameraList != null && cameraList.Length == 0))
			return GetActiveCameras();
		if (captureMode == ScreenTransitionCaptureMode.CamerasExclusive)
			return GetActiveCameras().Where(x => !cameraList.Contains(x)).ToArray();
		return cameraList;
	}
	
	static ScreenTransitionConfig SelectConfig(ScreenTransitionConfig[] configs) {
		ScreenTransitionConfig config = null;
		if (configs != null &&  configs.Length > 0) {
			// Random.Range with int arguments excludes the maximum, so the index runs from 0 to
			// Length-1.
			config = configs[UnityEngine.Random.Range(0, configs.Length)];
		}
		// An empty pool or a null entry falls back to a generated config.
		if (config == null) {
			config = ScreenTransitionConfig.RandomConfig();
		}
		return config;
	}
}
