/*
 * Snaps the video row to the nearest thumbnail step whenever the user isn't dragging and the
 * scroll has slowed below 1000 units per second; VideoLoader sets snapValue to one thumbnail width
 * plus padding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VideoScrollView : MonoBehaviour, IEventSystemHandler, IEndDragHandler, IBeginDragHandler
{
	public ScrollRect scrollRect;
	public RectTransform content;

	private bool isDragging;

	public float snapValue = 2000;
	private float snapSpeed = 4;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!isDragging)
		{
			if (scrollRect.velocity.magnitude < 1000)
			{
				// Nearest multiple of snapValue, the target position.
				float targetX = Mathf.Round(content.anchoredPosition.x / snapValue) * snapValue;

				// Eases offsetMin.x by deltaTime * 4 of the gap each frame. Example: snapValue
				// 1000 and x at -2400 give a target of -2000.
				content.offsetMin = new Vector2(Mathf.Lerp(content.offsetMin.x, targetX , Time.deltaTime * snapSpeed), 0);
			}
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		isDragging = true;
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{
		isDragging = false;
	}
}
