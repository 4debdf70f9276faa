/*
 * Drives a snapping blueprint list for a modular model builder. When an unattached connector on
 * the root segment is selected, it loads the prefab names allowed for that connector's type,
 * chooses one, and previews the scrolled-to prefab on the connector. StartReactive joins
 * root-segment events, the scroll list's target index and the private selected connector and
 * prefab properties into reactive streams. Lazily cached read-only properties expose the derived
 * state. It also remembers the last prefab chosen per type name, marks new parts as seen, keeps
 * the count of list items equal to the prefab count, fades a delayed hint arrow over the connector
 * and shapes scroll sounds from the list's velocity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LinqTools;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using MoreLinq;

public class BlueprintPicker : MonoBehaviour
{
    public const bool SHOW_LOCKED_BLUEPRINTS = true;

    /// <summary>
    /// Source of connector selection, attach, detach and unload events, and target of prefab
    /// changes.
    /// </summary>
    public ModelSegment m_rootSegment;
    public SnapScrollList m_list;
    /// <summary>
    /// Instantiated only when no inactive child of the item container is left to reuse.
    /// </summary>
    public GameObject m_itemPrefab;
    /// <summary>
    /// Supplies the model root, the touch handler and the drag force used by the hint and
    /// finger-force logic.
    /// </summary>
    public ConnectorSelection m_selection;
    public Camera m_camera;

    /// <summary>
    /// Fixed for the component's life and passed to every isPartNew check, so newness is judged
    /// against this picker's creation.
    /// </summary>
    readonly DateTime creationTime = DateTime.UtcNow;
    
    IReadOnlyReactiveProperty<bool> _visible;
    
    /// <summary>
    /// Writable backing values, set only inside this class and exposed read-only through
    /// SelectedConnector and SelectedPrefab.
    /// </summary>
    readonly ReactiveProperty<Transform> _selectedConnector = new ReactiveProperty<Transform>();
    readonly ReactiveProperty<string> _selectedPrefab = new ReactiveProperty<string>();

    IReadOnlyReactiveProperty<Transform> _selectedDetachedConnector;
    public IReadOnlyReactiveProperty<Transform> _selectedConnectorRO;
    public IReadOnlyReactiveProperty<string> _selectedPrefabRO;

    IReadOnlyReactiveProperty<ReadOnlyCollection<string>> m_prefabsReadOnly;
    IReadOnlyReactiveProperty<string> m_currentSelection;

    /// <summary>
    /// The prefab names for the open connector; an empty array closes the picker and null is turned
    /// into an empty list by Prefabs.
    /// </summary>
    ReactiveProperty<IList<string>> m_prefabs = new ReactiveProperty<IList<string>>();
    /// <summary>
    /// One-shot flag: the next opening with at least one prefab takes the first entry instead of
    /// the remembered one, then clears the flag.
    /// </summary>
    public bool ResetSelectedPrefab = true;
    /// <summary>
    /// Looping scroll sound, assigned in Start; its pitch and volume are eased every frame by
    /// updateSounds.
    /// </summary>
    private AudioSource audioSource;

    public BlueprintPicker()
    {
        
    }        
    
    #region ligher accessors

    /// <summary>
    /// Uses Unity's overloaded != on the assigned camera, so an unassigned or destroyed camera
    /// falls back to Camera.main.
    /// </summary>
    protected Camera Camera { get { return m_camera != null ? m_camera : Camera.main; } }

    /// <summary>
    /// Both wing sides map to one key, so a choice made on one side is remembered for the other;
    /// every other type is keyed by its enum name.
    /// </summary>
    protected static IDictionary<ModelSegmentType, string> TYPE_NAME_OVERRIDES = new[] {
            Tuple.Create(ModelSegmentType.L_Wing, "Wing"),
            Tuple.Create(ModelSegmentType.R_Wing, "Wing"),
        }.ToDictionary(x => x.Item1, x => x.Item2);

    public IReadOnlyReactiveProperty<bool> Visible
    {
        // True whenever Prefabs holds at least one entry, so setting m_prefabs to an empty array
        // hides the picker.
        get { return _visible ?? (_visible = Prefabs.Select(x => x.Count > 0).ToReadOnlyReactiveProperty()); }
    }
    
    /*
     * connector on a model segment on the spawner, non attached to the mothership, but selected
     */
    public IReadOnlyReactiveProperty<Transform> SelectedDetachedConnector
    {
        get
        {
            // Merges three sources: selection of a not-yet-attached connector, a container
            // attaching at the selected connector (mapped to null), and a container detaching from
            // it (mapped to that connector). Every value is rechecked, becoming null if attached
            // or of type BaseStart. ThrottleFrame(1) keeps only the last value of a frame, and
            // DistinctUntilChanged stops the same connector from reopening the list twice in a
            // row.
            return _selectedDetachedConnector ?? (_selectedDetachedConnector = Observable.Merge(
                                    m_rootSegment.SelectedConnector.Where(x => !ModelSegment.IsAttached(x)),
                                    m_rootSegment.OnContainerAttached.Where(x => m_rootSegment.SelectedConnector.Value == x.transform).Select(x => (Transform)null),
                                    m_rootSegment.OnContainerDetached.Where(x => m_rootSegment.SelectedConnector.Value == x.transform).Select(x => x.transform))
                                .Select(x => x != null && !ModelSegment.IsAttached(x) && ModelSegment.GetConnectorType(x) != ModelSegmentType.BaseStart ? x : null)
                                .ThrottleFrame(1)
                                .DistinctUntilChanged()
                                .ToReadOnlyReactiveProperty());
        }
    }

    /// <summary>
    /// Read-only views created on first access and cached in the public fields.
    /// </summary>
    public IReadOnlyReactiveProperty<Transform> SelectedConnector { get { return _selectedConnectorRO ?? (_selectedConnectorRO = _selectedConnector.ToReadOnlyReactiveProperty()); } }
    public IReadOnlyReactiveProperty<string> SelectedPrefab { get { return _selectedPrefabRO ?? (_selectedPrefabRO = _selectedPrefab.ToReadOnlyReactiveProperty()); } }

    public IReadOnlyReactiveProperty<ReadOnlyCollection<string>> Prefabs
    {
        // Subscribers never receive null: a null list becomes an empty one before being wrapped as
        // a read-only collection.
        get { return m_prefabsReadOnly ?? (m_prefabsReadOnly = m_prefabs.Select(x => x ?? LinqTools.Enumerable.Empty<string>().ToArray()).Select(x => x.ToList().AsReadOnly()).ToReadOnlyReactiveProperty()); }
    }

    public IReadOnlyReactiveProperty<string> CurrentSelection
    {
        // Skip(1) drops the index property's first value and Observable.Return(0) supplies 0 at
        // once, so a new list starts at its first item. The prefab is then looked up by index.
        // Example: with prefabs [A, B, C], index 2 gives C and index 5 gives null via
        // FirstOrDefault. Locked prefabs are mapped to null so they never reach the preview
        // stream.
        get { return m_currentSelection ?? (m_currentSelection = Prefabs
                                                                .CombineLatest(
                                                                    // Bug: Reactive vs Layout... layout doesn't update the indices during drag
                                                                    m_list.TargetItemIndex.Skip(1).Merge(Observable.Return(0)),
                                                                    (prefabs, index) => prefabs.Skip(index).FirstOrDefault())
                                                                .Select(x => IsLocked(x) ? null : x)
                                                                .ToReadOnlyReactiveProperty()); }
    }
    
    public bool IsLocked(string prefab)
    {
        // A part locked by PartsManager counts as unlocked while the current mission names it,
        // either as a reward part or as a part of a Replica mission's start specification.
        return PartsManager.Instance.isPartLocked(prefab) && !CurrentMissionPartNames.Any(x => x == prefab);
    }
    
    private static IEnumerable<string> CurrentMissionPartNames
    {
        // Empty with no mission; otherwise the file names of every start-specification part
        // (Replica missions with a specification only) followed by every reward part.
        get
        {
            var mission = GameStateManager.instance.currentMission;
            return mission == null
                ? LinqTools.Enumerable.Empty<string>()
                : ((mission.missionType == Mission.MissionTypes.Replica && mission.startSpecification != null ? mission.startSpecification.allPartsDictionary().Values.Select(x=>x.fileName) : LinqTools.Enumerable.Empty<string>()).
                    Concat(mission.RewardParts.Select(x => x.fileName)));
        }
    }

    public bool IsNew(string prefab)
    {
        // Newness is judged against this picker's creation time.
        return PartsManager.Instance.isPartNew(prefab, creationTime);
    }

    #endregion

    /// <summary>
    /// The audio source must exist before StartReactive, because the Visible subscription receives
    /// its first value while being set up and calls Play or Stop on it.
    /// </summary>
    void Start()
    {
        audioSource = SoundManager.instance.getAudioSource(SoundEvent.BUILDER_BLUEPRINTS_SCROLL);
        StartReactive();
    }
    
    void Update()
    {
        updateSounds();
        
    }
    
    /// <summary>
    /// Velocity is scaled as sqrt(|v| / 1000). For v = 1000 this gives 1, so pitch is 1 and volume
    /// 0.75; v = 250 gives 0.5, so pitch is 0.75 and volume 0.5; a still list gives pitch 0.75 and
    /// volume 0. Lerp with deltaTime * 4 eases toward these targets instead of jumping.
    /// </summary>
    void updateSounds()
    {
        float velocity = m_list.BaseVelocity.Value;
        velocity = Mathf.Sqrt(Mathf.Abs(velocity/1000));
        float pitch = Mathf.Clamp(velocity, 0.75f, 1.25f);
        float volume = Mathf.Clamp(velocity, 0, 0.75f);
        
        audioSource.pitch = Mathf.Lerp(audioSource.pitch, pitch, Time.deltaTime * 4f);
        audioSource.volume = Mathf.Lerp(audioSource.volume, volume, Time.deltaTime * 4f);
    }

    public static IList<string> ListBlueprintPrefabs(ModelSegment modelSegment, ModelSegmentType type)
    {
        // The current mission's part names are passed along to the segment's listing.
        return modelSegment.ListPrefabs(type, true, false, (IEnumerable<string>)null, CurrentMissionPartNames);
    }

    public static bool HasSelectableBlueprints(ModelSegment modelSegment, ModelSegmentType type)
    {
        // True when the listing has at least one prefab.
        return ListBlueprintPrefabs(modelSegment, type).Count > 0;
    }

    IList<string> ListBlueprintPrefabs(ModelSegmentType type)
    {
        return ListBlueprintPrefabs(m_rootSegment, type);
    }

    string GetBlueprintPrefabTypeIdentifier(ModelSegmentType type)
    {
        string result;
        return TYPE_NAME_OVERRIDES.TryGetValue(type, out result) ? result : type.ToString();
    }

    /// <summary>
    /// Stores the prefab name with every occurrence of the type's enum name removed, under the
    /// shared type key. Example: "L_WingDelta" is stored as "Delta" under "Wing"; later, for
    /// R_Wing, "R_WingDelta" with "R_Wing" removed also gives "Delta" and matches. The prefab must
    /// not be null, which every caller checks first.
    /// </summary>
    void SetTypePrefab(ModelSegmentType type, string prefab)
    {
        var typeName = GetBlueprintPrefabTypeIdentifier(type);
        if (!string.IsNullOrEmpty(typeName))
        {
            var selectedType = prefab.Replace(type.ToString(), string.Empty);
            _prefabForType[typeName] = selectedType;
        }
    }

    /// <summary>
    /// Remembered choice per type key, holding type-stripped prefab names.
    /// </summary>
    readonly IDictionary<string, string> _prefabForType = new Dictionary<string, string>();

    /// <summary>
    /// Priority: the remembered prefab if it is in the list and unlocked, then the connector's
    /// current prefab, then the first unlocked prefab, or null if none is left.
    /// </summary>
    string GetTypePrefab(ModelSegmentType type, IList<string> prefabs, string current)
    {
        string last;
        var typeName = GetBlueprintPrefabTypeIdentifier(type);
        if (_prefabForType.TryGetValue(typeName, out last))
        {
            var byType = prefabs.Where(x => x.Replace(type.ToString(), string.Empty) == last).FirstOrDefault();
            if (!string.IsNullOrEmpty(byType) && !IsLocked(byType))
                return byType;
        }
        if (!string.IsNullOrEmpty(current)) return current;

        return prefabs.Where(x => !IsLocked(x)).FirstOrDefault();
    }

    /// <summary>
    /// Sets up every stream, each disposed with this component through AddTo. Beyond the commented
    /// blocks, a preview stream passes the connector and current selection to
    /// ToggleConnectorPrefabAsync. It fires after 0.325 s of quiet, or sooner (0.075 s) when a
    /// connector first appears. Switch drops the previous toggle's subscription when a new one
    /// starts. Another stream remembers the current selection as its type's choice when a container
    /// attaches at the selected connector.
    /// </summary>
    protected virtual void StartReactive()
    {
        // memorize selected item type on removal
        m_rootSegment.OnSegmentDisconnecting
            .Select(x => x.Item2)   // Item1 = parent, Item2 = child
            .Select(x => ModelSegment.GetCurrentPrefab(x.ParentConnector.Value))
            .Where(x => !string.IsNullOrEmpty(x))
            .Select(x => Tuple.Create(x, ModelSegment.GetPrefabType(x)))
            .Where(x => x.Item2.HasValue && !Visible.Value)
            .Select(x => new { prefab = x.Item1, type = x.Item2.Value })
            .Subscribe(x => SetTypePrefab(x.type, x.prefab))
            .AddTo(this);

        // switch prefabs when a new connector is opened
        SelectedDetachedConnector
            .Where(x => x != null)
            .Subscribe(x =>
            {
                // Runs on each newly opened detached connector. It replaces the list, publishes
                // the connector and chooses which prefab to select.
                var type = ModelSegment.GetConnectorType(x);
                var prefabs = ListBlueprintPrefabs(type);
                m_prefabs.Value = prefabs;
                _selectedConnector.Value = x;
                string newPrefab;
                var current = ModelSegment.GetCurrentPrefab(x);
                // The reset path takes the first entry as is and records nothing in the per-type
                // memory.
                if (ResetSelectedPrefab && prefabs.Count > 0)
                {
                    newPrefab = m_prefabs.Value[0];
                    ResetSelectedPrefab = false;
                }
                else
                {
                    // The chosen prefab is recorded at once, so the memory also follows automatic
                    // choices.
                    newPrefab = GetTypePrefab(type, prefabs, current);

                    // Null when the list is empty or every candidate is locked, and then nothing
                    // is stored.
                    if (!string.IsNullOrEmpty(newPrefab))
                        SetTypePrefab(type, newPrefab);
                }

                _selectedPrefab.Value = newPrefab;

                // When the chosen prefab differs from what the connector holds, the connector's
                // prefab is cleared; when they match it is left in place.
                if (newPrefab != current)
                {
                    m_rootSegment.SetConnectorPrefab(x, null);
                }
            }).AddTo(this);

        // close on child deletion, parenting, and connector reselect
        Observable.Merge(
                m_rootSegment.OnChildModelUnloading.AsUnitObservable(),
                m_rootSegment.OnConnectorDeselected.AsUnitObservable(),
                m_rootSegment.OnContainerAttached.AsUnitObservable())
            .Subscribe(clearOverride =>
            {
                // Closes the picker on child unload, connector deselection or container
                // attachment: the empty list makes Visible false and both selections become null.
                m_prefabs.Value = LinqTools.Enumerable.Empty<string>().ToArray();
                _selectedConnector.Value = null;
                _selectedPrefab.Value = null;
            }).AddTo(this);

        // Mark shown items as viewed
        Prefabs
            .Throttle(TimeSpan.FromSeconds(0.4f))
            .Where(x => x != null)
            .Select(x => x.Where(y => PartsManager.Instance.isPartNew(y, creationTime)).ToArray())
            .Where(x => x.Length > 0)
            .Subscribe(x =>
            {
                // Runs only after the list has stayed unchanged for 0.4 s, so lists the user
                // passes quickly are not marked as displayed.
                PartsManager.Instance.markAsDisplayed(x);
            }).AddTo(this);

        // position newly created items to match selected item
        Prefabs.Where(x => x.Count > 0)
            .Select(x => Tuple.Create(x, (x.Count - m_list.ItemContainer.Cast<Transform>().Where(y => y != null && y.gameObject.activeSelf).Count())))
            .Subscribe(items =>
            {
                // delta is the prefab count minus the count of active items. Example: 5 prefabs
                // and 3 active items give delta 2, so two items are reused from inactive children
                // or instantiated; 2 prefabs and 4 active items give -2, so the last two active
                // items are destroyed.
                var prefabs = items.Item1;
                int delta = items.Item2;
                for (; delta > 0; delta--)
                {
                    var obj = m_list.ItemContainer.Cast<Transform>().Select(x => x.gameObject).Where(x => !x.activeSelf).FirstOrDefault() ?? Instantiate(m_itemPrefab);
                    obj.SetActive(true);
                    obj.transform.SetParent(m_list.ItemContainer, false);
                }

                for (; delta < 0; delta++)
                {
                    // DestroyImmediate removes the child at once, so the next Last() and the
                    // GetComponentsInChildren call below no longer see it.
                    DestroyImmediate(m_list.ItemContainer.Cast<Transform>().Select(x => x.gameObject).Where(x => x.activeSelf).Last());
                }

                // Relayout runs before prefabs are assigned, so item positions already match the
                // new count.
                ScrollAutoLayoutFix.ReLayout(m_list.ScrollRect);

                // Assigns prefab names to the active items in child order; items past the end of
                // the prefab list keep their value.
                m_list.GetComponentsInChildren<BlueprintItem>()
                    .Where(x => x != null && x.gameObject != null && x.gameObject.activeSelf)
                    .Index()
                    .Where(x => x.Item1 < prefabs.Count)
                    .Select(x => Tuple.Create(x.Item2, prefabs[x.Item1]))
                    .ForEach(x => x.Item1.Prefab.Value = x.Item2);
            })
            .AddTo(this);

        // Starts with false, then compares the connector type of each non-null selected prefab
        // with the one before it via Buffer(2, 1): wing then wing gives false, wing then engine
        // gives true. The result is passed with the selected index to Snap, after three frames of
        // throttling; a missing prefab gives index -1, which is raised to 0.
        var typeChanged = Observable.Merge(
            Observable.Return(false),
            SelectedPrefab
                .Where(x => x != null)
                .Select(x => ModelSegment.GetConnectorType(SelectedConnector.Value))
                .Buffer(2, 1)
                .Select(x => x[0] != x[1])
            );

        // display scroll list to show selected item
        Prefabs
            .CombineLatest(SelectedPrefab, (prefabs, selected) => prefabs.IndexOf(selected))
            .CombineLatest(typeChanged, (index, changed) => new { index, typeChanged = changed })
            .ThrottleFrame(3)
            .Subscribe(x => m_list.Snap(Mathf.Max(x.index, 0), x.typeChanged))
            .AddTo(this);

        // pop on prefab select
        Observable.Merge(
                SelectedConnector
                    .CombineLatest(CurrentSelection, (connector, selection) => Tuple.Create(connector, selection))
                    .CombineLatest(SelectedPrefab, (l, r) => Tuple.Create(l, r))
                    .Select(x => x.Item1)
                    .Throttle(TimeSpan.FromSeconds(0.325f)),
                SelectedConnector
                    .CombineLatest(CurrentSelection, (connector, selection) => Tuple.Create(connector, selection))
                    .ThrottleFrame(1)
                    .Throttle(TimeSpan.FromSeconds(0.075f))
                    .Buffer(2, 1)
                    .Where(y => y.Count >= 2 && y[1].Item1 != null && y[0].Item1 == null ||
                                y.Count == 1 && y[0].Item1 != null)
                    .Select(y => y.LastOrDefault())
                    .Where(y => y != null))
            .DistinctUntilChanged()
            .Select(x => m_rootSegment.ToggleConnectorPrefabAsync(x.Item1, x.Item2, false, true))
            .Switch()
            .Subscribe()
            .AddTo(this);

        // save the selected type on change
        SelectedConnector.Where(x => x != null)
            .CombineLatest(CurrentSelection.Where(x => !string.IsNullOrEmpty(x)), (connector, selection) => new {connector, selection})
            .Select(x => m_selection.modelRoot.OnContainerAttached.Where(y => y.transform == x.connector).Select(y => x))
            .Switch()
            .Do(x => SetTypePrefab(ModelSegment.GetConnectorType(x.connector), x.selection))
            .Subscribe()
            .AddTo(this);

        // Both are virtual, so subclasses can replace the hint and finger-force wiring; they
        // subscribe after the streams above.
        PrepareHint();
        AllowForceOnSelectedBlueprint();

        // switch sound on scroll visible
        Visible.Subscribe(x =>
        {
            if (x)
            {
                // On show, the loop starts at zero volume so updateSounds ramps it up from the
                // list's velocity.
                SoundManager.instance.playSound(SoundEvent.BUILDER_SHOW_BLUEPRINTS);
                SoundManager.instance.fadeIn(SoundEvent.BUILDER_BLUEPRINTS_AMBIENT);

                audioSource.Play();
                audioSource.volume = 0f;
                
            }else{
                // On hide, both show and ambient sounds fade out and the scroll loop stops.
                SoundManager.instance.fadeOut(SoundEvent.BUILDER_SHOW_BLUEPRINTS);
                SoundManager.instance.fadeOut(SoundEvent.BUILDER_BLUEPRINTS_AMBIENT);
                
                audioSource.Stop();
                
            }
        }).AddTo(this);

        // play a sound on value change

        m_list.TargetItemTransform
            .Where(x => Time.time > 0)
            .Where(x => !m_list.Dragging.Value)
            .DistinctUntilChanged()
            .Subscribe(x =>
            {
                // Filtered to skip the frame where Time.time is still 0 and any change made while
                // dragging; repeated targets are suppressed.
                SoundManager.instance.playRandomSound(SoundEvent.BUILDER_SELECT_BLUEPRINT);
            }).AddTo(this);
    }

    #region hint

    /*
     * Position of arrow direct on the center of the detached connector, in the view port coordinates
     */
    IReadOnlyReactiveProperty<Vector3?> _selectedRelativeCenterPosition;
    /// <summary>
    /// Starts as null. Each time ShouldShowHint turns true, it samples the detached connector and
    /// stores its spherical-bounds center in the model root's local space. The local value lets
    /// PrepareHint map it back to world space each frame, so the arrow follows the model when it
    /// moves.
    /// </summary>
    public IReadOnlyReactiveProperty<Vector3?> SelectedRelativeCenterPosition
    {
        get
        {
            return _selectedRelativeCenterPosition ?? (_selectedRelativeCenterPosition = Observable.Merge(Observable.Return((Transform)null), ShouldShowHint.DistinctUntilChanged().Where(x => x).Select(_ => SelectedDetachedConnector.Value)).Select(connector => connector == null ? (Vector3?)null : m_selection.modelRoot.transform.InverseTransformPoint(ModelRecenter.FindCenter(connector, centerMode: ModelRecenter.CenterMode.SphericalBounds))).ToReadOnlyReactiveProperty());
        }
    }


    IReadOnlyReactiveProperty<bool> _shouldShowHint;

    public IReadOnlyReactiveProperty<bool> ShouldShowHint
    {
        get
        {
            // Built once and cached on first access.
            if (_shouldShowHint == null)
            {
                // Any change of selection or connector, or any frame with an active touch, counts
                // as activity; a held touch keeps emitting and so keeps resetting the delay.
                var merge = Observable.Merge(
                    CurrentSelection.AsUnitObservable(),
                    SelectedPrefab.AsUnitObservable(),
                    SelectedDetachedConnector.AsUnitObservable(),
                    Observable.EveryUpdate().Where(x => m_selection.touchHandler.AnyActive.Value).AsUnitObservable());

                // True only when a detached connector and an unlocked current selection both exist
                // and activity has been quiet for HINT_DELAY. Example: a selection change at 0 s
                // hides the hint, and with no further activity it shows at 1.75 s.
                _shouldShowHint = (
                    SelectedDetachedConnector.Select(x => x != null)
                        .CombineLatest(CurrentSelection.Select(x => x != null), (x, y) => x && y)
                        .CombineLatest(
                            Observable.Merge(
                                // hide on change or touch
                                 merge.Select(x => false),
                                // shown after a delay
                                 merge.Throttle(TimeSpan.FromSeconds(HINT_DELAY)).Select(x => true)),
                            (x, y) => x && y)).ToReadOnlyReactiveProperty();
            }
            return _shouldShowHint;
        }
    }

    /// <summary>
    /// Both values are in seconds.
    /// </summary>
    private const float HINT_DELAY = 1.75f;
    private const float HINT_FADE_DURATION = 0.5f;

    IReadOnlyReactiveProperty<float> _hintTargetAlpha;
    /// <summary>
    /// 1 while the hint should show and 0 otherwise, emitted only on change.
    /// </summary>
    public IReadOnlyReactiveProperty<float> HintTargetAlpha { get { return _hintTargetAlpha ?? (_hintTargetAlpha = ShouldShowHint.DistinctUntilChanged().Select(x => x ? 1f : 0f).ToReadOnlyReactiveProperty()); } }

    /// <summary>
    /// Optional; when unset, PrepareHint adds no subscriptions.
    /// </summary>
    public RectTransform pressHint;

    protected virtual void PrepareHint()
    {
        // The interpolated alpha is squared and then smoothstepped. Example: 0.5 becomes 0.25,
        // then 0.25² × (3 − 2 × 0.25) = 0.15625, so the fade starts slowly.
        if (pressHint != null)
        {
            // fade the hint's alpha
            HintTargetAlpha.Interpolate(HINT_FADE_DURATION, null)
                .DistinctUntilChanged()
                .Select(x => Mathf.SmoothStep(0f, 1f, x * x)).Subscribe(amount =>
                    pressHint.GetComponent<CanvasGroup>().alpha = amount).AddTo(this);


            // center the hint arrow on selected connector, transform all into viewport position
            Observable.EveryUpdate().CombineLatest(SelectedRelativeCenterPosition.Where(x => x.HasValue).Select(x => x.Value),
                    (connector, center) => m_selection.modelRoot.transform.TransformPoint(center))
                .DistinctUntilChanged()
                .Select(x => Camera.WorldToViewportPoint(x))
                .Subscribe(x =>
                {
                    // Anchoring min and max to the same viewport point places the hint at the
                    // connector's on-screen position. It is recomputed each frame from the stored
                    // local center, and DistinctUntilChanged skips frames where the world position
                    // is unchanged.
                    pressHint.anchorMin = pressHint.anchorMax = x;
                }).AddTo(this);

            // play sound when arrow appears
            HintTargetAlpha.Where(x => x > 0.5f).DistinctUntilChanged().Subscribe(x =>
                SoundManager.instance.playSound(SoundEvent.BUILDER_SHOWHINT)).AddTo(this);
        }
    }


    #endregion

    /// <summary>
    /// For each new target item, a pointer press on its Selectable makes the drag force follow the
    /// finger. Releasing the mouse button turns it off, as does the target differing from the
    /// current item while the pointer is over the list. The target is also added to the touch
    /// handler's excludeUI, after removing entries under the target's parent.
    /// </summary>
    protected virtual void AllowForceOnSelectedBlueprint()
    {
        // drag force on, while dragging the selected blueprint in the scroll list
        m_list.TargetItemTransform.Do(x =>
        {
            // With no target item, scrolling is re-enabled.
            if (x == null)
            {
                m_list.ScrollRect.enabled = true;
            }
        }).Where(x => x != null).Subscribe(target =>
        {
            // scoll list may disallow force due to focus on item
            var selectable = target.GetComponentInChildren<Selectable>();

            // Only the latest target drives the force, so the previous target's subscription is
            // disposed first.
            if (m_forceWithFingerSubscription != null)
            {
                m_forceWithFingerSubscription.Dispose();
                m_forceWithFingerSubscription = null;
            }
            m_forceWithFingerSubscription = Observable.Merge(
                selectable.OnPointerDownAsObservable().Select(_ => true),
                
                // disable focus if we change the target
                this.ObserveEveryValueChanged(x => Input.GetMouseButton(0)).DistinctUntilChanged().Where(x => !x).Select(x=>false),
                m_list.TargetItemTransform.CombineLatest(m_list.CurrentItemTransform, (t, c) => t != c && RectTransformUtility.RectangleContainsScreenPoint(m_list.transform as RectTransform, Input.mousePosition)).DistinctUntilChanged().Where(x => x).Select(x => false)



        ).Subscribe(x => m_selection.force.ForceFollowsFinger.Value = x).AddTo(this);

            // disable the blueprint focus from checking mouse down events
            m_selection.touchHandler.excludeUI = m_selection.touchHandler.excludeUI.Where(x => x != null && !TransformAncestry.GetAncestors(x.transform).Any(y=>y == target.parent.transform)).Concat(new[] { target }).ToArray();

           
        }).AddTo(this);
    }

    /// <summary>
    /// Subscription for the current target's finger force, replaced on each target change and also
    /// disposed with this component through AddTo.
    /// </summary>
    private IDisposable m_forceWithFingerSubscription;

}
