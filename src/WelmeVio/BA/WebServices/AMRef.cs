using System;

namespace WelmeVio.BA.WebServices
{
	/// <summary>
	/// A reference to an immutable value that threads replace as a whole: each Modify computes the
	/// new value from the current one under the reference's lock, so readers of Value always see a
	/// whole value and no change is lost.
	/// </summary>
	public static class AMRef
	{
		public static AMRef<T> Create<T>(T value)
		{
			return new AMRef<T>(value);
		}
	}

	public class AMRef<T>
	{
		private readonly object sync = new object();
		private volatile object value;

		public AMRef(T value)
		{
			this.value = value;
		}

		public T Value
		{
			get { return (T)value; }
		}

		/// <summary>Replaces the value with f of it and returns the new value.</summary>
		public T Modify(Func<T, T> f)
		{
			lock (sync)
			{
				var next = f((T)value);
				value = next;
				return next;
			}
		}

		/// <summary>Replaces the value with the second item of f's result and returns the first.</summary>
		public R Modify<R>(Func<T, Tuple<R, T>> f)
		{
			lock (sync)
			{
				var result = f((T)value);
				value = result.Item2;
				return result.Item1;
			}
		}
	}
}
