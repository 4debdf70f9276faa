/*
 * Drives one colour swatch in the painting colour picker: it paints its image from the Color
 * property, snaps the list to itself and applies its colour when clicked, and lights a glow while
 * it is the picker's current item. SelectionOffset compares this item's sibling index with the
 * current item's, and Selected is that offset being zero. While colour picking is on, the offset,
 * delayed 0.25 seconds, feeds two eased tweens that stretch the background's top and bottom edges
 * by up to 48 units. The lazy properties read m_colorPicker, so it must be assigned before they
 * are first used.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class PaintingColorPickerItem : MonoBehaviour {
	private const float SELECTED_PADDING_DELAY = 0.25f;
	private const float SELECTED_PADDING_TWEEN_DURATION = 0.25f;
	private const float PADDING_WHEN_SELECTED = 48f;

	public PaintingColorPicker m_colorPicker;
	public RectTransform m_background;
	public Image m_colorImage;
	public Button m_button;
	public Image m_activeGlowImage;

	public readonly ReactiveProperty<BrickColor> Color = new ReactiveProperty<BrickColor>();

	/// <summary>
	/// Built on first read and cached; true only while the colour list's target item is this
	/// transform.
	/// </summary>
	private IReadOnlyReactiveProperty<bool> _centered = null;
	public IReadOnlyReactiveProperty<bool> Centered {
		get {
			if (_centered == null) {
				_centered = m_colorPicker.m_colorList.TargetItemTransform.Select(x => x == transform).ToReadOnlyReactiveProperty();
			}
			return _centered;
		}
	}

	private IReadOnlyReactiveProperty<int> _selectionOffset = null;
	public IReadOnlyReactiveProperty<int> SelectionOffset {
		get {
			if (_selectionOffset == null) {
				_selectionOffset = m_colorPicker.CurrentColorListItem
					.DistinctUntilChanged()
					.Select(x => x == null ? -1 : (x.transform.GetSiblingIndex() - transform.GetSiblingIndex()))
					.ToReadOnlyReactiveProperty();
			}
			return _selectionOffset;
		}
	}

	private IReadOnlyReactiveProperty<bool> _selected = null;
	public IReadOnlyReactiveProperty<bool> Selected {
		get {
			if (_selected == null) {
				_selected = SelectionOffset
					.Select(x => x == 0)
					.ToReadOnlyReactiveProperty();
			}
			return _selected;
		}
	}

	private void Start() {
		StartReactive();
	}

	protected virtual void StartReactive() {
		Color
			.Subscribe(x => m_colorImage.color = x.ToColor())
			.AddTo(this);

		m_button.OnPointerClickAsObservable()
			.Subscribe(x => {
				m_colorPicker.m_colorList.Snap(transform as RectTransform, false);
				m_colorPicker.SetColor(Color.Value.ToColor());
			})
			.AddTo(this);

		var layoutSyncSource =
			m_colorPicker.PickColor
				.Select(x => x ? SelectionOffset.Delay(TimeSpan.FromSeconds(SELECTED_PADDING_DELAY)) : Observable.Empty<int>())
				.Switch()
                .Publish()
                .RefCount();

		layoutSyncSource
			.Select(x => x == 0 ? 1 : Mathf.Sign(x))
			.DistinctUntilChanged()
			.Interpolate(SELECTED_PADDING_TWEEN_DURATION, x => Mathf.SmoothStep(0, 1, x))
			.DistinctUntilChanged(x => Mathf.Round(x * 100))
			.Select(x => x * PADDING_WHEN_SELECTED)
			.DistinctUntilChanged()
			.Subscribe(padding => m_background.offsetMax = new Vector2(m_background.offsetMax.x, padding))
			.AddTo(this);

		layoutSyncSource
			.Select(x => x == 0 ? -1 : Mathf.Sign(x))
			.DistinctUntilChanged()
			.Interpolate(SELECTED_PADDING_TWEEN_DURATION, x => Mathf.SmoothStep(0, 1, x))
			.DistinctUntilChanged(x => Mathf.Round(x * 100))
			.Select(x => x * PADDING_WHEN_SELECTED)
			.DistinctUntilChanged()
			.Subscribe(padding => m_background.offsetMin = new Vector2(m_background.offsetMin.x, padding))
			.AddTo(this);

		Selected
			.Subscribe(selected => m_activeGlowImage.gameObject.SetActive(selected))
			.AddTo(this);
	}
}
