/*
 * Stores each cloud object as a file under the container directory in config.Path, so an object
 * name becomes a relative file path and an object's size is the file length. Every public
 * operation checks the cancellation token, awaits the base class's SimulateExceptionsGet or
 * SimulateExceptionsPut hook with config.TimeoutValue, does the file-system work and funnels
 * failures through WrapException. Outside the CloudCompatible backup mode, names beginning with
 * the chunks prefix are rewritten by CompatibleToBackupMode on the way to disk and reversed by
 * BackupModeToCompatible when listing. Paged listing keeps its live enumerator in the caller's
 * token between calls.
 */
#region Usings
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using WelmeVio.ErrorHandling;
using WelmeVio.Traverser;
using WelmeVio.Config;
using WelmeVio.IO;
using WelmeVio.Logging;
using Path = WelmeVio.Traverser.Path;
using FileInfo = System.IO.FileInfo;
#endregion
namespace WelmeVio.Cloud
{
    /// <summary>
    /// Implements key-value pairs functionality of cloud object storage using 'Local directory'.
    /// </summary>
    internal class LocalDirectoryCloudFileContainer : CloudFileContainerBase, ICloudFileContainerAsync
	{
        /// <summary>
        /// Buffer size in bytes used for every stream copy in reads and writes.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Per-container configuration; its Path is the container root that all object paths are
        /// resolved against.
        /// </summary>
        private readonly LocalDirectoryCloudConfig config;

        public LocalDirectoryCloudFileContainer(LocalDirectoryCloudConfig config)
        {
            this.config = config;            
        }

        #region private methods

        /// <summary>
        /// Converts the name for the configured backup mode first, then applies the result as a
        /// relative path below the container directory.
        /// </summary>
        private Path GetObjectPath(string objectName)
        {
            return config.Path.ApplyRelative(Path.FromRelativePath(CompatibleToBackupMode(config.BackupMode, objectName)));
        }

        /// <summary>
        /// In CloudCompatible mode names pass through unchanged. Otherwise, for a name starting
        /// with ChunksPrefix, the last three characters are taken and every occurrence of
        /// ChunksFolderName in the name is replaced by ChunksPrefix followed by those characters.
        /// Names without the prefix are unchanged. Such a name must be at least three characters
        /// long, or Substring throws.
        /// </summary>
        private string CompatibleToBackupMode(LocalDirectoryBackupMode backupMode, string objectName)
        {
            if (LocalDirectoryBackupMode.CloudCompatible == backupMode)
            {
                return objectName;
            }

            string retString = objectName;
            if (objectName.StartsWith(CloudProperties.ChunksPrefix))
            {
                // we check whether an object name is in the chunk format (e.g. ___A)
                string lastCharTmp = objectName.Substring(objectName.Length - 3, 3);
                retString = objectName.Replace(CloudProperties.ChunksFolderName, CloudProperties.ChunksPrefix + lastCharTmp);                
            }
            return retString;
        }

        /// <summary>
        /// Inverse rewrite applied to on-disk relative paths during listing: ChunksPrefix plus the
        /// last three characters is replaced by ChunksFolderName. This turns the on-disk form back
        /// into the compatible form before prefix matching.
        /// </summary>
        private string BackupModeToCompatible(LocalDirectoryBackupMode backupMode, string objectName)
        {
            if (LocalDirectoryBackupMode.CloudCompatible == backupMode)
            {
                return objectName;
            }

            string retString = objectName;
            if (objectName.StartsWith(CloudProperties.ChunksPrefix))
            {
                // we check whether an object name is in the chunk format (e.g. ___A)
                string lastCharTmp = objectName.Substring(objectName.Length - 3, 3);
                retString = objectName.Replace(CloudProperties.ChunksPrefix + lastCharTmp, CloudProperties.ChunksFolderName);
            }
            return retString;
        }

