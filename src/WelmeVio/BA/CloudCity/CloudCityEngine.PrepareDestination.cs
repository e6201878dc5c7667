/*
 * Prepares a cloud destination for a backup run. It opens or creates the storage container, checks
 * its object-lock setup, builds a backup manager over it, and picks which earlier backups are to
 * be deleted. The work runs in two guarded phases. A failure in the first phase is reported as a
 * backup condition and the method returns null. A failure in the second phase is rethrown unless
 * cancellation was requested. The finally block owns cleanup: it disposes whatever was opened when
 * either object is missing or cancellation was requested, and ends the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Properties;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.Config;
using WelmeVio.Core;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Security;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Traverser;
using static System.FormattableString;

namespace WelmeVio.BA.CloudCity
{
    public partial class CloudCityEngine : BareMetalBasedEngine, IKnowStorageName
    {
        /// <summary>
        /// Returns the container, the backup manager and the ids of previous backups to delete, or
        /// null when a handled failure or cancellation stopped the step.
        /// </summary>
        private async Task<Tuple<ICloudFileContainerAsync, ICloudBackupManager, List<BackupIdentifier>>> RunPrepareDestKeyStep(
            CancellationToken cancellationToken, CloudCitySection reportSection, CloudBackupManagerFactory factory )
        {
            _watchdog.Heartbeat();

            // These are declared outside every try so that the finally block can see what was
            // opened and dispose it.
            ICloudFileContainerAsync container = null;
            ICloudBackupManager backupManager = null;
            var prevbids = new List<BackupIdentifier>();

            Activity activity = _myActivities[PrepareDestKey];

            try
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    StartActivity( activity );
                    UpdateCloudProgress();

                    CloudLimiterSettings limiterSettings = null;
                    // The limiter is used only while the CCLimiterEnabled registry flag is on,
                    // which is the default. When it is off, null limiter settings go to the
                    // container call.
                    if( ConfigHelper.RegistryOnly.GetPropertyAsBool( "", "CCLimiterEnabled", true ) )
                    {
                        _limiterReportingToUI = ConfigHelper.RegistryOnly.GetPropertyAsBool( "",
                            "CCLimiterReportingToUI", true );
                        limiterSettings = GetLimiterSettingsOrDefault( _destination );
                    }

                    // With immutability enabled, the existing container is fetched through
                    // GetContainer; otherwise CreateContainer is called. Both calls pass true and
                    // the same limiter settings.
                    if( _destination.IsImmutabilityEnabled )
                    {
                        container = await ((ICloudDestinationBase)_destination)
                            .GetContainer( true, limiterSettings, cancellationToken );
                    }
                    else
                    {
                        container = await ((ICloudDestinationBase)_destination).CreateContainer(
                                true,
                                limiterSettings,
                                cancellationToken );
                    }

                    // A null container is reported as Critical. Returning here leaves both locals
                    // null, so the finally block ends the activity as Error with nothing to
                    // dispose.
                    if( container == null )
                    {
                        reportSection.AddCachedBackupCondition( new BackupCondition(
                            BackupConditionSeverity.Critical,
                            BackupConditionEnum.CLOUD_CITY_COULD_NOT_CREATE_CONTAINER,
                            String.Empty,
                            String.Empty ) );
                        return null;
                    }

                    try
                    {
                        // Only two lock results add a condition: NotConfiguredAccessDenied gives a
                        // major warning and NotConfigured gives an information entry. Any other
                        // result passes silently.
                        var immutabilityResult = await container
                            .CheckObjectLockConfiguration( cancellationToken, _destination?.ImmutabilityRetentionDays, false );

                        if( immutabilityResult == ObjectLockCheckStatus.NotConfiguredAccessDenied )
                        {
                            reportSection.AddCachedBackupCondition( new BackupCondition(
                                BackupConditionSeverity.MajorWarning,
                                BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_OLD_FORMAT_UPGRADE_NOT_SUPPORTED,
                                "",
                                Category ) );
                        }
                        else if( immutabilityResult == ObjectLockCheckStatus.NotConfigured )
                        {
                            reportSection.AddCachedBackupCondition( new BackupCondition(
                                BackupConditionSeverity.Information,
                                BackupConditionEnum.CLOUD_CITY_IMMUTABILITY_CONFIGURATIONS_MISMATCH_CLOUD,
                                "",
                                Category ) );
                        }
                    }
                    catch( Exception ex )
                    {
                        // The container is disposed and nulled before rethrowing, so the outer
                        // catch and the finally block do not dispose it a second time.
                        LoggingHelper.LogError( ex );

                        (container as IDisposable)?.Dispose();
                        container = null;

                        throw;
                    }

                    limiterSettings = null;
                }
                catch( Exception ex )
                {
                    // Handles every first-phase failure and always returns null. Under
                    // cancellation nothing is logged or reported. Otherwise the error is mapped
                    // through ExtractCloudError. When that yields nothing, the fallback is
                    // CLOUD_CITY_COULD_NOT_CREATE_CONTAINER with immutability on, or
                    // CLOUD_CITY_DESTINATION_UNREACHABLE with it off.
                    EndActivityOnException( activity );
                    if( !cancellationToken.IsCancellationRequested )
                    {
                        LoggingHelper.LogError( ex );

                        var conditionEnum = _destination.ExtractCloudError( ex );
                        if( conditionEnum == null )
                        {
                            conditionEnum = _destination.IsImmutabilityEnabled
                                ? BackupConditionEnum.CLOUD_CITY_COULD_NOT_CREATE_CONTAINER
                                : BackupConditionEnum.CLOUD_CITY_DESTINATION_UNREACHABLE;
                        }

                        var error = CloudDestinationBase.GetExceptionError( ex, ((ICloudDestinationBase)_destination).ContainerName );
                        reportSection.AddCachedBackupException(
                            ex,
                            new BackupCondition(
                                BackupConditionSeverity.UltraCritical,
                                conditionEnum.Value,
                                error, ex.Source ) );
                    }

                    return null;
                }

                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The options carry the engine's threading, reparse-point, NTFS-attribute and
                    // error-limit settings into the backup manager.
                    Options options = new Options( OptionsContext.Backup,
                        ReduceThreadingForSlowerComputers,
                        ReduceThreadingForSlowerDestinations );

                    {
                        options.GeneralOptions.BackupReparsePoints = BackupReparsePoints;
                        options.GeneralOptions.CopyNTFSAttributes = CopyNTFSAttrs;
                        options.InternalOptions.MaxErrors = MaxErrors;
                    }

                    ICanGetCloudThrottleSettings throttleSettings;
                    // With IsKamino set, the destination's own throttle settings are used;
                    // otherwise a new CloudSettings object is used.
                    if( Software.Software.Instance.IsKamino )
                        throttleSettings = _destination.CloudThrottleSettings;
                    else
                        throttleSettings = new CloudSettings();

                    var maybe = await factory.CreateBackupManager(
                            container,
                            _destination.EncryptionPassword,
                            options,
                            CreateFilter,
                            true,
                            cancellationToken,
                            throttleSettings,
                            _destination );

                    // An empty Maybe becomes null here and is reported as an UltraCritical
                    // unexpected backup exception.
                    backupManager = maybe.FromMaybe( null );

                    if( backupManager == null )
                    {
                        reportSection.AddCachedBackupCondition( new BackupCondition(
                            BackupConditionSeverity.UltraCritical,
                            BackupConditionEnum.CLOUD_CITY_UNEXPECTED_BACKUP_EXCEPTION,
                            string.Empty,
                            string.Empty ) );
                        return null;
                    }

                    try
                    {
                        // The CCIgnoreROOTOnce registry flag defaults to false. When it is true,
                        // it is passed to the backup listing, and it skips both container
                        // validation and seeding the bloom filter.
                        var ignoreRootOnce = ConfigHelper.RegistryOnly.GetPropertyAsBool(
                            "",
                            "CCIgnoreROOTOnce",
                            false );

                        // The top-level object is validated and the root id synced before any
                        // previous backups are listed.
                        await backupManager.ValidateTopLevelObject( BackupIdentifier, cancellationToken );
                        await backupManager.SyncRootIdWithCloud(
                            cancellationToken: cancellationToken,
                            extendLock: false, topLevelSync: false );

                        #region Build list of existing backup ids, sorted by creation time, newer first

                        var backupList = (await backupManager.ListPrevBackupsNewerFirstAndInitRelatedInfo(
                            ignoreRootOnce, cancellationToken )).ToList();
                        await LogBackupList( backupManager, cancellationToken, backupList );

                        if( !ignoreRootOnce )
                        {
                            // On a failed validation the manager is disposed and nulled here. The
                            // finally block then disposes the container and ends the activity as
                            // Error.
                            if( !ContainerValidation( backupList, reportSection, cancellationToken ) )
                            {
                                backupManager.Dispose();
                                backupManager = null;
                                return null;
                            }
                        }

                        #endregion

                        #region Determine Backups To Delete

                        // Deletions are chosen in two stages, and each stage removes its picks
                        // from the working list. Example: with backups A, B, C and D, if B is
                        // invalid the list becomes A, C, D. If retention then picks D, prevbids
                        // holds B and D, and only A and C reach InitUsedBackupsRelatedInfo.
                        var connectionValidationDeletes =
                            await GetInvalidBackupsToDelete( backupManager, cancellationToken, backupList );
                        prevbids.AddRange( connectionValidationDeletes );
                        backupList = backupList.Except( prevbids ).ToList();

                        var retentionDeletes = await GetBackupsToDelete( backupManager, cancellationToken, backupList );
                        prevbids.AddRange( retentionDeletes );
                        backupList = backupList.Except( prevbids ).ToList();

                        #endregion

                        await backupManager.InitUsedBackupsRelatedInfo( backupList, cancellationToken );

                        #region Create BloomFilter with list of chunks already in the destination

                        if( !ignoreRootOnce )
                            await backupManager.AddTopLevelChunksToBloomFilter( cancellationToken );

                        #endregion

                        await backupManager.InitializeBackupStartTimeAsync( BackupIdentifier, cancellationToken );
                    }
                    catch( Exception ex )
                    {
                        // The manager is disposed and nulled before rethrowing, so the finally
                        // block does not dispose it again.
                        LoggingHelper.LogError( ex );

                        backupManager.Dispose();
                        backupManager = null;

                        throw;
                    }
                }
                catch( Exception ex )
                {
                    // Unlike the first phase, a failure here is rethrown to the caller when not
                    // cancelled. A KeyFileProtectionException is logged only as a warning. Under
                    // cancellation the method returns null silently.
                    EndActivityOnException( activity );

                    if( !cancellationToken.IsCancellationRequested )
                    {
                        if( ex is KeyFileProtectionException )
                            LoggingHelper.LogError( ex, "Error checking for key file in container", ErrorLevel.Warning );
                        else
                            LoggingHelper.LogError( ex, "Unexpected backup exception" );

                        throw;
                    }
                    return null;
                }

                if( container == null || backupManager == null || prevbids == null )
                    throw new InvalidOperationException( "unexpected params" );

                var result = new Tuple<ICloudFileContainerAsync, ICloudBackupManager, List<BackupIdentifier>>(
                    container,
                    backupManager,
                    prevbids );
                return result;
            }
            finally
            {
                // Cancellation is checked here as well as the two objects. When cancelled, both
                // are disposed and the activity is not ended here. Without cancellation, a missing
                // object ends the activity as Error.
                if( container == null || backupManager == null || cancellationToken.IsCancellationRequested )
                {
                    (container as IDisposable)?.Dispose();
                    backupManager?.Dispose();

                    if( !cancellationToken.IsCancellationRequested )
                        activity.End( ActivityStatus.Error, default( DateTime ) );
                }
                else
                {
                    activity.End( ActivityStatus.Success, default( DateTime ) );
                }
            }
        }
    }
}
