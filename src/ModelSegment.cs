/*
 * Builds a tree of buildable segments. Each segment instantiates a prefab model under its own
 * transform and finds connector transforms inside that model by name. It can then attach child
 * segments to those connectors; each child is a ModelSegment component added to the connector's
 * own GameObject. Parent and Children are kept in sync in both directions, and events raised on
 * one segment are re-broadcast to every segment reached from Root through GetAllSegments. Prefab
 * names come from a static cache seeded from a CacheHolder, or from Resources, and are typed by
 * name and ordered by PrefabSorter. Awake must have run before the reactive members are touched,
 * because Parent, Children and Connectors are created there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LinqTools;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MoreLinq;
using Random = UnityEngine.Random;

public partial class ModelSegment : MonoBehaviour
{
    public const bool UPDATE_CACHE_PREFAB = false;
    public const bool PARTS_ORDER_NEW_FIRST = false;
    /// <summary>
    /// Read by PrefabSorter.Compare: while true, unlocked parts are ordered before locked ones
    /// ahead of every other sort key.
    /// </summary>
    public const bool PARTS_ORDER_UNLOCKED_FIRST = true;
    public const bool DEBUG_USE_ALL_PARTS = true;
    private const bool DEBUG_INCLUDE_PREFABS_WITHOUT_BLUEPRINTS = false;
    private const bool DEBUG_PRINT_MATERIAL_COLORS = false;
    /// <summary>
    /// Default folder, relative to a Resources folder, from which prefab names are listed and
    /// prefabs are loaded as "path/name".
    /// </summary>
    public const string PREFAB_ASSET_PATH_DEFAULT = "Models/Lego/Buildable/Craft";
    /// <summary>
    /// A model child counts as a connector only when its name starts with this prefix (ignoring
    /// case) and also contains the name of some ModelSegmentType.
    /// </summary>
    private const string CONNECTOR_NAME_PREFIX_DEFAULT = "Connector_";

    public string prefabAssetPath = PREFAB_ASSET_PATH_DEFAULT;
    /// <summary>
    /// Names listed here sort first, in array order; when this segment's array is null or empty,
    /// PrefabSorter uses Root's array instead.
    /// </summary>
    public string[] prioritizePrefabs = new string[0];
    /// <summary>
    /// Names listed here sort after unlisted ones, with a higher index sorting later; like
    /// prioritizePrefabs, an empty array falls back to Root's.
    /// </summary>
    public string[] deprioritizePrefabs = new string[0];
    public string connectorNamePrefix = CONNECTOR_NAME_PREFIX_DEFAULT;
    /// <summary>
    /// Text field read and written by TestSaveSpecification and TestLoadSpecification to hold
    /// specification JSON.
    /// </summary>
    public InputField editorInput;

    // Specify specific dependency to be shared across all segments.
    private CacheHolder _cacheHolder;
    private bool writeCacheIfMissing;
    /// <summary>
    /// Lazily falls back to the ShipPartsCache singleton; ConnectSegment assigns Root's holder to
    /// each new child so the whole tree reads one holder.
    /// </summary>
    public CacheHolder CacheHolder
    {
        get
        {
            if (_cacheHolder == null)
            {
                // Load the singleton.
                _cacheHolder = ShipPartsCache.CacheHolder;
            }
            return _cacheHolder;
        }
        set { _cacheHolder = value; }
    }

    // Cached statically.
    private static readonly Dictionary<string, Tuple<string, ModelSegmentType>[]> PREFAB_CACHE = new Dictionary<string, Tuple<string, ModelSegmentType>[]>();
    public static string CACHE_HOLDER_PATH = "Models/Lego/Buildable/CraftCache";
    /// <summary>
    /// Built once when the type is initialised, so a later change to CACHE_HOLDER_PATH does not
    /// alter it; with the default this is the CraftCache prefab under Assets/Resources.
    /// </summary>
    private static readonly string PREFAB_ASSET_CACHE_PATH = String.Format("Assets/Resources/{0}.prefab", CACHE_HOLDER_PATH);

    public CoreSelectionTransition coreSelectionTransition;
    public SpriteSettings spriteSettings = new SpriteSettings();
    /// <summary>
    /// When true at Init, a random model is loaded and every connector is filled recursively; it is
    /// then reset so this happens only once.
    /// </summary>
    public bool loadRandomModel;
    /// <summary>
    /// Assigning a new model destroys the previous one (see AwakeReactive) and rebuilds Connectors
    /// from the new model.
    /// </summary>
    public readonly ReactiveProperty<Transform> Model = new ReactiveProperty<Transform>();
    /// <summary>
    /// Defaults to Core in AwakeReactive when not assigned; ConnectSegment sets it from the
    /// connector's name.
    /// </summary>
    public ModelSegmentTypeReactiveProperty type;
    public FloatReactiveProperty ConnectorSpriteSelectedAlpha = new FloatReactiveProperty(1f);
    public FloatReactiveProperty ConnectorSpriteDeselectedAlpha = new FloatReactiveProperty(1f);
    /// <summary>
    /// While true, both alpha values above are copied from the current Parent's alpha values and
    /// follow their changes.
    /// </summary>
    public BoolReactiveProperty ConnectorSpriteInheritAlpha = new BoolReactiveProperty(true);
    /// <summary>
    /// The transform this segment sits on; for a root segment it is set to the root's own transform
    /// in AwakeReactive.
    /// </summary>
    public readonly ReactiveProperty<Transform> ParentConnector = new ReactiveProperty<Transform>();
    public ReactiveProperty<ModelSegment> Parent { get; private set; }
    public ReactiveCollection<ModelSegment> Children { get; private set; }
    public ReactiveCollection<Transform> Connectors { get; private set; }
    public IReadOnlyReactiveProperty<bool> ModelInitialized { get; private set; }

    private IDisposable _connectorSpriteAlphaInheritedSubscription;

    /// <summary>
    /// Passed to PartsManager.isPartNew by PrefabSorter, so "new" is judged relative to when this
    /// component was created.
    /// </summary>
    private readonly DateTime creationTime = DateTime.UtcNow;

    private Transform _prevModel; // Used for detecting model change situations.

    private IReadOnlyReactiveProperty<ConnectorContainer> _parentContainer;
    /// <summary>
    /// Built on first read; maps each ParentConnector value to the ConnectorContainer on it, or
    /// null when there is none.
    /// </summary>
    public IReadOnlyReactiveProperty<ConnectorContainer> ParentContainer
    {
        get
        {
            if (_parentContainer == null)
            {
                _parentContainer = ParentConnector.Select(x => GetContainer(x)).ToReadOnlyReactiveProperty();
            }
            return _parentContainer;
        }
    }

    private Subject<bool> _selectedSubject = new Subject<bool>();
    private IDisposable _selectedSubscription;
    private IReadOnlyReactiveProperty<bool> _selected;
    /// <summary>
    /// Built on first read: mirrors SelectedInAncestry of the current parent container, switching
    /// to the new container whenever ParentContainer changes, and reports false when there is no
    /// container.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> Selected
    {
        get
        {
            if (_selected == null)
            {
				// The property subscribes to the subject before ParentContainer is subscribed
				// below; ParentContainer pushes its current value on subscribe, so reversing these
				// steps would lose the initial selection state, because a Subject does not replay.
				_selected = _selectedSubject.DistinctUntilChanged().ToReadOnlyReactiveProperty();
                ParentContainer.Subscribe(x =>
                {
                    // The old container's subscription is dropped first so that only the current
                    // container feeds the subject.
                    if (_selectedSubscription != null)
                    {
                        _selectedSubscription.Dispose();
                        _selectedSubscription = null;
                    }
                    if (x != null)
                    {
                        _selectedSubscription = x.SelectedInAncestry.Subscribe(y => _selectedSubject.OnNext(y));
                    }
                    else
                    {
                        _selectedSubject.OnNext(false);
                    }
                }).AddTo(this);
			}
            return _selected;
        }
    }

    private IReadOnlyReactiveProperty<Transform> _selectedConnector;
    /// <summary>
    /// Holds the connector from the latest selection broadcast; any deselection broadcast resets it
    /// to null, whichever connector it names.
    /// </summary>
    public IReadOnlyReactiveProperty<Transform> SelectedConnector
    {
        get
        {
            if (_selectedConnector == null)
            {
				_selectedConnector = Observable.Merge(_onConnectorSelected.Select(x => x.Item2), _onConnectorDeselected.Select(x => (Transform) null)).ToReadOnlyReactiveProperty();
			}
            return _selectedConnector;
        }
    }

    private IReadOnlyReactiveProperty<ConnectorContainer> _selectedContainer;
    public IReadOnlyReactiveProperty<ConnectorContainer> SelectedContainer
    {
        get
        {
            if (_selectedContainer == null)
            {
                _selectedContainer = SelectedConnector.Select(x => GetContainer(x)).ToReadOnlyReactiveProperty();
            }
            return _selectedContainer;
        }
    }

    /// <summary>
    /// Looks at the Model first, then at this transform's ancestors, and returns the first
    /// ModelSegmentColorScheme with a non-empty palette.
    /// </summary>
    public ModelSegmentColorScheme ActiveColorScheme
    {
        get
        {
            // Unity's overloaded equality makes this true once the component or its GameObject has
            // been destroyed, so the property returns null then.
            if (this == null || gameObject == null)
            {
                return null;
            }

            return (new[] {Model.Value}).Concat(TransformAncestry.GetAncestors(transform))
                .Where(x => x != null && x.gameObject != null)
                .Select(x => x.GetComponent<ModelSegmentColorScheme>())
                .Where(x => x != null && x.Palette.Length > 0)
                .FirstOrDefault(x => x != null);
        }
    }

    public ModelSegmentColorScheme.PaletteEntry[] ActivePalette
    {
        get
        {
            var scheme = ActiveColorScheme;
            return scheme != null ? scheme.Palette : null;
        }
    }

    public ModelSegmentColorScheme.PaletteEntry[] DefaultPalette
    {
        get
        {
            var scheme = ActiveColorScheme;
            return scheme != null ? scheme.DefaultPalette : null;
        }
    }

    /// <summary>
    /// Several events in the same frame collapse into one emission, sent once a frame passes
    /// without another event.
    /// </summary>
    public IObservable<Unit> OnChanged
    {
        get
        {
            return Observable.Merge(
                OnModelLoaded.AsUnitObservable(),
                OnContainerAttached.AsUnitObservable(),
                OnContainerDetached.AsUnitObservable(),
                OnColorSchemeChanged
            ).ThrottleFrame(1, FrameCountType.EndOfFrame);
        }
    }

    /// <summary>
    /// The _onChildXxx subjects fire on the segment where the change happened; AwakeReactive wraps
    /// each event with that segment and re-sends it through the matching tree-wide subject of every
    /// segment.
    /// </summary>
    private readonly Subject<Transform> _onChildModelLoaded = new Subject<Transform>();
    public IObservable<Transform> OnChildModelLoaded { get { return _onChildModelLoaded; } }
	private readonly Subject<Transform> _onChildModelUnloading = new Subject<Transform>();
	public IObservable<Transform> OnChildModelUnloading { get { return _onChildModelUnloading; } }
	private readonly Subject<Unit> _onChildModelUnloaded = new Subject<Unit>();
    public IObservable<Unit> OnChildModelUnloaded { get { return _onChildModelUnloaded; } }
    private readonly Subject<ModelSegment> _onChildSegmentConnected = new Subject<ModelSegment>();
    public IObservable<ModelSegment> OnChildSegmentConnected { get { return _onChildSegmentConnected; } }
    private readonly Subject<ModelSegment> _onChildSegmentDisconnecting = new Subject<ModelSegment>();
    public IObservable<ModelSegment> OnChildSegmentDisconnecting { get { return _onChildSegmentDisconnecting; } }
    private readonly Subject<ModelSegment> _onChildSegmentDisconnected = new Subject<ModelSegment>();
    public IObservable<ModelSegment> OnChildSegmentDisconnected { get { return _onChildSegmentDisconnected; } }

    private readonly Subject<Tuple<ModelSegment, Transform>> _onModelLoaded = new Subject<Tuple<ModelSegment, Transform>>();
    public IObservable<Tuple<ModelSegment, Transform>> OnModelLoaded { get { return _onModelLoaded; } }
    private readonly Subject<Tuple<ModelSegment, Transform>> _onModelUnloading = new Subject<Tuple<ModelSegment, Transform>>();
    public IObservable<Tuple<ModelSegment, Transform>> OnModelUnloading { get { return _onModelUnloading; } }
    private readonly Subject<ModelSegment> _onModelUnloaded = new Subject<ModelSegment>();
    public IObservable<ModelSegment> OnModelUnloaded { get { return _onModelUnloaded; } }
    private readonly Subject<Tuple<ModelSegment, ModelSegment>> _onSegmentConnected = new Subject<Tuple<ModelSegment, ModelSegment>>();
    public IObservable<Tuple<ModelSegment, ModelSegment>> OnSegmentConnected { get { return _onSegmentConnected; } }
    private readonly Subject<Tuple<ModelSegment, ModelSegment>> _onSegmentDisconnecting = new Subject<Tuple<ModelSegment, ModelSegment>>();
    public IObservable<Tuple<ModelSegment, ModelSegment>> OnSegmentDisconnecting { get { return _onSegmentDisconnecting; } }
    private readonly Subject<Tuple<ModelSegment, ModelSegment>> _onSegmentDisconnected = new Subject<Tuple<ModelSegment, ModelSegment>>();
    public IObservable<Tuple<ModelSegment, ModelSegment>> OnSegmentDisconnected { get { return _onSegmentDisconnected; } }
    private readonly Subject<Tuple<ModelSegment, Transform>> _onConnectorSelected = new Subject<Tuple<ModelSegment, Transform>>();
    public IObservable<Tuple<ModelSegment, Transform>> OnConnectorSelected { get { return _onConnectorSelected; } }
    private readonly Subject<Tuple<ModelSegment, Transform>> _onConnectorDeselected = new Subject<Tuple<ModelSegment, Transform>>();
    public IObservable<Tuple<ModelSegment, Transform>> OnConnectorDeselected { get { return _onConnectorDeselected; } }
    private readonly Subject<ConnectorContainer> _onContainerAttached = new Subject<ConnectorContainer>();
    public IObservable<ConnectorContainer> OnContainerAttached { get { return _onContainerAttached; } }
    private readonly Subject<ConnectorContainer> _onContainerDetached = new Subject<ConnectorContainer>();
    public IObservable<ConnectorContainer> OnContainerDetached { get { return _onContainerDetached; } }
    private readonly Subject<Unit> _onColorSchemeChanged = new Subject<Unit>();
    public IObservable<Unit> OnColorSchemeChanged { get { return _onColorSchemeChanged; } }

    /// <summary>
    /// Only this segment's own subject fires; unlike the model and segment events, this one is not
    /// broadcast to the tree.
    /// </summary>
    public void NotifyColorSchemeChanged()
    {
        _onColorSchemeChanged.OnNext(Unit.Default);
    }

    private bool _initialized;
    private bool _cacheInitialized;

    /// <summary>
    /// InitCache must precede AwakeReactive. Unity runs Awake during AddComponent, so a segment
    /// created by ConnectSegment already has Parent, Children and Connectors when its caller sets
    /// them.
    /// </summary>
    private void Awake()
    {
        InitCache();
	    AwakeReactive();
	}

    /// <summary>
    /// Runs once per instance; when a holder with a cache exists, it replaces the whole static
    /// PREFAB_CACHE with that cache's entries, and otherwise leaves the static cache as it is.
    /// </summary>
    private void InitCache()
    {
        if (_cacheInitialized)
        {
            return;
        }

        _cacheInitialized = true;

        // Initialize prefab cache if defined.
        if (CacheHolder != null && CacheHolder.Cache != null)
        {
            PREFAB_CACHE.Clear();
            foreach (var entry in CacheHolder.Cache)
            {
                PREFAB_CACHE[entry.Key] = entry.Value;
            }
        }
    }

    /// <summary>
    /// Called from Start and also from InitModel, so a model loaded before Start still sees
    /// BrickColorExtras refreshed first.
    /// </summary>
    private void Init()
    {
        if (_initialized)
        {
            return;
        }

        BrickColorExtras.Refresh();

        // Set before LoadNextModel, because that call reaches InitModel, which calls Init again;
        // the flag makes that nested call return at once.
        _initialized = true;

        if (loadRandomModel)
        {
            LoadNextModel(prefabAssetPath, true);
            loadRandomModel = false;
        }
    }

    private void Start()
    {
        Init();
    }

    private void AwakeReactive()
    {
        type = type ?? new ModelSegmentTypeReactiveProperty(ModelSegmentType.Core);
        Parent = new ReactiveProperty<ModelSegment>();
        Children = new ReactiveCollection<ModelSegment>();
        Connectors = new ReactiveCollection<Transform>();

        // The combined value is the parent only while inheriting; each change disposes the
        // previous inner subscription, so the alpha values follow only the current parent.
        ConnectorSpriteInheritAlpha.CombineLatest(Parent, (inherit, parent) => inherit ? parent : null).Subscribe(x =>
        {
            if (_connectorSpriteAlphaInheritedSubscription != null)
            {
                _connectorSpriteAlphaInheritedSubscription.Dispose();
                _connectorSpriteAlphaInheritedSubscription = null;
            }
            if (x != null)
            {
                _connectorSpriteAlphaInheritedSubscription = x.ConnectorSpriteSelectedAlpha.CombineLatest(x.ConnectorSpriteDeselectedAlpha, (selected, deselected) => new { selected = selected, deselected = deselected }).Subscribe(y =>
                {
                    ConnectorSpriteSelectedAlpha.Value = y.selected;
                    ConnectorSpriteDeselectedAlpha.Value = y.deselected;
                }).AddTo(this);
            }
        }).AddTo(this);

        ModelInitialized = Model.Select(x => x != null).ToReadOnlyReactiveProperty();

        // Keep track of 'Parent' and 'Children' synced and update `_onSegmentXxx` observables accordingly in a fully independent fashion (add and remove in one place).
        Parent.Where(x => x != null && !x.Children.Contains(this)).Subscribe(x => x.Children.Add(this)).AddTo(this);
        Children.ObserveAdd().Select(x => x.Value).Where(x => x.Parent.Value != this).Subscribe(x => x.Parent.Value = this).AddTo(this);
        Children.ObserveRemove().Select(x => x.Value).Where(x => x.Parent.Value == this).Subscribe(x => x.Parent.Value = null).AddTo(this);

        // The Where skips the initial null push. When the previous model was already destroyed (as
        // DisconnectSegment does), Unity's null check fails, so no second Destroy and no unload
        // events follow.
        Model.Where(model => model != _prevModel).Subscribe(model => {
            if (_prevModel != null)
            {
                _onChildModelUnloading.OnNext(_prevModel);
                Destroy(_prevModel.gameObject);
                _onChildModelUnloaded.OnNext(Unit.Default);
            }
            _prevModel = model;
        }).AddTo(this);

        // MODEL: Populate Connectors
        Model.Select(model =>
        {
            if (model == null)
            {
                return Enumerable.Empty<Transform>();
            }
            return model.GetComponentsInChildren<Transform>().AsSafeEnumerable().Where(child => child.name.StartsWith(connectorNamePrefix, StringComparison.InvariantCultureIgnoreCase) && Enum.GetValues(typeof(ModelSegmentType)).Cast<ModelSegmentType>().AsSafeEnumerable().Any(t => CultureInfo.InvariantCulture.CompareInfo.IndexOf(child.name, t.ToString(), CompareOptions.IgnoreCase) >= 0));
        }).Subscribe(connectors =>
        {
            // Connectors is cleared and then refilled in the order found, and each connector also
            // gets its sprite container through SetupSprite.
            Connectors.Clear();
            connectors.ForEach(connector =>
            {
                Connectors.Add(connector);
                SetupSprite(connector);
            });
        }).AddTo(this);

        // Only the root does this: when it gets a model and has a container on its own transform,
        // that container is marked attached and filled.
        Model.Where(x => x != null && this == Root && ParentContainer.Value != null).AsUnitObservable().Subscribe(x =>
        {
            ParentContainer.Value.Attached.Value = ParentContainer.Value.Filled.Value = true;
        }).AddTo(this);

        _onChildModelLoaded.Select(x => new Tuple<ModelSegment, Transform>(this, x)).Subscribe(x =>
        {
            // ToList takes a snapshot of the tree, so handlers that connect or disconnect segments
            // do not change the set being notified.
            GetAllSegments().ToList().ForEach(y => y._onModelLoaded.OnNext(x));
        }).AddTo(this);
        _onChildModelUnloading.Select(x => new Tuple<ModelSegment, Transform>(this, x)).Subscribe(x =>
        {
            GetAllSegments().ToList().ForEach(y => y._onModelUnloading.OnNext(x));
        }).AddTo(this);
        _onChildModelUnloaded.Select(x => this).Subscribe(x =>
        {
            GetAllSegments().ToList().ForEach(y => y._onModelUnloaded.OnNext(x));
        }).AddTo(this);
        _onChildSegmentConnected.Select(x => new Tuple<ModelSegment, ModelSegment>(this, x)).Subscribe(x =>
        {
            GetAllSegments().ToList().ForEach(y => y._onSegmentConnected.OnNext(x));
        }).AddTo(this);
        _onChildSegmentDisconnecting.Select(x => new Tuple<ModelSegment, ModelSegment>(this, x)).Subscribe(x =>
        {
            GetAllSegments().ToList().ForEach(y => y._onSegmentDisconnecting.OnNext(x));
        }).AddTo(this);
        _onChildSegmentDisconnected.Select(x => new Tuple<ModelSegment, ModelSegment>(this, x)).Subscribe(x =>
        {
            GetAllSegments().ToList().ForEach(y => y._onSegmentDisconnected.OnNext(x));
        }).AddTo(this);

        // A root's parent connector is its own transform, so GetAllConnectors can include it and
        // ParentContainer reads the container on the root object.
        if (Root == this)
        {
            ParentConnector.Value = transform;
        }

        // Whenever the tree-wide selection returns to null after a deselection, the
        // show-connectors sound plays.
        SelectedConnector
            .Where(x => x == null)
            .Subscribe(
                x =>
                    SoundManager.instance.playSound(
                        SoundEvent.BUILDER_SHOW_CONNECTORS))
            .AddTo(this);
    }

    public ModelSegment Root
    {
        get
        {
            var root = this;
            // The Parent null check lets Root be read before AwakeReactive has created Parent.
            while (root.Parent != null && root.Parent.Value != null)
            {
                root = root.Parent.Value;
            }
            return root;
        }
    }

    /// <summary>
    /// Depth-first, each child followed by its own descendants. For example, A with children B
    /// (whose child is D) and C yields B, D, C. The recursive calls run now, so the structure is
    /// captured when the property is read.
    /// </summary>
    public IEnumerable<ModelSegment> Descendants
    {
        get
        {
            IEnumerable<ModelSegment> descendants = Enumerable.Empty<ModelSegment>();
            Children.Where(x => x != null).ToList().ForEach(child =>
            {
                descendants = descendants.Concat(new[] { child }.Concat(child.Descendants));
            });
            return descendants;
        }
    }

    /// <summary>
    /// Nearest first: the parent, then its parent, up to and including Root. Unlike Root, this
    /// reads Parent.Value without a null check on Parent.
    /// </summary>
    public IEnumerable<ModelSegment> Ancestors
    {
        get
        {
            IEnumerable<ModelSegment> ancestors = Enumerable.Empty<ModelSegment>();
            var curr = this;
            while (curr.Parent.Value != null)
            {
                curr = curr.Parent.Value;
                ancestors = ancestors.Concat(new[] { curr });
            }
            return ancestors;
        }
    }

    /// <summary>
    /// For a child segment the parent connector is its own transform, so this is the name of its
    /// own model.
    /// </summary>
    public string CurrentPrefab
    {
        get { return GetCurrentPrefab(ParentConnector.Value); }
    }

    /// <summary>
    /// From any segment this returns the whole tree: Root first, then Root's descendants in
    /// depth-first order.
    /// </summary>
    public IEnumerable<ModelSegment> GetAllSegments()
    {
        return new [] {Root}.AsSafeEnumerable().Concat(Root.Descendants).Where(x => x != null);
    }

    /// <summary>
    /// The root's own transform comes first when includeRoot is set, followed by every segment's
    /// connectors in tree order.
    /// </summary>
    public IEnumerable<Transform> GetAllConnectors(bool includeRoot = true)
    {
        return (Root.ParentConnector.Value != null && includeRoot ? new [] {Root.ParentConnector.Value}.AsSafeEnumerable() : Enumerable.Empty<Transform>())
                .Concat(GetAllSegments().SelectMany(x => x.Connectors).Where(x => x != null));
    }

    /// <summary>
    /// The color scheme component is created for the root, or wherever the specification carries
    /// its own palette; ApplyColorScheme then colors the renderers that belong to the scheme in
    /// effect.
    /// </summary>
    private void InitModel(Transform model, ModelSegmentSpecification specification = null)
    {
        Init();
        Model.Value = model;
        if (Root == this || (specification != null && specification.Palette.Length > 0))
        {
            ModelSegmentColorScheme.GetOrCreate(this, specification);
        }
        ApplyColorScheme();
    }

    public ModelSpecification SaveSpecification(bool attachedOnly = true)
    {
        return new ModelSpecification(this, attachedOnly);
    }

    public void TestSaveSpecification()
    {
        var json = SaveSpecification().ToJson();

        Debug.Log("Specification: " + json);
        editorInput.text = json;
    }

    /// <summary>
    /// The rotation is read from the same JSON and applied after the model is built.
    /// </summary>
    public void TestLoadSpecification()
    {
        LoadSpecification(editorInput.text);
        transform.rotation = ModelSpecification.FromJson(editorInput.text).rotation;
    }

    /// <summary>
    /// Clearing Model destroys the current model, along with child segments nested under its
    /// connectors, before the specification is built.
    /// </summary>
    public Transform LoadSpecification(string json)
    {
        Model.Value = null;
        return LoadSpecification(ModelSpecification.FromJson(json));
    }

    /// <summary>
    /// The core prefab is loaded by name from prefabAssetPath; LoadConnectors then attaches the
    /// connector specifications to this segment.
    /// </summary>
    public Transform LoadSpecification(ModelSpecification specification)
    {
        var model = LoadModel(LoadPrefab(prefabAssetPath, specification.Core.Model), false, specification.Core);
        LoadConnectors(this, specification.Core.Connectors);
        return model;
    }

    /// <summary>
    /// The root is detached and its rotation zeroed while the copy is parented, so the
    /// world-preserving parent assignment is made against an unrotated root instead of its scene
    /// pose; both are restored afterwards. The name is reset to the prefab's name because
    /// Instantiate adds "(Clone)", and GetCurrentPrefab compares model names with prefab names.
    /// </summary>
    public Transform LoadModel(Transform prefab, bool resetRotation = false, ModelSegmentSpecification specification = null)
    {
        var model = Instantiate(prefab);
        Transform parent = Root.transform.parent;
        Quaternion rot = Root.transform.rotation;
        Root.transform.parent = null;
        Root.transform.rotation = Quaternion.identity;
        model.transform.parent = transform;
        model.transform.name = prefab.name;
        model.transform.localPosition = Vector3.zero;
        model.transform.localScale = Vector3.one;
        if (resetRotation)
        {
            model.transform.localRotation = Quaternion.identity;
        }
        Root.transform.rotation = rot;
        Root.transform.parent = parent;
        // InitModel runs before the loaded event, so listeners already see Model and Connectors
        // populated.
        InitModel(model, specification);
        _onChildModelLoaded.OnNext(model);
        return model;
    }

    /// <summary>
    /// The prefab is chosen from this segment's type, either at random or as the one after the
    /// current model's name. When nothing is found, Model is cleared, which destroys the current
    /// model. Connector filling always uses random picks.
    /// </summary>
    public Transform LoadNextModel(string assetPath, bool fillConnectorSlots = false, bool random = true)
    {
        var currentModel = Model.Value != null ? Model.Value.name : null;
        var model = PickPrefab(assetPath, currentModel, this.type != null ? this.type.Value : ModelSegmentType.Core, random);
        if (model != null)
        {
            var loaded = LoadModel(model);
            if (fillConnectorSlots)
            {
                foreach (var connector in Connectors)
                {
                    ConnectNextSegment(connector, assetPath, true, true);
                }
            }
            return loaded;
        }
        Model.Value = null;
        return null;
    }

    public static ConnectorContainer GetContainer(Transform connector)
    {
        return connector != null ? connector.GetComponent<ConnectorContainer>() : null;
    }

    public static bool IsFilled(Transform connector)
    {
        var container = GetContainer(connector);
        return container != null ? container.Filled.Value : false;
    }

    public static bool IsAttached(Transform connector)
    {
        var container = GetContainer(connector);
        return container != null ? container.Attached.Value : false;
    }

    /// <summary>
    /// This matches only names that end with the type name: "Connector_Core" matches Core, but
    /// "Connector_Core_2" does not, even though it passed the connector filter.
    /// </summary>
    public IEnumerable<Transform> GetConnectors(ModelSegmentType type)
    {
        return Connectors.AsSafeEnumerable().Where(x => x.name.EndsWith(type.ToString(), StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Returns the first enum value, in Enum.GetValues order, whose name appears anywhere in the
    /// connector name (ignoring case); with no match, FirstOrDefault gives the enum's zero value.
    /// </summary>
    public static ModelSegmentType GetConnectorType(Transform connector)
    {
        return Enum.GetValues(typeof (ModelSegmentType)).Cast<ModelSegmentType>().Where(
            t =>
                CultureInfo.InvariantCulture.CompareInfo.IndexOf(
                    connector.name, t.ToString(), CompareOptions.IgnoreCase) >= 0).FirstOrDefault();

    }

    /// <summary>
    /// Names that contain no enum name are treated as Core.
    /// </summary>
    public static ModelSegmentType GetPrefabType(Transform prefab)
    {
        var type = GetPrefabType(prefab.name);
        return type ?? ModelSegmentType.Core;
    }

    /// <summary>
    /// Returns null when the name contains no enum name, so callers can tell "no type" apart from
    /// Core.
    /// </summary>
    public static ModelSegmentType? GetPrefabType(string prefab)
    {
        return Enum.GetValues(typeof (ModelSegmentType)).Cast<ModelSegmentType>().Select(x => (ModelSegmentType?) x).Where(
            t =>
                CultureInfo.InvariantCulture.CompareInfo.IndexOf(prefab, t.ToString(), CompareOptions.IgnoreCase) >= 0).FirstOrDefault();
    }

    /// <summary>
    /// Any existing segment is disconnected first, so a null prefab just empties the connector. The
    /// child segment lives on the connector's own GameObject and shares this segment's cache
    /// holder, sprite settings and asset path. Setting Parent adds it to Children.
    /// </summary>
    public Transform ConnectSegment(Transform connector, Transform prefab, ModelSegmentSpecification specification = null)
    {
        DisconnectSegment(connector);

        if (prefab == null)
        {
            return null;
        }

        var segment = connector.GetComponent<ModelSegment>();
        if (segment == null)
        {
            segment = connector.gameObject.AddComponent<ModelSegment>();
            segment.CacheHolder = Root.CacheHolder;
            segment.writeCacheIfMissing = false;
            segment.spriteSettings = this.spriteSettings;
            segment.ParentConnector.Value = connector;
        }

        var container = connector.GetComponent<ConnectorContainer>();
        if (container != null)
        {
            container.Filled.Value = true;
        }

        segment.prefabAssetPath = prefabAssetPath;
        segment.Parent.Value = this;
        segment.type.Value = GetConnectorType(connector);
        var loadedPrefab = segment.LoadModel(prefab, true, specification);

        // The new model's renderers are hidden in the frame it is instantiated and switched back
        // on one frame later; renderers destroyed in between are skipped.
        Observable.Return(loadedPrefab.GetComponentsInChildren<MeshRenderer>()).Do(x => x.Where(y => y != null && y.gameObject != null).ToList().ForEach(y =>
        {
            y.enabled = false;
        })).DelayFrame(1).Subscribe(x => x.Where(y => y != null && y.gameObject != null).ToList().ForEach(y =>
        {
            y.enabled = true;
        })).AddTo(this);

        _onChildSegmentConnected.OnNext(segment);
        return loadedPrefab;
    }

    /// <summary>
    /// Does something only when the connector holds a segment with a model. Steps: clear Filled;
    /// raise disconnecting while the segment is intact; destroy the model immediately so nested
    /// child segments disappear now; remove the segment from its parent's Children, which clears
    /// its Parent; destroy the component; then raise disconnected with the former parent captured
    /// beforehand.
    /// </summary>
    public void DisconnectSegment(Transform connector)
    {
        var segment = connector.GetComponent<ModelSegment>();
        if (segment != null && segment.Model.Value)
        {
            var container = connector.GetComponent<ConnectorContainer>();
            if (container != null && container.sprite != null)
            {
                container.Filled.Value = false;
            }
            var parent = segment.Parent.Value;
            _onChildSegmentDisconnecting.OnNext(segment);
            DestroyImmediate(segment.Model.Value.gameObject);
            segment.Model.Value = null;
            if (segment.Parent.Value != null)
            {
                segment.Parent.Value.Children.Remove(segment);
            }
            DestroyImmediate(segment);
	        _onChildSegmentDisconnected.OnNext(parent);
        }
    }

    /// <summary>
    /// The new child segment sits on the connector itself, so the filling loop walks that child's
    /// connectors and recurses into each. For an empty connector with random off, the first prefab
    /// of the type is picked.
    /// </summary>
    public Transform ConnectNextSegment(Transform connector, string assetPath, bool fillConnectorSlots = false, bool random = true)
    {
        var type = GetConnectorType(connector);
        var currentPrefabName = GetCurrentPrefab(connector);

        var newSegment = ConnectSegment(connector, PickPrefab(assetPath, currentPrefabName, type, random));

        if (newSegment != null && fillConnectorSlots)
        {
            ModelSegment parentSegment = connector.GetComponent<ModelSegment>();
            if (parentSegment != null)
            {
                foreach (var newConnector in parentSegment.Connectors)
                {
                    parentSegment.ConnectNextSegment(newConnector, assetPath, true, random);
                }
            }
        }

        return newSegment;
    }

    /// <summary>
    /// Searches the whole tree for the segment whose Connectors list contains the connector.
    /// </summary>
    public ModelSegment GetConnectorParentSegment(Transform connector)
    {
        return Root.GetAllSegments().FirstOrDefault(x => x.Connectors.Contains(connector));
    }

    public static ModelSegment GetCurrentSegment(Transform connector)
    {
        return connector != null ? connector.GetComponent<ModelSegment>() : null;
    }

    /// <summary>
    /// Returns the model name of the segment on the connector, or null when there is no segment or
    /// no model; thanks to the rename in LoadModel, this equals the prefab name.
    /// </summary>
    public static string GetCurrentPrefab(Transform connector)
    {
        return connector != null && connector.GetComponent<ModelSegment>() != null && connector.GetComponent<ModelSegment>().Model != null && connector.GetComponent<ModelSegment>().Model.Value != null ? connector.GetComponent<ModelSegment>().Model.Value.name : null;
    }

    public static bool IsEmpty(Transform connector)
    {
        return GetCurrentPrefab(connector) == null;
    }

    /// <summary>
    /// Orders (original index, name) pairs. For example, with prioritize [x,y], deprioritize [z],
    /// every part unlocked, and input [z,a,y,x], the result is x, y, then a (not deprioritized,
    /// index -1) before z (index 0).
    /// </summary>
    public class PrefabSorter : IComparer<Tuple<int, string>>
    {
        private readonly string[] prioritize;
        private readonly string[] deprioritize;
        private readonly IEnumerable<string> unlockedParts;
        private readonly IEnumerable<string> newParts;

        /// <summary>
        /// Null or empty arrays on this segment fall back to Root's. The unlocked set is the
        /// PartsManager list plus sortAsIfUnlocked.
        /// </summary>
        public PrefabSorter(ModelSegment segment, IEnumerable<string> sortAsIfUnlocked = null, IEnumerable<string> sortAsIfNew = null)
        {
            prioritize = segment.prioritizePrefabs != null && segment.prioritizePrefabs.Length > 0 ? segment.prioritizePrefabs : segment.Root.prioritizePrefabs;
            deprioritize = segment.deprioritizePrefabs != null && segment.deprioritizePrefabs.Length > 0 ? segment.deprioritizePrefabs : segment.Root.deprioritizePrefabs;
            unlockedParts = new HashSet<string>(PartsManager.Instance.getAllUnlockedParts().Select(x => x.fileName).Concat(sortAsIfUnlocked != null ? sortAsIfUnlocked : Enumerable.Empty<string>()));
            newParts = new HashSet<string>(unlockedParts.Concat(sortAsIfNew != null ? sortAsIfNew : Enumerable.Empty<string>()).Where(x => PartsManager.Instance.isPartNew(x, segment.creationTime)));
        }

        /// <summary>
        /// Maps the -1 "not found" result to int.MaxValue, so unlisted names sort after every
        /// prioritized one.
        /// </summary>
        private static int NegMax(int i)
        {
            return i < 0 ? int.MaxValue : i;
        }

        public int Compare(Tuple<int, string> x, Tuple<int, string> y)
        {
            var _new = 0;
            // Negating the bool comparison puts unlocked first: true.CompareTo(false) is 1, which
            // becomes -1, so x precedes y.
            var _unlocked = ModelSegment.PARTS_ORDER_UNLOCKED_FIRST ? -unlockedParts.Contains(x.Item2).CompareTo(unlockedParts.Contains(y.Item2)) : 0;
            var _prioritize1 = NegMax(Array.IndexOf(prioritize, x.Item2));
            var _prioritize2 = NegMax(Array.IndexOf(prioritize, y.Item2));
            var _deprioritize1 = Array.IndexOf(deprioritize, x.Item2);
            var _deprioritize2 = Array.IndexOf(deprioritize, y.Item2);
            var prioritizeCompare = _prioritize1.CompareTo(_prioritize2);
            var deprioritizeCompare = _deprioritize1.CompareTo(_deprioritize2);

            if (_new != 0)
            {
                return _new;
            }
            if (_unlocked != 0)
            {
                return _unlocked;
            }
            if (prioritizeCompare != 0)
            {
                return prioritizeCompare;
            }
            if (deprioritizeCompare != 0)
            {
                return deprioritizeCompare;
            }
            // The original position is the last tie-breaker, so equally ranked prefabs keep their
            // listed order.
            return x.Item1.CompareTo(y.Item1);
        }
    }

    /// <summary>
    /// Pipeline: list names of the type, optionally keep only unlocked parts, drop names without a
    /// blueprint sprite for non-Core types (grouped so one database is fetched per type), then sort
    /// with PrefabSorter.
    /// </summary>
    public IList<string> ListPrefabs(ModelSegmentType type, bool includeLockedParts = true, bool includeWithoutBlueprints = false, IEnumerable<string> sortAsIfNew = null, IEnumerable<string> sortAsIfUnlocked = null)
    {
        InitCache();
        var prefabs = ListPrefabs(prefabAssetPath, type);
        if (!includeLockedParts)
        {
            prefabs = FilterPrefabs(prefabs, type);
        }
        if (!includeWithoutBlueprints && type != ModelSegmentType.Core)
        {
            prefabs = prefabs.GroupBy(x => GetPrefabType(x)).SelectMany(x =>
            {
                BlueprintSpriteDatabase db = BlueprintSpriteDatabase.GetInstance(x.Key, false, true, true);
                return x.Where(y => db[y] != null);
            }).ToList();
        }
        return ReorderPrefabs(prefabs, sortAsIfUnlocked, sortAsIfNew);
    }

    private IList<string> FilterPrefabs(IList<string> prefabs, ModelSegmentType type)
    {
        return prefabs.AsSafeEnumerable().Where(prefab => PartsManager.Instance.getAllUnlockedPartsOfType(type).Select(part => part.fileName).Contains(prefab)).ToList();
    }

    /// <summary>
    /// Each name is paired with its position, which PrefabSorter uses as the final key.
    /// </summary>
    private IList<string> ReorderPrefabs(IList<string> prefabs, IEnumerable<string> sortAsIfUnlocked = null, IEnumerable<string> sortAsIfNew = null)
    {
        return prefabs.Index().ToList().OrderBy(x => x, new PrefabSorter(this, sortAsIfUnlocked, sortAsIfNew)).Select(x => x.Item2).ToList();
    }

    /// <summary>
    /// After a cache miss every prefab in the folder was loaded, so unused assets are unloaded
    /// afterwards.
    /// </summary>
    private static IList<string> ListPrefabs(string assetPath, ModelSegmentType type)
    {
        var miss = false;
        var prefabs = ListPrefabs(assetPath, type, out miss);
        if (miss)
        {
            Resources.UnloadUnusedAssets();
        }
        return prefabs;
    }

    /// <summary>
    /// cacheMiss is true when the path has no entry in PREFAB_CACHE; in that case every prefab
    /// under the path is loaded and typed by name for this call.
    /// </summary>
    private static IList<string> ListPrefabs(string assetPath, ModelSegmentType type, out bool cacheMiss)
    {
        Tuple<string, ModelSegmentType>[] found;
        cacheMiss = !PREFAB_CACHE.TryGetValue(assetPath, out found);

        // Try to retrieve from cache first.
        if (!PREFAB_CACHE.TryGetValue(assetPath, out found))
        {
            var prefabs = Resources.LoadAll<Transform>(assetPath);
            found = prefabs.AsSafeEnumerable().Select(x => Tuple.Create(x.name, GetPrefabType(x))).ToArray();
        }

        return found.Where(x => x.Item2 == type).Select(x => x.Item1).ToList();
    }

    private static void DebugColors(Transform[] transforms)
    {
        var debug = String.Join("\n", ModelSegmentColorScheme.ExtractPalette(transforms.SelectMany(x => x.GetComponentsInChildren<MeshRenderer>(true)).ToList().ToArray(), int.MaxValue, false, null, null, ModelSegmentColorScheme.DEFAULT_COLOR_TRANSFORMER).Select(x =>
        {
            // Each channel is padded to two hex digits: 10 formats as "A", becomes "00A", and
            // keeps the last two characters, "0A".
            var red = "00" + x.OriginalColor.r.ToString("X");
            var green = "00" + x.OriginalColor.g.ToString("X");
            var blue = "00" + x.OriginalColor.b.ToString("X");
            var hex = (red.Substring(red.Length - 2) + green.Substring(green.Length - 2) + blue.Substring(blue.Length - 2)).ToLowerInvariant();
            return "Material Name: " + x.MaterialName + " \tImported color: " + hex + " \tReplace with: " + x.BrickColor.ToString() + "\n";
        }).ToList().ToArray());
        Debug.Log(debug);
    }

    /// <summary>
    /// Unity's Resources.Load returns null when no asset exists at "assetPath/prefabName".
    /// </summary>
    public static Transform LoadPrefab(string assetPath, string prefabName)
    {
        var transform = Resources.Load<Transform>(assetPath + "/" + prefabName);
        Resources.UnloadUnusedAssets();
        return transform;
    }

    /// <summary>
    /// The load starts when this method is called, not on subscription, because the argument is
    /// evaluated at once. Last waits for the async request to finish before the asset is cast;
    /// either way, unused assets are unloaded once the value arrives.
    /// </summary>
    public static IObservable<Transform> LoadPrefabAsync(string assetPath, string prefabName, bool async = true)
    {
        return Observable.Do(
            async
                ? AsyncOperationRx.ToAsyncOperationObservable(
                    Resources.LoadAsync<Transform>(assetPath + "/" + prefabName)
                        ).Last().Select(x => x.asset as Transform)
                : Observable.Return(Resources.Load<Transform>(assetPath + "/" + prefabName))
            , x => Resources.UnloadUnusedAssets());
    }

    /// <summary>
    /// With random off, the next name after the current one is chosen. For [a,b,c]: current b gives
    /// index 2, so c; current c gives index 3, which is past the end, so null; an unknown or null
    /// current gives the FirstOrDefault zero, so a. Random.Range excludes its upper bound, so every
    /// index is reachable.
    /// </summary>
    private static Transform PickPrefab(string assetPath, string currentPrefabName, ModelSegmentType type, bool random = false)
    {
        bool cacheMiss;
        var prefabs = ListPrefabs(assetPath, type, out cacheMiss);
        if (prefabs.Count == 0)
        {
            return null;
        }

        string found;
        if (random)
        {
            found = prefabs.ElementAt(Random.Range(0, prefabs.Count));
        }
        else
        {
            var index = prefabs.Index().Where(x => x.Item2 == currentPrefabName).Select(x => x.Item1 + 1).FirstOrDefault();
            if (index >= prefabs.Count)
            {
                return null;
            }
            found = prefabs[index];
        }
        var transform = LoadPrefab(assetPath, found);
        if (cacheMiss)
        {
            Resources.UnloadUnusedAssets();
        }
        return transform;
    }

    /// <summary>
    /// Set never removes a matching prefab; Toggle removes it when it is already present. Both use
    /// the synchronous path, so the work finishes during Subscribe.
    /// </summary>
    public void SetConnectorPrefab(Transform connector, string prefab)
    {
        ToggleConnectorPrefabAsync(connector, prefab, false, false).Subscribe();
    }

    public void ToggleConnectorPrefab(Transform connector, string prefab, bool toggle = true)
    {
        ToggleConnectorPrefabAsync(connector, prefab, toggle, false).Subscribe();
    }

    public IObservable<Unit> SetConnectorPrefabAsync(Transform connector, string prefab, bool async = true)
    {
        return ToggleConnectorPrefabAsync(connector, prefab, false, async);
    }

    /// <summary>
    /// The work is deferred until subscription. A null prefab disconnects. A different prefab is
    /// loaded and connected (ConnectSegment disconnects first anyway); in async mode the old
    /// segment is removed before loading, so the connector stays empty while the load runs. The
    /// same prefab with toggle set disconnects; without toggle nothing changes. Switch flattens the
    /// inner load.
    /// </summary>
    public IObservable<Unit> ToggleConnectorPrefabAsync(Transform connector, string prefab, bool toggle = true, bool async = true)
    {
        return Observable.Return(Unit.Default).Select(unit =>
                {
                    var parent = Root.GetAllSegments().FirstOrDefault(y => y.Connectors.Contains(connector));
                    if (parent != null && connector != null)
                    {
                        if (prefab == null)
                        {
                            parent.DisconnectSegment(connector);
                        }
                        else if (GetCurrentPrefab(connector) != prefab)
                        {
                            if (async)
                            {
                                parent.DisconnectSegment(connector);
                            }
                            return (async
                                    ? LoadPrefabAsync(parent.prefabAssetPath, prefab)
                                    : Observable.Return(LoadPrefab(parent.prefabAssetPath, prefab)))
                                .Do(x => parent.ConnectSegment(connector, x, null))
                                .AsUnitObservable();
                        }
                        else if (toggle)
                        {
                            parent.DisconnectSegment(connector);
                        }
                    }
                    return Observable.Return(Unit.Default);
                }
            ).Switch();
    }

    /// <summary>
    /// Disposes the two switchable inner subscriptions and completes the listed subjects so their
    /// subscribers receive OnCompleted.
    /// </summary>
    private void OnDestroy()
    {
        if (_connectorSpriteAlphaInheritedSubscription != null)
        {
            _connectorSpriteAlphaInheritedSubscription.Dispose();
            _connectorSpriteAlphaInheritedSubscription = null;
        }
        if (_selectedSubscription != null)
        {
            _selectedSubscription.Dispose();
            _selectedSubscription = null;
        }

        _selectedSubject.OnCompleted();
        _onChildModelLoaded.OnCompleted();
	    _onChildModelUnloading.OnCompleted();
		_onChildModelUnloaded.OnCompleted();
        _onChildSegmentConnected.OnCompleted();
        _onChildSegmentDisconnecting.OnCompleted();
        _onChildSegmentDisconnected.OnCompleted();
        _onModelLoaded.OnCompleted();
        _onSegmentConnected.OnCompleted();
        _onSegmentDisconnecting.OnCompleted();
        _onSegmentDisconnected.OnCompleted();
        _onConnectorSelected.OnCompleted();
        _onConnectorDeselected.OnCompleted();
        _onContainerAttached.OnCompleted();
        _onContainerDetached.OnCompleted();
        _onColorSchemeChanged.OnCompleted();
    }

    /// <summary>
    /// Only when a sprite prefab is configured and a texture entry matches the connector's type:
    /// the container is reused or added, linked to this segment, and given a new sprite instance at
    /// the connector's origin. Its selectable flag comes from BlueprintPicker.
    /// </summary>
    private void SetupSprite(Transform connector)
    {
        if (spriteSettings.prefab != null)
        {
            var connectorType = GetConnectorType(connector);
            var typeSprite = spriteSettings.connectorTextures.Where(x => x.type == connectorType).Select(x => (ModelTypeSprite?) x).FirstOrDefault();
            if (typeSprite != null)
            {
                var container = connector.GetComponent<ConnectorContainer>() ??
                                connector.gameObject.AddComponent<ConnectorContainer>();
                container.parentSegment = this;
                container.typeSprite = typeSprite.Value;
                container.settings = spriteSettings;
                container.sprite = Instantiate(spriteSettings.prefab);
                container.sprite.name = "Connector Sprite (" + type + ")";
                container.sprite.transform.parent = connector.transform;
                container.sprite.transform.localPosition = Vector3.zero;
                container.selectable = BlueprintPicker.HasSelectableBlueprints(this, connectorType);
            }
        }
    }

    /// <summary>
    /// Attach and detach events are pushed into every segment's own subject, starting from Root.
    /// </summary>
    public void NotifyAttached(ConnectorContainer container)
    {
        Root.GetAllSegments().ToList().ForEach(segment => segment._onContainerAttached.OnNext(container));
    }

    public void NotifyDetached(ConnectorContainer container)
    {
        Root.GetAllSegments().ToList().ForEach(segment => segment._onContainerDetached.OnNext(container));
    }

    /// <summary>
    /// Every segment in the tree receives the event, so SelectedConnector on every segment follows
    /// the tree-wide selection.
    /// </summary>
    public void NotifySelected(ModelSegment segment, Transform connector)
    {
        GetAllSegments().ToList().ForEach(x => x._onConnectorSelected.OnNext(Tuple.Create(segment, connector)));
    }

    public void NotifyDeselected(ModelSegment segment, Transform connector)
    {
        GetAllSegments().ToList().ForEach(x => x._onConnectorDeselected.OnNext(Tuple.Create(segment, connector)));
    }

    /// <summary>
    /// Does nothing when there is no scheme or the palette is empty. Only renderers whose nearest
    /// ModelSegmentColorScheme is the active scheme are recolored, so subtrees carrying their own
    /// scheme keep their colors.
    /// </summary>
    public void ApplyColorScheme(float transitionDuration = 0)
    {
            var scheme = ActiveColorScheme;
            var palette = scheme != null ? scheme.Palette : null;
            if (palette == null || palette.Length == 0)
            {
                return;
            }
            var allRenderers = GetComponentsInChildren<MeshRenderer>();
            var adjacentRenderers = allRenderers.Where(x => TransformAncestry.GetAncestors(x.transform).Select(y => y.GetComponent<ModelSegmentColorScheme>()).FirstOrDefault(y => y != null) == scheme).ToArray();
            ModelSegmentColorScheme.ApplyPalette(adjacentRenderers, palette, scheme.MaterialCache, transitionDuration);
	}
}
