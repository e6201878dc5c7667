/*
 * Collects the results of checking backup destinations. Media names go into the successful and
 * unsuccessful lists inherited from GenericListSection, and findings are attached as
 * BackupConditions. AmalgamateEmbeddedCheck folds another check's lists and conditions into this
 * one, lowering most critical findings to major warnings on the way. ToPlainText renders the lists
 * under localized headings, whose values are loaded by the static constructor before the type is
 * first used. A separate pair of flags records whether a bootable-media result was reported and
 * what it was.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_backupselections.jpg")]
    public class DestinationCheckSection : GenericListSection
    {
        // Constructors

        public DestinationCheckSection()
            : base()
        {
            // Only the parameterless constructor sets the inherited status to Success; the
            // deserialization constructor leaves status to whatever the base constructor sets.
            status = BackupReportStatus.Success;
        }
        public DestinationCheckSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static DestinationCheckSection()
        {
            // Runs once per type, before the first instance or static member is used, and loads
            // localized values into the [LocalizedSetting] fields below.
            LocalizedSettings.Load(typeof(DestinationCheckSection));
        }

        // Helper methods
        public void AmalgamateEmbeddedCheck(DestinationCheckSection embeddedEngineDestinationCheck)
        {
            //List Items
            foreach (string _listItem in embeddedEngineDestinationCheck.successfulList)
            {
                // AddSuccessful and AddUnsuccessful ignore null and already-present items, so
                // merging the same embedded check twice leaves these lists as they were.
                this.AddSuccessful(_listItem);
            }
            foreach (string _listItem in embeddedEngineDestinationCheck.unsuccessfulList)
            {
                this.AddUnsuccessful(_listItem);
            }

            // Conditions
            var _conditionsToAdd = new List<BackupCondition>();
            // Converted conditions are gathered in a separate list and added only after this loop,
            // so the embedded section's collection is only read while it is being enumerated, even
            // when it is this same section.
            foreach (BackupCondition _condition in embeddedEngineDestinationCheck.conditions)
            {
                // A condition passes through as is unless it is Critical or worse. In that case it
                // is rebuilt as MajorWarning with the same code, info, source and log message, so
                // a Critical condition with some code arrives here as a MajorWarning with that
                // code. EXT_HARD_DRIVE_WRONG_DISK keeps its original severity.
                BackupCondition _conditionToAdd = _condition;
                
                // mess with the severity - can't fail as embedded
                if (_condition.Severity >= BackupConditionSeverity.Critical)
                {
                    if (_condition.Code == BackupConditionEnum.EXT_HARD_DRIVE_WRONG_DISK)
                    {
                        _conditionToAdd = _condition;
                    }
                    else
                    {
                        _conditionToAdd = new BackupCondition(
                                BackupConditionSeverity.MajorWarning,
                                _condition.Code,
                                _condition.AdditionalInfo,
                                _condition.Source,
                                _condition.RelatedLogMessage);
                    }
                }
                _conditionsToAdd.Add(_conditionToAdd);
            }

            foreach (BackupCondition _condition in _conditionsToAdd)
            {
                // This method makes no presence check, so whether repeated merges duplicate
                // conditions depends on AddCondition.
                this.AddCondition(_condition);
            }
        }

        // Localized Settings

        [LocalizedSetting]
        static string lsNoDestinations = "There were no destinations.\n";
        [LocalizedSetting]
        static string lsDestinationsUnavailable = "The following destinations were unavailable:";
        [LocalizedSetting]
        static string lsDestinationsAvailable = "The following destinations were available:";

        /// <summary>
        /// The only public string here; ShortName and the plain-text major header both read it.
        /// </summary>
        [LocalizedSetting]
        public static string lsName = "Destination Check";

        [LocalizedSetting]
        static string lsMediaReportHeader = "Media";
        [LocalizedSetting]
        static string lsReportReportHeader = "Result";

        [LocalizedSetting]
        static string lsDestCheckTableRow1 = "Available";
        [LocalizedSetting]
        static string lsDestCheckTableRow2 = "Media that were successfully tested:";
        [LocalizedSetting]
        static string lsDestCheckTableRow3 = "Unavailable";
        [LocalizedSetting]
        static string lsDestCheckTableRow4 = "Media that could not be accessed:";
        [LocalizedSetting]
        static string lsDestCheckRowValueNone = "(none)";

        // Base overrides

        public override string ShortName
        {
            get { return DestinationCheckSection.lsName; }
        }

        public override string ToPlainText()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(TextMajorHeader(DestinationCheckSection.lsName, Status));

            if (SuccessfulList.Count == 0 && UnsuccessfulList.Count == 0)
            {
                builder.Append(DestinationCheckSection.lsNoDestinations);
            }
            else
            {
                // Only one list is printed, and any unavailable destination hides the available
                // ones. For example, two available and one unavailable prints just the single
                // unavailable name. The available list shows only when nothing failed.
                if (UnsuccessfulList.Count > 0)
                {
                    builder.Append(TextMinorHeader(DestinationCheckSection.lsDestinationsUnavailable));
                    foreach (string _destination in UnsuccessfulList)
                    {
                        builder.Append(_destination + "\n");
                    }
                }
                else if (SuccessfulList.Count > 0)
                {
                    builder.Append(TextMinorHeader(DestinationCheckSection.lsDestinationsAvailable));
                    foreach (string _destination in SuccessfulList)
                    {
                        builder.Append(_destination + "\n");
                    }
                }
            }

            builder.Append(TextSmallBreak());

            return builder.ToString();
        }

        public override string ToSmallSummary()
        {
            return "To do";
        }

        /// <summary>
        /// Adds RECOMMEND_DISK_SPACE at Information severity only when the section does not already
        /// contain it, so repeated calls leave a single such condition.
        /// </summary>
        public void AddDiskSpaceAdvice()
        {
            if (!ContainsCondition(BackupConditionEnum.RECOMMEND_DISK_SPACE))
            {
                this.AddCondition(new BackupCondition(
                                    BackupConditionSeverity.Information,
                                    BackupConditionEnum.RECOMMEND_DISK_SPACE,
                                    string.Empty,
                                    string.Empty));
            }
        }

        /// <summary>
        /// Unlike AddDiskSpaceAdvice, this makes no presence check: it passes the caller's code,
        /// severity and extra info, with an empty source, straight to AddCondition.
        /// </summary>
        public void AddBootableMediaAdvice(BackupConditionEnum bce, string extraInfo, BackupConditionSeverity severity)
        {
            this.AddCondition(
                    new BackupCondition(
                            severity,
                            bce,
                            extraInfo,
                            string.Empty
                        )
                    );
        }

        // Accessors
        #region BootableResult
        private bool bootableResult = false;
        public bool BootableResult
        {
            get { return bootableResult; }
        }
        #endregion

        #region BootableResultSet
        private bool bootableResultSet = false;
        public bool BootableResultSet
        {
            get { return bootableResultSet; }
        }
        #endregion

        /// <summary>
        /// Sets both flags together, so BootableResultSet tells a reported failure apart from no
        /// report at all; BootableResult is false in both of those cases.
        /// </summary>
        public void AddBootableMediaResult(bool success)
        {
            bootableResultSet = true;
            bootableResult = success;
        }

        public string EncryptionDriverVersion { get; set; }
    }
}
