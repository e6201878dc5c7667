/*
 * Report section that carries the result of the license check. Callers set LicenseState, and the
 * XML output adds it as a lowercase "licensestate" element after the base elements. The section
 * has no detail part, and the static constructor loads its localized short name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.File)]
    [SettingContext("Information that may appear in the report, html or plaintext", "")]
    public class LicenseSection : GenericLogSection
    {
        #region Language_Settings

        [LocalizedSettingAttribute]
        private static string lsShortName = "License check";
        [LocalizedSettingAttribute]
        private static string lsTrial = "Trial";
        [LocalizedSettingAttribute]
        private static string lsLicensed = "Licensed";

        #endregion

        #region Settings

        /// <summary>
        /// Holds the enum's default value until LicenseState is set.
        /// </summary>
        [Setting]
        private LicenseCheckState licenseState;

        #endregion

        #region -= Constructors =-

        public LicenseSection() { }

        public LicenseSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static LicenseSection()
        {
            // Init loading of Language variables
            LocalizedSettings.Load(typeof(LicenseSection));
        }

        #endregion        
        #region -= Internal Methods =-
        #endregion
        #region -= Public Methods =-
        #region -= Override Methods =-

        public override bool HasDetailSection
        {
            get
            {
                return false;
            }
        }

        public override string ShortName
        {
            get
            {
                return LicenseSection.lsShortName;
            }
        }

        public LicenseCheckState LicenseState
        {
            get
            {
                return this.licenseState;
            }
            set
            {
                this.licenseState = value;
            }
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            base.WriteSectionElements(writer);
            // Base elements come first; ToString().ToLower() writes the member name, so a state
            // named Trial would appear as "trial".
            BackupReportSection.WritePropertyElement(writer, "licensestate", this.licenseState.ToString().ToLower());
        }

        #endregion
        #region -= Methods =-
        #endregion
        #endregion
        #region -= Overrided Methods =-
        #endregion        
    }
}
