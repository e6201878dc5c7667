using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using WelmeVio.Encryption;
using WelmeVio.Traverser;
using FileInfo = WelmeVio.Traverser.FileInfo;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Carries out the replication's file operations on this machine's file systems. Errors are
    /// reported through the FileReplicator events with their Win32 codes (2 file not found, 3
    /// path not found, 5 access denied, 32 sharing violation …); an access denied is first
    /// offered to AuthenticateRequest, and the operation is tried once more if that asks.
    /// </summary>
    public class LocalFileReplicator : FileReplicator
    {
        const int ERROR_FILE_NOT_FOUND = 2;
        const int ERROR_PATH_NOT_FOUND = 3;
        const int ERROR_ACCESS_DENIED = 5;
        const int ERROR_NOT_SUPPORTED = 50;
        const int CopyBufferSize = 1 << 20;

        private readonly Options options;

        public LocalFileReplicator(Options options)
        {
            this.options = options;
        }

        /// <summary>
        /// The Win32 error code an exception from System.IO stands for.
        /// </summary>
        public static int ErrorCode(Exception e)
        {
            if (e is FileNotFoundException)
                return ERROR_FILE_NOT_FOUND;
            if (e is DirectoryNotFoundException)
                return ERROR_PATH_NOT_FOUND;
            if (e is UnauthorizedAccessException)
                return ERROR_ACCESS_DENIED;
            var code = e.HResult & 0xFFFF;
            return code != 0 ? code : ERROR_ACCESS_DENIED;
        }

        static bool IsFileSystemError(Exception e)
        {
            return e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException;
        }

        /// <summary>
        /// Runs the operation; on an access denied asks AuthenticateRequest and runs it once more
        /// if asked. Returns the error code of the last failure, or 0.
        /// </summary>
        int Try(Path path, Action operation)
        {
            try
            {
                operation();
                return 0;
            }
            catch (Exception e) when (IsFileSystemError(e))
            {
                var errorCode = ErrorCode(e);
                if (errorCode != ERROR_ACCESS_DENIED || !OnAuthenticateRequest(path, errorCode))
                    return errorCode;
            }
            try
            {
                operation();
                return 0;
            }
            catch (Exception e) when (IsFileSystemError(e))
            {
                return ErrorCode(e);
            }
        }

        /// <summary>
        /// Copies the file's data to the destination, replacing what is there, then its
        /// attributes (hidden and system only where the options keep them). A source that can't
        /// be read raises CopySourceError, a destination that can't be written
        /// CopyDestinationError; the result then tells no bytes copied.
        /// </summary>
        public override CopyFileResult CopyFile(Path source, FileInfo sourceInfo, Path destination)
        {
            var result = new CopyFileResult();
            if (options.DryRun)
                return result;

            long oldSize = File.Exists(destination.NormalPath) ? new System.IO.FileInfo(destination.NormalPath).Length : 0;
            Stream input = null;
            int errorCode = Try(source, () => input = new FileStream(source.NormalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, CopyBufferSize));
            if (errorCode != 0)
            {
                OnCopySourceError(source, errorCode);
                return result;
            }
            using (input)
            using (var hash = options.CalculateSourceFileHash ? SHA256.Create() : null)
            {
                Stream output = null;
                errorCode = Try(destination, () =>
                {
                    if (File.Exists(destination.NormalPath))
                        File.SetAttributes(destination.NormalPath, FileAttributes.Normal);
                    output = new FileStream(destination.NormalPath, FileMode.Create, FileAccess.Write, FileShare.None, CopyBufferSize);
                });
                if (errorCode != 0)
                {
                    OnCopyDestinationError(source, destination, errorCode);
                    return result;
                }
                using (output)
                {
                    var buffer = new byte[CopyBufferSize];
                    while (true)
                    {
                        int read;
                        try
                        {
                            read = input.Read(buffer, 0, buffer.Length);
                        }
                        catch (IOException e)
                        {
                            OnCopySourceError(source, ErrorCode(e));
                            return new CopyFileResult();
                        }
                        if (read == 0)
                            break;
                        try
                        {
                            output.Write(buffer, 0, read);
                        }
                        catch (IOException e)
                        {
                            OnCopyDestinationError(source, destination, ErrorCode(e));
                            return new CopyFileResult();
                        }
                        hash?.TransformBlock(buffer, 0, read, null, 0);
                        result.CopiedBytes += (ulong)read;
                        OnBytesWritten(result.CopiedBytes);
                    }
                }
                if (hash != null)
                {
                    hash.TransformFinalBlock(buffer0, 0, 0);
                    result.CopiedDataHash = new Hash(hash.Hash);
                }
            }
            OnBackupSizeChange((long)result.CopiedBytes - oldSize);
            if (options.CopyAttributes)
                SetAttributes(source, destination, sourceInfo.FileAttributes);
            return result;
        }

        static readonly byte[] buffer0 = new byte[0];

        void SetAttributes(Path source, Path destination, FileAttributes attributes)
        {
            var kept = FileAttributes.ReadOnly | FileAttributes.Archive
                | (options.UseHidden ? FileAttributes.Hidden : 0)
                | (options.UseSystem ? FileAttributes.System : 0);
            var isDirectory = Directory.Exists(destination.NormalPath);
            var newAttributes = (attributes & kept) | (isDirectory ? FileAttributes.Directory : 0);
            int errorCode = Try(destination, () => File.SetAttributes(destination.NormalPath, newAttributes == 0 ? FileAttributes.Normal : newAttributes));
            if (errorCode != 0)
                OnCopyDirectoryAttributesError(source, destination, errorCode);
        }

        public override void CreateDestinationDirectory(Path destination)
        {
            if (options.DryRun)
                return;
            int errorCode = Try(destination, () => Directory.CreateDirectory(destination.NormalPath));
            if (errorCode != 0)
                OnCreateDirectoryError(destination, errorCode);
        }

        /// <summary>
        /// Makes the destination folder for a source folder; with attributes copied, it takes
        /// the source's.
        /// </summary>
        public override void CreateDestinationDirectory(Path source, Path destination, bool destinationExists)
        {
            if (!destinationExists)
                CreateDestinationDirectory(destination);
            if (options.CopyAttributes && !options.DryRun && Directory.Exists(destination.NormalPath))
                CopyDirectoryAttributes(source, destination);
        }

        public override void CopyDirectoryAttributes(Path source, Path destination)
        {
            if (options.DryRun)
                return;
            FileAttributes attributes = 0;
            int errorCode = Try(source, () => attributes = File.GetAttributes(source.NormalPath));
            if (errorCode != 0)
            {
                OnCopyDirectoryAttributesError(source, destination, errorCode);
                return;
            }
            SetAttributes(source, destination, attributes);
        }

        public override void SetDestinationTimes(Path destination, DateTime creationTimeUtc, DateTime modificationTimeUtc)
        {
            if (options.DryRun)
                return;
            var name = destination.NormalPath;
            int errorCode = Try(destination, () =>
            {
                if (Directory.Exists(name))
                {
                    Directory.SetCreationTimeUtc(name, creationTimeUtc);
                    Directory.SetLastWriteTimeUtc(name, modificationTimeUtc);
                }
                else
                {
                    var attributes = File.GetAttributes(name);
                    var readOnly = (attributes & FileAttributes.ReadOnly) != 0;
                    if (readOnly)
                        File.SetAttributes(name, attributes & ~FileAttributes.ReadOnly);
                    File.SetCreationTimeUtc(name, creationTimeUtc);
                    File.SetLastWriteTimeUtc(name, modificationTimeUtc);
                    if (readOnly)
                        File.SetAttributes(name, attributes);
                }
            });
            if (errorCode != 0)
                OnSetDestinationTimesError(destination, errorCode);
        }

        public override void DeleteDestinationFile(Path destination)
        {
            if (options.DryRun)
                return;
            var name = destination.NormalPath;
            long size = File.Exists(name) ? new System.IO.FileInfo(name).Length : 0;
            int errorCode = Try(destination, () =>
            {
                if (File.Exists(name))
                    File.SetAttributes(name, FileAttributes.Normal);
                File.Delete(name);
            });
            if (errorCode != 0)
                OnDeleteFileError(destination, errorCode);
            else
                OnBackupSizeChange(-size);
        }

        /// <summary>
        /// Removes an emptied destination folder; false when it could not be removed.
        /// </summary>
        public override bool DeleteDestinationDirectory(Path destination)
        {
            if (options.DryRun)
                return true;
            int errorCode = Try(destination, () =>
            {
                File.SetAttributes(destination.NormalPath, FileAttributes.Directory);
                Directory.Delete(destination.NormalPath, false);
            });
            if (errorCode != 0)
                OnDeleteDirectoryError(destination, errorCode);
            return errorCode == 0;
        }

        /// <summary>
        /// Removes the link itself, never what it points to.
        /// </summary>
        public override void DeleteDestinationReparsePoint(Path destination)
        {
            if (options.DryRun)
                return;
            var name = destination.NormalPath;
            int errorCode = Try(destination, () =>
            {
                if (Directory.Exists(name))
                    Directory.Delete(name, false);
                else
                    File.Delete(name);
            });
            if (errorCode != 0)
                OnDeleteReparsePointError(destination, errorCode);
        }

        /// <summary>
        /// Makes at the destination a link to where the source link points. Symbolic links are
        /// read and made through the C library here; on Windows the error is ERROR_NOT_SUPPORTED.
        /// </summary>
        public override void DuplicateReparsePoint(Path source, Path destination)
        {
            if (options.DryRun)
                return;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                OnDuplicateReparsePointError(source, destination, ERROR_NOT_SUPPORTED);
                return;
            }
            var target = new byte[4096];
            var length = readlink(source.NormalPath, target, target.Length);
            if (length < 0)
            {
                OnDuplicateReparsePointError(source, destination, Marshal.GetLastWin32Error());
                return;
            }
            if (symlink(Encoding.UTF8.GetString(target, 0, length), destination.NormalPath) != 0)
                OnDuplicateReparsePointError(source, destination, Marshal.GetLastWin32Error());
        }

        public override void CreateHardLink(Path existing, Path link)
        {
            if (options.DryRun)
                return;
            bool made = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? CreateHardLinkW(link.FullPath, existing.FullPath, IntPtr.Zero)
                : unixLink(existing.NormalPath, link.NormalPath) == 0;
            if (!made)
                OnCreateHardLinkError(existing, link, Marshal.GetLastWin32Error());
        }

        public override void MoveFile(Path source, Path destination)
        {
            if (options.DryRun)
                return;
            int errorCode = Try(source, () =>
            {
                if (Directory.Exists(source.NormalPath))
                    Directory.Move(source.NormalPath, destination.NormalPath);
                else
                    File.Move(source.NormalPath, destination.NormalPath);
            });
            if (errorCode != 0)
                OnCopyDestinationError(source, destination, errorCode);
        }

        /// <summary>
        /// Leaves the move to Windows at the next start; elsewhere there is no such thing and the
        /// error is ERROR_NOT_SUPPORTED.
        /// </summary>
        public override void MoveFileAtReboot(Path source, Path destination)
        {
            if (options.DryRun)
                return;
            const int MOVEFILE_REPLACE_EXISTING = 1, MOVEFILE_DELAY_UNTIL_REBOOT = 4;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                OnCopyDestinationError(source, destination, ERROR_NOT_SUPPORTED);
            else if (!MoveFileEx(source.FullPath, destination.FullPath, MOVEFILE_REPLACE_EXISTING | MOVEFILE_DELAY_UNTIL_REBOOT))
                OnCopyDestinationError(source, destination, Marshal.GetLastWin32Error());
        }

        public override void ClearArchiveBit(Path path)
        {
            if (options.DryRun)
                return;
            int errorCode = Try(path, () => File.SetAttributes(path.NormalPath, File.GetAttributes(path.NormalPath) & ~FileAttributes.Archive));
            if (errorCode != 0)
                OnClearArchiveBitError(path, errorCode);
        }

        public override bool IsReadOnly(Path path)
        {
            return File.Exists(path.NormalPath) && (File.GetAttributes(path.NormalPath) & FileAttributes.ReadOnly) != 0;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buffer, int size);

        [DllImport("libc", SetLastError = true)]
        static extern int symlink(string target, string linkPath);

        [DllImport("libc", EntryPoint = "link", SetLastError = true)]
        static extern int unixLink(string existing, string linkPath);

        [DllImport("kernel32.dll", EntryPoint = "CreateHardLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CreateHardLinkW(string fileName, string existingFileName, IntPtr securityAttributes);

        [DllImport("kernel32.dll", EntryPoint = "MoveFileExW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool MoveFileEx(string existingFileName, string newFileName, int flags);
    }
}
