/*
 * Runs a SQL Server backup as a step inside a larger job. The destination directory, selections
 * and scheme are persisted settings, and GetEmbeddedControls exposes editors for them. SetupEngine
 * adds an activity collection and builds the executor. Execute later runs that executor and
 * derives the activity status and cancellation flag from its report sections, while Skip instead
 * marks the step skipped. CleanupEmbedded and GetMainJobFileSelections act on the destination path
 * only when there are active selections.
 */
using System;
using System.IO;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.SQL;
using WelmeVio.BA.BackupDestinations.Fixed.SQL.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.SQL;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Help;
using WelmeVio.BA.IO.SQLPicker;
using WelmeVio.BA.Executor;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using EmbeddedExecutor = WelmeVio.BA.Executor.EmbeddedExecutor;

namespace WelmeVio.BA.BackupEngines.MSSQL {

    [SettingContext( "Activity description, displayed as a step in the Monitor when an SQL backup is performed as part of an ntbackup job", "MC_tm_mo_ntrun_w_sql.jpg" )]
    [ClassSetting( ClassSectionType.Engine )]
    [Serializable]
    public class EmbeddedMSSQLEngine : MSSQLEngine, IEmbeddedEngine {

        [LocalizedSetting] public static string lsActivityDescription;

        #region member variables

        [Setting]
        protected SQLDirectory      destination;
        [Setting]
        protected MSSQLEngineSelectionsCollection selections;
        [Setting]
        protected EmbeddedSQL scheme;


        #endregion

        #region public properties

        public BackupDestination Destination {
            get {
                return destination;
            }
        }

        public SelectionsCollection Selections {
            get {
                return selections;
            }
        }

        public EmbeddedScheme Scheme {
            get {
                return scheme;
            }
        }
        #endregion

        #region constructors

        public EmbeddedMSSQLEngine() {
            // The destination is built from the base class's EngineCapabilities.
            destination = new SQLDirectory( EngineCapabilities );
            selections = new MSSQLEngineSelectionsCollection();
            scheme = new EmbeddedSQL();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one creates no destination, selections or
        /// scheme of its own.
        /// </summary>
        public EmbeddedMSSQLEngine( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) {
        }

        /// <summary>
        /// The default is assigned before LocalizedSettings.Load runs for this type, so anything
        /// Load sets on the field is not overwritten afterward.
        /// </summary>
        static EmbeddedMSSQLEngine() {
            lsActivityDescription = "MSSQL Backup";
            LocalizedSettings.Load( typeof( EmbeddedMSSQLEngine ) );
        }
        #endregion

        #region base overrides

        public override EngineOperationMode OperationMode {
            get {
                return EngineOperationMode.Embedded;
            }
        }
        #endregion

        #region IEmbeddedEngine members

        public SettingContainer[] GetEmbeddedControls() {
            return new SettingContainer[] {
                    new SQLServerSelectionControl( selections.SQLSelections ),
                    new SQLDirectoryOptionsControl( destination ).ToExpandableControl( WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( WelmeVio.BA.Help.Keys.Manage.Destination.sqlDirectory ) ),
                    new BackupStorageControl(scheme.Cache, true )
            };
        }

        /// <summary>
        /// The static text is copied when each instance is constructed, so later changes to
        /// lsActivityDescription do not reach existing instances.
        /// </summary>
        private string activityDescription = lsActivityDescription;

        public string ActivityDescription {
            get { return activityDescription; }
            set { activityDescription = value; }
        }

        /// <summary>
        /// Only active selections count, so a configured but inactive set of selections still
        /// reports that no execution is needed.
        /// </summary>
        public bool RequiresExecution {
            get { return selections.HasActiveSelections(); }
        }

        public void SetupEngine( ActivityCollection root, IInstructionsForEmbeddedEngine instructions ) {
            LogMethodStart();
            // The collection is registered under functionKey, which is the key Skip and Execute
            // use later to find their activity in root.
            ActivityCollection ac = root.AddActivityCollection( functionKey, ActivityDescription );
            ac.DisplayChildrenByDefault = false;
            // Execute depends on this field. Because the field is marked NonSetting, it stays null
            // until SetupEngine has been called on this instance.
            executor = EmbeddedExecutor.SetupEmbedded( this, instructions.RuntimeInstance, scheme, instructions.Key, instructions.JobName, instructions.SequenceNumber, ac );
            LogMethodEnd( true ); 
        }

        public void Skip( ActivityCollection root ) {
            LogMethodStart();
            Activity a = root[functionKey];
            a.Start();
            a.End( ActivityStatus.Skipped );
            LogMethodEnd( true );
        }

        [NonSetting]
        private EmbeddedExecutor executor;
        private const string functionKey = "StepExecuteSQLEmbedded";

        /// <summary>
        /// Only SQLBackupSection entries are checked for cancellation. For example, if a run
        /// returns two sections and one SQL section is Cancelled, the out flag is true even if the
        /// other section succeeded.
        /// </summary>
        public BackupReportSection[] Execute( ActivityCollection root, out bool cancelled ) {
            LogMethodStart();
            Activity a = root[functionKey];
            cancelled = false;
            a.Start();
            executor.Run( null );
            BackupReportSection[] sections = executor.ReportSections;
            foreach( BackupReportSection section in sections ) {
                SQLBackupSection sqlSection = section as SQLBackupSection;
                if( sqlSection != null && sqlSection.Status == BackupReportStatus.Cancelled ) {
                    cancelled = true;
                }
            }
            // The activity's final status comes from the whole set of sections, not from the
            // cancellation flag.
            a.End( GetActivityStatusForReport( sections ) );
            LogMethodEnd( cancelled );
            return sections;
        }

        /// <summary>
        /// With no active selections, nothing is cleaned, even when a cache is configured.
        /// </summary>
        public void CleanupEmbedded() {
            if( !RequiresExecution )
                return;
            if( scheme != null && scheme.Cache != null ) {
                // The cache wrapper is pointed at the destination path before CleanupCache runs,
                // so cleanup works inside the same directory that backups were written to.
                BackupCache cache = new LocalSQLBackupCache( scheme.Cache );
                cache.Directory = destination.DestinationPath;
                cache.CleanupCache();
            }
        }

        public FileSelections GetMainJobFileSelections() {
            // This local variable hides the selections field, so the field is not modified here.
            FileSelections selections = new FileSelections();
            if( RequiresExecution ) {
                // The whole destination directory is added so that the main job picks up the SQL
                // backup files written there.
                selections.AddSelection( new FileSelection( new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.PathInfo( destination.DestinationPath, "" ), true, true ) );
            }
            // The conditions reported by the test are discarded, and the selections are returned
            // whatever they say.
            selections.TestRuntimeSelections( out BackupCondition[] _ignore_ );
            return selections;
        }

        /// <summary>
        /// Explicit accessors for the interface; they forward to the inherited JobKey.
        /// </summary>
        string IEmbeddedEngine.JobKey { get { return JobKey; } set { JobKey = value; } }

        #endregion

    }
}
