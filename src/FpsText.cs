using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a smoothed frame rate, refreshed at most once every updateRate seconds of unscaled time.
/// </summary>
public class FpsText : MonoBehaviour
{
	// Logic
	private float lastTime;
	private float frameTime;     // Time it takes to display a frame
	private float nextFrameTime; // Time that the display the next frame started
	private Text text;

	/* Inspector Variables */
	public string formatString = "FPS: {0}";
	public float lowPassFilterAlpha = 0.15f;
	public float updateRate = 0.5f;
	private bool firstUpdate = true;

	/* Logic */
	private void Start()
	{
		text = GetComponentInChildren<Text>();  // Gets the first component of type Text associated with a child of this gameObject (it stops looking after it finds one).
	}

	private void Update()
	{
		if (text != null)
		{
			bool condition;

			if (firstUpdate)
			{
				lastTime = Time.unscaledTime;
				// Seeds the filter with the first frame's duration so the first reading isn't
				// divided by zero.
				nextFrameTime = frameTime = Time.unscaledDeltaTime;
				condition = true;
				firstUpdate = false;
			}
			else
			{
				nextFrameTime = Time.unscaledDeltaTime;
				condition = Time.unscaledTime - lastTime >= updateRate;
			}

			if (condition)
			{
				lastTime = Time.unscaledTime;
				// Shows the filtered value, e.g. frameTime 0.016 gives "62.50".
				text.text = string.Format(formatString, (1.0f / frameTime).ToString("00.00"));
			}
		}
	}

	private void FixedUpdate()
	{
		// Skipped until Update has seeded frameTime, so the filter never blends from zero.
		if (text != null && !firstUpdate)
		{
			// The frequency that Unity does physics, AI, and other stuff is at a 'consistent' time so if the display is running faster
			// than that we'll get spikes every 3 frames or so. To reduce that we use a low pass filter.
			frameTime = Mathf.Lerp(frameTime, nextFrameTime, lowPassFilterAlpha);
		}
	}
}
