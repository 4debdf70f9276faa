// Stand-in for the UniRx plug-in: the main-thread dispatcher and the sources and operators that run on the engine's frame loop and clock.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    // A component made on first use. It sends the frame ticks (Update, FixedUpdate, end of frame) and runs the
    // timed actions on scaled engine time in coroutines it starts, so they run after the frame's Updates, as in the
    // plug-in. Destroying it drops what was waiting on it; the next use makes a new one.
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;

        readonly List<Action>[] ticks = { new List<Action>(), new List<Action>(), new List<Action>() };
        internal readonly Subject<bool> applicationPause = new Subject<bool>();
        internal readonly Subject<bool> applicationFocus = new Subject<bool>();
        internal readonly Subject<Unit> applicationQuit = new Subject<Unit>();

        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }

        void Awake() { StartCoroutine(EndOfFrameLoop()); }

        IEnumerator EndOfFrameLoop()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                Tick(FrameCountType.EndOfFrame);
            }
        }

        void Update() { Tick(FrameCountType.Update); }

        void FixedUpdate() { Tick(FrameCountType.FixedUpdate); }

        void Tick(FrameCountType type)
        {
            foreach (var a in ticks[(int)type].ToArray()) Run(a);
        }

        // An error in one subscriber is logged and does not stop the others or the loop.
        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        void OnApplicationPause(bool pause) { applicationPause.OnNext(pause); }
        void OnApplicationFocus(bool focus) { applicationFocus.OnNext(focus); }
        void OnApplicationQuit() { applicationQuit.OnNext(Unit.Default); }

        // Calls `action` at every tick of the given kind until the result is disposed.
        internal static IDisposable OnTick(FrameCountType type, Action action)
        {
            var d = Instance;
            var list = d.ticks[(int)type];
            list.Add(action);
            return Disposable.Create(() => list.Remove(action));
        }

        // Calls `action` once, in the coroutine phase of the first later frame at or after `delay` seconds of scaled
        // engine time from now.
        internal static IDisposable Schedule(TimeSpan delay, Action action)
        {
            var d = Instance;
            var co = d.StartCoroutine(After((float)delay.TotalSeconds, action));
            return Disposable.Create(() => d.StopCoroutine(co));
        }

        static IEnumerator After(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            Run(action);
        }

        // Calls `action` every `period` seconds of scaled engine time until disposed.
        internal static IDisposable SchedulePeriodic(TimeSpan period, Action action)
        {
            var serial = new SerialDisposable();
            Action next = null;
            next = () => { serial.Disposable = Schedule(period, next); action(); };
            serial.Disposable = Schedule(period, next);
            return serial;
        }

        // Counts ticks of the given kind from now. End-of-frame and fixed: `done` runs at the `frames`-th tick (the
        // first for 0). Update: at the `frames + 1`-th, as the plug-in's frame waits are coroutines stepped once per
        // dispatcher Update from the first one on: a wait begun in a script's Update thus ends after that script's
        // Update of the `frames`-th next frame, whether the dispatcher updates before or after the script.
        internal static IDisposable AfterFrames(int frames, FrameCountType type, Action done)
        {
            var due = type == FrameCountType.Update ? frames + 1 : Math.Max(frames, 1);
            var counted = 0;
            var handle = new SingleAssignmentDisposable();
            handle.Disposable = OnTick(type, () =>
            {
                if (++counted < due) return;
                handle.Dispose();
                done();
            });
            return handle;
        }
    }

    public static partial class Observable
    {
        static IObservable<long> EveryTick(FrameCountType type)
        {
            return Create<long>(o =>
            {
                long n = 0;
                return MainThreadDispatcher.OnTick(type, () => o.OnNext(n++));
            });
        }

        public static IObservable<long> EveryUpdate() { return EveryTick(FrameCountType.Update); }
        public static IObservable<long> EveryFixedUpdate() { return EveryTick(FrameCountType.FixedUpdate); }
        public static IObservable<long> EveryEndOfFrame() { return EveryTick(FrameCountType.EndOfFrame); }

        public static IObservable<bool> EveryApplicationPause()
        {
            return Create<bool>(o => MainThreadDispatcher.Instance.applicationPause.Subscribe(o));
        }

        public static IObservable<bool> EveryApplicationFocus()
        {
            return Create<bool>(o => MainThreadDispatcher.Instance.applicationFocus.Subscribe(o));
        }

        public static IObservable<Unit> OnceApplicationQuit()
        {
            return Create<Unit>(o => MainThreadDispatcher.Instance.applicationQuit.Take(1).Subscribe(o));
        }

        // Runs the coroutine on the dispatcher; disposing the subscription cancels it through the token.
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Create<T>(o =>
            {
                var cancelled = false;
                var token = new CancellationToken(() => cancelled);
                var d = MainThreadDispatcher.Instance;
                d.StartCoroutine(coroutine(o, token));
                return Disposable.Create(() => cancelled = true);
            });
        }

        // ---- frame operators ----
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                int pending = 0; bool completed = false;
                group.Add(source.Subscribe(Observer.Create<T>(x =>
                {
                    pending++;
                    group.Add(MainThreadDispatcher.AfterFrames(frameCount, frameCountType, () =>
                    {
                        pending--;
                        o.OnNext(x);
                        if (completed && pending == 0) o.OnCompleted();
                    }));
                }, o.OnError, () => { completed = true; if (pending == 0) o.OnCompleted(); })));
                return group;
            });
        }

        // Sends the latest value once `frameCount` frames have passed without a new one.
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Create<T>(o =>
            {
                var timer = new SerialDisposable();
                var latest = default(T); var has = false;
                var sub = source.Subscribe(Observer.Create<T>(x =>
                {
                    latest = x; has = true;
                    timer.Disposable = MainThreadDispatcher.AfterFrames(frameCount, frameCountType, () => { has = false; o.OnNext(latest); });
                }, o.OnError, () =>
                {
                    timer.Dispose();
                    if (has) { has = false; o.OnNext(latest); }
                    o.OnCompleted();
                }));
                return new CompositeDisposable(sub, timer);
            });
        }

        // Every `frameCount` ticks, sends the latest value if one arrived since the last sample.
        public static IObservable<T> SampleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Create<T>(o =>
            {
                var latest = default(T); var has = false; var n = 0;
                var ticker = MainThreadDispatcher.OnTick(frameCountType, () =>
                {
                    if (++n < frameCount) return;
                    n = 0;
                    if (!has) return;
                    has = false;
                    o.OnNext(latest);
                });
                var sub = source.Subscribe(Observer.Create<T>(x => { latest = x; has = true; }, o.OnError, o.OnCompleted));
                return new CompositeDisposable(sub, ticker);
            });
        }

        // ---- operators on engine time ----
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                int pending = 0; bool completed = false;
                group.Add(source.Subscribe(Observer.Create<T>(x =>
                {
                    pending++;
                    group.Add(MainThreadDispatcher.Schedule(dueTime, () =>
                    {
                        pending--;
                        o.OnNext(x);
                        if (completed && pending == 0) o.OnCompleted();
                    }));
                }, o.OnError, () =>
                {
                    completed = true;
                    if (pending == 0) group.Add(MainThreadDispatcher.Schedule(dueTime, o.OnCompleted));
                })));
                return group;
            });
        }

        // Sends the latest value once `dueTime` has passed without a new one.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Create<T>(o =>
            {
                var timer = new SerialDisposable();
                var latest = default(T); var has = false;
                var sub = source.Subscribe(Observer.Create<T>(x =>
                {
                    latest = x; has = true;
                    timer.Disposable = MainThreadDispatcher.Schedule(dueTime, () => { has = false; o.OnNext(latest); });
                }, o.OnError, () =>
                {
                    timer.Dispose();
                    if (has) { has = false; o.OnNext(latest); }
                    o.OnCompleted();
                }));
                return new CompositeDisposable(sub, timer);
            });
        }

        // Every `interval`, sends the latest value if one arrived since the last sample.
        public static IObservable<T> Sample<T>(this IObservable<T> source, TimeSpan interval)
        {
            return Create<T>(o =>
            {
                var latest = default(T); var has = false;
                var ticker = MainThreadDispatcher.SchedulePeriodic(interval, () =>
                {
                    if (!has) return;
                    has = false;
                    o.OnNext(latest);
                });
                var sub = source.Subscribe(Observer.Create<T>(x => { latest = x; has = true; }, o.OnError, o.OnCompleted));
                return new CompositeDisposable(sub, ticker);
            });
        }

        // Every `timeSpan`, sends the values that arrived during it (possibly none).
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan)
        {
            return Create<IList<T>>(o =>
            {
                var list = new List<T>();
                var ticker = MainThreadDispatcher.SchedulePeriodic(timeSpan, () =>
                {
                    var full = list; list = new List<T>();
                    o.OnNext(full);
                });
                var sub = source.Subscribe(Observer.Create<T>(x => list.Add(x), o.OnError, () => { o.OnNext(list); o.OnCompleted(); }));
                return new CompositeDisposable(sub, ticker);
            });
        }

        // Checks the value at every tick; sends the first value at once, then each change. Completes when the
        // source is an engine object that has been destroyed.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector, FrameCountType frameCountType = FrameCountType.Update)
            where TSource : class
        {
            return Create<TProperty>(o =>
            {
                var engineObject = source as UnityEngine.Object;
                var cmp = EqualityComparer<TProperty>.Default;
                TProperty last;
                try { last = propertySelector(source); } catch (Exception e) { o.OnError(e); return Disposable.Empty; }
                o.OnNext(last);
                return MainThreadDispatcher.OnTick(frameCountType, () =>
                {
                    if (source == null || (!ReferenceEquals(engineObject, null) && engineObject == null)) { o.OnCompleted(); return; }
                    TProperty now;
                    try { now = propertySelector(source); } catch (Exception e) { o.OnError(e); return; }
                    if (cmp.Equals(now, last)) return;
                    last = now;
                    o.OnNext(now);
                });
            });
        }
    }

    // Disposes what was added to it when its game object is destroyed.
    internal sealed class DisposeOnDestroy : MonoBehaviour
    {
        internal readonly CompositeDisposable disposables = new CompositeDisposable();
        void OnDestroy() { disposables.Dispose(); }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var holder = gameObject.GetComponent<DisposeOnDestroy>();
            if (holder == null) holder = gameObject.AddComponent<DisposeOnDestroy>();
            holder.disposables.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) { disposable.Dispose(); return disposable; }
            return disposable.AddTo(component.gameObject);
        }
    }
}
