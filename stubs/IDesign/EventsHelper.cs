// Stand-in for the IDesign helper library (IDesign.Helpers): firing the handlers of an event one
// by one, collecting what each handler throws instead of stopping at the first failure.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace IDesign.Helpers
{
	/// <summary>What one handler of a fired event threw.</summary>
	[Serializable]
	public class InvokedDelegateException : Exception
	{
		public readonly Delegate Delegate;
		public readonly Exception Exception;

		public InvokedDelegateException(Delegate invoked, Exception exception)
			: base(exception.Message, exception)
		{
			Delegate = invoked;
			Exception = exception;
		}
	}

	public static class EventsHelper
	{
		/// <summary>Calls every handler on this thread; the failures come back.</summary>
		public static InvokedDelegateException[] UnsafeFire(this Delegate del, params object[] args)
		{
			List<InvokedDelegateException> errors = new List<InvokedDelegateException>();
			if (del == null)
				return errors.ToArray();
			foreach (Delegate sink in del.GetInvocationList())
			{
				try
				{
					sink.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					errors.Add(new InvokedDelegateException(sink, e.InnerException ?? e));
				}
				catch (Exception e)
				{
					errors.Add(new InvokedDelegateException(sink, e));
				}
			}
			return errors.ToArray();
		}

		/// <summary>
		/// Like UnsafeFire, but a handler whose target is a control or other ISynchronizeInvoke that
		/// needs its own thread is called on that thread.
		/// </summary>
		public static InvokedDelegateException[] Fire(Delegate del, params object[] args)
		{
			List<InvokedDelegateException> errors = new List<InvokedDelegateException>();
			if (del == null)
				return errors.ToArray();
			foreach (Delegate sink in del.GetInvocationList())
			{
				try
				{
					ISynchronizeInvoke synchronizer = sink.Target as ISynchronizeInvoke;
					if (synchronizer != null && synchronizer.InvokeRequired)
						synchronizer.Invoke(sink, args);
					else
						sink.DynamicInvoke(args);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					errors.Add(new InvokedDelegateException(sink, e.InnerException ?? e));
				}
				catch (Exception e)
				{
					errors.Add(new InvokedDelegateException(sink, e));
				}
			}
			return errors.ToArray();
		}

		/// <summary>Fires on a pool thread and returns at once.</summary>
		public static void FireAsync(Delegate del, params object[] args)
		{
			if (del == null)
				return;
			ThreadPool.QueueUserWorkItem(delegate { Fire(del, args); });
		}

		/// <summary>Each handler runs on its own thread; returns when all of them are done.</summary>
		public static InvokedDelegateException[] UnsafeFireInParallel(this Delegate del, params object[] args)
		{
			return UnsafeFireInParallel(null, del, args);
		}

		/// <summary>
		/// As above; before each handler is started the cancel handler is asked, and once it
		/// cancels no further handler is started.
		/// </summary>
		public static InvokedDelegateException[] UnsafeFireInParallel(CancelEventHandler cancel, Delegate del, object[] args)
		{
			List<InvokedDelegateException> errors = new List<InvokedDelegateException>();
			if (del == null)
				return errors.ToArray();
			List<Thread> threads = new List<Thread>();
			foreach (Delegate sink in del.GetInvocationList())
			{
				if (cancel != null)
				{
					CancelEventArgs cancelArgs = new CancelEventArgs();
					cancel(null, cancelArgs);
					if (cancelArgs.Cancel)
						break;
				}
				Delegate current = sink;
				Thread thread = new Thread(delegate()
				{
					InvokedDelegateException[] failed = UnsafeFire(current, args);
					lock (errors)
						errors.AddRange(failed);
				});
				thread.IsBackground = true;
				thread.Start();
				threads.Add(thread);
			}
			foreach (Thread thread in threads)
				thread.Join();
			return errors.ToArray();
		}
	}
}
