namespace WelmeVio.Async
{
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    /// <summary>
    /// Once connected, keeps what the source sends until the first subscriber arrives, hands that
    /// subscriber the kept items first (on the scheduler), then passes the source on as it comes.
    /// </summary>
    public class BufferUntilSubscribedObservable<T> : IConnectableObservable<T>
    {
        private readonly IObservable<T> _source;
        private readonly IScheduler _scheduler;
        private readonly Subject<Notification<T>> _liveEvents = new Subject<Notification<T>>();
        private readonly Queue<Notification<T>> _buffer = new Queue<Notification<T>>();
        private readonly object _gate = new object();
        private bool _subscribed;

        public BufferUntilSubscribedObservable(IObservable<T> source, IScheduler scheduler)
        {
            _source = source;
            _scheduler = scheduler;
        }

        public IDisposable Connect()
        {
            return _source.Materialize().Subscribe(OnSourceNotification);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_gate)
            {
                var subscription = _liveEvents.ObserveOn(_scheduler).Dematerialize().Subscribe(observer);
                if (!_subscribed)
                {
                    // Under the lock, so no live item can overtake the kept ones.
                    _subscribed = true;
                    while (_buffer.Count > 0)
                        _liveEvents.OnNext(_buffer.Dequeue());
                }
                return subscription;
            }
        }

        private void OnSourceNotification(Notification<T> notification)
        {
            lock (_gate)
            {
                if (_subscribed)
                    _liveEvents.OnNext(notification);
                else
                    _buffer.Enqueue(notification);
            }
        }
    }
}
