/*
 * Runs the builder's paint mode: Painting mirrors whether the colour picker is choosing a scheme
 * or a single colour, and the picker is shown or hidden as its tween opens or closes. Taps on the
 * background step out of colour picking back to schemes, or leave painting altogether. When the
 * model root loads, the picker is prepared with the active and default palettes, and each scheme
 * change is applied to the model with a transition and sounds. Blueprint visibility and
 * TogglePaintingMode both feed the same flags, so the subscriptions set up in StartReactive react
 * to them in turn.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Assets.Scripts.GameSteps;

public class PaintingModeController : MonoBehaviour {
	private const float COLOR_TRANSITION_DURATION = 0.75f;

	public ModelSegment m_modelRoot;
	public Button m_backgroundPressButton;
	public PaintingColorPicker m_colorPicker;
	public BlueprintPicker m_blueprintPicker;
	public GameObject m_paintButton;
	public GameObject m_buildingButton;

	public readonly BoolReactiveProperty Painting = new BoolReactiveProperty();

	private IReadOnlyReactiveProperty<bool> _paintMode = null;
	public IReadOnlyReactiveProperty<bool> PaintMode {
		get {
			if (_paintMode == null) {
				_paintMode = m_colorPicker.PickScheme.CombineLatest<bool, bool, bool>(m_colorPicker.PickColor, (scheme, color) => scheme || color)
					.ToReadOnlyReactiveProperty();
			}
			return _paintMode;
		}
	}

	private IReadOnlyReactiveProperty<bool> _shouldBeActive = null;
	public IReadOnlyReactiveProperty<bool> ShouldBeActive {
		get {
			if (_shouldBeActive == null) {
				// Turning on passes at once when the tween reaches 0.01; turning off passes only
				// after it stays below that for 0.5 seconds. Replica missions always give false.
				_shouldBeActive = 
					Observable.Merge(
						(
							m_colorPicker.PickerTween
								.Select(x => x >= 0.01f)
								.DistinctUntilChanged()
								.Where(x => x)
								.Merge(
									m_colorPicker.PickerTween
										.Select(x => x >= 0.01f)
										.DistinctUntilChanged()
										.Throttle(System.TimeSpan.FromSeconds(0.5))
										.Where(x => !x)
								)
						)
					)
					.Select(x => x && !GameStateManager.instance.IsReplicaMission)
					.ToReadOnlyReactiveProperty();
			}
			return _shouldBeActive;
		}
	}

	private void Start() {
		StartReactive();
	}

	protected virtual void StartReactive() {
		m_colorPicker.PickColor
			.CombineLatest<bool, bool, bool>(m_colorPicker.PickScheme, (color, scheme) => color || scheme)
			.DistinctUntilChanged()
			.Subscribe(x => Painting.Value = x)
			.AddTo(this);

		Painting
			.Subscribe(value => {
				// Entering painting with only colour picking on leaves state alone; otherwise
				// scheme picking is forced on. Example: toggling from both flags false sets
				// PickScheme, which makes PaintMode true.
				if (value && (!m_colorPicker.PickColor.Value || m_colorPicker.PickScheme.Value)) {
					m_colorPicker.PickScheme.Value = true;
					m_buildingButton.SetActive(true);
					m_paintButton.SetActive(false);
				} else if (!value) {
					// Clearing both flags also drives Painting false again through the
					// CombineLatest above; DistinctUntilChanged stops that from repeating.
					m_colorPicker.PickColor.Value = m_colorPicker.PickScheme.Value = false;
					m_buildingButton.SetActive(false);
					m_paintButton.SetActive(true);
				}

			})
			.AddTo(this);

		m_backgroundPressButton.OnPointerDownAsObservable().Select(x => Tuple.Create(true, x.position))
			.Merge(
				m_backgroundPressButton.OnPointerUpAsObservable().Select(x => Tuple.Create(false, x.position))
			)
			.Buffer(2, 1)
			.Where(x => x[0].Item1 && Vector2.Distance(x[0].Item2, x[1].Item2) < 20)
			.Where(x => Painting.Value)
			.Subscribe(x => {
				if (m_colorPicker.PickColor.Value) {
					m_colorPicker.PickScheme.Value = true;
				} else {
					Painting.Value = false;
				}
			})
			.AddTo(this);

		PaintMode
			.Where(x => x)
			.DelayFrame(15, FrameCountType.EndOfFrame)
			.Subscribe(x => m_colorPicker.m_schemeList.Snap(m_colorPicker.CurrentSchemeIndex.Value, true))
			.AddTo(this);

		ShouldBeActive
			.Subscribe(x => m_colorPicker.gameObject.SetActive(x))
			.AddTo(this);

		m_modelRoot.OnModelLoaded
			.Where(x => x.Item1 == m_modelRoot)
			.Where(x => !GameStateManager.instance.IsReplicaMission)
			.DelayFrame(5, FrameCountType.EndOfFrame)
			.Select(x => Tuple.Create(m_modelRoot.ActivePalette, m_modelRoot.DefaultPalette))
			.Where(x => x != null && x.Item1 != null && x.Item2 != null)
			.Do(x => {
				// The picker is made active for PrepareSchemes; five frames later its visibility
				// is set back from ShouldBeActive.
				m_colorPicker.gameObject.SetActive(true);
				m_colorPicker.PrepareSchemes(x.Item1, x.Item2);
			})
			.DelayFrame(5, FrameCountType.EndOfFrame)
			.Subscribe(x =>	m_colorPicker.gameObject.SetActive(ShouldBeActive.Value))
			.AddTo(this);

		m_colorPicker.OnCurrentSchemeColorsChanged
			.Do(x => Debug.Log("New scheme: " + string.Join(", ", x.Select(y => y.ToString()).ToArray())))
			.Subscribe(x => {
				m_modelRoot.ActiveColorScheme.UpdatePalette(x, true, COLOR_TRANSITION_DURATION);
				SoundManager.instance.playSound(SoundEvent.BUILDER_CHANGE_COLOR);
				SoundManager.instance.playSound(SoundEvent.BUILDER_PAINT_SHIP);
			})
			.AddTo(this);

		Painting
			.Where(x => !x && Time.timeSinceLevelLoad > 0)
			.Subscribe(x => {
				SoundManager.instance.playSound(SoundEvent.BUILDER_SHOW_CONNECTORS);
				SoundManager.instance.playSound(SoundEvent.PAINTMODE_HIDE_SCHEMES);
			})
			.AddTo(this);

		m_blueprintPicker.Visible
			.Where(x => x)
			.Subscribe(x => m_colorPicker.PickScheme.Value = m_colorPicker.PickColor.Value = false)
			.AddTo(this);
	}

	public void TogglePaintingMode() {
		Painting.Value = !Painting.Value;
		// Setting Painting runs its subscribers first, so PaintMode already reflects the new
		// state; the sound and analytics event fire only when entering paint mode.
		if (PaintMode.Value) {
			SoundManager.instance.playSound(SoundEvent.PAINTMODE_SHOW_SCHEMES);
			AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILDER_COLOR_MENU, null, true, true);
		}
	}
}
