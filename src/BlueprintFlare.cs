/*
 * The picker's Visible flag becomes a smoothed 0–1 tween, built lazily and shared by both
 * subscriptions. The tween slides the flare from the viewport's right edge to offscreen. When the
 * tween crosses zero, the picker's canvas, the flare and the child meshes are switched together.
 * Flare scale and brightness follow simplex noise each frame while visible, plus once on the first
 * frame.
 */
using System;
using MoreLinq;
using UniRx;
using UnityEngine;
using LinqTools;

public class BlueprintFlare : MonoBehaviour {
  private readonly Vector3 m_flareViewportPositionVisible = new Vector3(1, 0.5f);
  private readonly Vector3 m_flareViewportPositionOffscreen = new Vector3(1.33f, 0.5f);
  public Camera m_camera;
  public ProFlare m_flare;
  public BlueprintPicker m_blueprintPicker;

  public Camera Camera {
    get { return m_camera != null ? m_camera : Camera.main; }
  }
  public ProFlare Flare {
    get { return m_flare != null ? m_flare : null; }
  }

  private const float BLUEPRINT_FLARE_TWEEN_DURATION = 0.135f;
  private const float BLUEPRINT_PICKER_THRESHOLD = 0.03f;

  private IReadOnlyReactiveProperty<float> m_blueprintPickerTween;
  public IReadOnlyReactiveProperty<float> BlueprintPickerTween {
    get {
      // The smoothstep tween lasts 0.135 s, and InverseLerp(0.03, 0.97) clamps its ends: 0.02 maps
      // to 0 and 0.98 maps to 1, so the later x > 0 test turns off slightly before the tween
      // settles.
      return m_blueprintPickerTween ??
        (m_blueprintPickerTween =
        m_blueprintPicker.Visible
          .Select(x => x ? 1f : 0f)
          .Interpolate(BLUEPRINT_FLARE_TWEEN_DURATION, x => Mathf.SmoothStep(0, 1, x))
          .Select(x => Mathf.InverseLerp(BLUEPRINT_PICKER_THRESHOLD, 1 - BLUEPRINT_PICKER_THRESHOLD, x))
          .DistinctUntilChanged()
          .ToReadOnlyReactiveProperty());
    }
  }

  private void Start() {
    StartReactive();
  }

  protected virtual void StartReactive() {
    BlueprintPickerTween
      .Do(x => {
        // At x = 1 the flare sits at viewport (1, 0.5) and at x = 0 at (1.33, 0.5). The ray point
        // lies at the camera's distance from the world origin.
        transform.position = Camera.ViewportPointToRay(
          Vector3.Lerp(m_flareViewportPositionVisible, m_flareViewportPositionOffscreen, 1 - x))
          .GetPoint(Camera.transform.position.magnitude);
      }).Select(x => x > 0)
      .DistinctUntilChanged()
      .Do(x => {
        // Includes inactive canvases, so a hidden canvas can be found and re-enabled.
        m_blueprintPicker.transform.root.GetComponentsInChildren<Canvas>(true)
          .FirstOrDefault().enabled = x;
        Flare.enabled = x;
        GetComponentsInChildren<MeshRenderer>().ForEach(y => { y.enabled = x; });
      })
      .Subscribe()
      .AddTo(this);
    BlueprintPickerTween
      .Select(x => x > 0)
      .DistinctUntilChanged()
      .Select(x =>
        x ? Observable.EveryUpdate().AsUnitObservable() : Observable.Empty<Unit>())
      .Switch()
      .Merge(Observable.EveryUpdate().AsUnitObservable().Take(1))
      .Subscribe(x => UpdateFlare())
      .AddTo(this);
  }

  private SimplexNoiseGenerator m_noiseGen = new SimplexNoiseGenerator();
  private float m_flareNoiseRate = 2.5f;
  private float m_flaseScaleMin = 200;
  private float m_flareScaleMax = 250;
  private float m_flareBrightnessMin = 0.5f;
  private float m_flareBrightnessMax = 1.0f;

  private void UpdateFlare() {
    // Noise is offset by 0.5 to centre it in Lerp's clamped 0–1 range: noise 0 gives scale 225.
    m_flare.GlobalScale = Mathf.Lerp(m_flaseScaleMin, m_flareScaleMax,
      0.5f + m_noiseGen.coherentNoise(Time.time * m_flareNoiseRate, 100f, 100f, 3, 25, .5f, 2f, .9f));
    // Squaring biases toward dim: noise 0 gives t = 0.25 and alpha 0.625.
    m_flare.GlobalTintColor = new Color(m_flare.GlobalTintColor.r, m_flare.GlobalTintColor.g,
      m_flare.GlobalTintColor.b, Mathf.Lerp(m_flareBrightnessMin, m_flareBrightnessMax,
      Mathf.Pow(0.5f + m_noiseGen.coherentNoise(50, Time.time * m_flareNoiseRate, 100f, 3, 25, .5f, 2f, .9f), 2)));
  }
}
