/*
 * Shows a banner dialog that runs a DownloadInstaller's DownloadAndInstall on a background worker
 * and gives it a UI: an activity tree bound to the installer's activities, a EULA prompt and error
 * messages. Install shows the form, subscribes to the installer's events and starts the worker.
 * Installer callbacks arrive on the worker thread and are marshalled to the UI thread with Invoke.
 * Cancel only raises the installer's cancel flag and keeps the form open; OK stays disabled until
 * the worker completes. Closing the form removes the event subscriptions.
 */
using System;
using System.Windows.Forms;
using IDesign.Helpers;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Activities;
using IDesign.Threading;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Software;
using WelmeVio.Config;

namespace WelmeVio.BA.Windows.Forms
{
    /// <summary>
    /// This will call the inherited DownloadAndInstall() and supply a UI and License prompt to the downloader.
    /// </summary>
    public class DownloadInstallForm : BannerForm
    {
        /// <summary>
        /// Must be assigned before Install is called: Install subscribes to its events, and the
        /// worker calls its DownloadAndInstall.
        /// </summary>
        protected DownloadInstaller installer;
        /// <summary>
        /// Passed to DownloadAndInstall; when null, the installer builds its own collection.
        /// </summary>
        protected ActivityCollection root;
        /// <summary>
        /// Caption and text of the message box shown when the user declines the EULA.
        /// </summary>
        protected string eulaCaption;
        protected string eulaMessage;
        /// <summary>
        /// Passed to the EULA displayer along with the EULA text.
        /// </summary>
        protected string productName;

        /// <summary>
        /// Overwritten with DownloadAndInstall's return value by the worker, then read on
        /// completion to pick the success or failure description.
        /// </summary>
        private bool result = false;
        private BackgroundWorker bgw;
        private ActivityTreeControl activityTreeControl1;
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription1 = "Please wait...";
        [TargetedLocalizedSetting("Text")]
        protected static string lsText2 = "PrineRex - Installation";
        [TargetedLocalizedSetting("Title")]
        protected static string lsTitle1 = "Installing";
        private System.ComponentModel.IContainer components;
        [LocalizedSetting()]
        protected static string lsDescriptionCompletedSuccessfully = "Completed successfully";
        [LocalizedSetting()]
        protected static string lsDescriptionFailed = "Failed";

        public DownloadInstallForm()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(DownloadInstallForm));

