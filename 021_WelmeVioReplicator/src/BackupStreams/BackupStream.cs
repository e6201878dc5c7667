using System.IO;

namespace WelmeVio.Replicator.BackupStreams
{
    /// <summary>
    /// Copies files stream by stream for the engines and the integrity databases.
    /// </summary>
    public class BackupStream
    {
        /// <summary>
        /// Copies the file's data to destination (replacing an existing file only where overwrite
        /// is set); the result holds the bytes copied.
        /// </summary>
        public static CopyFileResult CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
            return new CopyFileResult { CopiedBytes = (ulong)new FileInfo(destination).Length };
        }
    }
}
