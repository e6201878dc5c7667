using System;
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// The class is Serializable mainly so that the volumes
    /// are included in the online catalog.  This is used when
    /// PrineRex restores a catalog file from another computer
    /// (via the catalogs.bain file).
    /// </summary>
    [Serializable]
    public class WinImageBackupVolumes : IBackedUpItemsInfo
    {
        /// <summary>
        /// Can be null when the list constructor is given null; NumberOfVolumes allows for that,
        /// but the other members enumerate it directly.
        /// </summary>
        private List<WinImageBackupVolumeInfo> volumeContained;

        /// <summary>
        /// The list passed in is kept as is, not copied, so later changes by the caller show up
        /// here.
        /// </summary>
        public WinImageBackupVolumes(List<WinImageBackupVolumeInfo> backedUpVolumes)
        {
            this.volumeContained = backedUpVolumes;
        }
        public WinImageBackupVolumes()
        {
            this.volumeContained = new List<WinImageBackupVolumeInfo>();
        }

        //Useful for determining how to present the catalog structure in the TreeView
        public int NumberOfVolumes
        {
            get
            {
                if (volumeContained != null)
                {
                    return volumeContained.Count;
                }
                return 0;
            }
        }

        public List<WinImageBackupVolumeInfo> VolumesDetected
        {
            get { return volumeContained; }
        }

        /// <summary>
        /// Lazy enumeration: a volume inserted before enumeration finishes makes the enumerator
        /// throw.
        /// </summary>
        public IEnumerable<WinImageBackupVolumeInfo> GetAllVolumes()
        {
            foreach (WinImageBackupVolumeInfo volume in this.volumeContained)
            {
                yield return volume;
            }
        }

        //Used for (restore) file access feature
        public WinImageBackupVolumeInfo LookForDriveLetter(DriveLetter letter)
        {
            foreach (WinImageBackupVolumeInfo volume in this.volumeContained)
            {
                if (volume.DriveLetter == letter)
                {
                    return volume;
                }
            }
            return null;
        }

        //Used for (restore) file access feature
        public WinImageBackupVolumeInfo LookForGuid(Guid guid)
        {
            foreach (WinImageBackupVolumeInfo volume in this.volumeContained)
            {
                if (volume.VolumeGUID == guid)
                {
                    return volume;
                }
            }
            return null;
        }

        /// <summary>
        /// Used while building up volume information from
        /// the original VSS snapshot source.
        /// </summary>
        /// <param name="vol"></param>
        public void InsertVolume(WinImageBackupVolumeInfo vol)
        {
            // Duplicates are skipped by the element type's equality, so inserting the same volume
            // twice keeps one entry.
            if (!this.volumeContained.Contains(vol))
            {
                this.volumeContained.Add(vol);
            }
        }

        //This is used for confirming support of the Previous Versions wizard.
        public bool IncludesPath(Path path)
        {
            foreach (WinImageBackupVolumeInfo volume in this.volumeContained)
            {
                if (volume.IncludesPath(path))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
