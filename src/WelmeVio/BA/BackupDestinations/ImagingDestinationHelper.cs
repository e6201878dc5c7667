/*
 * Builds the media-usage report section for image-based backup destinations. The overloads pass
 * their work down to one core builder. The destination-based forms first require the destination
 * to expose a destination path, and the fullest of them also an imaging interface. Missing
 * arguments get a header made from the destination path and a default size function. The core
 * builder reads capacity and used space for the path and asks the size function for this backup's
 * size. DestinationActions then adds per-version content and an almost-full condition, and the
 * section is marked successful.
 */
using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.FileCatalogue;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupDestinations
{
    public static class ImagingDestinationHelper
    {
        /// <summary>
        /// Formats the destination path into the default header format. It then continues through
        /// the overload with the default size function, which reaches the full overload where the
        /// path check is repeated.
        /// </summary>
        public static MediaUsageSection GetMediaUsage(BackupDestination dest, string[] backupVersions)
        {
            var destWithDestinationPath = dest as IBackupDestinationWithDestinationPath;
            if (destWithDestinationPath == null)
            {
                throw new InvalidOperationException("destWithDestinationPath");
            }
            string path = destWithDestinationPath.DestinationPath;

            return GetMediaUsage(dest, string.Format(MediaUsageSection.lsDefaultHeaderFormat, path), backupVersions);
        }

        public static MediaUsageSection GetMediaUsage(BackupDestination dest, string reportHeader, string[] backupVersions)
        {
            // The default size function measures the backup on the medium at the given path under
            // this machine's name.
            return GetMediaUsage(dest, reportHeader, backupVersions, 
                path => DestinationActions.Helper_WinImage_GetBackupSizeOnMedium(path,
                    Environment.MachineName));
        }

        /// <summary>
        /// Throws InvalidOperationException unless the destination implements both the
        /// destination-path interface and the imaging interface. It builds the section from the
        /// destination's own warning threshold and path. It then adds the use-all-space flag and
        /// the space taken by older versions.
        /// </summary>
        public static MediaUsageSection GetMediaUsage(BackupDestination dest, string reportHeader, string[] backupVersions,
            Func<String,UInt64> funcGetBackupSize)
        {
            var destWithDestinationPath = dest as IBackupDestinationWithDestinationPath;
            if (destWithDestinationPath == null)
            {
                throw new InvalidOperationException("destWithDestinationPath");
            }
            var destImaging = dest as IBackupDestinationForImaging;
            if (destImaging == null)
            {
                throw new InvalidOperationException("destImaging");
            }
            string path = destWithDestinationPath.DestinationPath;

            // The imaging flag and the older-version usage are set only after the core builder has
            // added its almost-full condition and status.
            var usage = GetMediaUsage(dest.MediaUsageWarningThreshold,
                path, reportHeader, backupVersions, funcGetBackupSize);
            usage.UseAllAvailableSpaceActive = destImaging.UseAllAvailableSpaceActive;
            //Obtain version sizes
            usage.SetOldBackupsUsageFromVSS(path);

            return usage;
        }

        public static WinImageMediaUsageSection GetMediaUsage(
            uint mediaUsageWarningThreshold,
            string destinationPath, string reportHeader,
            string[] backupVersions)
        {
            return GetMediaUsage(mediaUsageWarningThreshold, destinationPath, reportHeader, backupVersions,
                path => DestinationActions.Helper_WinImage_GetBackupSizeOnMedium(path,
                    Environment.MachineName));
        }

        public static WinImageMediaUsageSection GetMediaUsage(
            uint mediaUsageWarningThreshold,
            string destinationPath, string reportHeader,
            string[] backupVersions, Func<String, UInt64> funcGetBackupSize)
        {
            //Only for imaging-based destinations

            if (funcGetBackupSize == null) throw new ArgumentNullException("funcGetBackupSize");
            // A new section is filled on every call, and nothing here is cached between calls.
            WinImageMediaUsageSection retval = new WinImageMediaUsageSection();
            retval.MediaUsageWarningThreshold = mediaUsageWarningThreshold;
            retval.Header = reportHeader;
            // Capacity and used space describe the whole volume holding the destination path, not
            // the backup alone.
            retval.Capacity = WelmeVio.IO.Drive.GetDiskTotalSpace(destinationPath);
            retval.Used = WelmeVio.IO.Drive.GetDiskUsedSpace(destinationPath);
            retval.HasCompression = false;

            // Only this backup's size on the medium is measured here. The volumes-backed-up figure
            // therefore reuses the same value, and compression is always reported as off.
            retval.ThisBackupSizeOnMedium = funcGetBackupSize(destinationPath);
            retval.VolumesBackedUpSize = retval.ThisBackupSizeOnMedium; 

            DestinationActions.Helper_AddMediaUsageContentForImaging(retval, backupVersions);

            DestinationActions.Helper_WinImage_AddMediaAlmostFullConditionIfRequired(retval, mediaUsageWarningThreshold);
            
            // The status is assigned after the almost-full check, so the returned section reads
            // Success even when that check added a condition.
            retval.Status = BackupReportStatus.Success;

            return retval;
        }
    }
}
