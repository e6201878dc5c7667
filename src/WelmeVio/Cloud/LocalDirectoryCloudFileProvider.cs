/*
 * Maps container names onto directories under config.Path and hands out a
 * LocalDirectoryCloudFileContainer whose configuration NewConfig roots at that directory. Outside
 * CloudCompatible mode each container is a subdirectory named after the container; in
 * CloudCompatible mode every container name resolves to config.Path itself. All work is
 * synchronous and returned as completed tasks. Failures are wrapped into CloudException with
 * operation cancellation not rethrown.
 */
#region Usings
using WelmeVio.Cloud.Exceptions;
using WelmeVio.ErrorHandling;
using WelmeVio.Traverser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Path = WelmeVio.Traverser.Path;
#endregion
namespace WelmeVio.Cloud
{
    /// <summary>
    /// Implements creation or retrieval of cloud containers using " Local directory" implementation.
    /// </summary>
	internal class LocalDirectoryCloudFileProvider : ICloudFileProviderAsync
	{
        /// <summary>
        /// Provider-level configuration; each container gets a configuration derived from it by
        /// NewConfig for that container's own path.
        /// </summary>
        private readonly LocalDirectoryCloudConfig config;

        public LocalDirectoryCloudFileProvider(LocalDirectoryCloudConfig config)
        {
            this.config = config;
        }

        #region ICloudFileProviderAsync members

        /// <summary>
        /// Creates the cloud container asynchronous.                 
        /// </summary>
        /// <param name="containerName">Name of the container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
        {
            // The cancellation check is outside the try block, so a cancelled call throws
            // OperationCanceledException unwrapped.
            cancellationToken.ThrowIfCancellationRequested();                        

            try
            {                
                var containerPath = GetContainerPath(containerName);
                // A volume root is used as is. Any other container directory is created along with
                // missing parents, and an existing one is left untouched.
                if (!containerPath.IsVolumeRoot)
				{
                    Directory.CreateDirectory(containerPath.NormalPath);
                }

                var container = new LocalDirectoryCloudFileContainer(config.NewConfig(containerPath));
                return Task.FromResult<ICloudFileContainerAsync>(container);
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileProvider.{nameof(CreateContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
            }
        }

        /// <summary>
        /// Gets the container asynchronous.
        /// </summary>
        /// <param name="containerName">Name of the container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();                        

            try
            {                
                var containerPath = GetContainerPath(containerName);
                // A missing directory yields a null container rather than an exception.
                if (Directory.Exists(containerPath.NormalPath))
                {
                    var container = new LocalDirectoryCloudFileContainer(config.NewConfig(containerPath));
                    return Task.FromResult<ICloudFileContainerAsync>(container);
                }

                return Task.FromResult<ICloudFileContainerAsync>(null);
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileProvider.{nameof(GetContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
            }
        }

        /// <summary>
        /// Lists the cloud containers asynchronous.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> ListContainers()
        {            
            try
            {
                // Container names are the Name of each entry the traverser yields under
                // config.Path.
                return from t in new FilesystemTraverser(config.Path)
                       select t.GetName().Name;
            }
            catch (Exception e)
            {
                throw WrapException(e, $"LocalDirectoryCloudFileProvider.{nameof(ListContainers)}", CloudException.DoNotRethrowOperationCancellation);
            }
        }
        
        /// <summary>
        /// Lists the cloud containers asynchronous.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
		public Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();            
            // The list is built synchronously and returned as an already completed task.
            return Task.FromResult<IEnumerable<string>>(ListContainers());
        }

        #endregion

        #region Exception wrappers        

        internal static CloudException WrapException(Exception e, string message,
                                                     ExceptionFilter exceptionFilter,
                                                     bool logWrappedException = true)
        {
            // Passes null as the HTTP status code, unlike the NotFound the container attaches for
            // missing objects.
            return CloudException.WrapException(e, null, message, exceptionFilter, logWrappedException);
        }

        #endregion

        #region Helper functions

        private Path GetContainerPath(string containerName)
        {            
            // Example: with root D and container name "c", a non-CloudCompatible mode gives D/c.
            // CloudCompatible mode returns D for any name, so all containers share one directory.
            return LocalDirectoryBackupMode.CloudCompatible != config.BackupMode ? config.Path / (Path.Component)containerName : config.Path;
        }
        
        #endregion 
    }
}
