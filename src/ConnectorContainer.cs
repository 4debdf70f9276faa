/*
 * A connector sprite component that turns reactive selection, fill and attachment state into a
 * texture and an alpha on its sprite material. Lazily built reactive properties multiply a fading
 * "selection allowed" factor, a per-step eased self alpha and alphas pushed from the parent
 * segment. Selection also flows down the transform hierarchy: each container follows its nearest
 * ancestor container and reports whether it or any ancestor is selected. Start clones the
 * material, wires the subscriptions in StartReactive and then snaps the alpha, after which
 * FixedUpdate eases it every physics step.
 */
using System;
using LinqTools;
using UniRx;
using UnityEngine;
using UniRx.Triggers;

[DisallowMultipleComponent]
public class ConnectorContainer : MonoBehaviour {
	public const float TARGET_FILTER_ALPHA = 0.11f;
	public const float FILTER_ALPHA = 0.185f;
	/// <summary>
	/// Alphas are rounded to steps of 1/50 before comparison, so 0.503 and 0.497 both become 0.5
	/// and cause no material write.
	/// </summary>
	private const float ALPHA_PRECISION = 50.0f;

	public ModelSegment parentSegment;
	public GameObject sprite;
	public ModelTypeSprite typeSprite;
	public SpriteSettings settings;

	public bool alphaFadeWhenDeselected = true;
	public bool alphaFadeWhenFilled = true;
	public bool selectable;

	public BoolReactiveProperty SelectionAllowed = new BoolReactiveProperty(true);
	private IReadOnlyReactiveProperty<float> _allowedSelectionAlpha;
	public IReadOnlyReactiveProperty<float> AllowedSelectionAlpha {
		get {
			if (_allowedSelectionAlpha == null) {
				// Built on first access. The 0/1 value is interpolated, then remapped with
				// InverseLerp over 0.05–0.95 and SmoothStep, so 0.03 maps to exactly 0, 0.97 to
				// exactly 1, and 0.5 stays 0.5.
				_allowedSelectionAlpha =
					SelectionAllowed.Select(x => x ? 1.0f : 0.0f)
						.DistinctUntilChanged()
						.Interpolate(0.75f, _ => _, 0.0f)
						.Select(x => Mathf.SmoothStep(0.0f, 1.0f, Mathf.InverseLerp(0.05f, 0.95f, x)))
						.DistinctUntilChanged()
						.ToReadOnlyReactiveProperty();
			}
			return _allowedSelectionAlpha;
		}
	}

	public BoolReactiveProperty Selected = new BoolReactiveProperty();
	public BoolReactiveProperty Filled = new BoolReactiveProperty();
	public BoolReactiveProperty Attached = new BoolReactiveProperty();

	public FloatReactiveProperty SelfAlpha = new FloatReactiveProperty(1);
	public FloatReactiveProperty InheritedSelectedAlpha = new FloatReactiveProperty(1);
	public FloatReactiveProperty InheritedDeselectedAlpha = new FloatReactiveProperty(1);

	private IReadOnlyReactiveProperty<float> _selectedAlpha;
	public IReadOnlyReactiveProperty<float> SelectedAlpha {
		get {
			if (_selectedAlpha == null) {
				// The result is allowed × self × inherited selected alpha. For example, 1 × 0.5 ×
				// 0.8 gives 0.4. It reads 1 until the combined sources produce a value.
				_selectedAlpha =
					AllowedSelectionAlpha
						.CombineLatest(
							SelfAlpha
								.CombineLatest(InheritedSelectedAlpha, (self, inherited) => self * inherited),
							(allowed, alpha) => allowed * alpha
						)
						.ToReadOnlyReactiveProperty(1);
			}
			return _selectedAlpha;
		}
	}

	private IReadOnlyReactiveProperty<float> _deselectedAlpha;
	public IReadOnlyReactiveProperty<float> DeselectedAlpha {
		get {
			if (_deselectedAlpha == null) {
				// The same product as SelectedAlpha, but it uses the inherited deselected alpha
				// instead.
				_deselectedAlpha =
					AllowedSelectionAlpha
						.CombineLatest(
							SelfAlpha
								.CombineLatest(
									InheritedDeselectedAlpha,
									(self, inherited) => self * inherited
								),
							(allowed, alpha) => allowed * alpha
						)
						.ToReadOnlyReactiveProperty(1);
			}
			return _deselectedAlpha;
		}
	}

