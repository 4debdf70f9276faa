// Stand-in for the UniRx plug-in: the Observable factories and the operators the game calls (synchronous part).
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }

    // Wraps a subscribe function; the observer it hands out stops after the first OnError/OnCompleted and
    // then disposes the subscription.
    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var handle = new SingleAssignmentDisposable();
            var safe = new AutoDetachObserver<T>(observer, handle);
            handle.Disposable = subscribe(safe) ?? Disposable.Empty;
            return handle;
        }
    }

    internal sealed class AutoDetachObserver<T> : IObserver<T>
    {
        readonly IObserver<T> observer; readonly IDisposable handle; bool done;
        public AutoDetachObserver(IObserver<T> observer, IDisposable handle) { this.observer = observer; this.handle = handle; }
        public void OnNext(T value) { if (!done) observer.OnNext(value); }
        public void OnError(Exception error)
        {
            if (done) return;
            done = true;
            try { observer.OnError(error); } finally { handle.Dispose(); }
        }
        public void OnCompleted()
        {
            if (done) return;
            done = true;
            try { observer.OnCompleted(); } finally { handle.Dispose(); }
        }
    }

    internal sealed class ConnectableObservable<T> : IConnectableObservable<T>
    {
        readonly IObservable<T> source; readonly Subject<T> subject = new Subject<T>();
        IDisposable connection;
        public ConnectableObservable(IObservable<T> source) { this.source = source; }
        public IDisposable Connect()
        {
            if (connection == null)
            {
                var handle = new SingleAssignmentDisposable();
                connection = handle;
                handle.Disposable = source.Subscribe(subject);
            }
            return Disposable.Create(() => { if (connection != null) { connection.Dispose(); connection = null; } });
        }
        public IDisposable Subscribe(IObserver<T> observer) { return subject.Subscribe(observer); }
    }

    public static partial class Observable
    {
        // ---- factories ----
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return new AnonymousObservable<T>(subscribe);
        }

        public static IObservable<T> Return<T>(T value)
        {
            return Create<T>(o => { o.OnNext(value); o.OnCompleted(); return Disposable.Empty; });
        }

        public static IObservable<T> Empty<T>()
        {
            return Create<T>(o => { o.OnCompleted(); return Disposable.Empty; });
        }

        public static IObservable<T> Throw<T>(Exception error)
        {
            return Create<T>(o => { o.OnError(error); return Disposable.Empty; });
        }

        public static IObservable<T> Defer<T>(Func<IObservable<T>> factory)
        {
            return Create<T>(o =>
            {
                IObservable<T> source;
                try { source = factory(); }
                catch (Exception e) { o.OnError(e); return Disposable.Empty; }
                return source.Subscribe(o);
            });
        }

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return Create<T>(o =>
            {
                var cancelled = false;
                try
                {
                    foreach (var x in source)
                    {
                        if (cancelled) return Disposable.Empty;
                        o.OnNext(x);
                    }
                }
                catch (Exception e) { o.OnError(e); return Disposable.Empty; }
                o.OnCompleted();
                return Disposable.Create(() => cancelled = true);
            });
        }

        // Every source at once; completes when all have completed.
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return MergeAll(sources);
        }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(seconds);
            return MergeAll(all);
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources)
        {
            return MergeAll(sources);
        }

        static IObservable<T> MergeAll<T>(IEnumerable<IObservable<T>> sources)
        {
            return sources.ToObservable().SelectMany(x => x);
        }

        // One source after the other.
        public static IObservable<T> Concat<T>(params IObservable<T>[] sources)
        {
            return Concat((IEnumerable<IObservable<T>>)sources);
        }

        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(seconds);
            return Concat((IEnumerable<IObservable<T>>)all);
        }

        public static IObservable<T> Concat<T>(IEnumerable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var e = sources.GetEnumerator();
                var serial = new SerialDisposable();
                var disposed = false;
                Action next = null;
                next = () =>
                {
                    if (disposed) return;
                    bool has;
                    try { has = e.MoveNext(); }
                    catch (Exception ex) { o.OnError(ex); return; }
                    if (!has) { o.OnCompleted(); return; }
                    var inner = new SingleAssignmentDisposable();
                    serial.Disposable = inner;
                    inner.Disposable = e.Current.Subscribe(Observer.Create<T>(o.OnNext, o.OnError, () => next()));
                };
                next();
                return Disposable.Create(() => { disposed = true; serial.Dispose(); e.Dispose(); });
            });
        }

        // Emits the list of the latest values whenever any source emits, once every source has a value.
        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources)
        {
            return Create<IList<T>>(o =>
            {
                int n = sources.Length;
                var values = new T[n]; var has = new bool[n]; var done = new bool[n];
                int hasCount = 0, doneCount = 0;
                var group = new CompositeDisposable();
                if (n == 0) { o.OnCompleted(); return group; }
                for (int i = 0; i < n; i++)
                {
                    int k = i;
                    group.Add(sources[i].Subscribe(Observer.Create<T>(x =>
                    {
                        values[k] = x;
                        if (!has[k]) { has[k] = true; hasCount++; }
                        if (hasCount == n) o.OnNext(new List<T>(values));
                    }, o.OnError, () =>
                    {
                        if (done[k]) return;
                        done[k] = true; doneCount++;
                        if (doneCount == n || !has[k]) o.OnCompleted();
                    })));
                }
                return group;
            });
        }

        // Plain static (not an extension) so that `using static UniRx.Observable` callers can name it simply.
        public static IObservable<TR> CombineLatest<TL, TRight, TR>(IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
        {
            return Create<TR>(o =>
            {
                TL l = default(TL); TRight r = default(TRight);
                bool hasL = false, hasR = false, doneL = false, doneR = false;
                Action emit = () =>
                {
                    if (!hasL || !hasR) return;
                    TR v;
                    try { v = selector(l, r); } catch (Exception e) { o.OnError(e); return; }
                    o.OnNext(v);
                };
                var group = new CompositeDisposable();
                group.Add(left.Subscribe(Observer.Create<TL>(x => { l = x; hasL = true; emit(); }, o.OnError,
                    () => { doneL = true; if (doneR || !hasL) o.OnCompleted(); })));
                group.Add(right.Subscribe(Observer.Create<TRight>(x => { r = x; hasR = true; emit(); }, o.OnError,
                    () => { doneR = true; if (doneL || !hasR) o.OnCompleted(); })));
                return group;
            });
        }

        // ---- operators ----
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return Create<TR>(o => source.Subscribe(Observer.Create<T>(x =>
            {
                TR v;
                try { v = selector(x); } catch (Exception e) { o.OnError(e); return; }
                o.OnNext(v);
            }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer.Create<T>(x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception e) { o.OnError(e); return; }
                if (pass) o.OnNext(x);
            }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return source.Select(_ => Unit.Default);
        }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
        {
            return Create<T>(o => source.Subscribe(o));
        }

        // Every inner sequence is subscribed; completes when the outer and all inners have completed.
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Create<TR>(o =>
            {
                var group = new CompositeDisposable();
                int active = 1;
                Action finish = () => { if (--active == 0) o.OnCompleted(); };
                var outer = new SingleAssignmentDisposable();
                group.Add(outer);
                outer.Disposable = source.Subscribe(Observer.Create<T>(x =>
                {
                    IObservable<TR> inner;
                    try { inner = selector(x); } catch (Exception e) { o.OnError(e); return; }
                    active++;
                    var handle = new SingleAssignmentDisposable();
                    group.Add(handle);
                    handle.Disposable = inner.Subscribe(Observer.Create<TR>(o.OnNext, o.OnError, () => { group.Remove(handle); finish(); }));
                }, o.OnError, () => finish()));
                return group;
            });
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector)
        {
            return source.SelectMany(x => selector(x).ToObservable());
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return source.DistinctUntilChanged(x => x);
        }

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
        {
            return source.DistinctUntilChanged(keySelector, EqualityComparer<TKey>.Default);
        }

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> cmp)
        {
            return Create<T>(o =>
            {
                var hasLast = false; var last = default(TKey);
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    TKey key;
                    try { key = keySelector(x); } catch (Exception e) { o.OnError(e); return; }
                    if (hasLast && cmp.Equals(last, key)) return;
                    hasLast = true; last = key;
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Create<T>(o =>
            {
                // A negative count skips nothing here; UniRx, like Rx, throws
                // ArgumentOutOfRangeException for it.
                var left = count;
                return source.Subscribe(Observer.Create<T>(x => { if (left > 0) left--; else o.OnNext(x); }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            // A negative count gives an empty sequence here; UniRx, like Rx, throws
            // ArgumentOutOfRangeException for it and returns Empty only for zero.
            if (count <= 0) return Empty<T>();
            return Create<T>(o =>
            {
                var left = count;
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    if (left <= 0) return;
                    left--;
                    o.OnNext(x);
                    if (left == 0) o.OnCompleted();
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer.Create<T>(x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception e) { o.OnError(e); return; }
                if (pass) o.OnNext(x); else o.OnCompleted();
            }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o =>
            {
                var skipping = true;
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    if (skipping)
                    {
                        try { skipping = predicate(x); } catch (Exception e) { o.OnError(e); return; }
                        if (skipping) return;
                    }
                    o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });
        }

        // Completes at the first value of `other`.
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                var stop = new SingleAssignmentDisposable();
                group.Add(stop);
                stop.Disposable = other.Subscribe(Observer.Create<TOther>(_ => o.OnCompleted(), o.OnError, () => { }));
                group.Add(source.Subscribe(o));
                return group;
            });
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Create<T>(o => source.Subscribe(Observer.Create<T>(x =>
            {
                try { onNext(x); } catch (Exception e) { o.OnError(e); return; }
                o.OnNext(x);
            }, o.OnError, o.OnCompleted)));
        }

        // Follows the latest inner sequence only; completes when the outer and the current inner have completed.
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var inner = new SerialDisposable();
                var outer = new SingleAssignmentDisposable();
                bool outerDone = false; int latest = 0; bool innerActive = false;
                outer.Disposable = sources.Subscribe(Observer.Create<IObservable<T>>(src =>
                {
                    int id = ++latest;
                    innerActive = true;
                    var handle = new SingleAssignmentDisposable();
                    inner.Disposable = handle;
                    handle.Disposable = src.Subscribe(Observer.Create<T>(
                        x => { if (id == latest) o.OnNext(x); },
                        e => { if (id == latest) o.OnError(e); },
                        () => { if (id != latest) return; innerActive = false; if (outerDone) o.OnCompleted(); }));
                }, o.OnError, () => { outerDone = true; if (!innerActive) o.OnCompleted(); }));
                return new CompositeDisposable(outer, inner);
            });
        }

        public static IObservable<T> First<T>(this IObservable<T> source)
        {
            return source.First(_ => true);
        }

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(Observer.Create<T>(x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception e) { o.OnError(e); return; }
                if (!pass) return;
                o.OnNext(x);
                o.OnCompleted();
            }, o.OnError, () => o.OnError(new InvalidOperationException("sequence is empty")))));
        }

        public static IObservable<T> Last<T>(this IObservable<T> source)
        {
            return Create<T>(o =>
            {
                var has = false; var last = default(T);
                return source.Subscribe(Observer.Create<T>(x => { has = true; last = x; }, o.OnError, () =>
                {
                    if (!has) { o.OnError(new InvalidOperationException("sequence is empty")); return; }
                    o.OnNext(last);
                    o.OnCompleted();
                }));
            });
        }

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source)
        {
            return Create<T>(o => source.Subscribe(Observer.Create<T>(x => { o.OnNext(x); o.OnCompleted(); }, o.OnError,
                () => { o.OnNext(default(T)); o.OnCompleted(); })));
        }

        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source)
        {
            return Create<T>(o =>
            {
                var last = default(T);
                return source.Subscribe(Observer.Create<T>(x => last = x, o.OnError, () => { o.OnNext(last); o.OnCompleted(); }));
            });
        }

        // Lists of `count` items, a new list starting every `skip` items; partial lists are sent on completion.
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip)
        {
            return Create<IList<T>>(o =>
            {
                var open = new List<List<T>>();
                int index = 0;
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    // Count and skip are not checked here: a skip of zero throws
                    // DivideByZeroException at the first value. UniRx instead throws
                    // ArgumentOutOfRangeException when Buffer is called with a count or skip below
                    // one.
                    if (index++ % skip == 0) open.Add(new List<T>(count));
                    foreach (var b in open) b.Add(x);
                    while (open.Count > 0 && open[0].Count >= count)
                    {
                        var full = open[0];
                        open.RemoveAt(0);
                        o.OnNext(full);
                    }
                }, o.OnError, () =>
                {
                    foreach (var b in open.ToArray()) o.OnNext(b);
                    o.OnCompleted();
                }));
            });
        }

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
        {
            return Create<T>(o =>
            {
                var ran = false;
                Action run = () => { if (!ran) { ran = true; finallyAction(); } };
                IDisposable sub;
                try
                {
                    sub = source.Subscribe(Observer.Create<T>(o.OnNext,
                        e => { try { o.OnError(e); } finally { run(); } },
                        () => { try { o.OnCompleted(); } finally { run(); } }));
                }
                catch { run(); throw; }
                return Disposable.Create(() => { try { sub.Dispose(); } finally { run(); } });
            });
        }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
        {
            return Create<T>(o =>
            {
                var serial = new SerialDisposable();
                var first = new SingleAssignmentDisposable();
                serial.Disposable = first;
                first.Disposable = source.Subscribe(Observer.Create<T>(o.OnNext, e =>
                {
                    var typed = e as TException;
                    if (typed == null) { o.OnError(e); return; }
                    IObservable<T> next;
                    try { next = errorHandler(typed); } catch (Exception e2) { o.OnError(e2); return; }
                    var handle = new SingleAssignmentDisposable();
                    serial.Disposable = handle;
                    handle.Disposable = next.Subscribe(o);
                }, o.OnCompleted));
                return serial;
            });
        }

        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source)
        {
            return new ConnectableObservable<T>(source);
        }

        // Connects with the first subscriber and disconnects when the last one leaves.
        public static IObservable<T> RefCount<T>(this IConnectableObservable<T> source)
        {
            int count = 0; IDisposable connection = null;
            return Create<T>(o =>
            {
                var sub = source.Subscribe(o);
                if (count++ == 0) connection = source.Connect();
                return Disposable.Create(() =>
                {
                    sub.Dispose();
                    if (--count == 0 && connection != null) { connection.Dispose(); connection = null; }
                });
            });
        }

        public static IObservable<TR> Zip<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
        {
            return Create<TR>(o =>
            {
                var ql = new Queue<TL>(); var qr = new Queue<TRight>();
                bool doneL = false, doneR = false;
                Action drain = () =>
                {
                    while (ql.Count > 0 && qr.Count > 0)
                    {
                        TR v;
                        try { v = selector(ql.Dequeue(), qr.Dequeue()); } catch (Exception e) { o.OnError(e); return; }
                        o.OnNext(v);
                    }
                    if ((doneL && ql.Count == 0) || (doneR && qr.Count == 0)) o.OnCompleted();
                };
                var group = new CompositeDisposable();
                group.Add(left.Subscribe(Observer.Create<TL>(x => { ql.Enqueue(x); drain(); }, o.OnError, () => { doneL = true; drain(); })));
                group.Add(right.Subscribe(Observer.Create<TRight>(x => { qr.Enqueue(x); drain(); }, o.OnError, () => { doneR = true; drain(); })));
                return group;
            });
        }
    }

    // The extension form of CombineLatest lives apart from Observable (see Observable.CombineLatest).
    public static class ObservableExtensions
    {
        public static IObservable<TR> CombineLatest<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
        {
            return Observable.CombineLatest(left, right, selector);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            return source.Subscribe(Observer.Create<T>(_ => { }, null, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(Observer.Create<T>(onNext, null, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(Observer.Create<T>(onNext, onError, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Subscribe(Observer.Create<T>(onNext, null, onCompleted));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return source.Subscribe(Observer.Create<T>(onNext, onError, onCompleted));
        }
    }
}
