namespace WelmeVio.SupportedApplications
{
    using WelmeVio.Win32;
    using Microsoft.Win32;


    /// <summary>
    /// Global Performance settings usually set with Set-WBBackupTarget or with wbadmin.exe
    /// 
    /// However, for some reason Set-WBBackupTarget cannot turn on VssCopyBackup, which
    /// dramatically speeds up the backup.  Additionally both Set-WBBackupTarget and
    /// wbadmin.exe will remove settings that are not in their preferences.  So if you turn on
    /// VssCopyBackup on the machine with wbadmin.exe and then use Set-WBBackupTarget to set
    /// InitialBackupType = 2, VssCopyBackup gets turned off.
    /// 
    /// Also, USN Journal Reading is turned on by default and the only way to turn it off is to
    /// make a Group Policy Registry change.  {Computer Settings, Windows Settings, Registry}
    /// 
    /// HKLM, Software\Microsoft\Windows\CurrentVersion\Windows Block Level Backup, OverallPerformanceSetting
    /// </summary>
    public static class WbadminGlobalSettings
    {
        private static readonly string WindowsBlockLevelBackupKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Windows Block Level Backup";
        private static readonly string OverallPerformanceSettings = "OverallPerformanceSetting";

        /// <summary>
        /// Reads and writes OverallPerformanceSetting under HKLM; both directions swallow every
        /// exception, so this never throws.
        /// </summary>
        public static BackupType BackupType
        {
            get
            {
                try
                {
                    // The stored integer is cast directly, so a number with no matching BackupType
                    // member still comes back without error. A missing key, missing value or
                    // denied access yields unknown.
                    return (BackupType)RegistryKeyEx.GetIntValue(RegistryHive.LocalMachine, WindowsBlockLevelBackupKey, OverallPerformanceSettings);
                }
                // We are in a situation where we really can't care too much and just want to get back the default option.  No need for logging here.
                catch
                {
                }

                return BackupType.unknown;
            }
            set
            {
                // unknown is only the read-side failure marker, so assigning it leaves the
                // registry untouched.
                if (value == BackupType.unknown)
                {
                    return;
                }

                try
                {
                    // Write failures are swallowed and callers cannot tell whether the value was
                    // stored; read it back if that matters.
                    RegistryKeyEx.SetIntValue(RegistryHive.LocalMachine, WindowsBlockLevelBackupKey, OverallPerformanceSettings, (int)value);
                }
                // We are in a situation where we really can't care too much and just want to get back the default option.  No need for logging here.
                catch
                {
                }
            }
        }
    }
}
