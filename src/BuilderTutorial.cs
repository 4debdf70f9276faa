/*
 * Runs a first-time guided build tutorial. It marks unattached connectors of a requested segment
 * type as selectable, turns the globe toward a chosen connector and places an arrow on it. The
 * connector list is rebuilt whenever the segment loads, connects, disconnects or changes
 * containers. A target is picked from that list by depth under the segment root and then by camera
 * distance. Stages run one after another through requirement progress streams. After the build
 * stages it waits for paint mode to be entered and left, then stores a PlayerPrefs key so that
 * Start skips the tutorial next time.
 */
using LinqTools;
using MoreLinq;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(BuilderTutorialUIHandler))]
public class BuilderTutorial : MonoBehaviour {
	/// <summary>
	/// Only the presence of this key is checked; the stored value is never read.
	/// </summary>
	private const string KEY_DISPLAYED_BUILDER_TUTORIAL = "KEY_DISPLAYED_BUILDER_TUTORIAL";
	public Camera m_camera;
	public ModelSegment m_segment;
	/// <summary>
	/// Null or None means no type is requested, which leaves the target container null.
	/// ShowTutorial sets it and clears it again when a stage's progress completes.
	/// </summary>
	public ReactiveProperty<ModelSegmentType?> m_targetType = new ReactiveProperty<ModelSegmentType?>();

	public PaintingModeController m_painting;



	public TouchGlobeRotation m_touchRotation;

	public Camera Camera { get { return m_camera ?? Camera.main; } }
	private BuilderTutorialUIHandler m_UIHandler;

	public GameObject m_ArrowBillboard;
	private GameObject CurrentArrowBillboard;

	/// <summary>
	/// When true, only the target container is made selectable; when false, every container of the
	/// requested type is.
	/// </summary>
	private BoolReactiveProperty ShowOnlyNearestConnector = new BoolReactiveProperty(true);
	/// <summary>
	/// False makes every container unselectable. The staged ShowTutorial toggles it between stages
	/// and restores its earlier value at the end.
	/// </summary>
	public readonly BoolReactiveProperty SelectionAllowed = new BoolReactiveProperty(true);

	public Button m_debugButtonForType;

	public IReadOnlyReactiveProperty<bool> _tutorialCompleteRO;
	private readonly BoolReactiveProperty _tutorialComplete = new BoolReactiveProperty(false);

	/// <summary>
	/// Becomes true either in Start, when the key already exists, or once painting finishes in
	/// StartTutorial.
	/// </summary>
	public IReadOnlyReactiveProperty<bool> TutorialComplete {
		get {
			if (_tutorialCompleteRO == null) {
				_tutorialCompleteRO = _tutorialComplete.ToReadOnlyReactiveProperty<bool>();
			}
			return _tutorialCompleteRO;
		}
	}

	IReadOnlyReactiveProperty<IEnumerable<ConnectorContainer>> _allContainers;

	public IReadOnlyReactiveProperty<IEnumerable<ConnectorContainer>> AllContainers {
		get {
			if (_allContainers == null) {
				// The leading Return gives the property a value at once. ToArray snapshots each
				// list so later enumeration does not call GetAllConnectors again.
				_allContainers =
					Observable.Merge(
						Observable.Return(Unit.Default),
						m_segment.OnModelLoaded.AsUnitObservable(),
						m_segment.OnSegmentConnected.AsUnitObservable(),
						m_segment.OnSegmentDisconnected.AsUnitObservable(),
						m_segment.OnContainerAttached.AsUnitObservable(),
						m_segment.OnContainerDetached.AsUnitObservable())
					  .Select(x => m_segment
							  .GetAllConnectors(true)
							  .Select(y => ModelSegment.GetContainer(y))
							  .Where(y => y != null)
							  .ToArray()
							  .AsEnumerable())
							  .ToReadOnlyReactiveProperty();
			}
			return _allContainers;
		}
	}

	IReadOnlyReactiveProperty<ConnectorContainer> _targetContainer;

