/*
 * Provides a cached lazy value and an optional value for value types, with functional helpers.
 * Lazy<T> either holds a value already or holds a function that runs on the first read of Value.
 * That result is then stored and the function is dropped. MaybeVal<T> wraps a Nullable<T> and
 * presents it as a read-only collection of zero or one element, so it can be matched, mapped,
 * bound, filtered and enumerated. Inside this namespace, the delegate types declared here are
 * found before the System ones of the same arity.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Functional
{
    public class Lazy<T>
    {
        /// <summary>
        /// When true, data is final and func is no longer consulted.
        /// </summary>
        private bool hasValue;
        private T data;
        private Func<T> func;

        public Lazy(T x) { hasValue = true; data = x; func = null; }
        public Lazy(Func<T> f) { hasValue = false; data = default(T); func = f; }

        public T Value
        {
            get
            {
                if (hasValue)
                    return this.data;
                // If func throws, hasValue stays false and func is kept, so the next read of Value
                // calls it again.
                T result = func();
                this.hasValue = true;
                this.data = result;
                // Dropping func frees whatever it captured once the result is cached.
                this.func = null;
                return result;
            }
        }

        public static implicit operator Lazy<T>(T x)
        {
            return new Lazy<T>(x);
        }

        public static implicit operator T(Lazy<T> lx)
        {
            return lx.Value;
        }

        /// <summary>
        /// Reads Value only for its effect, running any pending func now.
        /// </summary>
        public void Force()
        {
            var x = Value;
        }
    }

    public delegate void Action();
    public delegate void Action<T1,T2>(T1 x1,T2 x2);
    public delegate void Action<T1,T2,T3>(T1 x1,T2 x2,T3 x3);
    public delegate R Func<R>();
    public delegate R Func<T,R>(T x);
    public delegate R Func<T1,T2,R>(T1 x1,T2 x2);
    public delegate R Func<T1,T2,T3,R>(T1 x1,T2 x2,T3 x3);

    public interface IMaybe<T> : ICollection<T>, IDisposable
    {
        U Match<U>(Func<U> nothing, Func<T, U> just);
        U Match<U>(U def, Func<T, U> just);
        void Match(Action nothing, Action<T> just);
        void Match(Action<T> just);

        bool IsEmpty { get; }
    }

    [Serializable]
    public struct MaybeVal<T> : IMaybe<T> where T : struct
    {
        /// <summary>
        /// A default struct leaves data without a value, so default(MaybeVal&lt;T&gt;) and Nothing
        /// both mean empty.
        /// </summary>
        private Nullable<T> data;

        public static readonly MaybeVal<T> Nothing = new MaybeVal<T>();

        static Action cd;

        public MaybeVal(T x) { this.data = x; }
        public MaybeVal(Nullable<T> x) { this.data = x; }

        /// <summary>
        /// Keeps only the first element: {3, 5} gives Just 3, and an empty sequence leaves the
        /// result empty.
        /// </summary>
        public MaybeVal(IEnumerable<T> xs)
        {
            this.data = new Nullable<T>();
            foreach (var x in xs)
            {
                this.data = x;
                break;
            }
        }

        public static MaybeVal<T> Just(T x) { return new MaybeVal<T>(x); }
        public static MaybeVal<T> FromIEnumerable(IEnumerable<T> e) { return new MaybeVal<T>(e); }

        public bool IsEmpty
        {
            get { return !this.data.HasValue; }
        }

        public static implicit operator MaybeVal<T>(T x)
        {
            return MaybeVal<T>.Just(x);
        }

        public static implicit operator MaybeVal<T>(Nullable<T> x)
        {
            return new MaybeVal<T>(x);
        }

        public U Match<U>(Func<U> nothing, Func<T, U> just)
        {
            return IsEmpty ? nothing() : just(data.Value);
        }

        public void Match(Action nothing, Action<T> just)
        {
            if (IsEmpty) nothing();
            else just(data.Value);
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            if (!IsEmpty) yield return data.Value;
        }

        public MaybeVal<U> Map<U>(Func<T, U> f) where U : struct
        {
            return IsEmpty ? MaybeVal<U>.Nothing : MaybeVal<U>.Just(f(data.Value));
        }

        public MaybeVal<U> Bind<U>(Func<T, MaybeVal<U>> f) where U : struct
        {
            return IsEmpty ? MaybeVal<U>.Nothing : f(data.Value);
        }

        /// <summary>
        /// Returns this when it holds a value, otherwise m: Nothing.MPlus(Just 4) is Just 4, and
        /// Just 2.MPlus(Just 4) is Just 2.
        /// </summary>
        public MaybeVal<T> MPlus(MaybeVal<T> m)
        {
            return IsEmpty ? m : this;
        }

        public int Count
        {
            get { return IsEmpty ? 0 : 1; }
        }

        public bool Contains(T item)
        {
            // When non-empty, boxing the nullable boxes its T, so this compares the held value
            // with item.
            return IsEmpty ? false : object.Equals(data, item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Writes a single slot, and only when a value is present.
            if (!IsEmpty) array[arrayIndex] = data.Value;
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// The collection is read-only, matching IsReadOnly, so Add, Clear and Remove all throw.
        /// </summary>
        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public U Match<U>(U def, Func<T, U> just)
        {
            return Match(() => def, just);
        }

        public void Match(Action<T> just)
        {
            Match(() => { }, just);
        }

        /// <summary>
        /// Ignores the held value and keeps only its presence: Just 1.Then(Just 7) is Just 7, while
        /// Nothing.Then(Just 7) is Nothing.
        /// </summary>
        public MaybeVal<U> Then<U>(MaybeVal<U> m) where U : struct
        {
            return Bind(x => m);
        }

        public MaybeVal<U> Then<U>(Func<MaybeVal<U>> f) where U : struct
        {
            return Bind(x => f());
        }
 
        public MaybeVal<T> Require(bool b)
        {
            return b ? this : MaybeVal<T>.Nothing;
        }

        public MaybeVal<T> Filter(Func<T, bool> f)
        {
            // Returns empty when there is no value or the predicate fails, so f is never called on
            // an empty instance.
            return IsEmpty || !f(data.Value) ? Nothing : this;
        }

        /// <summary>
        /// Disposes the held value only if one is present and it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            foreach (T t in this)
                if (t is IDisposable)
                    (t as IDisposable).Dispose();
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
