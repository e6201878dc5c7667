/*
 * Ties each portable backup scheme shape (basic, daily and weekly, full plus incrementals, GFS,
 * intermediate, n-week daily, professional, rotating full and manual) to QuikStor media for file,
 * directory and imaging sources. Every class adds nothing to its base except a few overrides. The
 * base calls a customise hook with a medium label, and the hook attaches a new QuikStorCartridge
 * to the schedule or backup instance. File and directory variants also force the instance's
 * BackupPath to the inherited backupFilename or backupDirectory. Imaging variants set no path.
 * Each class also chooses the view control the UI shows and whether the user may change the backup
 * path.
 */
using System;

using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// Serializable with a SerializationInfo constructor, so saved schemes round-trip through the
    /// base class. IQuikStorScheme is implemented here and by the six other file-based classes in
    /// this file; the directory, imaging and manual classes do not implement it.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorBasic : PortableBasicForFile, IQuikStorScheme
    {
        /// <summary>
        /// Used when a new scheme is created; the engine capabilities go straight to the base
        /// unchanged.
        /// </summary>
        public QuikStorBasic(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        /// <summary>
        /// Used on deserialization; the base restores all state, and this class declares no fields
        /// of its own to read back.
        /// </summary>
        public QuikStorBasic(SerializationInfo info, StreamingContext context)
            : base(info, context) { }


        /// <summary>
        /// The base calls this for each schedule instance with the label of its target medium, so
        /// each call builds a new cartridge object rather than sharing one across instances.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // Replaces whatever path the instance carried with the scheme-wide backupFilename,
            // matching AllowCustomiseBackupPath returning false below.
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        /// <summary>
        /// Builds a new control on every call, parameterised only by the media icon, so callers
        /// should not expect the same instance back.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            return new ViewPortableBasic(UI_MediaIconEnum);
        }

        /// <summary>
        /// Returning false keeps the UI from offering a path editor, since
        /// CustomiseScheduleInstance overwrites the path anyway.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }
        
        #endregion
    }

    /// <summary>
    /// Same pattern as QuikStorBasic over the daily-and-weekly file base, with its matching view
    /// control.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorDailyNWeekly : PortableDailyNWeeklyForFile, IQuikStorScheme
    {
        public QuikStorDailyNWeekly(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorDailyNWeekly(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// A new cartridge per instance plus the fixed file path; a label that is null or empty
        /// goes to QuikStorCartridge unchecked.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableDailyNWeekly(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Unlike the Portable-based classes, this derives from the generic rotating-full imaging base
    /// and carries its own display strings, loaded under the setting context named in the
    /// attribute.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Quikstor scheme descriptions: daily weekly rotating full", "JS_schd_select_quikstor_dayweek.jpg")]
    public class QuikStorDailyWeeklyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        /// <summary>
        /// These three static fields are shared by every instance; the static constructor fills
        /// them, and the UI_ properties below return them.
        /// </summary>
        [LocalizedSetting]
        private static string lsName;
        [LocalizedSetting]
        private static string lsDescription;
        [LocalizedSetting]
        private static string lsRecommendedFor;

        // This constructor is called when a new Quikstor daily weekly rotating full scheme is created
        public QuikStorDailyWeeklyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, false)
        { }

        /// <summary>
        /// Deserialization path; no instance state is declared here, so the base handles it all.
        /// </summary>
        public QuikStorDailyWeeklyRotatingFullForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Runs once, before first use of the type. The English defaults are assigned before
        /// LocalizedSettings.Load runs, so the fields already hold these values when Load is
        /// called.
        /// </summary>
        static QuikStorDailyWeeklyRotatingFullForImaging()
        {
            lsName = "Daily + weekly rotating full";
            lsDescription = "Daily and weekly full backups on removable hard drives";
            lsRecommendedFor = "Organiations who require backups going back a number of weeks";
            // GetCurrentMethod().DeclaringType resolves to this class, which is the same type that
            // typeof gives in the manual schemes further down.
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }


        #region Overrides

        /// <summary>
        /// Rotating-full schemes get their own view rather than one of the ViewPortable controls.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            return new ViewDailyWeeklyRotatingFull(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        /// <summary>
        /// Specialized in descendant classes so it can setup an appropriate medium for it's intended scheduling.
        /// </summary>
        /// <param name="si">ScheduleInstance</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Among the imaging variants in this file, only this one also sets both Mode and
            // Method to Automatic before attaching the cartridge. Other callers relying on the
            // base defaults for these two values would see them replaced here.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;            
            // No BackupPath is set, as in the other imaging variants; only the medium is attached.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Public UI Properties

        // These properties may be used by a calling UI form to automatically show information about the scheme
        // They can be overriden in derivied classes or use the values set when the class is instantiated
        public override string UI_RecommendedFor { get { return lsRecommendedFor; } }
        /// <summary>
        /// Static backing means every instance reports the same name, and anything loaded into
        /// lsName shows up in all of them.
        /// </summary>
        public override string UI_Name { get { return lsName; } }
        public override string UI_BriefDescription { get { return lsDescription; } }
        #endregion

        #endregion

    }

    /// <summary>
    /// File-based full-plus-incrementals over QuikStor, following the same
    /// cartridge-plus-fixed-path hook as QuikStorBasic.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorFullPlusIncrementalsForFile : PortableFullPlusIncrementalsForFile, IQuikStorScheme
    {
        public QuikStorFullPlusIncrementalsForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorFullPlusIncrementalsForFile(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// The order of the two assignments does not matter; they touch separate properties of the
        /// instance.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        /// <summary>
        /// Uses the full-plus-incrementals view; like the others, a fresh control per call.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            return new ViewPortableFullPlusIncrementals(UI_MediaIconEnum);
        }

        #endregion
    }

    /// <summary>
    /// File-based GFS variant; implements IQuikStorScheme like the other file classes.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorGFS : PortableGFSForFile, IQuikStorScheme
    {
        public QuikStorGFS(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorGFS(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableGFS(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Directory GFS variant; it does not implement IQuikStorScheme, unlike the file-based GFS
    /// above.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorGFSForDirectory : PortableGFSForDirectory
    {
        public QuikStorGFSForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorGFSForDirectory(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // Directory variants pin the path to backupDirectory instead of backupFilename;
            // swapping these would point a directory backup at a file path.
            si.BackupPath = backupDirectory;
        }

        #region Implementent IBackupScheme

        /// <summary>
        /// Shares ViewPortableGFS with the file and imaging GFS classes, so one view serves all
        /// three sources.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            return new ViewPortableGFS(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Imaging GFS variant; no path field is involved, only the medium.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorGFSForImaging : PortableGFSForImaging
    {
        public QuikStorGFSForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorGFSForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Leaves BackupPath at whatever the base or instance already holds.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableGFS(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// File-based intermediate scheme over QuikStor, same shape as the other file classes.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorIntermediate : PortableIntermediateForFile, IQuikStorScheme
    {
        public QuikStorIntermediate(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorIntermediate(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // The fixed path makes every schedule instance of this scheme write to the same
            // backupFilename.
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableIntermediate(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Directory intermediate variant, writing to backupDirectory.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorIntermediateForDirectory : PortableIntermediateForDirectory
    {
        public QuikStorIntermediateForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorIntermediateForDirectory(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupDirectory;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableIntermediate(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Imaging intermediate variant; sets only the cartridge.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorIntermediateForImaging : PortableIntermediateForImaging
    {
        public QuikStorIntermediateForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorIntermediateForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            // The same intermediate view is used for the file, directory and imaging sources.
            return new ViewPortableIntermediate(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }


    /// <summary>
    /// Manual scheme for one-off QuikStor backups, built on ManualBackupScheme rather than a
    /// portable schedule base.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Defaults for running a manual Quikstor backup", "")]
    public class QuikStorManualScheme : ManualBackupScheme
    {
        /// <summary>
        /// Public, unlike the private display strings of the rotating-full class, and shown as the
        /// label prompt through MediaLabelDescription.
        /// </summary>
        [LocalizedSetting]
        public static string lsMediaLabel;

        /// <summary>
        /// Boolean first, then capabilities: the argument order differs from the scheduled classes'
        /// bases.
        /// </summary>
        public QuikStorManualScheme(EngineCapabilities engineCapabilities) : base(true, engineCapabilities) { }
        public QuikStorManualScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Default text is set before Load, the same ordering as the rotating-full static
        /// constructor.
        /// </summary>
        static QuikStorManualScheme()
        {
            lsMediaLabel = "QuikStor disk label";
            LocalizedSettings.Load(typeof(QuikStorManualScheme));
        }

        /// <summary>
        /// Manual schemes hook CustomiseBackupInstance with a BackupInstance, not
        /// CustomiseScheduleInstance. The parameter keeps the name si. Only the medium is set, so
        /// any path the user chose stays on the instance.
        /// </summary>
        protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        /// <summary>
        /// Reuses the default path description declared on ManualBackupScheme instead of a
        /// QuikStor-specific string.
        /// </summary>
        public override string BackupPathDescription { get { return ManualBackupScheme.lsDefaultBackupPath; } }
        public override string MediaLabelDescription { get { return lsMediaLabel; } }
        /// <summary>
        /// The only class in this file that returns true, consistent with its hook not overwriting
        /// the path.
        /// </summary>
        public override bool AllowCustomiseBackupPath { get { return true; } }
    }

    /// <summary>
    /// Declares no strings or defaults of its own; AllowCustomiseBackupPath and the descriptions
    /// come from PortableManualForDirectory.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Defaults for running a manual QuikStor backup", "")]
    public class QuikStorManualSchemeForDirectory : PortableManualForDirectory
    {
        public QuikStorManualSchemeForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public QuikStorManualSchemeForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Passes this type to Load even though the class declares no LocalizedSetting fields.
        /// </summary>
        static QuikStorManualSchemeForDirectory()
        {
            LocalizedSettings.Load(typeof(QuikStorManualSchemeForDirectory));
        }

        /// <summary>
        /// Like the file manual scheme, it attaches the cartridge and leaves the path as the
        /// instance has it.
        /// </summary>
        protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }
    }

    /// <summary>
    /// File-based n-week daily scheme over QuikStor.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorNWeekDaily : PortableNWeekDailyForFile, IQuikStorScheme
    {
        public QuikStorNWeekDaily(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorNWeekDaily(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // Fixed file path, as in the other file classes.
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableNWeekDaily(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Directory n-week daily variant; the path comes from backupDirectory.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorNWeekDailyForDirectory : PortableNWeekDailyForDirectory
    {
        public QuikStorNWeekDailyForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorNWeekDailyForDirectory(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupDirectory;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableNWeekDaily(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Imaging n-week daily variant; sets the medium only.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorNWeekDailyForImaging : PortableNWeekDailyForImaging
    {
        public QuikStorNWeekDailyForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorNWeekDailyForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            // The n-week daily view is shared across all three source types.
            return new ViewPortableNWeekDaily(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// File-based professional scheme; implements IQuikStorScheme.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorProfessional : PortableProfessionalForFile, IQuikStorScheme
    {
        public QuikStorProfessional(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorProfessional(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // Overwrites the instance path with backupFilename, so a path change has to be made on
            // the scheme, not per instance.
            si.BackupPath = backupFilename;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableProfessional(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Directory professional variant, pinned to backupDirectory.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorProfessionalForDirectory : PortableProfessionalForDirectory
    {
        public QuikStorProfessionalForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorProfessionalForDirectory(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            si.BackupPath = backupDirectory;
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            return new ViewPortableProfessional(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Imaging professional variant; like the other imaging classes, it neither implements
    /// IQuikStorScheme nor sets a path.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    public class QuikStorProfessionalForImaging : PortableProfessionalForImaging
    {
        public QuikStorProfessionalForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        { }

        public QuikStorProfessionalForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // A new cartridge per call, built from the label the base supplies for that instance.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Implementent IBackupScheme

        public override Control UI_GetViewControl()
        {
            // The same professional view as the file and directory variants.
            return new ViewPortableProfessional(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            // False, like every scheduled class here; only the file manual scheme allows path
            // customisation.
            get { return false; }
        }

        #endregion
    }
}