	private IReadOnlyReactiveProperty<ConnectorContainer> _parent;
	public IReadOnlyReactiveProperty<ConnectorContainer> Parent {
		get {
			if (_parent == null) {
				// Emits once at subscription and again on each transform parent change. The value
				// is the first ancestor that has a ConnectorContainer, or null if none has one.
				_parent =
					Observable
						.Merge(
							Observable.Return(Unit.Default),
							this.OnTransformParentChangedAsObservable()
						)
						.Select(x =>
							TransformAncestry
								.GetAncestors(transform)
								.Select(y => y.GetComponent<ConnectorContainer>())
								.FirstOrDefault(y => y != null)
						)
						.DistinctUntilChanged()
						.ToReadOnlyReactiveProperty();
			}
			return _parent;
		}
	}

	private IReadOnlyReactiveProperty<bool> _parentSelected;
	private IDisposable _parentSelectedSubscription;
	public IReadOnlyReactiveProperty<bool> ParentSelected {
		get {
			if (_parentSelected == null) {
				// Values reach this property through the subject. When the parent changes, the old
				// subscription is disposed first so a former parent stops pushing values. With no
				// parent, the value becomes false.
				_parentSelected = _parentSelectedSubject.DistinctUntilChanged().ToReadOnlyReactiveProperty();
				Parent.Subscribe(
					x => {
						if (_parentSelectedSubscription != null) {
							_parentSelectedSubscription.Dispose();
							_parentSelectedSubscription = null;
						}
						if (x != null) {
							_parentSelectedSubscription =
								x.SelectedInAncestry
									.Subscribe(y => _parentSelectedSubject.OnNext(y));
						} else {
							_parentSelectedSubject.OnNext(false);
						}
					}
				).AddTo(this);
			}
			return _parentSelected;
		}
	}

	private IReadOnlyReactiveProperty<bool> _selectedInAncestry;
	public IReadOnlyReactiveProperty<bool> SelectedInAncestry {
		get {
			if (_selectedInAncestry == null) {
				// True when this container or any container up the ancestry is selected, because
				// each parent contributes its own SelectedInAncestry.
				_selectedInAncestry =
					Selected
						.CombineLatest(ParentSelected, (s1, s2) => s1 || s2)
						.DistinctUntilChanged()
						.ToReadOnlyReactiveProperty();
			}
			return _selectedInAncestry;
		}
	}

	private readonly Subject<bool> _parentSelectedSubject = new Subject<bool>();

	private int? _colorVisibleId;
	private int ColorVisibleId {
		get {
			if (_colorVisibleId == null) {
				// The shader property id is looked up once and cached.
				_colorVisibleId = Shader.PropertyToID("_Color");
			}
			return (int)_colorVisibleId;
		}
	}

	public float baseAlphaVisible = 1.0f;
	private float targetAlpha = 1.0f;

	// Use this for initialization
	void Start() {
		if (sprite != null) {
			var renderer = sprite.GetComponent<MeshRenderer>();
			// Assigning a copy means the later writes through sharedMaterial change only this
			// sprite's material.
			renderer.material = new Material(renderer.sharedMaterial);
			baseAlphaVisible = renderer.sharedMaterial.GetColor(ColorVisibleId).a;
		}
		StartReactive();
		Interpolate(true);
	}

