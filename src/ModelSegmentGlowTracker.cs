/*
 * Gives every qualifying mesh renderer under a model root a glow component wired to shared fade
 * and glow materials. The whole root is scanned at start and again whenever a child model loads,
 * and each newly connected segment is scanned as it arrives. Subscriptions end when this component
 * is destroyed. Renderers that already have a glow component are skipped, so repeated scans never
 * add a second one.
 */
using UniRx;
using System;
using LinqTools;
using UnityEngine;

public class ModelSegmentGlowTracker : MonoBehaviour {

    public ModelSegment modelRoot;
    public Material fadeMaterial;
    public Material glowMaterial;
    public bool ignoreUnshadowed;

    void Start() {
        StartReactive();
        AddGlow(modelRoot);
        modelRoot.OnChildModelLoaded.Subscribe((x) => {
            AddGlow(modelRoot);
        } ).AddTo(this);
    }

    /// <summary>
    /// Runs before the first scan; the base version scans each newly connected segment, taken from
    /// the event's second item.
    /// </summary>
    protected virtual void StartReactive() {
        modelRoot.OnSegmentConnected.Select((x) => x.Item2).Subscribe((x) => {
            AddGlow(x);
        }).AddTo(this);
    }

    void AddGlow(ModelSegment segment) {
        segment.GetComponentsInChildren<MeshRenderer>().Where(ShouldGlow).ToList().ForEach((x) => {
            if (x.GetComponent<ModelSegmentGlow>() == null) {
                var newGlow = x.gameObject.AddComponent<ModelSegmentGlow>();
                newGlow.parent = segment;
                newGlow.origMaterials = x.sharedMaterials;
                newGlow.glowMaterial = glowMaterial;
                // One fade slot per current material, all using the same fade template.
                newGlow.fadeMaterials = new Material[x.sharedMaterials.Length];
                for (int i = 0; i < x.sharedMaterials.Length; i++) {
                    newGlow.fadeMaterials[i] = fadeMaterial;
                }
                newGlow.m_renderer = x;
                newGlow.m_filter = x.GetComponent<MeshFilter>();
            }
        });
    }

    protected virtual bool ShouldGlow(MeshRenderer renderer) {
        // When ignoreUnshadowed is set, only renderers that both cast and receive shadows get a glow.
        if (ignoreUnshadowed && (!renderer.receiveShadows || renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)) {
            return false;
        } else {
            return true;
        }
    }

}
