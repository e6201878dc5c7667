/*
 * Gives the fixed basic scheme an ISCSILocation medium for imaging, with its own display name,
 * description and recommendation text. Those texts start as the defaults below, and the static
 * constructor runs LocalizedSettings.Load for this type before first use. Each schedule instance
 * gets a new ISCSILocation and nothing else, so its path is left as set. The path is
 * user-customisable, UseBackupPath reports true, and the view shown for the scheme is a
 * ViewFixedBasic.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSI
{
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
	/// Summary description for ISCSIBasicForImaging.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class ISCSIBasicForImaging : FixedBasic, IISCSISchemeForImaging
	{
		#region Private internal members
		//****************************************************
		//*
		//*	Language resources
		//*
		//****************************************************
		[LocalizedSetting()]
		static string lsName = "One week daily";
		/// <summary>
		/// C# runs these static initializers before the static constructor body, so every default
		/// is in place when the load runs.
		/// </summary>
		[LocalizedSetting()]
		static string lsDescription = "Stores one weeks worth of daily backups";
		[LocalizedSetting()]
		static string lsRecommendedFor = "Keeps one week of backups.";
		#endregion
		
		//****************************************************
		public ISCSIBasicForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public ISCSIBasicForImaging(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		//****************************************************
		static ISCSIBasicForImaging()
		{
			// Runs once, before the first instance is made or any static member is read, so the
			// UI_ properties never read the fields before the load.
			LocalizedSettings.Load(typeof (ISCSIBasicForImaging));
		}
		
		#region Overrides 
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			ISCSILocation iscsiLoc = new ISCSILocation();
			// Unlike ISCSIBasic, no extension is appended to the path here and the base
			// customisation is not called.
			si.LinkedGenericMedium = iscsiLoc;
		}
		#endregion

		#region IFileBasedScheme Members

		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region IISCSISchemeForImaging Members

		//****************************************************
		public bool UseBackupPath
		{
			get
			{
				// Fixed at true for this scheme; the property has no setter.
				return true;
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
			ViewFixedBasic	scheme = new ViewFixedBasic();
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
