/*
 * Runs a painting UI made of three parts: a snapping list of four-color schemes, a wheel of sector
 * images that shows the selected scheme, and a list of every brick color for editing one sector.
 * PrepareSchemes builds the scheme list from the current and default palettes plus stored or
 * built-in schemes and assigns it to Schemes. A Schemes subscription then rebuilds the list items.
 * StartReactive wires lazily created reactive properties (current scheme item, current sector and
 * color, open and close tweens) to the transforms, colors and visibility of the UI. PickScheme and
 * PickColor are kept mutually exclusive. Edits go through SetColor, CloneScheme and DeleteScheme,
 * which change Schemes and persist through ColorSchemeManager.
 */
using UniRx.Triggers;
using System;
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using MoreLinq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

public class PaintingColorPicker : MonoBehaviour
{
    /// <summary>
    /// Kind of a scheme list item, chosen by GetSchemeType from the item's position: index 0 is
    /// ADD, index 1 is DEFAULT, and every later index is NORMAL.
    /// </summary>
    public enum SchemeType
    {
        NORMAL,
        ADD,
        DEFAULT
    }

	/// <summary>
	/// A tween at or below this value counts as hidden. The Snapped properties remap the range
	/// [0.0075, 0.9925] onto [0, 1] and clamp the ends, so 0.5 stays 0.5 and 0.995 becomes 1.
	/// </summary>
	public const float TWEEN_CUTOFF = 0.0075f;

    private const bool AUTO_SELECT_COLORS = true;

    /// <summary>
    /// Seconds taken by Interpolate to open or close both the color wheel tween and the scheme list
    /// tween.
    /// </summary>
    private const float MENU_TWEEN_DURATION = 0.9f;
    /// <summary>
    /// Seconds for the deletion fly-out of the wheel copy; also the delay after which the kill
    /// switch ends that animation.
    /// </summary>
    private const float FORCE_DESTROY_ANIMATION_DURATION = 1.125f;
    /// <summary>
    /// Seconds DeleteScheme waits before reselecting a scheme and returning to scheme picking.
    /// </summary>
    private const float FORCE_DESTROY_DELAY_DURATION = 0.525f;

    public const bool USE_THREE_COLORS = true;

    /// <summary>
    /// Maps a wheel sector index to the scheme color it shows: sectors 0 and 3 both show color 0,
    /// sector 1 shows color 2 and sector 2 shows color 1, so scheme color 3 never appears on the
    /// wheel. SetColor uses the same table, so editing sector 3 rewrites color 0.
    /// </summary>
    public static readonly IList<int> QUADRANT_TO_COLOR = new[]{ 0, 2, 1, 0 }.ToList().AsReadOnly();
    /// <summary>
    /// For [0, 2, 1, 0] the reverse is [0, 2, 1, 0]: color 0 takes its first sector (0), and color
    /// 3, which no sector shows, falls back to 0.
    /// </summary>
    public static readonly IList<int> COLOR_TO_QUADRANT = ReverseColorMapping(QUADRANT_TO_COLOR);

    /// <summary>
    /// Fixed item positions that PrepareSchemes fills: the empty scheme goes to index 0 for the Add
    /// item and the default palette's scheme goes to index 1.
    /// </summary>
    private const int ADD_SCHEME_ITEM_INDEX = 0;
    private const int DEFAULT_SCHEME_ITEM_INDEX = 1;

    /// <summary>
    /// Filled on the first read of COLORS and reused afterwards.
    /// </summary>
    private static IList<BrickColor> _COLORS;

    public SnapWheel m_wheel;
    public SnapScrollList m_colorList;
    public PaintingColorPickerItem m_colorListItemPrefab;
    public SnapScrollList m_schemeList;
    public PaintingSchemeItem m_schemeListItemPrefab;
    public RawImage m_schemeHighlight;
    public RawImage m_pickerWheelBackground;
    public RawImage m_pickerWheelGradient;
    public GameObject m_cloneButton;
    public LowPassRectTweener m_deleteButtonTweener;
    public Button m_forceDeleteButton;
    public ForceController m_forceController;

    /// <summary>
    /// Built-in schemes, each made of four packed color values that are converted to Color32 and
    /// snapped to the closest BrickColor. PrepareSchemes adds them only when ColorSchemeManager
    /// returns no stored schemes for the target materials.
    /// </summary>
    private static readonly IList<IList<BrickColor>> DefaultColorSchemes = new uint[][]{
        new uint[]{ 0xA1030CFF, 0xCBCBC8FF, 0xFFFFFFFF, 0x56CFF },
        new uint[]{ 0xA1030CFF, 0xFF, 0xF28B00FF, 0xCBCBC8FF },
        new uint[]{ 0xAA9A6EFF, 0xCBCBC8FF, 0xA1030CFF, 0xFF },
        new uint[]{ 0xFFE330FF, 0xC06718FF, 0xA1030CFF, 0xBBAD92FF },
        new uint[]{ 0xFF, 0xFFE330FF, 0xF90B00FF, 0xF28B00FF },
        new uint[]{ 0xFF, 0x56CFF, 0xF90B00FF, 0xFFFFFFFF },
    }.Select(x => x.Select(y => BrickColorUtils.GetClosest(BrickColorUtils.ToColor32(y))).ToArray()).ToArray();

    /// <summary>
    /// For each value i, finds the first forward index that holds i. A value that does not occur
    /// gives IndexOf -1, which is clamped to 0. The output has the same length as the input and is
    /// read-only.
    /// </summary>
    private static IList<int> ReverseColorMapping(IList<int> forwardColorMap)
    {
        var reversedColorMap = new int[forwardColorMap.Count];
        for (int i = 0; i < reversedColorMap.Length; i++)
        {
            reversedColorMap[i] = Mathf.Max(0, forwardColorMap.IndexOf(i));
        }
        return reversedColorMap.ToList().AsReadOnly();
    }

    /// <summary>
    /// Ordered brick palette from GetOrdered(true), cached after the first read. COLORS[0] is used
    /// throughout as padding and as a placeholder color.
    /// </summary>
    public static IList<BrickColor> COLORS
    {
        get
        {
            if (_COLORS == null)
            {
                _COLORS = BrickColorUtils.GetOrdered(true);
            }
            return _COLORS;
        }
    }

    private static SchemeType GetSchemeType(int index)
    {
        switch (index)
        {
            case ADD_SCHEME_ITEM_INDEX: return SchemeType.ADD;
            case DEFAULT_SCHEME_ITEM_INDEX: return SchemeType.DEFAULT;
            default: return SchemeType.NORMAL;
        }
    }

	/// <summary>
	/// PickScheme and PickColor are exclusive: StartReactive sets the other one to false whenever
	/// either becomes true. Their tweens drive every open and close animation.
	/// </summary>
	public BoolReactiveProperty PickScheme = new BoolReactiveProperty(false);
	public BoolReactiveProperty PickColor = new BoolReactiveProperty(false);
    /// <summary>
    /// When true, settling on the Add item while picking schemes opens the wheel after a 0.5 s
    /// throttle. While it is false, InvokeAddOnClick lets a click on the Add item open the wheel
    /// even when that item is not current.
    /// </summary>
    private BoolReactiveProperty AutoInvokeAdd = new BoolReactiveProperty(false);
    private BoolReactiveProperty InvokeAddOnClick = new BoolReactiveProperty(true);
    /// <summary>
    /// When true, adding a scheme copies the current scheme, and PrepareWheel shows the current
    /// scheme for the Add slot. When false, both use the default scheme.
    /// </summary>
    private BoolReactiveProperty AddClonesCurrent = new BoolReactiveProperty(true);
    /// <summary>
    /// True during the deletion animation; it holds the color tweeners at 1, as a fake force does.
    /// </summary>
    private BoolReactiveProperty ForceDestroyAnimating = new BoolReactiveProperty(false);

    [NonSerialized] private IReadOnlyReactiveProperty<bool> _visible;
	public IReadOnlyReactiveProperty<bool> Visible
	{
		get
		{
			if (_visible == null)
			{
				// Emits true while either mode is on.
				_visible = PickScheme.CombineLatest(PickColor, delegate(bool scheme, bool color)
					{
						return scheme || color;
					}).ToReadOnlyReactiveProperty();
			}
			return _visible;
		}
	}

    /// <summary>
    /// Material names of the current palette, in palette order. Set by PrepareSchemes and used as
    /// the key for loading and saving schemes.
    /// </summary>
    public readonly ReactiveProperty<string[]> TargetMaterials = new ReactiveProperty<string[]>(new string[0]);

