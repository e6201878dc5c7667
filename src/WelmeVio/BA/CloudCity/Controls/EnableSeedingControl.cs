/*
 * A Windows Forms panel that lets the user switch cloud seeding on or off for one destination.
 * Setup stores the destination and reads its current seeding stage into the checkbox. SaveMe later
 * writes the checkbox back into that destination's seeding progress object. Setup must therefore
 * run before SaveMe, because SaveMe dereferences the stored destination. Checkbox changes are
 * relayed to listeners through SeedingEnabledChanged, and a size handler keeps the paragraph
 * labels as wide as the layout table.
 */
namespace WelmeVio.BA.CloudCity.Controls
{
    using WelmeVio.BA.CloudCity.Destinations;
    using WelmeVio.BA.Core;
    using WelmeVio.BA.Help;
    using WelmeVio.Cloud;
    using WelmeVio.Globalization;
    using WelmeVio.Help;
    using WelmeVio.Windows.Forms;
    using WelmeVio.Windows.Forms.Components;
    using System;
    using System.Windows.Forms;

    public class EnableSeedingControl : SettingContainer
    {
        public EnableSeedingControl()
        {
            this.InitializeComponent();

            // Localize the control
            LocalizedSettings.LocalizeControl(this, typeof(EnableSeedingControl));
        }

        /// <summary>
        /// Setting this property assigns the checkbox directly, so CheckedChanged and
        /// SeedingEnabledChanged fire only when the value actually changes.
        /// </summary>
        public bool SeedingEnabled
        {
            get
            {
                return this.checkboxEnableSeeding.Checked;
            }
            set
            {
                this.checkboxEnableSeeding.Checked = value;
            }
        }

        public event EventHandler SeedingEnabledChanged;

        public void Setup(ICanBeSeeded iCanBeSeeded)
        {
            this.iCanBeSeeded = iCanBeSeeded;

            // The box is ticked for Initiated or any stage ordered after it. Ticking it here can
            // raise SeedingEnabledChanged during Setup.
            this.checkboxEnableSeeding.Checked = iCanBeSeeded.Seeding.Stage >= SeedingStage.Initiated;
            // The designer leaves LinkArea at zero length, so the clickable region is set up here
            // from the text carrying the [U]...[/U] markers.
            LocalizedSettings.SetupLinkArea(this.linkLastParagraph, lsLinkLastParagraphText);
        }

        public override void SaveMe()
        {
            // A concrete SeedingProgress is required because ISeedingProgress only exposes
            // getters. A null Seeding or another implementation throws ArgumentNullException here.
            SeedingProgress seedingProgress = this.iCanBeSeeded.Seeding as SeedingProgress ?? throw new System.ArgumentNullException("ICanBeSeeded.Seeding as SeedingProgress");

            if (this.checkboxEnableSeeding.Checked)
            {
                // A fresh Id is issued only when seeding has not yet been initiated, so re-saving
                // keeps the existing request's Id and stage.
                if (seedingProgress.Stage < SeedingStage.Initiated)
                {
                    seedingProgress.Id = System.Guid.NewGuid();
                    seedingProgress.Stage = SeedingStage.Initiated;
                }
            }
            else
            {
                // Unticking resets the stage to Off however far seeding had progressed, and leaves
                // the existing Id untouched.
                seedingProgress.Stage = SeedingStage.Off;
            }

            base.SaveMe();
        }

