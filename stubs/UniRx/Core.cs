// Stands in for UniRx's core: its own IObservable<T>, Unit, FrameCountType, IScheduler and Scheduler
// (MainThread posts through the frame loop, ThreadPool runs on the .NET thread pool).
using System;

namespace UniRx
{
    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public enum FrameCountType
    {
        /// <summary>
        /// Only Update exists here. UniRx's FrameCountType also has FixedUpdate and EndOfFrame.
        /// </summary>
        Update,
    }

    public interface IScheduler
    {
        /// <summary>
        /// In this stub, Schedule returns nothing, so a scheduled action cannot be cancelled.
        /// UniRx's IScheduler.Schedule returns an IDisposable for that.
        /// </summary>
        void Schedule(Action action);
    }

    public static class Scheduler
    {
        private sealed class MainThreadScheduler : IScheduler
        {
            public void Schedule(Action action)
            {
                UnityEngine.PlayerLoop.Post(action);
            }
        }

        private sealed class ThreadPoolScheduler : IScheduler
        {
            public void Schedule(Action action)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
            }
        }

        public static readonly IScheduler MainThread = new MainThreadScheduler();
        public static readonly IScheduler ThreadPool = new ThreadPoolScheduler();
    }

    /// <summary>An observable made from its subscribe function; the observer it passes stops after Dispose.</summary>
    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<Observer<T>, IDisposable> subscribe;

        public AnonymousObservable(Func<Observer<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var safe = new Observer<T>(observer.OnNext, observer.OnError, observer.OnCompleted);
            IDisposable inner = subscribe(safe);
            return new Disposable(() =>
            {
                safe.Dispose();
                inner?.Dispose();
            });
        }
    }

    /// <summary>An observer from delegates; after OnError, OnCompleted or Dispose it passes nothing on.</summary>
    internal sealed class Observer<T> : IObserver<T>, IDisposable
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;
        private volatile bool stopped;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public bool IsStopped => stopped;

        public void OnNext(T value)
        {
            if (!stopped)
            {
                onNext(value);
            }
        }

        public void OnError(Exception error)
        {
            if (!stopped)
            {
                stopped = true;
                onError(error);
            }
        }

        public void OnCompleted()
        {
            if (!stopped)
            {
                stopped = true;
                onCompleted();
            }
        }

        public void Dispose()
        {
            stopped = true;
        }
    }

    internal sealed class Disposable : IDisposable
    {
        private Action dispose;

        public Disposable(Action dispose)
        {
            this.dispose = dispose;
        }

        public void Dispose()
        {
            System.Threading.Interlocked.Exchange(ref dispose, null)?.Invoke();
        }
    }
}
