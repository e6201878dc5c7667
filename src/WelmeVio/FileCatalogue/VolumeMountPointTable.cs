using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.IO;

using WelmeVio.Preferences;
using WelmeVio.Traverser;

using WelmeVio.VSSInterop;

using IoPath = System.IO.Path;
using Path = WelmeVio.Traverser.Path;
using WelmeVio.Settings;
using WelmeVio.Serialization.Stores;

using WelmeVio.Logging;
using WelmeVio.Collections;


namespace WelmeVio.FileCatalogue
{
    [Serializable]
    [ClassSetting(ClassSectionType.User, StoreType.RegistryHKEY_USER, "temp", false)]
    public class VolumeMountPointTable: SettingsBase
    {
        // File in which this will be stored is the temp path + fileName + ".config"
        [KeySetting]
        string fileName = "VolumeMountPointTable";

        [Setting]
        private SerializableDictionary<string, string> serializableDict = new SerializableDictionary<string,string>();

        /// <summary>
        /// The Path dictionaries are runtime-only. The string form is what gets persisted, and it
        /// is rebuilt on load and on save.
        /// </summary>
        [NonSetting]
        Dictionary<Path, Path> dict = new Dictionary<Path, Path>();

        // Reverse dictionary
        [NonSetting]
        Dictionary<Path, Path> reverseDict = new Dictionary<Path, Path>();

        public VolumeMountPointTable()
        {
        }

        /// <summary>
        /// A missing file leaves the table empty. Load errors are logged, not thrown.
        /// </summary>
        public VolumeMountPointTable(Path directoryPath)
        {
            try
            {
                Path path = directoryPath.Construct(new Path.Component(this.FileName));

                if (File.Exists(path.LogicalPath))
                {
                    // Copy the file to the path from which we are loading it
                    Path copyPath = Path.FromString(FilePath);

                    if (!Directory.Exists(copyPath.Parent.LogicalPath))
                    {
                        Directory.CreateDirectory(copyPath.Parent.LogicalPath);
                    }
                    File.Copy(path.LogicalPath, this.FilePath, true);


                    base.LoadSettings();

                    try
                    {
                        File.Delete(this.FilePath);
                    }
                    catch {}

                    // Reparse the serializable dictionary to give us the real dictionary
                    foreach (KeyValuePair<string, string> pair in serializableDict)
                    {
                        // Turn the serialized key and value into a Path structure
                        Path realKey = Path.FromString(pair.Key.ToString());
                        Path realVal = Path.FromString(pair.Value.ToString());

                        // Add them to the track points
                        dict[realKey] = realVal;
                        // If two originals map to the same pseudo path, the reverse map keeps the
                        // last one.
                        reverseDict[realVal] = realKey;
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("VolumeMountPointTable", "Error loading: " + e.ToString());
            }
        }

        public VolumeMountPointTable(SerializationInfo info, StreamingContext context) : base (info, context) { }

        public string FilePath
        {
            get
            {
                return IoPath.Combine(WelmeVio.Preferences.BasicPreferences.GetInstance().TempPath, this.fileName + ".config");
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName + ".config";
            }
        }

        public void SaveToFile()
        {
            // Rebuilds the persisted form from dict on every save, so reverse-only state is not
            // stored.
            serializableDict = new SerializableDictionary<string, string>();

            // Parse the dictionary into a serialized form. The dictionary is of type <Path, Path>, but- it should be really of
            // type <string, string>.
            // This hack (because WelmeVio.Traverser.Path is not natively serializable)
            // We re-construct a serializable form of the dictionary to save us the immense pain of causing WelmeVio.Traverser.Path to become serializable.
            foreach (KeyValuePair<Path, Path> pair in dict)
            {
                // Turn the dictionary into a serialized form
                serializableDict[pair.Key.LogicalPath] = pair.Value.LogicalPath;
            }

            base.SaveSettingsDirectToFile(null);
        }


        /// <summary>
        /// Return whether this VMP table is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return dict.Count == 0;
            }
        }

