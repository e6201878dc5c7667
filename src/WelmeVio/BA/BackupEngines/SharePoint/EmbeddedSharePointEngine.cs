/*
 * Runs a SharePoint backup as an embedded step inside a main job. It keeps its own destination,
 * selections and embedded scheme as settings and offers them as controls for the main job's
 * editor. The main job calls SetupEmbedded to build the executor, then ExecuteEmbedded to run it
 * and collect report sections. GetMainJobFileSelections tells the main job which folder to
 * include, and RequiresExecution says whether there is anything to back up.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.SharePoint;
using WelmeVio.BA.Help;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;

namespace WelmeVio.BA.BackupEngines.SharePoint
{
	[Serializable()]
	[SettingContext("Activity description, displayed as a step in the Monitor when a SharePoint backup is performed as part of an ntbackup job", "MC_tm_mo_ntrun_w_sharepoint.jpg")]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class EmbeddedSharePointEngine : SharePointEngine, IEmbeddedEngine
	{
		#region Settings

		[Setting()]
		protected SharePointDirectory destination;
		[Setting()]
		protected SharePointEngineSelectionsCollection selections;
		[Setting()]
		protected EmbeddedSharePoint scheme;
		[NonSetting()]
		private EmbeddedExecutor executor = null;

		#endregion

		#region local variables

		[NonSetting()]
		private string activityDescription = lsActivityDescription;

		#endregion

		#region Local UI strings

		[LocalizedSetting()]
		public static string lsActivityDescription;

		#endregion

		public EmbeddedSharePointEngine() : base()
		{
			this.selections = new SharePointEngineSelectionsCollection();
			this.scheme = new EmbeddedSharePoint();
			this.destination = new SharePointDirectory(this.EngineCapabilities);
		}

		static EmbeddedSharePointEngine()
		{
			EmbeddedSharePointEngine.lsActivityDescription = "SharePoint Backup";
			// Runs after the default is assigned, so loaded text replaces it.
			LocalizedSettings.Load(typeof(EmbeddedSharePointEngine));
		}

		/// <summary>
		/// Unlike the default constructor, this one does not create the three setting objects.
		/// </summary>
		public EmbeddedSharePointEngine (SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		#region IEmbeddedEngine Members

		public override EngineOperationMode OperationMode
		{
			get
			{
				return EngineOperationMode.Embedded;
			}
		}

		/// <summary>
		/// Declared with new, so code holding a base-class reference reaches the base member, not
		/// this field.
		/// </summary>
		public new BackupDestination Destination
		{
			get
			{
				return this.destination;
			}
		}
		public new SelectionsCollection Selections
		{
			get
			{
				return this.selections;
			}
		}
		public new EmbeddedScheme Scheme
		{
			get
			{
				return this.scheme;
			}
		}

		#region IEngine Members

		public string ActivityDescription
		{
			get
			{
				return this.activityDescription;
			}
			set
			{
				this.activityDescription = value;
			}
		}
		#endregion

		public void CleanupEmbedded()
		{
		}

		public BackupReportSection[] ExecuteEmbedded()
		{
			// executor is set only by SetupEmbedded, so that call must come first. The sections
			// are read after Run returns.
			this.executor.Run();
			return this.executor.ReportSections;
		}

		public string GetActivityDescription()
		{
			return this.ActivityDescription;
		}

		public SettingContainer[] GetEmbeddedControls()
		{
			return new SettingContainer[] {
												new SharePointSelectionsControl(this.selections.SharePointSelections),
												new SharepointDirectoryOptionsControl(this.destination).ToExpandableControl(HelpLinks.SQLDirectoryOptions),
												new BackupStorageControl(this.scheme.Cache, true),
											};

		}

		public FileSelections GetMainJobFileSelections()
		{
			FileSelections fileSelections = new FileSelections();

			//	If there is a need to execute the main job (i.e. this will add something to 
			//	the main destination), then add the destination path for it.
			if (this.RequiresExecution)
			{
				fileSelections.AddSelection(
					new FileSelection(
					new PathInfo(this.destination.DestinationPath, string.Empty), 
					true, true));
			}

			BackupCondition[] failures;

			// Runs the runtime test on the new selections; the failures it reports are not used
			// here. The list is returned even when it holds no path.
			fileSelections.TestRuntimeSelections(out failures);
			return fileSelections;
		}

		public bool RequiresExecution
		{
			get
			{
				// Depends only on the SharePoint selections, so with none active the main job gets
				// no extra path.
				return this.selections.HasActiveSelections();
			}
		}

		public void SetupEmbedded(RuntimeInstance mainInstance, 
			string jobKey, 
			string jobName, 
			int jobSequence, 
			ActivityCollection rootActivity)
		{
			// Gives the executor this engine, the main job's instance, key, name, sequence and
			// activity root, and this engine's scheme; ExecuteEmbedded later runs what is stored
			// here.
			this.executor = EmbeddedExecutor.SetupEmbedded(this, 
				mainInstance, 
				this.scheme, 
				jobKey,
				jobName,
				jobSequence,
				rootActivity
				);
		}

		public BackupReportSection[] Execute(ActivityCollection root, out bool cancelled)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void SetupEngine(ActivityCollection root, IInstructionsForEmbeddedEngine instructions)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region IEmbeddedEngine Members

		public void Skip(ActivityCollection root)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		#endregion

		#region IEmbeddedEngine Members

		public BackupReportSection[] PerformStep(ActivityCollection root, IInstructionsForEmbeddedEngine instructions, StepCommand command, out bool cancelled)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region IEmbeddedEngine Members

		string IEmbeddedEngine.JobKey
		{
			get
			{
				// Explicit interface member that reads and writes the base JobKey, so both names
				// share one value.
				return base.JobKey;
			}

			set
			{
				base.JobKey = value;
			}
		}

		#endregion
	}
}
