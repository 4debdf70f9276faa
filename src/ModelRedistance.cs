/*
 * Keeps a RedistanceToFitViewport radius large enough to enclose the model's child box colliders
 * as seen from this transform. Start hooks collider-count changes and model changes to ReDistance.
 * A model change also sets snapPending, so LateUpdate runs ReDistance once more after that frame's
 * updates.
 */
using System;
using ArabicSupport;
using PopupDialog;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

public class ModelRedistance : MonoBehaviour {
    public RedistanceToFitViewport m_fitViewport;
    public ModelSegmentMeshColliderTracker m_colliderTracker;

    ModelSegmentMeshColliderTracker ColliderTracker { get { return m_colliderTracker != null ? m_colliderTracker : GetComponent<ModelSegmentMeshColliderTracker>(); } }
    
    private bool snapPending = false;
    private void Start()
    {
        if (ColliderTracker != null)
        {
            ColliderTracker.OnCollidersInvalidated.Select(x => GetComponentsInChildren<BoxCollider>().Length).DistinctUntilChanged().Subscribe(x => ReDistance()).AddTo(this);

            if (ColliderTracker.m_modelSegment != null)
            {
                ColliderTracker.m_modelSegment.Model.Subscribe(x =>
                    {
                        snapPending = true;
                        ReDistance();
                    })
                    .AddTo(this);
            }
        }
    }

    void ReDistance()
    {
        if (m_fitViewport != null)
        {
            // An empty model segment collapses the radius to zero.
            if (ColliderTracker.m_modelSegment != null && ColliderTracker.m_modelSegment.Model.Value == null)
            {
                m_fitViewport.radius = 0f;
            }
            else
            {
                var bounds = ModelRecenter.CalculateBounds(transform);
                // The radius is the sphere radius plus the distance of its center, so a radius of
                // 2 with a center 1.5 away gives 3.5, covering the whole sphere from this
                // position.
                m_fitViewport.radius = bounds.Radius + Vector3.Distance(bounds.Center, transform.position);
            }
        }
    }

    private void LateUpdate()
    {
        if (snapPending)
        {
            ReDistance();
            snapPending = false;
        }
    }
}
