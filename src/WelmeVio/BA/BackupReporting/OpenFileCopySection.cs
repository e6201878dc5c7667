/*
 * A list section for open files met during a backup: files that were copied go in the successful
 * list and locked ones in the unsuccessful list. SetSkippedFileCondition turns any unsuccessful
 * entry into a MinorWarning for skipped files. Unless both lists are empty, ToPlainText prints
 * both of them, each under its own heading, with a (none) placeholder for an empty list.
 */
using System;
using System.Text;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    [SettingContext("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_openfile.jpg")]
    public class OpenFileCopySection : GenericListSection
    {
        // Private variables
        [Setting]
        string lsSectionHeader = "Open File Copy Report";

        //constructors
        public OpenFileCopySection()
            : base()
        {
            // Copies the localized lsName through ShortName into this instance's [Setting] header,
            // replacing its initial text; only the parameterless constructor does this.
            lsSectionHeader = this.ShortName;
        }
        public OpenFileCopySection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static OpenFileCopySection()
        {
            // Loads localized values into the static [LocalizedSetting] fields once per type,
            // before first use.
            LocalizedSettings.Load(typeof(OpenFileCopySection));
        }

        public void SetSkippedFileCondition()
        {
            // With no unsuccessful entries nothing is added. Each call with locked files adds
            // another condition, since no presence check is made. The condition's source is the
            // runtime type name, which names a subclass when one is used.
            if (this.unsuccessfulList.Count > 0)
            {
                this.AddCondition(new BackupCondition(
                                BackupConditionSeverity.MinorWarning,
                                BackupConditionEnum.BACKUP_SKIPPED_FILES,
                                string.Empty,
                                this.GetType().Name));
            }
        }

        // Localized Settings
        [LocalizedSetting]
        static string lsCopied = "The following files were successfully copied";
        [LocalizedSetting]
        static string lsNotCopied = "The following files could not be copied";
        [LocalizedSetting]
        static string lsNoOpenFiles = "There were no open files";
        [LocalizedSetting]
        static string lsNone = "(none)";
        [LocalizedSetting]
        static string lsName = "Open File Copy";
        [LocalizedSetting]
        static string lsBackedUpHeading1 = "Open Files";
        [LocalizedSetting]
        static string lsBackedUpHeading2 = "Report";
        [LocalizedSetting]
        static string lsBackedUpRow1 = "Successfully backed up";
        [LocalizedSetting]
        static string lsBackedUpRow2 = "Open files that were successfully backed up:";
        [LocalizedSetting]
        static string lsBackedUpRowValueNone = "(none)";
        [LocalizedSetting]
        static string lsBackedUpRow3 = "Unsuccessfully backed up";
        [LocalizedSetting]
        static string lsBackedUpRow4 = "Open files that were locked (cannot be backed up):";

        public override string ShortName
        {
            get { return OpenFileCopySection.lsName; }
        }

        public override string ToPlainText()
        {
            StringBuilder text = new StringBuilder();

            // Uses the per-instance header rather than the static lsName.
            text.Append(TextMajorHeader(lsSectionHeader, Status));

            if (SuccessfulList.Count == 0 && UnsuccessfulList.Count == 0)
            {
                // When both lists are empty, only this line is written, with no trailing newline
                // before the closing break.
                text.Append(lsNoOpenFiles);
            }
            else
            {
                // Both headings appear whenever either list has entries. For example, three copied
                // files and none locked prints the three names under lsCopied and (none) under
                // lsNotCopied.
                text.Append(TextMinorHeader(lsCopied));
                if (SuccessfulList.Count == 0)
                {
                    text.Append(lsNone + "\n");
                }
                else
                {
                    foreach (string fileName in SuccessfulList)
                    {
                        text.Append(fileName + "\n");
                    }
                }

                text.Append(TextMinorHeader(lsNotCopied));
                if (UnsuccessfulList.Count == 0)
                {
                    text.Append(lsNone + "\n");
                }
                else
                {
                    foreach (string fileName in UnsuccessfulList)
                    {
                        text.Append(fileName + "\n");
                    }
                }
            }

            text.Append(TextSmallBreak());

            return text.ToString();
        }

        public override string ToSmallSummary()
        {
            return "To do";
        }
    }
}
