// Stands in for UniRx's Observable: NextFrame, Start, SubscribeOn/ObserveOn (and their main-thread
// forms), DoOnError and CatchIgnore.
using System;

namespace UniRx
{
    public static class Observable
    {
        /// <summary>Emits once at the start of the next frame, then completes.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            // frameCountType is not read here: every call waits for the next pass of the frame
            // loop.
            return new AnonymousObservable<Unit>(observer =>
            {
                UnityEngine.PlayerLoop.Post(() =>
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                });
                return null;
            });
        }

        /// <summary>Runs the function on the thread pool for each subscription and emits its result.</summary>
        public static IObservable<T> Start<T>(Func<T> function)
        {
            return new AnonymousObservable<T>(observer =>
            {
                Scheduler.ThreadPool.Schedule(() =>
                {
                    T result;
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }
                    observer.OnNext(result);
                    observer.OnCompleted();
                });
                return null;
            });
        }

        /// <summary>The subscription itself is made on the scheduler.</summary>
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return new AnonymousObservable<T>(observer =>
            {
                IDisposable inner = null;
                var cancel = new Disposable(() => inner?.Dispose());
                scheduler.Schedule(() =>
                {
                    if (!observer.IsStopped)
                    {
                        inner = source.Subscribe(observer);
                    }
                });
                return cancel;
            });
        }

        public static IObservable<T> SubscribeOnMainThread<T>(this IObservable<T> source)
        {
            return source.SubscribeOn(Scheduler.MainThread);
        }

        /// <summary>Each notification is passed on through the scheduler.</summary>
        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return new AnonymousObservable<T>(observer => source.Subscribe(new Observer<T>(
                value => scheduler.Schedule(() => observer.OnNext(value)),
                error => scheduler.Schedule(() => observer.OnError(error)),
                () => scheduler.Schedule(observer.OnCompleted))));
        }

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return source.ObserveOn(Scheduler.MainThread);
        }

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
        {
            return new AnonymousObservable<T>(observer => source.Subscribe(new Observer<T>(
                observer.OnNext,
                error =>
                {
                    onError(error);
                    observer.OnError(error);
                },
                observer.OnCompleted)));
        }

        /// <summary>An error of type TException goes to the handler and the stream completes; other errors pass on.</summary>
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return new AnonymousObservable<T>(observer => source.Subscribe(new Observer<T>(
                observer.OnNext,
                error =>
                {
                    if (error is TException e)
                    {
                        errorAction(e);
                        observer.OnCompleted();
                    }
                    else
                    {
                        observer.OnError(error);
                    }
                },
                observer.OnCompleted)));
        }
    }
}
