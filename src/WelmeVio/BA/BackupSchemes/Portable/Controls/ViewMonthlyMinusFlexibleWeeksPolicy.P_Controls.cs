using WelmeVio.BA.Images;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    /// <summary>
    /// Displays the 'N' weekly full plus incrementals portable destination scheme.
    /// </summary>
    [SettingContext("Portable destination scheme: 'N' weekly, used in the wizard and when editing a job", "JS_schd_select_portable_fullandinc.jpg")]
    public partial class ViewPortableFullPlusIncrementals : BackupSchemes.Controls.ViewGenericBackupScheme2
	{
		/// <summary>
		/// Constructor with icon.
		/// </summary>
        public ViewPortableFullPlusIncrementals() : this(MediaImagesType.tape){}
		/// <summary>
		/// Constructor with icon in subgroup view mode
		/// </summary>
        public ViewPortableFullPlusIncrementals(MediaImagesType icon)
		{
			// Must run before localization, because the settings target pools by the names
			// "poolControl1" to "poolControl3", which exist only after this call.
			InitializeComponent();

            Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewPortableFullPlusIncrementals));

            // Redraw after localizing so the pools show the translated headings and items, not the
            // designer text.
            poolControl1.RedrawMe();
            poolControl2.RedrawMe();
            poolControl3.RedrawMe();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
	}
}
