using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This expections the model to be uncentered
/// meaning given a unit cube, the texture is mapped in the corner
/// </summary>
public class UvZoom : MonoBehaviour {
	public Renderer m_renderer;
	public RawImage m_image;

	public bool applyOnStart;

	// zoom into texture
	public float zoom = 1;
	// where does the zoom relate to the texture
	public Vector2 pivot = new Vector2(0.5f, 0.5f);

	public string[]  m_textureNames = new string[]{"_MainTex"};
	public bool applyOnUpdate = true;

	void Start() {
		if (applyOnStart) Apply();
	}

	void Update() {
		if (applyOnUpdate)	Apply();
	}

	public virtual void Apply() {
		// Zoom 2 gives scale 0.5, and pivot (0.5, 0.5) then gives offset (0.25, 0.25), which keeps
		// the centre fixed. Zoom must be non-zero.
		Vector2 uvScale  = Vector2.one / zoom;
		Vector2 uvOffset = (Vector2.one - uvScale);
		uvOffset.Scale(pivot);

		Apply(uvScale, uvOffset);
	}

	protected virtual void Apply(Vector2 uvScale, Vector2 uvOffset) {
		var renderer = m_renderer != null ? m_renderer : GetComponent<MeshRenderer>();
		var image = m_image != null ? m_image : GetComponent<RawImage>();

		if(renderer != null)
			foreach(string texName in m_textureNames) {
				// Reading material gives this renderer its own instance, so shared materials stay
				// unchanged.
				renderer.material.SetTextureScale(texName, uvScale);
				renderer.material.SetTextureOffset(texName, uvOffset);
			}

		if(image != null) {
			image.uvRect = new Rect(uvOffset, uvScale);
		}
	}
}
