using WelmeVio.BA.Images;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    /// <summary>
    /// Displays the grandfather/father/son portable destination scheme.
    /// </summary>
    [SettingContext("Grandfather/father/son (GFS) portable destination scheme, used in the wizard and when editing a job", "JS_schd_select_portable_gfs.jpg")]
    public partial class ViewPortableGFS : BackupSchemes.Controls.ViewGenericBackupScheme2
    {
        /// <summary>
        /// Constructor with icon.
        /// </summary>
        public ViewPortableGFS() : this(MediaImagesType.tape) { }
        /// <summary>
        /// Constructor with icon in subgroup view mode
        /// </summary>
        public ViewPortableGFS(MediaImagesType icon)
        {
            // Must precede localization, which targets the pool controls by name.
            InitializeComponent();

            // Items are matched by index, so reordering a designer array misplaces translations;
            // poolControl3's "." at index 2 has no setting and is never translated.
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewPortableGFS));

            poolControl1.MediaIcon = icon;
            poolControl2.MediaIcon = icon;
            poolControl3.MediaIcon = icon;
            poolControl4.MediaIcon = icon;
            // Redraw last, once icon and translated text are both set, so neither is drawn stale.
            poolControl1.RedrawMe();
            poolControl2.RedrawMe();
            poolControl3.RedrawMe();
            poolControl4.RedrawMe();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void poolControl2_Resize(object sender, System.EventArgs e)
        {

        }
    }
}
