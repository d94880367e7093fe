// Stands in for UniRx's ScheduledNotifier<T>: a progress reporter whose reports are an observable.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class ScheduledNotifier<T> : IObservable<T>, IProgress<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        /// <summary>Passes the value to the current subscribers on the caller's thread.</summary>
        public void Report(T value)
        {
            IObserver<T>[] current;
            lock (observers)
            {
                current = observers.ToArray();
            }
            foreach (IObserver<T> observer in current)
            {
                observer.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observers)
            {
                observers.Add(observer);
            }
            return new Disposable(() =>
            {
                lock (observers)
                {
                    observers.Remove(observer);
                }
            });
        }
    }
}
