using BackupFlags = Lazarus.LazarusWrapper.BackupFlags;
using VolumeFlags = Lazarus.LazarusWrapper.VolumeFlags;

namespace WelmeVio.Lazarus {
    /// <summary>
    /// Class to help manage all possible backup options
    /// </summary>
    public class BackupOptions {
        /// <summary>
        /// Option to enable verification of the backup
        /// </summary>
        public bool Verify = false;
        /// <summary>
        /// Option to tell -vindex to use the same index as the parent to verify if a couple of clusters are different
        /// </summary>
        public bool VerifyParentIndex = false;
        /// <summary>
        /// Option to set -vindex option for archive verification: pick a random cluster in the index of every block and count the number of sectors that are different between the archive file and the parent archive file
        /// </summary>
        public bool VerifyIndex = false;
        /// <summary>
        /// Option to enable the calculation of a diff files for each backup
        /// </summary>
        public bool DiffFiles = false;
        /// <summary>
        /// Option to enable the generation of a Src.md5 and Synthetic.md5 file for every volume
        /// </summary>
        public bool SaveHiddenPerVolume = false;
        /// <summary>
        /// Option to discard the VSS volumes right away after the backup
        /// </summary>
        public bool DiscardShadow = false;
        /// <summary>
        /// Option to make a backup without VSS
        /// </summary>
        public bool NoVSS = false;
        /// <summary>
        /// Option to make a backup without comparing with the parent, usefull for se partitions
        /// </summary>
        public bool NoCmp = false;
        /// <summary>
        /// Option to make a backup remove the VSS volume and use the parent VSS instead to make the backup
        /// </summary>
        public bool UseParentVss = false;
        /// <summary>
        /// Option to create a VMD file for this backup
        /// </summary>
        public bool CreateVmdFiles = false;
        /// <summary>
        /// Option to create a VMD file for this backup with no changes
        /// </summary>
        public bool CreateVmdFilesEmpty = false;
        /// <summary>
        /// Option to creatte a VMD file for this backup with changes to make it look like a full backup
        /// </summary>
        public bool CreateVmdFilesFull = false;
        /// <summary>
        /// Option to skip the creation of VHD/AVHD for this backup
        /// </summary>
        public bool SkipVhdxCreation = false;
        /// <summary>
        /// Option to create hidden file for this backup
        /// </summary>
        public bool CreateIncrementalHiddenFiles = false;
        /// <summary>
        /// Option to create Reverse Incremental backups right away after the backup is done
        /// </summary>
        public bool CreateReverseIncremental = false;
        /// <summary>
        /// Option to create the Reverse Incremental only at the end of the session to avoid doing more than one reverse incremental backups in the same session
        /// To be used when the session has many backups and each backup has different SkipVHDXCreation options
        /// </summary>
        public bool ReverseIncrementalAtTheEndOfSession = false;
        /// <summary>
        /// Option to skip VHD/AVHDX creation but keep the image
        /// </summary>
        public bool SkipVhdxCreationKeepFile = false;
        /// <summary>
        /// Option to skip index file creation
        /// </summary>
        public bool NoIndex = false;
        /// <summary>
        /// Option to ignore parent index when aligning clusters on backup
        /// </summary>
        public bool IgnoreParentIndex = false;
        /// <summary>
        /// Option to ignore identical clusters
        /// </summary>
        public bool IgnoreSameClustersOnCompare = false;
        /// <summary>
        /// Option to backup volume of type Data
        /// </summary>
        public bool IsVolumeData = false;
        /// <summary>
        /// Option to backup volume of type Bootable
        /// </summary>
        public bool IsVolumeOS = false;
        /// <summary>
        /// Option to backup volume of type System
        /// </summary>
        public bool IsVolumeSystem = false;
        /// <summary>
        /// Option to backup volume of type Recovery
        /// </summary>
        public bool IsVolumeRecovery = false;
        /// <summary>
        /// Option to backup volume of type Empty
        /// </summary>
        public bool IsVolumeEmpty = false;
        /// <summary>
        /// Option to backup volume of type OEM
        /// </summary>
        public bool IsVolumeOEM = false;
        /// <summary>
        /// Option to backup volume of type Undefined
        /// </summary>
        public bool IsVolumeUndefined = false;
        /// <summary>
        /// Get all the options for this backup as a single flag, or set this object options from any valid BackupFlags
        /// </summary>
        public BackupFlags BackupFlags {
            // Builds the value from scratch, so flags held nowhere in this object's fields never
            // appear in the result. Options with no flag handled below are not carried into the
            // value.
            get {
                /* Convert current options to flags value */
                BackupFlags flags = 0;

                // Each option adds its own flag with a bitwise OR, so the order of these checks
                // does not change the result and any mix of options can be combined.
                if (Verify) flags |= BackupFlags.Verify;
                if (VerifyParentIndex) flags |= BackupFlags.VerifyParentIndex;
                if (VerifyIndex) flags |= BackupFlags.VerifyIndex; 
                if (DiffFiles) flags |= BackupFlags.DiffFiles;
                if (SaveHiddenPerVolume) flags |= BackupFlags.SaveHiddenPerVolume;
                if (DiscardShadow) flags |= BackupFlags.DiscardShadow;
                if (NoVSS) flags |= BackupFlags.NoVSS;
                if (NoCmp) flags |= BackupFlags.NoCmp;
                if (UseParentVss) flags |= BackupFlags.UseParentVss;
                if (CreateVmdFilesEmpty) flags |= BackupFlags.CreateVmdFilesEmpty;
                if (CreateVmdFilesFull) flags |= BackupFlags.CreateVmdFilesFull;
                if (SkipVhdxCreation) flags |= BackupFlags.SkipVhdxCreation;
                if (CreateIncrementalHiddenFiles) flags |= BackupFlags.CreateIncrementalHiddenFiles;
                if (CreateReverseIncremental) flags |= BackupFlags.CreateReverseIncremental;
                if (ReverseIncrementalAtTheEndOfSession) flags |= BackupFlags.ReverseIncrementalAtTheEndOfSession;
                if (SkipVhdxCreationKeepFile) flags |= BackupFlags.SkipVhdxCreationKeepFile;
                if (NoIndex) flags |= BackupFlags.NoIndex;
                if (IgnoreParentIndex) flags |= BackupFlags.IgnoreParentIndex;
                if (IgnoreSameClustersOnCompare) flags |= BackupFlags.IgnoreSameClustersOnCompare;

                return flags;
            }
            // Every option handled here is reassigned, not merged, so options missing from the
            // value become false even if they were true before. An option is true only when its
            // flag's bits overlap the value. For example, a value holding only Verify and NoIndex
            // leaves every other option here false.
            set {
                /* Convert value as flags to current options */
                Verify = ((int)value & (int)BackupFlags.Verify) > 0;
                // Same rule as the line above: the option follows whether its flag is present in
                // the value, so clearing a flag from the value turns the option off here.
                VerifyParentIndex = ((int)value & (int)BackupFlags.VerifyParentIndex) > 0;
                VerifyIndex = ((int)value & (int)BackupFlags.VerifyIndex) > 0;
                DiffFiles = ((int)value & (int)BackupFlags.DiffFiles) > 0;
                SaveHiddenPerVolume = ((int)value & (int)BackupFlags.SaveHiddenPerVolume) > 0;
                DiscardShadow = ((int)value & (int)BackupFlags.DiscardShadow) > 0;
                NoVSS = ((int)value & (int)BackupFlags.NoVSS) > 0;
                NoCmp = ((int)value & (int)BackupFlags.NoCmp) > 0;
                UseParentVss = ((int)value & (int)BackupFlags.UseParentVss) > 0;
                CreateVmdFilesEmpty = ((int)value & (int)BackupFlags.CreateVmdFilesEmpty) > 0;
                CreateVmdFilesFull = ((int)value & (int)BackupFlags.CreateVmdFilesFull) > 0;
                SkipVhdxCreation = ((int)value & (int)BackupFlags.SkipVhdxCreation) > 0;
                CreateIncrementalHiddenFiles = ((int)value & (int)BackupFlags.CreateIncrementalHiddenFiles) > 0;
                CreateReverseIncremental = ((int)value & (int)BackupFlags.CreateReverseIncremental) > 0;
                ReverseIncrementalAtTheEndOfSession = ((int)value & (int)BackupFlags.ReverseIncrementalAtTheEndOfSession) > 0;
                SkipVhdxCreationKeepFile = ((int)value & (int)BackupFlags.SkipVhdxCreationKeepFile) > 0;
                NoIndex = ((int)value & (int)BackupFlags.NoIndex) > 0;
                IgnoreParentIndex = ((int)value & (int)BackupFlags.IgnoreParentIndex) > 0;
                IgnoreSameClustersOnCompare = ((int)value & (int)BackupFlags.IgnoreSameClustersOnCompare) > 0;
            }
        }
        /// <summary>
        /// Get the volume options as a single flag, or set this object volume options from any valid VolumeFlags
        /// </summary>
        public VolumeFlags VolumeFlags {
            // Starts at zero, so with no volume option set the result is zero. That same value is
            // what the setter reads back as Undefined.
            get {
                VolumeFlags flags = 0;

                // Undefined takes priority over every other volume type. While it is true the
                // result is zero, even if Data, OS or other types are also set, because the engine
                // receives no bits for them. Clearing Undefined makes those stored types visible
                // again.
                if (!IsVolumeUndefined) {
                    if (IsVolumeData) flags |= VolumeFlags.VolumeData;
                    if (IsVolumeOS) flags |= VolumeFlags.VolumeOS;
                    if (IsVolumeSystem) flags |= VolumeFlags.VolumeSystem;
                    if (IsVolumeRecovery) flags |= VolumeFlags.VolumeRecovery;
                    if (IsVolumeEmpty) flags |= VolumeFlags.VolumeEmpty;
                    if (IsVolumeOEM) flags |= VolumeFlags.VolumeOEM;
                }

                return flags;
            }
            set {
                /* Flags with value zero should be Undefined, in other cases, only when some other flag is defined must be set to undefined */
                IsVolumeUndefined = value == 0;

                // These lines read IsVolumeUndefined, so it has to be assigned on the line above
                // first. Moving that assignment below would test the old value instead of the new
                // one. A zero value therefore clears every specific type and leaves only
                // Undefined. Any non-zero value clears Undefined and keeps each type whose flag is
                // present. For example, Data combined with Bootable sets IsVolumeData and
                // IsVolumeOS, and the getter then returns that same combination.
                IsVolumeData = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeData) > 0;
                IsVolumeOS = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeOS) > 0;
                IsVolumeSystem = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeSystem) > 0;
                IsVolumeRecovery = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeRecovery) > 0;
                IsVolumeEmpty = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeEmpty) > 0;
                IsVolumeOEM = !IsVolumeUndefined && ((int)value & (int)VolumeFlags.VolumeOEM) > 0;
            }
        }
    }
}