	public IReadOnlyReactiveProperty<ConnectorContainer> TargetContainer {
		get {

			if (_targetContainer == null) {
				_targetContainer =
						AllContainers
					.CombineLatest(
							m_targetType,
							(l, r) => {
								// With no requested type the list is empty, so the aggregate below
								// yields a null target.
								if (r == null || r.Value == ModelSegmentType.None) {
									return Enumerable.Empty<ConnectorContainer>();
								}
								// Candidates must match the requested type and must not already be
								// attached.
								return l
									.Where(y => ModelSegment.GetConnectorType(y.transform) == r.Value)
									.Where(y => !ModelSegment.IsAttached(y.transform))
									.ToArray();
							})
					.CombineLatest(
						Observable
							.EveryUpdate()
							.Select(x => Camera.transform.position)
							.Sample(TimeSpan.FromSeconds(0.5)),
						(containers, cameraPos) => containers
							.Aggregate(
								Tuple.Create<ConnectorContainer, float, int>(null, float.MaxValue, int.MinValue),
								(acc, it) => {
									// Squared distance keeps the same ordering as real distance
									// without a square root.
									var dist = (cameraPos - it.transform.position).sqrMagnitude;

									// Prefer connectors that belong to the segment
									// this way we don't update the target constantly when building
									var val = it.transform
											   .GetAncestors()
											   .Count(x => x.GetAncestors().Contains(m_segment.Root.transform));
								
									// A higher count always wins, and distance only breaks ties.
									// The int.MinValue seed makes the first container replace the
									// seed; an empty list leaves a null target.
									if (val > acc.Item3 || (val == acc.Item3 && dist < acc.Item2)) {
										return Tuple.Create(it, dist, val);
									}
									return acc;
								})
                    )
							.Select(x => x.Item1)
							.DistinctUntilChanged()
							.Throttle(TimeSpan.FromSeconds(0.25))
					.ToReadOnlyReactiveProperty();
			}
			// Camera position is sampled every 0.5 s, and the Throttle publishes a new target only
			// after it has stayed unchanged for 0.25 s.
			return _targetContainer;
		}
	}

	void Start() {
		m_UIHandler = GetComponent<BuilderTutorialUIHandler>();
		// Subscriptions are created before StartTutorial sets the target type, so the first stage
		// is already observed.
		StartReactive();
		Debug.Log("Has seen builder tutorial: " + PlayerPrefs.HasKey(KEY_DISPLAYED_BUILDER_TUTORIAL));
		if (!PlayerPrefs.HasKey(KEY_DISPLAYED_BUILDER_TUTORIAL)) {
			StartTutorial();
		} else {
			_tutorialComplete.Value = true;
		}

	}

	/// <summary>
	/// Recomputes each container's selectable flag from the container list, requested type,
	/// nearest-only switch, selection switch and current target.
	/// </summary>
	protected virtual void StartReactive() {
		SetupDebugUI();

		AllContainers
			.CombineLatest(
				m_targetType,
				(l, r) => Tuple.Create(l, r))
			.CombineLatest(
				ShowOnlyNearestConnector,
				(l, r) => Tuple.Create(l, r))
			.CombineLatest(
				SelectionAllowed,
				(l, sel) => new {
					containers = l.Item1.Item1,
					type = l.Item1.Item2,
					selectionAllowed = sel,
					onlyNearest = l.Item2
				}
			)
			.DistinctUntilChanged()
			.CombineLatest(
				TargetContainer,
				(state, target) => {
					// Rules in priority order: selection off disables all containers. Nearest-only
					// off enables those of the requested type. A null target enables all of them.
					// Otherwise only the target is enabled.
					if (!state.selectionAllowed) {
						return state.containers.Select(x => Tuple.Create(x, false)).ToObservable();
					}
					if (!state.onlyNearest) {
						return state.containers.Select(
							x => Tuple.Create(x, state.type == ModelSegment.GetConnectorType(x.transform))).ToObservable();

					}
					if (target == null) {
						return state.containers.Select(x => Tuple.Create(x, true)).ToObservable();
					}

					return state.containers.Select(x => Tuple.Create(x, target == x)).ToObservable();
				})
			.Switch()
			.Where(x => enabled)
			.Subscribe(x => {
				// Switch drops the previous emission sequence on each new state, and flags are not
				// written while the component is disabled.
				x.Item1.selectable = x.Item2;
			})
			.AddTo(this);

		TargetContainer
			.Subscribe(x => {
				// A null target leaves any existing arrow in place. A new arrow sits at the
				// connector's origin and moves with it as a child.
				if (x != null) {
					if(CurrentArrowBillboard != null) {
						Destroy(CurrentArrowBillboard);
					}
					CurrentArrowBillboard = Instantiate(m_ArrowBillboard);
					CurrentArrowBillboard.transform.parent = x.transform;
					CurrentArrowBillboard.transform.localPosition = Vector3.zero;
				}
			})
			.AddTo(this);
	}

