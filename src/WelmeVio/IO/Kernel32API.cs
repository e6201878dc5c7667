using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace WelmeVio.IO
{
    /// <summary>
    /// SetThreadExecutionState flags.
    /// </summary>
    [Flags]
    public enum ExecutionState : uint
    {
        ES_SYSTEM_REQUIRED = 0x00000001,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000
    }

    public enum ACLineStatus : byte
    {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SystemPowerStatus
    {
        public ACLineStatus LineStatus;
        public byte BatteryFlag;
        /// <summary>
        /// 0 to 100, or 255 where unknown.
        /// </summary>
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    /// <summary>
    /// kernel32 power, timer, link and copy functions. Where the system has no kernel32 each call
    /// fails the way the function reports failure (0, false or an invalid handle), and the copy
    /// is done by the runtime.
    /// </summary>
    public static class Kernel32API
    {
        public delegate void TimerAPCProc(IntPtr completionArgument, uint timerLowValue, uint timerHighValue);

        private static class Native
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern ExecutionState SetThreadExecutionState(ExecutionState flags);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetSystemPowerStatus(out SystemPowerStatus status);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern SafeWaitHandle CreateWaitableTimer(IntPtr timerAttributes, bool manualReset, string timerName);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWaitableTimer(SafeWaitHandle timer, [In] ref long dueTime, int period, TimerAPCProc completionRoutine, IntPtr completionArgument, bool resume);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CancelWaitableTimer(SafeWaitHandle timer);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, SYMBOLIC_LINK_FLAG flags);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CopyFileW")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool CopyFile(string existingFileName, string newFileName, bool failIfExists);
        }

        private static bool Missing(Exception e)
        {
            return e is DllNotFoundException || e is EntryPointNotFoundException;
        }

        /// <summary>
        /// Returns the earlier state, or 0 where it could not be set.
        /// </summary>
        public static ExecutionState SetThreadExecutionState(ExecutionState flags)
        {
            try { return Native.SetThreadExecutionState(flags); }
            catch (Exception e) when (Missing(e)) { return 0; }
        }

        public static bool GetSystemPowerStatus(out SystemPowerStatus status)
        {
            try { return Native.GetSystemPowerStatus(out status); }
            catch (Exception e) when (Missing(e)) { status = new SystemPowerStatus(); return false; }
        }

        public static SafeWaitHandle CreateWaitableTimer(IntPtr timerAttributes, bool manualReset, string timerName)
        {
            try { return Native.CreateWaitableTimer(timerAttributes, manualReset, timerName); }
            catch (Exception e) when (Missing(e)) { return new SafeWaitHandle(IntPtr.Zero, true); }
        }

        public static bool SetWaitableTimer(SafeWaitHandle timer, ref long dueTime, int period, TimerAPCProc completionRoutine, IntPtr completionArgument, bool resume)
        {
            try { return Native.SetWaitableTimer(timer, ref dueTime, period, completionRoutine, completionArgument, resume); }
            catch (Exception e) when (Missing(e)) { return false; }
        }

        public static bool CancelWaitableTimer(SafeWaitHandle timer)
        {
            try { return Native.CancelWaitableTimer(timer); }
            catch (Exception e) when (Missing(e)) { return false; }
        }

        public static bool CreateSymbolicLink(string symlinkFileName, string targetFileName, SYMBOLIC_LINK_FLAG flags)
        {
            try { return Native.CreateSymbolicLink(symlinkFileName, targetFileName, flags); }
            catch (Exception e) when (Missing(e)) { return false; }
        }

        /// <summary>
        /// Copies a file; false on failure, with the Win32 error left for GetLastWin32Error where
        /// kernel32 did the copy.
        /// </summary>
        public static bool CopyFileImpl(string existingFileName, string newFileName, bool failIfExists)
        {
            try
            {
                return Native.CopyFile(existingFileName, newFileName, failIfExists);
            }
            catch (Exception e) when (Missing(e))
            {
                try
                {
                    File.Copy(existingFileName, newFileName, !failIfExists);
                    return true;
                }
                catch (Exception copyError) when (copyError is IOException || copyError is UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }
    }
}
