/*
 * Decides which connector icon or model segment lies under a screen point and drives the Selected
 * state of ConnectorContainers from touch, mouse, painting mode, blueprint picker and force
 * controller streams. GetConnectorAtPoint tests connector sprites in screen space and also
 * raycasts into the scene, walking up from the hit to a ModelSegment, then picks between the two
 * results by distance to the camera. StartReactive runs once from Start and wires every
 * subscription: clicks select or toggle containers, brief touches auto-select attached containers
 * into immediateSelectionContainer, and release streams clear that state again. The lazy reactive
 * properties read paintingController, blueprintPicker and touchHandler on first access, so these
 * must be assigned before Start. FixedUpdate fades the deselected sprite alpha while toggling is
 * allowed.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using MoreLinq;
using UniRx;
using UnityEngine;
using Tuple = UniRx.Tuple;

// Object intended for uniting both mouse and touch selection logic for model parts
// with different handling settings on public fields

public class ConnectorSelection : MonoBehaviour
{
    /// <summary>
    /// Lerp factor applied in each FixedUpdate to move targetAlpha toward 1 or 0; starting from 1
    /// with selection disabled, one step gives 1 - 0.11 = 0.89.
    /// </summary>
    public const float TARGET_FILTER_ALPHA = 0.11f;
    /// <summary>
    /// Second-stage lerp factor that moves the published alpha toward targetAlpha, so two filters
    /// are chained; from 1 toward 0.89 one step gives 1 + (0.89 - 1) * 0.185 ≈ 0.980.
    /// </summary>
    public const float FILTER_ALPHA = 0.185f;

    /// <summary>
    /// Optional; the Camera property falls back to Camera.main when this is unset.
    /// </summary>
    public Camera m_camera;
    /// <summary>
    /// When true, a click made while selectionEnabled is false only re-enables selection, and
    /// FixedUpdate fades the deselected sprite alpha.
    /// </summary>
    public bool allowToggleSelection;
    /// <summary>
    /// When true, a click flips the hit container's Selected value instead of only setting it.
    /// </summary>
    public bool atomicDeselectAndSelect;
    /// <summary>
    /// When true, every collider on a child MeshFilter of this object is enabled for the duration
    /// of a raycast, and the previous states are restored afterwards.
    /// </summary>
    public bool checkDisabledColliders;
    public bool selectionEnabled = true;
    public bool deselectOutside = true;
    public bool autoSelectPrefab = true;
    /// <summary>
    /// When true, a click on another connector is ignored while one is selected, unless it hits the
    /// selected container or the immediate-selection container.
    /// </summary>
    public bool requireDeselectFirst = true;
    public bool immediateSelection = true; // whether selection starts on click or on release
    public ForceController force;
    public PaintingModeController paintingController;
    public BlueprintPicker blueprintPicker;
    /// <summary>
    /// Container chosen by the brief-touch auto-selection; while it is non-null, icon filtering in
    /// GetConnectorAtPoint is relaxed and clicks look only at icons.
    /// </summary>
    private ReactiveProperty<ConnectorContainer> immediateSelectionContainer = new ReactiveProperty<ConnectorContainer> ();
    /// <summary>
    /// Selection that was active before the auto-selection took over; the click handler compares
    /// against it and clears it once a container is selected by click.
    /// </summary>
    private ReactiveProperty<ConnectorContainer> immediateSelectionPreviousContainer = new ReactiveProperty<ConnectorContainer> ();

    /// <summary>
    /// Keyed by connector name and holding the prefab currently placed on that connector; it is
    /// written after each model load.
    /// </summary>
    private Dictionary<string, string> _lastConnectorSelection = new Dictionary<string, string> ();
    /// <summary>
    /// Reused across raycasts: it is built on first use, then cleared and refilled, so it only ever
    /// holds the states from the latest call.
    /// </summary>
    private Dictionary<Collider, bool> _colliderEnabledCache;

    public ModelSegment modelRoot;
    public ReactiveTouch touchHandler;

    /// <summary>
    /// The visibility ray stops this far short of the connector, so geometry within 1.75 units in
    /// front of it does not count as blocking; a connector 10 units away is tested with an 8.25
    /// unit ray.
    /// </summary>
    private static float CONNECTOR_VISIBLE_Z_BIAS = 1.75f;
    /// <summary>
    /// An icon wins over a collider hit when its camera distance minus this bias is still smaller
    /// than the hit point's distance.
    /// </summary>
    public float connectorBiasZ = 0.35f;
    public float iconBiasZ = 1.00f;
    /// <summary>
    /// Added to the sprite's ScreenSize material vector before scaling by pixel height; the
    /// negative values shrink the clickable box.
    /// </summary>
    public Vector2 spriteClickPadding = new Vector2(-0.0125f, -0.0125f);
    /// <summary>
    /// First-stage filtered alpha, 1 for fully visible and 0 for hidden.
    /// </summary>
    private float targetAlpha = 1;

    #region Reactive properties

    private IReadOnlyReactiveProperty<bool> _selectionAllowed;
    /// <summary>
    /// True whenever painting mode is off; built lazily on the first read.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> SelectionAllowed {
        get {
            if (_selectionAllowed == null) {
                _selectionAllowed = (from x in paintingController.PaintMode select !x)
                    .ToReadOnlyReactiveProperty<bool> ();
            }
            return _selectionAllowed;
        }
    }

    private IReadOnlyReactiveProperty<bool> _reselectionAllowed;
    public IReadOnlyReactiveProperty<bool> ReselectionAllowed {
        get {
            if (_reselectionAllowed == null) {
                // Selection also requires the blueprint picker to be hidden.
                _reselectionAllowed = SelectionAllowed.CombineLatest (blueprintPicker.Visible, (sa, bp) => sa && !bp)
                    .ToReadOnlyReactiveProperty<bool> ();
            }
            return _reselectionAllowed;
        }
    }

    private IObservable<Vector2> _touchClick;
    public IObservable<Vector2> TouchClick {
        get {
            if (_touchClick == null) {
                _touchClick = touchHandler.Click
                    .AsObservable ();
            }
            return _touchClick;
        }
    }

    private IReadOnlyReactiveProperty<bool> _touchDown;
    public IReadOnlyReactiveProperty<bool> TouchDown {
        get {
            if (_touchDown == null) {
                // AnyDown values pass only while reselection is allowed; blocked values leave the
                // property at its last value.
                _touchDown = (from x in touchHandler.AnyDown where ReselectionAllowed.Value select x)
                    .ToReadOnlyReactiveProperty<bool> ();
            }
            return _touchDown;
        }
    }

    private IReadOnlyReactiveProperty<bool> _touchUp;
    public IReadOnlyReactiveProperty<bool> TouchUp {
        get {
            if (_touchUp == null) {
                _touchUp = touchHandler.TouchUp
                    .ToReadOnlyReactiveProperty<bool> ();
            }
            return _touchUp;
        }
    }

    private IReadOnlyReactiveProperty<bool> _touchActive;
    public IObservable<bool> TouchActive {
        get {
            if (_touchActive == null) {
                // False always passes, so the property can always return to inactive, while true
                // passes only while reselection is allowed.
                _touchActive = (from x in touchHandler.AnyActive where !x || ReselectionAllowed.Value select x)
                    .ToReadOnlyReactiveProperty<bool> ();
            }
            return _touchActive;
        }
    }

    #endregion

    protected Camera Camera { get { return m_camera != null ? m_camera : Camera.main; } }

    private void Start ()
    {
        StartReactive ();
    }

    public bool IsConnectorVisible (Transform connector)
    {
        // Colliders may be disabled at runtime, so they are switched on to make the ray see the
        // whole model.
        if (checkDisabledColliders) {
            var colliders = (from y in GetComponentsInChildren<MeshFilter> ().AsSafeEnumerable()
                            select y.GetComponent<Collider> () into y
                            where y != null
                            select y)
                .ToArray ();

            if (_colliderEnabledCache == null) {
                // The first call builds the cache; later calls clear and refill it.
                _colliderEnabledCache = colliders.ToDictionary (y => y, y => y.enabled);
            } else {
                _colliderEnabledCache.Clear ();
                colliders.ForEach (y => _colliderEnabledCache.Add (y, y.enabled));
            }

            colliders.ForEach (y => y.enabled = true);
        }

        var rayDirection = connector.position - Camera.transform.position;
        var targetDist = rayDirection.magnitude - CONNECTOR_VISIBLE_Z_BIAS; // distance to the target point
        var targetRay = new Ray (Camera.transform.position, rayDirection.normalized);

        // Any hit along the shortened ray means something stands between the camera and the
        // connector, so the connector counts as hidden.
        var hit = Physics.Raycast (targetRay, targetDist); // if there is something in the way before we even hit the icon

        if (checkDisabledColliders) {
            // Restores each collider's enabled state from before the raycast.
            _colliderEnabledCache.ForEach (y => y.Key.enabled = y.Value);
        }

        return !hit;
    }

    public Transform GetConnectorAtPoint (Vector2 position, out bool onShip, bool? onlyOnShip = null)
    {
        // Rejects connectors with no container or sprite, and filled ones unless immediate
        // selection is on and the container is not attached. Otherwise it does a screen-space box
        // test with ScreenSize as half-extents: ScreenSize 0.05 plus padding -0.0125 gives 0.0375,
        // times 1080 pixels gives 40.5, so the pointer must be within 40.5 px of the projected
        // connector on both axes.
        Func<Transform, bool> isUnderPointer = connector => {
            var container = connector.GetComponent<ConnectorContainer> ();
            if (
                container == null ||
                container.sprite == null ||
                (container.Filled.Value && (!immediateSelection || container.Attached.Value))
            ) {
                return false;
            }

            var screenPos = (Vector2)Camera.WorldToScreenPoint (connector.transform.position);
            var screenSize = ((Vector2)container.sprite.GetComponent<MeshRenderer> ().material.GetVector ("ScreenSize") + spriteClickPadding) * Camera.pixelHeight;
            if (Mathf.Abs (screenPos.x - position.x) <= screenSize.x && Mathf.Abs (screenPos.y - position.y) <= screenSize.y) {
                return true;
            }
            return false;
        };

        // Icons are skipped entirely when onlyOnShip is true. Otherwise all connectors are
        // candidates when nothing is selected or an immediate container exists, else only the
        // selected one. They are filtered by pointer and visibility and sorted nearest to the
        // camera first.
        var onIconTransforms = onlyOnShip.HasValue && onlyOnShip.Value ?
            Enumerable.Empty<Transform> () :
            (from connector in modelRoot.GetAllConnectors (false).AsSafeEnumerable()
                where modelRoot.SelectedConnector.Value == null ||
                modelRoot.SelectedConnector.Value == connector ||
                immediateSelectionContainer.Value != null
                where connector != null
                where isUnderPointer (connector)
                where IsConnectorVisible (connector)
                orderby Vector3.Distance (Camera.transform.position, connector.transform.position)
                select connector)
                .ToArray ();

        // The currently selected connector is preferred if it is under the pointer.
        var iconTransform = onIconTransforms
            .FirstOrDefault (x => x == modelRoot.SelectedConnector.Value);

        // find the nearest icon if the selected one is not among the icons at pointer
        if (iconTransform == null && onIconTransforms.Any ()) {
            // The pointer point takes the screen depth of the nearest candidate, so each
            // candidate's distance combines its pixel offset with its depth difference from that
            // candidate.
            var targetPoint = new Vector3 (position.x, position.y, Camera.WorldToScreenPoint (onIconTransforms.FirstOrDefault ().transform.position).z);
            iconTransform = (from x in onIconTransforms.AsSafeEnumerable()
                             orderby Vector3.Distance (targetPoint, Camera.WorldToScreenPoint (x.position))
                             select x)
                .FirstOrDefault ();
        }

        Transform otherTransform = null;
        // onShip stays false unless the raycast climbs to some ModelSegment, even one that cannot
        // be selected.
        onShip = false;

        // Same temporary collider enabling as in IsConnectorVisible, for the ship raycast below.
        if (checkDisabledColliders) {
            var colliders = (from y in GetComponentsInChildren<MeshFilter> ().AsSafeEnumerable()
                                select y.GetComponent<Collider> () into y
                                where y != null
                                select y)
                .ToArray ();

            if (_colliderEnabledCache == null) {
                _colliderEnabledCache = colliders.ToDictionary (y => y, y => y.enabled);
            } else {
                _colliderEnabledCache.Clear ();
                colliders.ForEach (y => _colliderEnabledCache.Add (y, y.enabled));
            }

            colliders.ForEach (y => y.enabled = true);
        }

        // search for an object to select
        RaycastHit hitInfo;
        if (Physics.Raycast (Camera.ScreenPointToRay (position), out hitInfo)) {
            if (onlyOnShip.HasValue ? onlyOnShip.Value : true) { // don't search if only icons are requested
                var element = hitInfo.transform;

                // Walks up the hierarchy from the hit collider and stops at the first ModelSegment
                // whose container has a sprite and is selectable.
                while (element != null) {
                    // search only for ship elements
                    var elem = element.GetComponent<ModelSegment> ();
                    if (elem != null) {
                        onShip = true;

                        // check if the container is selectable
                        var container = elem.GetComponent<ConnectorContainer> ();
                        if (container != null && container.sprite != null && container.selectable) {
                            // if the object is close enough, that we should select it regardless of selected connector (if the connector is not visible in front of it),
                            // perform the check and skip the search
                            if (
                                otherTransform == null ||
                                Vector3.Distance (Camera.transform.position, hitInfo.transform.position) < Vector3.Distance (Camera.transform.position, iconTransform.transform.position) - iconBiasZ
                            ) {
                                otherTransform = element;
                            }

                            break;
                        }
                    }

                    element = element.parent;
                }
            }
        }

        if (checkDisabledColliders) {
            // Restores collider states before any return below.
            _colliderEnabledCache.ForEach (y => y.Key.enabled = y.Value);
        }

        // if there is both a collider at pointer and some icons visible, get the closest one
        if (iconTransform != null && otherTransform != null) {
            // if one of elements are selected, keep it that way
            if (iconTransform == modelRoot.SelectedConnector.Value || otherTransform == modelRoot.SelectedConnector.Value) {
                return modelRoot.SelectedConnector.Value;
            }

            // Example: an icon 10 units away gives 10 - 0.35 = 9.65, which beats a hit point at
            // 9.8, so the icon is returned.
            if (Vector3.Distance (iconTransform.transform.position, Camera.transform.position) - connectorBiasZ < Vector3.Distance (hitInfo.point, Camera.transform.position)) {
                return iconTransform;
            } else {
                return otherTransform;
            }
        } else {
            // With only one candidate found, that one is returned; with none, the result is null.
            return iconTransform != null ? iconTransform : otherTransform;
        }
    }

    /// <summary>
    /// Each subscription is tied to this component's lifetime through AddTo.
    /// </summary>
    protected virtual void StartReactive ()
    {
        // deselect all when it's no longer allowed to do so
        SelectionAllowed
            .Where (x => !x)
            .Subscribe (x => DeselectAll ())
            .AddTo (this);

        // notify connector sprites about changes in selection mode
        SelectionAllowed
            .Subscribe (x => modelRoot.GetComponentsInChildren<ConnectorContainer> ().ForEach (y => y.SelectionAllowed.Value = x))
            .AddTo (this);

        // Any selection is cleared before a child model unloads.
        modelRoot.OnChildModelUnloading.Subscribe (x => DeselectAll ()).AddTo (this);

        // main connector click handling
        TouchClick.Subscribe (clickPosition => {
            bool onShip;
            // While an immediate container exists, false is passed, so only icons are searched and
            // the ship raycast is skipped.
            var transform = GetConnectorAtPoint (clickPosition, out onShip, immediateSelectionContainer.Value != null ? (bool?)false : null);

            // This click only restores selection and selects nothing.
            if (allowToggleSelection && !selectionEnabled) {
                selectionEnabled = true;
                return;
            }

            var container = transform == null ? null : transform.GetComponent<ConnectorContainer> ();
            // The check runs only when the hit is allowed by requireDeselectFirst; a miss, or a
            // blocked hit, falls to the deselectOutside branch.
            if (transform != null && (!requireDeselectFirst || modelRoot.SelectedConnector.Value == null || modelRoot.SelectedContainer.Value == container || modelRoot.SelectedContainer.Value == immediateSelectionContainer.Value)) {
                if (container != null && container.selectable) {
                    // With atomic toggling, a click on the container that was selected before the
                    // auto-selection skips the toggle. Turning a container on clears that
                    // remembered container.
                    if (atomicDeselectAndSelect && (!immediateSelection || immediateSelectionPreviousContainer.Value != container)) {
                        container.Selected.Value = !container.Selected.Value;
                        if (container.Selected.Value) {
                            immediateSelectionPreviousContainer.Value = null;
                        }
                    } else if (modelRoot.SelectedConnector.Value == null ||
                               (immediateSelection && immediateSelectionPreviousContainer.Value != container)) {
                        // A click selects outright when nothing is selected, or in immediate mode
                        // when the container differs from the remembered one.
                        container.Selected.Value = true;
                        immediateSelectionPreviousContainer.Value = null;
                    } else if (!immediateSelection) {
                        // In release mode, clicking a different container while one is selected
                        // only clears the selection.
                        DeselectAll ();
                    }
                }
            } else if (deselectOutside) {
                DeselectAll ();
            }
        })
            .AddTo (this);

        // automatically select connectors of flying prefabs if the touch is brief
        Observable
            .Merge (
                TouchDown.CombineLatest (touchHandler.CurrentPosition, (down, pos) => down ? pos : default(Vector2?)).Where (x => !touchHandler.MultiTouching.Value).Select (x => Tuple.Create (false, x)), // select only on lift-off when on mobile
                touchHandler.MultiTouching.ThrottleFrame (1).Where (x => x).Select (x => Tuple.Create (true, touchHandler.GetMultiTouchCenter ())), // use the average when multitouching
                force.DeleteButtonPressed.ThrottleFrame (1).Where (x => x).Select (x => Tuple.Create (false, (Vector2?)force.DeleteButtonPosition)) // use the vertex when deleting
            )
            // immediate selection should be allowed at this point
            .Where (x => immediateSelection && x.Item2.HasValue && selectionEnabled)
            // if multitouch flag is not set, use passed coordinates
            .Where (x => !x.Item1)
            // convert the tuple to a named pair
            .Select (x => new { multitouch = x.Item1, position = x.Item2.Value })
            // this should mimic OnClick throttle
            .ThrottleFrame (1)
            .Subscribe (touch => {
                // Multitouch tuples were already filtered out above, so the else branch runs only
                // while the delete button is pressed.
                if (!touch.multitouch && !force.DeleteButtonPressed.Value) {
                    bool onTopOfShip, onTopOfIcon;
                    // The first lookup searches only the ship and reports whether the pointer is
                    // over it; the second also includes icons.
                    var withoutIcons = GetConnectorAtPoint (touch.position, out onTopOfShip, true);
                    var withIcons = GetConnectorAtPoint (touch.position, out onTopOfIcon, false);

                    if (withoutIcons != null && onTopOfShip) {
                        // Nothing happens when the icon lookup already resolves to the selected
                        // connector.
                        if (withIcons == null || modelRoot.SelectedConnector.Value != withIcons) {
                            var container = ModelSegment.GetContainer (withoutIcons);
                            // Only attached containers are auto-selected; the previous selection
                            // is remembered so the click handler and release logic can compare
                            // against it.
                            if (container.Attached.Value) {
                                immediateSelectionPreviousContainer.Value = modelRoot.SelectedContainer.Value;
                                container.Selected.Value = true;
                                immediateSelectionContainer.Value = container;
                            }
                        }
                    }
                } else {
                    // otherwise select the container the model root belongs to
                    if (modelRoot.Root.ParentContainer.Value != null) {
                        // The model root's own parent container is selected instead.
                        modelRoot.Root.ParentContainer.Value.Selected.Value = true;
                    }
                }
            })
            .AddTo (this);

        // Emits true on every frame in which mouse button 0 is up and there are no touches.
        var noTouchNoDelete = (from x in Observable.EveryUpdate () select !Input.GetMouseButton (0) && Input.touchCount == 0).Where (x => x);
        // Emits when force power crosses to or from zero, skipping the initial value; without a
        // force controller it emits true once.
        var noForceTouchNoDelete = force != null ?
            force.power.Select (x => x == 0).DistinctUntilChanged ().Skip (1) :
            Observable.Return (true);
        
        noTouchNoDelete.Merge (noForceTouchNoDelete)
            // only when released and immediate selection or force destroy is active
            .Where (x => x && (immediateSelection || force.ForceDestroy.Value))
            // handle the immediateSelectionContainer cleanup
            .Select (x => modelRoot.SelectedContainer.Value)
            .Where (x => x != null && (
                (x.Attached.Value && x.Selected.Value) ||
                force.ForceDestroy.Value)
        )
            .Subscribe (x => {
                // While force destroy is active, the selection is cleared unless a fake touch
                // holds power at or above 0.5.
                if (force.ForceDestroy.Value) {
                    if (!touchHandler.fakeTouch.Value || force.power.Value < 0.5f) {
                        DeselectAll ();
                    }
                }

                // An auto-selected container is dropped once nothing touches it or force power is
                // zero.
                if (immediateSelectionContainer.Value == x) {
                    // if immediate selected connector is no longer touched, deselect it
                    if (!touchHandler.AnyActive.Value || force.power.Value == 0) {
                        x.Selected.Value = false;
                        DeselectAll ();
                    }
                }

                // The immediate-selection marker is cleared on every emission that reaches this
                // point.
                immediateSelectionContainer.Value = null;
            }).AddTo (this);

        // deselect if force destroy is active while targeting is not allowed
        modelRoot.SelectedContainer
            .CombineLatest (
                Observable.CombineLatest (force.ForceDestroy, force.TargetAllowed),
                (cont, bools) => cont != null && bools [0] && !bools [1]
            )
            .Where (x => x)
            .Subscribe (x => DeselectAll ())
            .AddTo (this);

        // The combined value is sampled every frame; once neither a touch nor the delete button is
        // active, an attached selected container is deselected in immediate mode.
        TouchActive.CombineLatest (force.DeleteButtonPressed, (touch, delete) => touch || delete)
            .CombineLatest (Observable.EveryUpdate (), (x, y) => x)
            .Where (x => !x && modelRoot.SelectedContainer.Value != null && modelRoot.SelectedContainer.Value.Attached.Value && immediateSelection)
            .Subscribe (x => modelRoot.SelectedContainer.Value.Selected.Value = false)
            .AddTo (this);

        // disconnect filled but unattached segments when their connector is deselected
        modelRoot.OnConnectorDeselected
            .Where (x => ModelSegment.IsFilled (x.Item2) && !ModelSegment.IsAttached (x.Item2))
            .Subscribe (x => x.Item1.DisconnectSegment (x.Item2))
            .AddTo (this);

        // After a model loads, the connector whose current segment is the loaded one records its
        // current prefab under the connector's name.
        modelRoot.OnModelLoaded
            .Select (x => modelRoot.GetAllConnectors (true).FirstOrDefault (y => ModelSegment.GetCurrentSegment (y) == x.Item1))
            .Where (x => x != null)
            .Subscribe (x => _lastConnectorSelection [x.name] = ModelSegment.GetCurrentPrefab (x))
            .AddTo (this);
    }

    /// <summary>
    /// Sets Selected to false on each connector that has a ConnectorContainer.
    /// </summary>
    public void DeselectAll ()
    {
        modelRoot.GetAllConnectors (true)
            .Select (x => x.GetComponent<ConnectorContainer> ())
            .Where (x => x != null)
            .ForEach (x => x.Selected.Value = false);
    }

    void FixedUpdate ()
    {
        if (allowToggleSelection) {
            // Both lerps run at the fixed timestep, so the fade speed follows the physics rate
            // rather than the frame rate.
            targetAlpha = Mathf.Lerp (targetAlpha, selectionEnabled ? 1.0f : 0.0f, TARGET_FILTER_ALPHA);
            modelRoot.ConnectorSpriteDeselectedAlpha.Value = Mathf.Lerp (modelRoot.ConnectorSpriteDeselectedAlpha.Value, targetAlpha, FILTER_ALPHA);
        }
    }
}
