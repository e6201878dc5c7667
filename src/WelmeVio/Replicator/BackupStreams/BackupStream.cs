using System;
using System.IO;
using System.Security.Cryptography;
using WelmeVio.Encryption;

namespace WelmeVio.Replicator.BackupStreams
{
    /// <summary>
    /// Copies files stream by stream for the engines and the integrity databases. A destination
    /// that is empty or "nil" means the file is only read (to hash it or to prove it can be read).
    /// The hash, where asked for, is the SHA-256 of the file's data, as the replicator stores it.
    /// </summary>
    public class BackupStream
    {
        private const string NoDestination = "nil";
        private const int BufferSize = 1024 * 1024;

        /// <summary>
        /// Copies the file's data to destination (replacing an existing file only where overwrite
        /// is set); the result holds the bytes copied.
        /// </summary>
        public static CopyFileResult CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
            return new CopyFileResult { CopiedBytes = (ulong)new FileInfo(destination).Length };
        }

        /// <summary>
        /// Copies the file's data, telling bytesWritten each part's size as it is written; an
        /// existing destination is replaced only where overwrite is set.
        /// </summary>
        public static CopyFileResult CopyFile(string source, string destination, Action<ulong> bytesWritten, bool overwrite)
        {
            if (!overwrite && File.Exists(destination))
                throw new IOException("The file " + destination + " already exists");
            return Copy(source, destination, false, false, bytesWritten, false, null, false, false);
        }

        /// <summary>
        /// Copies the file: its data and, with useBackupWrite, its access control too. inPlace
        /// writes into an existing destination instead of replacing it; fileInfo (the source's, where
        /// known) gives the destination its times; computeHash fills in the data hash;
        /// sequentialScan reads the source as one forward pass.
        /// </summary>
        public static CopyFileResult CopyFile(string source, string destination, bool useBackupWrite, Action<ulong> bytesWritten,
            bool inPlace, WelmeVio.Traverser.FileInfo fileInfo, bool computeHash, bool sequentialScan = false)
        {
            return Copy(source, destination, useBackupWrite, false, bytesWritten, inPlace, fileInfo, computeHash, sequentialScan);
        }

        /// <summary>
        /// As CopyFile; dontCopyMainDataStream leaves the data out (only the access control goes
        /// with useBackupWrite), so no bytes are copied and the hash stays empty.
        /// </summary>
        public static CopyFileResult CopyFile(bool useBackupWrite, bool dontCopyMainDataStream, string source, string destination,
            Action<ulong> bytesWritten, bool inPlace, WelmeVio.Traverser.FileInfo fileInfo, bool computeHash = false)
        {
            return Copy(source, destination, useBackupWrite, dontCopyMainDataStream, bytesWritten, inPlace, fileInfo, computeHash, false);
        }

        /// <summary>
        /// Copies only the file's data, none of its other streams or its access control.
        /// </summary>
        public static CopyFileResult CopyMainDataStream(string source, string destination, Action<ulong> bytesWritten,
            bool inPlace, WelmeVio.Traverser.FileInfo fileInfo, bool computeHash, bool sequentialScan = false)
        {
            return Copy(source, destination, false, false, bytesWritten, inPlace, fileInfo, computeHash, sequentialScan);
        }

        private static CopyFileResult Copy(string source, string destination, bool useBackupWrite, bool dontCopyMainDataStream,
            Action<ulong> bytesWritten, bool inPlace, WelmeVio.Traverser.FileInfo fileInfo, bool computeHash, bool sequentialScan)
        {
            bool readOnly = string.IsNullOrEmpty(destination) || destination == NoDestination;
            CopyFileResult result = new CopyFileResult();
            if (!dontCopyMainDataStream)
            {
                using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, BufferSize,
                    sequentialScan ? FileOptions.SequentialScan : FileOptions.None))
                using (FileStream output = readOnly ? null : new FileStream(destination, inPlace ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.None, BufferSize))
                using (SHA256 hash = computeHash ? SHA256.Create() : null)
                {
                    byte[] buffer = new byte[BufferSize];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (output != null)
                            output.Write(buffer, 0, read);
                        if (hash != null)
                            hash.TransformBlock(buffer, 0, read, null, 0);
                        result.CopiedBytes += (ulong)read;
                        if (bytesWritten != null)
                            bytesWritten((ulong)read);
                    }
                    if (output != null)
                        output.SetLength(output.Position);
                    if (hash != null)
                    {
                        hash.TransformFinalBlock(buffer, 0, 0);
                        result.CopiedDataHash = new Hash(hash.Hash);
                    }
                }
            }
            if (readOnly)
                return result;
            if (useBackupWrite)
            {
                if (!File.Exists(destination))
                    File.Create(destination).Dispose();
                File.SetAccessControl(destination, File.GetAccessControl(source));
            }
            if (fileInfo != null && File.Exists(destination))
            {
                File.SetCreationTime(destination, fileInfo.CreationTime);
                File.SetLastWriteTime(destination, fileInfo.ModificationTime);
            }
            return result;
        }
    }
}
