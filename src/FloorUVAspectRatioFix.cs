/*
 * Gives the renderer its own copy of its material on Start, so texture changes do not reach other
 * renderers that share the material. It then scales and centres the main texture horizontally to
 * match the camera's pixel aspect against the render camera's aspect.
 */
using UnityEngine;

public class FloorUVAspectRatioFix : MonoBehaviour {

    public Camera m_camera;
    public Camera m_renderCamera;
    public MeshRenderer m_renderer;
    private Material m_materialInstance;
	void Start () {
        m_materialInstance = new Material(m_renderer.sharedMaterial);
        m_renderer.material = m_materialInstance;
        FixUV();
	}

    public void FixUV()
    {
        // For a 1920×1080 camera and a render aspect of 1.0, the scale is 1.778 and the offset is
        // (1 − 1.778) × 0.5 ≈ −0.389, which keeps the texture centred.
        m_materialInstance.mainTextureScale = new Vector2((float)m_camera.pixelWidth / (float)m_camera.pixelHeight / m_renderCamera.aspect, 1.0f);
        m_materialInstance.mainTextureOffset = new Vector2((1.0f - m_materialInstance.mainTextureScale.x) * 0.5f, 0.0f);
    }
}
