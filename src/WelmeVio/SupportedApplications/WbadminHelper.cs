namespace WelmeVio.SupportedApplications
{
    using System;
    using System.IO;

    /// <summary>
    /// Windows Server Backup's command-line tool, wbadmin.exe, which bare-metal backups run.
    /// </summary>
    public static class WbadminHelper
    {
        /// <summary>
        /// Whether wbadmin.exe is in the system directory (the Windows Server Backup feature is
        /// installed).
        /// </summary>
        public static bool IsInstalled()
        {
            return File.Exists(Path.Combine(Environment.SystemDirectory, "wbadmin.exe"));
        }
    }
}