	protected virtual void StartReactive() {
		if (sprite != null) {
			var renderer = sprite.GetComponent<MeshRenderer>();
			// A filled connector uses the configure textures from settings, and an unfilled one
			// uses the type sprite's textures. Being selected picks the active texture and
			// SelectedAlpha; otherwise the default texture and DeselectedAlpha are used.
			Observable
				.CombineLatest(Selected.DistinctUntilChanged(), Filled.DistinctUntilChanged())
				.CombineLatest(
					Observable.CombineLatest(
						SelectedAlpha.Select(y => Mathf.Round(y * ALPHA_PRECISION) / ALPHA_PRECISION).DistinctUntilChanged(),
						DeselectedAlpha.Select(y => Mathf.Round(y * ALPHA_PRECISION) / ALPHA_PRECISION).DistinctUntilChanged()
					),
					(texStates, alphaStates) => {
						Texture Tex = null;
						bool selected = texStates[0];
						bool filled = texStates[1];
						if (filled) {
							Tex = selected ? settings.configureTextureActive : settings.configureTextureDefault;
						} else {
							Tex = selected ? typeSprite.textureActive : typeSprite.textureDefault;
						}
						var alpha = selected ? alphaStates[0] : alphaStates[1];
						return new { texture = Tex, alpha = alpha };
					}
				)
				.DistinctUntilChanged()
				.Select(x => {
					var material = renderer.sharedMaterial;
					var newColor = material.GetColor(ColorVisibleId);
					// The final alpha scales the material's original alpha, so a base of 0.8 with
					// x.alpha 0.5 gives 0.4.
					newColor.a = baseAlphaVisible * x.alpha;
					material.SetColor(ColorVisibleId, newColor);
					return Tuple.Create(material, x.texture);
				})
				.DistinctUntilChanged(x => x.Item2)
				.Do(x => x.Item1.mainTexture = x.Item2)
				.Subscribe().AddTo(this);
			// Selecting this connector clears Selected on every other ConnectorContainer returned
			// by the segment.
			Selected
				.Where(x => x)
				.SelectMany(x => parentSegment.GetAllConnectors(true))
				.Select(x => x.GetComponent<ConnectorContainer>())
				.Where(x => x != this && x != null)
				.Subscribe(x => x.Selected.Value = false)
				.AddTo(this);
		}

		// Skip(1) drops the value delivered at subscription, so the segment is told only about
		// real changes.
		Selected
			.Skip(1)
			.Where(x => parentSegment != null)
			.Subscribe(x => {
				if (x) {
					parentSegment.NotifySelected(parentSegment, transform);
				} else {
					parentSegment.NotifyDeselected(parentSegment, transform);
				}
			}).AddTo(this);

		if (parentSegment != null) {
			parentSegment.ConnectorSpriteSelectedAlpha
				.Subscribe(x => InheritedSelectedAlpha.Value = x)
				.AddTo(this);
			parentSegment.ConnectorSpriteDeselectedAlpha
				.Subscribe(x => InheritedDeselectedAlpha.Value = x)
				.AddTo(this);
			Attached
				.Skip(1)
				.DistinctUntilChanged()
				.Subscribe(x => {
					if (x) {
						parentSegment.NotifyAttached(this);
					} else {
						parentSegment.NotifyDetached(this);
					}
				}
			).AddTo(this);
		}

		// Unfilling a connector always detaches it, which in turn triggers NotifyDetached when a
		// segment is present.
		Filled
			.Where(x => !x)
			.Subscribe(x => Attached.Value = false)
			.AddTo(this);
	}

	void FixedUpdate() {
		Interpolate();
	}

	public void Interpolate(bool snap = false) {
		// Snapping uses a filter factor of 1, so both alphas jump straight to their targets.
		Interpolate(snap ? 1.0f : (float?)null);
	}

	public void Interpolate(float? overrideFilterAlpha) {
		if (alphaFadeWhenDeselected) {
			// The target is 1 only if the connector is selectable and unfilled, the builder is
			// active or there is no transition, and either this connector is selected or the root
			// has no selected connector.
			var value = selectable
				&& !Filled.Value
				&& (parentSegment.Root.coreSelectionTransition == null || parentSegment.Root.coreSelectionTransition.BuilderActive.Value)
				&& (Selected.Value && (!Filled.Value || !alphaFadeWhenFilled) || parentSegment.Root.SelectedConnector.Value == null)
					? 1.0f : 0.0f;
			// A two-stage low-pass filter. Going from 0 toward 1, one step gives targetAlpha 0.11
			// and SelfAlpha 0.11 × 0.185 ≈ 0.020.
			targetAlpha = Mathf.Lerp(targetAlpha, value, overrideFilterAlpha != null ? (float)overrideFilterAlpha : TARGET_FILTER_ALPHA);
			SelfAlpha.Value = Mathf.Lerp(SelfAlpha.Value, targetAlpha, overrideFilterAlpha != null ? (float)overrideFilterAlpha : FILTER_ALPHA);
		}
	}

	void OnDestroy() {
		// Disposes the subscription to the current parent's ancestry and completes the subject, so
		// no values arrive after destruction.
		if (_parentSelectedSubscription != null) {
			_parentSelectedSubscription.Dispose();
			_parentSelectedSubscription = null;
		}
		_parentSelectedSubject.OnCompleted();
	}
}
