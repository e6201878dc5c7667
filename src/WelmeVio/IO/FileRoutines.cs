using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WelmeVio.IO
{
    /// <summary>
    /// File operations the backup code shares: existence, move, delete, copies with progress,
    /// sizes on disk and NTFS attributes.
    /// </summary>
    public static class FileRoutines
    {
        /// <summary>
        /// True where a file or a directory has that path.
        /// </summary>
        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Moves a file, or a directory, to the new path.
        /// </summary>
        public static void Move(string sourcePath, string destinationPath)
        {
            if (Directory.Exists(sourcePath))
            {
                Directory.Move(sourcePath, destinationPath);
            }
            else
            {
                File.Move(sourcePath, destinationPath);
            }
        }

        /// <summary>
        /// Deletes a file, read-only or not; a missing file is no error.
        /// </summary>
        public static void Delete(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            FileAttributes attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
            }
            File.Delete(path);
        }

        /// <summary>
        /// Renames the file to a unique name beside it and deletes that, so the original name is
        /// free at once even where the delete has to wait for other handles. Returns 0, or the
        /// Win32 error code of the step that failed.
        /// </summary>
        public static int MoveAndDelete(string path)
        {
            string moved = path + "." + PathHandler.GetRandomFileName("del");
            try
            {
                File.Move(path, moved);
                Delete(moved);
                return 0;
            }
            catch (IOException e)
            {
                return Marshal.GetHRForException(e) & 0xFFFF;
            }
            catch (UnauthorizedAccessException)
            {
                return 5; // ERROR_ACCESS_DENIED
            }
        }

        /// <summary>
        /// Copies the source over the destination through plain streams, with no temporary file:
        /// a failure halfway leaves the destination cut short.
        /// </summary>
        public static void UnSafeFileOverwriteWithStreams(string sourceFile, string destinationFile)
        {
            using (FileStream source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                source.CopyTo(destination);
            }
        }

        /// <summary>
        /// Copies a file next to the program from the program folder's parent where it is not
        /// there yet.
        /// </summary>
        public static void CopyFileFromParentIfDoesntExist(string fileName)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string target = System.IO.Path.Combine(baseDirectory, fileName);
            if (File.Exists(target))
            {
                return;
            }
            DirectoryInfo parent = Directory.GetParent(baseDirectory.TrimEnd('\\', '/'));
            if (parent == null)
            {
                return;
            }
            string source = System.IO.Path.Combine(parent.FullName, fileName);
            if (File.Exists(source))
            {
                File.Copy(source, target);
            }
        }

        public static void CopyFile(FileInfo source, FileInfo destination)
        {
            CopyFile(source, destination, CopyFileOptions.None, null, null);
        }

        /// <summary>
        /// Copies a file, reporting progress to the callback, which may cancel or stop the copy
        /// (an OperationCanceledException) or silence further reports. Uses CopyFileEx where the
        /// system has it, else a stream copy in 1 MB steps.
        /// </summary>
        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            try
            {
                CopyFileNative(source, destination, options, callback, state);
            }
            catch (DllNotFoundException)
            {
                CopyFileStreams(source, destination, options, callback, state);
            }
            catch (EntryPointNotFoundException)
            {
                CopyFileStreams(source, destination, options, callback, state);
            }
        }

        private static void CopyFileNative(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
        {
            bool quiet = false;
            Kernel32Native.CopyProgressRoutine progress = (total, transferred, streamSize, streamTransferred, streamNumber, reason, sourceFile, destinationFile, data) =>
            {
                if (callback == null || quiet)
                {
                    return 0; // PROGRESS_CONTINUE
                }
                switch (callback(source, destination, state, total, transferred))
                {
                    case CopyFileCallbackAction.Cancel: return 1;
                    case CopyFileCallbackAction.Stop: return 2;
                    case CopyFileCallbackAction.Quiet: quiet = true; return 3;
                    default: return 0;
                }
            };
            int cancel = 0;
            if (!Kernel32Native.CopyFileEx(source.FullName, destination.FullName, progress, IntPtr.Zero, ref cancel, options))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == 1235) // ERROR_REQUEST_ABORTED
                {
                    throw new OperationCanceledException("Copying " + source.FullName + " was cancelled");
                }
                throw new IOException("Could not copy " + source.FullName + " to " + destination.FullName, new System.ComponentModel.Win32Exception(error));
            }
        }

        private static void CopyFileStreams(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
        {
            FileMode mode = (options & CopyFileOptions.FailIfDestinationExists) != 0 ? FileMode.CreateNew : FileMode.Create;
            bool quiet = false;
            using (FileStream input = source.OpenRead())
            using (FileStream output = new FileStream(destination.FullName, mode, FileAccess.Write))
            {
                long total = input.Length;
                byte[] buffer = new byte[1024 * 1024];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    if (callback == null || quiet)
                    {
                        continue;
                    }
                    CopyFileCallbackAction action = callback(source, destination, state, total, output.Position);
                    if (action == CopyFileCallbackAction.Cancel || action == CopyFileCallbackAction.Stop)
                    {
                        throw new OperationCanceledException("Copying " + source.FullName + " was cancelled");
                    }
                    quiet = action == CopyFileCallbackAction.Quiet;
                }
            }
        }

        /// <summary>
        /// The bytes the file takes on disk where NTFS compresses it, else its length.
        /// </summary>
        public static UInt64 GetCompressedFileSize(string path)
        {
            try
            {
                uint high;
                uint low = Kernel32Native.GetCompressedFileSize(path, out high);
                if (low == Kernel32Native.INVALID_FILE_SIZE)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != 0)
                    {
                        throw new IOException("Could not read the size of " + path, new System.ComponentModel.Win32Exception(error));
                    }
                }
                return ((UInt64)high << 32) | low;
            }
            catch (DllNotFoundException)
            {
                return (UInt64)new FileInfo(path).Length;
            }
            catch (EntryPointNotFoundException)
            {
                return (UInt64)new FileInfo(path).Length;
            }
        }

        public static ulong? GetCompressedFileSizeNoThrow(string path)
        {
            try
            {
                return GetCompressedFileSize(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// The space the file takes on disk, as GetCompressedFileSize reports it.
        /// </summary>
        public static long GetFileSizeOnDisk(string path)
        {
            return (long)GetCompressedFileSize(path);
        }

        /// <summary>
        /// False where the path cannot be read; the attributes are then 0.
        /// </summary>
        public static bool GetFileAttributes(string path, out FileAttributes attributes)
        {
            try
            {
                attributes = File.GetAttributes(path);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                attributes = 0;
                return false;
            }
        }

        public static bool IsEncryptedByNTFS(string path)
        {
            FileAttributes attributes;
            return GetFileAttributes(path, out attributes) && (attributes & FileAttributes.Encrypted) != 0;
        }

        /// <summary>
        /// Throws UnauthorizedAccessException where the file cannot be opened for reading, and
        /// FileNotFoundException where it is missing.
        /// </summary>
        public static void CheckFilePermissions(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
            }
        }
    }
}
