/*
 * Exposes a FileInfo through IFileInfoAdapter so scanning code can read file metadata and
 * permissions. It also attaches extra context: the path the traverser saw, the path actually read,
 * and optional guest, disk and partition details. Two per-file flags record content-state and open
 * failures found during scanning. Those flags live only on this instance and are not stored with
 * the file.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using WelmeVio.Ransomware.Common.Extensions;

namespace WelmeVio.Ransomware.Common.FileSystem
{
    [System.Diagnostics.DebuggerDisplay("{fileInfo.FullName}")]
    public class FileInfoAdapter : IFileInfoAdapter
    {
        private readonly FileInfo fileInfo;

        private bool isUnknownContentState;
        private bool isUnableToOpen;

        public FileInfoAdapter(FileInfo file)
        {
            this.fileInfo = file;
        }

        public FileInfoAdapter(string filePath)
        {
            this.fileInfo = new FileInfo(filePath);
        }

        /// <summary>
        /// The scannerPath is what gets wrapped. The traverserPath is stored as given and may
        /// differ from it.
        /// </summary>
        public FileInfoAdapter(string traverserPath, string scannerPath, string guestName = null, string vhdName = null, int? partitionNumber = null)
            : this(scannerPath)
        {
            this.TraverserPath = traverserPath;
            this.GuestName = guestName;
            this.VhdName = vhdName;
            this.PartitionNumber = partitionNumber;
        }

        public string TraverserPath { get; }
        /// <summary>
        /// This is the FullName of the wrapped FileInfo, so a relative scannerPath comes back as an
        /// absolute path.
        /// </summary>
        public string ScannerPath => this.FullName;
        public string GuestName { get; }
        public string VhdName { get; }
        public int? PartitionNumber { get; }
        public bool IsGuest => this.GuestName != null;

        /// <summary>
        /// These read through to FileInfo, which caches attributes after the first access. Length
        /// throws if the file does not exist.
        /// </summary>
        public DateTime CreationTime => this.fileInfo.CreationTime;
        public bool Exists => this.fileInfo.Exists;
        public string Extension => this.fileInfo.Extension;
        public string FullName => this.fileInfo.FullName;
        public DateTime LastWriteTime => this.fileInfo.LastWriteTime;
        public DateTime LastWriteTimeUtc => this.fileInfo.LastWriteTimeUtc;
        public long Length => this.fileInfo.Length;
        public string Name => this.fileInfo.Name;
        public string DirectoryName => this.fileInfo.DirectoryName;

        public FileSecurity GetAccessControl()
        {
            return this.fileInfo.GetAccessControl();
        }

        public void SetAccessControl(FileSecurity security)
        {
            this.fileInfo.SetAccessControl(security);
        }

        public bool IsUnknownContentState()
        {
            return this.isUnknownContentState;
        }
        public void SetUnknownContentState(bool value)
        {
            this.isUnknownContentState = value;
        }

        public bool IsUnableToOpen()
        {
            return this.isUnableToOpen;
        }
        public void SetUnableToOpen(bool value)
        {
            this.isUnableToOpen = value;
        }

        public int CompareTo(IFileInfoAdapter other)
        {
            // Compares full paths ordinally and case-insensitively, so C:\Data\a.txt and
            // c:\data\A.TXT compare as 0. The other argument must not be null.
            return string.Compare(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
