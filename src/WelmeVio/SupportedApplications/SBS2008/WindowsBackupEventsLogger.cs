namespace WelmeVio.SupportedApplications.SBS2008
{
    /// <summary>
    /// Ids of the Windows Backup (Microsoft-Windows-Backup) events that the Small Business Server
    /// 2008/2011 console reads to show the state of the server's backups.
    /// </summary>
    public static class WindowsBackupEventsLogger
    {
        public const string ProviderName = "Microsoft-Windows-Backup";

        /// <summary>The backup operation has started.</summary>
        public const int eventidBACKUP_START_EVENT = 1;
        /// <summary>The backup operation has finished successfully.</summary>
        public const int eventidBACKUP_SUCCESS_EVENT = 4;
        /// <summary>The backup operation has stopped (finished, whatever its result).</summary>
        public const int eventidBACKUP_STOPPED_EVENT = 14;
    }
}
