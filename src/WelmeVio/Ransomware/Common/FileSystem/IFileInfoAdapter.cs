/*
 * Abstracts a file for scanning. It combines FileInfo-style metadata and access control, the
 * traverser and scanner paths with optional guest context, and two settable status flags.
 * Implementations can be ordered against each other.
 */
using System;
using System.Security.AccessControl;

namespace WelmeVio.Ransomware.Common.FileSystem
{
    public interface IFileInfoAdapter : IComparable<IFileInfoAdapter>
    {
        string TraverserPath { get; }

        string ScannerPath { get; }

        string GuestName { get; }

        string VhdName { get; }

        int? PartitionNumber { get; }

        /// <summary>
        /// In FileInfoAdapter this is true exactly when GuestName is non-null.
        /// </summary>
        bool IsGuest { get; }


        DateTime CreationTime { get; }

        bool Exists { get; }

        string Extension { get; }

        string FullName { get; }

        DateTime LastWriteTime { get; }

        DateTime LastWriteTimeUtc { get; }

        long Length { get; }

        string Name { get; }

        string DirectoryName { get; }

        FileSecurity GetAccessControl();

        void SetAccessControl(FileSecurity security);

        bool IsUnknownContentState();

        void SetUnknownContentState(bool value);


        bool IsUnableToOpen();

        void SetUnableToOpen(bool value);
    }
}
