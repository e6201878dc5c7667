/*
 * Lets the user choose either a local or a remote SQL Server as the restore target, then confirms
 * authentication before the wizard moves on. Both server controls share the container's SqlDb.
 * Selecting in one control deselects the other and drops the stored Auth if the server no longer
 * matches ServerToRestore. QueryMoveNext rejects an empty choice, writes the chosen name into the
 * shared container and authenticates only when no Auth is held. The chosen name is cached when the
 * step loses focus and cleared when it regains focus.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

using WelmeVio.Settings;
using WelmeVio.DB.MSSql;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Windows.Forms.Wizard;
using WelmeVio.Globalization;

using SQLRestore.Images;
using WelmeVio.Help;
using WelmeVio.BA.Help;

namespace SQLRestore
{
    public class SQLStep1SelectServer : WizardStep
    {
        [TargetedLocalizedSetting(new string[] { "titleLabel", "Text" })]
        protected static string lsTitleLabelText = "SQL Server restore";
        [TargetedLocalizedSetting(new string[] { "descriptionLabel", "Text" })]
        protected static string lsDescriptionLabelText = "This process will allow you to restore your SQL Server.  SQL Servers that are on this machine can have their master databases restored and/or any other databases restored.  Remote machines can have any databases restored except for the master database.";

        [TargetedLocalizedSetting(new string[] { "Description" })]
        protected static string lsDescription = "Select a local or remote server to restore";
        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeading = "SQL Server Restore";
        [TargetedLocalizedSetting(new string[] { "StepName" })]
        protected static string lsStepName = "Select Server";
        [LocalizedSetting]
        private static string lsWizardTitle = "PrineRex - SQL restore";
        /// <summary>
        /// Resolved once, during static initialization, to the same help entry used for this step's
        /// HelpLink; the attribute excludes it from localization.
        /// </summary>
        [IgnoreLocalizedSetting]
        private static string lsRequireRunningServerHelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

        [LocalizedSetting]
        private static string lsValidationMessageRequireRunningServer = "PrineRex requires a running server to be selected before data can be restored";

        private ServerSelectionContainer serverSelectionContainer;
        private LocalServersControl localServersControl;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label descriptionLabel;
        private RemoteServersControl remoteServersControl;
        /// <summary>
        /// Snapshot taken in WizardLostFocus; it is null while the step has focus, so
        /// SelectedServer then reads the live controls.
        /// </summary>
        private string selectedServer;
        private System.ComponentModel.IContainer components;

        public SQLStep1SelectServer(ServerSelectionContainer serverSelectionContainer)
        {
            this.serverSelectionContainer = serverSelectionContainer;
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(SQLStep1SelectServer));
            this.HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

            // Both controls get the shared SqlDb here because InitializeComponent sets each of
            // them to null.
            this.localServersControl.SqlDb = this.serverSelectionContainer.SqlDb;
            this.remoteServersControl.SqlDb = this.serverSelectionContainer.SqlDb;
        }

        /// <summary>
        /// Runs once, before the type is first used and after the static field initializers have
        /// set their default strings.
        /// </summary>
        static SQLStep1SelectServer()
        {
            StaticSettings.Load(typeof(SQLStep1SelectServer));
        }

        /// <summary>
        /// The comparison ignores case, so "srv1" against "SRV1" keeps Auth, while a change to
        /// another name or to "" clears it. When ServerToRestore is still null, Auth is left as it
        /// is.
        /// </summary>
        private void CheckAuthRelevance()
        {
            // if the server selection has changed then the auth is no longer relevant...
            if (serverSelectionContainer.ServerToRestore != null && serverSelectionContainer.ServerToRestore.ToUpper() != SelectedServer.ToUpper())
            {
                serverSelectionContainer.Auth = null;
            }
        }

        /// <summary>
        /// Order of precedence: the cached snapshot, then the remote control, then the local
        /// control, and otherwise "". If both controls report a selection, the remote one wins.
        /// </summary>
        private string SelectedServer
        {
            get
            {
                if (selectedServer != null)
                {
                    return selectedServer;
                }
                if (remoteServersControl.IsSelected)
                {
                    return remoteServersControl.SelectedServer;
                }
                if (localServersControl.IsSelected)
                {
                    return localServersControl.SelectedServer;
                }
                return "";
            }
        }

        /// <summary>
        /// On an empty selection, this shows the error with its help link and stays on the step. A
        /// server changed since the last pass had its Auth cleared by CheckAuthRelevance, so
        /// Authenticate runs again for it.
        /// </summary>
        public override bool QueryMoveNext()
        {
            if (string.IsNullOrEmpty(this.SelectedServer))
            {
                ErrorPopup.Show(lsWizardTitle, lsValidationMessageRequireRunningServer, lsRequireRunningServerHelpLink);
                return false;
            }

            serverSelectionContainer.ServerToRestore = this.SelectedServer;

            // The || short-circuits, so Authenticate is called only when Auth is null. Moving on
            // depends on its result.
            return serverSelectionContainer.Auth != null || serverSelectionContainer.Authenticate();
            
        }

        /// <summary>
        /// Clearing the snapshot on return makes SelectedServer follow the controls again while the
        /// user edits the choice.
        /// </summary>
        public override void WizardGotFocus(WizardAction action)
        {
            this.selectedServer = null;
            base.WizardGotFocus(action);
        }

        /// <summary>
        /// Freezes the current choice while other steps are shown.
        /// </summary>
        public override void WizardLostFocus(WizardAction action)
        {
            this.selectedServer = this.SelectedServer;
            base.WizardLostFocus(action);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLStep1SelectServer));
            this.titleLabel = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.remoteServersControl = new SQLRestore.RemoteServersControl();
            this.localServersControl = new SQLRestore.LocalServersControl();
            this.pnlStepTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(20, 15);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(133, 16);
            this.titleLabel.TabIndex = 2;
            this.titleLabel.Text = "SQL Server restore";
            this.titleLabel.Visible = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.descriptionLabel.Location = new System.Drawing.Point(20, 15);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(525, 55);
            this.descriptionLabel.TabIndex = 3;
            this.descriptionLabel.Text = resources.GetString("descriptionLabel.Text");
            // 
            // remoteServersControl
            // 
            this.remoteServersControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.remoteServersControl.IsSelected = false;
            this.remoteServersControl.Location = new System.Drawing.Point(20, 265);
            this.remoteServersControl.Name = "remoteServersControl";
            this.remoteServersControl.Size = new System.Drawing.Size(525, 109);
            this.remoteServersControl.SqlDb = null;
            this.remoteServersControl.TabIndex = 1;
            this.remoteServersControl.RemoteSelected += new System.EventHandler(this.remoteServersControl_RemoteSelected);
            // 
            // localServersControl
            // 
            this.localServersControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.localServersControl.Location = new System.Drawing.Point(20, 75);
            this.localServersControl.Name = "localServersControl";
            this.localServersControl.Size = new System.Drawing.Size(525, 185);
            this.localServersControl.SqlDb = null;
            this.localServersControl.TabIndex = 0;
            this.localServersControl.LocalSelected += new System.EventHandler(this.localServersControl_LocalSelected);
            // 
            // SQLStep1SelectServer
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.remoteServersControl);
            this.Controls.Add(this.localServersControl);
            this.Description = "Select a local or remote server to restore";
            this.Heading = "SQL Server Restore";
            this.Name = "SQLStep1SelectServer";
            this.Size = new System.Drawing.Size(560, 392);
            this.StepName = "Select Server";
            this.Controls.SetChildIndex(this.localServersControl, 0);
            this.Controls.SetChildIndex(this.remoteServersControl, 0);
            this.Controls.SetChildIndex(this.titleLabel, 0);
            this.Controls.SetChildIndex(this.descriptionLabel, 0);
            this.Controls.SetChildIndex(this.pnlStepTitle, 0);
            this.pnlStepTitle.ResumeLayout(false);
            this.pnlStepTitle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Keeps the two controls mutually exclusive, then checks whether the new choice
        /// invalidates the existing Auth.
        /// </summary>
        private void remoteServersControl_RemoteSelected(object sender, EventArgs e)
        {
            localServersControl.Deselect();
            this.CheckAuthRelevance();
        }

        /// <summary>
        /// This is the mirror of the remote handler: it deselects the remote control before
        /// re-checking Auth.
        /// </summary>
        private void localServersControl_LocalSelected(object sender, EventArgs e)
        {
            remoteServersControl.Deselect();
            this.CheckAuthRelevance();
        }

    }
}