    [NonSerialized] private ReactiveProperty<IList<BrickColor>> _defaultScheme;
    public ReactiveProperty<IList<BrickColor>> DefaultScheme
    {
        get
        {
            if (_defaultScheme == null)
            {
                // Placeholder of four COLORS[0] entries until PrepareSchemes assigns the default
                // palette's scheme.
                _defaultScheme = new ReactiveProperty<IList<BrickColor>>(new []{ COLORS[0], COLORS[0], COLORS[0], COLORS[0] });
            }
            return _defaultScheme;
        }
    }

    [NonSerialized] private ReactiveProperty<IList<IList<BrickColor>>> _schemes;
    /// <summary>
    /// Each assignment of Value rebuilds the scheme items through InitSchemes. Element writes such
    /// as Schemes.Value[i] = ..., used by SetColor and CloneScheme, change the list in place and do
    /// not notify subscribers.
    /// </summary>
    public ReactiveProperty<IList<IList<BrickColor>>> Schemes
    {
        get
        {
            if (_schemes == null)
            {
                _schemes = new ReactiveProperty<IList<IList<BrickColor>>>(new [] { new [] { COLORS[0], COLORS[0], COLORS[0], COLORS[0] } });
            }
            return _schemes;
        }
    }

    /// <summary>
    /// Fed by StartReactive with every Colors value of the current scheme item. It is the source
    /// for both CurrentScheme and OnCurrentSchemeColorsChanged.
    /// </summary>
    private readonly Subject<IList<BrickColor>> _onCurrentSchemeColorsChangedInternal = new Subject<IList<BrickColor>>();
    
