/*
 * Shows, in a modal banner dialog, each file a Hyper-V component needs and whether the current
 * volume selection covers it. The constructor builds the list once from the file descriptors and
 * the selection. ShowDialog wraps the control in a BannerForm and blocks until the user closes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Traverser;

namespace WelmeVio.BA.IO.VolumePicker
{
    /// <summary>
    /// Represents a control which displays the list of HyperV details in a selectable form.
    /// </summary>
    public partial class HyperVItemDetailsControl : UserControl
    {
        #region Attributes
        /// <summary>
        /// The targeted attributes name a designer control and one of its properties, pairing each
        /// string with that control's text; the plain LocalizedSetting strings are used directly in
        /// code.
        /// </summary>
        [TargetedLocalizedSetting("FileNameColumnHeader", "Text")]
        protected static string lsFileNameColumnHeaderText = "File path";
        [TargetedLocalizedSetting("VolumeIncludedColumnHeader", "Text")]
        protected static string lsVolumeIncludedColumnHeaderText = "Volume included";
        [TargetedLocalizedSetting("descriptionLabel", "Text")]
        protected static string lsDescriptionLabelText = "The files that must be backed up before this Hyper V server can be restored successfully are listed below.  If files are listed in red, please select the appropriate volume in the volume selector.";
        [LocalizedSetting]
        private static string lsIsIncludedString = "Yes";
        [LocalizedSetting]
        private static string lsIsNotIncludedString = "No";
        [LocalizedSetting]
        private static string lsTitle = "PrineRex - Hyper-V backup";
        [LocalizedSetting]
        private static string lsSubTitle = "Hyper-V file details";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsDescription = "Files that will be backed up as part of the Hyper-V server {0}.";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="T:HyperVItemDetailsControl"/> class.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="selectedVolumes">The selected volumes.</param>
        /// <param name="HyperVName">The Hyper-V name.</param>
        public HyperVItemDetailsControl(IEnumerable<WelmeVio.VSSInterop.WriterMetadata.FileDesc> files, WelmeVio.Traverser.BackupSelections.IPathContainer selectedVolumes, string HyperVName)
        {
            InitializeComponent();
            // Must come after InitializeComponent, since the controls being localized are only
            // created there.
            LocalizedSettings.LocalizeControl(this, typeof(HyperVItemDetailsControl));

            ArrayList lviStore = new ArrayList();

            foreach (WelmeVio.VSSInterop.WriterMetadata.FileDesc fileDesc in files)
            {
                // A file counts as covered when the selection includes its path. Covered rows show
                // Yes with a green path, and the others show No with a brown path.
                bool isIncluded = selectedVolumes.Includes(Path.FromString(fileDesc.Path));
                ListViewItem lvi = new ListViewItem(new string[] { fileDesc.Path, 
                                                                   (isIncluded)? lsIsIncludedString : lsIsNotIncludedString});
                lvi.SubItems[0].ForeColor = (isIncluded)? System.Drawing.Color.ForestGreen : System.Drawing.Color.Brown;
                lviStore.Add(lvi);
            }

            // Items are gathered first and added to the list in a single AddRange call.
            this.listView1.Items.AddRange((ListViewItem[])lviStore.ToArray(typeof(ListViewItem)));
        }

        public DialogResult ShowDialog()
        {
            // The using block disposes the banner form once the modal dialog returns; its
            // DialogResult is passed back to the caller.
            using (WelmeVio.Windows.Forms.Components.BannerForm.BannerForm _bannerForm = new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm(this, WelmeVio.Windows.Forms.Components.BannerFormType.Ok, lsSubTitle, string.Format(lsDescription, string.Empty)))
            {
                _bannerForm.Text = lsTitle;
                return _bannerForm.ShowDialog();
            }
        }
    }
}