	/// <summary>
	/// Clones the hidden template button once per enum value and stacks the clones downward;
	/// clicking one starts a single-stage tutorial for that type.
	/// </summary>
	void SetupDebugUI() {
		if (m_debugButtonForType != null) {
			var buttonTransform = m_debugButtonForType.transform as RectTransform;
			// For example, a height of 30 and an anchored y of -10 give an offset of 40, so the
			// clone at index 2 sits at y = -90.
			float offset = buttonTransform.rect.height - buttonTransform.anchoredPosition.y;
			m_debugButtonForType.gameObject.SetActive(false);

			Enum.GetValues(typeof(ModelSegmentType))
				.Cast<ModelSegmentType>()
				.Index()
				.Select(x => {
					var btn = Instantiate(m_debugButtonForType.gameObject).GetComponent<Button>();
					btn.transform.SetParent(m_debugButtonForType.transform.parent, false);
					btn.gameObject.SetActive(true);
					btn.transform.localPosition = m_debugButtonForType.transform.localPosition;
					btn.GetComponentInChildren<Text>().text = (x.Item2 == ModelSegmentType.None) ? "NONE": x.Item2.ToString();
					(btn.transform as RectTransform).anchoredPosition = new Vector2(buttonTransform.anchoredPosition.x, buttonTransform.anchoredPosition.y- x.Item1*offset);
					return Tuple.Create(btn, x.Item2);
				})
				.ToObservable()
				.SelectMany(x => x.Item1.OnClickAsObservable().Select(y => x.Item2))
				.Subscribe(x => {
					ShowTutorial(x);
				})
				.AddTo(this);
		}
	}

	public IObservable<BuilderTutorialProgress> ShowTutorial(ModelSegmentType type) {
		// A single instance of the given type.
		return ShowTutorial(new BuilderTutorialRequirement(type, 1));
	}

	public IObservable<BuilderTutorialProgress> ShowTutorial(BuilderTutorialRequirement requirement) {

		m_targetType.Value = requirement.segmentType;

		// Publish and RefCount share one subscription to the requirement's progress among the
		// rotation, the completion handler and the caller.
		var progress = requirement
							.OnProgress(m_segment)
						.Publish()
						.RefCount();

		// Turns the globe toward the current target 1 s after the stage starts and again 1 s after
		// each incomplete progress event.
		Observable
			.Return(Unit.Default)
			.Concat(progress
				.Where(x => !x.Complete)
				.AsUnitObservable())
			.Delay(TimeSpan.FromSeconds(1))
			.Subscribe(x => {
				if (TargetContainer.Value != null) {
					Debug.Log("Rotate to: " + TargetContainer.Value + " @ " + TargetContainer.Value.GetInstanceID());
					RotateFacing(TargetContainer.Value.transform, 0.75f);
				}
			})
			.AddTo(this);

		// Fires when the progress stream ends and clears the requested type, which empties the
		// target.
		progress
			.Where(x => x.Complete)
			.LastOrDefault()
			.Subscribe(_ => {
				m_targetType.Value = null;
			})
			.AddTo(this);
		return progress;
	}

	/// <summary>
	/// Runs the requirements in order with Concat, and Defer delays each ShowTutorial until the
	/// previous stage has finished. Each progress event disables selection; once delayBetweenStages
	/// has passed it re-enables selection after another 0.25 s.
	/// </summary>
	public IObservable<BuilderTutorialProgress> ShowTutorial(TimeSpan delayBetweenStages, params BuilderTutorialRequirement[] requirements) {
		var wasAllowed = SelectionAllowed.Value;
		SelectionAllowed.Value = true;
		var progress = requirements.Index().Aggregate(
			Observable.Empty<BuilderTutorialProgress>(),
			(acc, it) => acc.Concat(
						Observable
							.Defer(() => ShowTutorial(it.Item2)
										.Do(x => SelectionAllowed.Value = false)
										.SelectMany(x => Observable
											.Return(x)
											.Concat(Observable
														.Empty<BuilderTutorialProgress>()
														.Delay(delayBetweenStages)
														.Finally(() => {
															Observable
																.Return(Unit.Default)
																.Delay(TimeSpan.FromSeconds(0.25))
																.Subscribe(y => SelectionAllowed.Value = true)
																.AddTo(this);
														})))
										.Publish()
										.RefCount())))
		.Publish()
		.RefCount();

		// Restores the caller's SelectionAllowed value after the last stage ends.
		progress
			.LastOrDefault()
			.Subscribe(x => SelectionAllowed.Value = wasAllowed)
			.AddTo(this);

		return progress;
	}

