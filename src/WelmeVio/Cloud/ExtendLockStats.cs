using WelmeVio.Statistics;
using System.Threading;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Holds statistics about extension of object immutability.
    /// </summary>
    internal class ExtendLockStats
    {
        private int _total;
        private int _errors;
        private int _locked;

        /// <summary>
        /// Increments the total count of objects
        /// </summary>
        public void AddTotal()
        {
            // Counters are updated with Interlocked, so several lock tasks can report into one
            // instance at the same time.
            Interlocked.Increment(ref _total);
        }

        /// <summary>
        /// Gets the total count of objects
        /// </summary>
        public int GetTotalCount()
        {
            // CompareExchange with 0 for both values reads the counter atomically without changing
            // it, because the exchange only happens when the value is already 0.
            return Interlocked.CompareExchange(ref _total, 0, 0);
        }

        /// <summary>
        /// Increments the count of errors while locking objects
        /// </summary>
        public void AddError()
        {
            Interlocked.Increment(ref _errors);
        }

        /// <summary>
        /// Gets the count of errors while locking objects
        /// </summary>
        public int GetErrorCount()
        {
            return Interlocked.CompareExchange(ref _errors, 0, 0);
        }

        /// <summary>
        /// Increments the count of locked objects
        /// </summary>
        public void AddLocked()
        {
            Interlocked.Increment(ref _locked);
        }

        /// <summary>
        /// Gets the count of locked objects
        /// </summary>
        public int GetLockedCount()
        {
            return Interlocked.CompareExchange(ref _locked, 0, 0);
        }
    }
}