        /// <summary>
        /// With throwIfObjectNotExists false, a missing file is a silent no-op. With true, it
        /// raises the NotFound CloudException from CheckObjectExists. Only File.Delete failures are
        /// wrapped here.
        /// </summary>
        private void DeleteObject(string objectName, bool throwIfObjectNotExists)
        {
            Path objectPath = GetObjectPath(objectName);
            if (!CheckObjectExists(objectPath, throwIfObjectNotExists))
            {
                return;
            }

            try
            {
                File.Delete(objectPath.NormalPath);
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(DeleteObject)}(objectPath={objectPath})", CloudException.Default);
            }
        }

        #endregion

        #region ICloudFileContainerAsync members

        /// <summary>
        /// Gets the object content.
        /// </summary>
        /// <param name="cloudObjectName">Name of the cloud object.</param>
        /// <param name="outputStream">The stream to which the object content is written.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<Unit> GetObjectAsync(CloudObjectName cloudObjectName, Stream outputStream, CancellationToken cancellationToken)
        {
            string objectName = cloudObjectName.Name;
            cancellationToken.ThrowIfCancellationRequested();

            Path objectPath = GetObjectPath(objectName);
            // Existence is checked before the try block, so a missing object raises the NotFound
            // CloudException directly rather than passing through the catch below.
            CheckObjectExists(objectPath, true);

            try
            {
                // The hook runs before the file is opened, so any exception it raises is wrapped
                // like a real read failure.
                await SimulateExceptionsGet(nameof(GetObjectAsync), objectName, cancellationToken, config.TimeoutValue);
                
                using (FileStream fs = new FileStream(objectPath.NormalPath, FileMode.Open, FileAccess.Read))
                {
                    // A cancellation or failure mid-copy leaves outputStream partly written; this
                    // method does not reset the caller's stream.
                    await fs.CopyToAsync(outputStream, BUFFER_SIZE, cancellationToken);                    
                }
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(GetObjectAsync)}(objectPath={objectPath})", CloudException.Default);
            }

