/*
 * Adapts the most-recent-full fixed scheme to FTP. The engine-capabilities constructor installs an
 * FTP backup cache. Customised schedule instances are linked to a new FTPLocation without an
 * extension being added to their path.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPMostRecentFull : FixedMostRecentFull, IFTPScheme
    {
        public FTPMostRecentFull(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) 
        {
            cache = new FTPBackupCache();
            // With the count-based type, five backups are kept. The day limit and the
            // 1,000,000,000-byte size limit are set as well, for when the cache type is changed.
            cache.Type = BackupCacheType.KeepNumberOfBackups;
            cache.NumberOfBackupsToKeep = 5;
            cache.NumberOfDaysToKeep = 5;
            cache.SizeOfCache = 1000000000; //1GB
        }

        public FTPMostRecentFull(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            si.LinkedGenericMedium = ftpLocation;
        }

    }
}
