namespace WelmeVio.Cloud
{
    using WelmeVio.Functional;
    using WelmeVio.Statistics;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Contract each storage target implements to open, create and enumerate containers; all calls
    /// are async and take a cancellation token.
    /// </summary>
    public interface ICloudFileProviderAsync
    {
        /// <summary>
        /// Creates the container on the cloud if it does not exist, otherwise it just opens it.
        /// </summary>
        Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike CreateContainerAsync, this only opens an existing container and does not create
        /// one.
        /// </summary>
        Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken);

        Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken);
    }
}
