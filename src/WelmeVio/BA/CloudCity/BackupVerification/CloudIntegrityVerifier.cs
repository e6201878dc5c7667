/*
 * Checks a cloud backup by running a restore of the catalogue through a CloudCityRestorer set to
 * dry-run mode. It applies an optional GET-request limit and points the restore at a fixed
 * destination path. Verify subscribes to the restorer's events for the length of the run. Start
 * events record which restore path came from which original path. Error events map failures back
 * to original paths and record them as failed items. Files-restored events add to the item and
 * byte totals. The accumulated BackupVerificationResult is returned, and the restorer is released
 * once the run ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupEngines.BackupVerification;
using WelmeVio.BA.BackupVerification;
using WelmeVio.Cloud;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.Restore;
using WelmeVio.BA.CloudCity.Restore;
using WelmeVio.CloudDirectories;
using WelmeVio.BA.Core;
using RestoreTask = WelmeVio.Restore.RestoreTask;

namespace WelmeVio.BA.CloudCity.BackupVerification
{
#pragma warning disable 0618
    [Serializable]
    public sealed class CloudIntegrityVerifier : DisposableObject, IBackupVerifier, ICloudLimiterSettingsAware
    {
        static CloudIntegrityVerifier()
        {
            LocalizedSettings.Load( typeof( CloudIntegrityVerifier ) );
        }

        /// <summary>
        /// Set through ICloudLimiterSettingsAware before Verify; zero leaves the restorer's limiter
        /// settings as they were.
        /// </summary>
        private int _maxGetRequestsPerSecond;
        private CloudCityRestorer _restorer;
        private readonly BackupVerificationResult _verificationResult = new BackupVerificationResult();
        /// <summary>
        /// Keys are restore-side paths from each task's RestoreToDescription and values are the
        /// matching original backup paths; it is written on the start event and read whenever an
        /// error arrives.
        /// </summary>
        private readonly ConcurrentDictionary<Path, Path> _pathTranslator = new ConcurrentDictionary<Path, Path>();

        public void SetMaxGetRequestsPerSecond( int maxGetRequestsPerSecond )
        {
            _maxGetRequestsPerSecond = maxGetRequestsPerSecond;
        }

        /// <summary>
        /// Null before Verify has set up a restorer and again after it finishes, because the
        /// finally block clears _restorer.
        /// </summary>
        public IProgressInfo2 Progress
        {
            get
            {
                return _restorer?.Progress;
            }
        }

        public event EventHandler ProgressAvailable;

        public BackupVerificationResult Verify( WelmeVio.FileCatalogue.FileCatalogue backupCatalogue, IPasswordPrompter<CatalogueID> passwordPrompter, VerificationSelections verificationSelections, CancellationToken cancellationToken )
        {
            _restorer = BackupVerificationUtils.GetRestorer( backupCatalogue, passwordPrompter ) as CloudCityRestorer;
            if ( _restorer == null )
            {
                throw new InvalidOperationException( "_restorer" );
            }

            // Without a prompter the password is set to null.
            _restorer.Password = passwordPrompter?.CurrentPassword( backupCatalogue.CatalogueID );
            _restorer.DryRun = true;
            if ( _maxGetRequestsPerSecond > 0 )
            {
                _restorer.ExplicitLimiterSettings = new CloudLimiterSettings( _maxGetRequestsPerSecond, 0 );
            }

            // Every verification restores to this single fixed path, so error paths arrive under
            // it and must be translated back through _pathTranslator.
            _restorer.RestoreDestination = new SpecificPathRestoreDestination( Path.FromString( @"X:\Test restore" ) );
            // Handlers are attached before Verify runs so that no start, error or file event is
            // missed.
            _restorer.ProgressAvailable += RestorerProgressAvailable;
            _restorer.StartTask += RestorerStartTask;
            _restorer.Error += RestorerError;
            _restorer.FilesRestored += RestorerFilesRestored;
            try
            {
                _restorer.Verify( verificationSelections, cancellationToken );
            }
            catch ( OperationCanceledException ex )
            {
                LoggingHelper.LogError( ex );
                // When the caller requested cancellation, the exception is only logged and the
                // partial result is returned; any other cancellation is rethrown.
                if ( cancellationToken.IsCancellationRequested == false )
                {
                    throw;
                }
            }
            finally
            {
                // Detaching the handlers before Dispose stops late events from reaching this
                // instance after the run.
                _restorer.ProgressAvailable -= RestorerProgressAvailable;
                _restorer.StartTask -= RestorerStartTask;
                _restorer.Error -= RestorerError;
                _restorer.FilesRestored -= RestorerFilesRestored;

                _restorer.Dispose();
                _restorer = null;
            }

            // This one result object lives in a field and is never reset here, so each call on the
            // same instance returns the same object with its totals added up.
            return _verificationResult;
        }

        private void RestorerProgressAvailable( object sender, EventArgs e )
        {
            ProgressAvailable?.Invoke( this, e );
        }

        private void RestorerStartTask( RestoreTask task )
        {
            if ( !( task is PathBasedRestoreTask pathBasedRestoreTask ) )
                return;

            Path path = Path.FromString( pathBasedRestoreTask.RestoreToDescription );
            _pathTranslator[path] = pathBasedRestoreTask.Path;
        }

        private Path OriginalPathFromRestorePath( Path restorePath )
        {
            // Returns on the first key that equals or contains restorePath. Enumeration order of
            // the concurrent dictionary is not defined, so overlapping keys can resolve either
            // way. A path with no match comes back unchanged.
            foreach ( KeyValuePair<Path, Path> pair in _pathTranslator )
            {
                if ( restorePath.IsSubPathOrEqual( pair.Key ) )
                {
                    return restorePath.Reparent( pair.Key, pair.Value );
                }
            }

            return restorePath;
        }

        private void RestorerError( Path path, RestoreError error )
        {
            // Falls back to the file-failed code; only a replication error whose inner exception
            // is a CloudPathReadError switches to the general error code.
            BackupConditionEnum errorCode = BackupConditionEnum.BACKUP_VERIFY_FILE_FAILED;

            if ( error is WelmeVio.Restore.RestoreErrors.FileReplicationRestoreError )
            {
                if ( error.InnerException is System.IO.InvalidDataException )
                {
                    errorCode = BackupConditionEnum.BACKUP_VERIFY_FILE_FAILED;
                }
                else if ( error.InnerException is CloudPathReadError )
                {
                    if ( ( error.InnerException as CloudPathReadError ).IsDirectory )
                    {
                        errorCode = BackupConditionEnum.BACKUP_VERIFICATION_GENERAL_ERROR;
                    }
                    else
                    {
                        errorCode = BackupConditionEnum.BACKUP_VERIFICATION_GENERAL_ERROR;
                    }
                }
            }

            Path originalPath = OriginalPathFromRestorePath( path );
            // The failure is recorded under the original backup path, not the restore-side path.
            _verificationResult.AddFailedItem( originalPath.ToString(), string.Empty, errorCode, true );
        }

        private void RestorerFilesRestored( IDictionary<Path, ulong> restoredFiles )
        {
            // Example: a batch of two files of 100 and 250 bytes adds 2 to the item count and 350
            // to the bytes processed; each ulong size is cast to long before summing.
            _verificationResult.AddTotalItemsCount( restoredFiles.Count );

            long bytesProcessedCount = 0;
            foreach ( KeyValuePair<Path, ulong> pair in restoredFiles )
            {
                bytesProcessedCount += (long)pair.Value;
            }

            _verificationResult.AddBytesProcessed( bytesProcessedCount );
        }
    }
#pragma warning restore 0618
}
