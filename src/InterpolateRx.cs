/*
 * Turns a stream of discrete values into a stream that glides toward each new value over a fixed
 * duration, driven by Unity's per-frame update stream and eased by a curve that maps normalized
 * time to a blend weight. The generic core keeps a stack of pending targets stamped with
 * Time.time. Each frame it blends the settled value through every pending target in arrival order
 * and emits the result. The typed overloads wrap float, vector and quaternion values in a one-item
 * Tuple so they meet the class constraint, supply a matching lerp or slerp, and unwrap the output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class InterpolateRx
{
    /// <summary>
    /// Easing curves map normalized time 0..1 to a blend weight; SINE gives 0 at 0, 0.5 at 0.5 and
    /// 1 at 1, while ELASTIC can exceed 1 and oscillate before settling.
    /// </summary>
    public static readonly Func<float, float> LINEAR = x => x;
    public static readonly Func<float, float> SINE = x => 0.5f - 0.5f * Mathf.Cos(x * Mathf.PI);
    public static readonly Func<float, float> ELASTIC = x => EaseOutElastic(x, 0.3f);

    /// <summary>
    /// Starts at 0 when t is 0 (sin(-π/2) + 1) and is only approximately 1 at t = 1; the core snaps
    /// to the exact target once normalized time reaches 1, so the small residue never shows.
    /// </summary>
    public static float EaseOutElastic(float t, float p = 0.3f) 
    {
                return Mathf.Pow(2,-10*t) * Mathf.Sin( (t-p/4)*(2*Mathf.PI)/p ) + 1;
        }

    /// <summary>
    /// The first value, or initialValue if requested, is emitted at once with no animation; each
    /// later distinct value is animated from wherever the output currently is.
    /// </summary>
    static IObservable<T> InterpolateInternal<T>(IObservable<T> source, Func<T, T, float, T> interpolator, float duration, Func<float, float> interpolation, T initialValue, bool useInitialValue) where T : class
    {
        var first = default(IObservable<T>);
        var remaining = default(IObservable<T>);

        if (useInitialValue)
        {
            first = Observable.Return(initialValue);
            // With an initial value, the source's own first item is also a change and so animates
            // away from initialValue.
            remaining = source.DistinctUntilChanged();
        }
        else
        {
            first = source.Take(1);
            // Skip(1) drops the item already delivered through first, so it is not animated a
            // second time.
            remaining = source.DistinctUntilChanged().Skip(1);
        }

        if (interpolation == null) interpolation = LINEAR;

        return Observable.Create<T>(observer =>
        {
            // value is the last fully reached target and the base of each blend, prev is the last
            // emitted item, and stack holds (start time, target) pairs with the newest at index 0.
            var value = default(T);
            var prev = default(T);
            var stack = new List<Tuple<float, T>>();
            var completionFlag = false;

            // Every arriving item, first or later, is mapped to a fresh ticker and Switch keeps
            // only the newest, so one per-frame loop runs while targets are pending; errors are
            // forwarded to the observer here and swallowed at Subscribe.
            var subscription =
                first.Do(x => { value = prev = x; observer.OnNext(x); })
                    .Merge(remaining.Do(x => stack.Insert(0, Tuple.Create(Time.time, x))))
                    .Catch((Exception x) => { observer.OnError(x); return Observable.Throw<T>(x); })
                    .Select(x =>
                    {
                        // The immediate Return tick lets a new target take effect in the same
                        // frame; TakeWhile stops the ticker once the stack empties.
                        return Observable.Return(Unit.Default).Merge(Observable.EveryUpdate().AsUnitObservable())
                            .Select(y => Time.time)
                            .TakeWhile(y => stack.Count > 0);
                    })
                    .Switch()
                    .Do(x =>
                    {
                        var interpolatedValue = value;
                        // Walks from oldest to newest, so each newer target blends from the result
                        // of the older ones and overlapping changes chain smoothly.
                        for (var i = stack.Count - 1; i >= 0; i--)
                        {
                            var current = stack[i];
                            // Example: duration 2, a target pushed at time 10 and now 11 gives
                            // 0.5, which is passed through the easing curve before blending.
                            var normalizeTime = Mathf.Clamp01((Time.time - current.Item1) / duration);
                            if (normalizeTime >= 1)
                            {
                                // A finished target becomes the new settled base and leaves the
                                // stack; iterating downward keeps the remaining indices valid
                                // after RemoveAt.
                                interpolatedValue = value = current.Item2;
                                stack.RemoveAt(i);
                                continue;
                            }

                            interpolatedValue = interpolator(interpolatedValue, current.Item2, interpolation(normalizeTime));
                        }

                        // With T constrained to class this compares references, so a newly created
                        // blend result is emitted even when it equals the previous one.
                        if (interpolatedValue != prev)
                        {
                            prev = interpolatedValue;
                            observer.OnNext(interpolatedValue);
                        }

                        // Completes only after the source has completed and the last pending
                        // animation has landed.
                        if (stack.Count == 0 && completionFlag)
                        {
                            observer.OnCompleted();
                        }
                    })
                    .Subscribe(_ => { }, _ => { }, () => { completionFlag = true; if (stack.Count == 0) observer.OnCompleted(); });


            // Disposing stops the ticker and source subscription and drops any pending targets.
            return Disposable.Create(() =>
            {
                subscription.Dispose();
                stack.Clear();
            });
        });
    }

    /// <summary>
    /// The interpolator receives the current value, the target and the eased weight and must return
    /// a new value; a null curve means LINEAR.
    /// </summary>
    public static IObservable<T> Interpolate<T>(
        this IObservable<T> source,
        Func<T, T, float, T> interpolator,
        float duration,
        Func<float, float> interpolation = null
    ) where T : class
    {
        return InterpolateInternal(source, interpolator, duration, interpolation, null, false);
    }

    /// <summary>
    /// Same as above, but output starts from initialValue and the source's first item animates from
    /// it.
    /// </summary>
    public static IObservable<T> Interpolate<T>(
        this IObservable<T> source,
        Func<T, T, float, T> interpolator,
        float duration,
        Func<float, float> interpolation,
        T initialValue
    ) where T : class
    {
        return InterpolateInternal(source, interpolator, duration, interpolation, initialValue, true);
    }


    public static IObservable<float> Interpolate(
        this IObservable<float> source,
        float duration,
        Func<float, float> interpolation = null
    )
    {
        // Plain linear blend with no clamp, so from 0 to 10 at weight 0.25 gives 2.5, and an
        // ELASTIC weight above 1 overshoots past the target.
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create((1 - t) * from.Item1 + t * to.Item1),
                duration,
                interpolation
            )
            .Select(x => x.Item1);
    }

    public static IObservable<float> Interpolate(
        this IObservable<float> source,
        float duration,
        Func<float, float> interpolation,
        float initialValue
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create((1 - t) * from.Item1 + t * to.Item1),
                duration,
                interpolation,
                Tuple.Create(initialValue)
            )
            .Select(x => x.Item1);
    }

    /// <summary>
    /// Vector2.Lerp clamps its weight to 0..1, so curves such as ELASTIC cannot overshoot here; the
    /// Vector3 and Vector4 overloads below behave the same way.
    /// </summary>
    public static IObservable<Vector2> Interpolate(
        this IObservable<Vector2> source,
        float duration,
        Func<float, float> interpolation = null
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Vector2> Interpolate(
        this IObservable<Vector2> source,
        float duration,
        Func<float, float> interpolation,
        Vector2 initialValue
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation,
                Tuple.Create(initialValue)
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Vector3> Interpolate(
        this IObservable<Vector3> source,
        float duration,
        Func<float, float> interpolation = null)
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Vector3> Interpolate(
        this IObservable<Vector3> source,
        float duration,
        Func<float, float> interpolation,
        Vector3 initialValue
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation,
                Tuple.Create(initialValue)
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Vector4> Interpolate(
        this IObservable<Vector4> source,
        float duration,
        Func<float, float> interpolation = null
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Vector4> Interpolate(
        this IObservable<Vector4> source,
        float duration,
        Func<float, float> interpolation,
        Vector4 initialValue
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
                duration,
                interpolation,
                Tuple.Create(initialValue)
            )
            .Select(x => x.Item1);
    }

    /// <summary>
    /// Quaternion.Slerp follows the arc between rotations rather than blending components, and its
    /// weight is also clamped to 0..1.
    /// </summary>
    public static IObservable<Quaternion> Interpolate(
        this IObservable<Quaternion> source,
        float duration,
        Func<float, float> interpolation = null
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
                duration,
                interpolation
            )
            .Select(x => x.Item1);
    }

    public static IObservable<Quaternion> Interpolate(
        this IObservable<Quaternion> source,
        float duration,
        Func<float, float> interpolation,
        Quaternion initialValue
    )
    {
        return source.WrapValueToClass().Interpolate(
                (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
                duration,
                interpolation,
                Tuple.Create(initialValue)
            )
            .Select(x => x.Item1);
    }
}
