using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;
using WelmeVio.Settings;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using System.Collections;
using WelmeVio.Serialization;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// Object model of the catalog metadata file (see XMLFilename).  It carries
    /// volume and VSS info used for interpreting the catalog.
    /// 
    /// The file can be stored on its own so that it can
    /// be retrieved to support feature improvements.  We don't want 
    /// users to have to back up the whole catalog file and upload it to
    /// our support page just for this file.
    /// 
    /// It can also be handled as a string so that it can be included within
    /// the catalog file as a section, and so that the catalog
    /// file can be accessed without the local presence of the metadata file.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ID)]
    public class WinImageCatalogueMetadata
        : SettingsBase
    {
        /// <summary>
        /// Excluded from the settings so the file name itself is never written into the stored
        /// metadata.
        /// </summary>
        [NonSetting]
        public static readonly string XMLFilename = "WinImageCatalogueMetadata.config";

        [Setting]
        public WinImageBackupVolumes BackedUpVolumes;
        [Setting]
        public VssSnapshotProperties SnapshotProperties; //Used to verify snapshot presence

        [Setting]
        public string VHDDirectory;    //Useful for determining how to present the catalog structure in the TreeView

        [Setting]
        public string WbadminBackupVersion; //Originally used for Shadow Copy detection in Previous Versions

        [Setting]
        public string DestinationGuid;

        [Setting]
        public bool FullCatalogue;

        /// <summary>
        /// Excluded from the settings, so it is only worked out at load time during the version
        /// upgrade.
        /// </summary>
        [NonSetting]
        private bool needsSnapshotDoubleCheck = false; //Used to notify user about shadow copy in Previous Versions

        public bool NeedsSnapshotDoubleCheck
        {
            get { return needsSnapshotDoubleCheck; }
        }

        /// <summary>
        /// In the case that the user locates an online catalog (other than the default)
        /// and then restores the catalog, when we deserialize the metadata, the VHDDirectory
        /// is set to the default catalog path.  Therefore, we want to keep track of the
        /// original path used to fetch the xml file, so that if the online catalog
        /// is local, we use the proper catalog folder.
        /// </summary>
        public string OriginalVHDDirectory { get; set; }

        public override int CurrentSettingsVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// Metadata saved before version 1 has no snapshot check. A snapshot is flagged as needing
        /// a second check only when no snapshot properties were stored and the VHD directory is not
        /// a UNC path.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            base.HandleSettingsUpgrade();

            if (settingsVersion < 1) //when updating to version 1
            {
                // The object cast makes this a reference comparison that ignores any overloaded ==
                // on the type.
                needsSnapshotDoubleCheck = ((object)SnapshotProperties == null) && !PathHandler.IsUNCPath(VHDDirectory);
            }

            return true;
        }

        /// <summary>
        /// Requires True for support of Previous Versions.
        /// </summary>
        public bool HasVSSSnapshot
        {
            get { return (object)this.SnapshotProperties != null; }
        }

        /// <summary>
        /// Needed for binary deserialization, because the class is Serializable and the base
        /// handles the fields.
        /// </summary>
        protected WinImageCatalogueMetadata(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public WinImageCatalogueMetadata()
            : base()
        {
            // Load first, then upgrade, then copy the directory, so OriginalVHDDirectory holds the
            // upgraded value.
            LoadSettings();
            CheckSettingsUpgrade();
            OriginalVHDDirectory = VHDDirectory;
        }

        public static WinImageCatalogueMetadata LoadFromXml(string xml)
        {
            // This instance already runs LoadSettings in its constructor; the values read from the
            // XML below replace what was loaded.
            WinImageCatalogueMetadata regObj = new WinImageCatalogueMetadata();
            string sectionName = SettingsSerializer.GetLoadSectionName(regObj, FieldSetType.Any);
            Hashtable sections = new Hashtable();
            // The XML is handed to the loader as the only section, under the name the serializer
            // expects for this type.
            sections.Add(sectionName, xml);
            // Returns null when loading fails; callers must check for null.
            if (SettingsBase.LoadSettings(regObj, FieldSetType.Settings, null, false, sections))
            {
                // Called directly here, not through CheckSettingsUpgrade, so the snapshot flag is
                // set from the XML that was just loaded.
                regObj.HandleSettingsUpgrade();
                regObj.OriginalVHDDirectory = regObj.VHDDirectory;
                return regObj;
            }
            return null;
        }

        public static string SaveToXml(WinImageCatalogueMetadata obj)
        {
            Hashtable sections = new Hashtable();
            string sectionName = SettingsSerializer.SaveInstance(obj, FieldSetType.Settings, null, sections);
            return (string)sections[sectionName];
        }

        public string SaveToFile(string directory)
        {
            string filePath = System.IO.Path.Combine(directory, XMLFilename);
            // Overwrites any existing metadata file in the directory.
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                string xml = SaveToXml(this);
                sw.Write(xml);
            }
            return filePath;
        }

        public static WinImageCatalogueMetadata LoadFromFile(string fullPath)
        {
            WinImageCatalogueMetadata regObj;
            using (StreamReader sr = new StreamReader(fullPath))
            {
                regObj = LoadFromXml(sr.ReadToEnd());
            }
            return regObj;
        }
    }
}
