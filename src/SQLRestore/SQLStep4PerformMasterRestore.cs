using System;
using System.Threading;
using System.Windows.Forms;

using WelmeVio.Activities;
using WelmeVio.BA.Activities.Controls;
using WelmeVio.DB;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Wizard;

namespace SQLRestore
{
    /// <summary>
    /// Step 4 of the SQL restore wizard: restores the master database from the backup picked in
    /// step 3 (a disaster recovery of the server), showing its progress in an activity monitor.
    /// Next is allowed once the restore has run.
    /// </summary>
    [SettingContext("Step 4 of the SQL restore wizard, which restores the master database from the selected backup", "SQLrw_rest.jpg")]
    public class SQLStep4PerformMasterRestore : WizardStep
    {
        [TargetedLocalizedSetting("startRestoreButton", "Text")]
        protected static string lsStartRestoreButtonText = "&Start restore";
        [TargetedLocalizedSetting("Description")]
        protected static string lsDescription = "Click Start restore to restore your master database";
        [TargetedLocalizedSetting("Heading")]
        protected static string lsHeading = "Restore the master database";
        [TargetedLocalizedSetting("StepName")]
        protected static string lsStepName = "Perform master restore";
        [LocalizedSetting]
        private static string lsMasterRestoreActivity = "Master database recovery of {0}";

        private ServerSelectionContainer serverSelectionContainer;
        private CortexButton startRestoreButton;
        private ActivityMonitor activityMonitor;
        private bool restored;

        public SQLStep4PerformMasterRestore(ServerSelectionContainer serverSelectionContainer)
        {
            this.serverSelectionContainer = serverSelectionContainer;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(SQLStep4PerformMasterRestore));
            HelpLink = HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Restore.Main.sqlPointInTime);
        }

        public override bool SkipOver
        {
            get { return serverSelectionContainer.SkipMasterRecovery; }
            set { base.SkipOver = value; }
        }

        public override void WizardGotFocus(WizardAction action)
        {
            base.WizardGotFocus(action);
            if (restored)
            {
                OnRequestButtonsDisable(WizardAction.Back);
                OnRequestButtonsEnable(WizardAction.Next);
            }
            else
            {
                OnRequestButtonsDisable(WizardAction.Next);
            }
        }

        public override void WizardLostFocus(WizardAction action)
        {
            if (action == WizardAction.Back)
            {
                OnRequestButtonsEnable(WizardAction.Next);
            }
            base.WizardLostFocus(action);
        }

        public override bool QueryMoveNext()
        {
            return restored && base.QueryMoveNext();
        }

        private void InitializeComponent()
        {
            this.startRestoreButton = new CortexButton();
            this.activityMonitor = new ActivityMonitor();
            this.SuspendLayout();
            this.activityMonitor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.activityMonitor.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.activityMonitor.GroupSubActivities = true;
            this.activityMonitor.Location = new System.Drawing.Point(0, 60);
            this.activityMonitor.Name = "activityMonitor";
            this.activityMonitor.Size = new System.Drawing.Size(560, 300);
            this.startRestoreButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.startRestoreButton.Location = new System.Drawing.Point(440, 370);
            this.startRestoreButton.Name = "startRestoreButton";
            this.startRestoreButton.Size = new System.Drawing.Size(110, 23);
            this.startRestoreButton.Text = lsStartRestoreButtonText;
            this.startRestoreButton.Click += new EventHandler(this.startRestoreButton_Click);
            this.Controls.Add(this.activityMonitor);
            this.Controls.Add(this.startRestoreButton);
            this.Description = lsDescription;
            this.Heading = lsHeading;
            this.Name = "SQLStep4PerformMasterRestore";
            this.Size = new System.Drawing.Size(560, 403);
            this.StepName = lsStepName;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs the recovery on a worker thread and keeps the screen live until it ends; a failure
        /// shows in the activities, and the step still lets the wizard go on.
        /// </summary>
        private void startRestoreButton_Click(object sender, EventArgs e)
        {
            startRestoreButton.Enabled = false;
            OnRequestButtonsDisable(WizardAction.Back);

            string server = serverSelectionContainer.ServerToRestore;
            ActivityCollection root = new ActivityCollection(server, string.Format(lsMasterRestoreActivity, server));
            activityMonitor.BindToActivity(root);

            DisasterRecoveryExecution execution = new DisasterRecoveryExecution(
                serverSelectionContainer.SqlDb.GetServer(server, serverSelectionContainer.Auth),
                serverSelectionContainer.MasterBackup);
            Thread worker = new Thread(() =>
            {
                try
                {
                    execution.CreateActivityTree(root, server, root.Description);
                    root.Start();
                    execution.ExecuteWorkflow();
                    root.End(ActivityStatus.Success);
                }
                catch (Exception ex)
                {
                    WelmeVio.Logging.EventLog.AlternateLog("SQLStep4PerformMasterRestore", ex.ToString());
                    root.End(ActivityStatus.Error);
                }
            });
            worker.IsBackground = true;
            worker.Start();
            while (worker.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(250);
            }

            restored = true;
            OnRequestButtonsEnable(WizardAction.Next);
        }
    }
}
