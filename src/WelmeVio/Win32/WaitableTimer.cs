/*
 * Wraps a Win32 waitable timer so managed code can arm it for an absolute local time, optionally
 * repeating, and wait on it. CreateHandle creates the kernel timer on first use from Start or
 * WaitHandle, with Name and ManualReset as they are at that moment, so set both before either
 * call. Start converts DueTime to UTC file time and arms the timer, Cancel disarms it, and
 * WaitHandle exposes the same kernel handle through a ManualResetEvent. Dispose releases the timer
 * handle.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using WelmeVio.IO;
using System.Diagnostics;

namespace WelmeVio.Win32
{
    // WaitableTimer
    // "The waitable timer object is a synchronization object."
    public sealed class WaitableTimer : IDisposable
    {
        private object _timerHandleLock = new object();
        private SafeWaitHandle _timerHandle;
        private DateTime _dueTime;
        private object _waitHandleLock = new object();
        /// <summary>
        /// Declared volatile so the unlocked first check in WaitHandle sees a fully published
        /// event.
        /// </summary>
        private volatile ManualResetEvent _waitHandle;
        private bool _isTimerSet;
        /// <summary>
        /// Creates an unnamed, auto-reset timer.
        /// </summary>
        public WaitableTimer() : this(null, false/* AutoReset */)
        {
        }

        public WaitableTimer(string name, bool manualReset)
        {
            // DueTime must be set to a later time before Start, because MinValue is earlier than
            // 1601 and ToFileTimeUtc throws for it.
            DueTime = DateTime.MinValue;

            Name = name;
            ManualReset = manualReset;
        }

        ~WaitableTimer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Null until CreateHandle has run, and null again after Dispose.
        /// </summary>
        public SafeWaitHandle Handle
        {
            get
            {
                return _timerHandle;
            }
        }

        public String Name
        {
            get;
            set;
        }

        public Boolean ManualReset
        {
            get;
            set;
        }

        public DateTime DueTime
        {
            get
            {
                
                return _dueTime;
            }

            set
            {
                
                _dueTime = value;
            }
        }

        public Boolean IsPeriodic
        {
            get;
            set;
        }

        /// <summary>
        /// The repeat interval in milliseconds, as SetWaitableTimer takes it. It is only used when
        /// IsPeriodic is true.
        /// </summary>
        public Int32 Period
        {
            get;
            set;
        }

        /// <summary>
        /// Passed as the resume flag of SetWaitableTimer, which asks Windows to wake the system
        /// when the timer fires.
        /// </summary>
        public Boolean Resume
        {
            get;
            set;
        }

        /// <summary>
        /// Applies only when Resume is set and the platform answers ERROR_NOT_SUPPORTED. If false,
        /// Start writes a trace line and carries on; if true, Start throws.
        /// </summary>
        public Boolean ThrowWhenResumingIsNotSupported
        {
            get;
            set;
        }

        /// <summary>
        /// Uses a double-checked lock. The event's handle is replaced by the timer's handle, so
        /// waiting on this WaitHandle waits on the timer itself.
        /// </summary>
        public WaitHandle WaitHandle
        {
            get
            {
                if (_waitHandle == null)
                {
                    lock (_waitHandleLock)
                    {
                        if (_waitHandle == null)
                        {
                            ManualResetEvent waitHandle = new ManualResetEvent(false);

                            CreateHandle();

                            waitHandle.SafeWaitHandle = Handle;
                            _waitHandle = waitHandle;
                        }
                    }
                }

                return _waitHandle;
            }
        }

        public bool IsTimerSet
        {
            get
            {
                return _isTimerSet;
            }
        }

        public void Start()
        {
            //
            // Check whether timer exists and create if it doesn't
            //
            CreateHandle();

            //
            // Convert the due time to a UTC file time.
            // File time is the number of 100 nanosecond intervals since January 1, 1601 (UTC).
            //
            Int64 dueTime = DueTime.ToFileTimeUtc();

            Boolean success = false;
            // A positive file time makes the due time absolute. A period of 0 arms the timer for a
            // single shot.
            if (IsPeriodic)
            {
                success = Kernel32API.SetWaitableTimer(_timerHandle, ref dueTime, Period, null, IntPtr.Zero, Resume);
            }
            else
            {
                success = Kernel32API.SetWaitableTimer(_timerHandle, ref dueTime, 0, null, IntPtr.Zero, Resume);
            }

            // Resume feature is available only in WinXP Service Pack 2 and Windows Server 2003
            if (!success)
            {
                // The parameterless Win32Exception takes the last Win32 error left by
                // SetWaitableTimer, so it must be built before any other native call.
                Win32Exception exception = new Win32Exception();

                if (Resume && exception.NativeErrorCode == 50/*ERROR_NOT_SUPPORTED*/ && !ThrowWhenResumingIsNotSupported)
                {
                    Trace.WriteLine("Resuming the system by Waitable Timer is not supported.");
                }
                else
                {
                    throw exception;
                }
            }

            // Also reached when an unsupported resume is tolerated, so IsTimerSet reads true even
            // though the call reported failure.
            _isTimerSet = true;
        }

        public void Cancel()
        {
            // Cleared before the native call, so it reads false even if CancelWaitableTimer fails
            // and throws. If no handle exists yet, Cancel does nothing else.
            _isTimerSet = false;

            if (_timerHandle != null && !Kernel32API.CancelWaitableTimer(_timerHandle))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// The finalizer calls this with false, which releases nothing here. In that case the
        /// SafeWaitHandle's own finalization covers the handle.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                //
                // Release any managed resources
                //
                if (_timerHandle != null)
                {
                    _timerHandle.Dispose();
                    _timerHandle = null;
                }
            }
        }

        /// <summary>
        /// Creates the timer only once, so later changes to Name or ManualReset have no effect on a
        /// timer that already exists.
        /// </summary>
        private void CreateHandle()
        {
            if (_timerHandle == null)
            {
                _timerHandle = Kernel32API.CreateWaitableTimer(IntPtr.Zero, ManualReset, Name);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
