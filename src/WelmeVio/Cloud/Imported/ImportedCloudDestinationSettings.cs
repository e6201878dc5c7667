/*
 * Holds one machine-scoped setting, the imported cloud destination type, in a single shared
 * instance. The static constructor builds that instance, whose private constructor calls
 * LoadSettings, and then passes the type to StaticSettings.Load. Callers read or set
 * ImportedCloudDestinationType, call Save to persist it or Load to read it again. An instance
 * rebuilt by deserialization runs CheckSettingsUpgrade through OnDeserialization, at settings
 * version 1.
 */
using WelmeVio.Custom;
using System;
using WelmeVio.Settings;

namespace WelmeVio.Cloud.Imported
{
    [Serializable]
    [ClassSetting(ClassSectionType.Machine)]
    public class ImportedCloudDestinationSettings : SettingsBase
    {
        [NonSetting]
        static readonly ImportedCloudDestinationSettings _instance;
        static ImportedCloudDestinationSettings()
        {
            _instance = new ImportedCloudDestinationSettings();
            // Runs only after _instance is assigned, so Instance is already set by the time any
            // static member is used.
            StaticSettings.Load(typeof(ImportedCloudDestinationSettings));
        }

        /// <summary>
        /// The property below stores any enum value unchanged, with no range check.
        /// </summary>
        [Setting]
        private ImportedCloudDestinationType importedCloudDestinationType;
        private ImportedCloudDestinationSettings()
        {
            LoadSettings();
        }
        /// <summary>
        /// Unlike the private constructor, this path does not call LoadSettings; state comes from
        /// the serialized data.
        /// </summary>
        public ImportedCloudDestinationSettings(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context)
                                              :
                                              base(info, context)
        {
        }
        public static ImportedCloudDestinationSettings Instance
        {
            get { return _instance; }
        }
        public void Load()
        {
            LoadSettings();
        }
        public void Save()
        {
            SaveSettings();
        }
        /// <summary>
        /// The upgrade check runs after the base deserialization step, so it sees the restored
        /// field values.
        /// </summary>
        public override void OnDeserialization(Object sender)
        {
            base.OnDeserialization(sender);
            Init();
        }
        public ImportedCloudDestinationType ImportedCloudDestinationType
        {
            get { return importedCloudDestinationType; }
            set
            {
                importedCloudDestinationType = value;
            }
        }
        void Init()
        {
            CheckSettingsUpgrade();
        }
        public override int CurrentSettingsVersion
        {
            get
            { return 1; }
        }
        protected override bool SaveOnSettingsUpgrade
        {
            get { return true; }
        }
        /// <summary>
        /// Adds no upgrade steps of its own and returns whatever the base class returns.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            return base.HandleSettingsUpgrade();
        }
    }
}
