using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SettingsMigrator;
using Activities = WelmeVio.Activities;

namespace SettingsImporter
{
    /// <summary>
    /// The importer's window: the settings file to import (chosen at start or browsed for), the
    /// import's steps with their outcome, and what the import asks the user on the way.
    /// </summary>
    class SettingsMigratorForm : Form
    {
        private TextBox txtFile;
        private Button btnBrowse;
        private Button btnImport;
        private Button btnClose;
        private ListView lvActivities;
        private BackgroundWorker worker;
        private SettingsMigratorController controller;
        private Activities.ActivityCollection root;

        public SettingsMigratorForm(string fileToImport)
        {
            InitializeComponent();
            txtFile.Text = fileToImport ?? String.Empty;
            btnImport.Enabled = File.Exists(txtFile.Text);
        }

        public string FileToImport
        {
            get { return txtFile.Text; }
        }

        private void InitializeComponent()
        {
            Label lblFile = new Label();
            txtFile = new TextBox();
            btnBrowse = new Button();
            btnImport = new Button();
            btnClose = new Button();
            lvActivities = new ListView();
            worker = new BackgroundWorker();

            lblFile.Text = "Settings file:";
            lblFile.SetBounds(12, 15, 80, 20);
            txtFile.SetBounds(95, 12, 300, 20);
            txtFile.TextChanged += delegate { btnImport.Enabled = File.Exists(txtFile.Text) && !worker.IsBusy; };
            btnBrowse.Text = "Browse...";
            btnBrowse.SetBounds(400, 10, 75, 23);
            btnBrowse.Click += btnBrowse_Click;
            lvActivities.View = View.Details;
            lvActivities.Columns.Add("Step", 300);
            lvActivities.Columns.Add("Status", 150);
            lvActivities.SetBounds(12, 45, 463, 220);
            btnImport.Text = "Import";
            btnImport.SetBounds(319, 275, 75, 23);
            btnImport.Click += btnImport_Click;
            btnClose.Text = "Close";
            btnClose.SetBounds(400, 275, 75, 23);
            btnClose.Click += delegate { Close(); };
            worker.DoWork += delegate { controller.DoActivities(); };
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            Text = "Import PrineRex settings";
            ClientSize = new System.Drawing.Size(487, 310);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Controls.AddRange(new Control[] { lblFile, txtFile, btnBrowse, lvActivities, btnImport, btnClose });
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Settings files (*.zip)|*.zip|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    txtFile.Text = dialog.FileName;
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            controller = new SettingsMigratorController();
            controller.SettingsFilePath = txtFile.Text;
            controller.IncorrectSettingVersion += controller_IncorrectSettingVersion;
            controller.SetupEmailServer += controller_SetupEmailServer;
            controller.SetupBUI += controller_SetupBUI;
            root = controller.MakeActivities();
            ShowActivities();

            btnImport.Enabled = false;
            btnBrowse.Enabled = false;
            btnClose.Enabled = false;
            worker.RunWorkerAsync();
        }

        private void ShowActivities()
        {
            lvActivities.Items.Clear();
            foreach (Activities.Activity activity in root)
                lvActivities.Items.Add(new ListViewItem(new string[] { activity.Description, activity.Status.ToString() }));
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowActivities();
            btnClose.Enabled = true;
            btnBrowse.Enabled = true;

            if (e.Error != null)
                throw e.Error;

            // Settings of a newer version are refused: the steps are skipped, none of them failed.
            bool imported = controller.MigrationSuccess && !controller.ActivitiesSkipped;
            string message = imported ? "The settings were imported." : "The settings import did not complete.";
            if (controller.JobNamesWithEmptyPassword.Count > 0)
                message += Environment.NewLine + "These jobs need their encryption password entered again: " + String.Join(", ", controller.JobNamesWithEmptyPassword);
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, imported ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        private void controller_IncorrectSettingVersion(Version version)
        {
            Ask(String.Format("The settings file comes from a newer version ({0}) and cannot be imported.", controller.SettingsVersionForDiaplay ?? version), MessageBoxButtons.OK);
        }

        private void controller_SetupEmailServer(object sender, ValidationEventArgs e)
        {
            e.Cancel = Ask("The imported mail server settings are not valid; set them up in the PrineRex console afterwards. Continue the import?", MessageBoxButtons.YesNo) == DialogResult.No;
        }

        private void controller_SetupBUI(object sender, ValidationEventArgs e)
        {
            DialogResult answer = Ask("The imported backup user identity could not be used. Accept it anyway?", MessageBoxButtons.YesNoCancel);
            e.Cancel = answer == DialogResult.Cancel;
            e.PassValidation = answer == DialogResult.Yes;
        }

        /// <summary>
        /// The import runs on a worker thread; its questions are put on the form's thread.
        /// </summary>
        private DialogResult Ask(string text, MessageBoxButtons buttons)
        {
            return (DialogResult)Invoke(new Func<DialogResult>(delegate { return MessageBox.Show(this, text, Text, buttons); }));
        }
    }
}
