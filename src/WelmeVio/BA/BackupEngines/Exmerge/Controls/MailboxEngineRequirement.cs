/*
 * A Windows Forms control that shows one engine requirement. It displays a heading, a block of
 * help and capability text, a result text with an icon, and either an install or upgrade button or
 * a help link. SetUp stores the requirement, fills the texts and calls SetupSingleRequirement.
 * That method picks texts, images, visibility and the help link's table cell from the
 * requirement's Installed, Possible, IsActionEnabled and automatic install or uninstall flags.
 * Clicks are not acted on here but re-raised as HelpLinkClicked and InstallButtonClicked; the
 * second carries the requirement kept in the button's Tag.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.Core;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Images;
using System.Text;
using System.ComponentModel;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Exmerge.Controls
{
	/// <summary>
	/// Summary description for MailboxEngineRequirement.
	/// </summary>
	[IgnoreLocalizedSettings]
	public class MailboxEngineRequirement : UserControl
	{
		#region Designer Components
		/// <summary>
		/// Each attribute names the designer control and property that the string targets;
		/// lsInstallButtonText is also reused at run time for the button text.
		/// </summary>
		[TargetedLocalizedSetting("installButton","Text")]
		private static string lsInstallButtonText = "Install";
		
		[TargetedLocalizedSetting("installHelpLinkLabel","Text")]
		private static string lsInstallHelpLinkLabelText = "Install help";
		
		[TargetedLocalizedSetting("resultLabel","Text")]
		private static string lsResultLabelText = "<Result>";
		
		[TargetedLocalizedSetting("headingLabel","Text")]
		private static string lsHeadingLabelText = "<Heading>";
		
		[TargetedLocalizedSetting("infoAutosizingLabel","Text")]
		private static string lsInfoAutosizingLabelText = "<Capabilities>";


        /// <summary>
        /// Texts picked at run time by SetupSingleRequirement for the result label, the help link
        /// and the install button.
        /// </summary>
        [LocalizedSetting]
        private static string lsNotAvailable = "Not available";
        [LocalizedSetting]
        private static string lsInstalled = "Installed";
        [LocalizedSetting]
        private static string lsHelp = "Help";
        [LocalizedSetting]
        private static string lsInstallHelp = "Install help";
        [LocalizedSetting]
        private static string lsNotInstalled = "Not installed";
        [LocalizedSetting]
        private static string lsUpgrade = "Upgrade";
        #endregion

        #region Local variables
		/// <summary>
		/// The last requirement given to SetUp or to the Requirement setter.
		/// </summary>
		private Requirement requirement;
		private WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize infoAutosizingLabel;
		private System.Windows.Forms.Label headingLabel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.LinkLabel installHelpLinkLabel;
		private WelmeVio.Windows.Forms.Components.CortexButton installButton;
		private System.Windows.Forms.PictureBox resultPictureBox;
		private System.Windows.Forms.Label resultLabel;
		private System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// Localization follows InitializeComponent because the targeted settings refer to controls
		/// that method creates.
		/// </summary>
		public MailboxEngineRequirement()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(MailboxEngineRequirement));
		}

		#region Event handling
		public event EventHandler HelpLinkClicked;
		public event EventHandler<RequirementInstallRequestEventArgs> InstallButtonClicked;
		#endregion

		#region Public methods and properties
		/// <summary>
		/// The requirement must not be null here, because HelpText is read directly. For example,
		/// HelpText "Needs X" with capabilities A and B gives "Needs X", a blank line, "- A" and "-
		/// B". The texts are set before SetupSingleRequirement, which may copy resultLabel's text
		/// into the help link, and layout stays suspended across all the changes.
		/// </summary>
		public void SetUp(Requirement requirement)
		{
			this.requirement = requirement;

            // Bundle up the explanations of the engine's capabilities - in an engine-supplied help text and
            // a series of capability descriptions - into a single block of info text.
            var infotext = new StringBuilder();
            if (!string.IsNullOrEmpty(requirement.HelpText))
                { infotext.AppendLine(requirement.HelpText); infotext.AppendLine(string.Empty); }
            foreach (string capability in requirement.Capabilities)
                { infotext.AppendLine(string.Format("- {0}", capability)); }

            this.SuspendLayout();
            
            // Update the titles
			this.headingLabel.Text = requirement.DisplayText;
			this.infoAutosizingLabel.Text = infotext.ToString();

            // Call the setup function, in which many of the control properties will be set based on whether
            // this requirement object requested is installed.
            SetupSingleRequirement(requirement, isRequested: true);

			this.ResumeLayout();
		}

		protected void SetupSingleRequirement(Requirement requirement, bool isRequested)
		{
            // true when the requirement was not requested or is installed; it matters only on the
            // help-link branch below.
            bool hideSuccess = !isRequested || (!(requirement is null) && requirement.Installed);

            // Set the result message, picture, and help link text depending on whether the engine is installed or not
            if (requirement is null || requirement.Installed)
			{
				this.resultLabel.Text			= lsInstalled;
				this.resultPictureBox.Image		= ResultImages.GetImage(ResultImagesType.Success);
				this.installHelpLinkLabel.Text	= lsHelp;
			}
			else if (requirement.Possible)
			{
				// Possible but not installed: a requested requirement shows Failure and an
				// unrequested one shows MajorWarning.
				this.resultLabel.Text = lsNotInstalled;
				if (isRequested)
					this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);
				else
					this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);

				this.installHelpLinkLabel.Text = lsInstallHelp;
			}
			else
			{
				// Not possible: the Failure icon is used whether or not the requirement was
				// requested.
				this.resultLabel.Text = lsNotAvailable;

				if (isRequested)
					this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);
				else
					this.resultPictureBox.Image = ResultImages.GetImage(ResultImagesType.Failure);

                this.installHelpLinkLabel.Text = lsHelp;
			}
			
			// Show the result label
			this.resultLabel.Visible = true;

			// Only show the install link if there is something to install
			if (!(requirement is null) && requirement.IsActionEnabled)
			{
                // If the app requested this engine setup, and the engine can be auto-installed or uninstalled...
                if (isRequested && (requirement.CanInstallAutomatically || requirement.CanUninstallAutomatically))
                {
                    // If the engine is intalled and can be uninstalled, label the button "Upgrade".
                    // If the engine is not installed or cannot be uninstalled, label it "Install".
                    if (requirement.Installed && requirement.CanUninstallAutomatically)
                        this.installButton.Text = lsUpgrade;
                    else
                        this.installButton.Text = lsInstallButtonText;

                    // Remember the engine object in the install button tag
                    this.installButton.Tag = requirement;

                    // Show the install button, and hide the 'install help' link
					this.installButton.Visible = true;
					// The button and the link share cell (1,2), so exactly one of them is shown.
					this.installHelpLinkLabel.Visible = false;
				}
				else
				{
                    // Otherwise, show the 'install help' link, and hide the install button
					this.installButton.Visible = false;
					// Example: requested, installed, action enabled and neither automatic flag
					// set. The result reads Installed with Success, hideSuccess is true, so the
					// label hides and the link shows Installed in cell (1,1) instead of Help.
					this.installHelpLinkLabel.Visible = true;

                    // If the engine was installed, 'install help' should be displayed instead of the 'result'
                    // label, on the line below the description text.
                    if (hideSuccess)
                    {
                        // Hide the result label...
                        this.resultLabel.Visible = false;
                        // ...and show its text in the help link in its place
						this.installHelpLinkLabel.Text = this.resultLabel.Text;
						// (1,1) is the result label's own cell, so the link takes its place there.
						this.tableLayoutPanel1.SetCellPosition(this.installHelpLinkLabel, new TableLayoutPanelCellPosition(1,1));
					}
					else
					{
						// Otherwise the link returns to its designer cell, below the result.
						this.tableLayoutPanel1.SetCellPosition(this.installHelpLinkLabel, new TableLayoutPanelCellPosition(1,2));
					}
				}
			}
			else
			{
                // Hide install button and install help link
				this.installButton.Visible = false;
				// A null requirement or one with no action leaves only the result label and icon
				// visible.
				this.installHelpLinkLabel.Visible = false;
			}
		}

		/// <summary>
		/// The setter does not update any control; SetUp must be called to refresh the display.
		/// </summary>
		public Requirement Requirement
		{
			get
			{
				return this.requirement;
			}
			set
			{
				this.requirement = value;
			}
		}
		#endregion
		
		#region Disposal
		/// <summary>
		/// Disposes the designer container and the components registered with it before the base
		/// disposal.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #endregion
        #region PlatformSerialisedWindowsForm


		/// <summary>
		/// Designer layout: a three-column table docked to the top holds the heading spanning all
		/// columns in row 0, and the icon and result in row 1. The help link and install button
		/// share cell (1,2), and the info text sits at column 2 spanning two rows. The link and the
		/// button both start hidden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.infoAutosizingLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
			this.headingLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.resultPictureBox = new System.Windows.Forms.PictureBox();
			this.resultLabel = new System.Windows.Forms.Label();
			this.installHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.installButton = new WelmeVio.Windows.Forms.Components.CortexButton();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// infoAutosizingLabel
			// 
			this.infoAutosizingLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.infoAutosizingLabel.Autoresize = true;
			this.infoAutosizingLabel.Location = new System.Drawing.Point(149, 28);
			this.infoAutosizingLabel.Margin = new System.Windows.Forms.Padding(3);
			this.infoAutosizingLabel.Marginh = 0;
			this.infoAutosizingLabel.MinimumHeight = 20;
			this.infoAutosizingLabel.Name = "infoAutosizingLabel";
			this.tableLayoutPanel1.SetRowSpan(this.infoAutosizingLabel, 2);
			this.infoAutosizingLabel.Size = new System.Drawing.Size(455, 20);
			this.infoAutosizingLabel.TabIndex = 2;
			this.infoAutosizingLabel.Text = "<Capabilities>";
			// 
			// headingLabel
			// 
			this.headingLabel.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.headingLabel, 3);
			this.headingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.headingLabel.ForeColor = System.Drawing.Color.Navy;
			this.headingLabel.Location = new System.Drawing.Point(6, 6);
			this.headingLabel.Margin = new System.Windows.Forms.Padding(6);
			this.headingLabel.Name = "headingLabel";
			this.headingLabel.Size = new System.Drawing.Size(595, 13);
			this.headingLabel.TabIndex = 5;
			this.headingLabel.Text = "<Heading>";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.infoAutosizingLabel, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.headingLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.resultPictureBox, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.resultLabel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.installHelpLinkLabel, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.installButton, 1, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(297, 98);
			this.tableLayoutPanel1.TabIndex = 5;
			// 
			// resultPictureBox
			// 
			this.resultPictureBox.Location = new System.Drawing.Point(15, 27);
			this.resultPictureBox.Margin = new System.Windows.Forms.Padding(15, 2, 3, 3);
			this.resultPictureBox.Name = "resultPictureBox";
			this.resultPictureBox.Size = new System.Drawing.Size(18, 17);
			this.resultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.resultPictureBox.TabIndex = 8;
			this.resultPictureBox.TabStop = false;
			// 
			// resultLabel
			// 
			this.resultLabel.AutoSize = true;
			this.resultLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.resultLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.resultLabel.Location = new System.Drawing.Point(68, 28);
			this.resultLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.resultLabel.Name = "resultLabel";
			this.resultLabel.Size = new System.Drawing.Size(53, 13);
			this.resultLabel.TabIndex = 7;
			this.resultLabel.Text = "<Result>";
			// 
			// installHelpLinkLabel
			// 
			this.installHelpLinkLabel.AutoSize = true;
			this.installHelpLinkLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.installHelpLinkLabel.Location = new System.Drawing.Point(3, 78);
			this.installHelpLinkLabel.Name = "installHelpLinkLabel";
			this.installHelpLinkLabel.Size = new System.Drawing.Size(59, 20);
			this.installHelpLinkLabel.TabIndex = 6;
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
			this.installButton.Location = new System.Drawing.Point(68, 50);
			this.installButton.Name = "installButton";
			this.installButton.Size = new System.Drawing.Size(75, 25);
			this.installButton.TabIndex = 5;
			this.installButton.Text = "Install";
			this.installButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.installButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.installButton.UseVisualStyleBackColor = true;
			this.installButton.Visible = false;
			this.installButton.Click += new System.EventHandler(this.installButton_Click);
			// 
			// MailboxEngineRequirement
			// 
			this.AutoSize = true;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "MailboxEngineRequirement";
			this.Size = new System.Drawing.Size(297, 98);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Raised only when a handler is attached, with empty EventArgs.
		/// </summary>
		private void installHelpLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            // Bubble an event out which will prompt the opening of some help content.
			if (this.HelpLinkClicked != null)
				this.HelpLinkClicked(this, new EventArgs());
		}

		/// <summary>
		/// The requirement comes from the Tag set when the button was shown; the as-cast gives null
		/// if the Tag holds anything else.
		/// </summary>
		private void installButton_Click(object sender, EventArgs e)
		{
            // Bubble the specific engine install button clicked event out.
			Requirement requirement = ((Control)sender).Tag as Requirement;
			if (this.InstallButtonClicked != null)
				this.InstallButtonClicked(this, new RequirementInstallRequestEventArgs(requirement));
		}
		#endregion
    }
}
