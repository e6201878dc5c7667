/*
 * Reports the result of a tape retension step as one localized message chosen by the section
 * status. Only Success yields the success text. Every other status yields the failure text, with
 * its advice about tape drive support.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.BA.Core;
using WelmeVio.Globalization;
using WelmeVio.Settings;


namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
    [ClassSetting( ClassSectionType.BACKUP_ENGINE_NTBACKUP)]
    [SettingContextAttribute("Information that may appear in the report for an NTBackup job, html or plaintext")]
    public class RetensionSection : BackupReportSection
    {
        [LocalizedSetting]
        static string lsShortName = "Retension";
        [LocalizedSetting]
        static string lsRetensionSucceeded = "The retension was successful.";
        [LocalizedSetting]
        static string lsRetensionFailed = "The retension failed. Please ensure your tape drive supports retensioning.";

        /// <summary>
        /// Loads the localized values of the ls strings for this type once, before any instance
        /// builds its text.
        /// </summary>
        static RetensionSection()
        {
            LocalizedSettings.Load(typeof(RetensionSection));
        }

        public RetensionSection()
		{
		}

        public RetensionSection(SerializationInfo info, StreamingContext context)
            : base(info,context)
		{
		}

        public override string ShortName
		{
            get { return lsShortName; }
		}

        public override string ToPlainText()
		{
            StringBuilder text = new StringBuilder();

            text.Append(TextMajorHeader(lsShortName, Status));
            if (Status == BackupReportStatus.Success)
            {
                text.Append(lsRetensionSucceeded);
            }
            else
            {
                text.Append(lsRetensionFailed);
            }
			text.Append( TextSmallBreak() );
			
			return text.ToString();
		}
	}
}
