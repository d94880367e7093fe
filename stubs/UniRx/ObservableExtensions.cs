// Stands in for UniRx's ObservableExtensions (Subscribe with delegates). It is declared in the global
// namespace so that it binds in files that call Subscribe without `using UniRx;` too.
using System;
using System.Runtime.ExceptionServices;
using UniRx;

public static class ObservableExtensions
{
    /// <summary>An error with no onError handler is thrown, as in UniRx.</summary>
    public static IDisposable Subscribe<T>(this UniRx.IObservable<T> source, Action<T> onNext)
    {
        return source.Subscribe(new Observer<T>(onNext, e => ExceptionDispatchInfo.Capture(e).Throw(), () => { }));
    }

    public static IDisposable Subscribe<T>(this UniRx.IObservable<T> source, Action<T> onNext, Action<Exception> onError)
    {
        return source.Subscribe(new Observer<T>(onNext, onError, () => { }));
    }

    public static IDisposable Subscribe<T>(this UniRx.IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
    {
        return source.Subscribe(new Observer<T>(onNext, onError, onCompleted));
    }
}
