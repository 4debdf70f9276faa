/*
 * Fades and glows one mesh renderer every frame, driven by its model segment's selection, a
 * rebuild progress or a force controller's glow power. Apply picks a state and writes Glow and
 * Alpha, and each setter clamps to 0..1, ignores unchanged values and edits the renderer's shared
 * material array. Glow adds a per-component copy of the glow template whose opacity and tint
 * follow the value. Alpha swaps the ordinary materials for transparent copies, for glow-only slots
 * at zero, or back to the saved originals at one. A mesh with several submeshes is cloned once
 * with an extra submesh holding every triangle, so a single glow material covers the whole mesh.
 */
using System.Collections.Generic;
using LinqTools;
using UnityEngine;
using UniRx;

[DisallowMultipleComponent]
public class ModelSegmentGlow : MonoBehaviour {

    // Glow-in delay on selection.
    const float GLOW_IN_DELAY = 0.15f;
    const bool FADE_OUT_WITH_FORCE = true;
    /// <summary>
    /// Force glow power falling from this value to the low clamp fades the detached glow in: power
    /// 1 or more gives none, 0.875 or less gives full, and 0.9375 gives half.
    /// </summary>
    const float FADE_OUT_WITH_FORCE_CLAMP_HIGH = 1;
    const float FADE_OUT_WITH_FORCE_CLAMP_LOW = 1 - 0.125f;
    /// <summary>
    /// Half this is the cosine amplitude of the attached pulse, and the ramped base sits midway
    /// between 1 minus it and 1, so a full glow swings between 0.775 and 1.
    /// </summary>
    const float SELECTION_ATTACHED_PULSE_POWER = 0.225f;
    const float SELECTION_DETACHED_GLOW_MIN = 0.45f;
    const float SELECTION_DETACHED_GLOW_MAX = 0.6f;
    /// <summary>
    /// Divides Time.time before the cosine: the attached pulse also multiplies by pi and cycles
    /// once a second, while the detached one does not and cycles about every 3.14 seconds.
    /// </summary>
    const float SELECTION_PULSE_PERIOD = 0.5f;
    const float GLOW_IN_DURATION_FORCE = 0.3f;
    const float GLOW_IN_DURATION_IDLE = 0.5f;

    public ModelSegment parent;
    public bool allowGlow = true;
    public Material[] origMaterials = new Material[0];
    public Material[] fadeMaterials = new Material[0];
    public Material glowMaterial;
    public MeshRenderer m_renderer;
    public ForceController forceController;
    public MeshFilter m_filter;

    /// <summary>
    /// Snapshot of the renderer's non-glow materials, taken when alpha first drops below 1 and
    /// restored, then cleared, when alpha returns to 1.
    /// </summary>
    Material[] _nonGlowMaterialsOriginal;
    /// <summary>
    /// Transparent copies made from that snapshot, keyed by copy with the source as value so each
    /// copy's alpha can be scaled from its source; destroyed when alpha returns to 1.
    /// </summary>
    Dictionary<Material, Material> _nonGlowMaterialsAlpha;
    /// <summary>
    /// Set after the first submesh attempt even when the mesh needed none, so the mesh is cloned at
    /// most once per component.
    /// </summary>
    bool _glowSubmeshInitialized;

    public bool rebuilding;
    public float rebuildingProgress;

    public Vector3 originalLocalPosition = new Vector3(-1, -1, -1);
    public Vector3 originalRotation;

    public Vector3 startRotation, startLocalPosition;

    readonly int _opacityPropertyId = Shader.PropertyToID("_Opacity");

    /// <summary>
    /// Per-component instance of the glow template, present only while Glow is above zero; the
    /// template itself is never edited.
    /// </summary>
    Material _glowMaterial;
    float _alpha = 1;
    /// <summary>
    /// Template opacity read when the instance is created, so glow 0.5 on a base of 0.8 writes 0.4.
    /// </summary>
    float _baseGlowOpacity;
    float _glow;
    /// <summary>
    /// Both start times are set on Start, as the engine time cannot be read in a field initializer,
    /// and reset whenever the segment leaves a state, so the glow-in ramp restarts on each
    /// transition.
    /// </summary>
    float _selectedAttachedStartTime;
    float _selectedDetachedStartTime;

    /// <summary>
    /// Falls back to a child search on every access when no renderer was assigned.
    /// </summary>
    public MeshRenderer Renderer {
        get {
            return m_renderer != null ? m_renderer : GetComponentInChildren<MeshRenderer>();
        }
    }

