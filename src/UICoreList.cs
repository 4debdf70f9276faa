/*
 * Shows the available cores as a horizontally scrolling strip of UI items, each paired with a 3D
 * core model. StartReactive builds parallel index-aligned lists: prefab names, new and locked
 * flags, UI items, core wrappers and lock images. Start then recomputes the 3D layout and scroll
 * sound at most once per frame while scroll or zoom changes, but only while the builder is
 * inactive or the picker is active. UpdatePositioning projects each item's screen position into
 * the scene. Clicking the centred item while picking accepts the selection; clicking any other
 * item snaps to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LinqTools;
using MoreLinq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UICoreList : MonoBehaviour
{
    public const bool SHOW_LOCKED_CORES = true;
    public const float LOCKED_CORE_ALPHA = 0.725f;
    /// <summary>
    /// The RGB is the tint for locked cores, and the alpha is the weight LoadCore uses to blend
    /// each material colour toward that tint.
    /// </summary>
    public static readonly Color LOCKED_CORE_COLORIZE = new Color(0.06f, 0.145f, 0.25f, LOCKED_CORE_ALPHA);

    /// <summary>
    /// Substring that marks a core's connectors variant; ListCorePrefabs strips it to find the base
    /// name shared by variants.
    /// </summary>
    public const string FREE_BUILD_CORES_NAME = "_Connectors";

    private const bool DEBUG_SHOW_ALL_CORES = false;
    public const float FLING_THRESHOLD = 0.05f;
    private const float SNAP_FILTER_ALPHA = 0.05f;


    public Camera m_camera = null;
    /// <summary>
    /// Falls back from the assigned camera to a Camera on this object, then to Camera.main.
    /// </summary>
    protected Camera Camera { get { return m_camera != null ? m_camera : GetComponent<Camera>() != null ? GetComponent<Camera>() : Camera.main; } }

    [DemandComponent]
    public SnapScrollList snapScrollList;
    [DemandComponent]
    public CoreSelectionTransition transition;
    [DemandComponent]
    public ModelSegment modelRoot;

    public RectTransform coreItemPrefab;
    public ScrollRect scrollContainer;
    public HorizontalLayoutGroup scrollContents;

    public Transform coreContainer;
    public Transform coreWrapperPrefab;
    public float coreScale = 50;
    public float coreDistance = 50;
    public float zoomZOffset = 75f;
    public float coreZOffset = 7.5f;
    public Vector3 coreOffset = Vector3.zero;
    public Vector3 coreOffsetAbs = Vector3.zero;
    public Vector3 coreRotation = Vector3.zero;
    private Vector3 _prevCoreRotation;
    private Quaternion _prevCoreRotationQuaternion;
    public Quaternion CoreRotationQuaternion
    {
        get
        {
            // Caches the Euler conversion and recomputes it only when coreRotation differs from
            // the last value seen here.
            if (_prevCoreRotation != coreRotation)
            {
                _prevCoreRotation = coreRotation;
                _prevCoreRotationQuaternion = Quaternion.Euler(coreRotation);
            }
            return _prevCoreRotationQuaternion;
        }
    }

    /// <summary>
    /// These lists share one index per core: prefabs[i] is the name behind items[i], cores[i],
    /// locked[i], isNew[i] and lockIndicators[i].
    /// </summary>
    public IList<string> prefabs { get; private set; }
    public IList<RectTransform> items { get; private set; }
    public IList<Transform> cores { get; private set; }
    public IList<bool> locked { get; private set; }
    public IList<bool> isNew { get; private set; }
    public IList<Image> lockIndicators { get; private set; } 

    private DateTime coreListStartTime = DateTime.UtcNow;


    public Button _leftArrow;
    public Button _rightArrow;
    
    private Quaternion _baseRotation;

    public CanvasGroup m_indicatorNew;
    public TextMeshProUGUI m_indicatorText;

    public ReactiveTouchLowPassFilter touchLowPassFilter;
    
    IReadOnlyReactiveProperty<int> _currentItem;
    public IReadOnlyReactiveProperty<int> CurrentItem
    {
        get
        {
            if (_currentItem == null)
            {
                // Created lazily from the scroll list's index stream, so snapScrollList must be
                // assigned before first access.
                _currentItem = snapScrollList.CurrentItemIndex.ToReadOnlyReactiveProperty();
            }
            return _currentItem;
        }
    }

    public GameObject editor;
    public GameObject schemeEditor;

    public MissionsBuilderController missionsController;

    AudioSource audioSource;

    void Start()
    {
        StartReactive();

        // Emits when the builder is inactive or the picker is active; Switch drops the scroll/zoom
        // trigger whenever that turns false.
        Observable.Switch(transition.BuilderActive.CombineLatest(transition.PickerActive, (l, r) => !l || r).DistinctUntilChanged().Select(x => {
            if (x)
            {
                var trigger = Observable.CombineLatest(snapScrollList.ScrollRect.OnValueChangedAsObservable().AsUnitObservable(), transition.Zoom, (l, r) => l);
                // SampleFrame limits repositioning to at most once per Update frame, however many
                // scroll and zoom events arrive.
                return trigger.SampleFrame(1, FrameCountType.Update);
            }
            else
            {
                return Observable.Empty<Unit>();
            }
        })).Merge(Observable.EveryUpdate().AsUnitObservable().Take(1)).Subscribe(_ =>
        {
            UpdateSound();
            UpdatePositioning();
        }).AddTo(this);
        snapScrollList.CurrentItemTransform.Subscribe(_ =>
        {
            UpdateArrows();
        }).AddTo(this);

        audioSource = SoundManager.instance.getAudioSource(SoundEvent.BUILDER_NAV_CORES);
        // The clip starts silent; UpdateSound raises its volume with scroll speed.
        audioSource.Play();
        audioSource.volume = 0;
    }

    protected virtual void StartReactive()
    {
        // Read from the prefab before any instantiation; UpdatePositioning applies per-item
        // rotation on top of it.
        _baseRotation = coreWrapperPrefab.transform.localRotation;

        prefabs = ListCorePrefabs().AsList();
        // A part counts as new only when no mission is running.
        isNew = prefabs.Select(x => PartsManager.Instance.isPartNew(x, coreListStartTime) && GameStateManager.instance.currentMission == null).AsList();
        locked = prefabs.Select(x => PartsManager.Instance.isPartLocked(x)).AsList();

        items = prefabs.Index().Select(pair =>
        {
            var item = GameObject.Instantiate(coreItemPrefab.gameObject).GetComponent<RectTransform>();
            item.SetParent(scrollContents.transform, false);
            item.transform.localScale = Vector3.one;
            item.GetComponentInChildren<Text>().text = pair.Item2;
            item.GetComponentInChildren<Text>().enabled = editor != null && editor.activeSelf;
            item.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ =>
            {
                // Only a click on the centred item while picking accepts; it first marks every new
                // prefab in the list as displayed.
                if (pair.Item1 == CurrentItem.Value && transition.PickerActive.Value)
                {
                    PartsManager.Instance.markAsDisplayed(prefabs.Zip(isNew, (a, b) => new { prefab = a, isNew = b }).Where(z => z.isNew).Select(z => z.prefab).ToArray());
                    transition.Accept();
                }
                else
                {
                    snapScrollList.Snap(pair.Item1);
                }
            }).AddTo(this);
            return item;
        }).AsList();
        cores = prefabs.Select(prefab =>
        {
            var core = GameObject.Instantiate(coreWrapperPrefab);
            LoadCore(core, prefab);
            return core;
        }).AsList();

        // Each item's child Image whose name contains "Locked" is moved to the nearest Canvas
        // among its ancestors. There its anchors can be set in viewport coordinates.
        lockIndicators = prefabs.Zip(items, (a, b) => new { a, b }).Index().Select(entry =>
        {
            var index = entry.Item1;
            var item = entry.Item2.b;

            var lockedImage = item.GetComponentsInChildren<Image>().Where(x => x.name.Contains("Locked")).FirstOrDefault();
            lockedImage.rectTransform.SetParent(item.transform.GetAncestors().Select(x => x.GetComponent<Canvas>()).Where(x => x != null).FirstOrDefault().transform, false);
            lockedImage.enabled = locked.ElementAt(index);
            return lockedImage;
        }).ToArray();

        // New indicator handling
        snapScrollList.TargetItemIndex.Throttle(TimeSpan.FromSeconds(0.125f)).Select(x => isNew.Skip(x).FirstOrDefault() ? 1f : 0f).DistinctUntilChanged().Interpolate(0.25f, x => Mathf.SmoothStep(0, 1, x), 0).Select(x => Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.1f, 0.9f, x))).DistinctUntilChanged().Subscribe(x =>
        {
            m_indicatorNew.alpha = x;
        }).AddTo(this);

        // Entry number handling
        snapScrollList.TargetItemIndex.Throttle(TimeSpan.FromSeconds(0.25f)).Select(x => string.Format("{0}/{1}", x + 1, prefabs.Count)).Do(x => m_indicatorText.enabled = true).Subscribe(x =>
        {
            m_indicatorText.text = x;
        }).AddTo(this);


        ScrollAutoLayoutFix.ReLayout(GetComponentInChildren<ScrollRect>());

        // The initial snap to the first item waits one frame, so it comes after the relayout
        // above.
        Observable.Return(Unit.Default).DelayFrame(1).Subscribe(x =>
        {
            snapScrollList.Snap(0, true);
        }).AddTo(this);
    }

    List<String> ListCorePrefabs()
    {
        var coresAll = modelRoot.ListPrefabs(ModelSegmentType.Core);

        // Outside both editors, only one variant per base name is listed.
        if (!schemeEditor.activeSelf && !editor.activeSelf)
        {
            //filter so that there is only 1 version of each core in viable results.
            //if mission required the connectors version, then the equavilant connectorsless core should not show in the list

            var mission = missionsController != null? missionsController.CurrentMission.Value : null;
            var missionPrefab = mission != null && mission.startSpecification != null && mission.startSpecification.Core != null? mission.startSpecification.Core.Model : null;


            // Each group picks the mission's start core if present, else the connectors variant,
            // else any. E.g. "CoreA" and "CoreA_Connectors" give "CoreA_Connectors" unless the
            // mission starts with "CoreA".
            var coresUnique = coresAll.Select(x => new {
                prefab = x,
                baseName = x.Replace(FREE_BUILD_CORES_NAME, String.Empty),
                hasConnectors = x.Contains(FREE_BUILD_CORES_NAME)
            }).GroupBy(x => x.baseName).Select(x => x.Where(y => y.prefab == missionPrefab).Concat(x.Where(y => y.hasConnectors)).Concat(x).FirstOrDefault()).Select(x => x.prefab);


            coresAll = coresUnique.ToList();
        }

        return coresAll.ToList();
    }

    public void LoadCore(Transform wrapper, string prefab, ColorSchemeConfig config = null)
    {
        // Clears every descendant of the wrapper, but not the wrapper itself, before loading a new
        // model into it.
        wrapper.GetComponentsInChildren<Transform>(true).Where(x => x != wrapper).ToArray().ForEach(x => Destroy(x.gameObject));
        if(config == null) {
            config = ColorSchemeConfig.Load(null);
        }

        var core = GameObject.Instantiate(ModelSegment.LoadPrefab(modelRoot.prefabAssetPath, prefab));
        var renderers = core.GetComponentsInChildren<MeshRenderer>();
        ModelSegmentColorScheme.ExtractAndApplyPalette(renderers, config, prefab, ModelSegmentColorScheme.DEFAULT_COLOR_TRANSFORMER);

        core.parent = wrapper;
        wrapper.parent = coreContainer;
        core.localRotation = Quaternion.identity;
        core.localPosition = Vector3.zero;
        core.localScale = Vector3.one;


        var rot = wrapper.localRotation;
        // Sets the world rotation to the wrapper's local value while bounds are measured; the
        // local rotation is restored at the end.
        wrapper.rotation = rot;
        // Aggregate has no seed here, so the model needs at least one MeshRenderer or this throws.
        var bounds = renderers.Select(y => y.bounds).Aggregate((acc, it) =>
       {
           acc.Encapsulate(it);
           return acc;
       });
        // Shifts the model by the offset of its bounds centre from its pivot, so the visual centre
        // sits at the wrapper origin.
        core.position -= (bounds.center - core.position);

        // Reads the locked flag of this prefab from the parallel lists, so prefabs and locked must
        // be set first; a name not in the list counts as unlocked.
        if (prefabs.Zip(locked, (a, b) => new Tuple<string, bool>(a, b)).Where(x => x.Item1 == prefab).Take(1).Select(x => x.Item2).FirstOrDefault())
        {
            int transparentLayer = LayerMask.NameToLayer("Transparent Core");
            core.GetComponentsInChildren<Transform>().Select(x => x.gameObject).ForEach(x => x.gameObject.layer = transparentLayer);
            renderers.ForEach(renderer =>
           {
               renderer.materials = renderer.sharedMaterials.Select(x =>
                   {
                       var lockedMat = new Material(x);

                       // Keeps each material's alpha and blends RGB 72.5% toward the tint. White
                       // becomes about (0.32, 0.38, 0.46).
                       lockedMat.color = Color.Lerp(lockedMat.color, new Color(LOCKED_CORE_COLORIZE.r, LOCKED_CORE_COLORIZE.g, LOCKED_CORE_COLORIZE.b, lockedMat.color.a), LOCKED_CORE_COLORIZE.a);
                       return lockedMat;
                   }
               ).ToArray();
           });
        }
        wrapper.transform.localRotation = rot;
    }

    void UpdatePositioning()
    {
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var core = cores[i];
            var lockIndicator = lockIndicators[i];

            //////// core null causes scroll to stop.
            if (core == null || core.gameObject == null)
                continue;

            var screenPoint = RectTransformUtility.WorldToScreenPoint(null, item.transform.position);
            // posNormalized runs 0..1 across the screen width, and x maps it to -1..1.
            var posNormalized = screenPoint.x / Camera.pixelWidth;
            var x = posNormalized * 2 - 1;

            // The cosine term is 0 at screen centre and 1 at both edges. With the defaults, the
            // centre core sits at 50 and edge cores at 57.5.
            var distanceScale = coreDistance + (coreZOffset) * (0.5f + 0.5f * Mathf.Cos(Mathf.Clamp01(Mathf.Abs(posNormalized)) * Mathf.Sign(posNormalized) * Mathf.PI * 2));
            // At Zoom 1 the full zoomZOffset is added; at ZoomMax nothing is added.
            var distance = distanceScale + zoomZOffset * (1 - Mathf.InverseLerp(1, transition.ZoomMax.Value, transition.Zoom.Value));


            var pos = Camera.ScreenPointToRay(screenPoint).GetPoint(distance) + x * coreOffset + Mathf.Abs(x) * coreOffsetAbs;

            core.localPosition = pos;
            var rot = Quaternion.Slerp(Quaternion.identity, CoreRotationQuaternion, Mathf.Abs(x));
            // Cores left of centre turn the opposite way, mirroring the rotation.
            if (x < 0)
            {
                rot = Quaternion.Inverse(rot);
            }
            core.localRotation = _baseRotation * rot;

            lockIndicator.rectTransform.anchorMin = lockIndicator.rectTransform.anchorMax = Camera.WorldToViewportPoint(pos);

            // Only the item before the current one and up to two after it stay visible. E.g. with
            // current 3, indices 2 to 5.
            bool active = Mathf.Max(0, CurrentItem.Value - i) <= 1 && Mathf.Max(0, i - CurrentItem.Value) <= 2;

            // Toggles the wrapper's first child, the loaded model, and leaves the wrapper itself
            // active.
            core.transform.Cast<Transform>().First().gameObject.SetActive(active);
            lockIndicator.gameObject.SetActive(active);
        }
    }

    void UpdateSound() {
        float mag = snapScrollList.BaseVelocity.Value;

        // Scales scroll speed to a sound level: a speed of 1000 gives 1, and 250 gives 0.5 (pitch
        // clamped to 0.75, volume 0.5).
        mag = Mathf.Sqrt(Mathf.Abs(mag / 1000));

        float destPitch = Mathf.Clamp(mag, 0.75f, 1.25f);
        float destVolume = Mathf.Clamp(mag, 0, 1);

        // Lerping with deltaTime * 4 eases pitch and volume toward their targets instead of
        // jumping.
        audioSource.pitch = Mathf.Lerp(audioSource.pitch, destPitch, Time.deltaTime * 4);
        audioSource.volume = Mathf.Lerp(audioSource.volume, destVolume, Time.deltaTime * 4);

    }

    public void nextShip()
    {
        // Out-of-range indices are left to SnapScrollList.Snap.
        snapScrollList.Snap(snapScrollList.CurrentItemIndex.Value + 1);
    }

    public void prevShip()
    {
        snapScrollList.Snap(snapScrollList.CurrentItemIndex.Value - 1);
    }

    void UpdateArrows()
    {

        if (cores.Count > 1)
        {
            // The left arrow hides on the first item and the right arrow on the last; with zero or
            // one core both hide.
            _leftArrow.gameObject.SetActive(snapScrollList.CurrentItemIndex.Value != 0);
            _rightArrow.gameObject.SetActive(snapScrollList.CurrentItemIndex.Value != cores.Count - 1);

        }
        else
        {
            _leftArrow.gameObject.SetActive(false);
            _rightArrow.gameObject.SetActive(false);
        }


    }
}
