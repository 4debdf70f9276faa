/*
 * Gives the mesh pieces of connected child models box colliders and passes collider changes up the
 * segment hierarchy. When a child segment connects, its model object gets its own tracker, which
 * repeats the same wiring one level down. Each mesh filter that has no collider and is not
 * directly under a ConnectorContainer gets a BoxCollider. Whether that collider starts enabled
 * depends on enableColliders. InvalidateColliders climbs to the nearest tracker above and fires
 * the subject at every level, so a subscriber on an upper tracker hears about changes anywhere
 * beneath it.
 */
using LinqTools;
using MoreLinq;
using UniRx;
using UnityEngine;

[DisallowMultipleComponent]
public class ModelSegmentMeshColliderTracker : MonoBehaviour
{
    public enum CollidersEnabledMode
    {
        None,
        All,
        AttachedOnly
    }

    public ModelSegment m_modelSegment;

    private readonly Subject<Unit> _onCollidersInvalidated = new Subject<Unit>();

    public CollidersEnabledMode enableColliders = CollidersEnabledMode.AttachedOnly;

    public IObservable<Unit> OnCollidersInvalidated
    {
        get { return _onCollidersInvalidated; }
    }

    private ModelSegment Segment
    {
        // Falls back to a GetComponent lookup on every access while m_modelSegment is unset.
        get { return m_modelSegment != null ? m_modelSegment : GetComponent<ModelSegment>(); }
    }

    private void Start()
    {
        AddAndTrack(transform);
    }

    public void AddAndTrack(Transform transform)
    {
        if (Segment != null)
        {
            Segment.OnChildSegmentConnected.Subscribe(x =>
            {
                // A model object that already has a tracker is skipped, so its colliders are not
                // rebuilt here.
                if (x.Model.Value.gameObject.GetComponent<ModelSegmentMeshColliderTracker>() == null)
                {
                    var tracker = x.Model.Value.gameObject.AddComponent<ModelSegmentMeshColliderTracker>();
                    if (tracker != null)
                    {
                        // Set before AddAndTrack so the new tracker's Segment resolves to the
                        // connected segment x rather than to a component looked up on the model
                        // object.
                        tracker.m_modelSegment = x;

                        tracker.AddAndTrack(x.transform);

                        // Collects all additions so that one invalidation follows the whole pass
                        // instead of one per collider.
                        bool invalidate = false;

                        x.Model.Value.transform.GetComponentsInChildren<MeshFilter>().ForEach(meshFilter =>
                        {
                            // Existing colliders are left as they are.
                            if (meshFilter.GetComponent<Collider>() == null && ShouldManageColliders(meshFilter))
                            {
                                var collider = meshFilter.gameObject.AddComponent<BoxCollider>();
                                // Uses the ancestor-search overload, which in AttachedOnly mode
                                // asks the first ancestor ModelSegment found.
                                collider.enabled = ShouldBeEnabled(collider);
                                invalidate = true;
                            }
                        });

                        if(invalidate)
                        {
                            InvalidateColliders();
                        }
                    }
                }
            }).AddTo(this);

            Segment.OnChildSegmentDisconnected.Subscribe(x =>
            {
                InvalidateColliders();
            }).AddTo(this);

            Segment.OnChildModelLoaded.Subscribe(x =>
            {
                // Any later change of the segment's Model away from x invalidates; AddTo(x) ties
                // this subscription to x's lifetime.
                Segment.Model.Where(y => y != x).Subscribe(y =>
                {
                    InvalidateColliders();
                }).AddTo(x);

                bool invalidate = false;

                x.GetComponentsInChildren<MeshFilter>().ForEach(meshFilter =>
                {
                    if (meshFilter.GetComponent<Collider>() == null && ShouldManageColliders(meshFilter))
                    {
                        var collider = meshFilter.gameObject.AddComponent<BoxCollider>();
                        // Here the decision uses this tracker's own segment rather than an
                        // ancestor search.
                        collider.enabled = ShouldBeEnabled(collider, Segment);

                        invalidate = true;
                    }
                });

                if (invalidate)
                {
                    InvalidateColliders();
                }
            }).AddTo(this);

            // The mode is read once here, so changing enableColliders afterwards neither adds nor
            // removes this subscription.
            if (enableColliders == CollidersEnabledMode.AttachedOnly)
            {
                // Attach and detach are merged into one stream tagged true or false, and managed
                // colliders under the container are switched on or off to match. changed stays
                // false when no collider qualifies, so such events are filtered out and cause no
                // invalidation.
                Segment.OnContainerAttached.Select(x => Tuple.Create(x, true))
                    .Merge(Segment.OnContainerDetached.Select(x => Tuple.Create(x, false)))
                    .Select(x =>
                    {
                        bool changed = false;

                        x.Item1.GetComponentsInChildren<Collider>()
                            .Where(y => ShouldManageColliders(y))
                            .ForEach(y =>
                            {
                                y.enabled = x.Item2;
                                changed = true;
                            });

                        return changed;
                    })
                    .Where(x => x)
                    .Subscribe(x =>
                    {
                        InvalidateColliders();
                    }).AddTo(this);
            }
        }
    }

    protected virtual void InvalidateColliders()
    {
        // If the parent segment has no tracker, the parent's transform parent is tried. The
        // recursive call happens before this tracker's OnNext, so the topmost tracker notifies
        // first and this one last.
        if (Segment != null && Segment.Parent.Value != null)
        {
            var parentTracker = Segment.Parent.Value.GetComponent<ModelSegmentMeshColliderTracker>();
            if (parentTracker == null)
            {
                var grandparent = Segment.Parent.Value.transform.parent;
                if (grandparent != null)
                {
                    parentTracker = grandparent.GetComponent<ModelSegmentMeshColliderTracker>();
                }
            }

            if (parentTracker != null)
            {
                parentTracker.InvalidateColliders();
            }
        }
        _onCollidersInvalidated.OnNext(Unit.Default);
    }

    void OnDestroy()
    {
        // Completes the stream so subscribers are released when the component is destroyed.
        _onCollidersInvalidated.OnCompleted();
    }

    bool ShouldManageColliders(Component component)
    {
        // Returns false when the component's direct parent carries a ConnectorContainer, which
        // excludes those meshes from both collider creation and attach toggling.
        return component.transform.parent.GetComponent<ConnectorContainer>() == null;
    }

    bool ShouldBeEnabled(BoxCollider collider)
    {
        switch (enableColliders)
        {
            case CollidersEnabledMode.All:
                return true;
            case CollidersEnabledMode.None:
                return false;
            case CollidersEnabledMode.AttachedOnly:
                // Uses the first ModelSegment among the ancestors that GetAncestors yields;
                // FirstOrDefault gives false when none is found.
                return collider.transform.GetAncestors().Select(x => x.GetComponent<ModelSegment>()).Where(x => x != null).Take(1).Select(x => ShouldBeEnabled(x)).FirstOrDefault();
        }

        // Reached only for values outside the three defined modes.
        return false;
    }

    bool ShouldBeEnabled(BoxCollider collider, ModelSegment segment)
    {
        switch (enableColliders)
        {
            case CollidersEnabledMode.All:
                return true;
            case CollidersEnabledMode.None:
                return false;
            case CollidersEnabledMode.AttachedOnly:
                return ShouldBeEnabled(segment);
        }

        return false;
    }

    bool ShouldBeEnabled(ModelSegment segment)
    {
        // A root segment is always enabled; any other segment is enabled only when its parent
        // connector counts as attached.
        return segment.Root == segment || ModelSegment.IsAttached(segment.ParentConnector.Value);
    }
}
