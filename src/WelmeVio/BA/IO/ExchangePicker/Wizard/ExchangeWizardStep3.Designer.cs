using System.Collections.Generic;
using WelmeVio.Windows.Forms.Wizard;
using System.Windows.Forms;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.IO.ExchangePicker.Tree;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Functional;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
    [WelmeVio.Globalization.IgnoreLocalizedSettings]
    public class ExchangeWizardStep3 : WizardStep
    {
        private WizardMessageStep exWizardMessageStep1;

        private ExchangeServerSelections serverSelections;
        private System.ComponentModel.IContainer components;
        private WizardMessageStep wizardMessageStep1;
        private ListView hasDetectedListView;
        private ImageList exchangeTreeImageList;

        public ExchangeWizardStep3(ExchangeServerSelections serverSelections)
        {
            this.serverSelections = serverSelections;

            InitializeComponent();

            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardStep3));

            exWizardMessageStep1 = new WizardMessageStep();

            StepName = "Confirmation";

            exWizardMessageStep1.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        #region [ Step Events ]
        public override void WizardGotFocus(WizardAction action)
        {
            hasDetectedListView.Items.Clear();
            foreach(ExchangeServerSelection sel in serverSelections.Selections)
            {
                hasDetectedListView.Items.Add(sel.ServerName, 2);
            }

            base.WizardGotFocus(action);
        }
        #endregion

        #region [ Component Designer generated code ]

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeWizardStep3));
            this.wizardMessageStep1 = new WelmeVio.Windows.Forms.Wizard.WizardMessageStep();
            this.hasDetectedListView = new System.Windows.Forms.ListView();
            this.exchangeTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // wizardMessageStep1
            // 
            this.wizardMessageStep1.BackColor = System.Drawing.Color.White;
            this.wizardMessageStep1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardMessageStep1.FooterTextLines = new string[] {
        "To change your selections please click \'Back\'."};
            this.wizardMessageStep1.GraphicImage = null;
            this.wizardMessageStep1.Heading = "Confirm your selections";
            this.wizardMessageStep1.Location = new System.Drawing.Point(0, 29);
            this.wizardMessageStep1.MainTextLines = new string[] {
        "To add the following selections to the PrineRex Exchange server list, please" +
            " click the \'Finish\' button."};
            this.wizardMessageStep1.Name = "wizardMessageStep1";
            this.wizardMessageStep1.Size = new System.Drawing.Size(492, 266);
            this.wizardMessageStep1.SkipOver = false;
            this.wizardMessageStep1.StepName = "Default name";
            this.wizardMessageStep1.TabIndex = 0;
            // 
            // hasDetectedListView
            // 
            this.hasDetectedListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.hasDetectedListView.Location = new System.Drawing.Point(11, 124);
            this.hasDetectedListView.Name = "hasDetectedListView";
            this.hasDetectedListView.Size = new System.Drawing.Size(397, 49);
            this.hasDetectedListView.SmallImageList = this.exchangeTreeImageList;
            this.hasDetectedListView.TabIndex = 3;
            this.hasDetectedListView.View = System.Windows.Forms.View.List;
            // 
            // exchangeTreeImageList
            // 
            this.exchangeTreeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("exchangeTreeImageList.ImageStream")));
            this.exchangeTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.exchangeTreeImageList.Images.SetKeyName(0, "clients.png");
            this.exchangeTreeImageList.Images.SetKeyName(1, "ExchangeServerIcon.png");
            this.exchangeTreeImageList.Images.SetKeyName(2, "ExchangeStorageGroupIcon.png");
            this.exchangeTreeImageList.Images.SetKeyName(3, "folder_closed.png");
            // 
            // ExchangeWizardStep3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.hasDetectedListView);
            this.Controls.Add(this.wizardMessageStep1);
            this.Heading = "Confirmation";
            this.Name = "ExchangeWizardStep3";
            this.Size = new System.Drawing.Size(492, 295);
            this.StepName = "Confirmation";
            this.Controls.SetChildIndex(this.wizardMessageStep1, 0);
            this.Controls.SetChildIndex(this.hasDetectedListView, 0);
            this.ResumeLayout(false);

        }

        #endregion

        #region [ Localized settings ]

        [TargetedLocalizedSetting(new string[] { "wizardMessageStep1", "Heading" })]
        protected static string lsWizardMessageStep1Heading = "Confirm your selections";
        [TargetedLocalizedSetting(new string[] { "wizardMessageStep1", "StepName" })]
        protected static string lsWizardMessageStep1StepName = "Default name";
        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeader = "Confirmation";
        [TargetedLocalizedSetting(new string[] { "StepName" })]
        protected static string lsStepName = "Confirmation";
        [TargetedLocalizedSetting("wizardMessageStep1", "FooterTextLines", 0)]
        protected static string lsWizardMessageStep1FooterTextLines_0 = "To change your selections please click 'Back'.";
        [TargetedLocalizedSetting("wizardMessageStep1", "MainTextLines", 0)]
        protected static string lsWizardMessageStep1MainTextLines_0 = "To add the following selections to the PrineRex Exchange server list, please click the 'Finish' button.";

        #endregion

    }
}
