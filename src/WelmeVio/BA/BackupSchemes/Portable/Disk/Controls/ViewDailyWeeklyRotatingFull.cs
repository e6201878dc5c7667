/*
 * Pairs a daily pool with a weekly pool and a legend in a generic scheme view, with one media icon
 * shared by all three. The default constructor chooses the hard-drive icon. The other constructor
 * creates the designer controls, localizes the headings and media item labels, then assigns the
 * icon and redraws each pool.
 */
using System;
using System.Windows.Forms;

using WelmeVio.BA.Images;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	#region schedule user control
	/// <summary>
	/// Display and edit the schedule on level daily and weekly runs
	/// </summary>
	[Settings.SettingContextAttribute ("Hard drive scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_portable_dayweek.jpg")]
	public partial class ViewDailyWeeklyRotatingFull : BackupSchemes.Controls.ViewGenericBackupScheme2
		{
		#region declarations
		/// <summary>
		/// poolControl1 is the daily pool and poolControl2 the weekly one, and the string names
		/// here must match those designer fields.
		/// </summary>
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl1", "Heading" })]
		protected static string lsPoolControl1Heading = "Daily (N)";
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl2", "Heading" })]
		protected static string lsPoolControl2Heading = "Weekly (O)";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = "Daily 1";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "Daily 2";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "Daily N";
		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 0)]
		protected static string lsPoolControl2MediaItems_0 = "Weekly 1";

		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 1)]
		protected static string lsPoolControl2MediaItems_1 = "Weekly 2";

		/// <summary>
		/// Only indices 0, 1 and 3 have settings. Index 2 holds the "." marker and is left as
		/// designed.
		/// </summary>
		[Globalization.TargetedLocalizedSetting ("poolControl2", "MediaItems", 3)]
		protected static string lsPoolControl2MediaItems_3 = "Weekly O";
		#endregion // declarations
		#region constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ViewDailyWeeklyRotatingFull () : this (MediaImagesType.hardDrive)
			{
			}

		/// <summary>
		/// Constructor giving the image to use
		/// </summary>
		/// <param name="mediaIconEnum">image enum</param>
		public ViewDailyWeeklyRotatingFull (MediaImagesType mediaIconEnum)
			{
			InitializeComponent ();
			// Localization follows InitializeComponent because it targets child controls that only
			// exist after that call.
			Globalization.LocalizedSettings.LocalizeControl (this, typeof (ViewDailyWeeklyRotatingFull));
			poolControl1.MediaIcon = mediaIconEnum;
			poolControl2.MediaIcon = mediaIconEnum;
			hardDriveLegend1.MediaIconEnum = mediaIconEnum;
			// Each pool is redrawn only after its MediaIcon has been set.
			poolControl1.RedrawMe ();
			poolControl2.RedrawMe ();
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
