/*
 * A standalone SharePoint backup engine. It reports its type, UI name, description and image, and
 * builds the matching selections collection and a single directory destination. It also reports
 * that it needs no desktop or elevated rights and that its execute option is hidden. A service
 * object is fetched from SharePointService both on construction and after deserialization. Report
 * sections come from the nested Reports class, which collects optional sections in a fixed order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Images;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.SharePoint
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class SharePointEngine : BackupEngine, ILoggable
	{
		#region UI strings

		[LocalizedSetting]
		private static string lsUIShortDescription;
		[LocalizedSetting]
		private static string lsUIName;

		#endregion

		static SharePointEngine()
		{
			lsUIShortDescription = "SQL standalone backup";
			lsUIName = "SQL";
			// Runs after the defaults, so any values it loads replace them.
			StaticSettings.Load(typeof(SharePointEngine));
		}
		
		#region Settings

		[NonSetting()]
		protected Reports reports;
		[NonSetting()]
		private ISharePointService service;


		#endregion

		public SharePointEngine()
		{
			this.Init();
		}

		private void Init()
		{
			// Called from both the constructor and OnDeserialization, so the field is filled
			// however the object was made.
			this.service = SharePointService.GetService();
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			this.Init();
		}

		public SharePointEngine (SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		#region IBackupEngine Members

		public override BackupReportSection[] BackupReportSections
		{
			get { return reports.BackupReportSections;}
		}

		public override SelectionsCollection CreateSelections()
		{
			return new SharePointEngineSelectionsCollection();
		}

		public override BackupDestination[] GetDestinations()
		{
			return new BackupDestination[] {new SharePointDirectory(EngineCapabilities)};
		}

		public override AutosizingSettingContainer GetEngineControl()
		{
			return null;
		}

		public override bool IsExecuteHidden()
		{
			return true;
		}

		public override bool IsDesktopRightsRequired()
		{
			return false;
		}

		public override bool IsElevatedRightsRequired()
		{
			return false;
		}

		#endregion

		#region IEngine Members

		public override EngineCapabilities EngineCapabilities
		{
			get
			{
				// Returns a new capabilities object on every read, so two reads never give the
				// same instance.
				return new SharePointEngineCapabilities();
			}
		}

		public override BackupEngineType BackupEngineType
		{
			get
			{
				return BackupEngineType.SharePoint;
			}
		}

		#endregion

		#region ILoggable Members

		ILogCategory ILoggable.LogCategory
		{
			get
			{
				return this.LogCategory;
			}
		}

		public SharePointEngineLC LogCategory
		{
			get
			{
				return thisLogCategory;
			}
		}

		/// <summary>
		/// Also builds a new instance on every read.
		/// </summary>
		private static SharePointEngineLC thisLogCategory
		{
			get
			{
				return new SharePointEngineLC();
			}
		}

		#endregion

		public override IEmbeddedEngine[] EmbeddedEngines
		{
			get
			{
				// Always empty: this engine has no embedded engines of its own.
				return new IEmbeddedEngine[0];
			}
		}

		#region IEngine Members

		public override string UI_GetShortDescription()
		{
			return lsUIShortDescription;
		}

		public override string UI_GetName()
		{
			return lsUIName;
		}

		public override Image UI_GetSmallImage()
		{
			return EngineImages.GetImage(EngineImagesType.Sharepoint);
		}

		#endregion


		[Serializable()]
		protected class Reports
		{
			public LicenseSection LicenseSection = null;
			public DestinationCheckSection DestinationCheck = null;
		
			public ArrayList Backups = null;

			public DeleteOldBackupsSection DeleteOldBackups = null;
			public ExceptionSection Exceptions = null;

			public BackupReportSection[] BackupReportSections
			{
				get
				{
					// The order is license, destination check, backups, exceptions; any null part
					// is skipped, and if all are null the result is an empty array.
					ArrayList rsl = new ArrayList();

					if (this.LicenseSection != null)
					{
						rsl.Add(this.LicenseSection);
					}
					if (this.DestinationCheck != null)
					{
						rsl.Add(this.DestinationCheck);
					}

					if (this.Backups != null)
					{
						// ToArray with a type throws InvalidCastException if any item in Backups
						// is not a BackupReportSection.
						rsl.AddRange(this.Backups);
					}

					if (this.Exceptions != null)
					{
						rsl.Add(this.Exceptions);
					}

					return (BackupReportSection[])rsl.ToArray(typeof(BackupReportSection));
				}
			}

			public void AddBackupCacheReport(BackupCache c)
			{
				// Created on first use, so repeated cache reports add to the same section.
				if (this.DeleteOldBackups == null)
					this.DeleteOldBackups = new DeleteOldBackupsSection();

				foreach (string s in c.SuccessfullyDeleted)
					this.DeleteOldBackups.AddSuccessful(s);
				
				foreach (string s in c.UnsuccessfullyDeleted)
					this.DeleteOldBackups.AddUnsuccessful(s);
			}
		}
	}	
}
