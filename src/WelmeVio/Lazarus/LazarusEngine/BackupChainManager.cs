/*
 * Finds, loads and writes backup chain files for one job, using a working folder under the data
 * path as a staging area between the settings store and a catalogues folder. Reading clears the
 * working folder, copies in the job's chain files, loads each one, optionally deletes empty chains
 * from both folders and returns the rest oldest first. Writing saves the chain into the working
 * folder and then replaces the catalogue copy through intermediate files beside it, with both
 * paths naming files as chain id plus ".config".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.ErrorHandling;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;

namespace WelmeVio.Lazarus.LazarusEngine
{
    public class BackupChainManager
    {
        public const string BackupChainTempDirectory = "TempBackupDetails";

        private const string _configFilesPattern = "*.config";
        /// <summary>
        /// Matches the id shape made by BackupChainInfo.JobId, so other jobs' chain files are
        /// skipped: job id, a dot, then a GUID in D form; e.g. job "J1" matches
        /// "J1.&lt;8&gt;-&lt;4&gt;-&lt;4&gt;-&lt;4&gt;-&lt;12&gt;.config".
        /// </summary>
        private const string _jobBackupChainFileNamesMask = "{0}.????????-????-????-????-????????????.config";
        private string _jobId;
        private string _tempFolder;
        private string TempFolder => _tempFolder;

        public BackupChainManager(string jobId)
        {
            _jobId = jobId;
            _tempFolder = Path.Combine( BasicPreferences.GetInstance().DataPath, BackupChainTempDirectory );
        }

        public IList<BackupChainInfo> GetBackupChains(string cataloguesFolder, bool cleanupEmptyChains = true ) 
        {
            IList<BackupChainInfo> chains = new List<BackupChainInfo>();
            // Clearing first stops files left from an earlier call, including ones since removed
            // from cataloguesFolder, from being read again.
            ClearTempFolder();
            CopyBackupChainInfoFilesToTempFolder( cataloguesFolder );
            var searchPattern = _jobBackupChainFileNamesMask.FormatWith( _jobId );
            var files = Directory.EnumerateFiles( TempFolder, searchPattern );

            List<BackupChainInfo> emptyChains = new List<BackupChainInfo>();

            foreach (var file in files )
            {
                var id = Path.GetFileNameWithoutExtension( file );
                BackupChainInfo bci = null;
                try
                {
                    // The constructor loads the stored values for this id; a file that fails to
                    // load is logged and skipped rather than ending the scan.
                    bci = new BackupChainInfo( id );

                }
                catch ( Exception e)
                {
                    LoggingHelper.LogError( e, "Chain info with ID: {0} is invalid.".FormatWith( id ) );
                    continue;
                }

                // A chain with no revisions is kept out of the result and only becomes a deletion
                // candidate.
                if ( bci.BackupRevisions.Any() )
                {
                    chains.Add( bci );
                }
                else
                {
                    emptyChains.Add( bci );
                }
            }

            if ( cleanupEmptyChains )
            {
                // The counter spans all chains and both folders; e.g. if both deletes fail for
                // four chains it reaches 8 after the fourth and the loop stops, leaving any later
                // empty chains on disk.
                int numDeletesErrors = 0;
                foreach (var chain in emptyChains)
                {
                    if ( !DeleteChain( chain, TempFolder ) )
                    {
                        numDeletesErrors++;
                    }

                    if( !DeleteChain( chain, cataloguesFolder ) )
                    {
                        numDeletesErrors++;
                    }

                    if ( numDeletesErrors > 6 )
                    {
                        break;
                    }
                }
            }
            // Ascending by last backup start, so the most recently used chain comes last.
            return ( from bci in chains orderby bci.LastBackupStartTime select bci).ToList();
        }

        public BackupChainInfo NewBackupChainInfo()
        {
            return new BackupChainInfo
            {
                JobId = _jobId
            };
        }

        public void SaveBackupChainInfo(BackupChainInfo backupChainInfo, string cataloguesFolder )
        {
            CreateTempFolder();
            // The file is read back from TempFolder below, so this relies on the settings store
            // writing into that folder.
            backupChainInfo.SaveSettings();

            var name = GetBackupChainInfoFileName( backupChainInfo );

            var sourceFile = Path.Combine( TempFolder, name );
            var destFile = Path.Combine( cataloguesFolder, name );

            try
            {
                var temporaryCatalogueCopyWithAncestorIds = "{0}.{1}".FormatWith( destFile, PathHandler.GetRandomFileName("BCM01") );
                var temporaryCatalogueCopyWithoutAncestorIds = "{0}.{1}".FormatWith( destFile, PathHandler.GetRandomFileName("BCM02") ); 

                // The new content goes first to a randomly named file beside the destination, so
                // the catalogue copy is only replaced once a full copy sits in the same folder.
                Retry.Do( () =>
                          {
                              FileRoutines.UnSafeFileOverwriteWithStreams( sourceFile, temporaryCatalogueCopyWithAncestorIds );
                          }, null, TimeSpan.FromSeconds( 4 ), 5 );

                try
                {
                    // The current catalogue file is copied aside; a failure here is tolerated only
                    // when the destination does not exist, as on a first save.
                    Retry.Do( () =>
                              {
                                  FileRoutines.UnSafeFileOverwriteWithStreams( destFile, temporaryCatalogueCopyWithoutAncestorIds );
                              }, null, TimeSpan.FromSeconds( 3 ), 3 );
                }
                catch( Exception e )
                {
                    if( File.Exists( destFile ) ) //It's possible that it won't exist, the most common reason is the job has bee removed while a backup is running.
                    {
                        LoggingHelper.LogError( e );
                        throw; //This catalogue file must exist, if this fails - we want to throw the exception.
                    }
                }

                Retry.Do( () =>
                          {
                              FileRoutines.UnSafeFileOverwriteWithStreams( temporaryCatalogueCopyWithAncestorIds, destFile );
                          }, null, TimeSpan.FromSeconds( 4 ), 5 );

                File.Delete( temporaryCatalogueCopyWithAncestorIds );
                File.Delete( temporaryCatalogueCopyWithoutAncestorIds );
            }
            catch ( Exception e )
            {
                EventLog.LogError( ErrorLevel.Critical, "BackupChainInfoHelper", "", "Cannot copy \"{0}\" to \"{1}\"".FormatWith( sourceFile, destFile ), e );
                throw;
            }
        }

        public string GetBackupChainInfoFileName( BackupChainInfo backupChainInfo )
        {
            string result = "";

            if (backupChainInfo != null)
            {
                result = backupChainInfo.Id + ".config";
            }
            
            return result;
        }

        private void CreateTempFolder()
        {
            if( !Directory.Exists( TempFolder ) )
            {
                Directory.CreateDirectory( TempFolder );
            }
        }

        private void ClearTempFolder()
        {
            CreateTempFolder();
            // Removes every .config file in the folder, not only this job's; a file that cannot be
            // deleted is logged and left.
            foreach (var file in Directory.EnumerateFiles( TempFolder, _configFilesPattern ))
            {
                try
                {
                    File.Delete( file );
                }
                catch (Exception e)
                {
                    EventLog.LogError( ErrorLevel.Critical, "BackupChainInfoHelper", "", "Cannot delete file {0}".FormatWith( file ), e);
                }
            }
        }

        private void CopyBackupChainInfoFilesToTempFolder(string cataloguesFolder)
        {
            CreateTempFolder();
            if( Directory.Exists( cataloguesFolder ) )
            {
                var searchPattern = _jobBackupChainFileNamesMask.FormatWith( _jobId );
                var files = Directory.EnumerateFiles( cataloguesFolder, searchPattern );

                foreach( var file in files )
                {
                    string fileName = Path.GetFileName( file );
                    string destFile = Path.Combine( TempFolder, fileName );
                    try
                    {
                        // Existing copies in TempFolder are overwritten; a file that fails to copy
                        // is logged and the loop goes on to the next.
                        File.Copy( file, destFile, true );
                    }
                    catch( Exception e )
                    {
                        EventLog.LogError( ErrorLevel.Critical, "BackupChainInfoHelper", "", "Cannot copy \"{0}\" to \"{1}\"".FormatWith( file, destFile ), e );
                    }
                }
            }
            else
            {
                // A missing catalogues folder leaves no chain files to load, so GetBackupChains
                // returns an empty list.
                EventLog.LogDebug( "BackupChainInfoHelper", $"Directory not found: {cataloguesFolder}" );
            }
        }

        private bool DeleteChain( BackupChainInfo chain, string folder )
        {
            var chainFileName = GetBackupChainInfoFileName( chain );
            var chainFilePath = Path.Combine( folder, chainFileName );
            try
            {
                // A file already absent counts as deleted, since File.Delete does not throw for a
                // missing file; any exception gives false so the caller can count failures.
                File.Delete( chainFilePath );
            }
            catch( Exception e )
            {
                LoggingHelper.LogError( e, $"Unable to delete chain file: {chainFilePath}" );
                return false;
            }

            return true;
        }
    }
}
