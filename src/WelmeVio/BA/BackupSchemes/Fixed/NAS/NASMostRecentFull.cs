/*
 * Links each schedule instance of the FixedMostRecentFull scheme to a new NASLocation. The
 * override does not call the base customisation and leaves the path unchanged. Whether the path
 * may be customised is left to the base.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
	using BA.BackupDestinations.Fixed;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	//******************************************************************************
	/// <summary>
	/// Summary description for NASMostRecentFull.
	/// </summary>
	[Serializable ()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class NASMostRecentFull : FixedMostRecentFull, INASScheme
	{
		//****************************************************
		public NASMostRecentFull(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		
		//****************************************************
		public NASMostRecentFull(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			NASLocation dest = new NASLocation();
			// Unlike NASIntermediate and similar schemes here, no extension is appended to the
			// path.
			si.LinkedGenericMedium = dest;
		}
		#endregion
	}
}
