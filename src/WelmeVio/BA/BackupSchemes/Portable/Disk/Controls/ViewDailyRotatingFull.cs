/*
 * Shows a single daily pool of rotating media with the legend below it, inside a generic scheme
 * view. The parameterless constructor delegates with the hard-drive icon. The other constructor
 * builds the designer controls, localizes the heading and item texts, then pushes the chosen icon
 * into both the legend and the pool and asks the pool to redraw.
 */
using System;
using System.Windows.Forms;

using WelmeVio.BA.Images;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	#region schedule user control
	/// <summary>
	/// Display and edit the schedule on a lvel daily basis
	/// </summary>
	[Settings.SettingContextAttribute ("Hard drive scheme: Full daily, used in the wizard and when editing a job", "JS_schd_select_portable_dailyrotating.jpg")]
	public sealed partial class ViewDailyRotatingFull : BackupSchemes.Controls.ViewGenericBackupScheme2
		{
		#region declarations
		[Globalization.TargetedLocalizedSetting (new string[] { "poolControl1", "Heading" })]
		static string lsPoolControl1Heading = "Daily (N)";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 0)]
		static string lsPoolControl1MediaItems_0 = "Daily 1";

		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 1)]
		static string lsPoolControl1MediaItems_1 = "Daily 2";

		/// <summary>
		/// Item index 2 is the "." placeholder between the numbered entries and has no setting, so
		/// it is never localized and keeps its designer text.
		/// </summary>
		[Globalization.TargetedLocalizedSetting ("poolControl1", "MediaItems", 3)]
		static string lsPoolControl1MediaItems_3 = "Daily N";
		#endregion // declarations
		#region constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ViewDailyRotatingFull ()
			: this (MediaImagesType.hardDrive)
			{
			}

		/// <summary>
		/// Constructor Constructor giving the image to use
		/// </summary>
		/// <param name="mediaIconEnum">image enum</param>
		public ViewDailyRotatingFull (MediaImagesType mediaIconEnum)
			{
			InitializeComponent ();
			Globalization.LocalizedSettings.LocalizeControl (this, typeof (ViewDailyRotatingFull));
			hardDriveLegend1.MediaIconEnum = mediaIconEnum;
			// Set after localization and before RedrawMe, so the redraw sees the chosen icon
			// rather than the designer's hard drive.
			poolControl1.MediaIcon = mediaIconEnum;
			poolControl1.RedrawMe ();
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
