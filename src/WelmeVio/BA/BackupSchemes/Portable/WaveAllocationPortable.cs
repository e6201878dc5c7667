/*
 * Defines abstract portable-storage bases that plug the generic rotation schemes (full plus
 * incrementals, GFS, intermediate, N-week daily, professional) into three storage styles: a single
 * file per backup, a directory, or disk imaging. File variants hold a filename pattern and a
 * BackupCache and expose a storage control plus a filename control. Directory variants hold a
 * directory pattern, a cache and a hard-link flag, and treat an empty directory as mirror mode, in
 * which no cache is reported. Imaging variants expose no destination settings and force each
 * schedule instance to automatic mode and method. Stored patterns are kept raw and passed through
 * RequestTranslate on every read.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    /// <summary>
    /// File-based full-plus-incrementals base. Its cache field is private, so subclasses reach it
    /// only through GetBackupCache.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableFullPlusIncrementalsForFile : GenericFullPlusIncrementals, IFileBasedScheme, ICacheScheme
    {
        /// <summary>
        /// Raw name pattern as stored. The BackupFilename getter returns it only after translation.
        /// </summary>
        [Setting]
        protected string backupFilename;
        /// <summary>
        /// Retention settings, handed to BackupStorageControl and returned as-is by GetBackupCache.
        /// </summary>
        [Setting]
        BackupCache cache;

        public PortableFullPlusIncrementalsForFile(EngineCapabilities engineCapabilities): base(engineCapabilities)
        {
            // New schemes keep backups by age, 7 days by default. The serialization constructor
            // does not repeat this, so these values apply only to freshly created schemes.
            cache = new BackupCache();
            cache.Type = BackupCacheType.KeepNumberOfDaysOld;
            cache.NumberOfDaysToKeep = 7;

            // The default name is the %FILE_DATE% token followed by the engine's extension. For
            // example, an extension ".bak" yields "%FILE_DATE%.bak".
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

        /// <summary>
        /// Assigns no fields itself, so cache and backupFilename hold whatever base(info, context)
        /// sets, and stay null if it sets nothing.
        /// </summary>
        public PortableFullPlusIncrementalsForFile(SerializationInfo info, StreamingContext context): base(info, context)
        {	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // Two controls: one for retention through the cache, and one for naming that receives
            // this scheme for both of its first two arguments plus the engine's extension.
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        public string BackupFilename
        {
            get
            {
                // Translated on each read. The setter stores the value exactly as given, so the
                // field keeps the untranslated pattern.
                return RequestTranslate(backupFilename);
            }

            set
            {
                backupFilename = value;
            }
        }

        public bool AllowFileNaming
        {
            // File naming is permitted unconditionally for these file-based schemes.
            get { return true; }
        }

        public BackupCache GetBackupCache()
        {
            // Returns the cache without any mode check, unlike the directory bases, which return
            // null in mirror mode.
            return cache;
        }
    }

    /// <summary>
    /// Directory-based GFS base. A null or empty backupDirectory switches it into mirror mode.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableGFSForDirectory : GenericGFS, IDirectoryBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupDirectory;
        [Setting]
        protected BackupCache cache;

        /// <summary>
        /// Defaults to true. The initialiser runs in both constructors, because each chains to base
        /// rather than to this.
        /// </summary>
        [Setting]
        bool useHardLinks = true;

        public PortableGFSForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            // The cache keeps its default type here, whereas the file-based bases set
            // DeleteAsNecessary.
            cache = new BackupCache();
            // The default subfolder pattern is the %FILE_DATE% token with no extension. Setting it
            // to null or empty turns on mirror mode.
            backupDirectory = "%FILE_DATE%";
        }

        public PortableGFSForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override SettingContainer UI_GetWizardControl()
        {
            // The wizard page is built directly over this scheme instance.
            return (new ReplicationModeControlForWizard(this));
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // A single control that receives both the cache and this scheme.
            return new ExpandableSettingControl[] { new ReplicationModeControl(cache, this) };
        }

        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }

        public string BackupDirectory
        {
            get
            {
                return RequestTranslate(backupDirectory);
            }

            set
            {
                backupDirectory = value;
            }
        }

        public bool IsMirrorMode
        {
            // Tests the raw field, not the translated property. Null or "" gives true, while any
            // non-empty pattern gives false, whatever it translates to.
            get { return string.IsNullOrEmpty(backupDirectory); }
        }

        public BackupCache GetBackupCache()
        {
            // In mirror mode no cache is reported, so callers must handle null. For example,
            // backupDirectory = "" gives a null result, while "%FILE_DATE%" returns the cache.
            if (IsMirrorMode)
                return null;

            return cache;
        }
    }

    /// <summary>
    /// Grandfather-father-son scheme where backups are stored on the HDD.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableGFSForFile : GenericGFS, IFileBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupFilename;
        [Setting]
        protected BackupCache cache;

        public PortableGFSForFile(EngineCapabilities engineCapabilities) 
            : base(engineCapabilities)
        {
            cache = new BackupCache();
            // Retention defaults to DeleteAsNecessary with no day count, in contrast to the 7-day
            // age rule of the full-plus-incrementals base.
            cache.Type = BackupCacheType.DeleteAsNecessary;
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

        public PortableGFSForFile(SerializationInfo info, StreamingContext context) : base(info, context)
        {	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        public string BackupFilename
        {
            get
            {
                return RequestTranslate(backupFilename);
            }

            set
            {
                backupFilename = value;
            }
        }

        public bool AllowFileNaming
        {
            get { return true; }
        }

        public BackupCache GetBackupCache()
        {
            return cache;
        }

    }

    /// <summary>
    /// Imaging GFS base with no filename, directory or cache of its own.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableGFSForImaging : GenericGFS
    {
        public PortableGFSForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
		{
        }

        public PortableGFSForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[]{};
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Forces every schedule instance to automatic mode and method and ignores mediumLabel.
            // The base customisation is not called.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
    }

    /// <summary>
    /// GFS using disk based repository. Backups of the current day are stored in sub-folder which is defined by user.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableIntermediateForDirectory : GenericIntermediate, IDirectoryBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupDirectory;
        [Setting]
        protected BackupCache cache;

        /// <summary>
        /// Same layout and mirror-mode rule as the GFS directory base, but built on the
        /// intermediate rotation. Defaults to true in both constructors.
        /// </summary>
        [Setting]
        bool useHardLinks = true;

        public PortableIntermediateForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            // Cache type is left at its default, and the directory pattern starts as the bare
            // %FILE_DATE% token, so mirror mode is off until the directory is cleared.
            backupDirectory = "%FILE_DATE%";
        }

        public PortableIntermediateForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override SettingContainer UI_GetWizardControl()
        {
            return (new ReplicationModeControlForWizard(this));
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { new ReplicationModeControl(cache, this) };
        }

        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }

        public string BackupDirectory
        {
            get
            {
                return RequestTranslate(backupDirectory);
            }

            set
            {
                backupDirectory = value;
            }
        }

        public bool IsMirrorMode
        {
            // A null or empty raw directory means mirror mode, in which GetBackupCache below
            // returns null.
            get { return string.IsNullOrEmpty(backupDirectory); }
        }

        public BackupCache GetBackupCache()
        {
            if (IsMirrorMode)
                return null;

            return cache;
        }
    }

    /// <summary>
    /// GFS using disk based repository. Backups of a particular day are stored in a single file.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableIntermediateForFile : GenericIntermediate, IFileBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupFilename;
        [Setting]
        protected BackupCache cache;

        public PortableIntermediateForFile(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            // New schemes start with DeleteAsNecessary retention and a name made of the
            // %FILE_DATE% token plus the engine extension.
            cache.Type = BackupCacheType.DeleteAsNecessary;
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

        /// <summary>
        /// Sets no fields, so cache and backupFilename depend entirely on the base constructor.
        /// </summary>
        public PortableIntermediateForFile(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}


        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        public string BackupFilename
        {
            get
            {
                return RequestTranslate(backupFilename);
            }

            set
            {
                backupFilename = value;
            }
        }

        public bool AllowFileNaming
        {
            get { return true; }
        }

        public BackupCache GetBackupCache()
        {
            return cache;
        }

    }

    /// <summary>
    /// Scheme using hard drive as a resource. Backups stored in a single folder with a pre-selected days retention.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableNWeekDailyForDirectory : GenericNWeekDaily, IDirectoryBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupDirectory;
        [Setting]
        protected BackupCache cache;

        /// <summary>
        /// Enabled by default. Exposed through UseHardLinks, which applies no checks of its own.
        /// </summary>
        [Setting]
        bool useHardLinks = true;

        public PortableNWeekDailyForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            backupDirectory = "%FILE_DATE%";
        }

        public PortableNWeekDailyForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override SettingContainer UI_GetWizardControl()
        {
            return (new ReplicationModeControlForWizard(this));
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // The replication control receives the cache even when mirror mode would make
            // GetBackupCache hide it.
            return new ExpandableSettingControl[] { new ReplicationModeControl(cache, this) };
        }

        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }

        public string BackupDirectory
        {
            get
            {
                return RequestTranslate(backupDirectory);
            }

            set
            {
                backupDirectory = value;
            }
        }

        public bool IsMirrorMode
        {
            // Mirror mode follows the raw field only. For example, null or "" gives true, and
            // "%FILE_DATE%" gives false.
            get { return string.IsNullOrEmpty(backupDirectory); }
        }

        public BackupCache GetBackupCache()
        {
            if (IsMirrorMode)
                return null;

            return cache;
        }
    }

    /// <summary>
    /// Scheme using hard drive as a resource. Backups stored in single files with a pre-selected days retention.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableNWeekDailyForFile : GenericNWeekDaily, IFileBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupFilename;
        [Setting]
        protected BackupCache cache;

        public PortableNWeekDailyForFile(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            // Unlike the N-week directory base, which leaves the cache type at its default,
            // retention here starts as DeleteAsNecessary.
            cache.Type = BackupCacheType.DeleteAsNecessary;
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

        /// <summary>
        /// Assigns nothing, so backupFilename and cache are only as set by base(info, context).
        /// </summary>
        public PortableNWeekDailyForFile(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        public string BackupFilename
        {
            get
            {
                return RequestTranslate(backupFilename);
            }

            set
            {
                backupFilename = value;
            }
        }

        public bool AllowFileNaming
        {
            get { return true; }
        }

        public BackupCache GetBackupCache()
        {
            return cache;
        }
    }

    /// <summary>
    /// Scheme using hard drive as a resource for making disk images.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableNWeekDailyForImaging : GenericNWeekDaily
    {
        public PortableNWeekDailyForImaging(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
        }

        public PortableNWeekDailyForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Same forced automatic mode and method as the other imaging bases. mediumLabel is
            // unused.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
    }


    /// <summary>
    /// GFS using disk based repository. Backups of the current day are stored in sub-folder which is defined by user.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableProfessionalForDirectory : GenericProfessional, IDirectoryBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupDirectory;
        [Setting]
        protected BackupCache cache;

        [Setting]
        bool useHardLinks = true;

        public PortableProfessionalForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            // Default pattern is the %FILE_DATE% token, and the cache type is left at its default.
            backupDirectory = "%FILE_DATE%";
        }

        public PortableProfessionalForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override SettingContainer UI_GetWizardControl()
        {
            return (new ReplicationModeControlForWizard(this));
        }

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { new ReplicationModeControl(cache, this) };
        }

        public bool UseHardLinks
        {
            get { return useHardLinks; }
            set { useHardLinks = value; }
        }

        public string BackupDirectory
        {
            get
            {
                return RequestTranslate(backupDirectory);
            }

            set
            {
                backupDirectory = value;
            }
        }

        public bool IsMirrorMode
        {
            // Empty or null means mirror mode. A pattern that translates to an empty string still
            // reports false, because translation is not applied here.
            get { return string.IsNullOrEmpty(backupDirectory); }
        }

        public BackupCache GetBackupCache()
        {
            if (IsMirrorMode)
                return null;

            return cache;
        }
    }

    /// <summary>
    /// GFS using disk based repository. Backups of a particular day are stored in a single file.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableProfessionalForFile : GenericProfessional, IFileBasedScheme, ICacheScheme
    {
        [Setting]
        protected string backupFilename;
        [Setting]
        protected BackupCache cache;

        public PortableProfessionalForFile(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
            cache = new BackupCache();
            cache.Type = BackupCacheType.DeleteAsNecessary;
            // DeleteAsNecessary retention and a %FILE_DATE% name with the engine extension are the
            // defaults for new professional file schemes.
            backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
        }

        public PortableProfessionalForFile(SerializationInfo info, StreamingContext context) : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] {
                new BackupStorageControl(cache, backupDestination),
                new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)
            };
        }

        public string BackupFilename
        {
            get
            {
                return RequestTranslate(backupFilename);
            }

            set
            {
                backupFilename = value;
            }
        }

        public bool AllowFileNaming
        {
            get { return true; }
        }

        public BackupCache GetBackupCache()
        {
            return cache;
        }

    }

    /// <summary>
    /// Scheme using hard drive as a resource for making disk images.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableProfessionalForImaging : GenericProfessional
    {
        public PortableProfessionalForImaging(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
        }

        public PortableProfessionalForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Forces automatic mode and method on every schedule instance, without calling the
            // base customisation.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
    }

    /// <summary>
    /// Per-tier pool settings for a hard-drive scheme: an enable flag and a count for the daily,
    /// weekly and monthly tiers, plus a start date.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public class SchOptHardDrivePoolSize : SettingsBase
    {
        [Setting]
        public bool AllowDaily;
        [Setting]
        public int NumDaily;
        [Setting]
        public bool AllowWeekly;
        [Setting]
        public int NumWeekly;
        [Setting]
        public bool AllowMonthly;
        [Setting]
        public int NumMonthly;


        /// <summary>
        /// Both non-serialization constructors set this to the first day of the week containing
        /// today, with the time removed through Date.
        /// </summary>
        [Setting]
        public DateTime StartDateTime;

        public SchOptHardDrivePoolSize()
        {
            // Default pool is two daily slots and none weekly or monthly. All three tiers are
            // nonetheless enabled, so an enabled tier can hold a count of 0.
            NumDaily = 2;
            NumMonthly = NumWeekly = 0;
            AllowDaily = AllowMonthly = AllowWeekly = true;

            StartDateTime = DateTimeEx.GetFirstDayOfWeek(DateTimeEx.Now.Date);
        }

        /// <summary>
        /// Sets no field itself, including StartDateTime, which is left to the base constructor.
        /// </summary>
        public SchOptHardDrivePoolSize(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public SchOptHardDrivePoolSize(bool allowDaily, bool allowWeekly, bool allowMonthly)
        {
            AllowDaily = allowDaily;
            AllowWeekly = allowWeekly;
            AllowMonthly = allowMonthly;

            // Each enabled tier gets 2 slots and each disabled tier gets 0. For example, (true,
            // false, true) gives NumDaily 2, NumWeekly 0 and NumMonthly 2.
            NumDaily = allowDaily ? 2 : 0;
            NumWeekly = allowWeekly ? 2 : 0;
            NumMonthly = allowMonthly ? 2 : 0;

            StartDateTime = DateTimeEx.GetFirstDayOfWeek(DateTimeEx.Now.Date);
        }
    }


    /// <summary>
    /// Imaging base for the intermediate rotation, with no destination settings.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.User)]
    public abstract class PortableIntermediateForImaging : GenericIntermediate
    {
        public PortableIntermediateForImaging(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
        }

        public PortableIntermediateForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{	}

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[] { };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Sets mode and method to automatic whatever label is passed. Nothing else on the
            // instance is changed here.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }

    }
}
