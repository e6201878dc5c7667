using WelmeVio.BA.Images;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable.Controls
{
    /// <summary>
    /// Displays the intermediate portable destination scheme.
    /// </summary>
    [SettingContext("Intermediate portable destination scheme, used in the wizard and when editing a job", "JS_schd_select_portable_intermediate.jpg")]
    public partial class ViewPortableIntermediate : BackupSchemes.Controls.ViewGenericBackupScheme2
    {
        /// <summary>
        /// Constructor with icon.
        /// </summary>
        public ViewPortableIntermediate() : this(MediaImagesType.tape) { }
        /// <summary>
        /// Constructor with icon in subgroup view mode
        /// </summary>
        public ViewPortableIntermediate(MediaImagesType icon)
        {
            InitializeComponent();

            // Settings address each pool by control name and MediaItems index; renaming a control
            // or reordering its items without updating the matching setting breaks its
            // translation.
            Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewPortableIntermediate));

            poolControl1.MediaIcon = icon;
            poolControl2.MediaIcon = icon;
            poolControl3.MediaIcon = icon;
            poolControl4.MediaIcon = icon;
            // Redraw only after the icon and the localized text are assigned, or the pools show
            // stale content.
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
