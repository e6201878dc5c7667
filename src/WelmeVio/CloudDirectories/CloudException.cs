/*
 * Builds a family of serializable warning exceptions. WarningException adds an optional
 * CancellationToken to Exception. PathWarningException adds the affected Path and builds its
 * message from a format string, with the path's LogicalPath as argument {0}. Each subclass below
 * supplies fixed message text for one kind of problem, from skipped files, directories and reparse
 * points to cloud read, size and metadata errors. Most of the subclasses also forward an inner
 * exception, and every message is fixed when the exception is constructed.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// When no token is passed, CancellationToken holds default(CancellationToken), whose
    /// CanBeCanceled is false, so handlers can tell a warning that was raised without a token.
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class WarningException : Exception
    {
        public CancellationToken CancellationToken { get; }

        public WarningException(string message, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(message, innerException)
        {
            CancellationToken = cancellationToken;
        }

        public WarningException(string message, CancellationToken cancellationToken = default(CancellationToken)) :
            base(message)
        {
            CancellationToken = cancellationToken;
        }

        public WarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class PathWarningException : WarningException
    {
        private readonly Path path;

        /// <summary>
        /// LogicalPath is read inside the base-constructor call, so a null path throws
        /// NullReferenceException before this body runs, and a fmt that uses an index above {0}
        /// makes String.Format throw FormatException. Example: fmt "Skipped file {0}" with
        /// LogicalPath "docs\a.txt" gives the message "Skipped file docs\a.txt".
        /// </summary>
        public PathWarningException(Path path, string fmt, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(string.Format(fmt, path.LogicalPath), innerException, cancellationToken)
        {
            this.path = path;
        }

        public PathWarningException(Path path, string fmt, CancellationToken cancellationToken = default(CancellationToken)) :
            base(string.Format(fmt, path.LogicalPath), cancellationToken)
        {
            this.path = path;
        }

        public PathWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public Path Path => path;
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class SkippedFileWarningException : PathWarningException
    {
        /// <summary>
        /// The inner exception passed here becomes InnerException, so the cause of the skip travels
        /// with the warning.
        /// </summary>
        public SkippedFileWarningException(Path path, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(path, "Skipped file {0}", innerException, cancellationToken)
        {
        }

        public SkippedFileWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class SkippedDirectoryWarningException : PathWarningException
    {
        public SkippedDirectoryWarningException(Path path, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(path, "Skipped directory {0}", innerException, cancellationToken)
        {
        }

        public SkippedDirectoryWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Unlike the other skip warnings, this takes no inner exception, so InnerException is null for
    /// instances built with this constructor.
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class SkippedReparsePointWarningException : PathWarningException
    {
        public SkippedReparsePointWarningException(Path path, CancellationToken cancellationToken = default(CancellationToken)) :
            base(path, "Skipped reparse point {0}", cancellationToken)
        {
        }

        public SkippedReparsePointWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class SkippedDirectoryNtfsStreamsWarningException : PathWarningException
    {
        public SkippedDirectoryNtfsStreamsWarningException(Path path, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(path, "Skipped directory NTFS streams {0}", innerException, cancellationToken)
        {
        }

        public SkippedDirectoryNtfsStreamsWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class GetExtendedFileInfoWarningException : PathWarningException
    {
        /// <summary>
        /// Only the message text is fixed here; the inner exception keeps the failure raised while
        /// getting the file's information.
        /// </summary>
        public GetExtendedFileInfoWarningException(Path path, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) :
            base(path, "Could not get file information by handle {0}", innerException, cancellationToken)
        {
        }

        public GetExtendedFileInfoWarningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class CloudPathReadError : PathWarningException
    {
        /// <summary>
        /// IsDirectory records the caller's flag for whether the path that failed to read is a
        /// directory.
        /// </summary>
        public CloudPathReadError(Path path, bool isDirectory, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) : base(path, "Failed to read '{0}' from backup.", innerException, cancellationToken)
        {
            IsDirectory = isDirectory;
        }

        /// <summary>
        /// Custom-message overload: fmt must still contain {0} if the logical path is to appear in
        /// the message.
        /// </summary>
        public CloudPathReadError(Path path, string fmt, bool isDirectory, Exception innerException, CancellationToken cancellationToken = default(CancellationToken)) : base(path, fmt, innerException, cancellationToken)
        {
            IsDirectory = isDirectory;
        }

        public CloudPathReadError(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public bool IsDirectory { get; }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class CloudFileSizeLessError : PathWarningException
    {
        /// <summary>
        /// Passes null as the inner exception while still forwarding the token, so InnerException
        /// is null for instances built with these constructors.
        /// </summary>
        public CloudFileSizeLessError(Path path, CancellationToken cancellationToken = default(CancellationToken)) : base(path, "The size for '{0}' is less than expected.", null, cancellationToken)
        {
        }

        public CloudFileSizeLessError(Path path, string fmt, CancellationToken cancellationToken = default(CancellationToken)) : base(path, fmt, null, cancellationToken)
        {
        }

        public CloudFileSizeLessError(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class CloudMetadataError : PathWarningException
    {
        /// <summary>
        /// Same shape as CloudFileSizeLessError: no inner exception, and either the default message
        /// or a caller's fmt, which should keep {0} for the path.
        /// </summary>
        public CloudMetadataError(Path path, CancellationToken cancellationToken = default(CancellationToken)) : base(path, "The metadata for '{0}' is invalid.", null, cancellationToken)
        {
        }

        public CloudMetadataError(Path path, string fmt, CancellationToken cancellationToken = default(CancellationToken)) : base(path, fmt, null, cancellationToken)
        {
        }

        public CloudMetadataError(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