    /// <summary>
    /// Prefers the assigned filter, then the assigned renderer's own filter, then a child search.
    /// </summary>
    public MeshFilter MeshFilter {
        get {
            return m_filter != null ? m_filter : m_renderer != null ? m_renderer.GetComponent<MeshFilter>() : GetComponentInChildren<MeshFilter>();
        }
    }

    public float Alpha {
        get {
            return _alpha;
        }
        set {
            value = Mathf.Clamp01(value);
            if (_alpha == value) {
                return;
            }
            _alpha = value;
            if (_alpha < 1) {
                // Both the template and the instance are left out, so the snapshot holds only the
                // segment's own materials however many glow slots are present.
                if (_nonGlowMaterialsOriginal == null && Renderer != null) {
                    List<Material> materials = new List<Material>();
                    for (int i = 0; i < Renderer.sharedMaterials.Length; i++) {
                        var material = Renderer.sharedMaterials[i];
                        if (material != glowMaterial && material != _glowMaterial) {
                            materials.Add(material);
                        }
                    }
                    _nonGlowMaterialsOriginal = materials.ToArray();
                }
                if (_alpha == 0) {
                    // With no glow instance the renderer gets an empty material array and draws
                    // nothing.
                    if (_glowMaterial == null && Renderer != null) {
                        if (Renderer.sharedMaterials.Length > 0) {
                            Renderer.sharedMaterials = new Material[0];
                        }
                    } else {
                        // Otherwise every slot becomes the glow instance, one per saved material,
                        // written only when some slot still holds something else.
                        bool shouldSetMaterials = false;
                        for (int i = 0; Renderer != null && i < Renderer.sharedMaterials.Length; i++) {
                            var material = Renderer.sharedMaterials[i];
                            if (material != _glowMaterial) {
                                shouldSetMaterials = true;
                                break;
                            }
                        }
                        if (shouldSetMaterials) {
                            Renderer.sharedMaterials = Enumerable.Repeat<Material>(_glowMaterial, _nonGlowMaterialsOriginal.Length).AsSafeEnumerable().ToArray();
                        }
                    }
                } else {
                    if (_nonGlowMaterialsAlpha == null) {
                        var materials = new Dictionary<Material, Material>();
                        for (int i = 0; i < _nonGlowMaterialsOriginal.Length; i++) {
                            Material material = _nonGlowMaterialsOriginal[i];
                            // Fade templates are picked by index and clamped, so slots past the
                            // end of the list reuse its last entry; with an empty list the source
                            // is copied and made transparent instead.
                            materials.Add(CreateFadeMaterial(material, fadeMaterials.Length > 0 ? fadeMaterials[Mathf.Clamp(i, 0, fadeMaterials.Length - 1)] : null), material);
                        }
                        _nonGlowMaterialsAlpha = materials;
                    }
                    _nonGlowMaterialsAlpha.ToList().ForEach((x) => {
                        // Each copy keeps its colour with alpha scaled from its source: alpha 0.5
                        // over a source alpha of 0.8 gives 0.4.
                        x.Key.color = new Color(x.Key.color.r, x.Key.color.g, x.Key.color.b, _alpha * x.Value.color.a);
                    });
                    // The array is rebuilt only when a copy is missing from the renderer, putting
                    // the glow instance after the copies when it exists.
                    bool shouldSetMaterials = true;
                    foreach (var material in _nonGlowMaterialsAlpha.Keys) {
                        bool containsMaterial = false;
                        foreach (var containedMaterial in Renderer.sharedMaterials) {
                            if (containedMaterial == material) {
                                containsMaterial = true;
                                break;
                            }
                        }
                        if (!containsMaterial) {
                            shouldSetMaterials = false;
                            break;
                        }
                    }
                    if (!shouldSetMaterials) {
                        Material[] mats;
                        if (_glowMaterial == null) {
                            mats = new Material[_nonGlowMaterialsAlpha.Count];
                            int i = 0;
                            foreach (var material in _nonGlowMaterialsAlpha.Keys) {
                                mats[i++] = material;
                            }
                        } else {
                            mats = new Material[_nonGlowMaterialsAlpha.Count + 1];
                            int i = 0;
                            foreach (var material in _nonGlowMaterialsAlpha.Keys) {
                                mats[i++] = material;
                            }
                            mats[i++] = _glowMaterial;
                        }
                        Renderer.sharedMaterials = mats;
                    }
                }
            } else {
                // Originals are reassigned only if one is missing, with the glow instance in the
                // last slot; with several originals the whole-mesh submesh is prepared first so
                // that slot covers everything.
                if (_nonGlowMaterialsOriginal != null) {
                    bool shouldSetMaterials = true;
                    foreach (var material in _nonGlowMaterialsOriginal) {
                        bool containsMaterial = false;
                        foreach (var containedMaterial in Renderer.sharedMaterials) {
                            if (containedMaterial == material) {
                                containsMaterial = true;
                                break;
                            }
                        }
                        if (!containsMaterial) {
                            shouldSetMaterials = false;
                            break;
                        }
                    }
                    if (!shouldSetMaterials) {
                        if (_glowMaterial != null) {
                            if (_nonGlowMaterialsOriginal.Length > 1) {
                                EnsureGlowSubMesh();
                            }
                            Renderer.sharedMaterials = _nonGlowMaterialsOriginal.AsSafeEnumerable().Concat(new Material[] { _glowMaterial }).ToArray();
                        } else {
                            Renderer.sharedMaterials = _nonGlowMaterialsOriginal.AsSafeEnumerable().ToArray();
                        }
                    }
                }
                // Clearing the snapshot and destroying the copies lets the next fade take a fresh
                // snapshot of whatever the renderer then holds.
                _nonGlowMaterialsOriginal = null;
                if (_nonGlowMaterialsAlpha != null) {
                    foreach (var mat in _nonGlowMaterialsAlpha.Keys) {
                        Destroy(mat);
                    }
                    _nonGlowMaterialsAlpha = null;
                }
            }
        }
    }

