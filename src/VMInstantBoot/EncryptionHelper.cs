using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.DependencyInjection;
using Ninject;

namespace VMInstantBoot
{
    /// <summary>
    /// Paths inside an encrypted backup: a job folder is mounted (decrypted) through the backup
    /// encryption manager with the password given, and a path under it maps to the same path under
    /// the mount. Without a password a path stays as it is. Each job folder's mount is held while
    /// paths of it are in use, and released when the last use is released or the helper is disposed.
    /// </summary>
    public class EncryptionHelper : IDisposable
    {
        private class Mount
        {
            public ICBFSConnectHandler Handler;
            public int Uses;
        }

        private readonly Action<string> _logError;
        private readonly Dictionary<string, Mount> _mounts = new Dictionary<string, Mount>(StringComparer.OrdinalIgnoreCase);

        public EncryptionHelper(Action<string> logError)
        {
            _logError = logError;
        }

        /// <summary>
        /// The path to use for a path under the job folder: the path itself for a backup that
        /// isn't encrypted (no password), else the path under the job folder's mount (read only
        /// where asked). keepRunning: the caller keeps the mount past its command (it releases it
        /// itself, or the helper's Dispose does). ignoreCounter: the use isn't counted, so one
        /// release frees the mount.
        /// </summary>
        public string GetPath(string password, string jobFolder, string path, bool readOnly, bool keepRunning, bool ignoreCounter = false)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(jobFolder))
                return path;

            Mount mount;
            if (!_mounts.TryGetValue(jobFolder, out mount))
            {
                IBackupEncryptionManager manager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
                // A backup given with a password is an encrypted one: the manager mounts it decrypted only for this kind.
                NinjectKernel.Instance.Get<IEncryptionAesConfigurationProvider>().EncryptionKind = EncryptionKind.EncryptedWithCBFS;
                mount = new Mount { Handler = manager.AcquireHandler(jobFolder, password, readOnly, false, false) };
                _mounts.Add(jobFolder, mount);
            }
            if (!ignoreCounter)
                mount.Uses++;

            return Rebase(path, jobFolder, mount.Handler.VirtualDirectory);
        }

        /// <summary>
        /// The path in the backup itself for a path under one of the mounts (as the engine reports
        /// a parent disk); any other path as it is.
        /// </summary>
        public string GetBackingPath(string password, string path)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(path))
                return path;

            foreach (var mount in _mounts)
            {
                if (IsUnder(path, mount.Value.Handler.VirtualDirectory))
                    return Rebase(path, mount.Value.Handler.VirtualDirectory, mount.Key);
            }
            return path;
        }

        /// <summary>
        /// Releases one use of the job folder's mount, and the mount with its last use.
        /// </summary>
        public void ReleaseHandler(string jobFolder)
        {
            Mount mount;
            if (string.IsNullOrEmpty(jobFolder) || !_mounts.TryGetValue(jobFolder, out mount))
                return;

            if (--mount.Uses > 0)
                return;

            _mounts.Remove(jobFolder);
            Release(mount.Handler);
        }

        public bool AnyHandler()
        {
            return _mounts.Count > 0;
        }

        public void Dispose()
        {
            foreach (var mount in _mounts.Values.ToList())
                Release(mount.Handler);
            _mounts.Clear();
        }

        private void Release(ICBFSConnectHandler handler)
        {
            try
            {
                NinjectKernel.Instance.Get<IBackupEncryptionManager>().ReleaseHandler(handler);
            }
            catch (Exception ex)
            {
                _logError?.Invoke(ex.Message);
            }
        }

        private static bool IsUnder(string path, string folder)
        {
            return !string.IsNullOrEmpty(folder) && path.StartsWith(folder.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        private static string Rebase(string path, string fromFolder, string toFolder)
        {
            if (!IsUnder(path, fromFolder))
                return path;
            return toFolder.TrimEnd('\\', '/') + path.Substring(fromFolder.TrimEnd('\\', '/').Length);
        }
    }
}
