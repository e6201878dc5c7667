/*
 * Detects an Exchange server once, when the step is built, and lists it. The user then chooses
 * between adding that server or searching for more. On Next with the auto option chosen and a
 * server found, the step builds a server object, confirms its authentication and adds its
 * selection to the shared selections object. A failed authentication keeps the user on this page.
 * Each Next also sets the host control's Step2 to be skipped exactly when auto is checked, and
 * static fields at the end hold the localizable texts.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Windows.Forms.Wizard;
using System.Windows.Forms;
using WelmeVio.SupportedApplications;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.UserId;
using WelmeVio.Globalization;

namespace WelmeVio.BA.IO.ExchangePicker.Wizard
{
    /// <summary>
    /// Initial wizard step for exchange backup wizard.
    /// Includes autodetect if possible.
    /// </summary>
    [WelmeVio.Globalization.IgnoreLocalizedSettings]
    public class ExchangeWizardStep1 : WizardStep
    {
        /// <summary>
        /// Starts checked from the designer; the constructor switches to the manual button only
        /// when detection finds nothing.
        /// </summary>
        private RadioButton autoRadioButton;
        private RadioButton manualRadioButton;
        /// <summary>
        /// Stays null when detection fails, and QueryMoveNext relies on that null to add nothing.
        /// </summary>
        private ServerInfo detectedServer;
        private WizardMessageStep exWizardMessageStep1; 
        private TextBox hasDetectedLabel;
        private ListView autoListView;

        private ExchangeServerSelections serverSelections;
        private System.ComponentModel.IContainer components;

        public ExchangeWizardStep1(ExchangeServerSelections serverSelections)
        {
            // The wizard's later steps read this same selections object, so servers added here are
            // visible to them.
            this.serverSelections = serverSelections;//passed by reference, so the info is retained

            // Must run first, because the radio buttons and the list used below are created here.
            InitializeComponent();

            // Runs after InitializeComponent so that the controls it localizes already exist.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExchangeWizardStep1));

            StepName = "Autodetect";

            int errCode;
            // Detection runs once, when the step is built, not each time the page is shown. The
            // error code is not used.
            detectedServer = ExchangeQuery.AutoDetectExchangeServer(out errCode);

            if (detectedServer != null)
            {
                // The list shows only the name, while the full ServerInfo stays in detectedServer
                // for QueryMoveNext.
                autoListView.Items.Add(detectedServer.Name);
            }
            else
            {
                // With no server detected, start on manual search so the search step is not
                // skipped.
                manualRadioButton.Checked = true;
                // This is a placeholder row only. QueryMoveNext never reads list items, so it is
                // never added as a selection.
                autoListView.Items.Add("<No Exchange servers detected>");
            }
            
        }

        #region [ Step Events ]

        /// <summary>
        /// Only defers to the base, so returning to this page does not run detection again.
        /// </summary>
        public override void WizardGotFocus(WizardAction action)
        {
            base.WizardGotFocus(action);
        }

        public override bool QueryMoveNext()
        {
            
            // Both checks are needed. If auto is chosen but nothing was detected, nothing is added
            // and the wizard moves on with the search step skipped.
            if (autoRadioButton.Checked && detectedServer != null)
            {
                // A new server object is built on each Next, so authentication is confirmed again
                // every time the user moves forward.
                ExchangeServer exServer = new ExchangeServer(detectedServer, new LogonUPD(true));
                // On failed authentication, return false to keep the user on this page, with
                // nothing added to the selections.
                if (exServer.ConfirmAuth())
                {
                    // This runs on every forward move from this step while auto is checked.
                    serverSelections.AddSelection(exServer.GetExchangeServerSelection());
                }
                else
                {
                    return false;
                }
            }
            // This assumes the step is hosted in an ExchangeWizardControl. Any other host makes
            // ctl null and the next line throws.
            ExchangeWizardControl ctl = WizardControl as ExchangeWizardControl;
            // The search step is skipped exactly when the auto option is chosen. It is recomputed
            // on each Next, so switching options and moving on again updates it.
            ctl.Step2.SkipOver = autoRadioButton.Checked;
                        
            // Both the auto path and the manual path end here, so the base still has the final say
            // on moving forward.
            return base.QueryMoveNext();
            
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

        /// <summary>
        /// Both radio buttons are added to the same parent, so checking one clears the other. This
        /// is why the constructor only needs to check the manual button.
        /// </summary>
        private void InitializeComponent()
        {
            this.exWizardMessageStep1 = new WelmeVio.Windows.Forms.Wizard.WizardMessageStep();
            this.hasDetectedLabel = new System.Windows.Forms.TextBox();
            this.autoListView = new System.Windows.Forms.ListView();
            this.autoRadioButton = new System.Windows.Forms.RadioButton();
            this.manualRadioButton = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // exWizardMessageStep1
            // 
            this.exWizardMessageStep1.BackColor = System.Drawing.Color.White;
            this.exWizardMessageStep1.Description = "Description";
            this.exWizardMessageStep1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.exWizardMessageStep1.FooterTextLines = new string[] {
        "If PrineRex has not detected your server(s) , select \'Search for more servers\' and " +
            "click \'Next\'."};
            this.exWizardMessageStep1.FootingFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exWizardMessageStep1.GraphicImage = null;
            this.exWizardMessageStep1.Heading = "PrineRex Exchange Wizard";
            this.exWizardMessageStep1.HeadingFont = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exWizardMessageStep1.HeadingIsAnchored = false;
            this.exWizardMessageStep1.Location = new System.Drawing.Point(0, 0);
            this.exWizardMessageStep1.MainFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exWizardMessageStep1.MainTextLines = new string[] {
        "This wizard will help you to locate your Exchange servers for use with BackupAssi" +
            "st.  ",
        "If all the servers you wish to back up appear below just click \'Next\'."};
            this.exWizardMessageStep1.Name = "exWizardMessageStep1";
            this.exWizardMessageStep1.Size = new System.Drawing.Size(500, 300);
            this.exWizardMessageStep1.SkipOver = false;
            this.exWizardMessageStep1.StepName = "Autodetect";
            this.exWizardMessageStep1.TabIndex = 0;
            this.exWizardMessageStep1.Leave += new System.EventHandler(this.ExchangeWizardStep1_Leave);
            // 
            // hasDetectedLabel
            // 
            this.hasDetectedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hasDetectedLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.hasDetectedLabel.Location = new System.Drawing.Point(13, 83);
            this.hasDetectedLabel.Name = "hasDetectedLabel";
            this.hasDetectedLabel.Size = new System.Drawing.Size(382, 13);
            this.hasDetectedLabel.TabIndex = 1;
            this.hasDetectedLabel.Text = "PrineRex has detected the following Exchange servers in your local domain:";
            this.hasDetectedLabel.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // autoListView
            // 
            this.autoListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.autoListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.autoListView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.autoListView.Location = new System.Drawing.Point(31, 142);
            this.autoListView.Name = "autoListView";
            this.autoListView.Size = new System.Drawing.Size(397, 67);
            this.autoListView.TabIndex = 2;
            this.autoListView.View = System.Windows.Forms.View.List;
            // 
            // autoRadioButton
            // 
            this.autoRadioButton.AutoSize = true;
            this.autoRadioButton.BackColor = System.Drawing.Color.White;
            this.autoRadioButton.Checked = true;
            this.autoRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.autoRadioButton.Location = new System.Drawing.Point(13, 119);
            this.autoRadioButton.Name = "autoRadioButton";
            this.autoRadioButton.Size = new System.Drawing.Size(303, 17);
            this.autoRadioButton.TabIndex = 3;
            this.autoRadioButton.TabStop = true;
            this.autoRadioButton.Text = "Add the following automatically detected servers";
            this.autoRadioButton.UseVisualStyleBackColor = false;
            // 
            // manualRadioButton
            // 
            this.manualRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.manualRadioButton.AutoSize = true;
            this.manualRadioButton.BackColor = System.Drawing.Color.White;
            this.manualRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.manualRadioButton.Location = new System.Drawing.Point(13, 215);
            this.manualRadioButton.Name = "manualRadioButton";
            this.manualRadioButton.Size = new System.Drawing.Size(162, 17);
            this.manualRadioButton.TabIndex = 3;
            this.manualRadioButton.Text = "Search for more servers";
            this.manualRadioButton.UseVisualStyleBackColor = false;
            // 
            // ExchangeWizardStep1
            // 
            this.Controls.Add(this.manualRadioButton);
            this.Controls.Add(this.autoRadioButton);
            this.Controls.Add(this.autoListView);
            this.Controls.Add(this.exWizardMessageStep1);
            this.Controls.Add(this.hasDetectedLabel);
            this.Heading = "Introduction";
            this.Name = "ExchangeWizardStep1";
            this.Size = new System.Drawing.Size(500, 300);
            this.Leave += new System.EventHandler(this.ExchangeWizardStep1_Leave);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void ExchangeWizardStep1_Leave(object sender, EventArgs e)
        {
        }

        #region [ Localized settings ]

        /// <summary>
        /// Each field pairs a control path with its default text. The attribute names the child
        /// control and the property it fills, or only the property when the target is this step.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "exWizardMessageStep1", "Heading" })]
        protected static string lsExWizardMessageStep1Heading = "PrineRex Exchange Wizard";
        [TargetedLocalizedSetting(new string[] { "exWizardMessageStep1", "StepName" })]
        protected static string lsExWizardMessageStep1StepName = "Autodetect";
        [TargetedLocalizedSetting(new string[] { "hasDetectedLabel", "Text" })]
        protected static string lsHasDetectedLabelText = "PrineRex has detected the following Exchange servers in your local domain:";
        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeader = "Introduction";
        /// <summary>
        /// The three-argument form targets a single entry of a string-array property, here entry 0
        /// of FooterTextLines.
        /// </summary>
        [TargetedLocalizedSetting("exWizardMessageStep1", "FooterTextLines", 0)]
        protected static string lsExWizardMessageStep1FooterTextLines_0 = "If PrineRex has not detected your server(s) , select 'Search for more servers' and click 'Next'.";
        [TargetedLocalizedSetting("exWizardMessageStep1", "MainTextLines", 0)]
        protected static string lsExWizardMessageStep1MainTextLines_0 = "This wizard will help you to locate your Exchange servers for use with PrineRex.  ";
        [TargetedLocalizedSetting(new string[] { "exWizardMessageStep1", "Description" })]
        protected static string lsExWizardMessageStep1Description = "Description";
        [TargetedLocalizedSetting(new string[] { "autoRadioButton", "Text" })]
        protected static string lsAutoRadioButtonText = "Add the following automatically detected servers";
        [TargetedLocalizedSetting(new string[] { "manualRadioButton", "Text" })]
        protected static string lsManualRadioButtonText = "Search for more servers";
        /// <summary>
        /// Index 1 matches the second entry of MainTextLines set in InitializeComponent.
        /// </summary>
        [TargetedLocalizedSetting("exWizardMessageStep1", "MainTextLines", 1)]
        protected static string lsExWizardMessageStep1MainTextLines_1 = "If all the servers you wish to back up appear below just click 'Next'.";

        #endregion
    }
}
