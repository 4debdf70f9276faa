/*
 * Forces an immediate relayout of a scroll rect's content when its children change, instead of
 * waiting for the layout system. Child changes are throttled to one frame at end of frame, so
 * adding ten items in one frame triggers a single ReLayout.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class ScrollAutoLayoutFix : MonoBehaviour
{
	public ScrollRect m_scrollRect;

	public ScrollRect ScrollRect
	{
		get
		{
			// Falls back to the ScrollRect on this object when the field is unassigned.
			return (!(m_scrollRect != null)) ? GetComponent<ScrollRect>() : m_scrollRect;
		}
	}

	private void Start()
	{
		StartReactive();
	}

	protected virtual void StartReactive()
	{
		ScrollRect.content.OnTransformChildrenChangedAsObservable().ThrottleFrame(1, FrameCountType.EndOfFrame).Subscribe(delegate
		{
			ReLayout();
		})
			.AddTo(this);
	}

	public void ReLayout()
	{
		ReLayout(ScrollRect);
	}

	public static void ReLayout(ScrollRect scrollRect)
	{
		RectTransform content = scrollRect.content;
		Transform parent = content.transform.parent;
		// Content is temporarily moved beside the scroll rect and restored to its original parent
		// at the end; the searches below look in the content itself, which carries the layout
		// components.
		content.transform.SetParent(scrollRect.transform.parent, worldPositionStays: false);
		// For each scrolling axis, the content's layout group places the children first, then the
		// scroll rect updates, then the size fitter resizes the content; the same
		// ContentSizeFitter serves both axes.
		if (scrollRect.vertical)
		{
			VerticalLayoutGroup verticalLayoutGroup = content.GetComponentInChildren<VerticalLayoutGroup>();
			ContentSizeFitter verticalSizeFitter = content.GetComponentInChildren<ContentSizeFitter>();
			if (verticalLayoutGroup != null)
			{
				verticalLayoutGroup.CalculateLayoutInputVertical();
				verticalLayoutGroup.SetLayoutVertical();
			}
			scrollRect.SetLayoutVertical();
			if (verticalSizeFitter != null)
			{
				verticalSizeFitter.SetLayoutVertical();
			}
		}
		if (scrollRect.horizontal)
		{
			HorizontalLayoutGroup horizontalLayoutGroup = content.GetComponentInChildren<HorizontalLayoutGroup>();
			ContentSizeFitter horizontalSizeFitter = content.GetComponentInChildren<ContentSizeFitter>();
			if (horizontalLayoutGroup != null)
			{
				horizontalLayoutGroup.CalculateLayoutInputHorizontal();
				horizontalLayoutGroup.SetLayoutHorizontal();
			}
			scrollRect.SetLayoutHorizontal();
			if (horizontalSizeFitter != null)
			{
				horizontalSizeFitter.SetLayoutHorizontal();
			}
		}
		// Restoring with worldPositionStays false keeps the content's local layout values rather
		// than its world position.
		content.transform.SetParent(parent, worldPositionStays: false);
	}
}
