using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Expresses functions for concatenation of arbitrary IMonoids
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public static class Monoid<T> where T: IMonoid<T>, new()
	{
		/// <summary>
		/// Concatenates an IEnumerable of arbitrary IMonoids using IMonoid's Add operation.
		/// <para>Starts with Monoids new T()</para>
		/// </summary>
		/// <param name="xs"></param>
		/// <returns></returns>
		public static T Concat(IEnumerable<T> xs)
		{
			// An empty sequence returns the identity new T().
			T r = new T();
			foreach (T x in xs)
				r = r.Add(x);
			return r;
		}
	}

	/// <summary>
	/// Expresses the monoid among lists
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ListMonoid<T>: IEnumerable<T>, IMonoid<ListMonoid<T>>, IWrapper<IEnumerable<T>>
	{
		IEnumerable<T> xs;

		#region Constructors
		/// <summary>
		/// Creates an empty ListMonoid
		/// </summary>
		public ListMonoid()
			: this(Enumerable.Empty<T>()) { }

		/// <summary>
		/// Creates a ListMonoid from IEnumerable
		/// </summary>
		/// <param name="xs"></param>
		public ListMonoid(IEnumerable<T> xs)
		{
			this.xs = xs;
		}
		#endregion

		#region Monoid instance
		/// <summary>
		/// Concatenates two lists
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public ListMonoid<T> Add(ListMonoid<T> other)
		{
			// Concatenation is deferred. Neither list is enumerated until the result is.
			return new ListMonoid<T>(this.Concat(other));
		}
		#endregion

		#region IEnumerable IMPL
		public IEnumerator<T> GetEnumerator()
		{
			return xs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Wraps itself into an IEnumerable
		/// </summary>
		public IEnumerable<T> Value
		{
			get { return xs; }
		}
	}

	/// <summary>
	/// Expresses the monoid among zip lists
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ZipListMonoid<T>: IEnumerable<T>, IMonoid<ZipListMonoid<T>>, IWrapper<IEnumerable<T>>
		where T: IMonoid<T>, new()
	{
		IEnumerable<T> xs;

		#region Constructors
		/// <summary>
		/// Creates a ZipListMonoid with default items of the underlying monoid
		/// </summary>
		public ZipListMonoid()
			: this(EnumerableEx.Repeat(new T())) { }

		/// <summary>
		/// Creates a ListMonoid from IEnumerable
		/// </summary>
		/// <param name="xs"></param>
		public ZipListMonoid(IEnumerable<T> xs)
		{
			this.xs = xs;
		}
		#endregion

		#region Monoid instance
		public ZipListMonoid<T> Add(ZipListMonoid<T> other)
		{
			// The result is as long as the shorter input. The default unbounded repeat of new T()
			// therefore acts as the identity.
			return new ZipListMonoid<T>(zip(this.Value, other.Value));
		}
		#endregion

		#region IEnumerable IMPL
		public IEnumerator<T> GetEnumerator()
		{
			return xs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Wraps itself into an IEnumerable
		/// </summary>
		public IEnumerable<T> Value
		{
			get { return xs; }
		}

		private static IEnumerable<T> zip(IEnumerable<T> xs, IEnumerable<T> ys)
		{
			IEnumerator<T> xi = xs.GetEnumerator();
			IEnumerator<T> yi = ys.GetEnumerator();

			// When xs ends, ys is not advanced any further.
			while (xi.MoveNext() && yi.MoveNext())
				yield return xi.Current.Add(yi.Current);
		}
	}

	/// <summary>
	/// Expresses the monoid among strings
	/// </summary>
	public class StringMonoid: IMonoid<StringMonoid>, IWrapper<string>, IEnumerable<char>
	{
		string s;

		#region Constructors
		/// <summary>
		/// Wraps an empty string into a StringMonoid
		/// </summary>
		public StringMonoid()
			: this(string.Empty) { }

		/// <summary>
		/// Wraps a string into a StringMonoid
		/// </summary>
		public StringMonoid(string s)
		{
			this.s = s;
		}
		#endregion

		#region Monoid instance
		public StringMonoid Add(StringMonoid other)
		{
			// string concatenation treats a null Value as empty.
			return new StringMonoid(this.Value + other.Value);
		}
		#endregion

		#region Enumerable IMPL
		public IEnumerator<char> GetEnumerator()
		{
			return Value.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		public string Value
		{
			get { return s; }
		}
	}

	/// <summary>
	/// Expresses the monoid among boolean values using && operator
	/// </summary>
	public class AllMonoid: IMonoid<AllMonoid>, IWrapper<bool>
	{
		bool value;

		#region Constructors
		/// <summary>
		/// true is the identity for &amp;&amp;.
		/// </summary>
		public AllMonoid()
			: this(true) { }

		public AllMonoid(bool value)
		{
			this.value = value;
		}
		#endregion

		#region Monoid instance
		public AllMonoid Add(AllMonoid other)
		{
			return new AllMonoid(this.value && other.value);

		}
		#endregion

		public bool Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// Expresses the monoid among boolean values using || operator
	/// </summary>
	public class SomeMonoid: IMonoid<SomeMonoid>, IWrapper<bool>
	{
		bool value;

		#region Constructors
		/// <summary>
		/// false is the identity for ||.
		/// </summary>
		public SomeMonoid()
			: this(false) { }

		public SomeMonoid(bool value)
		{
			this.value = value;
		}
		#endregion

		#region Monoid instance
		public SomeMonoid Add(SomeMonoid other)
		{
			return new SomeMonoid(this.value || other.value);
		}
		#endregion

		public bool Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// Expresses the monoid among Maybe. Abort on Nothing.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class AllMaybeMonoid<T>: IMonoid<AllMaybeMonoid<T>>, IWrapper<Maybe<T>> 
		where T: class, IMonoid<T>, new()
	{
		Maybe<T> value;

		#region Constructors
		public AllMaybeMonoid()
			: this(Maybe<T>.Just(new T())) { }

		public AllMaybeMonoid(Maybe<T> value)
		{
			this.value = value;
		}
		#endregion

		#region Monoid instance
		public AllMaybeMonoid<T> Add(AllMaybeMonoid<T> other)
		{
			// Nothing on either side gives Nothing. Otherwise the result is Just of the two values
			// combined. Example: Just "a" + Just "b" = Just "ab" for StringMonoid.
			return new AllMaybeMonoid<T>(
				value.Bind(x => other.value.Bind(y => Maybe<T>.Just(x.Add(y))))
			);
		}
		#endregion

		public Maybe<T> Value
		{
			get { return value; }
		}
	}
}
