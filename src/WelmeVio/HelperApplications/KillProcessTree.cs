using System;
using System.Diagnostics;
using System.Management;

using WelmeVio.Logging;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Used to kill a given process and any child process started from it.
    /// </summary>
    public static class KillProcessTree
    {
        /// <summary>
        /// Kills a given process and all of its children.
        /// </summary>
        /// <param name="pid">Process ID of the process to kill.</param>
        public static void KillProcessAndChildren(int pid)
        {
            // PID 0 is never a real child process, so it is skipped rather than walked or killed.
            if (pid == 0)
            {
                return;
            }

            try
            {
                // Children are killed before the parent, recursing depth first, so the whole tree
                // under pid is ended first.
                var searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid);
                var moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
                }
            }
            catch (Exception ex)
            {
                // A failed WMI query is logged and the parent is still killed below.
                EventLog.LogError(ErrorLevel.Error, "KillProcessTree", "KP1", "Error killing procss tree.", ex);
            }

            try
            {
                // A process that has already gone makes GetProcessById throw ArgumentException,
                // which is ignored.
                var proc = Process.GetProcessById(pid);
                if (!proc.HasExited)
                {
                    proc.Kill();
                }
            }
            catch (ArgumentException)
            {
            }
        }
    }
}