            // OK is enabled only in bgw_RunWorkerCompleted, so the form cannot be dismissed
            // through OK while work is running.
            this.OKButtonEnabled = false;
            this.OnButtonClicked += new ButtonClickedEventHandler(InstallForm_OnButtonClicked);
        }

        /// <summary>
        /// True of installer was completed successfully, otherwise false.
        /// </summary>
        public bool Result
        {
            get { return result; }
        }

        /// <summary>
        /// Flag if this form is used to show RTF data for the EULA.
        /// </summary>
        protected virtual bool IsRTF
        {
            // Tells the EULA displayer how the EULA text is formatted; subclasses return true for
            // RTF content.
            get { return false; }
        }
        /// <summary>
        /// Install the product.  This will download the file, extract it, show the EULA, install the product, delete the download, delete the extraction directory.
        /// </summary>
        public void Install(IWin32Window owner)
        {
            // set up here
            if (this.Visible) this.Visible = false;

            // If showing fails, Install returns before any event is subscribed or any work starts.
            try
            {
                base.Show(owner);
            }
            catch (InvalidOperationException)
            {
                return;
            }
            // Handlers are attached before the worker starts because DownloadAndInstall raises
            // ActivityTreeReady at its very beginning.
            installer.ShowEULA += new DownloadInstaller.ShowEULAEventHandler(installer_ShowEULA);
            installer.ErrorInstalling += new DownloadInstaller.ErrorInstallingEventHandler(installer_ErrorInstalling);
            installer.ActivityTreeReady += new DownloadInstaller.ActivityTreeReadyEventHandler(installer_ActivityTreeReady);
            this.Cursor = Cursors.AppStarting;

            Description = lsDescription1;
            // DoWork runs off the UI thread, which is why every installer callback below checks
            // InvokeRequired.
            bgw = new BackgroundWorker();
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.RunWorkerAsync();

            this.result = true;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.activityTreeControl1 = new WelmeVio.BA.Activities.Controls.ActivityTreeControl();
            this.SuspendLayout();
            // 
            // activityTreeControl1
            // 
            this.activityTreeControl1.AutoScroll = true;
            this.activityTreeControl1.BackColor = System.Drawing.Color.White;
            this.activityTreeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activityTreeControl1.GroupSubActivities = true;
            this.activityTreeControl1.Location = new System.Drawing.Point(0, 62);
            this.activityTreeControl1.Name = "activityTreeControl1";
            this.activityTreeControl1.Size = new System.Drawing.Size(414, 285);
            this.activityTreeControl1.TabIndex = 0;
            // 
            // DownloadInstallForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancel;
            this.ClientSize = new System.Drawing.Size(414, 383);
            this.Controls.Add(this.activityTreeControl1);
            this.Description = "Please wait...";
            this.Name = "DownloadInstallForm";
            this.OKCancelButtonsSwitched = true;
            this.Text = "PrineRex - Installation";
            this.Title = "Installing";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InstallForm_FormClosing);
            this.Controls.SetChildIndex(this.activityTreeControl1, 0);
            this.ResumeLayout(false);

        }
        #endregion

        private void InstallForm_OnButtonClicked(Object sender, ref BannerFormEventArgs e)
        {
            // Cancel is a request only; the installer checks the flag between steps and while
            // polling the download.
            if (e.buttonClicked == BannerFormType.Cancel)
            {
                // Disabling the button keeps the user from sending more than one cancel request.
                this.CancelButtonEnabled = false;
                if (installer != null) installer.Cancel();
                // Keeps the dialog open so the remaining activities and cleanup stay visible.
                e.OkToClose = false;
            }
            else
            {
                this.Close();
            }
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion is the only place OK is enabled and the final description is chosen from
            // result.
            this.OKButtonEnabled = true;
            this.Description = result ? lsDescriptionCompletedSuccessfully : lsDescriptionFailed;
            this.Cursor = Cursors.Default;
        }

        private bool installer_ShowEULA(string eulaText)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the worker thread until the user answers, and its returned object
                // is the boolean the installer receives from ShowEULA.
                return (bool)this.Invoke(new DownloadInstaller.ShowEULAEventHandler(installer_ShowEULA), eulaText);
            }

            // no eula, OK
            if (String.IsNullOrEmpty(eulaText)) return true;

            if (MicrosoftEULADisplayer.Show(this, productName, IsRTF, eulaText) == DialogResult.OK)
            {
                return true;
            }
            else
            {
                // A declined EULA returns false, which makes the installer skip the install step.
                MessageBox.Show(this, eulaMessage, eulaCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
        }

        private void installer_ActivityTreeReady(Activity root)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DownloadInstaller.ActivityTreeReadyEventHandler(installer_ActivityTreeReady), root);
                return;
            }
            // Binding happens on the UI thread; the status handler lets the form react to the
            // download and cleanup activities ending.
            activityTreeControl1.BindToActivity(root);
            root.ActivityStatusChanged += new ActivityChangedEventHandler(OnActivityStatusChanged);
        }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the return value becomes Result.
            result = installer.DownloadAndInstall(root);
        }

        private void installer_ErrorInstalling(string message, string stacktrace)
        {
            if (this.InvokeRequired)
            {
                // drop back to GUI thread
                this.Invoke(new DownloadInstaller.ErrorInstallingEventHandler(installer_ErrorInstalling), message, stacktrace);
                return;
            }

            // The description is set to the failure text here, and bgw_RunWorkerCompleted sets it
            // again from result.
            MessageBox.Show(this, message);
            this.Description = lsDescriptionFailed;
        }

        private void InstallForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // clean up event handles.
            installer.ShowEULA -= new DownloadInstaller.ShowEULAEventHandler(installer_ShowEULA);
            // New delegate instances remove the earlier subscriptions because delegates compare
            // equal by target and method.
            installer.ErrorInstalling -= new DownloadInstaller.ErrorInstallingEventHandler(installer_ErrorInstalling);
            installer.ActivityTreeReady -= new DownloadInstaller.ActivityTreeReadyEventHandler(installer_ActivityTreeReady);
            bgw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            e.Cancel = false;
        }

        private void OnActivityStatusChanged(object sender, ActivityEventArgs args)
        {
            // Cancel button is disabled once a cancel has been asked for.
            // once the download has ended turn it off.  
            if (args.SafeActivity.HasEnded && args.SafeActivity.Key == installer.DownloadActivityKey)
            {
                // The keys are the installer's string keys, so this matches only while the tree is
                // built with those same keys.
                this.CancelButtonEnabled = false;
            }

            // cleanup is called in finally.
            if (args.SafeActivity.HasEnded && args.SafeActivity.Key == installer.CleanupActivityKey)
            {
                // Cleanup runs in the installer's finally block, so it ends on success, failure or
                // cancel; the cursor is reset there in every case.
                this.Cursor = Cursors.Default;
            }
        }
    }
}
