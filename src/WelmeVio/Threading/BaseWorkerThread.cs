using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.Logging;

namespace WelmeVio.Threading
{
    /// <summary>
    /// A base class that provides built-in worker thread processing for 
    /// classes that need to process queued work requests.
    /// </summary>
    public class BaseWorkerThread : LoggingBase, ILoggable
    {
        #region Member Variables
        private object lockLastLoopTime = new object();
        private DateTime lastLoopTime = DateTime.MinValue;
        protected bool isStarted = false;

        /// <summary>Thread Handle used to decid when a thread is actually dead.</summary>
        /// <remarks>
        /// Even if Thread.IsAlive() == false, we need resource cleanup.
        /// The wait handel is set only when we are done cleaning up resources.
        /// </remarks>
        protected ManualResetEvent m_ThreadHandle;

        /// <summary>Event to indicate that a work item got added to the queue</summary>
        protected AutoResetEvent itemAdded;

        private Thread m_ThreadObj;
        private bool m_EndLoop = false;
        private Mutex m_EndLoopMutex;
        private Queue queue;
        #endregion
        #region Constructor & Destructor
        public BaseWorkerThread(string threadName)
        {
            m_ThreadObj = null;
            m_ThreadObj = new Thread(new ThreadStart(Run));
            // Background thread, so a worker left running does not keep the process alive at exit.
            m_ThreadObj.IsBackground = true;
            Name = threadName;
            m_EndLoopMutex = new Mutex();
            // A synchronized queue, yet compound check-then-act steps still lock SyncRoot
            // explicitly.
            queue = Queue.Synchronized(new Queue());
            itemAdded = new AutoResetEvent(false);
            m_ThreadHandle = new ManualResetEvent(false);
        }

        #endregion


        #region Public Methods
        /// <summary>
        /// Adds a new request to the work queue.
        /// </summary>
        protected void Request(object request)
        {
            ExceptionIfDisposed();
            if (request == null) return;

            // Enqueue and Set under one lock so a reader holding SyncRoot never sees the item
            // without the signal pending.
            lock (queue.SyncRoot)
            {
                queue.Enqueue(request);
                itemAdded.Set();
            }
        }
        /// <summary>Length of the queue.</summary>
        protected virtual int QueueLength
        {
            get
            {
                lock (queue.SyncRoot)
                {
                    return queue.Count;
                }
            }
        }
        /// <summary>Checks if the queue is empty.</summary>
        protected virtual bool QueueEmpty
        {
            get
            {
                ExceptionIfDisposed();
                lock (queue.SyncRoot)
                {
                    return queue.Count <= 0;
                }
            }
        }

        /// <summary>
        /// Gets next request to process.
        /// </summary>
        /// <returns></returns>
        protected virtual object GetNext()
        {
            return Dequeue();
        }
        #endregion

        #region Override Methods
        protected virtual bool FinishAllRequestsBeforeEnd => false;

        protected virtual int MainLoopWait => 1000;

        public override int GetHashCode()
        {
            ExceptionIfDisposed();
            // Hash follows the underlying thread so instances wrapping the same thread agree.
            if (m_ThreadObj != null)
                return m_ThreadObj.GetHashCode();
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ExceptionIfDisposed();
            // Equal to itself, to its thread object, or to a worker wrapping the same thread.
            if (ReferenceEquals(this, obj)) return true;
            BaseWorkerThread other = obj as BaseWorkerThread;
            if (other != null) return m_ThreadObj != null && m_ThreadObj.Equals(other.m_ThreadObj);
            return m_ThreadObj != null && m_ThreadObj.Equals(obj);
        }

        /// <summary>
        /// Process the main loop that is running in this worker thread.
        /// </summary>
        protected virtual void Run()
        {
            isStarted = true;
            LastLoopTime = DateTimeEx.Now;
            try
            {
                ExceptionIfDisposed();

                // Call the virtual startup method.
                if (!OnStart())
                {
                    // A refused start marks the worker as never started and ending, so IsAlive
                    // reports false and Kill returns at once.
                    isStarted = false;
                    EndLoop = true;
                    return;
                }

                // Loop until our flag is set to exit.
                while (!EndLoop)
                {
                    LastLoopTime = DateTimeEx.Now;
                    bool exitNow;
                    // exitNow lets a subclass leave immediately; the finally block still runs
                    // OnEnd and sets the handle.
                    OnProcessLoop(out exitNow);
                    if (exitNow)
                        return;
                    // Waking on itemAdded or after MainLoopWait milliseconds; TriggerDeath sets
                    // the same event so shutdown is seen without waiting out the timeout.
                    itemAdded.WaitOne(MainLoopWait, false);
                }
            }
            catch (Exception ex)
            {
                LogUnhandledException(LogCategory.ErrorRunningThread, ex);
            }
            finally
            {
                //Call the virtual ending method.
                OnEnd();
                // Signal the Handle that we actaully end now...
                m_ThreadHandle.Set();
            }
        }
        /// <summary>
        /// Called when we need to perform any setup actions.
        /// </summary>
        /// <returns>True to start the main loop.  False to kill this worker thread!</returns>
        protected virtual bool OnStart()
        {
            return true;
        }
        /// <summary>
        /// Called after we exit the main loop as a chance to perform any cleanup.
        /// </summary>
        protected virtual void OnEnd()
        {
        }