	public IObservable<BuilderTutorialProgress> ShowDefaultTutorial(float delayBetweenStages = 0) {
		// Three stages: the left wing, the right wing, then two engines.
		return ShowTutorial(
			TimeSpan.FromSeconds(delayBetweenStages),
			new BuilderTutorialRequirement(ModelSegmentType.L_Wing, 1),
			new BuilderTutorialRequirement(ModelSegmentType.R_Wing, 1),
		    new BuilderTutorialRequirement(ModelSegmentType.Engine, 2));
	}

	public void RotateFacing(Transform transform, float duration = 0.75f) {
		// v1 points from the globe centre to the connector and v2 outward from the connector's
		// parent. The view direction is v1 turned 75% of the way toward v2, whatever the duration.
		var v1 = (transform.position - m_touchRotation.transform.position).normalized;
		var v2 = (transform.position - transform.parent.position).normalized;

		var proj = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(v1, v2), 0.75f) * v1;

		RotateFacing(proj, duration);
	}

	public void RotateFacing(Vector3 target, float duration = 1) {
		var src = m_touchRotation.transform.rotation;
		// Only the yaw part of the rotation that brings the target onto the camera direction is
		// applied.
		var rot = Quaternion.FromToRotation(target, (Camera.transform.position - m_touchRotation.transform.position).normalized);
		var dst = src * Quaternion.Euler(0, rot.eulerAngles.y, 0);
		float start = Time.time;
		// The weight 0.5 + 0.5·cos(π·√t) falls from 1 at t = 0 to 0 at t = 1; at t = 0.25, √t =
		// 0.5, so the weight is 0.5. Frame-to-frame differences are multiplied into the current
		// rotation rather than assigned.
		Observable
			.EveryUpdate()
			.TakeUntil(Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(duration)))
			.Select(x => Mathf.Clamp01(Time.time - start) / duration)
			.Select(x => Mathf.Sqrt(x))
			.Select(x => 0.5f + 0.5f * Mathf.Cos(x * Mathf.PI))
			.Select(x => Quaternion.Slerp(src, dst, x))
			.Buffer(2, 1)
            .Where(x => x.Count >= 2)
			.Select(x => x[0] * Quaternion.Inverse(x[1]))
			.Subscribe(x => m_touchRotation.transform.rotation *= x)
			.AddTo(this);
	}

	void StartTutorial() {
		Debug.Log("Start tutorial");
		
		m_UIHandler.TutorialStarted();
		// Chains the default build stages, the completion UI and the painting wait into one
		// subscription.
		Observable
			.Return(Unit.Default)
			.SelectMany(
				x => ShowDefaultTutorial()
							.Do(y => {
								Debug.Log("Completed tutorial stage: " + y);
								m_UIHandler.TutorialStageChange(y);

								// Each stage event removes the current arrow until the next target
								// sets a new one.
								if (CurrentArrowBillboard != null) {
									Destroy(CurrentArrowBillboard);
								}
							}).LastOrDefault())
			.Do(y => {
				Debug.Log("Building tutorial completed! Wait for painting");
				m_UIHandler.TutorialCompleted();
			})
			.SelectMany(y => {
				// Including the current value lets paint mode count as entered if it is already
				// on; the step then waits for it to turn off.
				return Observable.Concat(
					Observable.Merge(Observable.Return(m_painting.PaintMode.Value), m_painting.PaintMode).Where(z => z == true).Take(1),
					m_painting.PaintMode.Where(z => z == false).Take(1))
				.LastOrDefault();
			})
			.Do(y => {
				Debug.Log("Painting tutorial completed!");
				_tutorialComplete.Value = true;
				// The key is written only here, so quitting before painting ends restarts the
				// tutorial on the next Start.
				PlayerPrefs.SetInt(KEY_DISPLAYED_BUILDER_TUTORIAL, 1);
			})
			.Subscribe()
			.AddTo(this);
	}

}
