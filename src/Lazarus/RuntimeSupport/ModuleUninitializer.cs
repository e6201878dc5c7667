/*
 * Keeps one shared stack of EventHandlers and runs them when the application domain unloads or the
 * process exits. The static constructor creates the lock and then the instance, whose constructor
 * hooks SingletonDomainUnload to both AppDomain events. AddHandler pushes under that lock, and the
 * unload handler invokes the stack under the same lock. Handlers run newest first: after adding A
 * and then B, B runs before A.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

#pragma warning disable 109

namespace RuntimeSupport
{
    internal class ModuleUninitializer : Stack
    {
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // lockTaken tells the finally block whether Enter actually acquired the lock, so Exit
            // never runs on a lock this thread doesn't hold.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // PrepareDelegate readies the handler ahead of time, so it can later run inside
                // the constrained region at unload.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler domainUnload = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += domainUnload;
            AppDomain.CurrentDomain.ProcessExit += domainUnload;
        }
        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Handlers must not call AddHandler, because a push would change the stack
                // mid-enumeration and the enumerator would throw. A handler that throws stops the
                // rest from running, but finally still releases the lock.
                foreach (EventHandler handler in this)
                {
                    handler.Invoke(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}

#pragma warning restore 109
