/*
 * Lets the user choose the restore type for the server picked in the previous step, using a
 * ServerSelectionContainer shared with the other wizard steps. Each time the step gains focus, the
 * Server setter asks the container's SqlDb whether the server is running and whether it is local,
 * then enables or checks the two boxes to match. Every change to either box runs SetRestoreType,
 * which writes RestoreType and PointInTimeAlsoSelected back to the container and asks for a label
 * refresh. QueryMoveNext lets the wizard advance only when at least one box is checked.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Wizard;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Popups;
using SQLRestore.Images;
using WelmeVio.DB.MSSql;
using WelmeVio.BA.Help;
using WelmeVio.Help;

namespace SQLRestore
{
    /// <summary>
    /// Wizard step where the user picks master database recovery, point-in-time restore of selected
    /// databases, or both. Which options are enabled depends on the server chosen in the previous
    /// step.
    /// </summary>
    public class SQLStep2SelectBackupType : WizardStep
    {
        /// <summary>
        /// The attribute arguments name the control and property, or the step property, that each
        /// string targets when the constructor calls LocalizeControl. The default text matches what
        /// InitializeComponent sets.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "masterRestoreDescriptionLabel", "Text" })]
        protected static string lsMasterRestoreDescriptionLabelText = "Restore you master database.  This is required if the databases have been deleted or added, or if the master database file is missing or corrupt.";
        [TargetedLocalizedSetting(new string[] { "pointInTimeDescriptionLabel", "Text" })]
        protected static string lsPointInTimeDescriptionLabelText = "This allows you to restore the databases within an SQL Server to any point in time for which you have backups.";
        [TargetedLocalizedSetting(new string[] { "pointInTimeCheckBox", "Text" })]
        protected static string lsPointInTimeCheckBoxText = "Selected databases:";
        [TargetedLocalizedSetting(new string[] { "masterRestoreCheckBox", "Text" })]
        protected static string lsMasterRestoreCheckBoxText = "Master database recovery";
        [TargetedLocalizedSetting(new string[] { "Description" })]
        protected static string lsDescription = "Choose whether you want to restore your master database, other databases or both.";
        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeading = "Select restore type";
        [TargetedLocalizedSetting(new string[] { "StepName" })]
        protected static string lsStepName = "Select Type";
        [TargetedLocalizedSetting(new string[] { "label3", "Text" })]
        protected static string lsLabel3Text = "Select restore type:";
        /// <summary>
        /// Settings without a target are read directly by the code; these two are the popup title
        /// and message used in QueryMoveNext.
        /// </summary>
        [LocalizedSetting]
        private static string lsRestoreWizardTitle = "PrineRex - SQL restore";
        [LocalizedSetting]
        private static string lsValidationMessagePleaseSelectARestoreType = "Select one or both of the restore options to continue.";
        /// <summary>
        /// Marked NonSetting and computed once, when the static fields initialize, from the help
        /// dictionary; it is the link shown with the validation popup.
        /// </summary>
        [NonSetting]
        private static string lsValidationHelpPleaseSelectARestoreType = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

        /// <summary>
        /// Set only by the constructor that takes a container. Server, WizardGotFocus and
        /// SetRestoreType all dereference it, so the step needs a container before it gets focus or
        /// a box changes.
        /// </summary>
        private ServerSelectionContainer serverSelectionContainer;
        private System.Windows.Forms.Label masterRestoreDescriptionLabel;
        private System.Windows.Forms.Label pointInTimeDescriptionLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox pointInTimeCheckBox;
        private System.Windows.Forms.CheckBox masterRestoreCheckBox;
        private System.ComponentModel.IContainer components;

        static SQLStep2SelectBackupType()
        {
            // The static constructor runs before any instance is built, so the settings for this
            // type are loaded before the instance constructor's LocalizeControl call.
            StaticSettings.Load(typeof(SQLStep2SelectBackupType));
        }

        /// <summary>
        /// The getter reads the container. The setter never stores its value; it only enables,
        /// disables or checks the boxes for the server it is given.
        /// </summary>
        string Server
        {
            get { return serverSelectionContainer.ServerToRestore; }
            set {

                // Reachability is checked each time this is set, with the SQL timeout. A server
                // that is not running disables both options, so QueryMoveNext cannot pass.
                if (!serverSelectionContainer.SqlDb.IsServerRunning(value, MSSqlServer.SQLTimeoutInSeconds))
                {
                    pointInTimeCheckBox.Enabled = false;
                    masterRestoreCheckBox.Enabled = false;
                }
                else
                {
                    // Master recovery is offered only for a local server. A remote server gets
                    // point-in-time restore alone.
                    if (serverSelectionContainer.SqlDb.IsLocalServer(value))
                    {
                        // everything can be done!
                        pointInTimeCheckBox.Enabled = true;
                        // For a local server neither box is checked or cleared here, so choices
                        // made on an earlier visit are kept.
                        masterRestoreCheckBox.Enabled = true;
                    }
                    else
                    {
                        // only point in time restore can be done..
                        pointInTimeCheckBox.Enabled = true;
                        masterRestoreCheckBox.Enabled = false;
                        // Master is cleared before point-in-time is set, and each change raises
                        // CheckedChanged. Example: both boxes were checked for a local server,
                        // then the user goes back and picks a remote one. Unchecking master runs
                        // SetRestoreType, which gives PointInTimeRestore. Point-in-time is already
                        // checked, so setting it raises no second event.
                        masterRestoreCheckBox.Checked = false;
                        // Setting Checked raises CheckedChanged, so SetRestoreType runs and the
                        // container records PointInTimeRestore without any user click.
                        pointInTimeCheckBox.Checked = true;
                    }
                }
            }
        }

        public SQLStep2SelectBackupType()
        {
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(SQLStep2SelectBackupType));
            this.HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);

        }
        /// <summary>
        /// The container is shared with the other steps. This step reads ServerToRestore and SqlDb
        /// from it and writes RestoreType and PointInTimeAlsoSelected to it.
        /// </summary>
        public SQLStep2SelectBackupType(ServerSelectionContainer serverSelectionContainer)
            : this()
        {
            // InitializeComponent runs first through this(), before this assignment. It builds
            // controls without setting Checked, so no handler reaches the container before it is
            // stored.
            this.serverSelectionContainer = serverSelectionContainer;
        }

        public override void WizardInitialize()
        {
            base.WizardInitialize();
        }


        public override void WizardGotFocus(WizardAction action)
        {
            // The server is re-read on every focus because the user may have gone back and picked
            // another one. This re-runs the running and local checks.
            Server = serverSelectionContainer.ServerToRestore;
            base.WizardGotFocus(action);
        }

        public override bool QueryMoveNext()
        {
            // At least one option must be checked. If both are unchecked, the step blocks and
            // shows the help link.
            if (!this.masterRestoreCheckBox.Checked && !this.pointInTimeCheckBox.Checked)
            {
                ErrorPopup.Show(lsRestoreWizardTitle, lsValidationMessagePleaseSelectARestoreType, lsValidationHelpPleaseSelectARestoreType);
                return false;
            }
            // Once a box is checked, the base class makes the final decision.
            return base.QueryMoveNext();
        }

        /// <summary>
        /// Master recovery takes precedence in RestoreType when both boxes are checked.
        /// PointInTimeAlsoSelected carries the second choice, so both boxes checked gives
        /// MasterDatabaseRecovery plus true.
        /// </summary>
        private void SetRestoreType()
        {
            // Only master checked gives MasterDatabaseRecovery and false. Only point-in-time
            // checked gives PointInTimeRestore and true. Neither checked gives None and false, a
            // state that QueryMoveNext blocks.
            if (this.masterRestoreCheckBox.Checked)
			{
				this.serverSelectionContainer.RestoreType = RestoreType.MasterDatabaseRecovery;
            }
            else if (this.pointInTimeCheckBox.Checked)
            {
                this.serverSelectionContainer.RestoreType = RestoreType.PointInTimeRestore;
            }
            else
            {
                this.serverSelectionContainer.RestoreType = RestoreType.None;
            }

            // This is written on every call, whichever branch set RestoreType, so it always
            // mirrors the point-in-time box.
            this.serverSelectionContainer.PointInTimeAlsoSelected = this.pointInTimeCheckBox.Checked;
			// Asks the wizard to refresh its labels now that the chosen restore type may have
			// changed.
			OnRequestLabelRefresh();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose; the base class is
            // disposed in both cases.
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
            this.masterRestoreDescriptionLabel = new System.Windows.Forms.Label();
            this.pointInTimeDescriptionLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pointInTimeCheckBox = new System.Windows.Forms.CheckBox();
            this.masterRestoreCheckBox = new System.Windows.Forms.CheckBox();
            this.pnlStepTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // masterRestoreDescriptionLabel
            // 
            this.masterRestoreDescriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.masterRestoreDescriptionLabel.Location = new System.Drawing.Point(20, 55);
            this.masterRestoreDescriptionLabel.Name = "masterRestoreDescriptionLabel";
            this.masterRestoreDescriptionLabel.Size = new System.Drawing.Size(520, 50);
            this.masterRestoreDescriptionLabel.TabIndex = 24;
            this.masterRestoreDescriptionLabel.Text = "Restore you master database.  This is required if the databases have been deleted" +
    " or added, or if the master database file is missing or corrupt.";
            // 
            // pointInTimeDescriptionLabel
            // 
            this.pointInTimeDescriptionLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.pointInTimeDescriptionLabel.Location = new System.Drawing.Point(20, 140);
            this.pointInTimeDescriptionLabel.Name = "pointInTimeDescriptionLabel";
            this.pointInTimeDescriptionLabel.Size = new System.Drawing.Size(520, 45);
            this.pointInTimeDescriptionLabel.TabIndex = 24;
            this.pointInTimeDescriptionLabel.Text = "This allows you to restore the databases within an SQL Server to any point in tim" +
    "e for which you have backups.";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.DarkBlue;
            this.label3.Location = new System.Drawing.Point(15, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 21;
            this.label3.Text = "Select restore type:";

            // 
            // pointInTimeCheckBox
            // 
            this.pointInTimeCheckBox.AutoSize = true;
            this.pointInTimeCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pointInTimeCheckBox.Location = new System.Drawing.Point(20, 120);
            this.pointInTimeCheckBox.Name = "pointInTimeCheckBox";
            this.pointInTimeCheckBox.Size = new System.Drawing.Size(123, 17);
            this.pointInTimeCheckBox.TabIndex = 23;
            this.pointInTimeCheckBox.Text = "Selected databases:";
            this.pointInTimeCheckBox.UseVisualStyleBackColor = true;
            this.pointInTimeCheckBox.CheckedChanged += new System.EventHandler(this.pointInTimeCheckBox_CheckedChanged);
            // 
            // masterRestoreCheckBox
            // 
            this.masterRestoreCheckBox.AutoSize = true;
            this.masterRestoreCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.masterRestoreCheckBox.Location = new System.Drawing.Point(20, 35);
            this.masterRestoreCheckBox.Name = "masterRestoreCheckBox";
            this.masterRestoreCheckBox.Size = new System.Drawing.Size(149, 17);
            this.masterRestoreCheckBox.TabIndex = 22;
            this.masterRestoreCheckBox.Text = "Master database recovery";
            this.masterRestoreCheckBox.UseVisualStyleBackColor = true;
            this.masterRestoreCheckBox.CheckedChanged += new System.EventHandler(this.masterRestoreCheckBox_CheckedChanged);
            // 
            // SQLStep2SelectBackupType
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pointInTimeDescriptionLabel);
            this.Controls.Add(this.masterRestoreDescriptionLabel);
            this.Controls.Add(this.masterRestoreCheckBox);
            this.Controls.Add(this.pointInTimeCheckBox);
            this.Controls.Add(this.label3);
            this.Description = "Choose whether you want to restore your master database, other databases or both.";
            this.Heading = "Select restore type";
            this.Name = "SQLStep2SelectBackupType";
            this.StepName = "Select Type";
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.pointInTimeCheckBox, 0);
            this.Controls.SetChildIndex(this.masterRestoreCheckBox, 0);
            this.Controls.SetChildIndex(this.masterRestoreDescriptionLabel, 0);
            this.Controls.SetChildIndex(this.pointInTimeDescriptionLabel, 0);
            this.Controls.SetChildIndex(this.pnlStepTitle, 0);
            this.pnlStepTitle.ResumeLayout(false);
            this.pnlStepTitle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Both handlers recompute from the state of both boxes. The result therefore does not
        /// depend on which box changed or in what order, and it also covers changes made by the
        /// Server setter.
        /// </summary>
        private void masterRestoreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.SetRestoreType();
        }

        private void pointInTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.SetRestoreType();
        }
    }
}
