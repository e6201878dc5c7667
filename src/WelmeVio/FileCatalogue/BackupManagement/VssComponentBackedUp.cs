using System;
using System.Linq;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    /// <summary>
    /// This case is added to provide support for two catalogs being after the system state was backed up. One has the system state files and the other has
    /// vss shadow copy information. The second catalog may not have the system state files in it. While creating the backup summary from the FileCatalogue
    /// (BackupSummary.FromFileCatalogue), once a system state is found in the catalog, it is best to skip involking the logic because it is repetitive and
    /// would result in duplicate data being written in the BackupSummary makign it inconsistent. 
    /// So in cases of  such a scenario two catalogs may contain the same set of info for 
    /// the following: ssytem state files, shadow copies, who backed up what, bacause the system state take complete volumes, vss based applications take
    /// complete volumes, and datasets being backup can backup single files/folders or complete volumes. VssComponents for example share these details.
    /// The following class provides logic to compare objects to determine if elements in two catalogs represent the same vss component.
    /// </summary>
    [Serializable]
    public class VssComponentBackedUp : IEquatable<VssComponentBackedUp>
    {
        /// <summary>
        /// Only IEquatable.Equals is defined, with no Equals(object) or GetHashCode override, so
        /// hash sets and dictionaries fall back to reference identity.
        /// </summary>
        private Guid writerId;
        private string componentName;
        private Guid instanceId;
        private string logicalPath;
        private string caption;

        public VssComponentBackedUp(Guid writerId, string componentName, Guid instanceId, string logicalPath, string caption)
        {
            this.writerId = writerId;
            this.componentName = componentName;
            this.instanceId = instanceId;
            this.logicalPath = logicalPath;
            this.caption = caption;
        }

        public bool Equals(VssComponentBackedUp other)
        {
            // Throws when other is null. Caption and logical path play no part in equality.
            return other.WriterId == this.WriterId &&
                other.InstanceId == this.InstanceId &&
                other.ComponentName == this.ComponentName;
        }

        /// <summary>
        /// Null caption and logical path are read as "", though ComponentName can still return
        /// null.
        /// </summary>
        public string Caption { get { return caption == null ? "" : caption; } }

        public string LogicalPath { get { return logicalPath == null ? "" : logicalPath; } }

        public Guid WriterId { get { return writerId; } }

        public string ComponentName { get { return componentName; } }
        public Guid InstanceId { get { return instanceId; } }
    }
}
