using System;
using System.Collections;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard;

namespace SQLRestore
{
    /// <summary>
    /// Step 8 of the PrineRex restore wizard, which allows the user to perform a last minute full backup to keep the database recoverable.
    /// </summary>
    /// <history>
    /// PrineRex 3
    /// </history>
    [SettingContext("Step 5 of the SQL restore wizard, allowing the user to make a full backup after the restore, and confirming the databases that were processed", "SQLrw_bkup.jpg")]
    public class SQLStep8FullBackup : WizardStep
    {
        #region Dynamic Settings
        [IgnoreTargetedLocalizedSetting("HelpLink")]
        protected static string lsHelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";
        [TargetedLocalizedSetting("label1", "Text")]
        protected static string lsLabel1Text = "Only select this checkbox if you are certain that you will not need to restore to any point between now and your next full backup.";
        [TargetedLocalizedSetting("checkBox1", "Text")]
        protected static string lsCheckBox1Text = "Skip full backup";
        [TargetedLocalizedSetting("startBackupButton", "Text")]
        protected static string lsStartBackupButtonText = "Start full backup";
        [TargetedLocalizedSetting("label2", "Text")]
        protected static string lsLabel2Text = "After restoring an SQL database, future transaction based backups will become unusable until the next full backup is performed.  To minimize this problem we suggest performing a full backup now.";
        [TargetedLocalizedSetting("cancelBackupButton", "Text")]
        protected static string lsCancelBackupButtonText = "Cancel";
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "To eliminate problems perform a full backup now.";
        [TargetedLocalizedSetting("Heading")]
        protected static string lsHeading = "Perform full backup";
        [TargetedLocalizedSetting("StepName")]
        protected static string lsStepName = "Perform full backup";
        #endregion

        #region Properties
        ///<summary>
        ///Gets a value which indicates this step should be skipped over, if the previous step skipped.  Default: <c>false</c>.
        ///</summary>
        public override bool SkipOver
        {
            get
            {
                return serverSelectionContainer.SkipPITRecovery;
            }
        }
		#endregion
        #region Fields
        private bool cancelled;
        private ServerSelectionContainer serverSelectionContainer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox1;
        private CortexButton startBackupButton;
        private System.Windows.Forms.Label label2;
        private FlowSettingContainer contentPanel;
        private CortexButton cancelBackupButton;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructors
        ///<summary>
        ///Initializes a new instance of the <see cref="SQLRestore.SQLStep8FullBackup" /> class.
        ///</summary>
        public SQLStep8FullBackup(ServerSelectionContainer serverSelectionContainer)
            : base()
		{
			//this should always be the first thing that we do in our constructor, to set the control properties as defined in the service
			//InitializeComponent() sets the control properties for this wizard step, as per the configurations defined in the designer
			InitializeComponent();

            
			//apply the settings for this class, after the designer has initialized itself, and before any other action
			LocalizedSettings.LocalizeControl(this, typeof(SQLStep8FullBackup));
			
			//Update the Help.  This is not done in the designer, to ensure Dynamic Settings can update it.
			HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);
            
            this.serverSelectionContainer = serverSelectionContainer;
		}
        #endregion

        #region Methods
        #region Event Handlers

