using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Abstract base class for mutable variables
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class AMVar<T>: IEnumerable<T>, IDisposable
	{
		/// <summary>
		/// Each mutable variable can enumerate itself with blocking take operations
		/// </summary>
		/// <returns>Enumerator</returns>
		public virtual IEnumerator<T> GetEnumerator()
		{
			// This enumeration never ends on its own, and each step blocks. Consumers must stop it
			// themselves, for example with Take(n).
			while (true)
				yield return Take();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		/// <summary>
		/// Inserts the datum into a mutable variable. If the variable is full, Put waits until it becomes empty.
		/// </summary>
		/// <param name="data"></param>
		public abstract void Put(T data);

		/// <summary>
		/// Removes the datum from a mutable variable. If the variable is empty, Take waits until it becomes full.
		/// </summary>
		/// <returns></returns>
		public abstract T Take();

		/// <summary>
		/// Takes a range of data and puts it into a variable
		/// </summary>
		/// <param name="items"></param>
		public virtual void PutRange(IEnumerable<T> items)
		{
			// Each Put may block, so a bounded target accepts the range only as fast as it is
			// drained.
			foreach (var v in items)
				Put(v);
		}

		#region Disposal
		/// <summary>
		/// Public disposal entry point; performs no cleanup by itself
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Causes a concrete variable to dispose
		/// If disposing == false, variable is disposed from finalizer thread. 
		/// In such case the method should try not to perform any actions on other objects.
		/// </summary>
		/// <param name="disposing">Whether object is being disposed from finalizer thread or not</param>
		protected virtual void Dispose(bool disposing) {}
		#endregion
	}

	/// <summary>
	/// A primitive mutable variable which can be either empty or full. 
	/// It is empty initially.
	/// </summary>
	/// <remarks>
	/// <para>Please refer to following links for more details on MVar:</para>
	/// <para>Concurrent Haskell: http://www.haskell.org/ghc/docs/latest/html/libraries/base/Control-Concurrent-MVar.html</para>
	/// <para>Concurrent ML: http://cml.cs.uchicago.edu</para>
	/// <para>MVar.NET: http://mvars.codeplex.com</para>
	/// </remarks>
	/// <typeparam name="T">Type of the value to be synchronized</typeparam>
	public class MVar<T>: AMVar<T>
	{
		/// <summary>
		/// full and empty are auto-reset events. When no operation is in progress, exactly one of
		/// them is set, matching whether data holds a value.
		/// </summary>
		T data;
		readonly EventWaitHandle full, empty;

		/// <summary>
		/// Creates an empty variable
		/// </summary>
		public MVar()
		{
			data = default(T);
			full = new AutoResetEvent(false);
			empty = new AutoResetEvent(true);
		}

		/// <summary>
		/// Creates a new, initially full variable with an initial value
		/// </summary>
		/// <param name="data"></param>
		public MVar(T data)
		{
			this.data = data;
			full = new AutoResetEvent(true);
			empty = new AutoResetEvent(false);
		}

		#region Primitive operations
		/// <summary>
		/// Takes the current value stored in a variable and makes the new variable empty. 
		/// If the variable is initially empty, Take blocks until it is full
		/// </summary>
		public override T Take()
		{
			// The auto-reset event lets only one waiter through and consumes the full signal, so
			// concurrent takers cannot both read the same value.
			full.WaitOne();
			return finishTake();
		}

		private T finishTake()
		{
			T x = data; // Take Value
			// Clearing the field lets the taken value be collected.
			data = default(T); // Release the reference held by the variable
			empty.Set(); // Signal that the variable is empty
			return x; // return value
		}
		#endregion

		#region Secondary operations (introduced for safety reasons)
		/// <summary>
		/// Allows to take data from any of an array of MVars with <see cref="Take()">Take</see>
		/// </summary>
		/// <param name="vs"></param>
		/// <returns></returns>
		public static T TakeAny(MVar<T>[] vs)
		{
			// WaitAny resets only the handle it returns, so only that variable is taken. WaitAny
			// accepts at most 64 handles.
			int ix = WaitHandle.WaitAny(vs.Select(v => v.full).ToArray());
			return vs[ix].finishTake();
		}

		/// <summary>
		/// Allows to take data from array of MVars with <see cref="Take()">Take</see>
		/// </summary>
		/// <param name="vs"></param>
		/// <returns></returns>
		public static T[] TakeAll(MVar<T>[] vs)
		{
			// Waits until every variable is full. WaitAll also accepts at most 64 handles.
			WaitHandle.WaitAll(vs.Select(v => v.full).ToArray());
			T[] values = new T[vs.Length];
			for (int i = 0; i < vs.Length; i++)
				values[i] = vs[i].finishTake();
			return values;
		}

		/// <summary>
		/// Creates a lazy IEnumerable that retrieves <c>T</c> responsibly from array of MVars one by one,
		/// Any fast/slow publish of <c>T</c>s (or depletion of an MVar) will not cause IEnumerator to wait for completion
		/// </summary>
		/// <param name="vs"></param>
		/// <returns></returns>
		public static IEnumerable<T> TakeEach(MVar<T>[] vs)
		{
			List<MVar<T>> remaining = ((IEnumerable<MVar<T>>)vs).ToList();
			while (!remaining.IsEmpty())
			{
				// ix indexes the shrinking list, not vs. Removing the entry after the take means
				// each variable is taken exactly once, in arrival order.
				int ix = WaitHandle.WaitAny(remaining.Select(v => v.full).ToArray());
				T x = remaining[ix].finishTake();
				remaining.RemoveAt(ix);
				yield return x;
			}
		} 
		#endregion

		/// <summary>
		/// Puts a value <c>T</c> into an MVar. If Mvar is full, writer waits until it becomes empty.
		/// </summary>
		/// <param name="data">Datum</param>
		/// <remarks>
		/// Only one writer unblocks if there are several blocked on the same MVar. 
		/// If there are several threads attempting to Take a value, one of them is chosen to get it. 
		/// The others will remain blocked until the variable is empty again.
		/// </remarks>
		public override void Put(T data)
		{
			// Consumes the empty signal, so only one writer stores a value.
			empty.WaitOne();
			this.data = data;
			full.Set();
		}

		/// <summary>
		/// Reads (but not remove) the value of an MVar without leaving it empty (if it is not empty)
		/// </summary>
		/// <returns></returns>
		public T Read()
		{
			// full is set again straight away, so the value stays and other readers or takers can
			// proceed.
			full.WaitOne();
			T val = data;
			full.Set();
			return val;
		}

		/// <summary>
		/// Atomically returns the current value and puts a new one into a variable
		/// </summary>
		/// <param name="newData">New datum</param>
		/// <returns>Old datum</returns>
		public T Swap(T newData)
		{
			// The variable stays full throughout. Blocks while it is empty.
			full.WaitOne();
			T val = data;
			data = newData;
			full.Set();
			return val;
		}

		/// <summary>
		/// "Non-blocking" take 
		/// </summary>
		/// <returns></returns>
		public Maybe<T> TryTake()
		{
			return TryTake(TimeSpan.Zero);
		}

		/// <summary>
		/// Non-blocking take with timeout
		/// </summary>
		/// <param name="timeout">Timeout after which no value will be attempted to read</param>
		/// <returns></returns>
		public Maybe<T> TryTake(TimeSpan timeout)
		{
			// With TimeSpan.Zero this only polls.
			if (!full.WaitOne(timeout))
				return Maybe<T>.Nothing;
			return Maybe<T>.Just(finishTake());
		}

		/// <summary>
		/// Clear the variable (make it empty)
		/// </summary>
		public bool Clear()
		{
			// Returns true only if a value was actually removed.
			return TryTake().HasValue;
		}

		/// <summary>
		/// "Non-blocking" put
		/// </summary>
		/// <returns>True if <c>data</c> was written into variable</returns>
		public bool TryPut(T data)
		{
			return TryPut(data, TimeSpan.Zero);
		}

		/// <summary>
		/// Non-blocking put with timeout
		/// </summary>
		/// <param name="timeout">Timeout after which no value will be attempted to put into variable</param>
		/// <returns>True if <c>data</c> was written into variable</returns>
		public bool TryPut(T data, TimeSpan timeout)
		{
			// A false result leaves the current value untouched.
			if (!empty.WaitOne(timeout))
				return false;
			this.data = data;
			full.Set();
			return true;
		}

		/// <summary>
		/// Atomic operation for transforming underlying data (preserves emptyness if some data was in a variable).
		/// Think "atomic transaction" or "atomic increment", if you will.
		/// Returns an arbitrary auxiliary value.
		/// </summary>
		/// <typeparam name="U">Arbitrary type</typeparam>
		/// <param name="f">Transformation function (<c>a</c>): input &lt;- (old data)</param>
		/// <returns>
		/// <c>data &lt;- (new data)</c>, <c>a' &lt;- return (new data, result of function)</c>
		/// </returns>
		public U Modify<U>(Func<T, Tuple<T, U>> f)
		{
			// While f runs, other threads see the variable as empty. f must not use this same
			// variable, or it waits on itself forever.
			full.WaitOne();
			T old = data;
			try
			{
				var x = f(old);
				data = x.Item1;
				return x.Item2;
			}
			catch
			{
				// On an exception the old value is restored, and finally re-sets full, so the
				// variable is never left empty.
				data = old;
				throw;
			}
			finally
			{
				full.Set();
			}
		}

		/// <summary>
		/// Allows to perform an operation on underlying data without returning anything
		/// <para>See <see cref="Modify{U}(Func{T, Tuple{T, U}})">Modify</see></para>
		/// </summary>
		/// <param name="f"></param>
		public void Modify_(Func<T, T> f)
		{
			full.WaitOne();
			T old = data;
			try
			{
				data = f(old);
			}
			catch
			{
				data = old;
				throw;
			}
			finally
			{
				full.Set();
			}
		}

		/// <summary>
		/// Like 'Modify', but the MVar is <i>always</i> left non-empty with no modification of the 
		/// data and produces some value based on it
		/// </summary>
		/// <typeparam name="U"></typeparam>
		/// <param name="f"></param>
		/// <returns></returns>
		public U With<U>(Func<T, U> f)
		{
			full.WaitOne();
			try
			{
				// While f runs, the variable stays unavailable to others.
				return f(data);
			}
			finally
			{
				full.Set();
			}
		}

		/// <summary>
		/// Like With but doesn't return anything. 
		/// <para> See <see cref="With{U}(Func{T, U})">With</see></para>
		/// </summary>
		/// <param name="f"></param>
		public void With_(Action<T> f)
		{
			full.WaitOne();
			try
			{
				f(data);
			}
			finally
			{
				full.Set();
			}
		}

		/// <summary>
		/// Disposes MVar by closing events
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
				return;
			// Both events are set before they are closed.
			full.Set();
			empty.Set();
			full.Dispose();
			empty.Dispose();
		}
	}
}