        /// <summary>
        /// Called at the start of every main loop iteration.  This virtual method will 
        /// clear the incoming message queue by default.
        /// </summary>
        protected virtual void OnProcessLoop(out bool exitNow)
        {
            CheckRequestQueue(out exitNow);
        }

        /// <summary>
        /// Checks the message queue and processses any work requests.
        /// </summary>
        protected void CheckRequestQueue(out bool exitNow)
        {
            exitNow = false;
            while (!QueueEmpty)
            {
                LastLoopTime = DateTimeEx.Now;
                // When FinishAllRequestsBeforeEnd is false, a pending end request abandons
                // whatever is still queued; when true, the queue is drained first and the end is
                // noticed on the next outer pass.
                if (!FinishAllRequestsBeforeEnd && EndLoop)
                {
                    if (QueueLength > 0)
                        EventLog.LogDebug("BaseWorkerThread", $"Exiting {GetType().Name} with {QueueLength} requests in the queue");
                    exitNow = true;
                    return;
                }
                object request = GetNext();
                ProcessRequest(request);
            }
        }

        /// <summary>
        /// Process/handle a request sent to this working thread.
        /// </summary>
        /// <param name="request">The work request.</param>
        protected virtual void ProcessRequest(object request)
        {
            throw new NotImplementedException("Need to implement BaseWorkerThread.ProcessRequest to run a passed in handler...");
        }

        /// <summary>Dequeues and returns the next item.</summary>
        protected object Dequeue()
        {
            ExceptionIfDisposed();
            // QueueEmpty takes and releases the lock before the dequeue lock is taken; with this
            // thread as the only consumer the count cannot drop in between.
            if (QueueEmpty)
                return null;

            lock (queue.SyncRoot)
            {
                return queue.Dequeue();
            }
        }

        /// <summary>Peek at the next item, but doesn't remove it.</summary>
        protected object Peek()
        {
            ExceptionIfDisposed();
            if (QueueEmpty)
                return null;

            lock (queue.SyncRoot)
            {
                return queue.Peek();
            }
        }

        /// <summary>Start the worker thread.</summary>
        public void Start()
        {
            ExceptionIfDisposed();
            isStarted = true;
            m_ThreadObj.Start();
        }

        protected override void Cleanup()
        {
            try
            {
                Kill();
            }
            finally
            {
                base.Cleanup();
            }
        }

        /// <summary>Aborts the worker thread.</summary>
        protected void Abort()
        {
            if (m_ThreadObj == null) return;
            try
            {
                m_ThreadObj.Abort();
            }
            catch (Exception ex)
            {
                try
                {
                    EventLog.AlternateLog("BaseWorkerThread", string.Format("Exception during abort BaseWorkerThread \"{0}\": {1}", Name, ex.ToString()));
                }
                catch
                {
                }
            }
        }

        /// <summary>Ends the worker thread and waits until it is done.</summary>
        public virtual void Kill()
        {
            // Kill on a worker that never started, or already killed, does nothing.
            if (!IsStarted) return;
            if (m_ThreadObj == null) return;
            try
            {
                // TriggerDeath reads IsAlive, which may throw UndecidedIsAliveException; the
                // thread is then aborted, and WaitAndDie runs in every case.
                TriggerDeath();
            }
            catch (UndecidedIsAliveException)
            {
                Abort();
            }
            finally
            {
                WaitAndDie();
                isStarted = false;
            }
        }

        /// <summary>Signals the main loop to end.</summary>
        protected bool TriggerDeath()
        {
            // Returns false when already cleaned up or not running, so only a live loop is told to
            // stop.
            if (m_EndLoopMutex == null || !IsAlive)
                return false;
            EndLoop = true;
            itemAdded.Set();
            return true;
        }

        /// <summary>Waits for the thread to end and releases its resources.</summary>
        protected void WaitAndDie()
        {
            // Called from the worker itself (for example Kill from inside ProcessRequest), joining
            // would wait forever on its own thread, so cleanup is skipped.
            if (Thread.CurrentThread.ManagedThreadId == m_ThreadObj.ManagedThreadId)
                return;

            // On a UI thread, joining in 100 ms slices while pumping messages keeps the form
            // responsive and lets the worker finish any call it has marshalled onto that thread.
            if (Application.MessageLoop)
            {
                while (!Join(100))
                    Application.DoEvents();
            }
            else
            {
                Join();
            }

            // Once the mutex is closed and nulled, EndLoop reads as true and ignores writes, so
            // the loop cannot be restarted on this instance.
            if (m_EndLoopMutex != null)
            {
                m_EndLoopMutex.Close();
                m_EndLoopMutex = null;
            }
            if (m_ThreadHandle != null)
                m_ThreadHandle.Close();
        }

