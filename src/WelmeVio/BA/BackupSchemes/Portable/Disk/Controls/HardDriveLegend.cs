/*
 * Shows a media icon docked at the left beside a wrapping description label, and lets the hosting
 * view swap the icon through MediaIconEnum. The constructor creates the child controls first and
 * only then localizes them, so lblDescription's text can be replaced by the lsLblDescriptionText
 * setting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	#region user control
	/// <summary>
	/// A control to explain the hard disk method
	/// </summary>
	[Settings.SettingContextAttribute ("Hard drive legend, used in the wizard and when editing a job", "JS_schd_select_portable_dailyrotating.jpg")]
	public sealed partial class HardDriveLegend :
		WelmeVio.Windows.Forms.Components.AutosizingSettingContainer, WelmeVio.Windows.Forms.Components.ISaveLoadableEndPoint
		{
		#region declarations
		[Globalization.TargetedLocalizedSetting (new string[] { "lblDescription", "Text" })]
		static string lsLblDescriptionText = "Each drive stores as many backups as will fit. Oldest backups are deleted automatically.";
		/// <summary>
		/// Holds the enum's default value until MediaIconEnum is first set, while the picture box
		/// still shows the designer's hard-disk image.
		/// </summary>
		MediaImagesType mediaIconEnum;
		#endregion // declarations
		#region constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public HardDriveLegend ()
			{
			InitializeComponent ();
			Globalization.LocalizedSettings.LocalizeControl (this, typeof (HardDriveLegend));
			}

		#endregion// constructors
		#region properties

		/// <summary>
		/// Sets the image
		/// </summary>
		public MediaImagesType MediaIconEnum
			{
			get { return mediaIconEnum; }
			set
				{
				mediaIconEnum = value;
				// The picture only changes through this setter, so the stored enum and the shown
				// image stay in step.
				pictureBox1.Image = MediaImages.GetImage (value, 32);
				}
			}

		#endregion // properties
		#region control methods
		private void lblDescription_Resize (object sender, EventArgs e)
			{
			}

		private void lblDescription_Click (object sender, EventArgs e)
			{
			}
		#endregion // control methods
		}
	#endregion // user control
	}
