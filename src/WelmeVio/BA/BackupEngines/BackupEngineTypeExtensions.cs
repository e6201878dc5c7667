/*
 * Translates between the file catalogue's backup engine kinds and this module's BackupEngineType,
 * and derives the licensing capability flag that each engine kind needs. The two translation
 * switches mirror each other, so any kind listed in both comes back unchanged after a round trip.
 * GetBACapabilities takes only the module's own kind, so a catalogue value must first go through
 * GetBABackupEngineType.
 */
using WelmeVio.BA.Licensing;
using WelmeVio.FileCatalogue.BackupManagement;
using FBackupEngineType = WelmeVio.FileCatalogue.BackupManagement.BackupEngineType;

namespace WelmeVio.BA.BackupEngines
{
    public static class BackupEngineTypeExtensions
    {
        /// <summary>
        /// Maps each listed catalogue kind to exactly one engine. Unknown, or any kind not listed,
        /// falls through to INVALID, so an INVALID result means the catalogue kind has no engine
        /// here.
        /// </summary>
        public static BackupEngineType GetBABackupEngineType(this FBackupEngineType fcType)
        {
            switch (fcType)
            {
                case (FBackupEngineType.Cloud):
                    return BackupEngineType.CloudCityEngine;
                case (FBackupEngineType.FileCopy):
                    return BackupEngineType.FileCopyEngine;
                case (FBackupEngineType.Imaging):
                    return BackupEngineType.WinImageEngine;
                case (FBackupEngineType.Lazarus):
                    return BackupEngineType.LazarusEngine;
                case (FBackupEngineType.Mailbox):
                    return BackupEngineType.ExmergeEngine;
                case (FBackupEngineType.NTBackup):
                    return BackupEngineType.NTBackupEngine;
                case (FBackupEngineType.Rsync):
                    return BackupEngineType.RsyncEngine;
                case (FBackupEngineType.SQL):
                    return BackupEngineType.MSSQLEngine;
                case FBackupEngineType.Zip:
                    return BackupEngineType.ZIPEngine;
                default:
                    return BackupEngineType.INVALID;
            }
        }

        /// <summary>
        /// Inverse of GetBABackupEngineType; keep both switches in step so a round trip returns the
        /// starting kind. SharePointEngine has no catalogue kind and comes back as Unknown.
        /// </summary>
        public static FBackupEngineType GetFCBackupEngineType(this BackupEngineType baType)
        {
            switch (baType)
            {
                case (BackupEngineType.CloudCityEngine):
                    return FBackupEngineType.Cloud;
                case (BackupEngineType.FileCopyEngine):
                    return FBackupEngineType.FileCopy;
                case (BackupEngineType.WinImageEngine):
                    return FBackupEngineType.Imaging;
                case (BackupEngineType.LazarusEngine):
                    return FBackupEngineType.Lazarus;
                case (BackupEngineType.ExmergeEngine):
                    return FBackupEngineType.Mailbox;
                case (BackupEngineType.NTBackupEngine):
                    return FBackupEngineType.NTBackup;
                case (BackupEngineType.RsyncEngine):
                    return FBackupEngineType.Rsync;
                case (BackupEngineType.MSSQLEngine):
                    return FBackupEngineType.SQL;
                case BackupEngineType.ZIPEngine:
                    return FBackupEngineType.Zip; 
                // INVALID also lands here. For example, GetBABackupEngineType(Unknown) gives
                // INVALID, and translating that back gives Unknown again, so the unmapped case
                // also survives a round trip.
                default:
                    return FBackupEngineType.Unknown;
            }
        }

        /// <summary>
        /// Starts from None and ORs in exactly one capability per case, so the result is whatever
        /// single flag the switch picks for this engine kind.
        /// </summary>
        public static BACapabilities GetBACapabilities(this BackupEngineType engineType)
        {
            var engCaps = BACapabilities.None;
            switch (engineType)
            {
                case BackupEngineType.FileCopyEngine:
                    engCaps |= BACapabilities.FileReplication;
                    break;
                case BackupEngineType.NTBackupEngine:
                    engCaps |= BACapabilities.ImagingNtbackup;
                    break;
                // WinImageEngine asks for the same ImagingNtbackup flag as NTBackupEngine, so the
                // capability alone cannot tell these two engines apart.
                case BackupEngineType.WinImageEngine:
                    engCaps |= BACapabilities.ImagingNtbackup;
                    break;
                case BackupEngineType.LazarusEngine:
                    engCaps |= BACapabilities.ERImagingClassic;
                    break;
                case BackupEngineType.CloudCityEngine:
                    engCaps |= BACapabilities.Cloud;
                    break;
                case BackupEngineType.ExmergeEngine:
                    engCaps |= BACapabilities.ExchangeMailbox;
                    break;
                case BackupEngineType.MSSQLEngine:
                    engCaps |= BACapabilities.SQL;
                    break;
                // SharePointEngine is gated by the Cloud flag, the same one CloudCityEngine uses,
                // even though it has no catalogue kind of its own.
                case BackupEngineType.SharePointEngine:
                    engCaps |= BACapabilities.Cloud;
                    break;
                case BackupEngineType.RsyncEngine:
                    engCaps |= BACapabilities.RSync;
                    break;
                case BackupEngineType.ZIPEngine:
                    engCaps |= BACapabilities.Zip;
                    break;
                // Any kind without its own case, INVALID included, yields Standalone rather than
                // None.
                default:
                    engCaps |= BACapabilities.Standalone;
                    break;
            }
            return engCaps;
        }
    }
}
