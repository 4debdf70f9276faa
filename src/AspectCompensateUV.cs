using UnityEngine;

public class AspectCompensateUV : UvZoom {

	public Camera m_camera;
	/// <summary>
	/// 1024 / 576f is about 1.78, so a 4:3 camera (1.33) gives aspect 0.75.
	/// </summary>
	public float targetAspectRatio = 1024 / 576f;

	public override void Apply() {
		// Uses Camera.main when no camera is assigned.
		Camera cam = m_camera != null ? m_camera : Camera.main;

		// camera aspect relative to the target aspect
		float aspect = cam.pixelWidth / (float)cam.pixelHeight / targetAspectRatio;

		// correct UV in center: (aspect, 1) / zoom
		Vector2 uvScale = new Vector2(aspect, 1) / zoom;

		// (1 - uvScale) * (0.5, pivot.y)
		Vector2 d = Vector2.one - uvScale;
		d.Scale(new Vector2(0.5f, pivot.y));


		// correct x co-ord
		float correctionX = (d.x - (1 - aspect) * 0.5f) / aspect;
		d = new Vector2(d.x - correctionX + correctionX * 2 * pivot.x, d.y);

		Apply(uvScale, d);
	}

}