        /// <summary>
        /// Add an OriginalMountpoint <-> PseudoMountPoint pair to this dictionary. This also adds its reverse to the reverse dictionary
        /// </summary>
        /// <param name="originalMountPoint">The original volume mount point (from the time of backup)</param>
        /// <param name="pseudoMountPoint">The pseudo volume mount point (generated at backup time)</param>
        public void Add(Path originalMountPoint, Path pseudoMountPoint)
        {
            this.dict[originalMountPoint] = pseudoMountPoint;
            this.reverseDict[pseudoMountPoint] = originalMountPoint;
        }

        /// <summary>
        /// Return the pseudomountpoint associated with the given OriginalMountPoint.
        /// </summary>
        /// <returns>The OriginalMountPoint given if it does not have an associated pseudomountpoint, the pseudomountpoint if it is in the map</returns>
        public Path GetPseudoMountPoint(Path originalMountPoint)
        {
            Path pseudoMountPoint;
            return this.dict.TryGetValue(originalMountPoint, out pseudoMountPoint) ? pseudoMountPoint : originalMountPoint;
        }

        /// <summary>
        /// Return the original mount point associated with a given pseudomountpoint
        /// </summary>
        /// <returns>The pseudomountpoint given if it does not have an associated originalmountpoint, the associated originalmountpoint if it is in the map</returns>
        public Path GetOriginalMountPoint(Path pseudoMountPoint)
        {
            Path originalMountPoint;
            return this.reverseDict.TryGetValue(pseudoMountPoint, out originalMountPoint) ? originalMountPoint : pseudoMountPoint;
        }

        // Autogenerate a pseudomountpoint given an original mountpoint
        public Path AutoGeneratePseudoMountPointAndAdd(Path originalMountPoint)
        {
            string pseudoMP = originalMountPoint.LogicalPath;

            if(pseudoMP.StartsWith(@"\\"))
            {
                pseudoMP = pseudoMP.Substring(2);
                int nextBackslash = pseudoMP.IndexOf(@"\");
                if( nextBackslash > 0)
                {
                    pseudoMP = pseudoMP.Substring(0, nextBackslash) + "_" + pseudoMP.Substring(nextBackslash + 1);
                }
            }

            pseudoMP = pseudoMP.Replace( IoPath.DirectorySeparatorChar, '-');
            pseudoMP = pseudoMP.Replace(IoPath.VolumeSeparatorChar.ToString(), "");
            pseudoMP += @":\";

            Path pseudoMountPoint = Path.FromString(pseudoMP);

            dict[originalMountPoint] = pseudoMountPoint;

            return pseudoMountPoint;
        }

        /// <summary>
        /// Translate a path according to the volume mount point dictionary, e.g.:
        /// With the dictionary [\\?\Volume{GUID}\ <-> freebsd] if
        /// We are given a path \\?\Volume{GUID}\Path\To\Dir, then
        /// We return freebsd\Path\To\Dir
        /// About the only use of this method is to decide the real path to open when building a catalogue
        /// </summary>
        public Path Translate(Path fullPath)
        {
            return translate(fullPath, dict);
        }

        /// <summary>
        /// Reverse translate a path according to the volume mount point dictionary, e.g.:
        /// With the dictionary [\\?\Volume{GUID}\ <-> freebsd] if
        /// We are given a path freebsd\Path\To\File.Ext, then
        /// We return \\?\Volume{GUID}\Path\To\File.ext
        /// About the only use of this method is to decide the real path to open when restoring a catalogue
        /// </summary>
        public Path ReverseTranslate(Path pseudoPath)
        {
            return translate(pseudoPath, reverseDict);
        }

        /// <summary>
        /// translate an arbitrary path using the supplied volume mount point dictionary
        /// </summary>
        private Path translate(Path path, Dictionary<Path, Path> dictionary)
        {
            Path translated = path;
            foreach (KeyValuePair<Path, Path> pair in dictionary)
            {
                translated = translated.Reparent(pair.Key, pair.Value);
            }
            return translated;
        }
    }
}
