/*
 * A NAS daily imaging scheme that keeps NASDailyForImaging's instance customisation (a NAS
 * location, with BackupPath taken from BackupLabel) but shows different UI. Its name, description
 * and recommendation come from ISCSIDailyForImaging's static fields, and its view control is built
 * with false. The copy constructor turns an existing NASDailyForImaging into this type, carrying
 * over its engine capabilities, schedule and collections.
 */
using System; 
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupSchemes.Fixed.ISCSI;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	/** <summary>Custom and Daily with locked backup sets</summary>
	  */
	[Serializable()]
	[Settings.ClassSetting(Settings.ClassSectionType.User)]
	public class NASDailyForImagingDC : NASDailyForImaging, INASSchemeForImaging
	{
		#region - Contructors -

		/// <summary>Constructor</summary>
		public NASDailyForImagingDC(BackupEngines.EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		/// <summary>Copy Constructor</summary>
		public NASDailyForImagingDC(NASDailyForImaging from)
			: base(from.EngineCapabilities)
		{
			// Writes the schedule field directly, while the two collections below go through their
			// property setters.
			this.schedule = from.Schedule;
			this.ScheduleInstanceCollection = from.ScheduleInstanceCollection;
			this.ManualOverrideCollection = from.ManualOverrideCollection;
		}

		/// <summary>De-serialiser</summary>
		public NASDailyForImagingDC(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}

		// load any localised settings from the assembly
		static NASDailyForImagingDC()
		{
			LocalizedSettings.Load(typeof(NASDailyForImagingDC));
		}

		#endregion

		/// <summary>Return the settings control</summary>
		public override Control UI_GetViewControl()
		{
			// The base class passes true here; this subclass passes false.
			return new WelmeVio.BA.BackupSchemes.Fixed.Controls.ViewFixedDailyForImaging(false);
		}

		/// <summary>Recommended for</summary>
		public override string UI_RecommendedFor { get { return ISCSIDailyForImaging.lsRecommendedFor; } }

		/// <summary>Name of the scheme</summary>
		public override string UI_Name { get { return ISCSIDailyForImaging.lsName; } }

		/// <summary>Brief Description</summary>
		public override string UI_BriefDescription { get { return ISCSIDailyForImaging.lsDescription; } }
	}
}
