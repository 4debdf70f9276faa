// Stand-in for the UniRx plug-in: reactive properties (current value on subscribe, then only changes).
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// UniRx's interface also declares HasValue. This stub has only Value.
    /// </summary>
    public interface IReadOnlyReactiveProperty<out T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    // Only `value` is serialized state: a copy made by the engine starts with the value and no subscribers.
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [UnityEngine.SerializeField]
        T value;
        [NonSerialized] Subject<T> subject;
        [NonSerialized] bool disposed;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                if (subject != null && !disposed) subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
            if (subject == null) subject = new Subject<T>();
            var sub = subject.Subscribe(observer);
            observer.OnNext(value);
            return sub;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (subject != null) subject.OnCompleted();
        }

        /// <summary>
        /// A null value prints as "null" here and in ReadOnlyReactiveProperty. UniRx prints
        /// "(null)".
        /// </summary>
        public override string ToString() { return value == null ? "null" : value.ToString(); }
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool initialValue) : base(initialValue) { } }
    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float initialValue) : base(initialValue) { } }
    [Serializable] public class StringReactiveProperty : ReactiveProperty<string> { public StringReactiveProperty() { } public StringReactiveProperty(string initialValue) : base(initialValue) { } }
    [Serializable] public class Vector2ReactiveProperty : ReactiveProperty<UnityEngine.Vector2> { public Vector2ReactiveProperty() { } public Vector2ReactiveProperty(UnityEngine.Vector2 initialValue) : base(initialValue) { } }
    [Serializable] public class Vector3ReactiveProperty : ReactiveProperty<UnityEngine.Vector3> { public Vector3ReactiveProperty() { } public Vector3ReactiveProperty(UnityEngine.Vector3 initialValue) : base(initialValue) { } }
    [Serializable] public class QuaternionReactiveProperty : ReactiveProperty<UnityEngine.Quaternion> { public QuaternionReactiveProperty() { } public QuaternionReactiveProperty(UnityEngine.Quaternion initialValue) : base(initialValue) { } }

    // Follows its source from creation on; subscribers get the latest value (if any) and then distinct changes.
    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        readonly Subject<T> subject = new Subject<T>();
        readonly IDisposable sourceSubscription;
        T value; bool hasValue; bool completed; Exception error;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            sourceSubscription = source.Subscribe(Observer.Create<T>(x =>
            {
                if (hasValue && EqualityComparer<T>.Default.Equals(value, x)) return;
                value = x; hasValue = true;
                subject.OnNext(x);
            }, e => { error = e; completed = true; subject.OnError(e); }, () => { completed = true; subject.OnCompleted(); }));
        }

        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue) : this(Observable.Concat(Observable.Return(initialValue), source)) { }

        public T Value { get { return value; } }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (hasValue) observer.OnNext(value);
            if (completed)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            return subject.Subscribe(observer);
        }

        public void Dispose() { sourceSubscription.Dispose(); }

        public override string ToString() { return value == null ? "null" : value.ToString(); }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source, T initialValue)
        {
            return new ReadOnlyReactiveProperty<T>(source, initialValue);
        }
    }
}
