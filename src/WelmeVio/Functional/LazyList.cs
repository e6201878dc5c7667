/*
 * Represents an immutable singly linked list whose cells are built on demand. The struct holds a
 * Lazy of a cell, and a cell value of null means the list is empty. Each cell holds a head and a
 * Lazy for the next cell, so nothing past the cells a caller forces is computed. Generate,
 * Iterate, Take and Skip build cells through recursive functions from Delegates.Fix. Select,
 * SelectMany, Where and Concat rest on Foldr, which passes the still-unforced rest of the list to
 * its combining function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
    public struct LazyList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Never assigned, so it is the default struct whose impl is null; Impl and the private
        /// constructor treat that null as an empty list.
        /// </summary>
        public static readonly LazyList<T> Nil;
        /// <summary>
        /// Null only in a default-valued struct, so read it through Impl, which substitutes an
        /// empty-list Lazy.
        /// </summary>
        private readonly Lazy<LazyListImpl> impl;

        /// <summary>
        /// Prepends head without forcing tail, and the new cell reuses tail's Lazy, so both lists
        /// share those cells. A null tail.impl (from Nil) becomes an empty Lazy inside
        /// LazyListImpl.
        /// </summary>
        public LazyList(T head, LazyList<T> tail)
            : this(
                  Lazy.Create<LazyListImpl>(() => new LazyListImpl(head, tail.impl))
              )
        { }

        public LazyList(T head)
            : this(head, Nil)
        { }

        /// <summary>
        /// A LazyList argument is shared directly. Any other sequence is read one element per
        /// forced cell, so a lazily produced source is not run ahead.
        /// </summary>
        public LazyList(IEnumerable<T> xs)
            : this(fromEnumerable(xs))
        { }

        public LazyList(Lazy<IEnumerable<T>> xs)
            : this(Lazy.SelectMany<IEnumerable<T>, LazyListImpl>(xs, fromEnumerable))
        { }

        public LazyList(Func<IEnumerable<T>> f)
            : this(Lazy.Create<IEnumerable<T>>(f))
        { }

        /// <summary>
        /// The outer Lazy is not read until the list is forced; a default inner list, whose impl is
        /// null, becomes an empty list.
        /// </summary>
        public LazyList(Lazy<LazyList<T>> ll)
            : this(Lazy.SelectMany<LazyList<T>, LazyListImpl>(
                  ll,
                  xs => xs.impl ?? Lazy.Create<LazyListImpl>(() => null)
              ))
        { }

        private LazyList(Lazy<LazyListImpl> impl)
        {
            this.impl = impl ?? Lazy.Create<LazyListImpl>((LazyListImpl)null);
        }

        /// <summary>
        /// f is handed the function to call for the next state, and the Lazy it returns for s
        /// becomes this list's cells.
        /// </summary>
        private static LazyList<T> fromFixpoint<S>(S s, Func<Func<S, Lazy<LazyListImpl>>, Func<S, Lazy<LazyListImpl>>> f)
        {
            return new LazyList<T>(Delegates.Fix<S, Lazy<LazyListImpl>>(f)(s));
        }

        private static LazyList<T> fromFixpoint<R, S>(R r, S s, Func<Func<R, S, Lazy<LazyListImpl>>, Func<R, S, Lazy<LazyListImpl>>> f)
        {
            return new LazyList<T>(Delegates.Fix<R, S, Lazy<LazyListImpl>>(f)(r, s));
        }

        private static LazyList<T> fromFixpoint(Func<Lazy<LazyListImpl>, Lazy<LazyListImpl>> f)
        {
            return new LazyList<T>(Delegates.Fix<LazyListImpl>(f));
        }

        private static Lazy<LazyListImpl> fromEnumerable(IEnumerable<T> xs)
        {
            // The struct arrives boxed through IEnumerable<T>, and unboxing it lets the result
            // share its cells instead of enumerating them again.
            if (xs is LazyList<T>)
                return ((LazyList<T>)xs).impl;
            return fromEnumerator(xs.GetEnumerator());
        }

        private static Lazy<LazyListImpl> fromEnumerator(IEnumerator<T> enumerator)
        {
            // Every cell closes over the same enumerator and calls MoveNext when forced. A cell's
            // tail Lazy is created only after that call, so cells are reached in list order and
            // elements keep source order. A false MoveNext yields the empty cell.
            return Lazy.Create<LazyListImpl>(() =>
            {
                if (!enumerator.MoveNext())
                    return null;
                return new LazyListImpl(enumerator.Current, fromEnumerator(enumerator));
            });
        }

        /// <summary>
        /// Construct LazyList by calling function to generate next element
        /// and tail of the list
        /// </summary>
        /// <typeparam name="S">State variable type</typeparam>
        /// <param name="initialState">State variable</param>
        /// <param name="generator"></param>
        /// <returns></returns>
        public static LazyList<T> Generate<S>(S initialState, Func<S, Maybe<Tuple<T, S>>> generator)
        {
            // A generator result with no value ends the list. Otherwise Item1 is the element and
            // Item2 the state for the next cell, which is generated only when that cell is forced.
            // With state 0 and a generator giving (s, s + 1) while s < 3, the list is 0, 1, 2.
            return fromFixpoint<S>(initialState, fp => s => Lazy.Create<LazyListImpl>(() =>
            {
                var nextS = generator(s);
                return nextS.Match<LazyListImpl>(
                    () => null,
                    tu => new LazyListImpl(
                        tu.Item1,
                        fp(tu.Item2)
                    )
                );
            }));
        }

        /// <summary>
        /// Construct an infinite LazyList containing the result of applying f to the head
        /// repeadetly: x, f(x), f(f(x)), f(f(f(x)))
        /// </summary>
        /// <param name="seed"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public static LazyList<T> Iterate(T seed, Func<T, T> f)
        {
            // Forcing the cell for t already computes f(t), the seed of the next cell, though that
            // cell stays unforced. Seed 1 with x => x * 2 gives 1, 2, 4, 8 and never ends, so only
            // bounded consumers such as Take terminate on it.
            return fromFixpoint<T>(seed, fp => t => Lazy.Create<LazyListImpl>(() => new LazyListImpl(t, fp(f(t)))));
        }

        public LazyList<T> StartWith(T head)
        {
            return new LazyList<T>(head, this);
        }

        /// <summary>
        /// Static method than can be called on all lazy list types,
        /// since it doesn't use the ‘real’Type of the instance.
        /// </summary>
        /// <param name="head"></param>
        /// <param name="tail"></param>
        /// <returns></returns>
        public static LazyList<T> Cons(T head, LazyList<T> tail)
        {
            return tail.StartWith(head);
        }

        public T Head
        {
            get
            {
                // Forces the first cell; an empty list throws instead of yielding a default value.
                if (Impl.Value == null)
                    throw new ArgumentException("Can't get Head of empty LazyList");
                return Impl.Value.head;
            }
        }

        public LazyList<T> Tail
        {
            get
            {
                if (Impl.Value == null)
                    throw new ArgumentException("Can't get Tail of empty LazyList");
                // The tail shares this list's cells and is not forced here.
                return new LazyList<T>(Impl.Value.tail);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Each step forces one more cell, so enumerating an infinite list runs until the
            // consumer stops.
            var i = Impl.Value;
            while (i != null)
            {
                yield return i.head;
                i = i.tail.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public U Match<U>(Func<U> nil, Func<T, LazyList<T>, U> cons)
        {
            return MatchImpl(Impl.Value, nil, (h, t) => cons(h, new LazyList<T>(t)));
        }

        private static U MatchImpl<U>(LazyListImpl impl, Func<U> nil, Func<T, Lazy<LazyListImpl>, U> cons)
        {
            if (impl == null)
                return nil();
            return cons(impl.head, impl.tail);
        }

        /// <summary>
        /// Unlike MatchImpl, the cell is not read here: the match runs only when the returned Lazy
        /// is forced, which keeps Foldr and Take lazy.
        /// </summary>
        private static Lazy<U> LazyMatch<U>(Lazy<LazyListImpl> impl, Func<Lazy<U>> nil, Func<T, Lazy<LazyListImpl>, Lazy<U>> cons)
        {
            return Lazy.SelectMany<LazyListImpl, U>(impl, i => MatchImpl<Lazy<U>>(i, nil, cons));
        }

        public void Match(Action nil, Action<T, LazyList<T>> cons)
        {
            if (Impl.Value == null)
            {
                nil();
                return;
            }
            cons(Impl.Value.head, new LazyList<T>(Impl.Value.tail));
        }
        /// <summary>
        /// Right-associative reduction
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="seed"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public Lazy<U> Foldr<U>(Lazy<U> seed, Func<T, Lazy<U>, Lazy<U>> f)
        {
            // r is the recursive fold over a cell's Lazy. For a cons it hands f the element and
            // the unforced fold of the rest; for the empty cell it returns the seed. If f never
            // forces its second argument the fold stops there, which lets Select work on infinite
            // lists. Folding 1, 2 with seed s gives f(1, f(2, s)).
            var fix = Delegates.Fix<Lazy<LazyListImpl>, Lazy<U>, Lazy<U>>((r) => (list, u) => LazyMatch<U>(
                list,
                nil: () => u,
                cons: (h, t) => f(h, r(t, u))
            ));
            return fix(Impl, seed);
        }

        /// <summary>
        /// Left-associative reduction
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="u"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public U Aggregate<U>(U u, Func<T, U, U> f)
        {
            // f receives the element first and the accumulator second, as in Foldl.
            return Foldl(u, f);
        }

        public U Foldl<U>(U seed, Func<T, U, U> f)
        {
            // Every cell is forced before a result is returned, so this never returns on an
            // infinite list. Elements are visited by the enumerator, so stack depth stays constant.
            var u = seed;
            foreach (var x in this)
            {
                u = f(x, u);
            }
            return u;
        }

        /// <summary>
        ///  Converts one List into another
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="f"></param>
        /// <returns></returns>
        public LazyList<U> Select<U>(Func<T, U> f)
        {
            // Each result cell holds f(t) and the unforced mapped rest, so f runs only when that
            // cell is forced. An empty list maps to the empty seed.
            return new LazyList<U>(this.Foldr<LazyList<U>.LazyListImpl>(
                Lazy.Create<LazyList<U>.LazyListImpl>((LazyList<U>.LazyListImpl)null),
                (t, us) => Lazy.Create<LazyList<U>.LazyListImpl>(() => new LazyList<U>.LazyListImpl(f(t), us))
            ));
        }
        /// <summary>
        /// “Flattens” the nested lists
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="f"></param>
        /// <returns></returns>
        public LazyList<U> SelectMany<U>(Func<T, LazyList<U>> f)
        {
            // Each outer element's list is folded onto the unforced results for the remaining
            // elements, so its elements come first. For 1, 2 with x => [x, x * 10] the result is
            // 1, 10, 2, 20; an empty inner list contributes nothing.
            return new LazyList<U>(this.Foldr<LazyList<U>.LazyListImpl>(
                Lazy.Create<LazyList<U>.LazyListImpl>((LazyList<U>.LazyListImpl)null),
                (t, us) => f(t).Foldr<LazyList<U>.LazyListImpl>(
                    us,
                    (u, us1) => Lazy.Create<LazyList<U>.LazyListImpl>(() => new LazyList<U>.LazyListImpl(u, us1))
                )
            ));
        }

        /// <summary>
        /// Same layout as the one-function SelectMany, but each result is g of the outer element
        /// and the inner element.
        /// </summary>
        public LazyList<V> SelectMany<U, V>(Func<T, LazyList<U>> f, Func<T, U, V> g)
        {
            return new LazyList<V>(this.Foldr<LazyList<V>.LazyListImpl>(
                Lazy.Create<LazyList<V>.LazyListImpl>((LazyList<V>.LazyListImpl)null),
                (t, us) => f(t).Foldr<LazyList<V>.LazyListImpl>(
                    us,
                    (u, us1) => Lazy.Create<LazyList<V>.LazyListImpl>(() => new LazyList<V>.LazyListImpl(g(t, u), us1))
                )
            ));
        }
        public static LazyList<T> Flatten(LazyList<LazyList<T>> ll)
        {
            return ll.SelectMany<T>(x => x);
        }
        /// <summary>
        /// Only include items where function evaluates to true
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public LazyList<T> Where(Func<T, bool> f)
        {
            // Kept elements become one-element lists and rejected ones empty lists, which
            // SelectMany joins.
            return this.
                SelectMany(t => f(t) ? Singleton(t) : Nil);
        }

        public LazyList<T> Concat(LazyList<T> other)
        {
            // Seeding the fold with other.Impl makes other's cells the tail after this list's last
            // element, shared rather than copied.
            return new LazyList<T>(this.Foldr<LazyListImpl>(
                other.Impl,
                (t, ts) => Lazy.Create<LazyListImpl>(() => new LazyListImpl(t, ts))
            ));
        }

        /// <summary>
        /// Create a LazyList with
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static LazyList<T> Singleton(T x)
        {
            return new LazyList<T>(x, Nil);
        }

        /// <summary>
        /// Create an infinite LazyList
        /// </summary>
        /// <param name="generator"></param>
        /// <returns></returns>
        public static LazyList<T> Generate(Func<T> generator)
        {
            // No cell of the generated list is ever empty, so the list has no end.
            return fromFixpoint(ll => Lazy.Create<LazyListImpl>(() => new LazyListImpl(generator(), ll)));
        }

        public LazyList<T> Take(int length)
        {
            // While n is above zero, each cell is copied with its rest limited to n - 1, and at
            // zero the list ends. A list shorter than n ends early. Take(2) of a, b, c gives a, b,
            // and a zero or negative length gives an empty list.
            return fromFixpoint<Lazy<LazyListImpl>, int>(Impl, length,
                r => (ll1, n) =>
                n > 0
                    ? LazyMatch<LazyListImpl>(
                        ll1,
                        () => ll1,
                        (h, t) => Lazy.Create<LazyListImpl>(() => new LazyListImpl(h, r(t, n - 1)))
                    )
                    : Lazy.Create<LazyListImpl>((LazyListImpl)null)
            );
        }

        public LazyList<T> Skip(int length)
        {
            // Drops cells until n reaches zero and returns the remaining Lazy itself, so the
            // result shares those cells. A list shorter than n gives an empty list, and zero or
            // negative n returns the list unchanged.
            return fromFixpoint<Lazy<LazyListImpl>, int>(Impl, length,
                r => (ll1, n) =>
                n > 0
                    ? LazyMatch<LazyListImpl>(
                        ll1,
                        () => ll1,
                        (h, t) => r(t, n - 1)
                    )
                    : ll1
            );
        }

        public Tuple<LazyList<T>, LazyList<T>> SplitAt(int n)
        {
            // Zero or negative n puts every element in the second list.
            if (n <= 0)
                return Tuple.Create(Nil, this);
            // Both halves are derived from this one lazy split value.
            var split = splitAt(n, this);
            return Tuple.Create(
                new LazyList<T>(Lazy.Select(split, t => t.Item1)),
                new LazyList<T>(Lazy.Select(split, t => t.Item2))
            );
        }

        private static Lazy<Tuple<LazyList<T>, LazyList<T>>> splitAt(int n, LazyList<T> ls)
        {
            // Recursing n - 1 times builds the prefix by prepending x to the prefix of the rest,
            // and at n == 1 the rest is the suffix. For SplitAt(2) of a, b, c, splitAt(1, [b, c])
            // gives ([b], [c]), and prepending a gives ([a, b], [c]). A list shorter than n
            // reaches (Nil, Nil), leaving the suffix empty.
            return Lazy.Create<Tuple<LazyList<T>, LazyList<T>>>(() => ls.Match(
                () => Tuple.Create(Nil, Nil),
                (x, xs) =>
                {
                    if (n == 1)
                        return Tuple.Create(Singleton(x), xs);
                    var rest = splitAt(n - 1, xs);
                    return Tuple.Create(
                        new LazyList<T>(Lazy.Select(rest, t => t.Item1.StartWith(x))),
                        new LazyList<T>(Lazy.Select(rest, t => t.Item2))
                    );
                }
            ));
        }

        private Lazy<LazyListImpl> Impl
        {
            get
            {
                // Treats the null impl of a default struct as an empty list.
                return impl ?? Lazy.Create<LazyListImpl>((LazyListImpl)null);
            }
        }

        private sealed class LazyListImpl
        {
            public readonly T head;
            public readonly Lazy<LazyListImpl> tail;

            public LazyListImpl(T head, Lazy<LazyListImpl> tail)
            {
                this.head = head;
                // A null tail is replaced, so every cell's tail can be read without a null check.
                this.tail = tail ?? Lazy.Create<LazyListImpl>((LazyListImpl)null);
            }
        }
    }
}
