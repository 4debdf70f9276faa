using System;
#if !(UNITY_METRO || NETFX_CORE || WINDOWS_UWP || UNITY_WP8)
#endif
using UniRx;
using UniRx.Operators;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Rx extensions providing pairwise and low-pass filter operators.
/// </summary>
public static class LowPassRx
{
    public const FrameCountType FILTER_FRAME_TYPE_DEFAULT = FrameCountType.FixedUpdate;

    #region syn

    public static IObservable<T> PairwiseWithOutput<T>(this IObservable<T> source, Func<T, T, T> selector)
    {
        return Observable.Create<T>(observer =>
        {
            var isFirst = true;
            var prev = default(T);

            var checkedSource = source.Where(x => (isFirst) || (!x.Equals(prev)));

            var sub = checkedSource.Subscribe(x =>
            {
                if (isFirst)
                {
                    isFirst = false;
                    prev = x;
                    return;
                }
                T value;
                try
                {
                    prev = value = selector(prev, x);
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(value);
            },
            observer.OnError,
            observer.OnCompleted);

            return Disposable.Create(() =>
            {
                if (sub != null)
                {
                    sub.Dispose();
                    sub = null;
                }
            });
        });
    }

    public static IObservable<TR> Pairwise<T, TR>(this IObservable<T> source, Func<T, T, TR> selector, bool skipFirst)
    {
        return Observable.Create<TR>(observer =>
        {
            var isFirst = true;
            var prev = default(T);

            var checkedSource = source.Where(x => (isFirst) || (!x.Equals(prev)));

            var sub = checkedSource.Subscribe(x =>
            {
                if (isFirst)
                {
                    isFirst = false;
                    prev = x;
                    if (skipFirst) return;
                }
                TR value;
                try
                {
                    value = selector(prev, x);
                    prev = x;
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(value);
            },
            observer.OnError,
            observer.OnCompleted);

            return Disposable.Create(() =>
            {
                if (sub != null)
                {
                    sub.Dispose();
                    sub = null;
                }
            });
        });
    }

    public static IObservable<T> PairwiseWithOutput<T>(this IObservable<T> source, Func<T, T, T> selector, bool skipFirst)
    {
        return Observable.Create<T>(observer =>
        {
            var isFirst = true;
            var prev = default(T);

            var checkedSource = source.Where(x => (isFirst) || (!x.Equals(prev)));

            var sub = checkedSource.Subscribe(x =>
            {
                if (isFirst)
                {
                    isFirst = false;
                    prev = x;
                    if (skipFirst) return;
                }
                T value;
                try
                {
                    prev = value = selector(prev, x);
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(value);
            },
            observer.OnError,
            observer.OnCompleted);

            return Disposable.Create(() =>
            {
                if (sub != null)
                {
                    sub.Dispose();
                    sub = null;
                }
            });
        });
    }

    public static IObservable<TR> Pairwise<T, TR>(this IObservable<T> source, Func<T, T, TR> selector, T initialValue)
    {
        return Observable.Create<TR>(observer =>
        {
            var isFirst = true;
            var prev = initialValue;

            var checkedSource = source.Where(x =>
            {
                if (isFirst)
                {
                    isFirst = false;
                    return true;
                }
                return !x.Equals(prev);
            });

            var sub = checkedSource.Subscribe(x =>
            {
                TR value;
                try
                {
                    value = selector(prev, x);
                    prev = x;
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(value);
            },
            observer.OnError,
            observer.OnCompleted);

            return Disposable.Create(() =>
            {
                if (sub != null)
                {
                    sub.Dispose();
                    sub = null;
                }
            });
        });
    }

    public static IObservable<T> PairwiseWithOutput<T>(this IObservable<T> source, Func<T, T, T> selector, T initialValue)
    {
        return Observable.Create<T>(observer =>
        {
            var isFirst = true;
            var prev = initialValue;

            var checkedSource = source.Where(x =>
            {
                if (isFirst)
                {
                    isFirst = false;
                    return true;
                }
                return !x.Equals(prev);
            });

            var sub = checkedSource.Subscribe(x =>
            {
                T value;
                try
                {
                    prev = value = selector(prev, x);
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(value);
            },
            observer.OnError,
            observer.OnCompleted);

            return Disposable.Create(() =>
            {
                if (sub != null)
                {
                    sub.Dispose();
                    sub = null;
                }
            });
        });
    }

    #endregion

    #region main

    private static IObservable<T> LowPassFilterInternal<T>(IObservable<T> source,
        Func<T, T, float, T> interpolator, Func<T, T, float> filterAlphaFunc,
        T initialValue, bool useInitialValue, bool filterAtFrames, FrameCountType filterFrameType = FILTER_FRAME_TYPE_DEFAULT)
        where T : class
    {
        IObservable<T> initial, nonInitial;

        if (useInitialValue)
        {
            initial = Observable.Return(initialValue);
            nonInitial = source;
        }
        else
        {
            initial = source.Take(1);
            nonInitial = source.Skip(1);
        }

        IObservable<T> checkedNonInitial;

        if (filterAtFrames)
        {
            IObservable<Unit> frameSource;

            switch (filterFrameType)
            {
                case FrameCountType.EndOfFrame:
                    frameSource = Observable.EveryEndOfFrame().AsUnitObservable();
                    break;
                case FrameCountType.Update:
                    frameSource = Observable.EveryUpdate().AsUnitObservable();
                    break;
                case FrameCountType.FixedUpdate:
                default:
                    frameSource = Observable.EveryFixedUpdate().AsUnitObservable();
                    break;
            }

            checkedNonInitial = Observable
                .CombineLatest(frameSource, nonInitial, (f, r) => r)
                .SampleFrame(1, filterFrameType);
        }
        else
        {
            checkedNonInitial = nonInitial;
        }

        if (useInitialValue)
        {
            return Observable.Concat(
            initial,
            checkedNonInitial
                .PairwiseWithOutput((prev, cur) => interpolator(prev, cur, filterAlphaFunc(prev, cur)), initialValue)
            );
        }
        else
        {
            return Observable.Concat(
            initial,
            checkedNonInitial
                .PairwiseWithOutput((prev, cur) => interpolator(prev, cur, filterAlphaFunc(prev, cur)))
            );
        }
    }

    #region Filters

    #region Generic

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, Func<T, T, float> filterAlphaFunc)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlphaFunc(from, to); }, null, false, true);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, Func<T, T, float> filterAlphaFunc, T initialValue)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlphaFunc(from, to); }, initialValue, true, true);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, Func<T, T, float> filterAlphaFunc, FrameCountType? filterFrameType)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlphaFunc(from, to); }, null, false, filterFrameType != null, filterFrameType ?? FrameCountType.Update);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, Func<T, T, float> filterAlphaFunc, T initialValue, FrameCountType? filterFrameType)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlphaFunc(from, to); }, initialValue, true, filterFrameType != null, filterFrameType ?? FrameCountType.Update);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, float filterAlpha)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlpha; }, null, false, true);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, float filterAlpha, T initialValue)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlpha; }, initialValue, true, true);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, float filterAlpha, FrameCountType? filterFrameType)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlpha; }, null, false, filterFrameType != null, filterFrameType ?? FrameCountType.Update);
    }

    public static IObservable<T> LowPassFilter<T>(this IObservable<T> source,
        Func<T, T, float, T> interpolator, float filterAlpha, T initialValue, FrameCountType? filterFrameType)
        where T : class
    {
        return LowPassFilterInternal(source, interpolator,
            (from, to) => { return filterAlpha; }, initialValue, true, filterFrameType != null, filterFrameType ?? FrameCountType.Update);
    }

    #endregion

    #region float

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        Func<float, float, float> filterAlphaFunc)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); }
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        Func<float, float, float> filterAlphaFunc, float initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        Func<float, float, float> filterAlphaFunc, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        Func<float, float, float> filterAlphaFunc, float initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        float filterAlpha)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            filterAlpha
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        float filterAlpha, float initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        float filterAlpha, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<float> LowPassFilter(this IObservable<float> source,
        float filterAlpha, float initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Mathf.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    #endregion

    #region Vector2

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        Func<Vector2, Vector2, float> filterAlphaFunc)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); }
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        Func<Vector2, Vector2, float> filterAlphaFunc, Vector2 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        Func<Vector2, Vector2, float> filterAlphaFunc, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        Func<Vector2, Vector2, float> filterAlphaFunc, Vector2 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        float filterAlpha)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            filterAlpha
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        float filterAlpha, Vector2 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        float filterAlpha, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector2> LowPassFilter(this IObservable<Vector2> source,
        float filterAlpha, Vector2 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector2.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    #endregion

    #region Vector3

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        Func<Vector3, Vector3, float> filterAlphaFunc)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); }
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        Func<Vector3, Vector3, float> filterAlphaFunc, Vector3 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        Func<Vector3, Vector3, float> filterAlphaFunc, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        Func<Vector3, Vector3, float> filterAlphaFunc, Vector3 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        float filterAlpha)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            filterAlpha
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        float filterAlpha, Vector3 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        float filterAlpha, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector3> LowPassFilter(this IObservable<Vector3> source,
        float filterAlpha, Vector3 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector3.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    #endregion

    #region Vector4

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        Func<Vector4, Vector4, float> filterAlphaFunc)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); }
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        Func<Vector4, Vector4, float> filterAlphaFunc, Vector4 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        Func<Vector4, Vector4, float> filterAlphaFunc, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        Func<Vector4, Vector4, float> filterAlphaFunc, Vector4 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        float filterAlpha)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            filterAlpha
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        float filterAlpha, Vector4 initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        float filterAlpha, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Vector4> LowPassFilter(this IObservable<Vector4> source,
        float filterAlpha, Vector4 initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Vector4.Lerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    #endregion

    #region Quaternion

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        Func<Quaternion, Quaternion, float> filterAlphaFunc)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); }
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        Func<Quaternion, Quaternion, float> filterAlphaFunc, Quaternion initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        Func<Quaternion, Quaternion, float> filterAlphaFunc, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        Func<Quaternion, Quaternion, float> filterAlphaFunc, Quaternion initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            (from, to) => { return filterAlphaFunc(from.Item1, to.Item1); },
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        float filterAlpha)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            filterAlpha
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        float filterAlpha, Quaternion initialValue)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue)
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        float filterAlpha, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            filterAlpha,
            filterFrameType
            ).Select(x => x.Item1);
    }

    public static IObservable<Quaternion> LowPassFilter(this IObservable<Quaternion> source,
        float filterAlpha, Quaternion initialValue, FrameCountType? filterFrameType)
    {
        return source.WrapValueToClass().LowPassFilter(
            (from, to, t) => Tuple.Create(Quaternion.Slerp(from.Item1, to.Item1, t)),
            filterAlpha,
            Tuple.Create(initialValue),
            filterFrameType
            ).Select(x => x.Item1);
    }

    #endregion

    #endregion

    #endregion
}
