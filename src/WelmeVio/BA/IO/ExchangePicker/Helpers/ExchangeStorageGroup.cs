/*
 * Wraps a StorageGroupInfo together with the logon it was read with and exposes its name and
 * recovery flag.
 */
using System;
using WelmeVio.BA.BackupSelections;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangeStorageGroup
    {
        private StorageGroupInfo info;
        public readonly LogonUPD Logon;
        
        public ExchangeStorageGroup(StorageGroupInfo info, LogonUPD logon)
        {
            this.info = info;
            Logon = logon;
        }

        public string Name
        {
            get { return info.StorageGroupName; }
        }

        public bool IsRecoveryStorageGroup
        {
            get { return info.IsRecoveryStorageGroup; }
        }

        /// <summary>
        /// The selection carries only the name and this logon, not the StorageGroupInfo.
        /// </summary>
        public ExchangeStorageSelection GetStorageSelection()
        {
            return new ExchangeStorageSelection(Name, Logon);
        }
    }
}
