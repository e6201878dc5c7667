/*
 * Presents a fixed basic scheme named Daily for imaging onto an ISCSILocation. Its display texts
 * start as the defaults below and are passed through LocalizedSettings.Load by the static
 * constructor. Because they are internal, other classes in the assembly can read them. Each
 * schedule instance is linked to a new ISCSILocation and its path is replaced by its label, which
 * matches AllowCustomiseBackupPath returning false. The view is a ViewFixedDailyForImaging.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSI
{
	using BA.BackupSchemes.Fixed.ISCSI;
	using BA.BackupSchemes.Fixed.Controls;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupDestinations.Fixed;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	using System.Security.Cryptography;
	using System.Security.Permissions;

	//******************************************************************************
	/// <summary>
	/// Summary description for ISCSIDailyForImaging.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIDailyForImaging : FixedBasic, IISCSIScheme
	{
		#region Private internal members
		//****************************************************
		//*
		//*	Language resources
		//*
		//****************************************************
		[LocalizedSetting()]
		internal static string lsName = "Daily";
		[LocalizedSetting()]
		internal static string lsDescription = "Daily backups";
		[LocalizedSetting()]
		internal static string lsRecommendedFor = "Recommended for most organizations";
		#endregion
		
		//****************************************************
		public ISCSIDailyForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIDailyForImaging(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		//****************************************************
		static ISCSIDailyForImaging()
		{
			// Runs once before the type is first used; the field initializers above have already
			// run, so the load starts from these defaults.
			LocalizedSettings.Load(typeof (ISCSIDailyForImaging));
		}
		
		#region Overrides 
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			si.LinkedGenericMedium = iscsiLoc;
			// Overwrites rather than appends: a label of "Monday" gives a path of "Monday",
			// whatever path was set before, and no extension is added.
			si.BackupPath = si.BackupLabel;
		}
		#endregion
		
		#region IFileBasedScheme Members

		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				// Any path a user entered would be overwritten by the override above, which sets
				// the path to the label.
				return false;
			}
		}

		#endregion
		#region Window Show
		//****************************************************
		//*
		//*	Returns the view control
		//*	for this scheme type.
		//*
		//****************************************************
		public override Control UI_GetViewControl()
		{
			ViewFixedDailyForImaging	scheme = new ViewFixedDailyForImaging(false);
			return scheme;
		}
		#endregion

		#region Window data
		//****************************************************
		public override string UI_RecommendedFor
		{
			get
			{
				return lsRecommendedFor;
			}
		}
			
		//****************************************************
		public override string UI_Name
		{
			get
			{
				return lsName;
			}
		}

		//****************************************************
		public override string UI_BriefDescription
		{
			get
			{
				return lsDescription;
			}
		}
		#endregion
	}
}
