using System.Collections.Generic;
using UniRx;

/// <summary>
/// Wraps each value in a one-item Tuple, so value types can go through operators that want a
/// reference type (e.g. LowPassRx.LowPassFilter, InterpolateRx.Interpolate).
/// </summary>
public static class WrapValueToClassExtensions
{
    public static IObservable<Tuple<T>> WrapValueToClass<T>(this IObservable<T> source)
    {
        return source.Select(x => Tuple.Create(x));
    }

    public static IEnumerable<Tuple<T>> WrapValueToClass<T>(this IEnumerable<T> source)
    {
        foreach (var x in source)
        {
            yield return Tuple.Create(x);
        }
    }
}