    public float Glow {
        get {
            return _glow;
        }
        set {
            value = Mathf.Clamp01(value);
            if (_glow == value) {
                return;
            }
            _glow = value;
            if (_glow > 0) {
                // Created lazily from the template and recreated after each drop to zero,
                // rereading the base opacity each time.
                if (_glowMaterial == null) {
                    _baseGlowOpacity = glowMaterial.GetFloat(_opacityPropertyId);
                    _glowMaterial = new Material(glowMaterial);
                }
                _glowMaterial.SetFloat(_opacityPropertyId, _baseGlowOpacity * _glow);
                if (forceController != null) {
                    // Tinted with the current force colour on every change of value.
                    _glowMaterial.color = forceController.ForceColor.Value;
                }
                bool containsGlowMaterial = false;
                foreach (var containedMaterial in Renderer.sharedMaterials) {
                    if (containedMaterial == _glowMaterial) {
                        containsGlowMaterial = true;
                        break;
                    }
                }
                // With several materials the mesh gets its whole-mesh submesh and glow fills the
                // slots up to the mesh's submesh count; with one material the glow is appended,
                // and Unity draws an extra slot over the last submesh.
                if (!containsGlowMaterial) {
                    if (Renderer.sharedMaterials.Length > 1) {
                        EnsureGlowSubMesh();
                        int desiredSubMeshCount = MeshFilter != null ? MeshFilter.sharedMesh.subMeshCount : Renderer.sharedMaterials.Length;
                        if (desiredSubMeshCount > Renderer.sharedMaterials.Length) {
                            Renderer.sharedMaterials = (from x in Renderer.sharedMaterials.AsSafeEnumerable() where x != _glowMaterial select x).Concat(Enumerable.Repeat(_glowMaterial, desiredSubMeshCount - Renderer.sharedMaterials.Length)).AsSafeEnumerable().ToArray();
                        }
                    } else {
                        Renderer.sharedMaterials = Renderer.sharedMaterials.Concat(new Material[] { _glowMaterial }).AsSafeEnumerable().ToArray();
                    }
                }
            } else {
                // At zero the array is rebuilt from the materials ahead of the first glow slot and
                // the glow instance is destroyed.
                var newMaterials = new List<Material>();
                foreach (var material in Renderer.sharedMaterials) {
                    bool skipMaterial = false;
                    if (material == _glowMaterial) {
                        skipMaterial = true;
                        break;
                    }
                    if (!skipMaterial) {
                        newMaterials.Add(material);
                    }
                }
                Renderer.sharedMaterials = newMaterials.ToArray();
                Destroy(_glowMaterial);
                _glowMaterial = null;
            }
        }
    }

    void Start() {
        _selectedAttachedStartTime = _selectedDetachedStartTime = Time.time;
        // Without an assigned controller the main camera's ForceController is used, if it has one.
        if (forceController == null) {
            forceController = Camera.main.GetComponent<ForceController>();
        }
    }

    void Update() {
        Apply();
    }

