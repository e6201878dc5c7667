using System;
using System.Threading;

namespace WelmeVio.Data.Ftp.Engine
{
	/// <summary>
	/// Completes only once. Later Complete calls, and any Complete after Dispose, are ignored.
	/// </summary>
	internal class FtpAsyncResult : IAsyncResult, IDisposable
	{
		private volatile bool m_disposed;
		private object m_userState;
		private AsyncCallback m_callback;
		private object m_state;
		private Exception m_error;
		private object m_returnValue;
		private bool m_completed;
		private bool m_completedSynchronously;
		private ManualResetEvent m_waitEvent = new ManualResetEvent(false);
		private Object m_lock = new Object();

		#region Constructors

		public FtpAsyncResult(Object userState, AsyncCallback callback, Object state)
		{
			m_userState = userState;
			m_callback = callback;
			m_state = state;
		}

		public FtpAsyncResult(AsyncCallback callback, Object state)
			: this(null, callback, state)
		{
		}

		#endregion

		#region IAsyncResult Members

		public Object AsyncState
		{
			get
			{
				return m_state;
			}
		}

		WaitHandle IAsyncResult.AsyncWaitHandle
		{
			get
			{
				CheckIfDisposed();
				return m_waitEvent ;
			}
		}

		/// <summary>
		/// Throws ObjectDisposedException after Dispose, because the event has been closed and
		/// released.
		/// </summary>
		public WaitHandle AsyncWaitHandle
		{
			get
			{
				CheckIfDisposed();
				return m_waitEvent ;
			}
		}

		/// <summary>True if the asynchronous operation completed synchronously; false otherwise.</summary>
		public bool CompletedSynchronously
		{
			get
			{
				return m_completedSynchronously;
			}
		}

		/// <summary>True if the asynchronous operation has completed; false otherwise.</summary>
		public bool IsCompleted
		{
			get
			{
				return m_completed;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The finalizer path leaves the event alone. The callback is dropped either way, so a late
		/// Complete returns without calling it.
		/// </summary>
		private void Dispose(bool disposing)
		{
			lock (m_lock)
			{
				if (!m_disposed)
				{
					if (disposing)
					{
						m_waitEvent.Close();
					}

					m_callback = null;
					m_waitEvent = null;
					m_disposed = true;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~FtpAsyncResult()
		{
			Dispose(false);
		}

		private void CheckIfDisposed()
		{
			lock (m_lock)
			{
				if (m_disposed)
					throw new ObjectDisposedException("FtpAsyncResult");
			}
		}

		#endregion

		#region FtpAsyncResult Members

		public object UserState
		{
			get { return m_userState; }
		}

		public Exception Error
		{
			get { return m_error; }
		}

		public object ReturnValue
		{
			get { return m_returnValue; }
		}

		/// <summary>Complete the asynchronous operation.</summary>
		/// <param name="error">Specifies a Exception instance to return to the caller through the End() routine.</param>
		/// <param name="returnValue">Specifies a value to return to the caller through the End() routine.</param>
		/// <summary>
		/// Completes the operation with that error and no return value.
		/// </summary>
		public void Complete(Exception error)
		{
			Complete(error, null);
		}

		public void Complete(Exception error, object returnValue)
		{
			Complete(error, returnValue, false);
		}

		public void Complete(Exception error, object returnValue, bool completedSynchronously)
		{
			AsyncCallback callback = null;

			lock (m_lock)
			{
				// The first completion wins. When a timeout races a reply, whichever calls
				// Complete first decides Error and ReturnValue.
				if (m_completed)
					return;

				if (m_disposed)
					return;
			
				m_error = error;
				m_returnValue = returnValue;
				m_completed = true;
				m_completedSynchronously = completedSynchronously;
				// The event is set before the callback runs, so the callback can call End without
				// blocking.
				m_waitEvent.Set();

				callback = m_callback;
			}

			// The callback runs outside the lock, so other threads that need m_lock are not held
			// up while it runs.
			if (callback != null)
				callback(this);
		}

		#endregion

	}
}
