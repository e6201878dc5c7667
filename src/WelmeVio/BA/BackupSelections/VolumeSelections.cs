/*
 * Holds whole-volume selections and keeps them unique by IsEqual, which ignores case and trailing
 * backslashes. Entries can be looked up by volume or by a path under one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections {
    [ClassSetting(ClassSectionType.BackupSetting)]
    [Serializable]
    public class VolumeSelections : BackupSelectionsBase {
        public VolumeSelections() {}

        public VolumeSelections(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Skips a volume equal to one already held, so duplicates never enter the list.
        /// </summary>
        public void AddVolumeSelection(VolumeSelection selection) {
            foreach (VolumeSelection vol in Selections) {
                if (vol.IsEqual(selection))
                    return;
            }

            base.AddSelection(selection);
        }

        public void RemoveVolumeSelection(VolumeSelection selection) {
            // Matches are gathered first because removing from the list while enumerating it would
            // throw.
            var toRemove = new List<VolumeSelection>();

            foreach (VolumeSelection vol in Selections) {
                if (vol.IsEqual(selection))
                    toRemove.Add(vol);
            }

            foreach (VolumeSelection vol in toRemove)
                selections.Remove(vol);
        }

        /// <summary>
        /// True when the path lies under any selected volume's name.
        /// </summary>
        public bool IsVolumeIncludedForPath(string path) {
            foreach (VolumeSelection vol in Selections) {
                if (WelmeVio.IO.PathHandler.IsSubdirectoryOf(path, vol.VolumeName))
                    return true;
            }
            return false;
        }

        public bool IsVolumeIncluded(VolumeSelection volSelection) {
            foreach (VolumeSelection vol in Selections) {
                if (vol.IsEqual(volSelection))
                    return true;
            }

            return false;
        }
    }
}
