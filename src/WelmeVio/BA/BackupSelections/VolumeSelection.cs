/*
 * Names one whole volume to back up and normalises the name for storing, comparing and hashing.
 * Local names are lower-cased with trailing backslashes trimmed; UNC names keep their case. It
 * always passes the runtime test and is always active.
 */
using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;

namespace WelmeVio.BA.BackupSelections {
    [Serializable]
    public class VolumeSelection : IBackupSelection {
        public VolumeSelection(string name) {
            VolumeName = name;
        }

        /// <summary>
        /// Example: "D:\" is stored as "d:" and read back as "d:"; "\\srv\share\\" is stored as
        /// "\\srv\share" and read back as "\\srv\share\".
        /// </summary>
        public string VolumeName {
            get { return FixSourcePath(Name); }
            set { Name = GetCleanedVolumeName(value); }
        }

        /// <summary>
        /// Compares the stored name with the cleaned form of the argument, ignoring case.
        /// </summary>
        public bool IsEqual(string vol) {
            return String.Equals(Name, GetCleanedVolumeName(vol), StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsEqual(VolumeSelection other) {
            return String.Equals(VolumeName, other.VolumeName, StringComparison.InvariantCultureIgnoreCase);
        }

        private string Name;

        /// <summary>
        /// Lower-casing matches the case-insensitive Equals, so equal volumes hash alike.
        /// </summary>
        public override int GetHashCode() {
            return VolumeName.ToLowerInvariant().GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            var other = obj as VolumeSelection;
            return IsEqual(other);
        }

        private static string GetCleanedVolumeName(string vol) {
            if (vol.StartsWith("\\\\")) {
                return vol.TrimEnd('\\');
            }
            return vol.ToLowerInvariant().TrimEnd('\\');
        }

        private static string FixSourcePath(string path) {
            path = path.TrimEnd('\\');
            if (path.StartsWith("\\\\"))
                path += "\\";
            return path;
        }

        public override string ToString() {
            return Name ?? String.Empty;
        }

        /// <summary>
        /// Example: "d:" becomes an included directory selection for "D:\".
        /// </summary>
        public FileSelection AsFileSelection {
            get {
                string volumePath = ToString();
                if (!volumePath.EndsWith("\\")) {
                    volumePath += "\\";
                }
                var pi = new PathInfo(volumePath.ToUpperInvariant());
                return new FileSelection(pi, true, true);
            }
        }

        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock = false) {
            conditions = new BackupCondition[] {};
            return true;
        }

        public bool HasActiveSelections() {
            return true;
        }
    }
}
