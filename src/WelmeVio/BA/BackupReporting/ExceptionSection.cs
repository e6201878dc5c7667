/*
 * Report section that holds exception details for a backup and renders them as plain text. The
 * text is a major header built from the localized heading and the section status, then the
 * accumulated Log text, then a small break. The exception can be supplied at construction together
 * with the backup condition it belongs to. The static constructor loads the localized label fields
 * before any instance reads them.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.File)]
    [SettingContext("Information that may appear in the report, html or plaintext", "")]
    public class ExceptionSection : GenericLogSection
    {
        #region Language_Settings

        [LocalizedSettingAttribute]
        private static string lsSectionHeader = "Exception Details";
        [LocalizedSettingAttribute]
        private static string lsShortName = "Exceptions";
        [LocalizedSettingAttribute]
        private static string lsExceptionDetails = "Exception Details";
        
        #endregion

        #region Settings
        #endregion

        #region -= Constructors =-

        public ExceptionSection()
        {
        }

        public ExceptionSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Runs once, before the first instance is created or a static field is read, so ShortName
        /// and the header already see the loaded values.
        /// </summary>
        static ExceptionSection()
        {
            // Init loading of Language variables
            LocalizedSettings.Load(typeof(ExceptionSection));
        }

        public ExceptionSection(BackupConditionEnum backupConditionEnum, Exception offendingException)
        {
            this.AddException(backupConditionEnum, offendingException);
        }

        #endregion        
        #region -= Internal Methods =-
        #endregion
        #region -= Public Methods =-
        #region -= Override Methods =-

        public override string ShortName
        {
            get
            {
                return ExceptionSection.lsShortName;
            }
        }

        #endregion
        #region -= Methods =-
        #endregion
        #endregion
        #region -= Overrided Methods =-

        public override string ToPlainText()
        {
            StringBuilder retVal = new StringBuilder();
            // Header, log and break are appended in this order; moving them changes the layout of
            // the plain-text report.
            retVal.Append(TextMajorHeader(ExceptionSection.lsSectionHeader, this.Status));
            retVal.Append(this.Log);
            retVal.Append(TextSmallBreak());
            return retVal.ToString();
        }

        public override string ToSmallSummary()
        {
            return "To do";
        }

        #endregion
    }
}
