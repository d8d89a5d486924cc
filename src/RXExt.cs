using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

/// <summary>
/// The game's own reactive helpers. They live in the global namespace, so for the game's files
/// they are found before the extensions that `using UniRx;` brings in: ToReactiveProperty here
/// replaces the package's one.
/// </summary>
public static class RXExt
{
    /// <summary>
    /// Ends every AddTo/TakeUntilDestroy subscription of the object and its children right away,
    /// then destroys the object the engine's way (at the end of the frame).
    /// </summary>
    public static void DestroyAndNotify(this GameObject gameObject)
    {
        foreach (var trigger in gameObject.GetComponentsInChildren<ObservableDestroyTrigger>(true))
        {
            trigger.ForceRaiseOnDestroy();
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Folds the latest values of all sources with combine, once every source has a value. An
    /// empty list has nothing to fold: the result then never publishes.
    /// </summary>
    public static IObservable<T> CombineLatest<T>(this IEnumerable<IObservable<T>> sources, Func<T, T, T> combine)
    {
        var all = sources.ToList();
        if (all.Count == 0)
        {
            return Observable.Never<T>();
        }
        return Observable.CombineLatest(all).Select(values => values.Aggregate(combine));
    }

    public static IDisposable SubscribeToActive(this IObservable<bool> source, GameObject gameObject)
    {
        return source.Subscribe(active => gameObject.SetActive(active));
    }

    public static IObservable<bool> Or(this IObservable<bool> left, IObservable<bool> right)
    {
        return left.CombineLatest(right, (l, r) => l || r);
    }

    public static IObservable<bool> And(this IObservable<bool> left, IObservable<bool> right)
    {
        return left.CombineLatest(right, (l, r) => l && r);
    }

    /// <summary>
    /// On each new value, publishes the value it replaced.
    /// </summary>
    public static IObservable<T> Previous<T>(this IObservable<T> source)
    {
        return source.Pairwise().Select(pair => pair.Previous);
    }

    /// <summary>
    /// A writable property fed by source. Until it has a value (from source or set), a subscriber
    /// gets nothing; after that a subscriber gets the latest value first, then every change.
    /// </summary>
    public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
    {
        return new SourcedReactiveProperty<T>(source);
    }

    sealed class SourcedReactiveProperty<T> : ReactiveProperty<T>, IObservable<T>
    {
        static readonly IEqualityComparer<T> firstValue = new FirstValueComparer();

        bool hasValue;

        public SourcedReactiveProperty(IObservable<T> source)
        {
            // The base constructor stored default(T) through SetValue; that is no value yet.
            hasValue = false;
            source.Subscribe(value => Value = value);
        }

        // The Value setter publishes only a value that differs from the stored one; the first
        // value always differs, even when it equals default(T).
        protected override IEqualityComparer<T> EqualityComparer
        {
            get { return hasValue ? base.EqualityComparer : firstValue; }
        }

        protected override void SetValue(T value)
        {
            base.SetValue(value);
            hasValue = true;
        }

        IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
        {
            if (hasValue)
            {
                return Subscribe(observer);
            }
            // The base pushes its stored value to a new subscriber first: that push is dropped.
            bool pushed = false;
            return Subscribe(Observer.Create<T>(
                value =>
                {
                    if (pushed)
                    {
                        observer.OnNext(value);
                    }
                    pushed = true;
                },
                observer.OnError,
                observer.OnCompleted));
        }

        sealed class FirstValueComparer : IEqualityComparer<T>
        {
            public bool Equals(T x, T y)
            {
                return false;
            }

            public int GetHashCode(T value)
            {
                return 0;
            }
        }
    }
}
