/*
 * Lists the backup files held on an FTP server for a remote backup cache. The server's listing is
 * fetched once and reused until ClearFileList resets it. Date ordering and the cache size total
 * both read that one listing, and this cache reports that it cannot calculate free space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class FTPBackupCache : RemoteBackupCache
    {
        [NonSetting]
        protected FTPServer ftpServer;
        /// <summary>
        /// This is the cached server listing. Null means it is fetched again on the next call to
        /// GetFileList.
        /// </summary>
        [NonSetting]
        private ClientInterface.FTPFileInfo[] files;

        public FTPBackupCache() { }
        public FTPBackupCache(BackupCache copy, FTPServer ftpServer) : base(copy)
        {
            this.ftpServer = ftpServer;
        }

        public FTPServer FTPServer
        {
            get { return ftpServer; }
            set
            {
                ftpServer = value;
            }
        }

        private void GetFileList()
        {
            if (files == null)
                files = ftpServer.Client.ListFiles();
        }

        protected void ClearFileList()
        {
            this.files = null;
        }

        /// <summary>
        /// Keeps only the entries that pass IsBackupFile and sorts them oldest first. Entries with
        /// the same timestamp are ordered by name.
        /// </summary>
        protected override IList<CacheFileInfo> GetBackupFilesByDate()
        {
            GetFileList();

            return (from @file in files.Where(@file => IsBackupFile(@file.Name))
                    orderby @file.DateTime, @file.Name
                    select (CacheFileInfo)@file).ToList();
        }
        /// <summary>
        /// Adds up the Length of every entry in the listing, including entries that IsBackupFile
        /// would reject.
        /// </summary>
        protected override long GetCurrentCacheSize()
        {
            GetFileList();
            long fileSize = 0;
            foreach (CacheFileInfo file in files)
                fileSize += file.Length;
            return fileSize;
        }

        /// <summary>
        /// This always throws. SupportsFreeSpaceCalculation returns false, so callers can check it
        /// before calling here.
        /// </summary>
        protected override ulong GetFreeSpace()
        {
            throw new NotImplementedException("Not implemented in the FTPBackupCache");
        }

        public override bool SupportsFreeSpaceCalculation()
        {
            return false;
        }
        public FTPBackupCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }     
    }
}
