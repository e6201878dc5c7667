/*
 * Stores a list of CSV file paths as plain strings in a settings object marked for the temp file
 * store. One constructor captures paths from Path objects. Another reads a store saved earlier in
 * a given directory: it copies that directory's .config file to the temp location, loads the
 * settings, then deletes the temp copy. GetAllCSVPaths turns the stored strings back into Path
 * objects on demand, and SaveToFile writes the current settings straight to file.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Preferences;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using System.Collections.Generic;
using System.IO;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    [Serializable] 
    [ClassSetting(ClassSectionType.System, StoreType.File, "temp", false)]
    public class CSVPathStore : SettingsBase
    {
        
        [KeySetting]
        private string fileName = "CSVPathStore";
        [Setting]
        private string[] csvPaths = new string[0];

        /// <summary>
        /// Only each path's LogicalPath string is kept, because the string array is the serialised
        /// setting.
        /// </summary>
        public CSVPathStore(IEnumerable<Path> csvPaths)
        {
            var paths = new List<String>();
            foreach (var path in csvPaths )
            {
                paths.Add(path.LogicalPath);      
            }
            this.csvPaths = paths.ToArray();
        }

        /// <summary>
        /// Any failure in the copy, load or delete is swallowed. The instance then keeps its empty
        /// csvPaths array, and IsEmpty reports true.
        /// </summary>
        public CSVPathStore(Path directoryPath)
        {
            try
            {
                File.Copy(directoryPath.Construct(new Path.Component(this.FileName)).LogicalPath, this.FilePath, true);
                base.LoadSettings();
                File.Delete(this.FilePath);
            }
            catch
            {
            }
        }

        public CSVPathStore(SerializationInfo info, StreamingContext context): base(info, context)
        {
            
        }

        public String FilePath
        {
            get
            {
                return System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, this.fileName + ".config");
            }
        }

        public String FileName
        {
            get
            {
                return this.fileName + ".config";
            }
        }

        public IEnumerable<Path> GetAllCSVPaths()
        {
            foreach (var stringPath in csvPaths)
            {
                yield return Path.FromString(stringPath);
            }
        }

        /// <summary>
        /// Each call rebuilds a Path for every stored string and compares them with Equals,
        /// stopping at the first match.
        /// </summary>
        public bool ContainsCSVPath(Path path)
        { 
            foreach (var containedPath in this.GetAllCSVPaths())
            {
                if (containedPath.Equals(path)) return true;               
            }
            return false;
        }

        public void SaveToFile()
        {
            base.SaveSettingsDirectToFile();
        }

        public bool IsEmpty
        {
            get
            {
                return this.csvPaths.Length == 0;
            }
        }

    }
}
