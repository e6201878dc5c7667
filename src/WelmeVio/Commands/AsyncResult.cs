using System;
using System.Threading;

namespace WelmeVio.Commands
{
	/// <summary>
	/// An asynchronous operation that ends with a result or an exception. The first Complete call
	/// wins: it stores the outcome, releases the waiters and calls the callback; later calls
	/// return false.
	/// </summary>
	[Serializable]
	public class AsyncResult<TResult> : IAsyncResult<TResult>
	{
		protected Guid id = Guid.NewGuid();

		[NonSerialized]
		private readonly AsyncCallback asyncCallback;
		private readonly object asyncState;
		private readonly object completionLock = new object();

		[NonSerialized]
		private ManualResetEvent waitHandle;

		private bool isCompleted;
		private bool completedSynchronously;
		private TResult result;
		private Exception exception;

		public AsyncResult(AsyncCallback asyncCallback, object asyncState)
		{
			this.asyncCallback = asyncCallback;
			this.asyncState = asyncState;
		}

		public Guid Id
		{
			get { return id; }
		}

		public TResult Result
		{
			get { return result; }
		}

		public object AsyncState
		{
			get { return asyncState; }
		}

		public bool CompletedSynchronously
		{
			get { return completedSynchronously; }
		}

		public bool IsCompleted
		{
			get { lock (completionLock) return isCompleted; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock (completionLock)
				{
					if (waitHandle == null)
						waitHandle = new ManualResetEvent(isCompleted);
					return waitHandle;
				}
			}
		}

		public virtual bool Complete(TResult result, bool completedSynchronously)
		{
			return SetCompleted(result, null, completedSynchronously);
		}

		public virtual bool Complete(Exception exception, bool completedSynchronously)
		{
			return SetCompleted(default(TResult), exception, completedSynchronously);
		}

		private bool SetCompleted(TResult result, Exception exception, bool completedSynchronously)
		{
			lock (completionLock)
			{
				if (isCompleted)
					return false;
				this.result = result;
				this.exception = exception;
				this.completedSynchronously = completedSynchronously;
				isCompleted = true;
				if (waitHandle != null)
					waitHandle.Set();
			}

			if (asyncCallback != null)
				asyncCallback(this);
			return true;
		}

		/// <summary>
		/// Waits until the operation is complete; returns its result or throws its exception.
		/// </summary>
		public TResult EndInvoke()
		{
			if (!IsCompleted)
				AsyncWaitHandle.WaitOne();

			if (exception != null)
				throw exception;
			return result;
		}
	}
}
