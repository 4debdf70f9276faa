/*
 * When the Selectable under this item is clicked while the component is enabled, the owning
 * SnapScrollList snaps to this item's RectTransform. If the list or the click target is not
 * assigned in the inspector, it is found by looking up the hierarchy or down through the children.
 */
using System;
using CaptureAndSaveLib;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;
using Vector2 = UnityEngine.Vector2;
using Random = System.Random;
using LinqTools;

public class SnapScrollListItemClickSelection : MonoBehaviour {
    public SnapScrollList m_snapScrollList;
    public Selectable     m_clickTarget;

    /// <summary>
    /// When the field is null, the nearest ancestor that has a SnapScrollList is searched for again
    /// on each access.
    /// </summary>
    public SnapScrollList SnapScrollList =>
        m_snapScrollList != null
            ? m_snapScrollList
            : TransformAncestry.GetAncestors(transform)
                .Select(x => x.GetComponent<SnapScrollList>()).First(x => x != null);

    public Selectable ClickTarget =>
        m_clickTarget != null
            ? m_clickTarget
            : GetComponentInChildren<Selectable>();

    void Start() {
        StartReactive();
    }

    protected virtual void StartReactive() {
        // The enabled check runs on each click, so disabling the component stops snapping without
        // ending the subscription. AddTo ends the subscription when this object is destroyed.
        ClickTarget.OnPointerClickAsObservable().Where(x => enabled)
            .Subscribe(x => SnapScrollList.Snap(transform as RectTransform, false))
            .AddTo(this);
    }
}
