/*
 * Coordinates one producer and many consumers through a lock, a manual-reset event and a handler
 * list. Setting Value completes the object and signals the event, which releases
 * WaitForValueFiveMins callers. The setting thread then runs any queued handlers.
 * RaiseOrAddHandlerOnce either queues a handler or, after completion, runs it at once. ResetValue,
 * used by subclasses, clears the value, state and event but leaves any queued handlers in place.
 */
using System;
using WelmeVio.Functional;
using WelmeVio.Logging;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WelmeVio.Globalization;
using WelmeVio.Software;

namespace WelmeVio.BA.IO.RecoveryType
{
    /// <summary>
    /// A value set by one thread and awaited by others; it moves to Completed once and releases
    /// waiters and queued handlers together (until a reset puts it back to unset).
    /// </summary>
    public class BareMetalVolumesInfoObject<T>
    {
        public BareMetalVolumesInfoObject()
            : this(default(T))
        {

        }

        public BareMetalVolumesInfoObject(T initialValue)
        {
            _value = initialValue;
        }

        public BareMetalVolumesInfoObjectState State
        {
            get
            {
                lock (_syncLock)
                {
                    return _state;
                }
            }
        }

        public void ChangeStateToInProgress()
        {
            lock (_syncLock)
            {
                _state = BareMetalVolumesInfoObjectState.InProgress;
            }
        }

        public T Value
        {
            get
            {
                lock (_syncLock)
                {
                    return _value;
                }
            }

            set
            {
                List<Action> onValueSet = null;

                lock (_syncLock)
                {
                    // A second set throws until ResetValue moves the state away from Completed.
                    if (_state == BareMetalVolumesInfoObjectState.Completed)
                    {
                        throw new System.InvalidOperationException("Can be set once only");
                    }
                        
                    // A null value keeps the current value but still completes the object and
                    // releases waiters. For a non-nullable value type T this check is always true.
                    if (value != null)   // null means calling thread is bailing out
                    {
                        _value = value;
                    }

                    if (_handlers.Count > 0)
                    {
                        // Handlers are copied and cleared under the lock and run after it is
                        // released, on the setting thread, so they do not hold the lock while they
                        // run and each queued handler runs once.
                        onValueSet = new List<Action>(_handlers);
                        _handlers.Clear();
                    }

                    _state = BareMetalVolumesInfoObjectState.Completed;
                }
                // The event is signalled only after the state is Completed and the value stored,
                // so a released waiter reads the new value.
                _setEvent.Set();

                if (onValueSet != null)
                {
                    onValueSet.ForAll(h => h());
                }
            }
        }

        /// <summary>
        /// Back to how the constructor left it: not set, holding initialValue, waiters blocked.
        /// </summary>
        protected void ResetValue(T initialValue)
        {
            lock (_syncLock)
            {
                _value = initialValue;
                _state = BareMetalVolumesInfoObjectState.None;
                // Resetting the event makes later waits block again until the next set.
                _setEvent.Reset();
            }
        }

        public virtual bool WaitForValueFiveMins([CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            // Returns false after five minutes without a set; if the value is already set, it
            // returns true at once.
            bool completed = _setEvent.WaitOne(TimeSpan.FromMinutes(5));
            if (!completed)
            {
                LoggingHelper.LogDebug(this, String.Format("{0}: timed out waiting for value (5 min)", GetType().Name), callerMember, callerLine);
            }

            return completed;
        }

        public void RaiseOrAddHandlerOnce(Action handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            bool stateIsCompleted = false;
            lock (_syncLock)
            {
                stateIsCompleted = _state == BareMetalVolumesInfoObjectState.Completed;
                // Duplicates are found by delegate equality, so the same method on the same target
                // is queued only once. The check and the add share the lock, so a concurrent set
                // either sees the handler in the list or this call sees Completed.
                if (!stateIsCompleted && !_handlers.Contains(handler))
                {
                    _handlers.Add(handler);
                }
            }
            // After completion the handler is never stored and runs immediately on the caller's
            // thread, so every call after completion runs it again.
            if (stateIsCompleted)
            {
                handler();
            }
        }

        private T _value;
        private BareMetalVolumesInfoObjectState _state;
        private readonly List<Action> _handlers = new List<Action>();
        private readonly object _syncLock = new object();
        private readonly ManualResetEvent _setEvent = new ManualResetEvent(false);
    }
}
