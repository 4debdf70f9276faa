// Stand-in for the UniRx plug-in: the core types (observer interfaces, Unit, Tuple, disposables, subjects).
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IObserver<in T>
    {
        void OnNext(T value);
        void OnError(Exception error);
        void OnCompleted();
    }

    public interface IObservable<out T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
    }

    public static class Observer
    {
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return new AnonymousObserver<T>(onNext, onError, onCompleted);
        }
    }

    // Passes calls on; an error with no handler is thrown, as a subscriber that ignores errors must not lose them.
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext; readonly Action<Exception> onError; readonly Action onCompleted;
        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext; this.onError = onError; this.onCompleted = onCompleted;
        }
        public void OnNext(T value) { if (onNext != null) onNext(value); }
        public void OnError(Exception error) { if (onError != null) onError(error); else throw error; }
        public void OnCompleted() { if (onCompleted != null) onCompleted(); }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new AnonymousDisposable(null);
        public static IDisposable Create(Action dispose) { return new AnonymousDisposable(dispose); }
    }

    internal sealed class AnonymousDisposable : IDisposable
    {
        Action dispose;
        public AnonymousDisposable(Action dispose) { this.dispose = dispose; }
        public void Dispose()
        {
            var d = dispose; dispose = null;
            if (d != null) d();
        }
    }

    // Holds one later-assigned disposable; disposing first makes the assignment dispose at once.
    internal sealed class SingleAssignmentDisposable : IDisposable
    {
        IDisposable current; bool disposed;
        public IDisposable Disposable
        {
            get { return current; }
            set
            {
                if (disposed) { if (value != null) value.Dispose(); return; }
                // A second assignment before disposal replaces the first here and leaves it
                // undisposed; UniRx, like Rx, throws InvalidOperationException on a second
                // assignment.
                current = value;
            }
        }
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var c = current; current = null;
            if (c != null) c.Dispose();
        }
    }

    // Replacing the inner disposable disposes the previous one.
    internal sealed class SerialDisposable : IDisposable
    {
        IDisposable current; bool disposed;
        public IDisposable Disposable
        {
            get { return current; }
            set
            {
                if (disposed) { if (value != null) value.Dispose(); return; }
                var old = current; current = value;
                if (old != null) old.Dispose();
            }
        }
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            var c = current; current = null;
            if (c != null) c.Dispose();
        }
    }

    internal sealed class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();
        bool disposed;
        public CompositeDisposable(params IDisposable[] disposables) { items.AddRange(disposables); }
        public void Add(IDisposable item)
        {
            // A null item is ignored here; UniRx, like Rx, throws ArgumentNullException.
            if (item == null) return;
            if (disposed) item.Dispose(); else items.Add(item);
        }
        public bool Remove(IDisposable item)
        {
            if (!items.Remove(item)) return false;
            item.Dispose();
            return true;
        }
        public void Clear()
        {
            var copy = items.ToArray(); items.Clear();
            foreach (var d in copy) d.Dispose();
        }
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Clear();
        }
    }

    public sealed class CancellationToken
    {
        readonly Func<bool> isCancelled;
        public CancellationToken(Func<bool> isCancelled) { this.isCancelled = isCancelled; }
        public bool IsCancellationRequested { get { return isCancelled(); } }
    }

    // A hot source: every OnNext reaches the observers subscribed at that moment.
    public class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        List<IObserver<T>> observers = new List<IObserver<T>>();
        bool stopped; Exception error; bool disposed;

        public void OnNext(T value)
        {
            if (stopped) return;
            foreach (var o in observers.ToArray()) o.OnNext(value);
        }
        public void OnError(Exception e)
        {
            if (stopped) return;
            stopped = true; error = e;
            var all = observers.ToArray(); observers.Clear();
            foreach (var o in all) o.OnError(e);
        }
        public void OnCompleted()
        {
            if (stopped) return;
            stopped = true;
            var all = observers.ToArray(); observers.Clear();
            foreach (var o in all) o.OnCompleted();
        }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) throw new ObjectDisposedException("Subject");
            if (stopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }
        public void Dispose() { disposed = true; observers.Clear(); }
    }
}
