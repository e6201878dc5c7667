using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Represents an optional value. A value of type T is either a Just carrying a value, 
	/// or a Nothing (instance of Maybe<T>).
	/// <para>
	/// Should be used as primary means of error reporting in respective functions.
	/// </para>
	/// </summary>
	[Serializable]
	public struct Maybe<T>: ICollection<T>, IMonoid<Maybe<T>>, IDisposable, IMonad<T>
	{
		/// <summary>
		/// Represents nothing, i.e. absence of a value
		/// </summary>
		public static readonly Maybe<T> Nothing = new Maybe<T>();

		/// <summary>
		/// A null reference here is what marks Nothing, so a Just can never hold null. Value types
		/// are boxed into this field.
		/// </summary>
		private object data;

		/// <summary>
		/// Creates a Just x.
		/// While this constructor exists, it's recommended to use <c>Create</c>
		/// </summary>
		/// <param name="x">Value</param>
		public Maybe(T x)
		{
			// A null x (for a reference type T) yields Nothing, not a Just holding null. A
			// value-type x always yields a Just.
			data = x;
		}
 
		/// <summary>
		/// Constructs a Maybe from an IEnumerable
		/// </summary>
		/// <param name="xs"><see cref="IEnumerable{T}">Sequence</see> to convert</param>
		public Maybe(IEnumerable<T> xs)
		{
			data = null;

			// Stops at the first non-null element. An empty or all-null sequence yields Nothing. A
			// sequence without end is fine if a non-null element turns up.
			foreach (var i in xs)
				if (i != null)
				{
					data = i; // There is at least 1 non-null element in the sequence
					break;
				}
		}

		/// <summary>
		/// Creates a Just x
		/// </summary>
		/// <param name="x">Value</param>
		/// <returns></returns>
		public static Maybe<T> Just(T x)
		{
			return new Maybe<T>(x);
		}

		/// <summary>
		/// Converts an IEnumerable to a Maybe
		/// </summary>
		/// <param name="e"><see cref="IEnumerable{T}">Sequence</see> to convert</param>
		/// <returns>Maybe value</returns>
		public static Maybe<T> FromIEnumerable(IEnumerable<T> e)
		{
			return new Maybe<T>(e);
		}

		/// <summary>
		/// Returns true if the Maybe is empty (i.e. Nothing)
		/// </summary>
		public bool IsEmpty
		{
			// default(Maybe<T>) also has null data, so it equals Nothing.
			get { return data == null; }
		}

		/// <summary>
		/// Returns true if the Maybe has a value
		/// </summary>
		public bool HasValue
		{
			get { return !IsEmpty; }
		}

		/// <summary>
		/// Enables implicit conversion of a value to Maybe
		/// </summary>
		/// <param name="x">Value to convert</param>
		/// <returns>Maybe with a value in it represented as current type</returns>
		public static implicit operator Maybe<T>(T x)
		{
			// Converting a null reference implicitly gives Nothing.
			return Maybe<T>.Just(x);
		}

		/// <summary>
		/// Allows to safely get the contents of Maybe monad or something calculated from them.
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="nothing">Calculates an <typeparamref name="U"/> from nothing</param>
		/// <param name="just">Calculates an <typeparamref name="U"/> from just</param>
		/// <returns>Either <c>nothing()</c> or <c>just(x)</c></returns>
		public U Match<U>(Func<U> nothing, Func<T, U> just)
		{
			if (IsEmpty)
				return nothing();
			else
				return just((T)data);
		}

		/// <summary>
		/// Allows to safely do something with the contents of Maybe monad
		/// </summary>
		/// <param name="nothing">Executes from nothing</param>
		/// <param name="just">Executes from just</param>
		public void Match(Action nothing, Action<T> just)
		{
			if (IsEmpty)
				nothing();
			else
				just((T)data);
		}

		/// <summary>
		/// Allows conditionally specify actions to be taken based on whether or not maybe has a value. Useful for logging.
		/// </summary>
		/// <param name="nothing">Performs an action</param>
		/// <param name="just">Executes an action with Maybe's value</param>
		/// <returns>Original Maybe monad</returns>
		public Maybe<T> WithAction(Action nothing, Action<T> just)
		{
			Match(nothing, just);
			return this;
		}

		/// <summary>
		/// Performs an action with respect to no value
		/// </summary>
		/// <param name="a">Performed on nothing</param>
		/// <returns><see cref="Maybe">Maybe</see></returns>
		public Maybe<T> OrElse(Action a)
		{
			// The Just branch is a no-op, so a only runs on Nothing and the Maybe is returned
			// unchanged.
			return WithAction(a, _ => { });
		}

		/// <summary>
		/// Returns an IEnumerable that iterates over (non-existing) elements of the Maybe monad
		/// </summary>
		/// <returns><see cref="IEnumerator"/> that iterates over (non-existing) elements of the Maybe monad</returns>
		public IEnumerator<T> GetEnumerator()
		{
			if (IsEmpty)
				yield break;
			else
				yield return (T)data;
		}

		/// <summary>
		/// Maps a value within a Maybe to a new Maybe
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f">Function that maps a value <typeparamref name="T"/> to <typeparamref name="U"/></param>
		/// <returns>Maybe or maps value to a new Maybe</returns>
		public Maybe<U> Map<U>(Func<T, U> f)
		{
			if (IsEmpty)
				return Maybe<U>.Nothing;
			else
				return Maybe<U>.Just(f((T)data));
		}

		/// <summary>
		/// Performs <see cref="Map()">Map</see> and flattens the result.
		/// <para>
		/// This operation is also known as 'flatMap'
		/// </para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f">Operation to perform on a contained value</param>
		/// <returns>Maybe<typeparamref name="U"/></returns>
		public Maybe<U> Bind<U>(Func<T, Maybe<U>> f)
		{
			if (IsEmpty)
				return Maybe<U>.Nothing;
			else
				return f((T)data);
		}

		/// <summary>
		/// Mimics Haskell's MonadPlus instance for Maybe
		/// </summary>
		/// <param name="m">Another maybe value</param>
		/// <returns>Maybe<typeparamref name="T"/></returns>
		public Maybe<T> MPlus(Maybe<T> m)
		{
			// Left-biased: the first Just wins. Example: Just 1 + Just 2 = Just 1, and Nothing +
			// Just 2 = Just 2.
			if (IsEmpty)
				return m;
			else
				return this;
		}

		/// <summary>
		/// Mimics Haskell's Alternative instance for Maybe 
		/// (e.g.&nbsp;<c>Just x <![CDATA[<+>]]> _ = Just x</c>)
		/// </summary>
		/// <param name="m">Another Maybe value</param>
		/// <returns>Maybe<typeparamref name="T"/></returns>
		public Maybe<T> MPlusLazy(Lazy<Maybe<T>> m)
		{
			// m.Value is forced only when this Maybe is Nothing.
			if (IsEmpty)
				return m.Value;
			else
				return this;
		}

		/// <summary>
		/// Specifies a Monoid instance for Maybe<T>.
		/// <para>This in turn allows "adding" Maybe values with each other (using Maybe<T>.Add) 
		/// <or>using a Monoid-related functions</or>).
		/// </para>
		/// </summary>
		/// <param name="other">Another Maybe value</param>
		/// <returns>Maybe<typeparamref name="T"/></returns>
		public Maybe<T> Add(Maybe<T> other)
		{
			return this.MPlus(other);
		}

		/// <summary>
		/// Enables the "+" operator on Maybe, i.e. a + b = a.Add(b) = a.MPlus(b)
		/// </summary>
		/// <param name="a">First Maybe value</param>
		/// <param name="b">Another Maybe value</param>
		/// <returns>Maybe<typeparamref name="T"/></returns>
		public static Maybe<T> operator +(Maybe<T> a, Maybe<T> b)
		{
			return a.Add(b); // = a.MPlus(b);
		}

		/// <summary>
		/// Enables the "+" operator on Maybe, i.e. a + b = a.Add(b) = a.MPlus(b). 
		/// <para>Allows convenient lazy nesting.</para>
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static Maybe<T> operator +(Maybe<T> a, Lazy<Maybe<T>> b)
		{
			return a.MPlusLazy(b);
		}

		/// <summary>
		/// Enables the "+" operator on Maybe, i.e. a + b = a.Add(b) = a.MPlus(b)
		/// <para>Allows convenient lazy nesting.</para>
		/// </summary>
		/// <param name="a"></param>
		/// <param name="f"></param>
		/// <returns></returns>
		public static Maybe<T> operator +(Maybe<T> a, Func<Maybe<T>> f)
		{
			// f is wrapped in a Lazy, so it is called only when a is Nothing.
			return a + new Lazy<Maybe<T>>(f);
		}

		/// <summary>
		/// Gets the value of Maybe or, if Nothing, a specified default
		/// </summary>
		/// <param name="defaultValue">Value to use in case of Nothing</param>
		/// <returns>Maybe's value, or defaultValue if Maybe is Nothing</returns>
		public T FromMaybe(T defaultValue)
		{
			// A Maybe yields at most one element, so this loop returns on its first pass or not at
			// all.
			using (var e = GetEnumerator())
				while (e.MoveNext())
					return e.Current;
			return defaultValue;
		}

		/// <summary>
		/// Gets value contained by Maybe (if any), or a default value for its type
		/// </summary>
		/// <returns></returns>
		public T OrDefault()
		{
			return FromMaybe(default(T));
		}

		/// <summary>
		/// Allows to conveniently specify fallback value for a Maybe using '|' operator
		/// </summary>
		/// <param name="m">Maybe to work with</param>
		/// <param name="x">Value to fall back to</param>
		/// <returns>Maybe's value, or default value when Maybe is Nothing</returns>
		public static T operator |(Maybe<T> m, T x)
		{
			return m.FromMaybe(x);
		}

		/// <summary>
		/// Allows to conveniently specify and lazily evaluate fallback value for a Maybe using '|' operator
		/// </summary>
		/// <param name="m">Maybe to work with</param>
		/// <param name="x">Value to fall back to</param>
		/// <returns>Maybe's value, or default (lazily evaluated) value when Maybe is Nothing</returns>
		public static T operator |(Maybe<T> m, Lazy<T> x)
		{
			// x.Value is forced only when m is Nothing.
			using (var e = m.GetEnumerator())
				while (e.MoveNext())
					return e.Current;
			return x.Value;
		}

		/// <summary>
		/// Allows to conveniently specify and lazily evaluate fallback value for a Maybe using '|' operator
		/// </summary>
		/// <param name="m">Maybe to work with</param>
		/// <param name="f">Value to fall back to</param>
		/// <returns>Maybe's value, or default (lazily evaluated) value when Maybe is Nothing</returns>
		public static T operator |(Maybe<T> m, Func<T> f)
		{
			return m | new Lazy<T>(f);
		}

		/// <summary>
		/// Gets the value of Maybe or otherwise throws an exception
		/// </summary>
		/// <param name="exceptionFactory">Factory for producing an exception if Maybe is Nothing</param>
		/// <returns>Value or exception</returns>
		public T OrThrow(Func<Exception> exceptionFactory)
		{
			using (var e = GetEnumerator())
				while (e.MoveNext())
					return e.Current;
			// The factory is called only for Nothing, and whatever it returns is thrown.
			throw exceptionFactory();
		}

		#region Collection-like interface
		/// <summary>
		/// Returns number of items in a Maybe
		/// <para>Always returns 0 if Maybe is Nothing, and 1 if it is a Just</para>
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		public int Count
		{
			get { return IsEmpty ? 0 : 1; }
		}

		/// <summary>
		/// Returns whether or not a Maybe contains specified value
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		/// <param name="item">Value to search</param>
		/// <returns>
		/// True if Maybe is a Just and contains specified value
		/// </returns>
		public bool Contains(T item)
		{
			// The static object.Equals handles a null item. Value types are compared after boxing.
			return !IsEmpty && Equals(data, item);
		}

		/// <summary>
		/// Copies Maybe value (if any) into an array at a specified place
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		/// <param name="array">Array to copy to</param>
		/// <param name="arrayIndex">Index at which to copy</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			// Nothing writes nothing, so the array is left untouched.
			if (!IsEmpty)
				array[arrayIndex] = (T)data;
		}

		/// <summary>
		/// Returns whether or not a Maybe is read only
		/// <para>(Always returns <see langword="true"/>)</para>
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		public bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Always throws <see cref="System.NotSupportedException">NotSupportedException</see>
		/// <para>Maybe is immutable</para>
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		/// <param name="item">Does nothing</param>
		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Always throws <see cref="System.NotSupportedException">NotSupportedException</see>
		/// <para>Maybe is immutable</para>
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Always throws <see cref="System.NotSupportedException">NotSupportedException</see>
		/// <para>Maybe is immutable</para>
		/// <para>Belongs to ICollection{T} interface</para>
		/// </summary>
		/// <param name="item">Does nothing</param>
		public bool Remove(T item)
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// Handy overload for <see cref="Match{U}(Func{U}, Func{T, U})">Match</see> where Nothing produces default value
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="def">Default <typeparamref name="U"/> if Maybe is Nothing</param>
		/// <param name="just">Calculates an <typeparamref name="U"/> if Maybe is an Just</param>
		/// <returns>Default or transformed <typeparamref name="U"/></returns>
		public U Match<U>(U def, Func<T, U> just)
		{
			return Match(() => def, just);
		}

		/// <summary>
		/// Handy overload for <see cref="Match(Action, Action{T})">Match</see> where Nothing does nothing
		/// </summary>
		/// <param name="just">Does something if Maybe is an Just</param>
		public void Match(Action<T> just)
		{
			Match(() => { }, just);
		}

		/// <summary>
		/// Handy overload for <see cref="Bind{U}(Func{T, Maybe{U}})">Bind</see> 
		/// that ignores the input of next Maybe
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="m"></param>
		/// <returns></returns>
		public Maybe<U> Then<U>(Maybe<U> m)
		{
			return Bind(_ => m);
		}

		/// <summary>
		/// Handy overload for <see cref="Bind{U}(Func{T, Maybe{U}})">Bind</see> 
		/// that ignores the input of next Maybe, creates a Maybe and produces it
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public Maybe<U> Then<U>(Func<Maybe<U>> f)
		{
			return Bind(_ => f());
		}

		/// <summary>
		/// Calculates a new Maybe only when current is an Just
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="m"></param>
		/// <returns></returns>
		public Maybe<U> Then<U>(Lazy<Maybe<U>> m)
		{
			return Bind(_ => m.Value);
		}

		/// <summary>
		/// Discards the <typeparamref name="T"/> value if predicate is <see langword="false"/>, 
		/// making the entire monad Nothing, an identity if predicate is <see langword="true"/>
		/// </summary>
		/// <param name="b">Predicate value</param>
		/// <returns><see cref="Maybe"/></returns>
		public Maybe<T> Require(bool b)
		{
			return b ? this : Maybe<T>.Nothing;
		}

		/// <summary>
		/// Discards the <typeparamref name="T"/> value if predicate is <see langword="false"/>, 
		/// making the entire monad Nothing
		/// </summary>
		/// <param name="f">Predicate</param>
		/// <returns><see cref="Maybe"/></returns>
		public Maybe<T> Filter(Func<T, bool> f)
		{
			// f is never called on Nothing.
			if (IsEmpty || !f((T)data))
				return Maybe<T>.Nothing;
			return this;
		}

		/// <summary>
		/// Disposes a Maybe monad by disposing whatever it contains (if any)
		/// </summary>
		public void Dispose()
		{
			// Struct copies share the same contained reference, so disposing one copy disposes the
			// value seen through every copy.
			foreach (var i in this)
				if (i is IDisposable)
					((IDisposable)i).Dispose();
		}

		#region Extended Linq-like interface (not the whole thing, of course)
		#region Query comprehension operators
		/// <summary>
		/// Trivial cast operator (can serve as an example of how to produce new operators with existing ones)
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <returns></returns>
		public Maybe<U> As<U>() where U: class
		{
			// A value that is not a U becomes null, and the constructor turns that into Nothing.
			return Map(x => x as U);
		}

		/// <summary>
		/// Returns an Nothing instance
		/// <para>[Extended LINQ] <b>Empty()</b> / select / from / where / join / let / etc operator</para>
		/// </summary>
		/// <returns></returns>
		public Maybe<T> Empty()
		{
			return Maybe<T>.Nothing;
		}

		/// <summary>
		/// Alias for <see cref="Map()">Map</see>
		/// <para>[Extended LINQ] empty() / <b>select</b> / from / where / join / let / etc operator</para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public Maybe<U> Select<U>(Func<T, U> f)
		{
			return Map(f);
		}

		/// <summary>
		/// Alias for <see cref="Bind{U}(Func{T, Maybe{U}})">Bind</see>
		/// All SelectManys do is flattening a sequence of sequences
		/// <para>[Extended LINQ] empty() operator</para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public Maybe<U> SelectMany<U>(Func<T, Maybe<U>> f)
		{
			return Bind(f); // other SelectManys rely on Bind
		}

		/// <summary>
		/// All SelectManys do is flattening a sequence of sequences
		/// <para>[Extended LINQ] empty() operator</para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public Maybe<V> SelectMany<U, V>(Func<T, Maybe<U>> f, Func<T, U, V> g)
		{
			// g receives both the outer and inner values. Nothing on either side gives Nothing,
			// and then g is not called.
			return SelectMany(t => f(t).Select(u => g(t, u))); // other SelectManys rely on Bind
		}

		/// <summary>
		/// Alias for <see cref="Filter">Filter</see>
		/// <para>[Extended LINQ] empty() / select / from / <b>where</b> / join / let / etc operator</para>
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public Maybe<T> Where(Func<T, bool> p)
		{
			return Filter(p);
		}

		/// <summary>
		/// All Zip not only do yield something but also flatten a sequence of sequences
		/// <para>[Extended LINQ] empty() operator</para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <typeparam name="V"></typeparam>
		/// <param name="other"></param>
		/// <param name="f"></param>
		/// <returns></returns>
		public Maybe<V> Zip<U, V>(Maybe<U> other, Func<T, U, V> f)
		{
			// other is evaluated before the call, whatever this Maybe holds.
			return SelectMany(t => other, (t, u) => f(t, u));
		}

		/// <summary>
		/// <see cref="Zip{U, V}(Maybe{U}, Func{T, U, V})">Zip</see> without mapping function
		/// <para>[Extended LINQ] empty() operator</para>
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="other"></param>
		/// <returns></returns>
		public Maybe<Tuple<T, U>> Zip<U>(Maybe<U> other)
		{
			return Zip(other, Tuple.Create);
		}
		#endregion
		#endregion

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns a string representation of Maybe monad
		/// </summary>
		/// <returns>"null" or Maybe's value compiled to string</returns>
		public override string ToString()
		{
			// Nothing prints as "null", the same text as a Just holding the string "null".
			if (IsEmpty)
				return "null";
			else
				return data.ToString();
		}
	}

	/// <summary>
	/// Helper class for Maybe<T>
	/// </summary>
	public static class Maybe
	{
		/// <summary>
		/// Creates a Just value
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Maybe<T> Create<T>(T x)
		{
			return new Maybe<T>(x);
		}

		/// <summary>
		/// If given <see langword="true"/>, creates a new Just value, creates Nothing instead
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="b"></param>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Maybe<T> When<T>(bool b, T x)
		{
			// x is evaluated by the caller even when b is false.
			return b ? Create(x) : Maybe<T>.Nothing;
		}

		/// <summary>
		/// If given <see langword="true"/>, creates a new Just value (lazily evaluated), creates Nothing instead
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="b"></param>
		/// <param name="f"></param>
		/// <returns></returns>
		public static Maybe<T> When<T>(bool b, Func<T> f)
		{
			// f is called only when b is true.
			return b ? Create(f()) : Maybe<T>.Nothing;
		}

		/// <summary>
		/// If given <see langword="true"/>, creates a new Just value (lazily evaluated), creates Nothing instead
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="b"></param>
		/// <param name="l"></param>
		/// <returns></returns>
		public static Maybe<T> When<T>(bool b, Lazy<T> l)
		{
			return b ? Create(l.Value) : Maybe<T>.Nothing;
		}
	}

	/// <summary>
	/// Helper class which provides a fair amount of useful extensions for Maybe
	/// </summary>
	public static partial class MaybeExtensions
	{
		#region Monadic stuff
		/// <summary>
		/// Flattens a Maybe on Maybe
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="mm"></param>
		/// <returns></returns>
		public static Maybe<T> Flatten<T>(this Maybe<Maybe<T>> mm)
		{
			return mm.SelectMany(m => m);
		}

		/// <summary>
		/// Flattens a Maybe on Nullable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="mm"></param>
		/// <returns></returns>
		public static Maybe<T> Flatten<T>(this Maybe<T?> mm) where T: struct
		{
			return mm.SelectMany(m => m.ToMaybe());
		}

		/// <summary>
		/// Flattens a Nullable on Maybe
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="mm"></param>
		/// <returns></returns>
		public static Maybe<T> Flatten<T>(this Maybe<T>? mm)
		{
			var m = mm;
			// A null Nullable becomes Nothing.
			return m ?? Maybe<T>.Nothing; 
		}

		/// <summary>
		/// Flattens an IEnumerable on Maybe
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ms"></param>
		/// <returns></returns>
		public static IEnumerable<T> Flatten<T>(this IEnumerable<Maybe<T>> ms)
		{
			return from m in ms
				   from i in m
				   select i;
		}

		/// <summary>
		/// Flattens a Maybe on IEnumerable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="U"></typeparam>
		/// <param name="ms"></param>
		/// <returns></returns>
		public static IEnumerable<T> Flatten<T, U>(this Maybe<U> ms) 
			where U: IEnumerable<T>
		{
			// Returns the contained sequence itself, or an empty sequence for Nothing.
			foreach (var m in ms)
				return m;
			return Enumerable.Empty<T>();
		}
		#endregion

		#region Additional Maybe-reducing operations
		/// <summary>
		/// Finds the first non-empty Maybe in the IEnumerable and returns it, otherwise {Nothing}
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ms"></param>
		/// <returns></returns>
		public static Maybe<T> FirstJustOrNothing<T>(this IEnumerable<Maybe<T>> ms)
		{
			// FirstOrDefault on no match gives default(Maybe<T>), which is Nothing.
			return (from m in ms
					where !m.IsEmpty
					select m).FirstOrDefault();
		}

		/// <summary>
		/// Finds the first non-empty Maybe (i.e. containing something) in IEnumerable of Lazy{Maybe} 
		/// and returns it, otherwise {Nothing}
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ms"></param>
		/// <returns></returns>
		public static Maybe<T> FirstJustOrNothing<T>(this IEnumerable<Lazy<Maybe<T>>> ms)
		{
			// Select is lazy, so Values are forced one at a time and stop at the first Just. Later
			// Lazy values are never evaluated.
			return ms.Select(m => m.Value). FirstJustOrNothing();
		}

		/// <summary>
		/// Finds the first non-empty Maybe (i.e. containing something) in IEnumerable of Func{Maybe} 
		/// and returns it, otherwise {Nothing}
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="ms"></param>
		/// <returns></returns>
		public static Maybe<T> FirstJustOrNothing<T>(this IEnumerable<Func<Maybe<T>>> ms)
		{
			// Each function is wrapped in a Lazy, so functions after the first Just are never
			// called.
			return ms.Select(f => new Lazy<Maybe<T>>(f)).
				FirstJustOrNothing();
		}
		#endregion

		#region Primary constructors
		/// <summary>
		/// Makes a safe maybe from an IEnumerable (i.e. Nothing if IEnumerable has no not-null items)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xs"></param>
		/// <returns></returns>
		public static Maybe<T> FirstOrNothing<T>(this IEnumerable<T> xs)
		{
			return Maybe<T>.FromIEnumerable(xs);
		}

		/// <summary>
		/// Produces a Just value from a nullable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Maybe<T> ToMaybe<T>(this Nullable<T> x) where T: struct
		{
			if (!x.HasValue)
				return default(Maybe<T>); // The default Maybe is Nothing
			else
				return new Maybe<T>(x.Value);
		}

		/// <summary>
		/// Maps an Either monad from <see cref="EitherExtensions.Catch{T}(Func{T})">Catch</see> to Maybe{R}
		/// </summary>
		/// <typeparam name="L"></typeparam>
		/// <typeparam name="R"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		public static Maybe<R> ToMaybeR<L, R>(this Either<L, R> e)
		{
			return e.Match(
				l => Maybe<R>.Nothing,
				r => Maybe.Create(r));
		}

		/// <summary>
		/// Maps an Either monad from <see cref="EitherExtensions.Catch{T}(Func{T})">Catch</see> to Maybe{L}
		/// </summary>
		/// <typeparam name="L"></typeparam>
		/// <typeparam name="R"></typeparam>
		/// <param name="e"></param>
		/// <returns></returns>
		public static Maybe<L> ToMaybeL<L, R>(this Either<L, R> e)
		{
			return e.Match(
				l => Maybe.Create(l),
				r => Maybe<L>.Nothing);
		}
		#endregion

		#region Producing various things from Maybe
		/// <summary>
		/// Converts current Maybe value to a nullable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="m"></param>
		/// <returns></returns>
		public static T? ToNullable<T>(this Maybe<T> m) where T: struct
		{
			foreach (T v in m)
				return new T?(v);
			return null;
		}

		/// <summary>
		/// Transforms a value of type <typeparamref name="T"/> which might be <see langword="null"/>'ish 
		/// (i&nbsp;e can't be passed down a pipe) to an 'always passable' value Maybe<typeparamref name="T"/>
		/// </summary>
		/// <typeparam name="T">Any type</typeparam>
		/// <param name="x">Any value</param>
		/// <returns></returns>
		public static Maybe<T> ToSafeMaybe<T>(this T x)
		{
			// A null x gives Nothing. Any non-null x or any value type gives a Just.
			return new Maybe<T>(x);
		}
		#endregion

		#region Manipulating Maybe's content
		/// <summary>
		/// Performs some action with respect to Maybe's contents
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="m">Maybe monad</param>
		/// <param name="action">Action to perform</param>
		/// <returns>Same Maybe monad</returns>
		public static Maybe<T> Do<T>(this Maybe<T> m, Action<T> action)
		{
			m.Match(action);
			return m;
		}

		/// <summary>
		/// Performs action on Maybe's value (if exist)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="m"></param>
		/// <param name="a"></param>
		public static void ForValue<T>(this Maybe<T> m, Action<T> a)
		{
			((IEnumerable<T>)m).ForAll(v => a(v));
		}

		/// <summary>
		/// Allows to transform a Maybe value and produce another value of some type based on it. 
		/// Produces default if Maybe is empty.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="X"></typeparam>
		/// <param name="m">Maybe to transform</param>
		/// <param name="f">Transformation function</param>
		/// <returns>Transformed value</returns>
		public static X SelectToValueOrDefault<T, X>(this Maybe<T> m, Func<T, X> f)
		{
			return m.Select(f).FirstOrDefault();
		}
		#endregion

		#region Additional Maybe constructors
		/// <summary>
		/// Trivial cast operator for reference types
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Maybe<T> SafeCast<T>(this object x) where T: class
		{
			// A failed cast yields null and therefore Nothing.
			return new Maybe<T>(x as T);
		}

		/// <summary>
		/// Looks up a value in IDictionary by its key (i.e. performs safe lookup, produces a Maybe)
		/// </summary>
		/// <typeparam name="K"></typeparam>
		/// <typeparam name="V"></typeparam>
		/// <param name="dict"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public static Maybe<V> Lookup<K, V>(this IDictionary<K, V> dict, K key)
		{
			V val;
			// A key whose stored value is null also gives Nothing, the same as a missing key.
			if (dict.TryGetValue(key, out val))
				return Maybe<V>.Just(val);
			else
				return Maybe<V>.Nothing;
		}

		/// <summary>
		/// Looks up a value in IDictionary by its key. Adds value if not found and returns that value
		/// </summary>
		/// <typeparam name="K"></typeparam>
		/// <typeparam name="V"></typeparam>
		/// <param name="dict"></param>
		/// <param name="key"></param>
		/// <param name="f">Create value function</param>
		/// <returns></returns>
		public static V LookupOrAdd<K, V>(this IDictionary<K, V> dict, K key, Func<V> f)
		{
			// A key stored with a null value counts as missing, so f runs and its result
			// overwrites that entry.
			var mv = dict.Lookup(key);
			return mv.Match(() => {
				var nv = f(); 
				dict[key] = nv; 
				return nv;
			}, v => v);
		}

		/// <summary>
		/// Looks up a value in IDictionary by its key. Adds value if not found and returns that value
		/// </summary>
		/// <typeparam name="K"></typeparam>
		/// <typeparam name="V"></typeparam>
		/// <param name="dict"></param>
		/// <param name="key"></param>
		/// <param name="f">Create values function</param>
		/// <returns></returns>
		public static Maybe<V> LookupOrMaybeAdd<K, V>(this IDictionary<K, V> dict, K key, Func<Maybe<V>> f)
		{
			var mv = dict.Lookup(key);
			// The key is stored only when f returns a Just. Nothing leaves the dictionary
			// unchanged. Select runs the store at once and once only.
			return mv.Match(() => {
					var nv = f();
					return nv.Select(v => { dict[key] = v; return v; });
				}, Maybe<V>.Just);
		}
		#endregion

		#region Exception-related functions
		/// <summary>
		/// Executes an action and, on a given exception, produces a Maybe monad containing that exception;
		/// otherwise Nothing
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static Maybe<Exception> Catch(this Action a)
		{
			return a.Catch<Exception>();
		}

		/// <summary>
		/// Throws an exception if Maybe is a Just
		/// </summary>
		/// <typeparam name="E"></typeparam>
		/// <param name="m"></param>
		public static void TryThrow<E>(this Maybe<E> m) where E: Exception
		{
			// A Maybe holds at most one exception, so this throws it or does nothing.
			foreach (E e in m)
				throw e;
		}

		/// <summary>
		/// Executes the function f and maps exception monad to a Maybe
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public static Maybe<T> ExceptionToMaybe<T>(Func<T> f)
		{
			return EitherExtensions.Catch(f).ToMaybeR();
		}
		#endregion
	}
}