        /// <summary>Blocks until the thread ends.</summary>
        public void Join()
        {
            Join(-1);
        }

        /// <summary>Blocks until the thread ends or the timeout elapses.</summary>
        public bool Join(int millisecondsTimeout)
        {
            // -1 ms becomes TimeSpan of -1 ms, which Thread.Join treats as an infinite wait.
            TimeSpan timeout = TimeSpan.FromMilliseconds(millisecondsTimeout);
            return Join(timeout);
        }

        /// <summary>Blocks until the thread ends or the timeout elapses.</summary>
        public bool Join(TimeSpan timeout)
        {
            ExceptionIfDisposed();
            // An unstarted or finished worker counts as joined immediately.
            if (!IsAlive) return true;
            return m_ThreadObj.Join(timeout);
        }
        #endregion

        #region Properties

        protected DateTime LastLoopTime
        {
            get { lock (lockLastLoopTime) return lastLoopTime; }
            set { lock (lockLastLoopTime) lastLoopTime = value; }
        }

        /// <summary>
        /// Exposes the queue lock so subclasses can group several queue operations atomically.
        /// </summary>
        protected object QueueLock
        {
            get { return queue.SyncRoot; }
        }

        /// <summary>
        /// Gets the unique identifier for the current managed thread.
        /// </summary>
        public int ManagedThreadId
        {
            get
            {
                ExceptionIfDisposed();
                return m_ThreadObj.ManagedThreadId;
            }
        }
        /// <summary>
        /// Gets this thread.
        /// </summary>
        public Thread Thread
        {
            get
            {
                ExceptionIfDisposed();
                return m_ThreadObj;
            }
        }
        /// <summary>Trigger worker thread end.</summary>
        protected bool EndLoop
        {
            get
            {
                ExceptionIfDisposed();
                // A closed mutex means the worker has been torn down, so the loop always reads as
                // ended.
                if (m_EndLoopMutex == null) return true;
                bool endLoop = false;
                m_EndLoopMutex.WaitOne();
                endLoop = m_EndLoop;
                m_EndLoopMutex.ReleaseMutex();
                return endLoop;
            }
            set
            {
                ExceptionIfDisposed();
                if (m_EndLoopMutex == null) return;
                m_EndLoopMutex.WaitOne();
                m_EndLoop = value;
                m_EndLoopMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Gets or sets the name of this thread.
        /// </summary>
        public string Name
        {
            get
            {
                ExceptionIfDisposed();
                return m_ThreadObj.Name;
            }
            set
            {
                ExceptionIfDisposed();
                m_ThreadObj.Name = value;
            }
        }

        // fixed bug in Microsoft's IsAlive property as described here:
        // http://bytes.com/forum/thread461592.html
        public bool IsAlive
        {
            get
            {
                ExceptionIfDisposed();
                if (!this.isStarted) return false;

                bool finHandle = true;
                try
                {
                    // Zero-timeout poll: true only once Run's finally block has finished OnEnd and
                    // set the handle, which can lag behind Thread.IsAlive turning false.
                    finHandle = this.m_ThreadHandle.WaitOne(TimeSpan.Zero, true);
                }
                catch (ObjectDisposedException)
                {
                    //just a check, so no worries
                }
                // If the thread is no longer alive but the handle is not yet set,
                // wait for the state to resolve so IsAlive will return a
                // decisive true or false.
                if (this.m_ThreadObj != null && !finHandle &&
                    !this.m_ThreadObj.IsAlive)
                {
                    // Gives the finally block up to 1000 yields to set the handle; if it still is
                    // not set the state is treated as undecided and an exception is thrown, which
                    // Kill answers with Abort.
                    for (int i = 1000; i > 0; i--)
                    {
                        if (finHandle = m_ThreadHandle.WaitOne(TimeSpan.Zero, true))
                            return false;
                        Thread.Sleep(0);
                    }
                    throw
                        new UndecidedIsAliveException(this.Name);
                }
                // while : required to syncronize with the thread state
                while (this.m_ThreadObj != null &&
                        finHandle == this.m_ThreadObj.IsAlive)
                    Thread.Sleep(0);
                return
                    this.m_ThreadObj != null && this.m_ThreadObj.IsAlive;
            }
        }

        public bool IsStarted => isStarted;

        public bool IsAcceptingRequests => !EndLoop && IsAlive;

        /// <summary>
        /// Returns the wait handle for this worker thread.  You can then wait indefinitely till this thread is complete.
        /// </summary>
        public WaitHandle Handle
        {
            get
            {
                ExceptionIfDisposed();
                return m_ThreadHandle;
            }
        }
        #endregion

        #region Helper Methods
        public ServicesLC LogCategory => thisLogCategory;

        /// <summary>
        /// Each read creates a new category instance.
        /// </summary>
        private static ServicesLC thisLogCategory => new ServicesLC();
        #endregion

        #region Implements ILoggable

        ILogCategory ILoggable.LogCategory => LogCategory;

        #endregion
    }
}
