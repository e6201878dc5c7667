using System;
using System.Collections.Generic;

namespace WelmeVio.Ralledex.Api
{
    /// <summary>
    /// Commands of the Ralledex service. Each returns a RalledexCommandResult, whose Successfull
    /// flag and Errors report the outcome rather than exceptions.
    /// </summary>
    public interface IRalledexFS
    {
        /// <summary>
        /// Creates a new file system on the specified storage location, using the specified file system attributes.
        /// </summary>
        /// <param name="location">Destination folder where file system will be created.</param>
        /// <param name="attributes">File system attributes.</param>        
        /// <returns></returns>
        RalledexCommandResult Create(string location, IFsAttributes attributes);

        /// <summary>
        /// Loads a Ralledex file system from the specified storage location, using the specified file system attributes.
        /// </summary>
        /// <param name="location">Folder where the file system is stored.</param>
        /// <param name="attributes">File system attributes.</param>        
        /// <returns></returns>
        RalledexCommandResult Attach(string location, IFsAttributes attributes);

        /// <summary>
        /// Detaches the specified Ralledex file system.
        /// </summary>
        /// <param name="fsId"></param>
        /// <returns></returns>
        RalledexCommandResult Detach(IFsId fsId);

        /// <summary>
        /// Mounts the specified Ralledex file system (active from latest revision) at the specified mount point using file system mount attributes.
        /// </summary>
        /// <param name="fsId">The specific Ralledex File system Id</param>
        /// <param name="mountPoint">Destination directory path</param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        RalledexCommandResult Mount(IFsId fsId, string mountPoint, IFsAttributes attributes);

        /// <summary>
        /// Mounts the specified Ralledex file system (active from the indicated mount revision) at the specified mount point using file system mount attributes.
        /// </summary>
        /// <param name="fsId">The specific Ralledex File system Id</param>
        /// <param name="mountPoint">Destination directory path</param>
        /// <param name="attributes"></param>
        /// <param name="mountRevision">Specified revision</param>
        /// <returns></returns>
        RalledexCommandResult Mount(IFsId fsId, string mountPoint, IFsAttributes attributes, uint mountRevision);


        /// <summary>
        /// Unmounts the specified Ralledex file system.
        /// </summary>
        /// <param name="fsId"></param>
        /// <returns></returns>
        RalledexCommandResult Unmount(IFsId fsId);

        /// <summary>
        /// Synchronises the file system given by type and Id to the existing remote synchronisation remote path remote path. 
        /// </summary>
        /// <param name="fsId"></param>
        /// <param name="remotePath"></param>
        /// <returns></returns>
        RalledexCommandResult Synchronise(IFsId fsId, string remotePath, SyncInfo syncInfo);

        /// <summary>
        /// Synchronises the file system given by type and Id to the existing remote synchronisation remote path S3. 
        /// </summary>
        /// <param name="fsId"></param>
        /// <param name="remotePath"></param>
        /// <param name="syncInfo"></param>
        /// <returns></returns>
        RalledexCommandResult SynchroniseAmazonS3(IFsId fsId, string remotePath, SyncInfo syncInfo);

        /// <summary>
        /// List all available file systems with details.
        /// </summary>
        /// <param name="fileSystems"></param>
        /// <returns></returns>
        RalledexCommandResult List(out IList<RalledexFileSystemInfo> fileSystems);

        /// <summary>
        /// Gets detailed information about the specified Ralledex file system by type and Id.
        /// </summary>
        /// <param name="fsId"></param>
        /// <returns></returns>
        RalledexCommandResult GetFileSystemInfo(IFsId fsId, out RalledexFileSystemInfo fileSystemInfo);

        /// <summary>
        /// Checks the file system integrity by type and Id and repairs if necessary.
        /// </summary>
        /// <param name="fsId"></param>
        /// <param name="repair"></param>
        /// <param name="full"></param>
        /// <returns></returns>
        RalledexCommandResult Check(IFsId fsId, bool repair, bool full);

        /// <summary>
        /// Creates a new virtual disk image inside the specified Ralledex file system by type and Id.
        /// <param name="fsId"></param>
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        RalledexCommandResult CreateVirtualDiskImage(IFsId fsId, IVdAttributes attributes);

        /// <summary>
        /// Deletes the specified virtual disk image
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        RalledexCommandResult DeleteVirtualDiskImage(IFsId fsId, IVdAttributes attributes);

        /// <summary>
        /// Connect uses ReadOnly, marked "--connectvdimg". Disconnect uses ForceDisconnect, marked
        /// "--disconnectvdimg".
        /// </summary>
        RalledexCommandResult ConnectVirtualDiskImage(IFsId fsId, IVdAttributes attributes);
        RalledexCommandResult DisconnectVirtualDiskImage(IFsId fsId, IVdAttributes attributes);

        /// <summary>
        /// List information about a virtual disk image in the specified Ralledex file system.
        /// </summary>
        /// <param name="fsId"></param>
        /// <param name="vdImages"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        RalledexCommandResult ListVirtualDiskImages(IFsId fsId, out IList<IVdImageInfo> vdImages, Func<IVdImageInfo, bool> predicate);

        /// <summary>
        /// List information about all virtual disk images in the specified Ralledex file system.
        /// </summary>
        /// <param name="vdImages"></param>
        /// <returns></returns>
        RalledexCommandResult ListVirtualDiskImages(out IList<IVdImageInfo> vdImages);

        /// <summary>
        /// Reload Ralledex Service configuration
        /// </summary>
        /// <returns></returns>
        RalledexCommandResult ReloadConfiguration();

        /// <summary>
        /// Returns license information
        /// </summary>
        /// <returns></returns>
        RalledexCommandResult GetLicenseInformation();

        /// <summary>
        /// Returns Ralledex version information
        /// </summary>
        /// <returns></returns>
        RalledexCommandResult GetVersion();

        /// <summary>
        /// Stop ralledex service
        /// </summary>
        /// <returns></returns>
        RalledexCommandResult StopService();

    }
}
