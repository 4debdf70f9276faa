/*
 * An entry in a painting color picker, driven by UniRx reactive properties. Colors is reordered
 * through PaintingColorPicker.QUADRANT_TO_COLOR and painted onto the sector images. The background
 * fades with the picker's ColorWheelTween while this item is the picker's current scheme. A
 * SchemeType of ADD swaps the wheel for the add object. All subscriptions end with this object
 * through AddTo(this).
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using LinqTools;

public class PaintingSchemeItem : MonoBehaviour
{
    public const float ROTATION = -90f;

    public RawImage[] m_sectors = new RawImage[0];
    public PaintingColorPicker m_colorPicker;
    public RawImage m_background;
    public Button m_button;
    public GameObject m_wheelObject;
    public GameObject m_addObject;

    public readonly ReactiveProperty<System.Collections.Generic.IList<BrickColor>> Colors =
        new ReactiveProperty<System.Collections.Generic.IList<BrickColor>>();
    public readonly ReactiveProperty<PaintingColorPicker.SchemeType> SchemeType =
        new ReactiveProperty<PaintingColorPicker.SchemeType>(PaintingColorPicker.SchemeType.NORMAL);

    private IReadOnlyReactiveProperty<bool> _protected;
    private IReadOnlyReactiveProperty<bool> _selected;

    /// <summary>
    /// Created lazily on first access; true for every scheme type except NORMAL.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> Protected
    {
        get
        {
            return _protected ?? (
                _protected = SchemeType.Select(x => x != PaintingColorPicker.SchemeType.NORMAL).ToReadOnlyReactiveProperty());
        }
    }
    /// <summary>
    /// Created lazily and needs m_colorPicker assigned; true while the picker's current scheme item
    /// is this one.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> Selected
    {
        get
        {
            return _selected ?? (
                _selected = m_colorPicker.CurrentSchemeItem.Select(x => x == this).ToReadOnlyReactiveProperty());
        }
    }

    // Use this for initialization
    void Start()
    {
        StartReactive();

        m_wheelObject.transform.eulerAngles = new Vector3(
            m_wheelObject.transform.eulerAngles.x,
            m_wheelObject.transform.eulerAngles.y, ROTATION);
    }

    protected virtual void StartReactive()
    {
        Colors
            .Where(x => x != null)
            .Select(colors =>
            {
                // Output position i takes colors[QUADRANT_TO_COLOR[i]]. Zip then pairs these with
                // the sectors and stops at the shorter sequence, so surplus colors or sectors are
                // left unchanged.
                return Enumerable.Range(0, colors.Count).
                    Select(index => colors[PaintingColorPicker.QUADRANT_TO_COLOR[index]]);
            })
            .SelectMany(x => m_sectors.Zip(x, (a, b) => Tuple.Create(a, b)).ToList())
            .Subscribe(x => x.Item1.color = x.Item2.ToColor())
            .AddTo(this);

        Selected
            .CombineLatest(m_colorPicker.ColorWheelTween, (sel, tween) =>
            {
                // InverseLerp clamps alpha to 0..1 as the tween moves from TWEEN_CUTOFF towards
                // 0.001875. When the item is not selected, the background stays fully opaque.
                return sel ? Mathf.InverseLerp(PaintingColorPicker.TWEEN_CUTOFF, 0.001875f, tween) : 1f;
            })
            .DistinctUntilChanged()
            .Select(x => new Color(1, 1, 1, x))
            .Subscribe(x => m_background.color = x)
            .AddTo(this);

        this.SchemeType
            .Select(x => x == PaintingColorPicker.SchemeType.ADD)
            .Subscribe(add =>
            {
                m_addObject.SetActive(add);
                m_wheelObject.SetActive(!add);
            })
            .AddTo(this);
    }
}
