/*
 * Shows, in an auto-sizing user control, whether a Capability's requirements are met. SetUp stores
 * the capability and request flag, then picks a single-requirement or multiple-requirement path
 * that sets the result text, a status image from ResultImages, and either an install button or a
 * help link. Clicks are re-raised as InstallButtonClicked and HelpLinkClicked for the host to
 * handle. ShowOptions needs SetUp to have run first; it opens a modal BannerForm with one
 * MailboxEngineRequirement per requirement and closes it after a forwarded install click. SetUp
 * may be called again, because each path resets the visibility of the controls it touches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
    [IgnoreLocalizedSettings]
    public class MailboxEngineCapability : UserControl
    {
        /// <summary>
        /// Null until SetUp runs; the Capability property and ShowOptions read it as stored.
        /// </summary>
        private Capability capability;

        /// <summary>
        /// Each targeted setting names a child control and a property to receive its text; the
        /// plain settings below are picked at run time by the setup methods.
        /// </summary>
        [TargetedLocalizedSetting("installButton", "Text")]
        private static string lsInstallButtonText = "Install";
        
        [TargetedLocalizedSetting("installHelpLinkLabel", "Text")]
        private static string lsInstallHelpLinkLabelText = "Install help";

        [TargetedLocalizedSetting("resultLabel", "Text")]
        private static string lsResultLabelText = "<Result>";

        [LocalizedSetting]
        private static string lsInstalled = "Installed";
        
        [LocalizedSetting]
        private static string lsHelp = "Help";

        [LocalizedSetting]
        private static string lsNotInstalled = "Not installed";

        [LocalizedSetting]
        private static string lsInstallHelp = "Install help";

        [LocalizedSetting]
        private static string lsNotAvailable = "Not available";

        [LocalizedSetting]
        private static string lsInstallNow = "Install now";

        [LocalizedSetting]
        private static string lsUpgrade = "Upgrade";        

        #region Constructor

        public MailboxEngineCapability()
        {
            InitializeComponent();

            // Comes after InitializeComponent, so the child controls named by the targeted
            // settings already exist.
            LocalizedSettings.LocalizeControl(this, typeof(MailboxEngineCapability));            
        }
        #endregion

        #region Properties

        public Capability Capability
        {
            get
            {
                return this.capability;
            }
        }
        #endregion

        #region Public Methods

        /// <param name="capability">The capability to display.</param>
        /// <param name="isRequested">Indicates that the capability is useful in the current backup process.</param>
        public void SetUp(Capability capability, bool isRequested)
        {
            this.capability = capability;
            // Must be assigned before either setup method runs, because SetupSingleRequirement
            // reads this field to decide whether to hide the result text, while its branches read
            // the parameter.
            this.isRequested = isRequested;

            // Suspending layout lets the text and visibility changes below settle in one layout
            // pass at ResumeLayout.
            this.SuspendLayout();

            // A reinstaller takes precedence over the requirement list: with HasReinstaller set,
            // even three requirements go down the single path using Reinstaller.
            if (capability.Requirements.Length == 1 || capability.HasReinstaller)
            {
                // Only one requirement
                if (capability.HasReinstaller)
                {
                    SetupSingleRequirement(capability.Reinstaller, isRequested);
                }
                else
                {
                    SetupSingleRequirement(capability.Requirements[0], isRequested);
                }
            }
            else if (capability.Requirements.Length == 0)
            {
                // No requirement
                SetupSingleRequirement(null, isRequested);
            }
            else
            {
                // Many requirements
                SetupMultipleRequirement(capability.Requirements);
            }

            this.ResumeLayout();
        }

        #endregion

        #region SetupSingleRequirement

        /// <summary>
        /// Sums up several requirements as one status from only Possible and
        /// CanInstallAutomatically, so this path never shows Installed. For example, with a
        /// possible manual requirement and a possible automatic one, while requested, it shows Not
        /// installed, a MajorWarning image and an Install now button.
        /// </summary>
        private void SetupMultipleRequirement(Requirement[] requirements)
        {
            bool possible = false, automaticInstallationPossible = false;
            foreach (Requirement r in requirements)
            {
                if (r.Possible)
                {
                    possible = true;
                    // Automatic installation counts only for a requirement that is also possible;
                    // the first such one ends the loop, since both flags are then final.
                    if (r.CanInstallAutomatically)
                    {
                        automaticInstallationPossible = true;
                        break;
                    }
                }
            }

            bool textHidden = !isRequested;

            if (automaticInstallationPossible || possible)
            {
                resultLabel.Text = lsNotInstalled;

                if (isRequested)
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);
                else
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Skipped);

                if (automaticInstallationPossible)
                    installHelpLinkLabel.Text = lsInstallNow;
                else
                    installHelpLinkLabel.Text = lsInstallHelp;
            }
            else
            {
                resultLabel.Text = lsNotAvailable;

                if (isRequested)
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);
                else
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);

                installHelpLinkLabel.Text = lsHelp;
            }

            // Install button
            installButton.Text = installHelpLinkLabel.Text;
            installButton.Tag = this;
            installButton.Visible = automaticInstallationPossible;
            installHelpLinkLabel.Visible = !automaticInstallationPossible;

            // When not requested, the result label hides and its text moves into the link, while
            // the button keeps the text copied above. For example, not requested with nothing
            // possible gives a link reading Not available beside a MajorWarning image.
            if (textHidden)
            {
                resultLabel.Visible = false;
                installHelpLinkLabel.Text = resultLabel.Text;
            }
            else
                resultLabel.Visible = true;
        }

        /// <summary>
        /// Holds the flag passed to SetUp.
        /// </summary>
        bool isRequested;
        /// <param name="requirement">A Requirement or null</param>
        protected void SetupSingleRequirement(Requirement requirement, bool isRequested)
        {
            bool textHidden = !this.isRequested;
            // A null requirement counts as satisfied: Installed with a Success image, whatever
            // isRequested is.
            if ((requirement == null) ||               // no requirement
                requirement.Installed)                 // or the requirement has been installed 
            {
                resultLabel.Text = lsInstalled;

                resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Success);

                installHelpLinkLabel.Text = lsHelp;
            }
            else if (requirement.Possible)
            {
                resultLabel.Text = lsNotInstalled;
                
                if (isRequested)
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);
                else
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Skipped);

                installHelpLinkLabel.Text = lsInstallHelp;
            }
            else
            {
                resultLabel.Text = lsNotAvailable;
                        
                if (isRequested)
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);
                else
                    resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);
                
                installHelpLinkLabel.Text = lsHelp;
            }

            // Reset here because an earlier call may have hidden it; the non-automatic branch
            // below can hide it again.
            resultLabel.Visible = true;

            if (requirement != null)
            {
                // The button appears only when the capability is requested and the requirement can
                // install or uninstall automatically. An installed requirement that can be
                // uninstalled gets Upgrade; any other gets Install.
                if (isRequested && (requirement.CanInstallAutomatically || requirement.CanUninstallAutomatically))
                {
                    if (requirement.Installed && requirement.CanUninstallAutomatically)
                        installButton.Text = lsUpgrade;
                    else
                        installButton.Text = lsInstallButtonText;

                    // installButton_Click reads this Tag back as the Requirement carried in
                    // RequirementInstallRequestEventArgs.
                    installButton.Tag = requirement;
                    installButton.Visible = true;
                    installHelpLinkLabel.Visible = false;
                }
                else
                {
                    installButton.Visible = false;
                    installHelpLinkLabel.Visible = true;

                    if (textHidden)
                    {
                        resultLabel.Visible = false;
                        installHelpLinkLabel.Text = resultLabel.Text;
                    }
                }                
            }
            else
            {
                // With no requirement, no action is offered; only the Installed text and Success
                // image remain.
                installButton.Visible = false;
                installHelpLinkLabel.Visible = false;
            }
        }

        #endregion

        #region SetupInstall

        /// <summary>
        /// Lists every entry of Capability.Requirements, not the Reinstaller, and returns after the
        /// dialog closes. The help handler must be non-null when there is at least one requirement,
        /// since binding Invoke on a null delegate throws NullReferenceException.
        /// </summary>
        public void ShowOptions(EventHandler<RequirementInstallRequestEventArgs> requirementControl_InstallButtonClicked, EventHandler requirementControl_HelpLinkClicked)
        {
            List<Control> controls = new List<Control>();

            foreach (Requirement r in this.capability.Requirements)
            {
                MailboxEngineRequirement rControl = new MailboxEngineRequirement();
                rControl.SetUp(r);
                rControl.HelpLinkClicked += requirementControl_HelpLinkClicked.Invoke;
                controls.Add(rControl);
            }

            FlowSettingContainer detailsContainer = new FlowSettingContainer();
            detailsContainer.Dock = DockStyle.Fill;
            detailsContainer.AllowAutoResize = true;
            detailsContainer.AutoSize = true;
            detailsContainer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            detailsContainer.AutoScroll = true;
            detailsContainer.Add(controls.ToArray());

            // The using block disposes the form once ShowDialog returns.
            using (BannerForm form = new BannerForm(detailsContainer, BannerFormType.Ok, this.capability.LongName, this.capability.ShortProblemDescription))
            {
                form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                form.Text = form.Title;
                // Widens the dialog by 200 pixels beyond the width BannerForm chose.
                form.Width += 200;

                foreach (MailboxEngineRequirement control in controls)
                {
                    // Wired after the form exists because the handler closes it; the forwarded
                    // handler runs first, while the dialog is still open. Without an install
                    // handler the click is ignored and the dialog stays open.
                    control.InstallButtonClicked += (sender, args) =>
                    {
                        if (requirementControl_InstallButtonClicked == null)
                            return;

                        requirementControl_InstallButtonClicked(sender, args);
                        form.Close();
                    };
                }
                form.ShowDialog();
            }
        }

        #endregion

        #region UI Interaction

        public event EventHandler<RequirementInstallRequestEventArgs> InstallButtonClicked;
        public event EventHandler HelpLinkClicked;

        void installHelpLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The sender is this control, whereas InstallButtonClicked passes the button.
            if (HelpLinkClicked != null)
                HelpLinkClicked(this, new EventArgs());
        }

        void installButton_Click(object sender, EventArgs e)
        {
            // The requirement comes from the button's Tag: a Requirement after
            // SetupSingleRequirement, but null after SetupMultipleRequirement, which stores this
            // control there.
            if (InstallButtonClicked != null)
                InstallButtonClicked(sender, new RequirementInstallRequestEventArgs(((Control)sender).Tag as Requirement));
        }
        #endregion

        #region Controls Initialization

        /// <summary>
        /// The picture box sits in the 20-pixel left padding, and the flow panel beside it breaks
        /// after resultLabel, so the link and button wrap to a second row. Both start hidden until
        /// a setup method shows one.
        /// </summary>
        private void InitializeComponent()
        {
            this.resultPictureBox = new System.Windows.Forms.PictureBox();
            this.resultLabel = new System.Windows.Forms.Label();
            this.installHelpLinkLabel = new System.Windows.Forms.LinkLabel();
            this.installButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // resultPictureBox
            // 
            this.resultPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.resultPictureBox.Location = new System.Drawing.Point(0, 0);
            this.resultPictureBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.resultPictureBox.Name = "resultPictureBox";
            this.resultPictureBox.Size = new System.Drawing.Size(18, 17);
            this.resultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.resultPictureBox.TabIndex = 10;
            this.resultPictureBox.TabStop = false;
            // 
            // resultLabel
            // 
            this.resultLabel.AutoSize = true;
            this.resultLabel.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.SetFlowBreak(this.resultLabel, true);
            this.resultLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.resultLabel.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.resultLabel.Location = new System.Drawing.Point(3, 1);
            this.resultLabel.Margin = new System.Windows.Forms.Padding(3, 1, 3, 0);
            this.resultLabel.Name = "resultLabel";
            this.resultLabel.Size = new System.Drawing.Size(53, 13);
            this.resultLabel.TabIndex = 9;
            this.resultLabel.Text = "<Result>";
            // 
            // installHelpLinkLabel
            // 
            this.installHelpLinkLabel.AutoSize = true;
            this.installHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.installHelpLinkLabel.Location = new System.Drawing.Point(3, 14);
            this.installHelpLinkLabel.Name = "installHelpLinkLabel";
            this.installHelpLinkLabel.Size = new System.Drawing.Size(57, 13);
            this.installHelpLinkLabel.TabIndex = 11;
            this.installHelpLinkLabel.TabStop = true;
            this.installHelpLinkLabel.Text = "Install help";
            this.installHelpLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.installHelpLinkLabel.Visible = false;
            this.installHelpLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.installHelpLinkLabel_LinkClicked);
            // 
            // installButton
            // 
            this.installButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.installButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.installButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.installButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.installButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.installButton.Location = new System.Drawing.Point(66, 14);
            this.installButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.installButton.Name = "installButton";
            this.installButton.Size = new System.Drawing.Size(120, 25);
            this.installButton.TabIndex = 12;
            this.installButton.Text = "Install";
            this.installButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.installButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.installButton.UseVisualStyleBackColor = true;
            this.installButton.Visible = false;
            this.installButton.Click += new System.EventHandler(this.installButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.resultLabel);
            this.flowLayoutPanel1.Controls.Add(this.installHelpLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this.installButton);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(20, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(144, 42);
            this.flowLayoutPanel1.TabIndex = 13;
            // 
            // MailboxEngineCapability
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.resultPictureBox);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(100, 0);
            this.Name = "MailboxEngineCapability";
            this.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.Size = new System.Drawing.Size(167, 45);
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private PictureBox resultPictureBox;
        private Label resultLabel;
        private LinkLabel installHelpLinkLabel;
        private CortexButton installButton;
        private FlowLayoutPanel flowLayoutPanel1;
        #endregion
    }
}
