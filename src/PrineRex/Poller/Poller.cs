/*
 * Periodically refreshes every registered cache through a single process-wide instance, created by
 * the static constructor, whose timer starts polling at once. Each timer tick, or a cache's
 * RefreshMe event, calls RefreshMe, which claims lockBool so only one refresh runs at a time. The
 * refresh runs on a BackgroundWorker or on the caller's thread. It collects one IServiceConsoleCom
 * per cache, sends them to FlexibleBADaemonProxy's Jobs.UpdateInfo, and hands the returned objects
 * to UpdateFromServiceCompleted. That method clears lockBool, then notifies the returned objects,
 * then the caches, then UpdateCompleted subscribers, in that order.
 */
using System;
using System.Timers;
using System.Threading;
using System.Collections;
using IDesign.Threading;
using System.Windows.Forms;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;

namespace PrineRex.Poller
{
    [Serializable]
    public class Poller
    {
        /// <summary>
        /// Interval in milliseconds between timer-driven refresh attempts.
        /// </summary>
        private const int TIMEBETWEENPOLLS = 2000;
        /// <summary>
        /// Sleep interval in milliseconds between checks while WaitForRefresh waits.
        /// </summary>
        private const int CHECKREFRESHTIME = 200;
        private static readonly Poller instance;
        private System.Timers.Timer timer;
        private BackgroundWorker bw = new BackgroundWorker();
        private ArrayList cacheList = new ArrayList();
        private static object thisLock;
        /// <summary>
        /// True while a refresh is in progress. It is set under thisLock and cleared only in
        /// UpdateFromServiceCompleted.
        /// </summary>
        private bool lockBool = false;
        private bool isSuspended = false;

        private Poller()
        {
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            timer = new System.Timers.Timer(TIMEBETWEENPOLLS);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        static Poller()
        {
            instance = new Poller();
            thisLock = new object();
        }

        public static Poller Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Suspending stops the timer. It also ends any WaitForRefresh loop and makes a finishing
        /// refresh skip all notifications.
        /// </summary>
        public bool IsSuspended
        {
            get
            {
                return isSuspended;
            }
            set
            {
                isSuspended = value;

                if (isSuspended)
                    timer.Stop();
                else
                    timer.Start();
            }
        }

        /// <summary>
        /// The poller subscribes to the cache's RefreshMe event, so the cache can request a refresh
        /// with its own RefreshOptions.
        /// </summary>
        public void AddCacheToList(ICache cache)
        {
            cacheList.Add(cache);
            cache.RefreshMe += new RefreshEvent.RefreshEventHandler(cache_RefreshMe);
        }

        private void RefreshMe(RefreshOptions option)
        {
            // NoWait never blocks. It returns if another caller holds thisLock or a refresh is
            // already running, so overlapping timer ticks are simply dropped.
            if (option == RefreshOptions.NoWait)
            {
                if (!Monitor.TryEnter(thisLock))
                    return;
                try
                {
                    if (lockBool)
                        return;
                    lockBool = true;
                }
                finally
                {
                    Monitor.Exit(thisLock);
                }
            }

            // Waiting options block until the current refresh finishes before claiming lockBool,
            // and give up if polling is suspended first;
            // the wait runs while holding thisLock, so other callers queue behind it.
            if (option != RefreshOptions.NoWait)
                lock (thisLock)
                {
                    if (lockBool)
                        WaitForRefresh();
                    if (lockBool)
                        return;
                    lockBool = true;
                }

            // WaitForRefreshToComplete runs the refresh and all notifications on the calling
            // thread. The other options start the BackgroundWorker and return.
            if (option == RefreshOptions.WaitForRefreshToComplete)
                UpdateFromServiceInSync();
            else
                UpdateFromServiceAsync();
        }

        /// <summary>
        /// Polls lockBool every 200 ms until the current refresh clears it or polling is suspended.
        /// While waiting, it pumps Windows messages if the thread runs a message loop.
        /// </summary>
        public void WaitForRefresh()
        {
            while (lockBool && !isSuspended)
            {
                Thread.Sleep(CHECKREFRESHTIME);

                if (Application.MessageLoop)
                    Application.DoEvents();
            }
        }

        private void UpdateFromServiceAsync()
        {
            bw.RunWorkerAsync();
        }

        private void UpdateFromServiceInSync()
        {
            IServiceConsoleCom[] coms = UpdateFromService();

            UpdateFromServiceCompleted(coms);
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateFromServiceCompleted((IServiceConsoleCom[])e.Result);
        }

        /// <summary>
        /// Runs on the worker thread. The result reaches bw_RunWorkerCompleted through e.Result.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = UpdateFromService();
        }

        private IServiceConsoleCom[] UpdateFromService()
        {
            // Objects are gathered in cacheList order, one slot per cache.
            try
            {
                int i = 0;
                IServiceConsoleCom[] coms = new IServiceConsoleCom[cacheList.Count];
                foreach (ICache cache in cacheList)
                {
                    coms[i] = cache.GetServiceConsoleCom();
                    i++;
                }
                return FlexibleBADaemonProxy.Instance.Jobs.UpdateInfo(coms);
            }
            catch
            {
                // Any failure yields an empty array, so UpdateFromServiceCompleted still runs and
                // clears lockBool instead of leaving refreshes blocked.
                return new IServiceConsoleCom[0];
            }
        }

        private void UpdateFromServiceCompleted(IServiceConsoleCom[] coms)
        {
            // Cleared before the suspension check, so a refresh that finishes while suspended
            // still releases the lock.
            lockBool = false;

            if (isSuspended)
                return;

            //This will update all basic information
            foreach (IServiceConsoleCom com in coms)
                if (com != null)
                    com.OnContentUpdated();

            // A snapshot of the list is taken, so the loop iterates over a copy rather than
            // cacheList itself.
            ICache[] cache = (ICache[])cacheList.ToArray(typeof(ICache));
            //Other code can do any post update required
            foreach (ICache con in cache)
                if (con != null)
                    con.ContentUpdateComplete();

            OnUpdateCompleted();
        }

        public event EventHandler UpdateCompleted;

        private void OnUpdateCompleted()
        {
            if (UpdateCompleted != null)
                UpdateCompleted(this, new EventArgs());
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RefreshMe(RefreshOptions.NoWait);
        }

        void cache_RefreshMe(object sender, RefreshOptions option)
        {
            RefreshMe(option);
        }
    }

    [Serializable]
    public class RefreshEvent
    {
        public delegate void RefreshEventHandler(object sender, RefreshOptions option);
    }

    /// <summary>
    /// NoWait skips the refresh if one is running. The other two options wait for it, then run
    /// asynchronously or synchronously respectively.
    /// </summary>
    public enum RefreshOptions
    {
        NoWait,
        WaitForRefreshToQueue,
        WaitForRefreshToComplete
    }
}
