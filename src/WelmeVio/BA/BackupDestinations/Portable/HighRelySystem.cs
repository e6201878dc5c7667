namespace WelmeVio.BA.BackupDestinations.Portable
{
    using System;
    using WelmeVio.Settings;
    using Globalization;
    using Traverser;
    using System.Text;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using WelmeVio.BA.BackupEngines;
    using System.Runtime.Serialization;
    using Notifications;

    /// <summary> Abstract high rely system </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.CurrentAndStatic)]
    public abstract class HighRelySystem : PortableDestination
    {
        /// <summary> Localized name setting </summary>
        [LocalizedSetting]
        protected static string lsName = "High-Rely";

        /// <summary> Localized description setting </summary>
        [LocalizedSetting]
        protected static string lsDescriptionLong = "Hot swappable, eSata or USB server-attached, multi-disk storage systems.";

        /// <summary> Localized reminder text setting </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        protected static string lsReminderTextDefault = "Please make sure that media caddy {0} is connected to {1} so your scheduled backup can be performed.";

        /// <summary> Localized options title </summary>
        [LocalizedSetting]
        protected static string lsOptionsTitle = "High-Rely options";

        /// <summary> The number of bays </summary>
        [Setting] 
        private int numberOfBays;

        /// <summary> The drives list </summary>
        [Setting] 
        private StringCollection drives;

        /// <summary> The saved device mapping </summary>
        [Setting] 
        private StringCollection savedDriveMapping;

        /// <summary> The device mapping structure </summary>
        [NonSetting]
        private Dictionary<CaddyId, int> driveMapping;

        /// <summary> The number of other external drives </summary>
        [Setting]
        private int numberOfOtherDrives;

        /// <summary> Immutable representation of a mapping between a caddy id and a bay id </summary>
        [Serializable]
        public class DriveMapping
        {
            /// <summary> The caddy id </summary>
            public readonly CaddyId CaddyId;

            /// <summary> The 0 based bay id </summary>
            public readonly int BayNumber;

            /// <summary> Ctor </summary>
            /// <param name="caddyId">The caddy id</param>
            /// <param name="bayNumber">The bay id</param>
            public DriveMapping(CaddyId caddyId, int bayNumber)
            {
                // The bay number is not range-checked here; it is checked only when the indexer
                // reads the drives list.
                this.CaddyId = caddyId;
                this.BayNumber = bayNumber;
            }


            ///<inheritdoc />
            public override string ToString()
            {
                // Gives "Major_Minor_Bay", e.g. "Daily_3_1", which is the format Parse expects and
                // savedDriveMapping stores.
                return CaddyId.ToString() + "_" + this.BayNumber.ToString();
            }

            /// <summary> Parse a mapping </summary>
            /// <param name="mapping">The mapping</param>
            /// <returns>A mapping object</returns>
            public static DriveMapping Parse(string mapping)
            {
                // The first two parts form the CaddyId and the third is the bay, so any extra
                // underscore makes the entry invalid.
                string[] parameters = mapping.Split('_');

                if (parameters.Length != 3)
                {
                    throw new ArgumentException("Couldn't Parse SavedDriveMapping", "mapping");
                }

                CaddyId caddyId = Portable.CaddyId.Parse(parameters[0] + "_" + parameters[1]);

                string caddyNumberStr = parameters[2];
                // The name says caddy, but this value is the bay number.
                int caddyNumber = -1;

                if (!int.TryParse(caddyNumberStr, out caddyNumber))
                {
                    throw new ArgumentException("Couldn't Parse SavedDriveMapping", "mapping");
                }

                return new DriveMapping(caddyId, caddyNumber);
            }
        }

        /// <summary> Number of bays </summary>
        public int NumberOfBays
        {
            get
            {
                return numberOfBays;
            }

            set
            {
                numberOfBays = value;
            }
        }

        /// <summary> Number of additional external drives </summary>
        public int NumberOfOtherDrives
        {
            get
            {
                return numberOfOtherDrives;
            }
        }

        /// <summary> Total number of drives </summary>
        public int NumberOfDrives
        {
            get
            {
                // Counts bays plus other drives, so it can exceed the number of letters held in
                // drives.
                return numberOfBays + numberOfOtherDrives;
            }
        }

        /// <summary> Get the letters of all drives </summary>
        public string[] Drives
        {
            get
            {
                // Returns a copy, so changing the array does not change the stored drive letters.
                string[] drivesArr = new string[drives.Count];
                drives.CopyTo(drivesArr,0);

                return drivesArr;
            }
        }

        /// <summary> Get all the mappings </summary>
        public DriveMapping[] Mappings
        {
            get
            {
                List<DriveMapping> mappingList = new List<DriveMapping>();
                // Keys are copied first so the dictionary is only read while the array is built;
                // the order follows the dictionary's enumeration.
                new List<CaddyId>(driveMapping.Keys).ForEach((caddyId => mappingList.Add(new DriveMapping(caddyId, driveMapping[caddyId]))));

                return mappingList.ToArray();
            }
        }

        ///<inheritdoc />
        public override string ConcurrencyPath
        {
            get
            {
                // Drive letters joined with a trailing "-", e.g. "E:-F:-"; empty placeholder slots
                // add a bare "-".
                StringBuilder concurrecyPath = new StringBuilder();
                foreach (string path in Drives)
                {
                    concurrecyPath.Append(path);
                    concurrecyPath.Append("-");
                }

                return concurrecyPath.ToString();
            }

        }

        /// <summary> Ctor </summary>
        /// <param name="engineCapabilities">Engine capabilities</param>
        /// <param name="howToTestOptions">How to test options</param>
        public HighRelySystem(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
        {
            // Builds the mapping dictionary from saved strings; it must run before any mapping
            // lookup.
            Init();
        }

        ///<inheritdoc />
        public HighRelySystem(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static HighRelySystem()
        {
            StaticSettings.Load(typeof(HighRelySystem));
        }

        ///<inheritdoc />
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);

            // driveMapping is marked NonSetting, so it must be rebuilt from savedDriveMapping
            // after every load.
            this.Init();
        }

        /// <summary> Library Ctor </summary>
        protected void Init()
        {
            // Null collections come from settings that were never saved; empty ones keep later
            // loops and indexers from throwing on null.
            if (drives == null)
            {
                drives = new StringCollection();
            }
            if (savedDriveMapping == null)
            {
                savedDriveMapping = new StringCollection();
            }

            driveMapping = new Dictionary<CaddyId, int>();
            // Entries that fail to parse, or that repeat a caddy already added, are skipped
            // quietly, so one bad entry does not stop the rest from loading.
            foreach (string mappingAsStr in savedDriveMapping)
            {
                try
                {
                    DriveMapping mapping = DriveMapping.Parse(mappingAsStr);
                    this.driveMapping.Add(mapping.CaddyId, mapping.BayNumber);
                }
                catch
                {
                }
            }
        }

        /// <summary> Update the settings for the mappings </summary>
        protected void UpdateMappingSettings()
        {
            // The whole list is rebuilt rather than patched, so it always mirrors the dictionary
            // exactly.
            this.savedDriveMapping = new StringCollection();

            foreach (CaddyId caddyId in driveMapping.Keys)
            {
                savedDriveMapping.Add(new DriveMapping(caddyId, driveMapping[caddyId]).ToString());
            }
        }

        /// <summary> Get a path for a caddy </summary>
        /// <param name="medium">The caddy</param>
        /// <returns>A path to the caddy</returns>
        public Path GetPathOn(HighRelyCaddy medium)
        {
            return null;
        }

        /// <summary> Get the drive for a caddy </summary>
        /// <param name="medium">The caddy</param>
        /// <returns>The drive of the caddy</returns>
        public Path GetDriveFor(HighRelyCaddy medium)
        {
            // Throws KeyNotFoundException when the caddy has no bay mapping.
            return this[medium.CaddyId];
        }

        /// <summary> Set the drive letter of a bay </summary>
        /// <param name="bayNum">The 0 based bay id</param>
        /// <param name="drive">The logical drive assoceiated with the bays</param>
        public void SetBayDriveLetter(int bayNum, Path drive)
        {
            // Pads with empty strings so any bay index can be assigned; bays that are skipped stay
            // "".
            while (drives.Count <= bayNum)
            {
                drives.Add("");
            }

            // Keeps only the first two characters, e.g. "E:\Backups" becomes "E:"; a path shorter
            // than two characters throws.
            drives[bayNum] = drive.LogicalPath.Substring(0, 2);
        }

        /// <summary> Map a caddy to a bay </summary>
        /// <param name="caddyId">The caddy id</param>
        /// <param name="bayNum">The bay id</param>
        public void SetDriveMapping(CaddyId caddyId, int bayNum)
        {
            // A caddy maps to one bay at a time; setting it again replaces the bay, while several
            // caddies may share the same bay.
            if (driveMapping.ContainsKey(caddyId))
            {
                driveMapping[caddyId] = bayNum;
            }
            else
            {
                driveMapping.Add(caddyId, bayNum);
            }

            // Keeps the saved string list in step with the dictionary so the change survives a
            // save.
            UpdateMappingSettings();
        }

        /// <summary> Get the drive associeted with a caddy </summary>
        /// <param name="caddyId">The caddy id </param>
        /// <returns>The logical drive associeted with the caddy</returns>
        public Path this[CaddyId caddyId]
        {
            get
            {
                // Resolves caddy to bay, then bay to drive letter; either lookup throws if
                // missing.
                return this[driveMapping[caddyId]];
            }
        }

        /// <summary> Get the drive associeted with a bay </summary>
        /// <param name="bayNum">The 0 based bay id</param>
        /// <returns>The logical drive associeted with the bay</returns>
        public Path this[int bayNum]
        {
            get
            {
                // Throws when the bay is beyond the drives list; an unassigned padded slot yields
                // a path from "".
                return Path.FromString(drives[bayNum]);
            }
        }

        /// <summary> Add an external drive </summary>
        /// <returns>The index of the newly added drive</returns>
        public int AddOtherDrive()
        {
            // Returns the new count, which is a one-based number, and adds no drive letter to
            // drives.
            return ++numberOfOtherDrives;
        }
        
        ///<inheritdoc />
        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        ///<inheritdoc />
        public override string UI_DescriptionLong
        {
            get
            {
                return lsDescriptionLong;
            }
        }

        ///<inheritdoc />
        public override string UI_DescriptionShort
        {
            get
            {
                return lsName;
            }
        }

        ///<inheritdoc />
        public override DestinationType DestinationType
        {
            get
            {
                return BackupDestinations.DestinationType.HighRelySystem;
            }
        }

        ///<inheritdoc />
        protected internal override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] { WelmeVio.Windows.Forms.Components.ExpandableSettingControl.Create(new BackupSchemes.Portable.HighRely.Controls.HighRelySystemControl(this), lsOptionsTitle, true, default(WelmeVio.Windows.Forms.Components.PositionPriority), null) };
        }

        ///<inheritdoc />
        protected internal override WelmeVio.Windows.Forms.Components.SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            return new BackupSchemes.Portable.HighRely.Controls.HighRelySystemControl(this);
        }

        ///<inheritdoc />
        public override NotificationDefault ReminderTextDefault
        {
            get
            {
                // The arguments become the placeholders %<media label>% and %<computer name>%,
                // which are filled in when the reminder is sent.
                return new NotificationDefault(NotificationDefault.DefaultReminderSubject, string.Format(lsReminderTextDefault, '%' + PortableMedium.nMediaLabel + '%', '%' + BackupJobs.BackupJob.nComputerName + '%'));
            }
        }

        ///<inheritdoc />
        public override GenericMedium CreateTestGenericMedium()
        {
            return null;
        }

        /// <summary> Default actions class </summary>
        [Serializable]
        protected abstract class CActions : DestinationActions
        {
            private HighRelySystem dest;
            public CActions(HighRelySystem dest)
                : base(dest)
            {
                this.dest = dest;
            }

#pragma warning disable CS1591
            public override bool SupportsCleanup
            {
                get
                {
                    return base.SupportsCleanup;
                }
            }

            public override bool SupportsEject
            {
                get
                {
                    return base.SupportsEject;
                }
            }

            public override bool SupportsMediaUsage
            {
                get
                {
                    return base.SupportsMediaUsage;
                }
            }

            public override bool SupportsDestinationCheck
            {
                get
                {
                    return base.SupportsDestinationCheck;
                }
            }

            public override bool SupportsPortableMediumReadyCheck
            {
                get
                {
                    return base.SupportsPortableMediumReadyCheck;
                }
            }

            public override bool SupportsPrepare
            {
                get
                {
                    return base.SupportsPrepare;
                }
            }

            public override bool SupportsReplicateFile
            {
                get
                {
                    return base.SupportsReplicateFile;
                }
            }
#pragma warning restore CS1591

        }
    }
}
