using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using ITraverserSelection = WelmeVio.Traverser.BackupSelections.ITraverserSelection;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    /// <summary>
    /// Selections of an image job: whole volumes, or files and folders where the destination takes
    /// them, plus exclusions, system state/bare metal and VSS applications.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BackupEngine)]
    public class WinImageEngineSelectionsCollection : SelectionsCollection, IFileAndVolumeSelectionsCollection, IFileExclusionsSelectionsCollection, ISystemSelectionsCollection, IVssSelectionsCollection
    {
        public WinImageEngineSelectionsCollection()
            : base(new BackupSelectionsBase[] { new VolumeSelections(), new FileSelections(), new FileExclusionSelections(), new SystemSelections(), new VssSelections() })
        {
        }

        public WinImageEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // Older jobs stored volumes only; their file selections are built from the volumes.
            if (FileSelections == null)
                SynchVolumeSelectionsToFileSelections();
            if (FileExclusionSelections == null)
                FileExclusionSelections = new FileExclusionSelections();
            if (SystemSelections == null)
                SystemSelections = new SystemSelections();
        }

        /// <summary>
        /// With files and folders the file selections lead and the volumes follow them; an image of
        /// whole volumes takes its file selections from the volumes.
        /// </summary>
        public void SynchSelections(bool supportsFilesAndFolders)
        {
            if (supportsFilesAndFolders && FileSelections != null)
                SynchFileSelectionsToVolumeSelections();
            else
                SynchVolumeSelectionsToFileSelections();
        }

        /// <summary>
        /// The volumes the image will hold as far as the selections tell before VSS expansion: each
        /// selected volume and the volume of each included path, each once.
        /// </summary>
        public string[] EstimatedSourceVolumes
        {
            get
            {
                var result = new List<string>();
                foreach (VolumeSelection volume in VolumeSelections.Selections)
                {
                    if (!result.Contains(volume.VolumeName))
                        result.Add(volume.VolumeName);
                }
                if (FileSelections != null)
                {
                    foreach (ITraverserSelection selection in FileSelections)
                    {
                        FileSelection fileSelection = (FileSelection)selection;
                        if (!fileSelection.IsInclude)
                            continue;
                        string volumeName = new VolumeSelection(WelmeVio.Traverser.Path.FromString(fileSelection.Path).VolumeRoot.LogicalPath).VolumeName;
                        if (!result.Contains(volumeName))
                            result.Add(volumeName);
                    }
                }
                return result.ToArray();
            }
        }

        public VolumeSelections VolumeSelections
        {
            get { return GetSelection<VolumeSelections>(); }
        }

        public FileSelections FileSelections
        {
            get { return GetSelection<FileSelections>(); }
            set { SetSelection(value); }
        }

        public FileExclusionSelections FileExclusionSelections
        {
            get { return GetSelection<FileExclusionSelections>(); }
            set { SetSelection(value); }
        }

        public SystemSelections SystemSelections
        {
            get { return GetSelection<SystemSelections>(); }
            set { SetSelection(value); }
        }

        public VssSelections VssSelections
        {
            get { return GetSelection<VssSelections>(); }
            set { SetSelection(value); }
        }

        /// <summary>
        /// Replaces the file selections with one per selected volume.
        /// </summary>
        public void SynchVolumeSelectionsToFileSelections()
        {
            FileSelections fileSelections = new FileSelections();
            foreach (VolumeSelection volumeSelection in VolumeSelections.Selections)
                fileSelections.AddSelection(volumeSelection.AsFileSelection);
            FileSelections = fileSelections;
        }

        /// <summary>
        /// Replaces the volume selections with the volume of each included path, each once.
        /// </summary>
        public void SynchFileSelectionsToVolumeSelections()
        {
            var volumeRoots = new List<WelmeVio.Traverser.Path>();
            foreach (ITraverserSelection selection in FileSelections)
            {
                FileSelection fileSelection = (FileSelection)selection;
                if (!fileSelection.IsInclude)
                    continue;
                WelmeVio.Traverser.Path volumeRoot = WelmeVio.Traverser.Path.FromString(fileSelection.Path).VolumeRoot;
                if (!volumeRoots.Contains(volumeRoot))
                    volumeRoots.Add(volumeRoot);
            }

            VolumeSelections volumes = new VolumeSelections();
            foreach (WelmeVio.Traverser.Path volumeRoot in volumeRoots)
                volumes.AddVolumeSelection(new VolumeSelection(volumeRoot.LogicalPath));
            SetSelection(volumes);
        }
    }
}
