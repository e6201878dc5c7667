using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.CryptoSafeGuard
{
    /// <summary>
    /// Process names allowed to write to protected paths, grouped by purpose.
    /// </summary>
    public static class ProtectorAllowedApps
    {
        /// <summary>
        /// additional entries added when version is upgraded (ProtectorHelper)
        /// </summary>
        private static readonly Dictionary<int, List<string>> whitelistUpgrades = new Dictionary<int, List<string>>
        {
            { 1, new List<string> { "vm-instant-boot.exe" } },
            { 2, new List<string> { "ZipRestoreFileNameMapper.exe" } },
            { 3, new List<string> { "VMInstantBootUI.exe" } },
            // Windows Defender
            { 4, new List<string> { "MsMpEng.exe", "vmwp.exe", "vmms.exe" } }
        };

        /// <summary>
        /// Returns the apps added by each upgrade step above oldVersion and up to newVersion; e.g.
        /// 0 to 2 yields the entries for keys 1 and 2.
        /// </summary>
        public static List<string> GetWhitelistUpgrades(int oldVersion, int newVersion)
        {
            // Negative versions or a downgrade are rejected rather than silently returning
            // nothing.
            if (oldVersion < 0 || newVersion < 0 || newVersion < oldVersion)
            {
                throw new ArgumentException(String.Format("oldVersion/newVersion must be >= 0; newVersion must be >= oldVersion ({0} => {1})", oldVersion, newVersion));
            }

            if (oldVersion == newVersion)
            {
                return new List<string>();
            }

            // Order follows dictionary enumeration; callers merge with Union, so order and
            // duplicates do not matter there.
            return whitelistUpgrades.Where(u => u.Key > oldVersion && u.Key <= newVersion).SelectMany(u => u.Value).ToList();
        }

        /// <summary>
        /// perpetual entries for all filters
        /// </summary>
        public static readonly List<string> Perpetual = new List<string>
        {
            // synchronizes application-level file writes, i.e. NTFS journal
            "BAExecutorWinApp.exe",
            // used by WBEngine to back up and restore a full volume (note WinLogon is the GUI to this)
            // also Hyper-V VSS backups use this to scratch away for backup paths when VHD is managed by VSS
            "wbengine.exe",
            // used by backuppath:GRTVHD to update GRT VHD (via RemountVHD.bat script)
            "GRT.exe",
            // whitelisted when restoring files over an open shielded file
            "prinerex.exe",
            // SQL writer is used by WBEngine (and VSS) to back up SQL data
            "sqlservr.exe",
            // wbadmin is used to back up
            "wbadmin.exe",
            // whitelisted when restoring store virtual machines
            "vm-instant-boot.exe",
            // whitelisted when restoring Hyper-V virtual machines
            "ZipRestoreFileNameMapper.exe",
            // whitelisted when restoring Hyper-V virtual machines - not needed anymore, keep until next upgrade (version >= 4?)
            "VMInstantBootUI.exe",
            // Windows Defender
            "MsMpEng.exe", "vmwp.exe", "vmms.exe"
        };

        /// <summary>
        /// Temporary entries needed when running a backup or accessing a destination (checking free space, initializing)
        /// and removed right afterwards, in order to minimize any potential security breaches
        /// </summary>
        public static readonly List<string> BackupOrDestinationCheck = new List<string>
        {
            // diskpart and VDS (Virtual Disk Service) are used to check limit destinations
            "diskpart.exe",
            "vds.exe"
        };

        /// <summary>
        /// list of configuration files (entirely for worst-case safety)
        /// </summary>
        public static readonly List<string> ConfigurationFiles = new List<string>
        {
            "PrineRex.exe",
            "PrineRexManualLauncher.exe",
            "PrineRexRestore.exe",
            "PrineRexService.exe",
            "PrineRexUpdateService.exe",
            "BAExchPlugIn.exe",
            "BAExecutorWinApp.exe",
            "BitLockerPrepare.exe",
            "CloudTest.exe",
            "CopyAssist.exe",
            "WelmeVio.Ransomware.CryptoDetector.exe",
            "Diagnostics.exe",
            "DiskUsage.exe",
            "exbackup.exe",
            "exbackuprestorewrapper.exe",
            "GRT.exe",
            "IEPrinter.exe",
            "LicenseManager.exe",
            "MountToolUI.exe",
            "RecoverAssistBuilder.exe",
            "RestoreReportViewer.exe",
            "SettingsMigrator.exe",
            "spm.exe",
            "SQLRestore.exe",
            "TapeRestore.exe",
            "TapeRestoreUI.exe",
            "TestID.exe",
            "UninstallComponents.exe",
            "UpdateTool.exe",
            "UpgraderV4.exe",
            "VSSCopy.exe",
            "Zip64Unzip.exe",
            "ZipRestoreFileNameMapper.exe",
            // plugins (HV/SQL/...)
            "sqlservr.exe",
            // used to back up what needs backing up
            "wbengine.exe",
            // used to access what needs accessing
            "wbadmin.exe",
            // whitelisted when restoring store virtual machines
            "vm-instant-boot.exe",
            // whitelisted when restoring Hyper-V virtual machines (not needed anymore)
            "VMInstantBootUI.exe"
        };
    }
}
