/*
 * Derives builder mode flags from core zoom, painting, scheme picking and blueprint state. It uses
 * them to drive the destroy button and paint toggle containers and to move a viewport anchor. The
 * BuildMode, BuildOrPaintMode and BlueprintMode properties build cached reactive properties on
 * first access, so the referenced components must be assigned by then. StartReactive runs from
 * Start and wires three subscriptions that AddTo ties to this component's lifetime.
 */
using System;
using FullInspector;
using LinqTools;
using UniRx;
using UnityEngine;


public class BuilderUiTransition : MonoBehaviour
{
    /// <summary>
    /// At 0 the offset term in StartReactive is zero, so the anchor stays at the screen centre
    /// whichever panel is open.
    /// </summary>
    private const float VIEWPORT_OFFSET_AMOUNT = 0f;

    public CoreSelectionTransition m_corePicking;
    public PaintingModeController m_painting;
    public BlueprintPicker m_blueprint;
    public BuilderTutorial m_tutorial;
    public LowPassRectTweener m_paintToggleContainer;
    public LowPassRectTweener m_destroyButtonContainer;
    public ViewportRelativePositioning m_viewportPositioning;
    public Camera m_camera;
    public Canvas m_canvas;
    
    
    private IReadOnlyReactiveProperty<bool> _buildMode;
    public IReadOnlyReactiveProperty<bool> _buildOrPaintMode;
    private IReadOnlyReactiveProperty<bool> _blueprintMode;

    
    
    public Camera Camera
    {
        // Falls back to the main camera when none is assigned; Unity's overloaded != also treats a
        // destroyed camera as missing.
        get { return m_camera != null ? m_camera : Camera.main; }
    }
    
    public Canvas Canvas
    {
        // Without an assigned canvas, this searches the ancestors for the first Canvas, or returns
        // null. The search runs again on every access.
        get { return m_canvas != null ? m_canvas : TransformAncestry.GetAncestors(transform)
                                                                    .Select(x => x.GetComponent<Canvas>())
                                                                    .FirstOrDefault(x => x != null); }
    }
    
    

    public IReadOnlyReactiveProperty<bool> BuildMode
    {
        get
        {
            if (_buildMode == null)
            {
                // True only when neither zoomed on a core nor painting; CombineLatest emits
                // nothing until both sources have produced a value.
                _buildMode = m_corePicking.Zoomed
                                          .CombineLatest(m_painting.PaintMode, (core, painting) => !core && !painting)
                                          .ToReadOnlyReactiveProperty();
            }
            return _buildMode;
        }
    }
    
    public IReadOnlyReactiveProperty<bool> BuildOrPaintMode
    {
        get
        {
            if (_buildOrPaintMode == null)
            {
                // Picking a scheme keeps this true even outside build mode.
                _buildOrPaintMode = BuildMode.CombineLatest(m_painting.m_colorPicker.PickScheme,
                                                            (b, p) => b || p)
                                             .ToReadOnlyReactiveProperty();
            }
            return _buildOrPaintMode;
        }
    }
    
    public IReadOnlyReactiveProperty<bool> BlueprintMode
    {
        get
        {
            if (_blueprintMode == null)
            {
                // True when the picker's prefab collection is non-null and non-empty.
                _blueprintMode = m_blueprint.Prefabs
                                            .Select(x => x != null && x.Count > 0)
                                            .ToReadOnlyReactiveProperty();
            }
            return _blueprintMode;
        }
    }
    
    
    
    private void Start()
    {
        StartReactive();
    }
    
    protected virtual void StartReactive()
    {
        // Emits false at once, then true one frame plus 0.3 seconds later, so both containers get
        // globalAmount 1 during that opening window.
        var allowTutuorialDestroy = Observable.Merge(Observable.Return(false),
                                                     Observable.Return(true)
                                                               .DelayFrame(1)
                                                               .Delay(TimeSpan.FromSeconds(0.3f)));		
        // The destroy container gets 0 only in build mode without blueprints, after the delay, and
        // when a mission is loaded or the tutorial is complete. The mission check is read once,
        // here.
        BuildMode.CombineLatest(BlueprintMode, (builder, blueprint) => builder && !blueprint)
                 .CombineLatest(allowTutuorialDestroy, (state, allow) => state && allow)
                 .CombineLatest(Observable.Return(GameStateManager.instance.currentMission != null)
                                          .CombineLatest(m_tutorial.TutorialComplete, (l, r) => l || r),
                                (l, r) => l && r)
                 .Select(x => x ? 0f : 1f)
                 .Subscribe(x => m_destroyButtonContainer.globalAmount = x)
                 .AddTo(this);
        
        // The paint toggle gets 0 in build or scheme-pick mode once the delay has passed,
        // otherwise 1.
        BuildOrPaintMode.CombineLatest(allowTutuorialDestroy, (state, allow) => state && allow)
                        .Select(x => x ? 0f : 1f)
                        .Subscribe(x => m_paintToggleContainer.globalAmount = x)
                        .AddTo(this);
        
        // Picks the panel occupying screen space: the scheme list while painting, else the
        // blueprint picker when visible, else none. Half of the pixel size, with the width reduced
        // by the panel's scaled width times the offset factor, gives the free area's centre. For
        // example, a full-screen 1920x1080 camera with no panel gives screen point 960,540, which
        // is viewport 0.5,0.5.
        m_painting.PaintMode.CombineLatest(m_blueprint.Visible,
                                           (painting, blueprint) => painting ? m_painting.m_colorPicker.m_schemeList.transform
                                                                             : blueprint ? m_blueprint.transform
                                                                                         : (Transform)null)
                            .Select(x => x as RectTransform)
                            .Select(x => x == null
                                             ? new Vector2(Camera.pixelWidth, Camera.pixelHeight)
                                             : new Vector2(Camera.pixelWidth - x.rect.width * VIEWPORT_OFFSET_AMOUNT
                                                                                             * Canvas.scaleFactor,
                                                           Camera.pixelHeight))
                            .Select(x => Camera.ScreenToViewportPoint((0.5f * x)))
                            .Subscribe(x => m_viewportPositioning.viewportPosition = x)
                            .AddTo(this);
    }
}