            return Unit.Instance;
        }

        /// <summary>
		/// Creates a new cloud object.
		/// </summary>
        /// <param name="objectName">The name of the object.</param>
		/// <param name="objectArgs">The object arguments.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An object encapsulating an associated metadata.</returns>    
		public async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
		{
			Stream inputStream = objectArgs.InputStream;
			cancellationToken.ThrowIfCancellationRequested();
						
            Path objectPath = GetObjectPath(objectName);
			try
			{
                await SimulateExceptionsPut(nameof(CreateObjectAsync), objectName, cancellationToken, config.TimeoutValue);

                // Creates any missing parent directories and does nothing if they already exist.
                Directory.CreateDirectory(objectPath.Parent.NormalPath);

                try
                {
                    // File.Create truncates an existing file, so creating an object under an
                    // existing name overwrites it.
                    using (FileStream fs = File.Create(objectPath.NormalPath))
                    {
                        // The copy ignores the cancellation token so a started write is not cut
                        // off half-way. Cancellation is checked only after the file is complete
                        // and flushed.
                        await inputStream.CopyToAsync(fs, BUFFER_SIZE, CancellationToken.None);
                        fs.Flush(true);
                    }

                    // A cancellation seen here still throws, although the file has been fully
                    // written and is left in place.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (IOException ioex)
                {
                    // A sharing violation, raised when another handle holds the file open, is
                    // accepted as success only if the existing file already has the input stream's
                    // length. Any other IOException, a missing file or a length mismatch is
                    // rethrown and then wrapped by the outer catch. Example: a 4096-byte input
                    // meeting a locked 4096-byte file is logged and treated as written, while a
                    // locked 100-byte file is rethrown.
                    if (ioex.HResult == HRESULTCodes.E_SHARING_VIOLATION)
                    {
                        if (File.Exists(objectPath.NormalPath))
                        {
                            FileInfo fi = new FileInfo(objectPath.NormalPath);
                            if (fi.Length != inputStream.Length)
                            {
                                throw;
                            }

                            LoggingHelper.LogVerbose(this, () => $"Assuming sharing violation for {objectName}." +
                                                                $" IOException.HResult = {ioex.HResult} {ioex.ToStringEx()}");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

            }
			catch (Exception e)
			{
				throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(CreateObjectAsync)}(objectPath={objectPath})", CloudException.Default);
			}

            // The size comes from inputStream.Length rather than from the file, so the input
            // stream must support Length, as seekable streams do.
            return new CloudObjectMetadata(inputStream.Length);
		}
		
		/// <summary>
		/// Gets the metadata associated with an existing cloud object.
		/// </summary>
		/// <param name="cloudObjectName">Name of the cloud object.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An object containing the associated object metadata that may be null if the object does not exist.</returns>
		public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName cloudObjectName, CancellationToken cancellationToken)
		{
            string objectName = cloudObjectName.Name;

            cancellationToken.ThrowIfCancellationRequested();

            Path objectPath = GetObjectPath(objectName);

            try
            {
                await SimulateExceptionsGet(nameof(GetObjectMetadataAsync), objectName, cancellationToken, config.TimeoutValue);

                // The size comes from FileRoutines.GetFileSize with no existence check beforehand,
                // so a missing file is reported however that call reports it, wrapped by the catch
                // below.
                return new CloudObjectMetadata(FileRoutines.GetFileSize(objectPath.NormalPath));
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(GetObjectMetadataAsync)}(objectPath={objectPath})", CloudException.Default);
            }            
		}               

		/// <summary>
		/// Deletes the specified cloud object.
		/// </summary>
		/// <param name="cloudObjectName">Name of the cloud object.</param>
		/// <param name="token">The token for deleting cloud objects or null if no such token is required.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task that represents the delete operation.</returns>
		public async Task<Unit> DeleteObjectAsync(CloudObjectName cloudObjectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
		{
            string objectName = cloudObjectName.Name;

            try
            {
                // The cancellation check sits inside try, so a cancellation is routed through
                // WrapException with the RethrowOperationCancellationIfCancelled filter like the
                // other failures.
                cancellationToken.ThrowIfCancellationRequested();

                await SimulateExceptionsPut(nameof(DeleteObjectAsync), objectName, cancellationToken, config.TimeoutValue);

                // Passing true makes a missing object an error here, unlike DeleteObjectsAsync,
                // which skips missing files.
                DeleteObject(objectName, true);
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(DeleteObjectAsync)}(objectName={objectName})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));            
            }            

            return Unit.Instance;
		}

        
        /// <summary>
        /// Is DeleteObjectsAsync alternative supported? 
        /// Note: must be explicitly enabled via CCLocalDeleteObjectsAsyncSupported property set to 'true'
        /// </summary>        
        public override bool IsDeleteObjectsAsyncSupported
        {
            // Read from configuration on every access, defaulting to false.
            get { return ConfigHelper.GetPropertyAsBool("", "CCLocalDeleteObjectsAsyncSupported", false); }
        }

        /// <summary>
        /// Implements deleting objects using a DeleteObjectsAsync alternative implementation.
        /// </summary>
        /// <param name="objectNames">The objects names to be deleted.</param>                
        /// <param name="token">The token for deleting cloud objects or null if no such token is required.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public override async Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
        {
            // An empty sequence returns before the token is touched, so no totals, context or
            // AfterDelete call are recorded.
            if (objectNames.IsEmpty())
            {
                return;
            }

			// objectNames is enumerated several times (IsEmpty, First, Count and the loop). It has
			// to yield the same items on each pass for the counts to line up.
			string objectNamesFirst = objectNames.First().Name;
			int objectNamesCount = objectNames.Count();
			
			// Registers the batch size and opens a context with the token before any deletion. The
			// finally block closes that context with the number of successes.
			token?.AddTotal(objectNamesFirst, objectNamesCount);
			var context = token?.BeforeDelete(objectNamesFirst);

            int errors = 0;
            int index = 0;
            try
            {
                await SimulateExceptionsPut(nameof(DeleteObjectsAsync), $"{objectNamesFirst}, Count={objectNamesCount}, Stats: {token?.GetTotal(true)}:{token?.GetErrors(true)}", cancellationToken, config.TimeoutValue);

                foreach (var item in objectNames)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Missing files are skipped without error, so a name that is already gone
                    // still counts as deleted.
                    DeleteObject(item.Name, false);
                    index++;
                }

                return;
            }
            catch (Exception e)
            {
                // Every item from the failing one onward counts as an error. Example: 10 names
                // with a failure on the fourth (index 3) gives errors = 7, so AfterDelete reports
                // 3 successes. A failure in the simulation hook leaves index 0, which gives errors
                // = 10.
                errors = objectNamesCount - index;

                token?.AddErrors(objectNamesFirst, errors);
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(DeleteObjectsAsync)}(objectNames.First()={objectNamesFirst}, objectNames.Count={objectNamesCount}, Stats: '{token?.GetTotal(true)}:{token?.GetErrors(true)}')", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));                            
            }
			finally
			{
				// On success errors stays 0, so the full count is reported as deleted.
				token?.AfterDelete(context, objectNamesCount - errors);
			}
		}
        
        /// <summary>
        /// Lists all objects that start with the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix used to query for cloud objects.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="listKind">The kind of listing.</param>
        /// <param name="token">The token associated with the asynchronous operation.</param>
        /// <returns>A task that represents the lookup operation.</returns>
        public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
        {
            // The token is mandatory because it receives the results and carries the paging
            // enumerator in Marker.
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (listKind == ListObjectsAsyncKind.ListNonLatestObjectsToBeDeleted ||
                listKind == ListObjectsAsyncKind.ListSingleDeleteMarkers)
            {
                // nothing to do here, we are not implementing versioning
                return;
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A non-null Marker is the enumerator left by a previous call, so listing resumes
                // where that call stopped instead of rescanning the directory.
                IEnumerator<PairTmp<string, long>> e = token.Marker as IEnumerator<PairTmp<string, long>>;
                if (e == null)
                {
                    // Turns an absolute file path into its CygwinPath form relative to the
                    // container directory, the form listed object names take.
                    Func<Path, string> fGetCygwinPath = p => {
                        return p.RelativeTo(config.Path).CygwinPath;
                    };
                    // The query is lazy: the directory walk happens as the enumerator is advanced
                    // in the batch loop. File-system errors therefore surface there, and the
                    // prefix filter is applied file by file.
                    var listFrom = from k in new FilesystemTraverser(config.Path).GetAllFilesAndFileInfos()
                                   select new PairTmp<string, long>(fGetCygwinPath(k.Key), (long)k.Value.Size);  
                    
                    // The on-disk relative path is mapped back to the compatible name before the
                    // prefix is matched, so a prefix is always compared with compatible names.
                    var listTemp = listFrom.Select(t => 
                                     { 
                                     // PairTmp has settable properties so the name can be
                                     // rewritten in place here.
                                     t.Item1 = BackupModeToCompatible(config.BackupMode, t.Item1);
                                     return t;
                                     })
                                     .Where(t => t.Item1.StartsWith(prefix))
                                     .GetEnumerator();
                    
                    e = listTemp;
                    // Stored before any item is read, so a later call with the same token can
                    // continue from it.
                    token.Marker = listTemp;
                }

                // Batch size is read from configuration on each call, defaulting to 1000 items.
                int maxResults = ConfigHelper.GetPropertyAsInt("", "CCLocalListObjectsAsyncBatchMaxResults", 1000);
                // Runs batch after batch until the enumerator is exhausted, or stops after one
                // batch when token.IsSingleBatch is set. Example with 2500 matching files and
                // batches of 1000: a single-batch caller gets 1000, 1000 and 500 over three calls,
                // while any other caller gets all 2500 in one call.
                for ( ; ; )
                {
                    await SimulateExceptionsGet(nameof(ListObjectsAsync), $"{e.Current}", cancellationToken, config.TimeoutValue, canceledAsException: true);

                    // With exactly 1000 matching files, the first batch fills without reaching the
                    // end, so Marker stays set. In single-batch mode the next call adds nothing
                    // and only then clears Marker.
                    for (int i = 0; i < maxResults; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (e.MoveNext())
                        {
                            token.Add(e.Current.Item1, new CloudObjectMetadata(e.Current.Item2));
                        }
                        else
                        {
                            // Clearing Marker tells the caller the listing is complete. A later
                            // call with this token starts a fresh scan.
                            e.Dispose();
                            token.Marker = null;
                            break;
                        }
                    }

                    if (token.Marker == null || token.IsSingleBatch)
					{
                        break;
					}
                }
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(ListObjectsAsync)}(containerPath={config.Path}, prefix={prefix})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));            
            }            
        }

        /// <summary>
        /// Is DeleteContainerAsync supports deleting a non-empty container?
        /// </summary>        
        public override bool IsDeleteContainerAsyncSupportsNonEmptyContainer
        {
            // Read from configuration on every access, defaulting to true.
            get { return ConfigHelper.GetPropertyAsBool("", "CCLocalDeleteContainerAsyncSupportsNonEmptyContainer", true); }
        }

        /// <summary>
        /// Deletes the container asynchronous.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="token">The token for deleting cloud objects or null if no such token is required.</param>
        public async Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
        {
            try
			{                                
                cancellationToken.ThrowIfCancellationRequested();

                await SimulateExceptionsPut(nameof(DeleteContainerAsync), $"{config.Path}", cancellationToken, config.TimeoutValue, canceledAsException: true);

                // https://msdn.microsoft.com/en-us/library/system.io.directory.delete.aspx Delete(String, Boolean):

                bool recursive = IsDeleteContainerAsyncSupportsNonEmptyContainer;
                // When non-empty containers are not supported, a tree with no files in any
                // subdirectory is still deleted recursively, so empty subdirectories do not block
                // removal. If any file exists, the non-recursive delete fails on the non-empty
                // directory and the error is wrapped.
                if (!IsDeleteContainerAsyncSupportsNonEmptyContainer && !Directory.EnumerateFiles(config.Path.NormalPath, "*", SearchOption.AllDirectories).Any())
                {
                    recursive = true;                    
                }                    

                // Deletes the container directory config.Path itself, not only its contents.
                Directory.Delete(config.Path.NormalPath, recursive);
            }
			catch (Exception e)
			{
                throw WrapException(e, $"LocalDirectoryCloudFileContainer.{nameof(DeleteContainerAsync)}(containerPath={config.Path}); Stats: '{token?.GetTotal(false)}:{token?.GetErrors(false)}'", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));            
            }
        }

        /// <summary>
        /// ProviderSpecificSettings.
        /// </summary>
        /// <value>
        /// The provider specific settings.
        /// </value>
        public ICloudSettings ProviderSpecificSettings
        {
            // A new settings object is created on each access.
            get { return new LocalDirectoryCloudSettings(); }
        }

        #endregion

        #region Exceptions wrappers

        /// <summary>
        /// Delegates to the provider's wrapper, which attaches no HTTP status code.
        /// </summary>
        private static CloudException WrapException(Exception e, string message,
                                                    ExceptionFilter exceptionFilter,
                                                    bool logWrappedException = true)
        {
            return LocalDirectoryCloudFileProvider.WrapException(e, message, exceptionFilter, logWrappedException);
        }

        #endregion

        #region Helpers functions
                       
        /// <summary>
        /// File.Exists reports false for a directory, a missing file or a path it cannot check, so
        /// all of these count as absent. With throwIfObjectNotExists set, it raises a
        /// CloudException carrying HttpStatusCode.NotFound.
        /// </summary>
        private bool CheckObjectExists(Path objectPath, bool throwIfObjectNotExists)
        {
            bool isObjectExists = File.Exists(objectPath.NormalPath);
            if (!isObjectExists && throwIfObjectNotExists)
            {                
                var errMessage = $"File '{objectPath.NormalPath}' not found.";
                throw CloudException.WrapException(new ApplicationException(errMessage), HttpStatusCode.NotFound, errMessage, CloudException.Default);
            }

            return isObjectExists;
        }        

        /// <summary>
        /// Mutable pair for listing entries: Item1 is the object name and Item2 the file size in
        /// bytes.
        /// </summary>
        private class PairTmp<T1, T2>
        {
            public PairTmp(T1 item1, T2 item2)
            {
                Item1 = item1;
                Item2 = item2;
            }

            public T1 Item1 { get; set; }

            public T2 Item2 { get; set; }
        }
        
        #endregion
    }
}
