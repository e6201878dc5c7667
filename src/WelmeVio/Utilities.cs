/*
 * Provides a disposable base class for remotable objects, two TimeSpan scaling extensions and a
 * helper that shortens an app domain's friendly name. Dispose and the finalizer both go through
 * Dispose(bool), which runs Cleanup(bool) at most once; Cleanup(bool) records the disposing flag
 * and then calls the parameterless Cleanup that subclasses override.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace WelmeVio
{
    [Serializable]
    abstract public class ContextBoundDisposableObject : MarshalByRefObject, IDisposable
    {
        bool disposed = false;
        bool _disposing = false;

        protected bool Disposed
        {
            get { return this.disposed; }
        }

        protected bool Disposing
        {
            get { return _disposing; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Cleanup()
        {
        }

        /// <summary>
        /// The flag is checked again under a lock on this object, so concurrent callers and the
        /// finalizer run Cleanup once; disposed is set only after Cleanup returns, so if Cleanup
        /// throws, a later call runs it again.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                lock (this)
                {
                    if (!this.disposed)
                    {
                        this.Cleanup(disposing);
                        this.disposed = true;
                        System.GC.SuppressFinalize(this);
                    }
                }
            }
        }

        protected virtual void Cleanup(bool disposing)
        {
            // Stored before Cleanup runs so overrides can read Disposing to tell an explicit
            // Dispose (true) from finalization (false).
            this._disposing = disposing;

            this.Cleanup();
        }

        /// <summary>
        /// Runs with disposing false, and only if Dispose has not already called SuppressFinalize.
        /// </summary>
        ~ContextBoundDisposableObject()
        {
            this.Dispose(false);
        }

        protected void ExceptionIfDisposed()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("Object is already disposed");
            }
        }

    }

    public static class TimeSpanEx
    {
        public static TimeSpan MultiplyBy(this TimeSpan timeSpan, int multiplier)
        {
            // Scales in ticks: 1.5 s (15,000,000 ticks) times 3 gives 45,000,000 ticks, which is
            // 4.5 s.
            return TimeSpan.FromTicks(timeSpan.Ticks * multiplier);
        }

        public static TimeSpan MultiplyBy(this TimeSpan timeSpan, double multiplier)
        {
            // Convert.ToInt64 rounds to the nearest tick, half to even: 3 ticks times 0.5 gives
            // 1.5, which becomes 2.
            return TimeSpan.FromTicks(Convert.ToInt64(Convert.ToDouble(timeSpan.Ticks) * multiplier));
        }
    }

    [Serializable]
    public class AppDomainEx
    {
        /// <summary>
        /// Returns the friendly name of the appdomain, reduced to the file name when it is a path
        /// </summary>
        public static string GetReallyFriendlyName(AppDomain appDomain)
        {
            // A null argument means the current app domain.
            string s = (appDomain ?? System.AppDomain.CurrentDomain).FriendlyName;
            // A name with no colon or backslash is returned unchanged; otherwise C:\apps\host.exe
            // becomes host.exe.
            if (s.IndexOfAny(new[] { ':', '\\' }) == -1) { return (s); }
            return Path.GetFileName(s);
        }
    }
}
