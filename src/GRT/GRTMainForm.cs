using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.Globalization;
using WelmeVio.Restore;
using Path = WelmeVio.Traverser.Path;

namespace GRT
{
    /// <summary>
    /// The granular restore's window: the backup of the catalogue given on the command line in a
    /// directory picker, where the files to restore are ticked, restored to their place or to a
    /// folder by the restore's progress controller.
    /// </summary>
    public class GRTMainForm : Form
    {
        private readonly GRTMainFormController controller;
        private readonly DirectoryPicker directoryPicker = new DirectoryPicker();
        private readonly RadioButton originalRadioButton = new RadioButton();
        private readonly RadioButton folderRadioButton = new RadioButton();
        private readonly TextBox folderTextBox = new TextBox();
        private readonly Button restoreButton = new Button();

        [LocalizedSetting]
        static string lsOriginal = "Restore to the original location";
        [LocalizedSetting]
        static string lsFolder = "Restore to this folder:";
        [LocalizedSetting]
        static string lsRestore = "&Restore";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsDone = "The restore has finished with {0} errors and {1} warnings.";

        public GRTMainForm(string[] args)
        {
            controller = new GRTMainFormController(this, args);
            Text = controller.ProductName;
            ClientSize = new Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 70 };
            originalRadioButton.Text = lsOriginal;
            originalRadioButton.AutoSize = true;
            originalRadioButton.Location = new Point(10, 8);
            originalRadioButton.Checked = true;
            folderRadioButton.Text = lsFolder;
            folderRadioButton.AutoSize = true;
            folderRadioButton.Location = new Point(10, 36);
            folderTextBox.Location = new Point(200, 34);
            folderTextBox.Width = 400;
            restoreButton.Text = lsRestore;
            restoreButton.Location = new Point(680, 20);
            restoreButton.Click += restoreButton_Click;
            bottom.Controls.AddRange(new Control[] { originalRadioButton, folderRadioButton, folderTextBox, restoreButton });
            directoryPicker.Dock = DockStyle.Fill;
            Controls.Add(directoryPicker);
            Controls.Add(bottom);
            FormClosed += (sender, e) => controller.CleanUp();
        }

        /// <summary>
        /// "-?" shows the switches and ends; a catalogue that isn't there is said and ends.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (controller.showHelpAndExit)
            {
                controller.ShowUsage();
                Close();
                return;
            }
            if (!controller.ValidateCommandLineArguments(true))
            {
                Close();
                return;
            }
            controller.Initialize();
            directoryPicker.Controller = controller.DirectoryPickerController;
            directoryPicker.Populate(controller.DirectoryPickerDisplayProperties);
            Text = controller.ProductName + " - " + controller.CatalogueFullPath;
        }

        private void restoreButton_Click(object sender, EventArgs e)
        {
            var options = new RestoreOptions
            {
                RestoreToOriginalLocation = originalRadioButton.Checked,
                SpecificRestoreDestinationPath = originalRadioButton.Checked ? Path.Empty : Path.FromString(folderTextBox.Text),
                EnableVSS = controller.EnableVSS,
                WarnAboutSkippingReparsePoints = controller.WarnAboutSkippingReparsePoints,
            };
            var progress = new RestoreProgressController();
            progress.ProgressForm = this;
            controller.SetupProgressController(progress, options);
            progress.DoActivities(true);
            progress.Unmount();
            MessageBox.Show(this, string.Format(lsDone, progress.ErrorCount, progress.WarningCount), controller.ProductName);
        }
    }
}
