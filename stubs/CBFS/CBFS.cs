// Stands in for CBFS Connect, the callback file-system kernel driver (Windows only, not served)
// through which the backup encryption manager (013) shows an encrypted backup folder as a folder of
// clear files: the driver asks the storage callbacks for each file's data and hands them what is
// written. No kernel file system can be mounted here, so the stand-in's mount point is a folder of
// its own: mounting reads every file of the storage through the callbacks into it, and unmounting
// writes back through them what was written, added or deleted there (not when mounted read-only).
using System;
using System.Collections.Generic;
using System.IO;

namespace CBFSConnect
{
    /// <summary>
    /// What the driver calls to reach the files it shows: their names relative to the mount point,
    /// their data, and their deletion.
    /// </summary>
    public interface ICBFSStorage
    {
        IEnumerable<string> ListFiles();

        Stream OpenFile(string name, bool write);

        void DeleteFile(string name);
    }

    public sealed class CBFS
    {
        private readonly ICBFSStorage storage;
        private readonly Dictionary<string, DateTime> mountedFiles = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public CBFS(ICBFSStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// The stand-in is the driver, so it is always installed.
        /// </summary>
        public static bool IsDriverInstalled()
        {
            return true;
        }

        public static string GetDriverVersion()
        {
            return typeof(CBFS).Assembly.GetName().Version.ToString();
        }

        public string MountPoint { get; private set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// Raised when the storage fails under a mounted file system.
        /// </summary>
        public event EventHandler StorageFailed;

        public void Mount()
        {
            string mountPoint = Path.Combine(Path.GetTempPath(), "cbfs", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mountPoint);
            try
            {
                foreach (string name in storage.ListFiles())
                {
                    string file = Path.Combine(mountPoint, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (Stream source = storage.OpenFile(name, false))
                    using (Stream target = File.Create(file))
                    {
                        source.CopyTo(target);
                    }
                    mountedFiles[name] = File.GetLastWriteTimeUtc(file);
                }
            }
            catch
            {
                Directory.Delete(mountPoint, true);
                mountedFiles.Clear();
                throw;
            }
            MountPoint = mountPoint;
        }

        public void Unmount()
        {
            if (MountPoint == null)
            {
                throw new InvalidOperationException("The file system is not mounted.");
            }

            try
            {
                if (!ReadOnly)
                {
                    WriteBack();
                }
            }
            catch
            {
                StorageFailed?.Invoke(this, EventArgs.Empty);
                throw;
            }
            Directory.Delete(MountPoint, true);
            MountPoint = null;
            mountedFiles.Clear();
        }

        private void WriteBack()
        {
            var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in Directory.GetFiles(MountPoint, "*", SearchOption.AllDirectories))
            {
                string name = file.Substring(MountPoint.Length).TrimStart(Path.DirectorySeparatorChar);
                present.Add(name);
                DateTime mounted;
                if (mountedFiles.TryGetValue(name, out mounted) && mounted == File.GetLastWriteTimeUtc(file))
                {
                    continue;
                }
                using (Stream source = File.OpenRead(file))
                using (Stream target = storage.OpenFile(name, true))
                {
                    source.CopyTo(target);
                }
            }
            foreach (string name in mountedFiles.Keys)
            {
                if (!present.Contains(name))
                {
                    storage.DeleteFile(name);
                }
            }
        }
    }
}
