/*
 * Wraps a dedicated background thread that repeatedly drains a synchronized request queue, passing
 * each request to the derived class's ProcessRequest. The constructor builds the thread, events
 * and queue, and Start launches Run and blocks until OnStart has finished. Request enqueues an
 * item and wakes the loop, which otherwise polls every MainLoopWait milliseconds. Shutdown goes
 * through Kill, which sets EndLoop, wakes the loop, joins the thread and then closes the mutex and
 * the completion handle. IsStarted, EndLoop and the events are shared between the calling thread
 * and the worker thread.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;

using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Threading
{
    /// <summary>
    /// The WorkerThread class implements a thread-style object that runs a
    /// loop on a separate thread. Each loop calls the OnProcessLoop method,
    /// which by default processes the queued requests with ProcessRequest.
    /// 
    /// HOW TO IMPLEMENT A WORKER THREAD
    /// --------------------------------
    /// 
    /// You must override the following members:
    ///     ProcessRequest              (Required!)
    ///     FinishAllRequestsBeforeEnd  (Required!)
    ///     OnStart                     (Optional)
    ///     OnProcessLoop               (Optional)
    ///     OnEnd                       (Optional)
    /// 
    /// You generally should not have a constructor that assigns decision variables and user preferences. 
    /// Those should be grouped in ProcessRequest because they can change during the course of removing requests
    /// out of the queue.
    /// 
    /// 
    /// HOW TO MAKE A REQUEST
    /// ---------------------
    /// 
    /// All requests for the worker thread should be made in a public function, i.e.:
    /// 
    /// public void PullPlugs()
    /// {
    ///     Request("PullPlugs");
    /// }
    /// 
    /// 
    /// You shouldn't have the thread terminate the program or do anything drastic if you
    /// have unhandled exceptions.
    /// 
    /// </summary>
    [Serializable]
	[ClassSetting (ClassSectionType.NoSection)]
	public abstract class SettingsWorkerThread : SettingsBase, ILoggable
	{
		/// <summary>
		/// Guards lastLoopTime, so the heartbeat written by the worker thread can be read from
		/// other threads.
		/// </summary>
		[NonSetting] private object lockLastLoopTime;
		[NonSetting] private DateTime lastLoopTime;

		/// <summary>
		/// 1 while the loop is running. It is an int so it can be read and flipped with
		/// Interlocked.
		/// </summary>
		[NonSetting] private int _isStarted;

		/// <summary>
		/// Set once OnStart succeeds or Run ends, which releases the wait in Start.
		/// </summary>
		[NonSerialized] private ManualResetEvent m_ThreadStarted;
		/// <summary>
		/// Set only when Run has finished, after OnEnd. It is exposed as Handle, and IsAlive uses
		/// it to tell a finished thread from one that has not yet exited.
		/// </summary>
		[NonSerialized] private ManualResetEvent m_ThreadHandle;

		/// <summary>
		/// Auto-reset, so each signal from Request or TriggerDeath ends a single wait in Run early.
		/// </summary>
		[NonSerialized] AutoResetEvent itemAdded;

		[NonSerialized] Thread m_ThreadObj;
		[NonSetting] bool m_EndLoop;
		[NonSerialized] Mutex m_EndLoopMutex;

		/// <summary>
		/// A Queue.Synchronized wrapper; steps that span several calls still lock its SyncRoot.
		/// </summary>
		[NonSetting] Queue queue;

		protected abstract bool FinishAllRequestsBeforeEnd { get; }
		protected abstract void ProcessRequest(object request);

		protected virtual int MainLoopWait  { get {return 1000;}      }
		/// <summary>
		/// Minus one millisecond is the infinite timeout, so by default Start waits until OnStart
		/// has finished.
		/// </summary>
		protected virtual TimeSpan StartTimeout { get {return TimeSpan.FromMilliseconds(-1);}      }

		
		/// <summary>
		/// Refreshed at the top of every loop pass and before each request, so it shows when the
		/// worker last made progress.
		/// </summary>
		protected DateTime LastLoopTime
		{
			get
			{
				lock (lockLastLoopTime)
				{
					return this.lastLoopTime;
				}
			}

			set
			{
				lock (lockLastLoopTime)
				{
					this.lastLoopTime = value;
				}
			}
		}


		public int ManagedThreadId 
		{ 
			get {ExceptionIfDisposed(); return m_ThreadObj.ManagedThreadId;} 
		}


		public Thread Thread { get {ExceptionIfDisposed(); return m_ThreadObj;}}

		/// <summary>
		/// Once WaitAndDie closes the mutex and sets it to null, reads return true and writes are
		/// ignored, so a killed worker reports its loop as ended.
		/// </summary>
		protected bool EndLoop
		{
			get
			{
				ExceptionIfDisposed();

				if (m_EndLoopMutex == null)
					return true;

				bool result = false;
				m_EndLoopMutex.WaitOne ();
				result = m_EndLoop;
				m_EndLoopMutex.ReleaseMutex ();

				return result;
			}

			set
			{
				ExceptionIfDisposed();

				if (m_EndLoopMutex == null)
					return;

				m_EndLoopMutex.WaitOne ();
				m_EndLoop = value;
				m_EndLoopMutex.ReleaseMutex ();
			}
		}
		
		public string Name
		{
			get {ExceptionIfDisposed();return m_ThreadObj.Name;}
			set {ExceptionIfDisposed();m_ThreadObj.Name = value;}
		}

		public bool IsAlive
		{
			// Combines the completion handle with Thread.IsAlive, because the handle is set in
			// Run's finally block before the thread actually exits.
			get
            {
                ExceptionIfDisposed();

                if (!IsStarted)
					return false;

				bool trustHandle = true;
				try
				{
					trustHandle = m_ThreadHandle.WaitOne (TimeSpan.Zero, true);
				}
				catch (ObjectDisposedException)
				{
					// This is okay
					// Kill() called from Dispose -> Cleanup
					// Dispose() called later disposes m_ThreadHandle
					// trustHandle is already true;
				}

				// The thread is reported dead but the handle is not set. It yields up to 1000
				// times waiting for the handle, then throws UndecidedIsAliveException, which Kill
				// answers by aborting.
				if (m_ThreadObj != null && !trustHandle && !m_ThreadObj.IsAlive)
				{
					for (int i = 0; i < 1000; i++)
					{
						if ((trustHandle = m_ThreadHandle.WaitOne (TimeSpan.Zero, true)) == true)
							return false;
						// Thread is probably not alive, but the thread is not telling
						// as it has no pulse.  If we don't find one, the caller will
						// get an UndecidedIsAliveException.
						Thread.Sleep (0);
					}

					throw new UndecidedIsAliveException (Name);
				}

				// If the handle is set but the thread is still alive, Run is in its last steps, so
				// this spins until the thread exits. If the handle is unset and the thread is
				// alive, the loop is skipped and the result is true.
				while (m_ThreadObj != null && trustHandle == m_ThreadObj.IsAlive)
					Thread.Sleep (0);

				return m_ThreadObj != null && m_ThreadObj.IsAlive;
			}
		}

        public bool IsStarted
        {
            get
            {
                // Exchanging 1 for 1 never changes the value, so this is an atomic read.
                return Interlocked.CompareExchange(ref _isStarted, 1, 1) == 1;
            }

            // Each branch only flips the opposite state, so setting the current value again has no
            // effect.
            private set
            {
                if (value)
                {
                    Interlocked.CompareExchange(ref _isStarted, 1, 0);
                }
                else
                {
                    Interlocked.CompareExchange(ref _isStarted, 0, 1);
                }
            }
        }

		public bool IsAcceptingRequests
		{
			get {return !EndLoop && IsAlive;}
		}


		public WaitHandle		Handle  
		{ 
			get {ExceptionIfDisposed(); return m_ThreadHandle;}
		}
		

		public override int GetHashCode()
		{
			ExceptionIfDisposed();
			if (m_ThreadObj != null)
			{
				return m_ThreadObj.GetHashCode ();
			}
			return base.GetHashCode ();
		}
     
      
		public override bool Equals(object obj)
		{
			ExceptionIfDisposed();
			return m_ThreadObj.Equals(obj);
		}
		
		/// <summary>
		/// Only builds the thread and its synchronization objects; nothing runs until Start. The
		/// thread is a background thread, so it does not keep the process alive.
		/// </summary>
		public SettingsWorkerThread(string threadName) 
		{
			this.lockLastLoopTime = new object();
			this.lastLoopTime = DateTime.MinValue;
			m_EndLoop		  = false;
			m_ThreadObj		  = null;

			m_EndLoopMutex = new Mutex ();
			m_ThreadStarted = new ManualResetEvent (false);
			m_ThreadHandle  = new ManualResetEvent (false);

			m_ThreadObj = new Thread (new ThreadStart(this.Run));
			m_ThreadObj.IsBackground = true;

			Name = threadName;

			Queue q = new Queue();
			queue = Queue.Synchronized(q);

			this.itemAdded = new AutoResetEvent(false);
		}


		/// <summary>
		/// Null requests are dropped. Signaling itemAdded wakes the loop at once instead of after
		/// MainLoopWait.
		/// </summary>
		protected void Request(object request)
		{
			ExceptionIfDisposed();

			if (request == null)
				return;

			lock (queue.SyncRoot)
			{
				queue.Enqueue(request);
				this.itemAdded.Set();
			}
		}

		protected virtual int QueueLength
		{
			get {lock (queue.SyncRoot)  return queue.Count;}
		}

		protected virtual bool QueueEmpty
		{
			get
			{
				ExceptionIfDisposed();

				lock (queue.SyncRoot)
				{
					if(queue.Count > 0)
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns null for an empty queue instead of letting Dequeue throw.
		/// </summary>
		protected virtual object GetNext()
		{
			ExceptionIfDisposed();

			if (QueueEmpty)
				return null;

			lock (queue.SyncRoot)
			{
				return queue.Dequeue();
			}
		}

		void Run()
		{
			ExceptionIfDisposed();

			try
			{
				// Stays false until OnStart succeeds, so Kill does nothing for a thread that never
				// got going.
				IsStarted = false;

				LastLoopTime = DateTimeEx.Now;

				bool abortStart = false;
				try
				{
					abortStart = (OnStart () == false);
				}
				catch (Exception ex)
				{
					abortStart = true;
					LogUnhandledException(LogCategory.ErrorRunningThread, ex);
				}

				// Setting EndLoop makes IsAcceptingRequests false. The finally block still runs
				// OnEnd and sets both events, so Start returns even when the start fails.
				if (abortStart == true)
				{
					EndLoop = true; // For Cleanup
					return;
				}
				IsStarted = true; // For Kill

				// Let Start return
				m_ThreadStarted.Set ();

				while (!EndLoop)
				{
					LastLoopTime = DateTimeEx.Now;
					bool exitNow;
					OnProcessLoop (out exitNow);
					if (exitNow)
						return;
					
					// Wakes early on a new request or a kill signal, otherwise after MainLoopWait
					// milliseconds, and then checks EndLoop again.
					this.itemAdded.WaitOne(MainLoopWait, false);
				}
			}
			catch (Exception ex)
			{
				LogUnhandledException (LogCategory.ErrorRunningThread, ex);
			}
			finally
			{
				// The nested finally sets the events even when OnEnd throws, so Start and anyone
				// waiting on Handle are released.
				try
				{
					OnEnd ();
				}
				finally
				{
					m_ThreadStarted.Set ();
					m_ThreadHandle.Set ();
				}
			}
		}


		protected virtual bool OnStart ()
		{
			return true;
		}


		protected virtual void OnEnd ()
		{
		}

		protected virtual void OnProcessLoop (out bool exitNow)
		{
			CheckRequestQueue (out exitNow);
		}


		/// <summary>
		/// Drains the whole queue in one pass. With FinishAllRequestsBeforeEnd false, a kill stops
		/// it before the next request, and the remaining requests are logged and left unprocessed.
		/// With true, draining continues, and Run exits once the queue is empty and EndLoop is
		/// seen.
		/// </summary>
		protected void CheckRequestQueue(out bool exitNow)
		{
			exitNow = false;
			while(!QueueEmpty)
			{
				LastLoopTime = DateTimeEx.Now;

				if(!FinishAllRequestsBeforeEnd && EndLoop)
				{
					if (this.QueueLength > 0)
					{
						EventLog.AlternateLog ("SettingsWorkerThread",
							"Exiting " + this.GetType ().Name + " with " + this.QueueLength + " requests in the queue");
					}
					exitNow = true;
					return;
				}
				
				object request = GetNext();
				ProcessRequest(request);
			}
		}


		/// <summary>
		/// Blocks for up to StartTimeout on m_ThreadStarted. A Thread can be started only once, so
		/// a second call throws.
		/// </summary>
		public void Start()
		{
			ExceptionIfDisposed();

			m_ThreadObj.Start ();
			m_ThreadStarted.WaitOne (StartTimeout, true);
		}


		/// <summary>
		/// Kill runs first so the thread has stopped before base cleanup, and base cleanup runs
		/// even if Kill throws.
		/// </summary>
		protected override void Cleanup()
		{
			try
			{
				Kill();
			}
			finally
			{
				base.Cleanup ();
			}
		}

		protected void Abort ()
		{
			if (m_ThreadObj == null)
				return;

			try
			{
				m_ThreadObj.Abort();
			}
			catch (Exception ex)
			{
                try
                {
                    EventLog.AlternateLog("SettingsWorkerThread",
                        $"Exception during abort SettingsWorkerThread \"{Name}\": {ex.ToString()}");
                }
                catch { }
			}
		}
        /// <summary>
        /// The finally block runs after TriggerDeath on every path, including its early return when
        /// the thread is already dead. So the join, the closing of handles and the reset of
        /// IsStarted take place each time Kill gets past the first two checks.
        /// </summary>
        public virtual void Kill()
        {
            if (!IsStarted)
            {
                return;
            }

            if (m_ThreadObj == null)
            {
                return;
            }

            try
            {
                if (!TriggerDeath())
                {
                    return;
                }
            }
            catch (UndecidedIsAliveException)
            {
                // When liveness cannot be decided, the thread is aborted instead of asked to stop.
                Abort();
            }
            finally
            {
                try
                {
                    WaitAndDie();
                }
                finally
                {
                    IsStarted = false; // For Kill
                }
            }
        }

        protected bool TriggerDeath()
        {
            if (m_EndLoopMutex == null || !IsAlive)
            {
                return false;
            }

            // Signaling itemAdded after setting the flag wakes the loop from its wait, so it sees
            // EndLoop at once.
            EndLoop = true;
            this.itemAdded.Set();
            return true;
        }

        /// <summary>
        /// Returns at once when called on the worker itself, since a thread cannot join itself. On
        /// a thread running a message loop it joins in 100 ms slices while pumping messages, so the
        /// window stays responsive and a worker waiting on that thread can finish. Afterwards the
        /// mutex is closed and nulled, which makes EndLoop read true from then on.
        /// </summary>
        protected void WaitAndDie()
        {
            // The thread was called from the function that called kill
            if (Thread.CurrentThread.ManagedThreadId == m_ThreadObj.ManagedThreadId)
            {
                return;
            }

            if (System.Windows.Forms.Application.MessageLoop)
            {
                while (!Join(100))
                {
                    Application.DoEvents();
                }
            }
            else
            {
                Join();
            }

            if (m_EndLoopMutex != null)
            {
                m_EndLoopMutex.Close();
                m_EndLoopMutex = null;
            }

            if (m_ThreadHandle != null)
            {
                m_ThreadHandle.Close();
            }
        }

        public void Join ()
		{
			Join (-1);
		}


		/// <summary>
		/// -1 maps to an infinite TimeSpan, so Join() waits without limit.
		/// </summary>
		public bool Join (int millisecondsTimeout)
		{
			var timeout = TimeSpan.FromMilliseconds (millisecondsTimeout);
			return Join (timeout);
		}


		public bool Join (TimeSpan timeout)
		{
			ExceptionIfDisposed();
            
			// A thread that is not alive, including one never started, counts as joined.
			if (!IsAlive)
				return true;

			return m_ThreadObj.Join (timeout);
		}

		/// <summary>
		/// Restores only base state; the thread, events, mutex and queue stay null after
		/// deserialization.
		/// </summary>
		public SettingsWorkerThread(SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
		ILogCategory ILoggable.LogCategory
		{
			get {return LogCategory;}
		}

		public ServicesLC LogCategory
		{
			get {return thisLogCategory;}
		}

		/// <summary>
		/// Creates a new category object on every access.
		/// </summary>
		private static ServicesLC thisLogCategory
		{
			get {return new ServicesLC();}
		}
	}
}
