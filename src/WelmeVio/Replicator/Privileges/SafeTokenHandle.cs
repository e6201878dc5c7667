/*
 * Owns a native Win32 handle and closes it with CloseHandle when the SafeHandle is released; zero
 * and -1 count as invalid and are never closed.
 */
using System;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using Microsoft.Win32.SafeHandles;
namespace WelmeVio.Replicator.Privileges
{
    sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [SuppressUnmanagedCodeSecurity,
         ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success),
         DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// The parameterless constructor lets the interop marshaler create the wrapper when a
        /// P/Invoke returns this type.
        /// </summary>
        private SafeTokenHandle() : base(true) { }
        internal SafeTokenHandle(IntPtr handle)
                  : base(true) { this.SetHandle(handle); }
        /// <summary>
        /// Each access returns a new wrapper around zero, which is invalid, so releasing it never
        /// calls CloseHandle.
        /// </summary>
        internal static SafeTokenHandle InvalidHandle
        { get { return new SafeTokenHandle(IntPtr.Zero); } }

        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }
}
