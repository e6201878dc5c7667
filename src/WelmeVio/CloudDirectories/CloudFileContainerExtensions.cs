/*
 * Renames an object in an async cloud file container by copying its contents to the new path and
 * then deleting the old one. An object already at the destination is first either moved to a
 * preserve path or deleted.
 */
using WelmeVio.Cloud;
using WelmeVio.Text;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace WelmeVio.CloudDirectories
{
    public static class CloudFileContainerExtensions
    {
        public static async Task RenameObject(this ICloudFileContainerAsync container, string oldFullPath, string newFullPath, CancellationToken cancellationToken)
        {
            await RenameObject(container, oldFullPath, newFullPath, "", cancellationToken);
        }

        public static async Task RenameObject(this ICloudFileContainerAsync container, string oldFullPath, string newFullPath, string fullPathToPreserveOverwrittenObject, CancellationToken cancellationToken)
        {
            if (await container.ObjectExistsAsync(newFullPath, cancellationToken: cancellationToken))
            {
                if (!StringHelper.IsNullOrEmpty(fullPathToPreserveOverwrittenObject))
                {
                    // Uses the three-argument overload, which passes no preserve path, so any
                    // object already at the preserve path is deleted rather than moved again.
                    await RenameObject(container, newFullPath, fullPathToPreserveOverwrittenObject, cancellationToken);
                }
                else
                {
                    await container.DeleteObjectAsync(newFullPath, cancellationToken: cancellationToken);
                }

            }
            if (await container.ObjectExistsAsync(oldFullPath, cancellationToken: cancellationToken))
            {
                using(var ms = new MemoryStream())
                {
                    await container.GetObjectAsync(oldFullPath, ms, cancellationToken);
                    // Downloading leaves the stream at its end, so it is rewound before uploading.
                    ms.Position = 0;
                    await container.CreateObjectAsync(newFullPath, new CreateObjectAsyncArgs(ms), cancellationToken);
                }
                // The source is deleted only after the copy has been written.
                await container.DeleteObjectAsync(oldFullPath, cancellationToken: cancellationToken);
            }
        }
    }
}
