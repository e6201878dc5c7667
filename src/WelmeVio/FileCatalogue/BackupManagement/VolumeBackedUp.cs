using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Traverser;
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
    /// complete volumes, and datasets being backup can backup single files/folders or complete volumes. Volumes for example share these details.
    /// The following class provides logic to compare objects to determine if elements in two catalogs represent the same volume.
    /// </summary>
    [Serializable]
    public class VolumeBackedUp : IEquatable<VolumeBackedUp>
    {
        /// <summary>
        /// Two volumes are equal when both path and complete flag match. The hash uses the path
        /// alone, which stays consistent with that equality.
        /// </summary>
        private string fullPath;
        private bool completeVolumeBackup;

        public VolumeBackedUp(string path, bool completeVolumeBackup)
        {
            this.fullPath = path;
            this.completeVolumeBackup = completeVolumeBackup;
        }

        public Path FullPath
        {
            get { return Path.FromString(fullPath); }
        }

        public Maybe<DriveLetter> DriveLetter
        {
            get { return FullPath.DriveLetter.Map(letter => new DriveLetter(letter)); }
        }

        public bool CompleteVolumeBackup
        {
            get { return completeVolumeBackup; }
            set { completeVolumeBackup = value; }
        }

        public bool Equals(VolumeBackedUp other)
        {
            if (other == null)
            {
                return false;
            }
            if (FullPath == other.FullPath && CompleteVolumeBackup == other.CompleteVolumeBackup)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            VolumeBackedUp objAsVolumeBackup = obj as VolumeBackedUp;
            if (objAsVolumeBackup == null)
            {
                return false;
            }
            else
            {
                return Equals(objAsVolumeBackup);
            }
        }

        public override int GetHashCode()
        {
            return FullPath.GetHashCode();
        }

        public static bool operator ==(VolumeBackedUp vol1, VolumeBackedUp vol2)
        {
            if (((object)vol1 == null) || ((object)vol2 == null))
            {
                return Object.Equals(vol1, vol2);
            }

            return vol1.Equals(vol2);
        }

        public static bool operator !=(VolumeBackedUp vol1, VolumeBackedUp vol2)
        {
            // Here == is the overloaded operator, and it handles null without recursion, so this
            // null check works.
            if (vol1 == null || vol2 == null)
            {
                return !Object.Equals(vol1, vol2);
            }
            return !(vol1.Equals(vol2));
        }
    }
}