    /// <summary>
    /// States are checked in priority order: rebuilding, fake glow power, not selected, selected
    /// while attached, selected while detached. Every branch sets Glow before Alpha because the
    /// Alpha setter reads the glow instance that Glow creates or destroys.
    /// </summary>
    public void Apply() {
        if (rebuilding) {
            Glow = Mathf.Clamp01(MathsHelper.Map(rebuildingProgress, 0, 1, 1, 0));
            Alpha = Mathf.Clamp01(MathsHelper.Map(rebuildingProgress, 0, 1, 0, 1));
        } else if (forceController != null && forceController.GlowUseFakePower.Value) {
            Glow = allowGlow ? forceController.GlowPower.Value : 0;
            Alpha = 1;
        } else if (parent == null || !parent.Selected.Value || parent.ParentConnector.Value == null || parent.Root.SelectedConnector.Value != parent.ParentConnector.Value && !parent.Root.ParentContainer.Value.Selected.Value) {
            // Not selected - should not glow.
            Glow = 0;
            Alpha = 1;
            _selectedAttachedStartTime = _selectedDetachedStartTime = Time.time;
        } else if (ModelSegment.IsAttached(parent.Root.SelectedConnector.Value)) {
            // Selected, attached to arm.
            // Pulsate strongly.
            Glow = Mathf.SmoothStep(0, 1, ((Time.time - GLOW_IN_DELAY) - _selectedAttachedStartTime) / GLOW_IN_DURATION_FORCE) * Mathf.Lerp(1 - SELECTION_ATTACHED_PULSE_POWER, 1, 0.5f) + 0.5f * SELECTION_ATTACHED_PULSE_POWER * Mathf.Cos((Time.time / SELECTION_PULSE_PERIOD) * Mathf.PI);
            Alpha = 1;
            _selectedDetachedStartTime = Time.time;
        } else {
            // Selected, detached from arm.
            // Pulsate around mid.
            float glowWithoutForce = Mathf.Lerp(SELECTION_DETACHED_GLOW_MIN, SELECTION_DETACHED_GLOW_MAX, 0.5f + 0.5f * Mathf.Cos(Time.time / SELECTION_PULSE_PERIOD)) * Mathf.SmoothStep(0, 1, ((Time.time - GLOW_IN_DELAY) - _selectedDetachedStartTime) / GLOW_IN_DURATION_IDLE);
            Glow = glowWithoutForce * Mathf.InverseLerp(FADE_OUT_WITH_FORCE_CLAMP_HIGH, FADE_OUT_WITH_FORCE_CLAMP_LOW, forceController.GlowPower.Value);
            // Alpha 0 leaves only glow slots, or no materials at all once the glow has faded to
            // zero.
            Alpha = 0;
            _selectedAttachedStartTime = Time.time;
        }
    }

    void EnsureGlowSubMesh() {
        if (!_glowSubmeshInitialized) {
            PrepareGlowSubMesh();
            _glowSubmeshInitialized = true;
        }
    }

    void PrepareGlowSubMesh() {
        if (MeshFilter == null || MeshFilter.sharedMesh.subMeshCount <= 1) {
            return;
        }
        // Edits go to a clone, leaving the original shared mesh unchanged; the clone gains one
        // submesh holding every triangle, so 2 submeshes become 3 with the third covering the
        // whole mesh.
        var subbedMesh = Instantiate(MeshFilter.sharedMesh);
        var triangles = new List<int>();
        for (int i = 0; i < subbedMesh.subMeshCount; i++) {
            triangles.AddRange(subbedMesh.GetTriangles(i));
        }
        subbedMesh.subMeshCount++;
        subbedMesh.SetTriangles(triangles, subbedMesh.subMeshCount - 1);
        MeshFilter.sharedMesh = subbedMesh;
    }

    /// <summary>
    /// Without a fade template the source is copied and switched to source-alpha blending with
    /// depth writes off in render queue 3000; with one, the template is copied and given the
    /// source's colour, main texture and its offset and scale.
    /// </summary>
    static Material CreateFadeMaterial(Material baseMaterial, Material fadeMaterial = null) {
        if (fadeMaterial == null) {
            var mat = Instantiate(baseMaterial);
            mat.SetFloat("_Mode", 2);
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt("_ZWrite", 0);
            mat.DisableKeyword("_ALPHATEST_ON");
            mat.EnableKeyword("_ALPHABLEND_ON");
            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            mat.renderQueue = 3000;
            return mat;
        } else {
            var mat = Instantiate(fadeMaterial);
            mat.color = baseMaterial.color;
            mat.mainTexture = baseMaterial.mainTexture;
            mat.mainTextureOffset = baseMaterial.mainTextureOffset;
            mat.mainTextureScale = baseMaterial.mainTextureScale;
            return mat;
        }
    }

}
