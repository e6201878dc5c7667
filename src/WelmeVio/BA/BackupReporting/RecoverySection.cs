using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using WelmeVio.BA.Statistics;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using CatalogueEngineType = WelmeVio.FileCatalogue.BackupManagement.BackupEngineType;

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Report section that says how the backed-up machine can be recovered from this backup:
    /// whether boot files and an optical recovery disc are included, the machine's firmware, and
    /// which drivers or services a recovery replaces.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.File)]
    [SettingContext("Information that may appear in the report, html or plaintext", "")]
    public class RecoverySection : GenericLogSection
    {
        /// <summary>
        /// The firmware the backed-up machine boots with.
        /// </summary>
        [LocalizedSetting]
        public enum HardwareType
        {
            [Description("None")]
            None,
            [Description("Unknown")]
            Unknown,
            [Description("BIOS (IBM PC)")]
            IBM_PC,
            [Description("UEFI")]
            UEFI
        }

        #region Language_Settings

        [LocalizedSetting]
        private static string lsShortName = "Recovery";
        [LocalizedSetting]
        private static string lsIncludeBootFiles = "Boot files included";
        [LocalizedSetting]
        private static string lsCreateOptical = "Recovery disc can be created";
        [LocalizedSetting]
        private static string lsHardware = "Firmware";
        [LocalizedSetting]
        private static string lsReplaceWithCompatible = "Replaces drivers with compatible ones";
        [LocalizedSetting]
        private static string lsReplaceWithSDIDrivers = "Replaces storage drivers";
        [LocalizedSetting]
        private static string lsReplaceWithWindowsSvc = "Replaces Windows services";
        [LocalizedSetting]
        private static string lsIsUsingNTBackup = "Uses Windows backup";
        [LocalizedSetting]
        private static string lsYes = "Yes";
        [LocalizedSetting]
        private static string lsNo = "No";

        #endregion

        #region Settings

        [Setting]
        private bool includeBootFiles;
        [Setting]
        private bool createOptical;
        [Setting]
        private CatalogueEngineType engineType;
        [Setting]
        private HardwareType hardware;
        [Setting]
        private bool replaceWithCompatible;
        [Setting]
        private bool replaceWithSDIDrivers;
        [Setting]
        private bool replaceWithWindowsSvc;
        [Setting]
        private bool isUsingNTBackup;

        #endregion

        public RecoverySection() { }

        public RecoverySection(bool includeBootFiles, bool createOptical, CatalogueEngineType engineType, HardwareType hardwareType,
            bool replaceWithCompatible, bool replaceWithSDIDrivers, bool replaceWithWindowsSvc, bool isUsingNTBackup)
        {
            this.includeBootFiles = includeBootFiles;
            this.createOptical = createOptical;
            this.engineType = engineType;
            this.hardware = hardwareType;
            this.replaceWithCompatible = replaceWithCompatible;
            this.replaceWithSDIDrivers = replaceWithSDIDrivers;
            this.replaceWithWindowsSvc = replaceWithWindowsSvc;
            this.isUsingNTBackup = isUsingNTBackup;
        }

        public RecoverySection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static RecoverySection()
        {
            LocalizedSettings.Load(typeof(RecoverySection));
        }

        public override string ShortName
        {
            get { return lsShortName; }
        }

        /// <summary>
        /// Nothing to say about recovery: no boot files, no recovery disc, no replacements.
        /// </summary>
        public bool IsEmpty
        {
            get { return !includeBootFiles && !createOptical && !replaceWithCompatible && !replaceWithSDIDrivers && !replaceWithWindowsSvc; }
        }

        public RecoveryStats GenerateStatistics()
        {
            return new RecoveryStats(includeBootFiles, createOptical, hardware, isUsingNTBackup);
        }

        private static string YesNo(bool value)
        {
            return value ? lsYes : lsNo;
        }

        public override string ToPlainText()
        {
            StringBuilder text = new StringBuilder();
            text.Append(TextMajorHeader(ShortName, this.Status));
            text.AppendLine(string.Format("{0}: {1}", lsIncludeBootFiles, YesNo(includeBootFiles)));
            text.AppendLine(string.Format("{0}: {1}", lsCreateOptical, YesNo(createOptical)));
            text.AppendLine(string.Format("{0}: {1}", lsHardware, LocalizedEnums.ToString(hardware)));
            text.AppendLine(string.Format("{0}: {1}", lsReplaceWithCompatible, YesNo(replaceWithCompatible)));
            text.AppendLine(string.Format("{0}: {1}", lsReplaceWithSDIDrivers, YesNo(replaceWithSDIDrivers)));
            text.AppendLine(string.Format("{0}: {1}", lsReplaceWithWindowsSvc, YesNo(replaceWithWindowsSvc)));
            text.AppendLine(string.Format("{0}: {1}", lsIsUsingNTBackup, YesNo(isUsingNTBackup)));
            text.Append(TextSmallBreak());
            return text.ToString();
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            base.WriteSectionElements(writer);
            BackupReportSection.WritePropertyElement(writer, "includebootfiles", includeBootFiles.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "createoptical", createOptical.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "enginetype", engineType.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "hardware", hardware.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "replacewithcompatible", replaceWithCompatible.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "replacewithsdidrivers", replaceWithSDIDrivers.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "replacewithwindowssvc", replaceWithWindowsSvc.ToString().ToLower());
            BackupReportSection.WritePropertyElement(writer, "isusingntbackup", isUsingNTBackup.ToString().ToLower());
        }
    }
}
