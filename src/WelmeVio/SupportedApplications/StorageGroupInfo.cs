/*
 * Records one storage group's name and whether it is a recovery storage group. Both values are set
 * only by the constructor and exposed through read-only properties, and the class is marked
 * serializable so instances can be serialized.
 */
namespace WelmeVio.SupportedApplications
{
    using System;

    /// <summary>
    /// Simple class to hold information about retrieved storage groups.
    /// </summary>
    [Serializable]
    public class StorageGroupInfo
    {
        private string storageGroupName;
        public string StorageGroupName
        {
            get { return storageGroupName; }
        }

        private bool isRecoveryStorageGroup;
        public bool IsRecoveryStorageGroup
        {
            get { return isRecoveryStorageGroup; }
        }

        public StorageGroupInfo(string storageGroupName, bool isRecoveryStorageGroup)
        {
            this.storageGroupName = storageGroupName;
            this.isRecoveryStorageGroup = isRecoveryStorageGroup;
        }
    }
}
