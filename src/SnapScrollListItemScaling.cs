/*
 * Scales and shifts an item of a SnapScrollList according to the offset the list reports for it.
 * That offset is normalized by the list's world span, then reshaped by exponents into separate
 * scale, translation and mid-translation curves. Pipelines built in StartReactive write the
 * results to ScaleTransform and TranslateTransform whenever the position, parent or any tuning
 * property changes. The derived properties are built lazily and cached.
 */
using System;
using CaptureAndSaveLib;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;
using Vector2 = UnityEngine.Vector2;
using Random = System.Random;
using LinqTools;

public class SnapScrollListItemScaling : MonoBehaviour {
    public SnapScrollList m_snapScrollList;
    public Canvas         m_canvas;

    public Transform ScaleTransform;
    public Transform TranslateTransform;

    /// <summary>
    /// These cache the lazily built streams, so each pipeline is created only once.
    /// </summary>
    IReadOnlyReactiveProperty<float> _offset;
    IReadOnlyReactiveProperty<float> _scaleOffset;
    IReadOnlyReactiveProperty<float> _translationOffset;
    IReadOnlyReactiveProperty<float> _translationOffsetMid;

    public FloatReactiveProperty   ScaleExponent           = new FloatReactiveProperty(1f);
    public FloatReactiveProperty   TranslationExponent     = new FloatReactiveProperty(1f);
    public FloatReactiveProperty   TranslationExponentMid  = new FloatReactiveProperty(1f);
    public FloatReactiveProperty   ScaleMin                = new FloatReactiveProperty(0.75f);
    public FloatReactiveProperty   ScaleMax                = new FloatReactiveProperty(1f);
    public Vector3ReactiveProperty TranslationMin          = new Vector3ReactiveProperty(Vector3.zero);
    public Vector3ReactiveProperty TranslationMax          = new Vector3ReactiveProperty(Vector3.zero);
    public Vector3ReactiveProperty TranslationMidMin       = new Vector3ReactiveProperty(Vector3.zero);
    public Vector3ReactiveProperty TranslationMidMax       = new Vector3ReactiveProperty(Vector3.zero);

    public SnapScrollList SnapScrollList =>
        m_snapScrollList != null
            ? m_snapScrollList
            : TransformAncestry.GetAncestors(transform)
                .Select(x => x.GetComponent<SnapScrollList>()).First(x => x != null);

    public Canvas Canvas =>
        m_canvas != null
            ? m_canvas
            : TransformAncestry.GetAncestors(transform)
                .Select(x => x.GetComponent<Canvas>()).First(x => x != null);

    /// <summary>
    /// The list's offset is doubled and divided by the span measured against the canvas; an offset
    /// of 150 with a span of 600 gives 0.5.
    /// </summary>
    float CalculateOffset() {
        return 2f * SnapScrollList.CalculateOffset(transform as RectTransform) /
               SnapScrollList.GetWorldSpan(Canvas.transform as RectTransform, true);
    }

    /// <summary>
    /// Emits once at the start, then again when the world position changes (polled each frame) or
    /// the parent changes. DistinctUntilChanged keeps repeated values from re-running downstream
    /// work.
    /// </summary>
    public IReadOnlyReactiveProperty<float> Offset =>
        _offset ?? (_offset =
        Observable.Merge(Observable.Return(Unit.Default), this.ObserveEveryValueChanged(x => transform.position).AsUnitObservable(),
                this.OnTransformParentChangedAsObservable())
            .Select(x => CalculateOffset())
            .DistinctUntilChanged().ToReadOnlyReactiveProperty());

    /// <summary>
    /// Keeps the sign and raises the magnitude to the exponent, so an offset of -0.5 with exponent
    /// 2 gives -0.25.
    /// </summary>
    IReadOnlyReactiveProperty<float> ScaleOffset =>
        _scaleOffset ?? (_scaleOffset =
        Offset.CombineLatest(ScaleExponent, (offset, exponent) => Mathf.Sign(offset) * Mathf.Pow(Mathf.Abs(offset), exponent))
            .ToReadOnlyReactiveProperty());

    public IReadOnlyReactiveProperty<float> TranslationOffset =>
        _translationOffset ?? (_translationOffset =
        Offset.CombineLatest(TranslationExponent, (offset, exponent) => Mathf.Sign(offset) * Mathf.Pow(Mathf.Abs(offset), exponent))
            .ToReadOnlyReactiveProperty());

    /// <summary>
    /// The term 0.5-0.5cos(2πx) is 0 at magnitudes 0 and 1 and peaks at 1 at magnitude 0.5. An
    /// offset of 0.25 gives 0.5 before the exponent.
    /// </summary>
    public IReadOnlyReactiveProperty<float> TranslationOffsetMid =>
        _translationOffsetMid ?? (_translationOffsetMid =
        Offset.CombineLatest(TranslationExponentMid,
                (offset, exponent) => Mathf.Sign(offset) * Mathf.Pow(0.5f - 0.5f * Mathf.Cos(Mathf.Abs(offset) * Mathf.PI * 2), exponent))
            .ToReadOnlyReactiveProperty());

    void Start() {
        StartReactive();
    }

    protected virtual void StartReactive() {
        // Eases from ScaleMax at offset 0 to ScaleMin at magnitude 1 or more, because SmoothStep
        // clamps. With the defaults, an offset of 0.5 gives 0.875.
        Observable.CombineLatest(ScaleOffset, ScaleMin, ScaleMax)
            .Select(x => Mathf.SmoothStep(x[2], x[1], Mathf.Abs(x[0])))
            .Where(x => ScaleTransform != null)
            .Subscribe(x => ScaleTransform.localScale = Vector3.one * x)
            .AddTo(this);

        // Negative offsets ease toward TranslationMin and positive ones toward TranslationMax. The
        // mid blend is added on top, so at offset 0 the position is zero. Null transforms are
        // checked on each emission.
        TranslationOffset
            .CombineLatest(Observable.CombineLatest(TranslationMin, TranslationMax),
                (offset, range) => UniRx.Tuple.Create(offset, range))
            .Select(x => Mathf.SmoothStep(0, 1, Mathf.Clamp01(-x.Item1)) * x.Item2[0] +
                         Mathf.SmoothStep(0, 1, Mathf.Clamp01(x.Item1)) * x.Item2[1])
            .CombineLatest(
                TranslationOffsetMid
                    .CombineLatest(Observable.CombineLatest(TranslationMidMin, TranslationMidMax),
                        (offset, range) => UniRx.Tuple.Create(offset, range))
                    .Select(x => Mathf.SmoothStep(0, 1, Mathf.Clamp01(-x.Item1)) * x.Item2[0] +
                                 Mathf.SmoothStep(0, 1, Mathf.Clamp01(x.Item1)) * x.Item2[1]),
                (ext, mid) => ext + mid)
            .Where(x => TranslateTransform != null)
            .Subscribe(x => TranslateTransform.localPosition = x)
            .AddTo(this);
    }
}
