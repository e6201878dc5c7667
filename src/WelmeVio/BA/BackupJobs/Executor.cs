/*
 * Runs one backup job execution as a series of named activities, and keeps a shared dictionary
 * used to expand %NAME% placeholders for its scripts and report. Executor is built from a
 * BackupJobExecution and fills in ExecutorBase's overrides. Initialize starts a report, the
 * Add*Steps methods register activities, PreExecute attaches the report to the execution, and
 * setup and teardown run the scripts, report generation and a CSV run log. ExecuteFinally marks
 * the execution Completed and raises ExecutionComplete. ExecutionDictionary is a locked
 * NameValueCollection that takes values from registered providers and translates text for
 * registered consumers; its static helpers list the variables offered to users at each stage.
 */
namespace WelmeVio.BA.BackupJobs
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using WelmeVio.Collections;
	using WelmeVio.Globalization;
	using WelmeVio.BA.BackupReporting;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.BA.Daemons.Core;
	using WelmeVio.BA.BackupSchemes;
	using IDesign.Helpers;
	using WelmeVio.Settings;
	using WelmeVio.Preferences;

	#region Executor

	/// <summary>
	/// Runs a single BackupJobExecution and forwards ISynchronizeInvoke calls to the object it was
	/// given, so handlers can be marshalled to that object's thread.
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.SettingContext( "Dynamic text used when running a job, includes activity descriptions for running scripts, shown in the monitor", "MC_tm_mo_ntrun_w_sql.jpg" )]
	public class Executor : ExecutorBase, ISynchronizeInvoke
	{
		/// <summary>
		/// Copied from execution.Key; it keys both the report and the server-side activity.
		/// </summary>
		private string executionKey;
		private WelmeVio.BA.BackupJobs.BackupJobExecution execution;
		private bool runPreScript;
		/// <summary>
		/// Set by AddPreScript/AddPostScript when the activities are registered and read again by
		/// RunPreScript/RunPostScript, so the Add methods must run first or the scripts are
		/// skipped.
		/// </summary>
		private bool runPostScript;
		/// <summary>
		/// Created in Initialize, attached to the execution in PreExecute and finished in
		/// GenerateReports.
		/// </summary>
		private BackupReport report;
		private ISynchronizeInvoke synchronizeInvoke;
		/// <summary>
		/// Holds a failure from base.Initialize instead of throwing it, so PreExecute can record it
		/// in the report and stop the run.
		/// </summary>
		private Exception initializeException;

		/// <summary>
		/// Marked NonSerialized so the handlers are not serialized along with this Serializable
		/// executor.
		/// </summary>
		[NonSerialized]
		private ExecutionCompleteEventHandler ExecutionCompleteEvent;

		/// <summary>
		/// Both accessors are Synchronized, so adding and removing handlers lock on this instance.
		/// </summary>
		public event ExecutionCompleteEventHandler ExecutionComplete
		{
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add { ExecutionCompleteEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove { ExecutionCompleteEvent -= value; }
		}

		public Executor( WelmeVio.BA.BackupJobs.BackupJobExecution execution, ISynchronizeInvoke synchronizeInvoke )
			: base( execution.RuntimeInstance, execution.BackupDestination, execution.GenericMedium, execution.BackupEngine, execution.Selections, execution.OpenFileSettings, execution.JobKey, execution.JobName, execution.JobSequence )
		{
			this.executionKey = execution.Key;
			this.execution = execution;
			this.synchronizeInvoke = synchronizeInvoke;
		}

		// Script settings
		[LocalizedSetting]
		public static string lsPreScript = "PreScript";
		[LocalizedSetting]
		public static string lsPrejobScript = "Pre-job script";
		[LocalizedSetting]
		public static string lsPostScript = "PostScript";


		// Reports Generation settings
		[LocalizedSetting]
		public static string lsGenerateReportsActivityKey = "GenerateReports";
		[LocalizedSetting]
		public static string lsGenerateReportsActivityDescription = "Generate reports";		
		[LocalizedSetting]
		public static string lsPostjobScript = "Post-job script";
		/// <summary>
		/// Takes two arguments, the job name and the start time, so a job called Nightly becomes
		/// "Nightly (" plus the short date-time text plus ")".
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification( 2 )]
		public static string lsActivityNameFormat = "{0} ({1})";
		[LocalizedSetting]
		public static string lsErrorDuringExecution = "Error during execution";
		[LocalizedSetting]
		public static string lsErrorRunningPrescript = "Error running prescript";
		[LocalizedSetting]
		public static string lsErrorRunningPostscript = "Error running postscript";
		[LocalizedSetting]
		public static string lsErrorGeneratingReports = "The executor failed to generate the reports. The service will attempt generate these if necessary at a later time.";        
		[LocalizedSetting]
		public static string lsExecutorAsIReportsProviderErrorWrongKey = "Executor can't generate a report for a job other than the one it just ran";

		/// <summary>
		/// Runs StaticSettings.Load for this type once, before any static field is read or any
		/// instance is made.
		/// </summary>
		static Executor()
		{
			StaticSettings.Load( typeof( Executor ) );
		}

		/// <summary>
		/// Every section goes to execution.BackupReport, which only points at this run's report
		/// after PreExecute has assigned it.
		/// </summary>
		protected override void AddReportSection(WelmeVio.BA.BackupReporting.BackupReportSection section)
		{
			this.execution.BackupReport.Add( section );
		}

		/// <summary>
		/// Initialization never throws from here: a failure is stored, and the execution is still
		/// marked Started and saved so it is seen as running.
		/// </summary>
		public override void Initialize()
		{
			this.execution.ExecutorProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
			// The report exists before base.Initialize, so anything that registers or fills it
			// during initialization has an instance.
			this.report = new BackupReport( this.executionKey );

			try
			{
				base.Initialize();
				this.initializeException = null;
			}
			catch(Exception ex)
			{
				this.initializeException = ex;
			}

			this.execution.CurrentStatus = BackupExecutionStatus.Started;
			this.execution.SaveSettings();
		}

		#region Dictionary setup

		protected override void SetupDictionaryProviders()
		{
			// The execution is registered as a provider with populateFromProvider true, so its
			// variables are in the dictionary before the base providers are added.
			dictionary.RegisterDictionaryClient( this.execution, true );
			base.SetupDictionaryProviders();
		}

		protected override void SetupDictionaryConsumers()
		{
			base.SetupDictionaryConsumers ();
			// Both scripts and the report are consumers; their translation requests are answered
			// from the shared dictionary.
			dictionary.RegisterDictionaryClient( this.execution.PreBackupScript );
			dictionary.RegisterDictionaryClient( this.execution.PostBackupScript );
			dictionary.RegisterDictionaryClient( this.report );
		}

		#endregion

		#region Execution

		#region Setup
		protected override WelmeVio.Activities.ActivityCollection CreateActivity()
		{
			DateTime now = DateTimeEx.Now;

			// The activity is created on the server under the execution key and named from
			// lsActivityNameFormat with the current time.
			WelmeVio.Activities.ActivityCollection activityHierarchy = FlexibleBADaemonProxy.Instance.Activities.CreateServerSideActivity( this.executionKey, String.Format(lsActivityNameFormat, jobName, now.ToString( DateTimeFormats.Formats.ShortDateTime )) );

			return activityHierarchy;
		}

		/// <summary>
		/// The order of these calls is the order the activities appear in: connect, pre-job script,
		/// then selection testing.
		/// </summary>
		protected override void AddSetupSteps()
		{
		    AddConnectStep();
			AddPreScript();
			AddTestSelectionsStep();
		}

		protected void AddPreScript()
		{
			// A script runs only when it exists and is populated; a null or empty script adds no
			// activity.
			this.runPreScript = (this.execution.PreBackupScript != null) && this.execution.PreBackupScript.ScriptPopulated;
			if (this.runPreScript)
			{
				this.bn.AddActivityAtomic( lsPreScript, lsPrejobScript );
			}
		}
		#endregion


		#region Tidy up
		/// <summary>
		/// Teardown activities are registered in the order ExecuteTearDown runs them, with report
		/// generation last.
		/// </summary>
		protected override void AddTeardownSteps()
		{
			AddPostScript();
            AddDisconnectStep();
			AddGenerateReportsStep();
		}
		
		protected void AddPostScript()
		{
			this.runPostScript = (this.execution.PostBackupScript != null) && this.execution.PostBackupScript.ScriptPopulated;
			if (this.runPostScript)
			{
				this.bn.AddActivityAtomic( lsPostScript, lsPostjobScript );
			}
		}

		protected void AddGenerateReportsStep()
		{
			this.bn.AddActivityAtomic( lsGenerateReportsActivityKey, lsGenerateReportsActivityDescription );
		}
		#endregion

		protected override void FinaliseActivity()
		{
			// Only after this call is the fully built activity tree handed to the daemon.
			FlexibleBADaemonProxy.Instance.Activities.AddActivity( this.bn );
		}

		protected override bool PreExecute()
		{
			// bn may be null, so the activity is started only when it exists.
			if( this.bn != null )
			{
				this.bn.Start();
			}

			// Populate, start, then attach: later AddReportSection calls write into
			// execution.BackupReport, so it must be this report before any script runs.
			this.execution.PopulateSkeletonReport(this.report);
			this.report.Start();
			this.execution.BackupReport = this.report;

			// A stored initialization failure becomes an UltraCritical condition in the report and
			// PreExecute returns false.
			if( this.initializeException != null)
			{
				this.report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.UNHANDLED_EXCEPTION_EXECUTOR, this.initializeException.ToString(), "Initialise failure" ));
				return false;
			}
			return true;
		}

		protected override void PostExecute()
		{
			// The job's activity ends with the status its report came to.
			if( this.bn != null )
			{
				this.bn.End( BackupEngine.GetActivityStatusForReport( this.report ) );
			}
		}

		/// <summary>
		/// A failed pre-script sets abort but selection testing still runs, and
		/// TestRuntimeSelections may set abort as well.
		/// </summary>
		protected override bool ExecuteSetup()
		{
            ConnectNetworkLogins();

			bool abort = false;

			if (!RunPreScript(this.report))
			{
				abort = true;
			}

			TestRuntimeSelections( ref abort );

			return !abort;
		}

		private bool RunPreScript( BackupReport report )
		{
			if (!this.runPreScript)
			{
				return true;
			}

			// Looked up by the same key AddPreScript registered it under.
			WelmeVio.Activities.Activity a = this.bn[lsPreScript];
			a.Start();
			ScriptingSection section;
			section = this.execution.PreBackupScript.Execute();
			a.End( BackupEngine.GetActivityStatusForReport( section ) );
			this.AddReportSection( section );
			// Returns false only when the section has Errors and the script's error level is
			// abort-on-error; errors at a non-aborting level, or any Success section, let the job
			// go on.
			return section.Status != BackupReportStatus.Errors ||
				   !Script.IsAbortOnError( this.execution.PreBackupScript.ScriptErrorLevel );
		}

		protected override void ExecuteTearDown(bool abort, bool mainSuccess)
		{
			// Post-script, logout, reports, then the CSV log, so the report is ended and finalised
			// before its values are written to the log.
			RunPostScript( abort, mainSuccess );
            DisconnectNetworkLogins();
			GenerateReports();
			WriteRunLogCsv();
		}

		private void RunPostScript(bool abort, bool success )
		{
			if (!this.runPostScript)
			{
				return;
			}

			WelmeVio.Activities.Activity a = this.bn[lsPostScript];
			a.Start();

			// The report is ended and refreshed before the script executes, so the values it
			// offers reflect the finished run rather than its start.
			this.report.End();
			this.report.UpdateOpenFileCopySection();
			this.report.GetReplaceableVariables(); // Get updated stuff

			ScriptingSection[] sections;
			// The script gets the main backup's success flag and can return several sections, one
			// per script it ran.
			sections = this.execution.PostBackupScript.Execute( success );

			BackupReportStatus overallStatus = BackupReportStatus.Success;

			foreach (ScriptingSection section in sections)
			{
				// Each section's status is folded into a running total that starts at Success, so
				// with no sections the activity ends as for Success.
				overallStatus = BackupReportSection.GetOverallStatus( overallStatus, new BackupReportStatus[] {section.Status} );

				this.AddReportSection(section);
			}

			a.End( BackupEngine.GetActivityStatusForReport( overallStatus ) );
		}

		private void GenerateReports()
		{
			// The activity is fetched outside the try, since the finally block needs it to end it.
			WelmeVio.Activities.Activity a = this.bn[lsGenerateReportsActivityKey];
			try
			{
				a.Start();	

				this.report.End();
				this.report.FinaliseReport();

				var reportProvider = new SingleReportProvider( this.report );
				var cache = new WelmeVio.BA.BackupReporting.ReportCache.HtmlReportCache( reportProvider );
				// HTML reports are built only for this run's report key, through a provider that
				// holds just this report.
				cache.GenerateHtmlReports( this.report.Key );
			}
			catch(Exception ex)
			{
				// Warning: Report generation failed
				this.LogError(Logging.ErrorLevel.Warning, LogCategory.ErrorGeneratingReports, lsErrorGeneratingReports, ex);                    
			}
			finally
			{
				// We never 'fail'
				a.End( WelmeVio.Activities.ActivityStatus.Success );
			}
		}
        
        /// <summary>
        /// Appends one line per run to Job_&lt;jobKey&gt;.csv in the logs folder; any failure here
        /// is swallowed so it cannot affect the run's outcome.
        /// </summary>
        private void WriteRunLogCsv()
        {
            try
            {                
                string logFile = System.IO.Path.Combine( BasicPreferences.GetInstance().LogsPath, "Job_{0}.csv"  );
                string logFileJob = String.Format( logFile, this.jobKey );
                using ( System.IO.StreamWriter sourceWriter = new System.IO.StreamWriter( logFileJob, true ) )
                {
                    string backupLabel = this.report.BackupLabel;
                    string dataLocation = this.runtimeInstance.BackupPath;
                    DateTime dateTime = this.report.StartDateTime;
                    TimeSpan duration = this.report.Duration;
                    BackupReportStatus status = this.report.Status;

                    // Duration is written as whole hours, minutes and seconds without padding: 1 h
                    // 5 min 3 s gives "1:5:3", and 26.5 hours gives hours 26, since the cast drops
                    // the fraction.
                    string logFormat = "{0},{1},{2},{3},{4}:{5}:{6},{7}";
                    string logLine = String.Format( 
                        logFormat, 
                        dataLocation,
                        dateTime.ToShortDateString(),
                        dateTime.ToShortTimeString(),
                        backupLabel,
                        (int) duration.TotalHours,
                        duration.Minutes,
                        duration.Seconds,
                        status);

                    sourceWriter.WriteLine( logLine );
                }
            }
            catch
            {
                // Don't care
            }
        }
		#endregion

		#region After execution
		protected override void ExecuteFinally()
		{
			// Completed is set before the save so the saved state and the event both carry it.
			this.execution.CurrentStatus = BackupExecutionStatus.Completed;
				
			try
			{
				// A failed save or base cleanup is logged and ExecutorDone still runs from the
				// finally block.
				this.execution.SaveSettings();
				base.ExecuteFinally();
			}
			catch (Exception ex)
			{
				base.LogUnhandledException( "EEF", ex );
			}
			finally
			{										
				ExecutorDone();

				// 100 passes of a 100 ms sleep pump the message queue for about ten seconds after
				// the event is raised.
				for ( int i = 100; i > 0; --i )
				{
					System.Threading.Thread.Sleep( 100 );
					Application.DoEvents();
				}
			}
		}
				
		private void ExecutorDone()
		{
			try
			{
				// Handler exceptions are logged under "EED" rather than escaping ExecuteFinally.
				this.OnExecutionComplete( this.execution.CurrentStatus );
			}
			catch (Exception ex)
			{
				base.LogUnhandledException( "EED", ex );
			}
		}

		protected void OnExecutionComplete( BackupExecutionStatus status )
		{
			// Passes this executor as sender and the final status in ExecutionCompleteEventArgs.
			EventsHelper.UnsafeFireInParallel( ExecutionCompleteEvent, new object[] {this, new ExecutionCompleteEventArgs(status)} );
		}
		#endregion

		#region ISynchronizeInvoke Members

		/// <summary>
		/// All four ISynchronizeInvoke members forward to the object passed to the constructor.
		/// </summary>
		public IAsyncResult BeginInvoke( Delegate method, object[] args )
		{
			return this.synchronizeInvoke.BeginInvoke( method, args );
		}

		public object EndInvoke( IAsyncResult result )
		{
			return this.synchronizeInvoke.EndInvoke( result );
		}

		public object Invoke( Delegate method, object[] args )
		{
			return this.synchronizeInvoke.Invoke( method, args );
		}

		public bool InvokeRequired
		{
			get
			{
				return this.synchronizeInvoke.InvokeRequired;
			}
		}

		#endregion
	}
	#endregion

	#region Execution Dictionary
	/// <summary>
	/// Maps variable names to values, filled by providers through change events and used to replace
	/// %NAME% tokens for consumers.
	/// </summary>
	[Serializable]
	public class ExecutionDictionary : System.Collections.Specialized.NameValueCollection
	{
		/// <summary>
		/// Per-name entries of a regex and its value; null means no cache, and it is built only
		/// when DisableCache is false.
		/// </summary>
		private System.Collections.Hashtable cachedRegexs;
		/// <summary>
		/// Every registered client, kept so UnregisterAllClients can detach the handlers later.
		/// </summary>
		private ArrayList clientList;

		/// <summary>
		/// The variables the providers announced, by name, with their descriptions.
		/// </summary>
		private readonly Dictionary<string, ReplaceableVariable> variables = new Dictionary<string, ReplaceableVariable>();

		#region Constructor(s)
		public ExecutionDictionary()
			: this( null )
		{
		}

		/// <summary>
		/// The client list is wrapped with ArrayList.Synchronized because several clients may
		/// register at once.
		/// </summary>
		public ExecutionDictionary( IExecutionDictionaryProvider rootProvider )
		{
			InvalidateCachedRegexs();

			// If you don't check this synchronisation can fail.
			clientList = ArrayList.Synchronized( new ArrayList() );

			if (rootProvider != null)
			{
				this.RegisterDictionaryClient( rootProvider );
				// Ensure that the root provider populates us initially
				rootProvider.GetReplaceableVariables();
			}
		}

		/// <summary>
		/// Restores the name/value contents through the base NameValueCollection deserialization
		/// constructor.
		/// </summary>
		public ExecutionDictionary( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{
		}
		#endregion

		#region Root object syncronisation
		/// <summary>
		/// The base collection's ICollection.SyncRoot; every wrapper member below locks on it.
		/// </summary>
		private object SyncRoot
		{
			get { return ((System.Collections.ICollection)this).SyncRoot; }
		}
		#endregion

		#region Maintain the Regex cache
		/// <summary>
		/// True by default, so each translation builds plain regexes and stores nothing; set false
		/// to build Compiled regexes once per name and reuse them until the name changes.
		/// </summary>
		public bool DisableCache = true;
		private void InvalidateCachedRegexs()
		{
			this.cachedRegexs = null;
		}
		
		/// <summary>
		/// Drops only the one changed name's entry; when caching is off or no cache exists there is
		/// nothing to drop.
		/// </summary>
		private void InvalidateCachedRegexs(string name)
		{
			if ( this.DisableCache || this.cachedRegexs == null )
			{
				return;
			}
			
			if (this.cachedRegexs.ContainsKey(name))
			{
				this.cachedRegexs.Remove(name);
			}
		}
		#endregion

		#region Event callbacks
		private void ExecutionDictionary_ExecutionDictionaryChanged(
			object sender, ExecutionDictionaryChangedEventArgs args )
		{
			// The value goes through the locking indexer, while the variable's details are kept
			// under a separate lock on the variables map.
			this[args.DictionaryEntry.Variable] = args.DictionaryEntry.Value;
			lock ( this.variables )
			{
				this.variables[args.DictionaryEntry.Variable] = args.DictionaryEntry;
			}
			InvalidateCachedRegexs( args.DictionaryEntry.Variable );
		}

		private void ExecutionDictionary_TranslateRequested(object sender, ExecutionDictionaryTranslateRequestedEventArgs args)
		{
			// The one-argument overload supplies an empty array, which avoids passing null to the
			// ArrayList constructor below.
			if ( args.IgnoreKeys == null )
			{
				args.TranslatedText = this.TranslateString( args.TextToTranslate );
			}
			else
			{
				args.TranslatedText = this.TranslateString( args.TextToTranslate, args.IgnoreKeys );
			}
		}
		#endregion

		/// <summary>
		/// The variables the registered providers announced, in no particular order.
		/// </summary>
		public List<ReplaceableVariable> GetVariables()
		{
			lock ( this.variables )
			{
				// Returns a copy, so callers can enumerate it while providers keep changing the
				// map.
				return new List<ReplaceableVariable>( this.variables.Values );
			}
		}

		#region Subscription helpers
		public void RegisterDictionaryClient( object client )
		{
			RegisterDictionaryClient( client, false );
		}

		/// <summary>
		/// A client can be both a consumer and a provider and is hooked up as each; registering it
		/// twice adds it twice and subscribes its handlers twice.
		/// </summary>
		public void RegisterDictionaryClient( object client, bool populateFromProvider )
		{
			if ( client != null )
			{
				this.clientList.Add( client );
			}

			if ( client is IExecutionDictionaryConsumer )
			{
				((IExecutionDictionaryConsumer) client).TranslateRequested +=
					new ExecutionDictionaryTranslateRequestedEventHandler( ExecutionDictionary_TranslateRequested );
			}

			if ( client is IExecutionDictionaryProvider )
			{
				((IExecutionDictionaryProvider) client).ExecutionDictionaryChanged +=
					new ExecutionDictionaryChangedEventHandler( ExecutionDictionary_ExecutionDictionaryChanged );

				// With populateFromProvider, GetReplaceableVariables is called so the provider
				// pushes its current values right away.
				if ( populateFromProvider )
				{
					((IExecutionDictionaryProvider) client).GetReplaceableVariables();
				}
			}
		}

		/// <summary>
		/// Handlers are removed one by one and any error while removing is ignored so the rest are
		/// still detached.
		/// </summary>
		public void UnregisterAllClients()
		{
			foreach ( object client in this.clientList )
			{
				if ( client is IExecutionDictionaryConsumer )
				{
					try
					{
						((IExecutionDictionaryConsumer) client).TranslateRequested -=
							new ExecutionDictionaryTranslateRequestedEventHandler( ExecutionDictionary_TranslateRequested );
					}
					catch
					{
					}
				}

				if ( client is IExecutionDictionaryProvider )
				{
					try
					{
						((IExecutionDictionaryProvider) client).ExecutionDictionaryChanged -=
							new ExecutionDictionaryChangedEventHandler( ExecutionDictionary_ExecutionDictionaryChanged );
					}
					catch
					{
					}
				}
			}
		}
		#endregion

		#region String translation
		public string TranslateString( string textWithReplacementKeys )
		{
			return TranslateString( textWithReplacementKeys, new string[0] );
		}

		public string TranslateString( string textWithReplacementKeys, string[] ignoreKeys )
		{
			// purgeRegexs is true when the cache was null on entry, even if it is created just
			// below, so no lookup is made on that pass.
			bool purgeRegexs = ( this.cachedRegexs == null );

			if ( !this.DisableCache )
			{
				if ( purgeRegexs )
				{
					this.cachedRegexs = new System.Collections.Hashtable();
				}
			}

			string s = ( textWithReplacementKeys == null ) ? null : String.Copy( textWithReplacementKeys );
			ArrayList ignoreList = new ArrayList( ignoreKeys );
			
			// Every key is tried in turn: for key JOB_NAME with value Nightly, "Backup %job_name%"
			// becomes "Backup Nightly", as the match ignores case.
			foreach ( string dictionaryName in this.Keys )
			{
				if (ignoreList.Contains(dictionaryName))
				{
					continue;
				}

				System.Text.RegularExpressions.Regex r;
				string value;

				if ( !purgeRegexs && cachedRegexs.ContainsKey( dictionaryName ) )
				{
					object[] cachedEntry = (object[] ) cachedRegexs[ dictionaryName ];
					r = (System.Text.RegularExpressions.Regex) cachedEntry[0];
					value = (string) cachedEntry[1];
				}
				else if( this.DisableCache)
				{
					// Regex.Escape makes the key match as literal text, so names with characters
					// such as dots or brackets still match only themselves.
					r = new System.Text.RegularExpressions.Regex(
						System.Text.RegularExpressions.Regex.Escape("%"+dictionaryName+"%"),
						System.Text.RegularExpressions.RegexOptions.IgnoreCase |
						System.Text.RegularExpressions.RegexOptions.CultureInvariant );
					value = this[dictionaryName];
				}
				else
				{
					r = new System.Text.RegularExpressions.Regex(
						System.Text.RegularExpressions.Regex.Escape("%"+dictionaryName+"%"),
						System.Text.RegularExpressions.RegexOptions.IgnoreCase |
						System.Text.RegularExpressions.RegexOptions.Compiled |
						System.Text.RegularExpressions.RegexOptions.CultureInvariant );
					value = this[dictionaryName];

					object[] cachedEntry = new object[] { r, value };
					cachedRegexs.Add( dictionaryName, cachedEntry );
				}
				
				// A key whose value is null leaves its %NAME% tokens in the text unchanged.
				if ( value != null )
				{
					s = r.Replace( s, value );
				}
			}

			return s;
		}
		#endregion

		#region Helper functions to determine what variables are available to users
		/// <summary>
		/// Only the backup job's own variables exist before a runtime instance does.
		/// </summary>
		public static ReplaceableVariable[] GetPreRuntimeInstanceVariablesForUI()
		{
			ArrayList offeredVariables = new ArrayList();

			offeredVariables.AddRange( BackupJob.CreateExecutionDictionaryInstance().GetReplaceableVariables() );

			offeredVariables.Sort();
			return (ReplaceableVariable[]) offeredVariables.ToArray( typeof(ReplaceableVariable) );
		}

		public static ReplaceableVariable[] GetPreBackupVariablesForUI()
		{
			return GetPreBackupVariablesForUI( false );
		}

		/// <summary>
		/// Joins the job, runtime-instance and portable-medium variables; BACKUP_PATH is always
		/// dropped, and for file names DATE, TIME, TIME_SHORT and BACKUP_FILENAME are too.
		/// </summary>
		public static ReplaceableVariable[] GetPreBackupVariablesForUI( bool forFileName )
		{
			ArrayList offeredVariables = new ArrayList();

			offeredVariables.AddRange( BackupJob.CreateExecutionDictionaryInstance().GetReplaceableVariables() );
			offeredVariables.AddRange( RuntimeInstance.CreateExecutionDictionaryInstance().GetReplaceableVariables() );
			offeredVariables.AddRange( WelmeVio.BA.BackupDestinations.Portable.PortableMedium.CreateExecutionDictionaryInstance().GetReplaceableVariables() );

			// Iterates a clone because entries are removed from offeredVariables inside the loop.
			foreach (ReplaceableVariable variable in offeredVariables.Clone() as ArrayList)
			{
				if (variable.Variable == "BACKUP_PATH")
				{
					// ArrayList.Remove drops only the first match, but each duplicate is reached
					// in the cloned list, so all copies go.
					offeredVariables.Remove( variable );
				}

				if (forFileName)
				{
					if ((variable.Variable == "DATE")||
						(variable.Variable == "TIME")||
						(variable.Variable == "TIME_SHORT")||						
						(variable.Variable == "BACKUP_FILENAME"))
					{
						offeredVariables.Remove( variable );
					}
				}
			}

			// ArrayList.Sort relies on ReplaceableVariable's own comparison to order the list.
			offeredVariables.Sort();
			return (ReplaceableVariable[]) offeredVariables.ToArray( typeof(ReplaceableVariable) );
		}

		/// <summary>
		/// Starts from the pre-backup list with forFileName false and adds the report's variables
		/// and the backup file name, then filters the changing ones only for file names.
		/// </summary>
		public static ReplaceableVariable[] GetPostBackupVariablesForUI( bool forFileName )
		{
			ArrayList offeredVariables = new ArrayList();

			offeredVariables.AddRange( GetPreBackupVariablesForUI() );
			offeredVariables.AddRange( BackupReport.CreateExecutionDictionaryInstance().GetReplaceableVariables() );
			offeredVariables.Add( new ReplaceableVariable( BackupEngine.nBackupFilename, BackupEngine.dBackupFilename, BackupEngine.sBackupFilename ) );

			if (forFileName)
			{
				// filter out ones we know will change
				foreach (ReplaceableVariable variable in offeredVariables.Clone() as ArrayList)
				{
					if ((variable.Variable == "DATE")||
						(variable.Variable == "TIME")||
						(variable.Variable == "TIME_SHORT")||
						(variable.Variable == "BACKUP_FILENAME"))
					{
						offeredVariables.Remove( variable );
					}
				}
			}

			offeredVariables.Sort();
			return (ReplaceableVariable[]) offeredVariables.ToArray( typeof(ReplaceableVariable) );
		}
		#endregion

		#region NameValueCollection wrapper
		public new string this[ string name ]
		{
			get
			{
				lock ( this.SyncRoot )
				{
					return base[ name ];
				}
			}

			set
			{
				lock ( this.SyncRoot )
				{
					base[ name ] = value;
				}
			}
		}

		/// <summary>
		/// Read-only by index; values are set by name.
		/// </summary>
		public new string this[ int index ]
		{
			get
			{
				lock ( this.SyncRoot )
				{
					return base[ index ];
				}
			}
		}

		/// <summary>
		/// Add, Set and Remove drop only the changed name's cached regex; Clear drops the whole
		/// cache.
		/// </summary>
		public override void Add( string name, string value)
		{
			lock ( this.SyncRoot )
			{
				base.Add( name, value );
				this.InvalidateCachedRegexs( name );
			}
		}

		public override string[] AllKeys
		{
			get
			{
				lock ( this.SyncRoot )
				{
					return base.AllKeys;
				}
			}
		}

		public override void Clear()
		{
			lock ( this.SyncRoot )
			{
				base.Clear();
				// Setting the cache to null makes the next TranslateString start a new one.
				this.InvalidateCachedRegexs();
			}
		}

		public override int Count
		{
			get
			{
				lock ( this.SyncRoot )
				{
					return base.Count;
				}
			}
		}

		public override bool Equals(object obj)
		{
			lock ( this.SyncRoot )
			{
				return base.Equals( obj );
			}
		}

		public override string Get( int index )
		{
			lock ( this.SyncRoot )
			{
				return base.Get( index );
			}
		}

		public override string Get( string name )
		{
			lock ( this.SyncRoot )
			{
				return base.Get( name );
			}
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			lock ( this.SyncRoot )
			{
				return base.GetEnumerator();
			}
		}

		public override int GetHashCode()
		{
			lock ( this.SyncRoot )
			{
				return base.GetHashCode();
			}
		}

		public override string GetKey( int index )
		{
			lock ( this.SyncRoot )
			{
				return base.GetKey( index );
			}
		}

		public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			lock ( this.SyncRoot )
			{
				base.GetObjectData( info, context );
			}
		}

		public override string[] GetValues( int index )
		{
			lock ( this.SyncRoot )
			{
				return base.GetValues( index );
			}
		}

		public override string[] GetValues( string name )
		{
			lock ( this.SyncRoot )
			{
				return base.GetValues( name );
			}
		}

		public override System.Collections.Specialized.NameObjectCollectionBase.KeysCollection Keys
		{
			get
			{
				lock ( this.SyncRoot )
				{
					return base.Keys;
				}
			}
		}

		public override void OnDeserialization( object sender )
		{
			lock ( this.SyncRoot )
			{
				base.OnDeserialization( sender );
			}
		}

		public override void Remove( string name )
		{
			lock ( this.SyncRoot )
			{
				base.Remove( name );
				this.InvalidateCachedRegexs( name );
			}
		}

		public override void Set( string name, string value )
		{
			lock ( this.SyncRoot )
			{
				base.Set( name, value );
				this.InvalidateCachedRegexs( name );
			}
		}

		public override string ToString()
		{
			lock ( this.SyncRoot )
			{
				return base.ToString();
			}
		}
		#endregion
	}
	#endregion
}
