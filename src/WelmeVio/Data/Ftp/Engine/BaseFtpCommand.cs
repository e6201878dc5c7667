using System;
using System.Threading;

namespace WelmeVio.Data.Ftp.Engine
{
	// ABSTRACT CLASS
	internal abstract class BaseFtpCommand : IDisposable
	{
		#region Member Variables

		/// <summary>
		/// UpdateIdle raises IdleUpdated at most once per this interval. Calls that arrive sooner
		/// are ignored.
		/// </summary>
		private  static readonly TimeSpan IdleResolution = new TimeSpan(0,0,1);
		/// <summary>
		/// Int32.MaxValue milliseconds, about 24.8 days. This is the largest span that
		/// GlobalWaitOne can cast to int without overflow.
		/// </summary>
		private  static TimeSpan mg_maxTimeout = new TimeSpan(0, 0, 0, 0, Int32.MaxValue);
		private  bool m_disposed;
		private  FtpCommandChannel m_commandChannel;
		private  FtpCommandAsyncResult m_asyncResult;
		private  bool m_aborted;
		private  object m_lock = new Object();
		private  DateTime m_lastIdle = DateTime.Now;

		#endregion

		#region Constructors

		protected BaseFtpCommand()
		{
		}

		#endregion

		#region Properties

		public static TimeSpan MaxTimeout { get { return mg_maxTimeout; } }

		public FtpCommandChannel CommandChannel { get { return m_commandChannel; } }

		#endregion

		#region Methods

		public abstract IAsyncResult BeginExecute(FtpCommandChannel commandChannel, AsyncCallback callback, Object state);

		public virtual FtpReply Execute(FtpCommandChannel commandChannel)
		{
			IAsyncResult asyncResult = BeginExecute(commandChannel, null, null);
			return EndExecute(asyncResult);
		}

		public abstract FtpReply EndExecute(IAsyncResult asyncResult);

		public virtual void Abort()
		{
			m_aborted = true;
		}

		public abstract BaseFtpCommand GetCopy();

		#endregion

		#region Events

		///<summary>Occurs when the command Idle time has been updated or refreshed.</summary>
		///<remarks>Use this event to detect when a command is executing (has been sent to the server).</remarks>
		public event EventHandler IdleUpdated;

		#endregion

		#region Helper Methods

		protected bool Aborted { get { return m_aborted; } }

		/// <summary>
		/// Throws if read before Attach. After Dispose it returns null, so late reply callbacks can
		/// check for null instead of catching.
		/// </summary>
		protected FtpCommandAsyncResult AsyncResult
		{
			get 
			{ 
				if (m_asyncResult == null)
				{
					if (m_disposed) return null;
					else throw new FtpInternalException("Accessing AsyncResult without prior call to Attach.");
				}
				
				return m_asyncResult;
			}
		}

		protected virtual TimeSpan Timeout
		{
			get
			{
				FtpCommandChannel commandChannel = CommandChannel;
				// The 30-second fallback applies only while the command is not attached to a
				// channel.
				return commandChannel == null? new TimeSpan(0, 0, 30) : commandChannel.Engine.DefaultTimeout; 
			}
		}

		///<summary>Keeps track of the channel on which the command is being executed.</summary>
		///<remarks>
		///Make sure you always keep a balance between the Attach and Detach calls.
		///<para>Calling attach registers the command in the channel's command queue.</para>
		///<para>Mark your syncrhonously executing commands with Attach/Detach to ensure
		///the commands are called in the correct order.</para>
		///<para>The active (non-queued) async command calls Attach on begin and Detach on
		///completion (or abortion).</para></remarks>
		protected virtual void Attach(FtpCommandChannel commandChannel, AsyncCallback callback, Object state)
		{
			lock (m_lock)
			{
				CheckIfDisposed();
				
				// Detach does not clear m_commandChannel, so an instance can be attached only
				// once. To run a command again, use GetCopy.
				if (m_commandChannel != null)
					throw new FtpInvalidStateException("FTP command is already is progress.");

				m_commandChannel = commandChannel;
				m_asyncResult = new FtpCommandAsyncResult(this, callback, state);
				// The channel is set before registering, so the channel can already read
				// CommandChannel and AsyncResult when it queues the command.
				m_commandChannel.AttachFtpCommand(this);
			}
		}

		///<summary>Keeps track of the channel on which the command is being executed.</summary>
		///<remarks>
		///Make sure you always keep a balance between the Attach and Detach calls.
		///<para>Calling attach registers the command in the channel's command queue.</para>
		///<para>Mark your syncrhonously executing commands with Attach/Detach to ensure
		///the commands are called in the correct order.</para>
		///<para>The active (non-queued) async command calls Attach on begin and Detach on
		///completion (or abortion).</para></remarks>
		protected virtual void Detach()
		{
			lock (m_lock)
			{
				FtpCommandChannel commandChannel = m_commandChannel;
				
				if (commandChannel != null)
					commandChannel.DetachFtpCommand(this);
			}
		}

		protected void UpdateIdle()
		{
			DateTime now = DateTime.Now;

			// The check runs outside the lock, so frequent calls inside one second cost no
			// locking. Handlers run while m_lock is held.
			if (now.Subtract(m_lastIdle) >= IdleResolution)
			{
				lock (m_lock)
				{
					m_lastIdle = now;

					EventHandler idleHandler = IdleUpdated;
					if (idleHandler != null)
						idleHandler.Invoke(this, EventArgs.Empty);
				}
			}
		}

		internal static bool GlobalWaitOne(WaitHandle waitHandle, TimeSpan timeout)
		{
			// The cast drops fractional milliseconds. A span above MaxTimeout overflows int.
			return GlobalWaitOne(waitHandle, (int)timeout.TotalMilliseconds);
		}

		internal static bool GlobalWaitOne(WaitHandle waitHandle, int timeout)
		{
			return waitHandle.WaitOne(timeout, false);
		}

		protected virtual bool WaitOne(WaitHandle waitHandle, TimeSpan timeout)
		{
			return GlobalWaitOne(waitHandle, timeout);
		}

		/// <summary>
		/// Waits in one-second slices and fails only once no idle update has come for longer than
		/// timeout. With a 30 s timeout and progress every 5 s, it waits until the handle is set.
		/// </summary>
		protected bool WaitOneIdle(WaitHandle waitHandle, TimeSpan timeout)
		{
			bool result = true;
			TimeSpan waitTimeout = new TimeSpan(0, 0, 0, 0, 1000);

			do
			{
				if (GlobalWaitOne(waitHandle, waitTimeout))
					return true;

				lock (m_lock)
				{
					result = DateTime.Now.Subtract(m_lastIdle) < timeout;
				}
			}
			while (result);

			return false;
		}

		/// <summary>
		/// Safe to call more than once. On the finalizer path the async result is not touched,
		/// because it may already have been finalized.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock (m_lock)
			{
				if (!m_disposed)
				{
					if (disposing && m_asyncResult != null)
						m_asyncResult.Dispose();

					m_commandChannel = null;
					m_asyncResult = null;
					m_disposed = true;
				}
			}
		}

		/// <summary>
		/// Releases all resources held by this BaseFtpCommand.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///<summary>Used by the Garbage Collector to finalize the current object when required.</summary>
		~BaseFtpCommand()
		{
			Dispose(false);
		}

		protected void CheckIfDisposed()
		{
			lock (m_lock)
			{
				if (m_disposed)
					throw new ObjectDisposedException("BaseFtpCommand");
			}
		}

		#endregion
	}
}
