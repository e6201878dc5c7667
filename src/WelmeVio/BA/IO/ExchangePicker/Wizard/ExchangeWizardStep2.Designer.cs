using System;
using WelmeVio.Windows.Forms.Wizard;
using System.Windows.Forms;
using WelmeVio.BA.IO.ExchangePicker.Tree;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Data;
using WelmeVio.Globalization;
using WelmeVio.UserId;
using WelmeVio.Core;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
    /// <summary>
    /// Begins the list making process by populating
    /// the tree, then adds user entered domains into
    /// the list.
    /// </summary>
    [WelmeVio.Globalization.IgnoreLocalizedSettings]
    public class ExchangeWizardStep2 : WizardStep
    {
        private ExchangeTreeControl epTreeControl1;
        private Label instructionLabel;
        private ExchangeServerSelections serverSelections;
        private System.ComponentModel.IContainer components;

        public ExchangeWizardStep2()
        {
            this.serverSelections = new ExchangeServerSelections();
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardStep2));
        }

        public ExchangeWizardStep2(ExchangeServerSelections serverSelections)
        {
            this.serverSelections = serverSelections;
            InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardStep2));
            StepName = "Manual entry";
        }

        #region [ Step events ]

        public override void WizardGotFocus(WizardAction action)
        {
            if (!epTreeControl1.Populated & !SkipOver)
            {
                epTreeControl1.PopulateTree();
                OnRequestButtonsDisable(WizardAction.Back, WizardAction.Next, WizardAction.Finish);
            }
            base.WizardGotFocus(action);
        }
        #endregion

        #region [ component designer ]

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.instructionLabel = new System.Windows.Forms.Label();
            this.epTreeControl1 = new WelmeVio.BA.IO.ExchangePicker.Tree.ExchangeTreeControl();
            this.SuspendLayout();
            // 
            // instructionLabel
            // 
            this.instructionLabel.BackColor = System.Drawing.SystemColors.Control;
            this.instructionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.instructionLabel.Location = new System.Drawing.Point(0, 0);
            this.instructionLabel.MaximumSize = new System.Drawing.Size(0, 44);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new System.Drawing.Size(500, 44);
            this.instructionLabel.TabIndex = 1;
            this.instructionLabel.Text = "Please find and select the Exchange server(s) you wish to backup.  If a domain ha" +
                "s not been automatically detected you can enter it in the field near the bottom o" +
                "f this page and click \'Add\'.";
            this.instructionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // epTreeControl1
            // 
            this.epTreeControl1.BackColor = System.Drawing.SystemColors.Control;
            this.epTreeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.epTreeControl1.Location = new System.Drawing.Point(0, 44);
            this.epTreeControl1.Name = "epTreeControl1";
            this.epTreeControl1.Size = new System.Drawing.Size(500, 306);
            this.epTreeControl1.TabIndex = 0;
            this.epTreeControl1.TreeSearchStarted += new System.EventHandler(this.epTreeControl1_TreeSearchStarted);
            this.epTreeControl1.TreeSearchFinished += new System.EventHandler(this.epTreeControl1_TreeSearchFinished);
            // 
            // ExchangeWizardStep2
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.epTreeControl1);
            this.Controls.Add(this.instructionLabel);
            this.Heading = "Select your Exchange server";
            this.Name = "ExchangeWizardStep2";
            this.Size = new System.Drawing.Size(500, 350);
            this.StepName = "server selection";
            this.Load += new System.EventHandler(this.ExchangeWizardStep2_Load);
            this.Leave += new System.EventHandler(this.ExchangeWizardStep2_Leave);
            this.ResumeLayout(false);

        }

        #endregion

        private void ExchangeWizardStep2_Leave(object sender, EventArgs e)
        {
            serverSelections.ClearSelections();
            foreach(ExchangeServerSelection sel in epTreeControl1.GetExchangeServerSelections().Selections)
            {
                sel.IsAllSelected = false;

                serverSelections.AddSelection(sel);
            }
        }

        private void ExchangeWizardStep2_Load(object sender, EventArgs e)
        {
        }


        private void epTreeControl1_TreeSearchStarted(object sender, EventArgs e)
        {
            //Disable the wizard buttons
            OnRequestButtonsDisable(WizardAction.Back, WizardAction.Next, WizardAction.Finish);
        }

        private void epTreeControl1_TreeSearchFinished(object sender, EventArgs e)
        {
            //Enable the wizard buttons
            OnRequestButtonsEnable(WizardAction.Back, WizardAction.Next, WizardAction.Finish);
        }

        #region [ Localized settings ]

        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeader = "Select your Exchange server";
        [TargetedLocalizedSetting(new string[] { "StepName" })]
        protected static string lsStepName = "server selection";
        [TargetedLocalizedSetting(new string[] { "instructionLabel", "Text" })]
        protected static string lsInstructionLabelText = "Please find and select the Exchange server(s) you wish to backup.  If a domain has not been automatically detected you can enter it in the field near the bottom of this page and click 'Add'.";

        #endregion
    }
}
