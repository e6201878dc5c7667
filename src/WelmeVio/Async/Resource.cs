/*
 * Pairs a value with the disposables that must be released along with it, held in one
 * CompositeDisposable. Select keeps the same disposable for the mapped value. SelectMany joins the
 * outer and inner disposables into a new composite. Disposing the final result of a query
 * therefore releases everything gathered along the chain.
 */
namespace WelmeVio.Async
{
    using System;
    using System.Reactive.Disposables;

    public class Resource<T> : IDisposable
    {
        private readonly T value;
        private readonly CompositeDisposable disposable;

        public T Value { get { return this.value; } }

        private Resource(T value, CompositeDisposable disposable)
        {
            this.value = value;
            this.disposable = disposable;
        }

        public Resource(T value, IDisposable disposable)
            :
                this(value, disposable as CompositeDisposable ?? new CompositeDisposable(disposable))
        {
        }

        public Resource(T value, Action action)
            :
                this(value, Disposable.Create(action))
        {
        }

        public Resource(T value)
            :
                this(value, Disposable.Empty)
        {
        }

        public void Dispose()
        {
            if (!this.disposable.IsDisposed)
                this.disposable.Dispose();
        }

        public Resource<U> Select<U>(Func<T, U> f)
        {
            // The result shares this disposable, so disposing either one disposes both.
            return new Resource<U>(f(this.Value), this.disposable);
        }

        public Resource<U> SelectMany<U>(Func<T, Resource<U>> f)
        {
            // f runs immediately, not at disposal or on first use of the value.
            var sub = f(this.value);
            return new Resource<U>(sub.value, new CompositeDisposable(this.disposable, sub.disposable));
        }

        public Resource<V> SelectMany<U, V>(Func<T, Resource<U>> f, Func<T, U, V> g)
        {
            var sub = f(this.value);
            return new Resource<V>(g(this.value, sub.value), new CompositeDisposable(this.disposable, sub.disposable));
        }
    }

    public static class Resource
    {
        public static Resource<T> Create<T>(T value, IDisposable disposable)
        {
            return new Resource<T>(value, disposable);
        }

        public static Resource<T> Create<T>(T value, Action action)
        {
            return new Resource<T>(value, action);
        }

        public static Resource<T> Create<T>(T value)
        {
            return new Resource<T>(value);
        }
    }
}
