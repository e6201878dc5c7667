/*
 * Describes one backed-up volume by its GUID, label and optional drive letter. It decides whether
 * a path belongs to the volume by matching either the path's drive letter or its volume GUID, and
 * gives the volume's original path, preferring the drive letter and falling back to a GUID-based
 * path. Equality and hashing use all three fields.
 */
using System;
using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.FileCatalogue
{
    [Serializable]
    public class WinImageBackupVolumeInfo: IBackedUpItemsInfo
    {
        public Guid VolumeGUID;
        public string VolumeLabel;
        public DriveLetter DriveLetter;
        public WinImageBackupVolumeInfo(Guid guid, string volumeLabel, DriveLetter driveLetter)
        {
            this.VolumeGUID = guid;
            this.VolumeLabel = volumeLabel;
            this.DriveLetter = driveLetter;
        }

        public WinImageBackupVolumeInfo(){}

        public override string ToString()
        {
            return "VolumeGUID {" + this.VolumeGUID.ToString() + "}, label '" + this.VolumeLabel + "' mounted at " + (this.MountedToDriveLetter ? this.DriveLetter.Drive : "(none)");
        }

        /// <summary>
        /// A null drive letter is what marks the volume as not mounted to a letter.
        /// </summary>
        public bool MountedToDriveLetter {
            get {
                return this.DriveLetter != null;
            }
        }

        /// <summary>
        /// The path's drive letter and volume GUID are each enumerated as zero or more values; a
        /// match on either one is enough to return true.
        /// </summary>
        public bool IncludesPath(Path path)
        {
            foreach(var driveletter in path.DriveLetter)
            {
                if (new DriveLetter(driveletter) == this.DriveLetter)
                {
                    return true;
                }
            }
            foreach(var id in path.VolumeGuid)
            {
                if (id == this.VolumeGUID)
                {
                    return true;
                }
            }
            return false;
        }

        public Path OriginalPath {
            get {
                // Falls back to the GUID path both when there is no drive letter and when it
                // equals DriveLetter.None.
                if (this.DriveLetter != null && this.DriveLetter != DriveLetter.None)
                    return Path.FromString(this.DriveLetter.Path);
                else
                    return Path.FromVolumeGuid(this.VolumeGUID);
            }
        }


        public override bool Equals(object obj)
        {
            var other = obj as WinImageBackupVolumeInfo;
            if (other == null)
            {
                return false;
            }
            // Two infos are equal only if drive letter, GUID and label all match; the drive
            // letters are compared with the DriveLetter == operator.
            return other.DriveLetter == this.DriveLetter && other.VolumeGUID == this.VolumeGUID && other.VolumeLabel == this.VolumeLabel;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal infos get equal hashes.
            return String.Format("{0}{1}{2}", this.DriveLetter.Letter, this.VolumeGUID, this.VolumeLabel).GetHashCode();
        }
    }
}