    /// <summary>
    /// Subscription to the current item's Colors. It is replaced whenever the current item changes
    /// and disposed in OnDestroy, because it is not tied to AddTo.
    /// </summary>
    [NonSerialized] private IDisposable _currentSchemeColorsSubscription;
    [NonSerialized] private IObservable<IList<BrickColor>> _onCurrentSchemeColorsChanged;
    public IObservable<IList<BrickColor>> OnCurrentSchemeColorsChanged
    {
        get
        {
            if (_onCurrentSchemeColorsChanged == null)
            {                
                // Passes only non-empty lists, and only while the picker is visible.
                // ThrottleFrame(1) collapses several updates in one frame into the last one.
                // DistinctUntilChanged uses default equality, which for arrays is identity, so a
                // new array with equal colors still passes.
                _onCurrentSchemeColorsChanged = _onCurrentSchemeColorsChangedInternal
                    .Where(x => Visible.Value && x.Count > 0)
                    .ThrottleFrame(1)
                    .DistinctUntilChanged()
                    .ToReadOnlyReactiveProperty();
            }
            return _onCurrentSchemeColorsChanged;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<IList<BrickColor>> _currentScheme;
    public IReadOnlyReactiveProperty<IList<BrickColor>> CurrentScheme
    {
        get
        {
            if (_currentScheme == null)
            {
                // For each Schemes value, this starts from schemes[1] when there are at least two,
                // from schemes[0] when there is one, and from an empty list otherwise. It then
                // follows the non-empty color updates of the current item. After PrepareSchemes it
                // first reports the default scheme, until the current item's colors arrive.
                _currentScheme = Schemes
                    .SelectMany(delegate(IList<IList<BrickColor>> schemes)
                    {
                        var scheme = schemes.Count > 1
                            ? schemes[1]
                            : schemes.Count > 0
                                ? schemes[0]
                                : Enumerable.Empty<BrickColor>().ToList();
                        return Observable.Return(scheme)
                            .Merge(_onCurrentSchemeColorsChangedInternal.Where(x => x.Count > 0));
                    })
                    .ToReadOnlyReactiveProperty();
            }
            return _currentScheme;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<int> _currentSchemeIndex;
    public IReadOnlyReactiveProperty<int> CurrentSchemeIndex
    {
        get
        {
            if (_currentSchemeIndex == null)
            {
                // Follows the list's target index, which is the item the list is snapping toward
                // and may not be settled yet.
                _currentSchemeIndex = m_schemeList.TargetItemIndex.ToReadOnlyReactiveProperty();
            }
            return _currentSchemeIndex;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<PaintingSchemeItem> _currentSchemeItem;
    public IReadOnlyReactiveProperty<PaintingSchemeItem> CurrentSchemeItem
    {
        get
        {
            if (_currentSchemeItem == null)
            {
                // Re-evaluated when the item container's children change and when the index
                // changes. It takes the index-th active PaintingSchemeItem child and skips
                // inactive children such as the hidden prefab, so positions match the order of
                // Schemes. It yields null when the index runs past the active items.
                _currentSchemeItem =
                    m_schemeList.ItemContainer.OnTransformChildrenChangedAsObservable()
                        .Select(x => CurrentSchemeIndex.Value)
                        .Merge(CurrentSchemeIndex)
                        .Select(x => m_schemeList.ItemContainer.Cast<Transform>()
                            .Select(y => y.GetComponent<PaintingSchemeItem>())
                            .Where(y => y != null && y.gameObject != null && y.gameObject.activeSelf)
                            .Skip(x)
                            .FirstOrDefault())
                        .ToReadOnlyReactiveProperty();

            }
            return _currentSchemeItem;
        }
    }

    /// <summary>
    /// Wheel sector images. A sector's index equals the wheel item index, and its color is the one
    /// shown and edited for that sector.
    /// </summary>
    public RawImage[] m_sectors = new RawImage[0];
    /// <summary>
    /// Scaled with the wheel tween. DeleteScheme also uses their names to strip matching objects
    /// from the wheel copy.
    /// </summary>
    public Transform[] m_pickerWheelBackgroundScale = new Transform[0];
    /// <summary>
    /// globalAmount of these tweeners is driven by StartReactive: the color and delete tweeners by
    /// PickColor and the scheme tweeners by PickScheme.
    /// </summary>
    public LowPassRectTweener[] m_colorTweeners = new LowPassRectTweener[0];
    public LowPassRectTweener[] m_schemeTweeners = new LowPassRectTweener[0];
    public LowPassRectTweener[] m_schemeDeleteTweeners = new LowPassRectTweener[0];

    [NonSerialized] private IReadOnlyReactiveProperty<RawImage> _currentSector;
    public IReadOnlyReactiveProperty<RawImage> CurrentSector
    {
        get
        {
            if (_currentSector == null)
            {
                // Starts at sector 0 so a value exists before the wheel reports a target item.
                _currentSector = Observable.Return(0)
                    .Merge(m_wheel.TargetItem)
                    .Select(x => m_sectors[x])
                    .ToReadOnlyReactiveProperty();
            }
            return _currentSector;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<BrickColor> _currentColor;
    public IReadOnlyReactiveProperty<BrickColor> CurrentColor
    {
        get
        {
            if (_currentColor == null)
            {
                // Polls the current sector's color every frame and maps it to the first COLORS
                // entry whose Color is exactly equal. When nothing matches, it yields
                // default(BrickColor).
                _currentColor = this.ObserveEveryValueChanged(x => x.CurrentSector.Value.color)
                    .Select(x => COLORS.FirstOrDefault(y => y.ToColor() == x))
                    .ToReadOnlyReactiveProperty();
            }
            return _currentColor;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<int> _currentColorIndex;
    public IReadOnlyReactiveProperty<int> CurrentColorIndex
    {
        get
        {
            if (_currentColorIndex == null)
            {
                // Yields -1 when CurrentColor is not in COLORS.
                _currentColorIndex = CurrentColor.Select(x => COLORS.IndexOf(x)).ToReadOnlyReactiveProperty();
            }
            return _currentColorIndex;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<PaintingColorPickerItem> _currentColorListItem;
    public IReadOnlyReactiveProperty<PaintingColorPickerItem> CurrentColorListItem
    {
        get
        {
            if (_currentColorListItem == null)
            {
                // The first color list item whose color equals CurrentColor, or null when none
                // does.
                _currentColorListItem = CurrentColor
                    .Select(x => m_colorList.ItemContainer.Cast<Transform>()
                        .Select(y => y.GetComponent<PaintingColorPickerItem>())
                        .FirstOrDefault(y => y != null && y.Color.Value == x))
                    .ToReadOnlyReactiveProperty();
            }
            return _currentColorListItem;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<float> _colorWheelTween;
    public IReadOnlyReactiveProperty<float> ColorWheelTween
    {
        get
        {
            if (_colorWheelTween == null)
            {
                // A true value of PickColor passes at once and drives the target to 1. A false
                // value passes only after PickColor has stayed unchanged for 0.125 s, so a brief
                // false-then-true flicker does not close the wheel. Each change is eased over 0.9
                // s.
                var tween = PickColor.Where(x => x)
                    .Merge(PickColor.Throttle(TimeSpan.FromSeconds(0.125f)).Where(x => !x))
                    .DistinctUntilChanged()
                    .Select(x => x ? 1.0f : 0.0f)
                    .Interpolate(MENU_TWEEN_DURATION, x => Mathf.SmoothStep(0.0f, 1.0f, Mathf.Pow(x, 0.75f)));

                // A non-null override replaces the eased value. DeleteScheme sets it to 0, and
                // StartReactive clears it whenever PickColor becomes true.
                _colorWheelTween = tween
                    .CombineLatest(ColorWheelTweenOverride, delegate(float tweenValue, float? overrideValue)
                        {
                            return overrideValue != null ? overrideValue.Value : tweenValue;
                        })
                    .ToReadOnlyReactiveProperty();
            }
            return _colorWheelTween;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<float> _colorWheelTweenSnapped;
    public IReadOnlyReactiveProperty<float> ColorWheelTweenSnapped
    {
        get
        {
            if (_colorWheelTweenSnapped == null)
            {
                // Example: 0.0075 maps to 0 and 0.9925 maps to 1, so values close to the ends snap
                // to exactly 0 or 1.
                _colorWheelTweenSnapped = ColorWheelTween.Select(x => Mathf.InverseLerp(TWEEN_CUTOFF, 1.0f - TWEEN_CUTOFF, x)).ToReadOnlyReactiveProperty();
            }
            return _colorWheelTweenSnapped;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<float> _schemeListTween;
    public IReadOnlyReactiveProperty<float> SchemeListTween
    {
        get
        {
            if (_schemeListTween == null)
            {
                // Same pattern as ColorWheelTween, driven by PickScheme, with a different easing
                // curve and no override.
                _schemeListTween = PickScheme.Where(x => x)
                    .Merge(PickScheme.Throttle(TimeSpan.FromSeconds(0.125f)).Where(x => !x))
                    .DistinctUntilChanged()
                    .Select(x => x ? 1.0f : 0.0f)
                    .Interpolate(MENU_TWEEN_DURATION, x => Mathf.Sqrt(Mathf.SmoothStep(0.0f, 1.0f, x)))
                    .ToReadOnlyReactiveProperty();
            }
            return _schemeListTween;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<float> _schemeListTweenSnapped;
    public IReadOnlyReactiveProperty<float> SchemeListTweenSnapped
    {
        get
        {
            if (_schemeListTweenSnapped == null)
            {
                _schemeListTweenSnapped = SchemeListTween.Select(x => Mathf.InverseLerp(TWEEN_CUTOFF, 1.0f - TWEEN_CUTOFF, x)).ToReadOnlyReactiveProperty();
            }
            return _schemeListTweenSnapped;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<float> _pickerTween;
    public IReadOnlyReactiveProperty<float> PickerTween
    {
        get
        {
            if (_pickerTween == null)
            {
                // Soft OR of the two snapped tweens: 0 only when both are 0, and 1 when either is
                // 1. For example, 0.5 and 0.5 give 1 − 0.25 = 0.75.
                _pickerTween = SchemeListTweenSnapped
                    .CombineLatest(ColorWheelTweenSnapped, (scheme, color) =>
                    {
                        return 1.0f - (1.0f - scheme) * (1.0f - color);
                    })
                    .ToReadOnlyReactiveProperty();
            }
            return _pickerTween;
        }
    }


    /// <summary>
    /// Null means the tween follows PickColor normally.
    /// </summary>
    private readonly ReactiveProperty<float?> ColorWheelTweenOverride = new ReactiveProperty<float?>();
    /// <summary>
    /// Gates combined by DeleteSchemeAllowed: AllowDeleteProtected permits deleting a protected
    /// scheme, AllowDeleteFinal permits deleting the only scheme, and AllowDeleteAny is a master
    /// switch.
    /// </summary>
    private readonly BoolReactiveProperty AllowDeleteProtected = new BoolReactiveProperty(false);
    private readonly BoolReactiveProperty AllowDeleteFinal = new BoolReactiveProperty(false);
    private readonly BoolReactiveProperty AllowDeleteAny = new BoolReactiveProperty(true);
    /// <summary>
    /// Master switch for the clone button. It starts false, so ShowCloneButton is false until it is
    /// set.
    /// </summary>
    private readonly BoolReactiveProperty AllowCloneAny = new BoolReactiveProperty(false);
    /// <summary>
    /// When true, SetColor clones a protected scheme before editing it. When false, the clone
    /// button is shown for every item.
    /// </summary>
    private readonly BoolReactiveProperty AutoCloneProtected = new BoolReactiveProperty(true);

    [NonSerialized] private IReadOnlyReactiveProperty<bool> _deleteSchemeAllowed;
    public IReadOnlyReactiveProperty<bool> DeleteSchemeAllowed
    {
        get
        {
            if (_deleteSchemeAllowed == null)
            {
                // Result is (item present and unprotected, or AllowDeleteProtected) and (more than
                // one scheme, or AllowDeleteFinal) and AllowDeleteAny. With the defaults, an
                // unprotected item among three schemes can be deleted, and a protected item
                // cannot.
                _deleteSchemeAllowed = AllowDeleteProtected.CombineLatest(CurrentSchemeItem, (allow, scheme) => (scheme != null && !(scheme.Protected.Value)) || allow)
                    .CombineLatest(AllowDeleteFinal.CombineLatest(Schemes, (allow, schemes) => schemes.Count > 1 || allow),
                        (first, final) => first && final)
                    .CombineLatest(AllowDeleteAny, (other, any) => other && any)
                    .ToReadOnlyReactiveProperty();
            }
            return _deleteSchemeAllowed;
        }
    }

    [NonSerialized] private IReadOnlyReactiveProperty<bool> _showCloneButton;
    public IReadOnlyReactiveProperty<bool> ShowCloneButton
    {
        get
        {
            if (_showCloneButton == null)
            {
                // Result is (item protected, or AutoCloneProtected off) and AllowCloneAny.
                _showCloneButton = CurrentSchemeItem.CombineLatest(AutoCloneProtected, (item, auto) => (item != null && item.Protected.Value) || !auto)
                    .CombineLatest(AllowCloneAny, (other, any) => other && any)
                    .ToReadOnlyReactiveProperty();
            }
            return _showCloneButton;
        }
    }

    void Start()
	{
        // ColorSchemeManager is initialized before StartReactive, so its Instance is ready for
        // PrepareSchemes and Save.
        ColorSchemeManager.Initialize();

		StartReactive();

        // One frame later, the color list snaps to the color of the wheel's current sector. This
        // runs after InitColors has created the list items.
        Observable.Return(m_colorList)
            .DelayFrame(1)
            .Subscribe(x => x.Snap(GetColorIndex(m_sectors[m_wheel.CurrentItem.Value].color), true))
            .AddTo(this);

        StartSoundReactive();
	}

    /// <summary>
    /// Builds the list [empty (Add), default, current, stored schemes or built-ins], removes
    /// duplicates, publishes it, and snaps to the current scheme. If the current palette equals the
    /// default one, the current entry is removed as a duplicate and the list snaps to index 1.
    /// </summary>
    public void PrepareSchemes(ModelSegmentColorScheme.PaletteEntry[] currentPalette, ModelSegmentColorScheme.PaletteEntry[] defaultPalette)
    {
        var targetMaterials = currentPalette
            .Select(x => x.MaterialName)
            .ToArray();

        TargetMaterials.Value = targetMaterials;

        // A zero-length scheme fills the Add slot. IsSameColors never matches it with a four-color
        // scheme.
        var emptyScheme = new BrickColor[0];
        var defaultScheme = GetSchemeForPalette(defaultPalette);
        var currentScheme = GetSchemeForPalette(currentPalette);

        var schemesList = new List<IList<BrickColor>>();
        schemesList.Add(emptyScheme);
        schemesList.Add(defaultScheme);
        schemesList.Add(currentScheme);
        
        var schemes = ColorSchemeManager.Instance.LoadColorSchemes(targetMaterials);
        
        // Stored schemes already present in the list are skipped.
        foreach (var scheme in schemes)
        {
            if (!ContainsSameColors(schemesList, scheme))
            {
                schemesList.Add(scheme);
            }
        }
        
        // Built-in schemes are added only when nothing is stored for these materials.
        if (schemes.Count == 0)
        {
            for (int i = 0; i < DefaultColorSchemes.Count; i++)
            {
                var scheme = DefaultColorSchemes[i];
                if (!ContainsSameColors(schemesList, scheme))
                {
                    schemesList.Add(scheme);
                }
            }
        }
        
        // remove duplicates
        for (int i = schemesList.Count - 1; i >= 0; i--)
        {
            // Walks backward so a removal at i does not shift the entries still to be visited.
            // Each entry is compared only with earlier ones, so the first occurrence survives. The
            // add loops already skip matches, so this mainly catches a current scheme that equals
            // the default one.
            for (int j = 0; j < i; j++)
            {
                if (IsSameColors(schemesList[i], schemesList[j]))
                {
                    schemesList.RemoveAt(i);
                    break;
                }
            }
        }

        // First index whose colors equal the current scheme. After de-duplication, an equal entry
        // remains either at its own slot or at the earlier match.
        var currentIndex = schemesList
            .Index()
            .Where(x => IsSameColors(currentScheme, x.Item2))
            .Select(x => x.Item1)
            .FirstOrDefault();
        
        DefaultScheme.Value = defaultScheme;
        
        Schemes.Value = schemesList;
        
        // The Schemes assignment above has already rebuilt the items synchronously, so the snap
        // targets the new items.
        m_schemeList.Snap(currentIndex, true);

        // Repeats the snap at the end of the next frame, after the rebuilt items have had a frame
        // to lay out.
        Observable.Return(Unit.Default)
            .DelayFrame(1, FrameCountType.EndOfFrame)
            .Subscribe(x => m_schemeList.Snap(currentIndex, true))
            .AddTo(this);
    }

    /// <summary>
    /// True when any scheme has the same colors in the same order.
    /// </summary>
    private static bool ContainsSameColors(IList<IList<BrickColor>> schemes, IList<BrickColor> colors)
    {
        foreach (var scheme in schemes)
        {
            if (IsSameColors(scheme, colors))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Order-sensitive comparison by element. Lists of different lengths are never equal, and two
    /// empty lists are equal.
    /// </summary>
    private static bool IsSameColors(IList<BrickColor> colors1, IList<BrickColor> colors2)
    {
        if (colors1.Count != colors2.Count)
            return false;
            
        for (int i = 0; i < colors1.Count; i++)
        {
            if (colors1[i] != colors2[i])
                return false;
        }
        
        return true;
    }

    public static IList<BrickColor> GetSchemeForPalette(ModelSegmentColorScheme.PaletteEntry[] palette)
    {
        // Pads the palette to four colors with COLORS[0]: a three-entry palette gives its three
        // colors plus COLORS[0]. A palette with more than four entries gives Enumerable.Repeat a
        // negative count, and that call throws ArgumentOutOfRangeException.
        return palette.Select(x => x.BrickColor).Concat(Enumerable.Repeat(COLORS[0], 4 - palette.Length)).ToList().ToArray();
    }

	protected virtual void InitSchemes(IList<IList<BrickColor>> schemes)
    {
        // Materializes the child list before destroying, so the container is not enumerated while
        // it changes. DestroyImmediate removes the old items at once, so CurrentSchemeItem's child
        // walk in this frame sees only the new items. The prefab is excluded.
        m_schemeList.ItemContainer.transform.Cast<Transform>()
			.Select(x => x.gameObject)
			.ToList()
			.Where(x => x != m_schemeListItemPrefab.gameObject)
			.ToArray()
			.Where(x => x != null)
			.ForEach(x => GameObject.DestroyImmediate(x))
			;
        
        for (int i = 0; i < schemes.Count; i++)
        {
            var scheme = schemes[i];
            var item = Instantiate(m_schemeListItemPrefab);

            // The type depends only on position, so after any reorder or deletion, index 0 is
            // always ADD and index 1 is always DEFAULT.
            item.SchemeType.Value = GetSchemeType(i);

            item.gameObject.SetActive(true);

            item.Colors.Value = scheme;

            item.transform.SetParent(m_schemeList.ItemContainer.transform, false);

            // Reacts only to a click on the current item, or on the Add item when AutoInvokeAdd is
            // off and InvokeAddOnClick is on. The click point is moved into the button's local
            // space and rotated 90° about z, and the signs of the result choose a sector. For
            // example, a click at (10, 10) becomes (−10, 10), with y ≥ 0 and x ≤ 0, which gives
            // sector 0.
            item.m_button
                .OnPointerClickAsObservable()
                .Where(x => item == CurrentSchemeItem.Value || (item.SchemeType.Value == SchemeType.ADD && !AutoInvokeAdd.Value && InvokeAddOnClick.Value))
                .Do(x => m_schemeList.Snap(item.transform as RectTransform, false))
                .Select(x => item.m_button.transform.InverseTransformPoint(x.position))
                .Select(pos => Quaternion.AngleAxis(90.0f, Vector3.forward) * pos)
                .Select(pos => pos.y < 0.0f ? pos.x > 0.0f ? 2 : 1 : pos.x > 0.0f ? 3 : 0)
                .Subscribe(x => ShowColorPicker(x))
                .AddTo(item);
        }

        // If the prefab still sits in the container, it is hidden and moved out, so it is not
        // counted among the scheme items.
        if (m_schemeListItemPrefab.gameObject != null 
            && m_schemeListItemPrefab.transform.parent == m_schemeList.ItemContainer.transform)
        {
            m_schemeListItemPrefab.gameObject.SetActive(false);
            m_schemeListItemPrefab.transform.SetParent(m_schemeList.transform, false);
        }
    }

    /// <summary>
    /// Activates the wheel, snaps it at once to the chosen sector and enters color picking. For the
    /// Add item, it also waits for the snapped tween to reach 0.95 and then appends a new scheme.
    /// TakeUntil ends that wait after 2 s, so a wheel that opens more slowly adds nothing.
    /// </summary>
    private void ShowColorPicker(int wheelPosition = 0)
    {
        m_wheel.gameObject.SetActive(true);

        m_wheel.Snap(wheelPosition, true);
        
        PickColor.Value = true;

        if (CurrentSchemeItem.Value.SchemeType.Value == SchemeType.ADD)
        {
            ColorWheelTweenSnapped
                .Select(x => x >= 0.95f)
                .DistinctUntilChanged()
                .Where(x => x && CurrentSchemeItem.Value.SchemeType.Value == SchemeType.ADD)
                .TakeUntil(Observable.Return(false).Delay(TimeSpan.FromSeconds(2.0f)))
                .Subscribe(y =>
                {
                    // Passing null makes CloneScheme copy CurrentScheme. Otherwise it copies the
                    // scheme at the default slot.
                    CloneScheme(AddClonesCurrent.Value ? null : Schemes.Value[DEFAULT_SCHEME_ITEM_INDEX], true);
                    AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILDER_COLOR_ADD);
                })
                .AddTo(this);
        }
    }

    /// <summary>
    /// Creates one item per COLORS entry in order, so a child's index equals the color's index,
    /// which m_colorList.Snap(GetColorIndex(...)) relies on. Destroy is deferred to the end of the
    /// frame, so the prefab is still a child until then.
    /// </summary>
    protected virtual void InitColors()
    {
        foreach (var brickColor in COLORS)
        {
			var item = Instantiate(m_colorListItemPrefab);
			item.gameObject.SetActive(true);
			item.Color.Value = brickColor;
			item.transform.SetParent(m_colorList.ItemContainer.transform, false);
			item.name = brickColor.ToString();
        }

        if (m_colorListItemPrefab.transform.parent == m_colorList.ItemContainer.transform)
        {
            Destroy(m_colorListItemPrefab.gameObject);
        }
    }

    public int GetColorIndex(BrickColor color)
    {
        // A color not found in COLORS maps to index 0 instead of -1.
        return Mathf.Max(0, COLORS.IndexOf(color));
    }

    public int GetColorIndex(Color color)
    {
        // Needs exact Color equality. With no match, FirstOrDefault on the indices gives 0.
        return COLORS.Select(x => x.ToColor())
            .Index()
            .Where(x => x.Item2 == color)
            .Select(x => x.Item1)
            .FirstOrDefault()
            ;
    }

    public BrickColor GetBrickColor(Color color)
    {
        // Any unmatched Color therefore resolves to COLORS[0].
        return COLORS[GetColorIndex(color)];
    }

    private float TargetWheelRotation
    {
        get
        {
            // While the wheel is snapping, this returns the snap's current position. Otherwise it
            // returns the target's z angle.
            if (m_wheel.CurrentSnap.Value != null)
            {
                return m_wheel.CurrentSnap.Value.Value.CurrentPosition;
            }
            else
            {
                return m_wheel.m_target.transform.localEulerAngles.z;
            }
        }
    }

    protected virtual void StartReactive()
    {
        // Runs InitSchemes for the placeholder value at once, and again on every later assignment
        // of Schemes.
        Schemes.Subscribe(x => InitSchemes(x))
            .AddTo(this);
        InitColors();
        // Moves the forwarding of colors to each new current item and drops the previous item's
        // subscription first, so only one item feeds the subject at a time.
        CurrentSchemeItem
            .Where(x => x != null)
            .Subscribe(x =>
            {
                if (_currentSchemeColorsSubscription != null)
                {
                    _currentSchemeColorsSubscription.Dispose();
                    _currentSchemeColorsSubscription = null;
                }
                
                _currentSchemeColorsSubscription = x.Colors
                    .Subscribe(y => _onCurrentSchemeColorsChangedInternal.OnNext(y));
            })
            .AddTo(this);
        
		// Turning the wheel scrolls the color list, with animation, to the color of the newly
		// targeted sector.
		m_wheel.TargetItem
            .Select(x => m_sectors[x].color)
            .Select(color => GetColorIndex(color))
            .Subscribe(x => m_colorList.Snap(x, false))
            .AddTo(this);

        // Sectors start with random colors until PrepareWheel paints a real scheme.
        m_sectors.ForEach(x => x.color = COLORS[UnityEngine.Random.Range(0, COLORS.Count)].ToColor());

        PickColor
            .Where(x => x)
            .Subscribe(x =>
            {
                // Opening the wheel clears any override left by DeleteScheme, so the tween follows
                // PickColor again.
                ColorWheelTweenOverride.Value = null;
                PickScheme.Value = false;
            }).AddTo(this);

        PickScheme.Where(x => x)
            .Subscribe(x => PickColor.Value = false)
            .AddTo(this);

        // A false PickColor passes at once and gives 1. A true one gives 0 only after PickColor
        // has stayed true for 0.35 s. The color tweeners take the larger of this value and the
        // fake flag, so a fake force or a running deletion animation holds them at 1.
        PickColor.Where(x => !x).Merge(PickColor.Where(x => x).Throttle(TimeSpan.FromSeconds(0.35f)))
            .DistinctUntilChanged()
            .Select(x => x ? 0.0f : 1.0f)
            .CombineLatest(m_forceController.FakeForceActive.CombineLatest(ForceDestroyAnimating, (l, r) => l || r).Throttle(TimeSpan.FromSeconds(0.1)), 
                (l, r) => new { tween = l, fake = r ? 1 : 0 })
            .Subscribe(x =>
            {
                m_schemeDeleteTweeners.ForEach(y => y.globalAmount = x.tween);
                m_colorTweeners.ForEach(y => y.globalAmount = Mathf.Max(x.tween, x.fake));
            })
            .AddTo(this);

        // A false PickScheme gives 1 at once. A true one gives 0 only after one frame plus 0.075 s
        // without further changes.
        PickScheme.Where(x => !x).Merge(PickScheme.ThrottleFrame(1).Throttle(TimeSpan.FromSeconds(0.075f)).Where(x => x))
            .DistinctUntilChanged()
            .Select(x => x ? 0.0f : 1.0f)
            .Subscribe(x =>
            {
                m_schemeTweeners.ForEach(y => y.globalAmount = x);
            })
            .AddTo(this);

        // The wheel's scale goes from the current item's scale at tween 0 (Vector3.one when there
        // is no item) to twice unit scale at tween 1. The item's scale is polled every frame.
        ColorWheelTween
            .CombineLatest(this.ObserveEveryValueChanged(x =>
            {
                return x.CurrentSchemeItem.Value == null ? Vector3.one : x.CurrentSchemeItem.Value.transform.localScale;
            })
                .DistinctUntilChanged(), 
                (tween, scale) => Vector3.Lerp(scale, Vector3.one * 2.0f, tween))
            .DistinctUntilChanged()
            .Subscribe(x => m_wheel.transform.localScale = x)
            .AddTo(this);

        // The background scale goes from 0.75 to 1 with the tween and is then multiplied by
        // Lerp(0.7, 1, (1 − power)^4). At tween 1, power 0 gives scale 1 and power 1 gives 0.7.
        ColorWheelTween
            .Select(x => Mathf.Lerp(0.75f, 1.0f, x) * Vector3.one)
            .CombineLatest(m_forceController.fakePower.Select(x => 1.0f - x).Select(x => Mathf.Pow(x, 4.0f)), (scale, fake) => scale * Mathf.Lerp(0.7f, 1.0f, fake))
            .DistinctUntilChanged()
            .Subscribe(x => m_pickerWheelBackgroundScale.ForEach(y => y.transform.localScale = x))
            .AddTo(this);

        // InverseLerp with the bounds reversed gives 1 at or below the cutoff and 0 from 0.2
        // upward, so the tween term is 0 when closed and 1 once the tween passes 0.2. Gray fades
        // from 1 to 0 as force rises to 0.5, and alpha then drops to 0 as force rises from 0.5 to
        // 1. For example, force 0.25 gives gray 1 − √0.5 ≈ 0.29 and full alpha.
        ColorWheelTween
            .Select(x => Mathf.InverseLerp(0.2f, TWEEN_CUTOFF, x))
            .Select(x => Mathf.Lerp(1.0f, 0.0f, x))
            .DistinctUntilChanged()
            .CombineLatest(m_forceController.fakePower, (tween, force) =>
            {
                var fade = 1.0f - Mathf.Sqrt(Mathf.InverseLerp(0.0f, 0.5f, force));
                var alph = tween * (1.0f - Mathf.InverseLerp(0.5f, 1.0f, force));

                return new Color(fade, fade, fade, alph);
            })
            .DistinctUntilChanged()
            .Subscribe(x => m_pickerWheelBackground.color = x)
            .AddTo(this);

        // Moves the wheel from the current item's mini-wheel at snapped tween 0 to the parent's
        // origin at tween 1. For an Add item the start point is offset to the right by two
        // background widths. With no item, the position is 0.
        ColorWheelTweenSnapped
            .CombineLatest(
                this.ObserveEveryValueChanged(x =>
                {
                    return x.CurrentSchemeItem.Value == null 
                        ? Vector3.zero
                        : m_wheel.transform.parent.InverseTransformPoint(
                            x.CurrentSchemeItem.Value.SchemeType.Value == SchemeType.ADD
                            ? x.CurrentSchemeItem.Value.m_wheelObject.transform.TransformPoint(Vector3.right * x.CurrentSchemeItem.Value.m_background.rectTransform.rect.width * 2.0f)
                            : x.CurrentSchemeItem.Value.m_wheelObject.transform.TransformPoint(Vector3.zero));
                })
                    .DistinctUntilChanged(),
                (tween, pos) => Mathf.SmoothStep(1.0f, 0.0f, tween) * pos)
            .DistinctUntilChanged()
            .Subscribe(x => m_wheel.transform.localPosition = x)
            .AddTo(this);

        var wheelVisible = ColorWheelTween.Select(x => x > TWEEN_CUTOFF).DistinctUntilChanged();
        wheelVisible
            .Subscribe(x => m_wheel.gameObject.SetActive(true))
            .AddTo(this);

        // The wheel object is active only while the tween is above the cutoff.
        wheelVisible
            .Subscribe(x => m_wheel.gameObject.SetActive(x))
            .AddTo(this);

        // Enables the wheel component as soon as the wheel becomes visible. It disables it on the
        // first emission, and whenever the tween drops from above 0.95 to 0.95 or below, which is
        // the start of a close, so the wheel stops reacting while it closes.
        wheelVisible
            .Where(x => x)
            .Merge(ColorWheelTween
                .Select(x =>
                {
                    return x > 0.95f;
                })
                .DistinctUntilChanged()
                .Where(x => !x))
            .DistinctUntilChanged()
            .Subscribe(x => m_wheel.enabled = x)
            .AddTo(this);
        
        
        // scheme highlighting
        const float PULSE_TIME = 0.5f;
        // True when the list's target and current indices agree, meaning it has settled on an
        // item.
        var schemeSettled = m_schemeList.TargetItemIndex
            .CombineLatest(m_schemeList.CurrentItemIndex, (target, current) => target == current)
            .DistinctUntilChanged();
        // Starts as not dragging. It turns false as soon as a drag begins and back to true only
        // 0.4 s after the drag ends.
        var schemeNotDragging = Observable.Merge(
                Observable.Return(false),
                m_schemeList.Dragging.Where(x => x),
                m_schemeList.Dragging.DistinctUntilChanged().Throttle(TimeSpan.FromSeconds(0.4f)).Where(x => !x))
            .Select(x => !x)
            .DistinctUntilChanged();
        // The highlight is "picked" while the wheel tween is at most 0.10, the list has stayed
        // settled for 0.4 s, and no drag is in progress. Losing the settled state drops it at
        // once. Picked eases toward 0 (scale 1, alpha 1) and unpicked eases toward 1 (scale 1.25,
        // alpha 0.4) over 0.5 s. Updates are rounded to hundredths.
        ColorWheelTween.Select(x => x > 0.10f).DistinctUntilChanged()
            .CombineLatest(
                Observable.CombineLatest(new[]
                    {
                        schemeSettled.Where(x => !x)
                            .Merge(schemeSettled.Throttle(TimeSpan.FromSeconds(0.4f)).Where(x => x))
                            .DistinctUntilChanged(),
                        schemeNotDragging,
                        Observable.Return(true)
                    })
                    .Select(x => x.All(y => y)),
                (colorPicking, allowed) => !colorPicking && allowed)
            .DistinctUntilChanged()
            .Select(pick => pick ? 0.0f : 1.0f)
            .Interpolate(PULSE_TIME, y => Mathf.Sqrt(Mathf.SmoothStep(0.0f, 1.0f, y)), 0.0f)
            .DistinctUntilChanged(x => Mathf.Round(x * 100.0f))
            .Subscribe(interp =>
            {
                m_schemeHighlight.transform.localScale = Vector3.one * Mathf.SmoothStep(1.0f, 1.25f, interp);
                m_schemeHighlight.color = new Color(1.0f, 1.0f, 1.0f, Mathf.SmoothStep(1.0f, 0.4f, interp));
            })
			.AddTo(this);

        // Each item's mini-wheel is shown when the big wheel is hidden or when the item is not
        // current, and never on Add items. This hides the current item's mini-wheel while the big
        // wheel stands in for it.
        ColorWheelTween.Select(x => x > TWEEN_CUTOFF)
            .DistinctUntilChanged()
            .CombineLatest(CurrentSchemeItem.Where(x => x != null && x.gameObject.activeSelf), 
                (active, item) => Tuple.Create((item != null) ? item : null, !active))
            .Where(x => x.Item1 != null)
            .Subscribe(x =>
            {
                m_schemeList.ItemContainer.Cast<Transform>()
                    .Select(y => y.GetComponent<PaintingSchemeItem>())
                    .ToList()
                    .ForEach(y =>
                    {
                        y.m_wheelObject.SetActive((x.Item2 || y != x.Item1) && !(y.SchemeType.Value == SchemeType.ADD));
                    })
                    ;
            })
            .AddTo(this);

        // Pairs each current item with the previous one and restores the previous item's
        // mini-wheel, except on Add items, once the new item is active.
        CurrentSchemeItem
            .DistinctUntilChanged()
            .Buffer(2, 1)
            .Where(x => x.Count > 1 && x[0] != null && x[1] != null && x[1].gameObject != null && x[1].gameObject.activeSelf)
            .Select(x => x[0])
            .Subscribe(x => x.m_wheelObject.SetActive(!(x.SchemeType.Value == SchemeType.ADD)))
            .AddTo(this);
        
        // Re-evaluated whenever PickColor emits, because the wheel target's angle is not
        // observable. At snapped 0, the wheel is rotated by 45° minus the target's z angle. At 1,
        // it has no rotation.
        ColorWheelTweenSnapped
            .CombineLatest(Observable.Merge(Observable.Return(Unit.Default), PickColor.AsUnitObservable()),
                (a, b) => a)
            .Select(x => Quaternion.Slerp(Quaternion.AngleAxis(45.0f - m_wheel.m_target.transform.localEulerAngles.z, Vector3.forward), Quaternion.identity, x))
            .Subscribe(x => m_wheel.transform.localRotation = x)
            .AddTo(this);
        
        ColorWheelTweenSnapped
            .CombineLatest(Observable.Merge(Observable.Return(Unit.Default), PickColor.AsUnitObservable()),
                (a, b) => a)
            .Select(x => Quaternion.Slerp(Quaternion.AngleAxis(180.0f + 45.0f, Vector3.forward), Quaternion.AngleAxis(-180.0f + 45.0f, Vector3.forward), x))
            .Subscribe(x => m_pickerWheelGradient.transform.localRotation = x)
            .AddTo(this);
        
        // The gradient's alpha goes from 1 down to 0.25 as the wheel opens and is scaled by 1 −
        // force power, so full power hides it.
        ColorWheelTween
            .Select(x => Mathf.Lerp(1.0f, 0.25f, x))
            .CombineLatest(m_forceController.fakePower, (l, r) => l * (1.0f - r))
            .Subscribe(x => m_pickerWheelGradient.color = new Color(1.0f, 1.0f, 1.0f, x))
            .AddTo(this);

        // update wheel theme when scheme changes
        Schemes.CombineLatest(m_schemeList.TargetItemIndex, (schemes, index) => Tuple.Create(schemes, index))
            .Where(x => x.Item2 < x.Item1.Count)
            .Where(x => PickColor.Value == false)
            .Subscribe(x => PrepareWheel(x.Item2))
            .AddTo(this);

		// Allowed sets the delete tweener to 0 at once. Disallowed sets 1 only when the wheel
		// opens, so a change to disallowed while the wheel is closed waits for the next opening.
		DeleteSchemeAllowed
			.Where(x => x)
			.Merge(PickColor.DistinctUntilChanged().Where(x => x).Select(x => DeleteSchemeAllowed.Value).Where(x => !x))
			.Select(x => x ? 0.0f : 1.0f)
			.Where(x => m_deleteButtonTweener != null)
			.Subscribe(x =>
			{
				m_deleteButtonTweener.globalAmount = x;
			})
			.AddTo(this);
		
		// Same pattern as the delete button: showing happens at once, and hiding waits until the
		// wheel opens.
		ShowCloneButton
		    .Where(x => x)
		    .Merge(PickColor.DistinctUntilChanged().Where(x => x).Select(x => ShowCloneButton.Value).Where(x => !x))
		    .Where(x => m_cloneButton != null)
		    .Subscribe(x =>
		    {
		        m_cloneButton.SetActive(x);
		    })
		    .AddTo(this);

        // Skips the first end-of-drag value, which is the initial false state. One frame after a
        // drag ends, it applies the color of the item the list targets to the current sector
        // through SetColor.
        m_colorList.Dragging.DistinctUntilChanged().Where(x => !x).Skip(1).DelayFrame(1)
            .Subscribe(x =>
            {
                SetColor(m_colorList.TargetItemTransform.Value.GetComponentInChildren<PaintingColorPickerItem>().Color.Value.ToColor());
            })
            .AddTo(this);
        
        m_colorList.Dragging.CombineLatest(m_colorList.CurrentItemTransform, (dragging, item) => dragging ? item : null)
            .Where(x => x != null)
            .Select(x => x.GetComponent<PaintingColorPickerItem>().Color.Value.ToColor())
            .Subscribe(x =>
            {
				// While dragging, the sector previews the color under the list's current item.
				// SetColor commits it after the drag.
				CurrentSector.Value.color = x;
            })
            .AddTo(this);
        
        // don't invoke add while dragging
        AutoInvokeAdd.CombineLatest(Schemes.CombineLatest(CurrentSchemeItem.CombineLatest(m_schemeList.Dragging, (item, dragging) => dragging ? null : item), (schemes, item) => schemes.Count > 0 && item != null && item.SchemeType.Value == SchemeType.ADD), (autoInvoke, isAdd) => autoInvoke && isAdd)
            .CombineLatest(PickColor.CombineLatest(PickScheme, (color, scheme) => scheme && !color),
                (shouldPick, correctState) => shouldPick && correctState)
            .DistinctUntilChanged()
            .Throttle(TimeSpan.FromSeconds(0.5))
			.Where(x => x)
			.Subscribe(x => ShowColorPicker())
			.AddTo(this);
        
        // Set up last, because it reads DeleteSchemeAllowed and the force controller streams.
        SetupForceDestroy();
    }

    public Camera UiCamera
    {
        get
        {
            // Uses the first Canvas on this object or an ancestor that is not in overlay mode, and
            // takes its worldCamera. Camera.main is used when there is no such canvas or its
            // camera is null.
            var ret = new [] { transform }.Concat(transform.GetAncestors())
                .Select(x => x.GetComponent<Canvas>())
                .Where(x => x != null && x.renderMode != RenderMode.ScreenSpaceOverlay)
                .Select(x => x.worldCamera)
                .FirstOrDefault();

            return ret ?? Camera.main;
        }
    }

    /// <summary>
    /// Press-and-hold delete: holding the button builds fake force in the force controller, and
    /// reaching full power deletes the current scheme.
    /// </summary>
    private void SetupForceDestroy()
    {
        // Converts the center of the button's rect to a screen point through the UI camera and
        // hands it to the force controller as the origin of the force.
        m_forceDeleteButton
            .OnPointerDownAsObservable()
            .Select(x => UiCamera.WorldToScreenPoint(UiCamera.transform.TransformPoint(m_forceDeleteButton.transform.TransformPoint((m_forceDeleteButton.transform as RectTransform).rect.center))))
            .Subscribe(x =>
            {
                m_forceController.FakeForcePosition.Value = x;
            })
            .AddTo(this);

        // The force is active from pointer down until pointer up, or until the power reaches 1,
        // and only while deletion is allowed. Losing permission during a hold cuts it off.
        Observable.Merge(m_forceDeleteButton.OnPointerDownAsObservable().Select(x => true),
                        m_forceDeleteButton.OnPointerUpAsObservable().Select(x => false),
                        m_forceController.fakePower.Select(power => power >= 1.0f).DistinctUntilChanged().Where(complete => complete).Select(_ => false))
            .CombineLatest(DeleteSchemeAllowed, (l, r) => l && r)
            .Subscribe(x => m_forceController.FakeForceActive.Value = x)
            .AddTo(this);

        // DistinctUntilChanged makes this fire once each time the power first reaches 1, and not
        // on every frame it stays there.
        m_forceController.fakePower
            .Select(power => power >= 1.0f)
            .DistinctUntilChanged()
            .Where(x => x)
            .Subscribe(x => DeleteScheme())
            .AddTo(this);

        // Shakes the wheel with amplitude 50 × power². Power 0.5 gives 12.5. This writes the same
        // localPosition as the tween in StartReactive, so the value emitted last wins.
        m_forceController.fakePower
            .Select(x => x * x)
            .Select(x => x * 50.0f * SineFakeSmoothNoise.SineFakeSmoothNoise3d(Time.time * 12.0f + (x * 7.5f), 12345))
            .DistinctUntilChanged()
            .Subscribe(x => m_wheel.transform.localPosition = x)
            .AddTo(this);
    }

    private void UpdateWheelSectors(IList<BrickColor> scheme)
    {
        // Sector i gets scheme[QUADRANT_TO_COLOR[i]]. Zip stops at the shorter sequence, so an
        // empty scheme leaves every sector unchanged.
        m_sectors.Zip(Enumerable.Range(0, scheme.Count).Select(x => scheme[QUADRANT_TO_COLOR[x]]), (a, b) => Tuple.Create(a, b))
            .ForEach(color =>
            {
                color.Item1.color = color.Item2.ToColor();
            });
    }

    /// <summary>
    /// Paints the wheel for a scheme index. The Add slot maps to the index of the scheme equal to
    /// CurrentScheme (0 when none matches) or to the default slot, depending on AddClonesCurrent.
    /// The index is clamped into range, the wheel snaps to sector 0 at once, and the color list
    /// scrolls to scheme[0], which sector 0 shows.
    /// </summary>
    private void PrepareWheel(int schemeIndex)
    {
        if (schemeIndex == ADD_SCHEME_ITEM_INDEX)
        {
            if (AddClonesCurrent.Value)
            {
                schemeIndex = Schemes.Value.Index().Where(x => IsSameColors(CurrentScheme.Value, x.Item2)).Select(x => x.Item1).FirstOrDefault();
            }
            else
            {
                schemeIndex = DEFAULT_SCHEME_ITEM_INDEX;
            }
        }

        schemeIndex = Mathf.Clamp(schemeIndex, 0, Schemes.Value.Count - 1);

        var scheme = Schemes.Value[schemeIndex];
        
        m_wheel.Snap(0, true);
        
        UpdateWheelSectors(scheme);
        
        if (scheme.Count > 0)
        {
            m_colorList.Snap(GetColorIndex(scheme[0]), false);
        }
    }

	public void SetColor(Color color)
	{
		// Both copies are taken from CurrentScheme, so the comparison below detects whether
		// anything changed.
		var originalScheme = CurrentScheme.Value.ToList().ToArray();
        var newScheme = CurrentScheme.Value.ToList().ToArray();

        // The wheel's target sector selects the scheme slot: sector 1 edits color 2, and sector 3
        // edits color 0.
        var colorIndex = QUADRANT_TO_COLOR[m_wheel.TargetItem.Value];
        var brickColor = GetBrickColor(color);
		
		for (int i = 0; i < newScheme.Length; i++)
		{
            if (i == colorIndex)
            {
                newScheme[i] = brickColor;
            }
		}

		// An unchanged scheme skips cloning and the writes, but the analytics event and Save below
		// still run.
		if (!originalScheme.SequenceEqual(newScheme))
		{
            // A protected scheme is copied first, and CloneScheme snaps the list to the appended
            // copy before the write below.
            if (CurrentSchemeItem.Value.Protected.Value && AutoCloneProtected.Value)
            {
                CloneScheme();
            }

			CurrentSector.Value.color = color;
            // Writes the new array to the item, which feeds CurrentScheme, and into the Schemes
            // slot in place. The in-place write does not notify Schemes, so no rebuild happens.
            CurrentSchemeItem.Value.Colors.Value = Schemes.Value[CurrentSchemeIndex.Value] = newScheme;

            UpdateWheelSectors(newScheme);
		}

        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILDER_COLOR_EDIT, new [] { Tuple.Create(AnalyticsManager.PARAM_COLOR_ID , brickColor.ToHexString()) }.ToDictionary(x => x.Item1, x => x.Item2));
        Save();
	}

    private void Save()
    {
        // Persists all current schemes under the current target materials, including the empty Add
        // entry and the default entry.
        ColorSchemeManager.Instance.SaveColorSchemes(TargetMaterials.Value, Schemes.Value);
    }

    public void AcceptScheme()
    {
        // Entering scheme picking turns PickColor off through the exclusivity rule, which closes
        // the wheel.
        PickScheme.Value = true;

        SoundManager.instance.playSound(SoundEvent.GENERIC_OK);
        SoundManager.instance.playSoundDelayed(SoundEvent.PAINTMODE_HIDE_WHEEL, 0.1f);
    }

    /// <summary>
    /// Appends a copy of toClone, or of the current scheme, and selects it. Assigning Schemes
    /// rebuilds every item synchronously, and the new item's type is NORMAL for any index of 2 or
    /// more.
    /// </summary>
    public void CloneScheme(IList<BrickColor> toClone = null, bool snapImmediate = true)
    {
        Schemes.Value = Schemes.Value.Concat(new[] { (toClone ?? CurrentScheme.Value).ToList() }).ToList().ToArray();
        
        var newCurrentSchemeIndex = Schemes.Value.Count - 1;
        
        m_schemeList.Snap(newCurrentSchemeIndex, snapImmediate);
        
        // Replaces the appended entry with a fresh array so the item and the Schemes slot share
        // that array.
        var schemeColors = Schemes.Value[newCurrentSchemeIndex].ToList().ToArray();
        CurrentSchemeItem.Value.Colors.Value = Schemes.Value[newCurrentSchemeIndex] = schemeColors;
        CurrentSchemeItem.Value.SchemeType.Value = GetSchemeType(newCurrentSchemeIndex);
        
        // Finds the new item by child position. InitSchemes has moved the prefab out, so positions
        // match scheme indices.
        var target = m_schemeList.ItemContainer.transform.Cast<Transform>().Skip(newCurrentSchemeIndex)
            .FirstOrDefault().GetComponent<PaintingSchemeItem>();

        target.m_wheelObject.SetActive(false);
        
        // Hides the new item's mini-wheel again at the end of this frame and the next two, so it
        // stays hidden through the updates that follow the rebuild.
        Observable.Merge(Observable.Return(Unit.Default).DelayFrame(0, FrameCountType.EndOfFrame),
                        Observable.Return(Unit.Default).DelayFrame(1, FrameCountType.EndOfFrame),
                        Observable.Return(Unit.Default).DelayFrame(2, FrameCountType.EndOfFrame))
            .Subscribe(x =>
            {
                target.m_wheelObject.SetActive(false);
            })
            .AddTo(this);
    }
    
    public void DeleteScheme()
    {
        // Returns without effect unless deletion is currently allowed.
        if (!DeleteSchemeAllowed.Value)
            return;
        
        ForceDestroyAnimating.Value = true;
        
        // Plays the deletion on a copy of the wheel while the real wheel is hidden.
        var clone = GameObject.Instantiate(m_wheel.gameObject);
        
        // hacky way to "freeze" the wheel temporarilly
        clone.GetComponentsInChildren<MonoBehaviour>()
            .Where(x => !(x is UIBehaviour))
            .Where(x => x != null)
            .ForEach(component =>
            {
                GameObject.DestroyImmediate(component);
            });
        
        // Removes the objects named like the background-scale transforms from the copy.
        clone.GetComponentsInChildren<Transform>()
            .Where(x => m_pickerWheelBackgroundScale.Select(y => y.name).Contains(x.name))
            .Select(x => x.gameObject)
            .Where(x => x != null)
            .ForEach(go =>
            {
				Destroy(go);
            })
            ;

        clone.transform.SetParent(m_wheel.transform.parent, false);

		var animationFinish = Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(FORCE_DESTROY_ANIMATION_DURATION)).Publish().RefCount();
		var killSwitch = animationFinish;
		
		// Moves the copy with cubic easing toward Vector3.down × 10000 when it sits under a
		// Canvas, or toward zero otherwise. The kill switch ends the move after 1.125 s, and the
		// completion then destroys the copy, clears ForceDestroyAnimating and saves.
		InterpolateRx.Interpolate(
        Observable.Return(clone.transform.GetAncestors().Select(x => x.GetComponent<Canvas>()).Where(x => x != null).Select(x => Vector3.down * 10000.0f).FirstOrDefault()),
	        FORCE_DESTROY_ANIMATION_DURATION, x => x * x * x, clone.transform.position).TakeUntil(killSwitch).Subscribe(x =>
        {
            clone.transform.localPosition = x;
        }, () =>
        {
            Destroy(clone);

            ForceDestroyAnimating.Value = false;

            Save();
        })
        .AddTo(this);

        m_wheel.gameObject.SetActive(false);
        clone.SetActive(true);

        // Pairs "Quadrant " images with "Slug " images by their order and reparents each slug
        // under its quadrant, so each pair flies apart as one piece.
        var coloredQuadrants = clone.transform.GetComponentsInChildren<RawImage>(true).Where(x => x.name.StartsWith("Quadrant ")).ToArray()
            .Zip(clone.transform.GetComponentsInChildren<Image>(true).Where(x => x.name.StartsWith("Slug ")).ToArray(),
                (l, r) =>
                {
                    r.transform.SetParent(l.transform, true);
                    return l;
                }
            )
            .Select(x => x.transform)
            .ToArray();
        // Each quadrant moves outward along the line from the copy's center to its own center,
        // scaled by 12.5 plus a random amount of up to 7.5, and rotates up to 180° about a random
        // axis over the animation.
        var observables = coloredQuadrants.Select(quadrant =>
        {
            const float QUADRANT_MOVE_MAX = 12.5f;
            const float QUADRANT_MOVE_RAND = 7.5f;
            const float QUADRANT_ROTATE_MAX = 180.0f;

            var position = quadrant.localPosition;
            var direction = quadrant.transform.TransformPoint((quadrant as RectTransform).rect.center) - clone.transform.position;
            var move = direction * QUADRANT_MOVE_MAX + direction * UnityEngine.Random.value * QUADRANT_MOVE_RAND;
            var translate = quadrant.parent.InverseTransformPoint((quadrant.position + move));
            var rotation = quadrant.localRotation;
            var rotate = rotation * Quaternion.AngleAxis(UnityEngine.Random.value * QUADRANT_ROTATE_MAX, UnityEngine.Random.insideUnitSphere.normalized);
            
            return Observable.Zip(InterpolateRx.Interpolate(Observable.Return(translate), FORCE_DESTROY_ANIMATION_DURATION, x => x * x, position),
                         InterpolateRx.Interpolate(Observable.Return(rotate), FORCE_DESTROY_ANIMATION_DURATION, x => x, rotation),
                         (l, r) => Tuple.Create(quadrant, l, r));
        });

        observables.ToObservable().SelectMany(x => x).TakeUntil(killSwitch).Subscribe(x =>
        {
            x.Item1.localPosition = x.Item2;
            x.Item1.localRotation = x.Item3;
        })
        .AddTo(this);

        // Selects the default slot after the deletion, clamped to the current count, which still
        // includes the scheme being removed.
        var targetIndex = Mathf.Clamp(DEFAULT_SCHEME_ITEM_INDEX, 0, Schemes.Value.Count - 1);
        
        AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILDER_COLOR_DELETE);

        // Drops the current index. The new array rebuilds every item, and the removal reaches
        // storage through Save when the animation completes.
        Schemes.Value = Schemes.Value.Index().Where(x => x.Item1 != CurrentSchemeIndex.Value).Select(x => x.Item2).ToArray();
        
        // After 0.525 s and two end-of-frames, this returns to scheme picking. If the target index
        // still exists, it repaints the wheel, snaps the list and refreshes that item's colors and
        // type. It then hides the live wheel, and two frames later holds the wheel tween at 0
        // until PickColor turns true again.
        Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(FORCE_DESTROY_DELAY_DURATION))
            .Subscribe(x => { }, () =>
            {
                Observable.Return(Unit.Default).DelayFrame(2, FrameCountType.EndOfFrame)
                    .Do(x => PickScheme.Value = true)
                    .Do(foo =>
                    {
                        if (targetIndex < Schemes.Value.Count)
                        {
                            PrepareWheel(targetIndex);
                            m_schemeList.Snap(targetIndex, true);
                            var newSchemeColors = Schemes.Value[targetIndex].ToList().ToArray();
                            CurrentSchemeItem.Value.Colors.Value = Schemes.Value[targetIndex] = newSchemeColors;
                            CurrentSchemeItem.Value.SchemeType.Value = GetSchemeType(targetIndex);
                        }

                        m_wheel.gameObject.SetActive(false);
                    }).DelayFrame(2, FrameCountType.EndOfFrame)
                    .Subscribe(x => ColorWheelTweenOverride.Value = 0.0f)
                    .AddTo(this);
            });
    }

    /// <summary>
    /// Plays sounds and logs events. Selection, pick and turn sounds play only while the matching
    /// mode is on and the picker is visible.
    /// </summary>
    private void StartSoundReactive()
    {
        CurrentSchemeIndex
            .Where(x => PickScheme.Value && Visible.Value)
            .Subscribe(x => SoundManager.instance.playSoundDelayed(SoundEvent.PAINTMODE_SELECT_SCHEME, 0.5f))
            .AddTo(this);

        m_schemeList.Dragging
            .Where(x => x)
            .Subscribe(x => SoundManager.instance.playSound(SoundEvent.PAINTMODE_UNSELECT_SCHEME))
            .AddTo(this);

        PickColor.Where(x => x)
            .Subscribe(x =>
            {
                SoundManager.instance.playSound(SoundEvent.PAINTMODE_SHOW_WHEEL);
                AnalyticsManager.Instance.LogEvent(AnalyticsManager.EVENT_BUILDER_COLOR_PALETTE);
            })
            .AddTo(this);

        CurrentColorIndex
            .Where(x => PickColor.Value && Visible.Value)
            .Subscribe(x =>
            {
                SoundManager.instance.playSoundDelayed(SoundEvent.PAINTMODE_PICK_COLOR, 0.25f);
                SoundManager.instance.playSound(SoundEvent.GENERIC_OK2);
            })
            .AddTo(this);

        m_wheel.TargetItem
            .Where(x => PickColor.Value && Visible.Value)
            .Subscribe(x => SoundManager.instance.playSound(SoundEvent.PAINTMODE_TURN_WHEEL))
			.AddTo(this);
    }

    private void OnDestroy()
    {
        // Completing the subject also ends CurrentScheme's inner merges and
        // OnCurrentSchemeColorsChanged.
        _onCurrentSchemeColorsChangedInternal.OnCompleted();
        if (_currentSchemeColorsSubscription != null)
        {
            _currentSchemeColorsSubscription.Dispose();
            _currentSchemeColorsSubscription = null;
        }
    }
}
