using System;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// The file operations a replication is made of. An operation that fails raises its error
    /// event with the Win32 error code and RecordError, and the walk goes on.
    /// </summary>
    public abstract class FileReplicator
    {
        public delegate void OnePathErrorHandler(Path path, int errorCode);

        public delegate void TwoPathErrorHandler(Path path1, Path path2, int errorCode);

        public delegate void StreamErrorHandler(Path source, Path destination, StreamException exception);

        public event OnePathErrorHandler CopySourceError;
        public event TwoPathErrorHandler CopyDestinationError;
        public event TwoPathErrorHandler CreateHardLinkError;
        public event OnePathErrorHandler DeleteFileError;
        public event OnePathErrorHandler DeleteDirectoryError;
        public event OnePathErrorHandler DeleteReparsePointError;
        public event OnePathErrorHandler CreateDirectoryError;
        public event TwoPathErrorHandler CopyDirectoryAttributesError;
        public event OnePathErrorHandler ClearArchiveBitError;
        public event OnePathErrorHandler SetDestinationTimesError;
        public event TwoPathErrorHandler DuplicateReparsePointError;
        public event StreamErrorHandler StreamError;
        public event TreeReplicator.AuthenticationRequestEventHandler AuthenticateRequest;

        /// <summary>
        /// Raised after every error of any kind.
        /// </summary>
        public event Action RecordError;

        /// <summary>
        /// Bytes written so far to the file being copied.
        /// </summary>
        public event Action<ulong> BytesWrittenDuringFileCopy;

        /// <summary>
        /// How many bytes the destination grew (or, negative, shrank) by.
        /// </summary>
        public event Action<long> BackupSizeChange;

        protected void OnError(OnePathErrorHandler handler, Path path, int errorCode)
        {
            handler?.Invoke(path, errorCode);
            RecordError?.Invoke();
        }

        protected void OnError(TwoPathErrorHandler handler, Path path1, Path path2, int errorCode)
        {
            handler?.Invoke(path1, path2, errorCode);
            RecordError?.Invoke();
        }

        protected void OnCopySourceError(Path path, int errorCode) { OnError(CopySourceError, path, errorCode); }
        protected void OnCopyDestinationError(Path source, Path destination, int errorCode) { OnError(CopyDestinationError, source, destination, errorCode); }
        protected void OnCreateHardLinkError(Path source, Path destination, int errorCode) { OnError(CreateHardLinkError, source, destination, errorCode); }
        protected void OnDeleteFileError(Path path, int errorCode) { OnError(DeleteFileError, path, errorCode); }
        protected void OnDeleteDirectoryError(Path path, int errorCode) { OnError(DeleteDirectoryError, path, errorCode); }
        protected void OnDeleteReparsePointError(Path path, int errorCode) { OnError(DeleteReparsePointError, path, errorCode); }
        protected void OnCreateDirectoryError(Path path, int errorCode) { OnError(CreateDirectoryError, path, errorCode); }
        protected void OnCopyDirectoryAttributesError(Path source, Path destination, int errorCode) { OnError(CopyDirectoryAttributesError, source, destination, errorCode); }
        protected void OnClearArchiveBitError(Path path, int errorCode) { OnError(ClearArchiveBitError, path, errorCode); }
        protected void OnSetDestinationTimesError(Path path, int errorCode) { OnError(SetDestinationTimesError, path, errorCode); }
        protected void OnDuplicateReparsePointError(Path source, Path destination, int errorCode) { OnError(DuplicateReparsePointError, source, destination, errorCode); }

        protected void OnStreamError(Path source, Path destination, StreamException exception)
        {
            StreamError?.Invoke(source, destination, exception);
        }

        /// <summary>
        /// Asks the listeners whether access to the path can be got; true when the operation
        /// should be tried again.
        /// </summary>
        protected bool OnAuthenticateRequest(Path path, int errorCode)
        {
            var args = new TreeReplicator.AuthenticationRequestEventArgs(path, errorCode);
            AuthenticateRequest?.Invoke(args);
            return args.Retry;
        }

        protected void OnBytesWritten(ulong bytes)
        {
            BytesWrittenDuringFileCopy?.Invoke(bytes);
        }

        protected void OnBackupSizeChange(long delta)
        {
            if (delta != 0)
                BackupSizeChange?.Invoke(delta);
        }

        public abstract CopyFileResult CopyFile(Path source, FileInfo sourceInfo, Path destination);
        public abstract void CreateDestinationDirectory(Path destination);
        public abstract void CreateDestinationDirectory(Path source, Path destination, bool destinationExists);
        public abstract void CopyDirectoryAttributes(Path source, Path destination);
        public abstract void SetDestinationTimes(Path destination, DateTime creationTimeUtc, DateTime modificationTimeUtc);
        public abstract void DeleteDestinationFile(Path destination);
        public abstract bool DeleteDestinationDirectory(Path destination);
        public abstract void DeleteDestinationReparsePoint(Path destination);
        public abstract void DuplicateReparsePoint(Path source, Path destination);
        public abstract void CreateHardLink(Path existing, Path link);
        public abstract void MoveFile(Path source, Path destination);
        public abstract void MoveFileAtReboot(Path source, Path destination);
        public abstract void ClearArchiveBit(Path path);
        public abstract bool IsReadOnly(Path path);
    }
}
