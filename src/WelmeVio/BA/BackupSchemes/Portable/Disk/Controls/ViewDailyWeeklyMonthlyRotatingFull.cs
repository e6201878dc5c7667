/*
 * Lays out daily, weekly and monthly pools side by side with a legend beneath, all showing the
 * same media icon. The default constructor passes the hard-drive icon to the second constructor.
 * That constructor builds the designer controls, applies localized headings and item texts, then
 * assigns the icon to every pool and the legend before redrawing the pools. The settings fields
 * are protected, so a subclass can see them.
 */
using System;
using System.Windows.Forms;

using WelmeVio.BA.Images;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	#region schedule user control
	/// <summary>
	/// Display and edit the schedule with daily, weekly and monthly runs
	/// </summary>
	[Settings.SettingContextAttribute ("Hard drive scheme: Full daily/weekly/monthly, used in the wizard and when editing a job", "JS_schd_select_portable_dayweekmonth.jpg")]
	public partial class ViewDailyWeeklyMonthlyRotatingFull : BackupSchemes.Controls.ViewGenericBackupScheme2
		{
		#region declarations
		/// <summary>
		/// Each setting names its target control and property, and those names must match the
		/// designer fields. Here poolControl1 is the daily pool, poolControl2 the weekly pool and
		/// poolControl3 the monthly pool.
		/// </summary>
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl2", "Heading" })]
		protected static string lsPoolControl2Heading = "Weekly (O)";
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl1", "Heading" })]
		protected static string lsPoolControl1Heading = "Daily (N)";
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl3", "Heading" })]
		protected static string lsPoolControl3Heading = "Monthly (P)";

		/// <summary>
		/// The indexed form targets one entry of MediaItems. Index 2, the "." gap marker, has no
		/// setting in any pool and keeps its designer text.
		/// </summary>
		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 0)]
		protected static string lsPoolControl2MediaItems_0 = "Weekly 1";

		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 1)]
		protected static string lsPoolControl2MediaItems_1 = "Weekly 2";

		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 3)]
		protected static string lsPoolControl2MediaItems_3 = "Weekly O";
		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = "Daily 1";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "Daily 2";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "Daily N";
		[Globalization.TargetedLocalizedSetting ("poolControl3", "MediaItems", 0)]
		protected static string lsPoolControl3MediaItems_0 = "Monthly 1";

		[Globalization.TargetedLocalizedSetting ("poolControl3", "MediaItems", 1)]
		protected static string lsPoolControl3MediaItems_1 = "Monthly 2";

		[Globalization.TargetedLocalizedSetting ("poolControl3", "MediaItems", 3)]
		protected static string lsPoolControl3MediaItems_3 = "Monthly P";


		#endregion // declarations
		#region constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ViewDailyWeeklyMonthlyRotatingFull () : this (MediaImagesType.hardDrive)
			{
			}
		/// <summary>
		/// Constructor Constructor giving the image to use
		/// </summary>
		/// <param name="mediaIconEnum">image enum</param>
		public ViewDailyWeeklyMonthlyRotatingFull (MediaImagesType mediaIconEnum)
			{
			// Must run first, because the fields that localization and icon assignment touch are
			// created here and are null before this call.
			InitializeComponent ();
			Globalization.LocalizedSettings.LocalizeControl (this, typeof (ViewDailyWeeklyMonthlyRotatingFull));
			poolControl1.MediaIcon = mediaIconEnum;
			poolControl2.MediaIcon = mediaIconEnum;
			poolControl3.MediaIcon = mediaIconEnum;
			hardDriveLegend1.MediaIconEnum = mediaIconEnum;
			// The redraws come after all icons are set, so each pool repaints with the chosen
			// media rather than the designer's hard drive.
			poolControl1.RedrawMe ();
			poolControl2.RedrawMe ();
			poolControl3.RedrawMe ();
			}
		#endregion // constructors
		#region control methods
		private void hardDriveLegend1_Resize (object sender, EventArgs e)
			{
			}
		#endregion // control methods
		}
	#endregion // schedule user control
	}
