using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupSchemes.Portable.HighRely
{
	#region HighRelyNWeekDaily

	#region PortableNWeekDailyForFile

	/// <summary>
	/// A backup scheme to backup a file to one of n days of the week.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.CollectionItem)]
	public class HighRelyNWeekDaily : PortableNWeekDailyForFile, IHighRelyScheme
	{
		HighRelySystem dest;

		#region Constructor

		/// <summary>
		/// The highly specific constructor.
		/// </summary>
		/// <param name="destination"> The specific destination.  Used only so we don't need to cast to it </param>
		/// <param name="engineCapabilities"></param>
		public HighRelyNWeekDaily(HighRelySystem destination, EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
			dest = destination;
		}

		#endregion

		#region Serialization Constructor

		/// <summary>
		/// The .NET deserialization constructor.
		/// </summary>
		/// <remarks> Never called when the scheme is created in RAM </remarks>
		public HighRelyNWeekDaily(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// Each schedule instance gets its own caddy built from the medium label and the instance's
		/// major and minor ids, and every instance writes to the same backupFilename, so a renamed
		/// file applies to all days.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			si.LinkedGenericMedium = new HighRelyCaddy(mediumLabel, si.MajorId, si.MinorId);
			si.BackupPath = backupFilename;
		}

		#region CacheScheme Methods

		#region UI_ Methods

		public override Control UI_GetViewControl()
		{
			return new ViewPortableNWeekDaily(MediaImagesType.hardDrive);
		}

		#region UI_ GetDestinationControls

		public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			List<ExpandableSettingControl> controlList = new List<ExpandableSettingControl>();

			// Add base class controls (number of history logs etc)
			controlList.AddRange(base.UI_GetDestinationControls(backupDestination));

			return controlList.ToArray();
		}

		#endregion

		#endregion

		#endregion

		#region CacheScheme Properties

		/// <summary>
		/// Returning true lets the user rename the backup file; CustomiseScheduleInstance copies
		/// that name into every schedule instance.
		/// </summary>
		public override bool AllowCustomiseBackupPath { get { return true; /* High Rely schemes allow filename changes */} }

		#endregion

		#region IHighRelyScheme Methods

		/// <summary>
		/// Yields one caddy id per bay, numbered 0 to numberBays-1 as day-of-week minors, so 3 bays
		/// give days 0, 1 and 2. Zero or a negative count yields nothing.
		/// </summary>
		public IEnumerable<CaddyId> GetRelevantCaddyIds(int numberBays)
		{
			for (int i = 0; i < numberBays; i++)
			{
				yield return new CaddyId(ScheduleInstanceMajorType.DayOfWeekNumbered, i);
			}
		}

		/// <summary>
		/// The minor id is used as the day index, so it must lie within the range DaysOfWeek.Long
		/// accepts.
		/// </summary>
		public string GetCaddyScheduleName(CaddyId caddyId)
		{
			return DaysOfWeek.Long.Get(caddyId.MinorId);
		}

		#endregion
	}

	#endregion

	#endregion
}
