/*
 * Adds CBFS encryption on top of a destination's own mount. DoMount takes the successful base
 * result and, when an encryption directory and a readable password are available, acquires a CBFS
 * handler and marks the result as needing an unmount. DoUnmount releases that handler. Mount
 * failures become errored results with a Critical condition on every report section. GetMediaUsage
 * builds a disk-usage report section for destinations that expose a path.
 */
using System;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using System.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.Logging;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.DependencyInjection;
using Ninject;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.Win32;
using WelmeVio.IO;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.FileCatalogue;

namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
    public static class LazarusDestinationHelper
    {
        /// <summary>
        /// Precondition: baseResult must exist and have succeeded, or this throws. cbfsHandler is
        /// set to null first, so the out value is defined on every return.
        /// </summary>
        public static MountResult DoMount(MountResult baseResult, IBackupDestinationWithDestinationPath destination, MountOptions options, out ICBFSConnectHandler cbfsHandler)
        {
            cbfsHandler = null;
            if (baseResult == null || !baseResult.Success) throw new InvalidOperationException($"{nameof(baseResult)} is not configured.");

            // We use pre-computed directory because presently is not possible to mount SMB shares from background thread and we need to establish the mapping in GUI thread.
            string EncryptionBackupDirectory = destination.GetEncryptionBackupDirectory();

            // With no encryption directory, the base result is returned unchanged and no handler
            // is acquired. In this case options may be null.
            if (string.IsNullOrEmpty(EncryptionBackupDirectory))
            {
                return baseResult;
            }

            if (!Directory.Exists(EncryptionBackupDirectory))
            {
                // options is checked only on the paths that use it.
                if (options == null) throw new ArgumentNullException($"{nameof(options)}");

                string lsFailedToAccess = $"Backup directory is not accessible: {EncryptionBackupDirectory}";
                // Logged under code "D013"; each report section then gets a Critical destination
                // I/O condition.
                EventLog.LogError(ErrorLevel.Error, $"{nameof(LazarusDestinationHelper)}.{nameof(DoMount)}", "D013", lsFailedToAccess);
                foreach (var sec in options.Report)
                {
                    sec.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.LAZARUS_ENGINE_IO_DESTINATION_ERROR, lsFailedToAccess));
                }
                return MountResult.GetErroredResult(lsFailedToAccess);
            }

            try
            {
                // Encryption starts only when the password can be read and is obtained. Otherwise
                // the method falls through with a null handler and returns the base result.
                if (!destination.IsEncryptionPasswordUnableToBeRead() && destination.TryGetEncryptionPassword(out string encryptionPassword))
                {
                    if (options == null) throw new ArgumentNullException($"{nameof(options)}");

                    IBackupEncryptionManager cbfsManager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();

                    var encryptionConfiguration = NinjectKernel.Instance.Get<IEncryptionAesConfigurationProvider>();
                    // The kind is set on the configuration provider before the handler is
                    // acquired.
                    encryptionConfiguration.EncryptionKind = destination.ToEncryptionKind();

                    // The handler is opened read-only when the options say writing is not
                    // required.
                    cbfsHandler = cbfsManager.AcquireHandler(EncryptionBackupDirectory, encryptionPassword, !options.WriteRequired, false, false);
                                        foreach (var section in options.Report)
                    {
                        // Every report section is cast to DestinationCheckSection. Any other type
                        // throws, and the catch turns that into an errored result. The acquired
                        // handler then stays in cbfsHandler.
                        var destinationReport = (DestinationCheckSection)section;
                        //the Lazarus engine needs to access the CBFS, and we need to confirm that its installed, and the details of the install
                        var cbfsEncryptionManager = NinjectKernel.Instance.Get<ICBFSConnectManager>();
                        destinationReport.EncryptionDriverVersion = cbfsEncryptionManager.GetDriverVersion();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, nameof(LazarusEngine), "", "Unexpected application exception while initializing the CBFSConnect", ex);
                BackupConditionEnum condition = BackupConditionEnum.CBFS_CONNECT_INITIALIZATION_ERROR;
                // Condition order: a network error first, then a CBFS driver that is not
                // installed, otherwise a general CBFS initialization error.
                if (SystemErrorCodes.IsNetworkError(ex))
                {
                    condition = BackupConditionEnum.NETWORK_CONNECT_FAILED;
                }
                else if (!NinjectKernel.Instance.Get<ICBFSConnectManager>().IsInstalled())
                {
                    condition = BackupConditionEnum.CBFS_CONNECT_NOT_INSTALLED_ERROR;
                }

                if (options == null) throw new ArgumentNullException($"{nameof(options)}");
                foreach (var sec in options.Report)
                {
                    sec.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition, ex.Message));
                }
                return MountResult.GetErroredResult(ex.Message);
            }

            // RequiresUnmounting is set only when a handler was acquired, so the handler is
            // released on a later unmount.
            if (cbfsHandler != null)
                baseResult.RequiresUnmounting = true;

            return baseResult;
        }

        /// <summary>
        /// A null handler returns true with nothing to do. A release failure is logged and returns
        /// false instead of throwing.
        /// </summary>
        public static bool DoUnmount(ICBFSConnectHandler cbfsHandler)
        {
            bool success = true;
            if (cbfsHandler != null)
            {
                try
                {
                    IBackupEncryptionManager cbfsManager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
                    cbfsManager.ReleaseHandler(cbfsHandler);
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Error, nameof(LazarusEngine), "", "Unable to release the CBFSConnect handler", ex);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Throws unless dest exposes a destination path. The header is formatted with that path:
        /// "Usage {0}" with "E:\" gives "Usage E:\".
        /// </summary>
        public static MediaUsageSection GetMediaUsage(this BackupDestination dest, string mediaUsageHeader)
        {
            var destWithPath = dest as IBackupDestinationWithDestinationPath;
            if (!(dest is IBackupDestinationWithDestinationPath)) throw new InvalidOperationException("backupDestinationWithDestinationPath");

            string destPath = destWithPath.DestinationPath;
            WinImageMediaUsageSection section = new WinImageMediaUsageSection();
            section.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
            section.Header = string.Format(mediaUsageHeader, destPath);
            section.Capacity = Drive.GetDiskTotalSpace(destPath);
            section.Used = Drive.GetDiskUsedSpace(destPath);
            // Compression is always reported as off and the status as Success, whatever the disk
            // figures are.
            section.HasCompression = false;
            section.Status = BackupReportStatus.Success;

            return section;
        }
    }
}