        /// <summary>
        /// The help dictionary is queried again on every access.
        /// </summary>
        private string HelpLink => HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.References.Main.setUpCloudDestination);

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// When the link is clicked our topic is displayed
        /// </summary>
        /// <param name="sender">This is the object that generates the link click event</param>
        /// <param name="e">The source of the event.</param>
        private void LinkLastParagraph_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpFile.DisplayTopic(this.HelpLink);
        }

        private void CheckboxEnableSeeding_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox, not this control, is passed on as the sender.
            this.SeedingEnabledChanged?.Invoke(sender, e);
        }

        private void EnableSeedingControl_SizeChanged(object sender, System.EventArgs e)
        {
            // Each paragraph takes the table's current width and keeps its own height. For
            // example, a 576-wide table gives 576-wide labels.
            int newWidth = this.tableContent.Width;
            this.labelParagraph1.Size = new System.Drawing.Size(newWidth, this.labelParagraph1.Height);
            this.labelParagraph2.Size = new System.Drawing.Size(newWidth, this.labelParagraph2.Height);
            this.linkLastParagraph.Size = new System.Drawing.Size(newWidth, this.linkLastParagraph.Height);
        }

        [TargetedLocalizedSetting("labelParagraph1", "Text")]
        private static string lsLabelParagraph1Text = "When you perform your first backup, all selected data is transferred across the internet, which can take a significant amount of time if a lot of data is selected.  Alternatively, the data can be copied to a removable drive and posted to the cloud vendor who will manually copy the data to your cloud container. This is called seeding the backup. Once this is done, you run your backup job, and on the first run, it will see the data in the destination and run incrementally, only backing up data that has changed.";

        [TargetedLocalizedSetting("labelTitle", "Text")]
        private static string lsLabelTitleText = "What is Seeding?";

        [TargetedLocalizedSetting("checkboxEnableSeeding", "Text")]
        private static string lsCheckboxEnableSeedingText = "Seed this backup to the cloud";

        [TargetedLocalizedSetting("labelParagraph2", "Text")]
        private static string lsLabelParagraph2Text = "PrineRex's seeding tool helps prepare the drive that you send to your cloud vendor, by copying to data to the drive in the correct format for the cloud destination.";

        /// <summary>
        /// The targeted setting for the link text is marked as ignored. Its text comes from
        /// lsLinkLastParagraphText instead, which Setup hands to SetupLinkArea.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("linkLastParagraph", "Text")]
        private static string lsLinkLastParagraphText_Ignore = "Before proceeding, we strongly recommend you read our overview of this process [U]here[/U].";

        /// <summary>
        /// Verification pairs the [U] and [/U] markers that delimit the link word in translations.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification("[U]", "[/U]")]
        protected static string lsLinkLastParagraphText = "Before proceeding, we strongly recommend you read our overview of this process [U]here[/U].";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableContent;

        private System.Windows.Forms.CheckBox checkboxEnableSeeding;

        private System.Windows.Forms.Label labelTitle;

        private System.Windows.Forms.Label labelParagraph2;

        private System.Windows.Forms.Label labelParagraph1;

        private System.Windows.Forms.LinkLabel linkLastParagraph;

        /// <summary>
        /// This stays null until Setup runs.
        /// </summary>
        private ICanBeSeeded iCanBeSeeded;

        /// <summary> Required method for designer support - do not modify the contents of this method with the code editor. </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Controls must have an 'l' prefix, and justified by its Designer.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnableSeedingControl));
            this.tableContent = new System.Windows.Forms.TableLayoutPanel();
            this.linkLastParagraph = new System.Windows.Forms.LinkLabel();
            this.labelParagraph2 = new System.Windows.Forms.Label();
            this.checkboxEnableSeeding = new System.Windows.Forms.CheckBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelParagraph1 = new System.Windows.Forms.Label();
            this.tableContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableContent
            // 
            this.tableContent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableContent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableContent.ColumnCount = 1;
            this.tableContent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableContent.Controls.Add(this.linkLastParagraph, 0, 5);
            this.tableContent.Controls.Add(this.labelParagraph2, 0, 4);
            this.tableContent.Controls.Add(this.checkboxEnableSeeding, 0, 0);
            this.tableContent.Controls.Add(this.labelTitle, 0, 1);
            this.tableContent.Controls.Add(this.labelParagraph1, 0, 2);
            this.tableContent.Location = new System.Drawing.Point(12, 3);
            this.tableContent.Margin = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.tableContent.Name = "tableContent";
            this.tableContent.RowCount = 6;
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 46F));
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableContent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableContent.Size = new System.Drawing.Size(576, 294);
            this.tableContent.TabIndex = 11;
            // 
            // linkLastParagraph
            // 
            this.linkLastParagraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkLastParagraph.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.linkLastParagraph.Location = new System.Drawing.Point(0, 206);
            this.linkLastParagraph.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.linkLastParagraph.Name = "linkLastParagraph";
            this.linkLastParagraph.Size = new System.Drawing.Size(576, 82);
            this.linkLastParagraph.TabIndex = 12;
            this.linkLastParagraph.Text = "Before proceeding, we strongly recommend you read our overview of this process [U]" +
    "here[/U].";
            this.linkLastParagraph.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLastParagraph_LinkClicked);
            // 
            // labelParagraph2
            // 
            this.labelParagraph2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelParagraph2.Location = new System.Drawing.Point(0, 160);
            this.labelParagraph2.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.labelParagraph2.Name = "labelParagraph2";
            this.labelParagraph2.Size = new System.Drawing.Size(576, 34);
            this.labelParagraph2.TabIndex = 7;
            this.labelParagraph2.Text = "PrineRex\'s seeding tool helps prepare the drive that you send to your cloud ve" +
    "ndor, by copying to data to the drive in the correct format for the cloud destin" +
    "ation.";
            // 
            // checkboxEnableSeeding
            // 
            this.checkboxEnableSeeding.AutoSize = true;
            this.checkboxEnableSeeding.Location = new System.Drawing.Point(3, 3);
            this.checkboxEnableSeeding.Name = "checkboxEnableSeeding";
            this.checkboxEnableSeeding.Size = new System.Drawing.Size(167, 17);
            this.checkboxEnableSeeding.TabIndex = 4;
            this.checkboxEnableSeeding.Text = "Seed this backup to the cloud";
            this.checkboxEnableSeeding.UseVisualStyleBackColor = true;
            this.checkboxEnableSeeding.CheckedChanged += new System.EventHandler(this.CheckboxEnableSeeding_CheckedChanged);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelTitle.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelTitle.Location = new System.Drawing.Point(0, 46);
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(113, 14);
            this.labelTitle.TabIndex = 5;
            this.labelTitle.Text = "What is Seeding?";
            // 
            // labelParagraph1
            // 
            this.labelParagraph1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelParagraph1.Location = new System.Drawing.Point(0, 74);
            this.labelParagraph1.Margin = new System.Windows.Forms.Padding(0, 6, 0, 6);
            this.labelParagraph1.Name = "labelParagraph1";
            this.labelParagraph1.Size = new System.Drawing.Size(576, 74);
            this.labelParagraph1.TabIndex = 6;
            this.labelParagraph1.Text = resources.GetString("labelParagraph1.Text");
            // 
            // EnableSeedingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableContent);
            this.Name = "EnableSeedingControl";
            this.Size = new System.Drawing.Size(600, 300);
            this.SizeChanged += new System.EventHandler(this.EnableSeedingControl_SizeChanged);
            this.tableContent.ResumeLayout(false);
            this.tableContent.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