        /// <summary>
        /// Called when the wizard is intialized.  Establishes handlers for each restore pair using the server selection container, which allows appropriate results to be shown for each
        /// backup, as it is performed, and as it completes.
        /// </summary>
        public override void WizardInitialize()
        {
            //Disable the finish button as we don't want them to leave the wizard while backing up (which could cause a deadlock).
            this.OnRequestButtonsDisable(WizardAction.Finish);
            
            //Create the results control for each restore pair.
            ArrayList resultsPanels = new ArrayList(serverSelectionContainer.SQLRestorePairs.Length);
            foreach (SQLRestorePair pair in serverSelectionContainer.SQLRestorePairs)
            {
                ResultControl backupResultControl = new ResultControl(pair.DatabaseName, "");
                serverSelectionContainer.ActionBegin += new ServerSelectionContainer.DatabaseActionBeginEventHandler(backupResultControl.ActionBegin);
                serverSelectionContainer.ActionComplete += new ServerSelectionContainer.DatabaseActionCompleteEventHandler(backupResultControl.ActionComplete);
                resultsPanels.Add(backupResultControl);
            }

            this.contentPanel.Add((System.Windows.Forms.Control[])resultsPanels.ToArray(typeof(System.Windows.Forms.Control)));
            
            base.WizardInitialize();
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.startBackupButton = new CortexButton();
            this.label2 = new System.Windows.Forms.Label();
            this.contentPanel = new FlowSettingContainer();
            this.cancelBackupButton = new CortexButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.label1.ForeColor = System.Drawing.Color.Brown;
            this.label1.Location = new System.Drawing.Point(20, 311);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(525, 30);
            this.label1.TabIndex = 2014;
            this.label1.Text = "Only select this checkbox if you are certain that you will not need to restore to any point between now and your next full backup.";
            // 
            // checkBox1
            // 
            this.checkBox1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(446, 345);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(99, 17);
            this.checkBox1.TabIndex = 2013;
            this.checkBox1.Text = "Skip full backup";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // startBackupButton
            // 
            this.startBackupButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.startBackupButton.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.startBackupButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.startBackupButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.startBackupButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.startBackupButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.startBackupButton.Location = new System.Drawing.Point(408, 285);
            this.startBackupButton.Name = "startBackupButton";
            this.startBackupButton.Size = new System.Drawing.Size(137, 23);
            this.startBackupButton.TabIndex = 2012;
            this.startBackupButton.Text = "Start full backup";
            this.startBackupButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.startBackupButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.startBackupButton.UseVisualStyleBackColor = true;
            this.startBackupButton.Click += new System.EventHandler(this.startBackupButton_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(17, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(535, 47);
            this.label2.TabIndex = 2014;
            this.label2.Text = "After restoring an SQL database, future transaction based backups will become unusable until the next full backup is performed.  To minimize this problem we suggest performing a full backup now.";
            // 
            // contentPanel
            // 
            this.contentPanel.AllowAutoResize = false;
            this.contentPanel.AlternateBackColor = System.Drawing.Color.Lavender;
            this.contentPanel.AlternateBackColorActive = true;
            this.contentPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.contentPanel.AutoScroll = true;
            this.contentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.contentPanel.Comparer = null;
            this.contentPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.contentPanel.Location = new System.Drawing.Point(20, 60);
            this.contentPanel.Margin = new System.Windows.Forms.Padding(0);
            this.contentPanel.MinSize = 31;
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.NormalBackColor = System.Drawing.Color.White;
            this.contentPanel.ResizeMargin = 0;
            this.contentPanel.ScrollLocked = false;
            this.contentPanel.Size = new System.Drawing.Size(525, 221);
            this.contentPanel.TabIndex = 2015;
            // 
            // cancelBackupButton
            // 
            this.cancelBackupButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelBackupButton.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.cancelBackupButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.cancelBackupButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.cancelBackupButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cancelBackupButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cancelBackupButton.Location = new System.Drawing.Point(445, 285);
            this.cancelBackupButton.Name = "cancelBackupButton";
            this.cancelBackupButton.Size = new System.Drawing.Size(100, 23);
            this.cancelBackupButton.TabIndex = 2012;
            this.cancelBackupButton.Text = "Cancel";
            this.cancelBackupButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelBackupButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cancelBackupButton.UseVisualStyleBackColor = true;
            this.cancelBackupButton.Click += new System.EventHandler(this.cancelBackupButton_Click);
            // 
            // SQLStep8FullBackup
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.startBackupButton);
            this.Controls.Add(this.cancelBackupButton);
            this.Description = "To eliminate problems perform a full backup now.";
            this.Heading = "Perform full backup";
            this.HelpLink = "/content/html/basics/restore/basics_restore_sql_1individual.html";
            this.Name = "SQLStep8FullBackup";
            this.Size = new System.Drawing.Size(560, 372);
            this.StepName = "Perform full backup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Control Event Handlers

        /// <summary>
        /// Event handler called when user checks or unchecks the 'Skip Full Backup' checkbox.
        /// Sets the enabled state of the 'Start Full Backup' and 'Finish' buttons.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Parameters</param>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBox1.Checked)
            {
                this.OnRequestButtonsEnable(WizardAction.Finish);
            }
            else
            {
                this.OnRequestButtonsDisable(WizardAction.Finish);
            }

            this.startBackupButton.Enabled = !this.checkBox1.Checked;
        }

        /// <summary>
        /// Event handler called when the user clicks the 'Start Full Backup' button.
        /// Updates the UI to indicate the backup is in progress, and performs a backup of each database selected for restore.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Parameters</param>
        private void startBackupButton_Click(object sender, EventArgs e)
        {
            this.startBackupButton.Visible = false;
            this.cancelBackupButton.Visible = true;
            this.checkBox1.Enabled = false;

            //Begin backing up each database
            foreach (SQLRestorePair pair in this.serverSelectionContainer.SQLRestorePairs)
            {
                if (cancelled)
                {
                    this.serverSelectionContainer.Cleanup();
                    this.cancelled = false;
                    this.cancelBackupButton.Visible = false;
                    this.cancelBackupButton.Enabled = true;
                    this.startBackupButton.Visible = true;
                    this.checkBox1.Enabled = true;
                    return;
                }

                this.serverSelectionContainer.BackupPair(pair);

                while (this.serverSelectionContainer.ActionInProgress)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                }
            }

            this.cancelBackupButton.Enabled = false;
            this.OnRequestButtonsEnable(WizardAction.Finish);
            return;
        }

        /// <summary>
        /// Event handler called when the user clicks the 'Cancel' button.
        /// Sets a flag to de-queue any remaining backups from executing.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Parameters</param>
        private void cancelBackupButton_Click(object sender, EventArgs e)
        {
            this.cancelled = true;
            this.cancelBackupButton.Enabled = false;
        }
        #endregion
        #endregion
    }
}
