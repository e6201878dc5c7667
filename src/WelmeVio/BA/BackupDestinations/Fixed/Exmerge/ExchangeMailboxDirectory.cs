/*
 * A serializable fixed backup destination that names a directory for exported Exchange mailboxes
 * and holds a grouping method for its backup scheme. The path is stored as assigned and resolved
 * on every read through RequestTranslate and path sanitizing. DoReplaceVariables writes that
 * resolved form back into the field. The grouping method is pushed into the scheme when the scheme
 * or the method changes and after deserialization, and GroupingMethodUpdated subscribers are told
 * each time. A nested actions class checks the destination by creating the directory when it is
 * missing.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.Exmerge;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupDestinations.Fixed.Exmerge
{
    [Serializable]
    [ClassSetting(ClassSectionType.MemberNoClassName)]
    public class ExchangeMailboxDirectory : FixedDestination
    {
        [LocalizedSetting]
        private static string lsDescriptionShort = "Directory";
        [LocalizedSetting]
        private static string lsName = "Exchange mailbox directory";
        [LocalizedSetting]
        private static string lsDescriptionLong = "Directory to export Exchange Mailboxes";

        public string DestinationPath
        {
            get
            {
                // The getter returns a translated, sanitized copy while the field keeps the raw
                // value, so each read repeats the translation.
                string s = path;
                s = RequestTranslate(s);
                s = WelmeVio.IO.PathHandler.SanitizePath(s);
                return s;
            }
            set { path = value; }
        }

        public override void DoReplaceVariables()
        {
            // Assigning the property to itself stores the translated, sanitized path in the field,
            // so later reads start from the resolved value.
            DestinationPath = DestinationPath;
            base.DoReplaceVariables();
        }

        /// <summary>
        /// Concurrency is keyed by the volume root of the resolved path, so two destinations on the
        /// same volume report the same concurrency path.
        /// </summary>
        public override string ConcurrencyPath => Path.FromString(DestinationPath).VolumeRoot.LogicalPath;

        [Setting] 
        public string path;

        [Setting]
        private GroupingMethod groupingMethod;

        /// <summary>
        /// Because the backing field is not serialized, a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event GroupingMethodUpdatedHandler GroupingMethodUpdated;

        public ExchangeMailboxDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            // The default path is an "Exmerge" folder under the preferences temp path, and the
            // default grouping is quarterly.
            DestinationPath = System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "Exmerge");
            myActions = new CActions(this);
            groupingMethod = GroupingMethod.Quarterly;
        }

        /// <summary>
        /// This constructor does not set myActions or the grouping state; OnDeserialization
        /// rebuilds the actions and re-applies the grouping method.
        /// </summary>
        public ExchangeMailboxDirectory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        static ExchangeMailboxDirectory()
        {
            LocalizedSettings.Load(typeof(ExchangeMailboxDirectory));
        }

        public override void OnDeserialization(object sender)
        {
            // The actions object is rebuilt around this instance, then the stored grouping method
            // is re-applied to the restored scheme.
            myActions = new CActions(this);
            UpdateSchemeGroupingMethod();
        }

        private void UpdateSchemeGroupingMethod()
        {
            // Only a DailyExport scheme receives the grouping method. Other schemes are left as
            // they are, but the event below still fires.
            if (BackupScheme is DailyExport dailyExport)
                dailyExport.GroupingMethod = groupingMethod;

            GroupingMethodUpdated?.Invoke(groupingMethod);
        }

        public override BackupScheme BackupScheme
        {
            get { return base.BackupScheme; }
            set
            {
                base.BackupScheme = value;
                // The base setter runs first so that the grouping method is applied to the new
                // scheme.
                UpdateSchemeGroupingMethod();
            }
        }

        public GroupingMethod GroupingMethod
        {
            get { return groupingMethod; }
            set
            {
                groupingMethod = value;
                UpdateSchemeGroupingMethod();
            }
        }

        public override string UI_Name => lsName;

        public override string UI_DescriptionLong => lsDescriptionLong;

        public override string UI_DescriptionShort => lsDescriptionShort;

        public override string UI_BackupLocation => DestinationPath;

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            // This destination adds no setting controls of its own.
            return new ExpandableSettingControl[0];
        }

        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            // No wizard control is built here, so any call throws.
            throw new NotSupportedException("ExmergeEngine should be called here");
        }

        public override DestinationType DestinationType => DestinationType.ExchangeMailboxDirectory;

        public override BackupScheme[] GetBackupSchemes()
        {
            // Each call returns a new one-element array holding a fresh DailyExport built from
            // this destination's engine capabilities.
            return new BackupScheme[] { new DailyExport(engineCapabilities) };
        }

        public override GenericMedium CreateTestGenericMedium()
        {
            return new ExchangeMailboxDirectoryLocation();
        }

        [Serializable]
        private class CActions : DestinationActions
        {
            private ExchangeMailboxDirectory dest;

            public CActions(ExchangeMailboxDirectory dest) : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            /// <summary>
            /// If the directory is missing it is created. A creation failure adds an UltraCritical
            /// condition with the exception message, lists the path as unsuccessful and returns at
            /// once. An existing or newly created directory is listed as successful.
            /// </summary>
            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                var dcs = new DestinationCheckSection();
                dcs.Status = BackupReportStatus.Success;

                if (!System.IO.Directory.Exists(dest.DestinationPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(dest.DestinationPath);
                    }
                    catch (Exception e)
                    {
                        dcs.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXCHANGE_MAILBOX_DIRECTORY_DOES_NOT_EXIST, e.Message, Category));
                        dcs.AddUnsuccessful(dest.DestinationPath);
                        return dcs;
                    }

                    dcs.AddSuccessful(dest.DestinationPath);
                }
                else
                {
                    dcs.AddSuccessful(dest.DestinationPath);
                }

                return dcs;                
            }
        }

        /// <summary>
        /// The handler receives the grouping method that has just been applied.
        /// </summary>
        public delegate void GroupingMethodUpdatedHandler(GroupingMethod newMethod);
    }
}
