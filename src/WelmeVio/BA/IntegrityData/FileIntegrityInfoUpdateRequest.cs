/*
 * Carries one queued integrity update: the dry-run flag, destination and actual paths, and the
 * hash, where null asks the worker to reuse the hash stored for the actual path.
 */
namespace WelmeVio.BA.IntegrityData
{
    using WelmeVio.Encryption;
    using WelmeVio.Logging;
    using WelmeVio.Traverser;

    public class FileIntegrityInfoUpdateRequest
    {
        public FileIntegrityInfoUpdateRequest(bool dryRun, Path destinationPath, Path actualPath, Hash hash)
        {
            this.DryRun = dryRun;
            this.DestinationPath = destinationPath;
            this.ActualPath = actualPath;
            this.Hash = hash;
        }

        public bool DryRun { get; }
        public Path DestinationPath { get; }
        public Path ActualPath { get; }
        public Hash Hash { get; }
    }
}
