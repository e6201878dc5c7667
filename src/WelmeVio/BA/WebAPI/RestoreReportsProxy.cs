/*
 * Process-wide wrapper around one RestoreReportsLoader: Init creates it once,
 * RefreshAndWaitUntilTimeout retries its refresh for a bounded time, and the fetch methods read
 * its reports, returning empty results while it is absent.
 */
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using WelmeVio.Logging;
using WelmeVio.BA.Restore.Reporting;

namespace WelmeVio.BA.WebAPI
{
    internal class RestoreReportsProxy
    {
        private RestoreReportsLoader _restoreReportsLoader = null;

        private static readonly int _waitInternal = 30;
        private static readonly int _maxWaitCount = 10;

        private static RestoreReportsProxy _instance = new RestoreReportsProxy();

        private object _lock = new object();

        private RestoreReportsProxy()
        {
            
        }

        public static RestoreReportsProxy Instance
        {
            get
            {
                return
                    _instance;
            }
        }

        public void Init()
        {
            lock(_lock)
            {
                if (_restoreReportsLoader == null)
                {
                    _restoreReportsLoader = new RestoreReportsLoader(true);
                }
            }
        }

        /// <summary>
        /// Calls RefreshAsync up to _maxWaitCount times, sleeping _waitInternal milliseconds
        /// between calls, and returns true on the first false result; 10 calls with 9 sleeps of 30
        /// ms wait about 270 ms before returning false. Init must have run first, or the loader is
        /// null.
        /// </summary>
        public bool RefreshAndWaitUntilTimeout()
        {
            lock (_lock)
            {
                var waitCount = 0;

                while (true)
                {
                    if (!_restoreReportsLoader.RefreshAsync())
                    {
                        return true;
                    }
                    waitCount++;

                    if (waitCount >= _maxWaitCount)
                    {
                        break;
                    }

                    Thread.Sleep(_waitInternal);
                }

                return
                    false;
                ;
            }
        }

        public IEnumerable<ReportSettings> FetchReports()
        {
            var reports = _restoreReportsLoader?.Reports;

            return
                reports ??
                Enumerable.Empty<ReportSettings>();
        }

        public ReportSettings FetchReport(string reportKey)
        {
            // A null key matches nothing and returns null, as does a key no report has.
            return
                FetchReports().FirstOrDefault(x => ((reportKey != null) && (x.Key == reportKey)));
        }

    }
}
