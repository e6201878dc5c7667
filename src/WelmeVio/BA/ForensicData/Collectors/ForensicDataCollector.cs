/*
 * Runs a delegate on its own thread under a time limit and turns the value it returns into a
 * ForensicDataCollectorResult, for collectors that derive from this class. A derived class
 * implements the abstract Collect and can pass a delegate that yields a string or a DataSet to one
 * of the protected overloads, and both overloads use CollectHelper. A null from the helper becomes
 * the errored result, whether it comes from an exception, a timeout or the delegate itself. The
 * virtual properties give defaults that a derived class can override: no serialization group, run
 * order 0 and runnable.
 */
using WelmeVio.IO;
using WelmeVio.Logging;
using System;
using System.Data;
using System.Threading;

namespace WelmeVio.BA.ForensicData.Collectors
{
    public abstract class ForensicDataCollector : IForensicDataCollector
    {
        public abstract ForensicDataType ForensicDataType { get; }
        public abstract ForensicDataCollectorResult Collect(int timeoutMs, CancellationToken cancellationToken);

        /// <summary>
        /// ForensicData source serialization group indicator
        /// </summary>
        public virtual ForensicDataSerializationGroup SerializationGroup
        {
            get
            {
                return ForensicDataSerializationGroup.None;
            }
        }
        public virtual int RunOrder
        {
            get
            {
                return 0;
            }
        }

        public virtual bool CanRun
        {
            get
            {
                return true;
            }
        }

        public ForensicDataCollectorResult Result { get; set; }

        protected ForensicDataCollectorResult Collect(int timeoutMs, Func<string> collectFunc)
        {
            string output = CollectHelper<string>(timeoutMs, collectFunc);
            if (output != null)
            {
                return ForensicDataCollectorResult.CreateSuccessfulResult(output);
            }

            return ForensicDataCollectorResult.ErroredResult;
        }

        protected ForensicDataCollectorResult Collect(int timeoutMs, Func<DataSet> collectFunc)
        {
            DataSet output = CollectHelper<DataSet>(timeoutMs, collectFunc);
            if (output != null)
            {
                return ForensicDataCollectorResult.CreateSuccessfulResult(output);
            }

            return ForensicDataCollectorResult.ErroredResult;
        }

        private T CollectHelper<T>(int timeoutMs, Func<T> collectFunc)
        {
            if (collectFunc == null)
                throw new ArgumentNullException(nameof(collectFunc));

            // A zero or negative limit becomes Timeout.Infinite, so Join waits with no limit; for
            // example, timeoutMs = 0 never times out.
            if (timeoutMs <= 0)
                timeoutMs = Timeout.Infinite;

            T output = default(T);

            var thread = new Thread(() =>
            {
                try
                {
                    // Any exception from the delegate is swallowed and leaves the default value,
                    // which is null for the string and DataSet overloads, so callers get an
                    // errored result instead of an exception.
                    output = collectFunc();
                }
                catch
                {
                    output = default(T);
                }
            });

            thread.Start();

            if (!thread.Join(timeoutMs))
            {
                // Thread didn't complete in time => terminate it
                thread.Abort();
                output = default(T);
            }

            return output;
        }
    }
}
