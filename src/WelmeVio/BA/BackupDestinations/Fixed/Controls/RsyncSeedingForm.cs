/*
 * A banner dialog where the user picks a folder to seed Rsync backup data to. The chosen folder is
 * handed back through Path once Begin or Cancel is clicked. The localized strings are applied over
 * the designer's text when the form is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    public class RsyncSeedingForm : BannerForm
    {
        #region Localized Settings

        /// <summary>
        /// Each attribute names the control and property its string overrides. The default strings
        /// repeat the designer text.
        /// </summary>
        [TargetedLocalizedSettingAttribute(new string[] { "Title" })]
        private static string lsTitle = "Seed your Rsync backup";
        [TargetedLocalizedSettingAttribute(new string[] { "Text" })]
        private static string lsText = "PrineRex - Rsync";
        [TargetedLocalizedSettingAttribute(new string[] { "OKButtonText" })]
        private static string lsOKButtonText = "&Begin";
        [TargetedLocalizedSettingAttribute(new string[] { "helpLink1", "Text" })]
        private static string lsHelpLink1Text = "more information on seeding";
        [TargetedLocalizedSettingAttribute(new string[] { "label2", "Text" })]
        private static string lsLabel2Text = "Use this option to 'seed' your data to a USB HDD which can be physically transported to the data host and used to locally upload the data.\r\n";
        [TargetedLocalizedSettingAttribute(new string[] { "label1", "Text" })]
        private static string lsLabel1Text = "Select a seeding destination";
        [TargetedLocalizedSettingAttribute(new string[] { "textBoxWithBrowse1", "BrowseForText" })]
        private static string lsTextBoxWithBrowse1BrowseForText = "Select a destination";

        #endregion Localized Settings

        private System.ComponentModel.IContainer components;
        private TextBoxWithBrowse textBoxWithBrowse1;
        private Label label1;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label label2;
        private HelpLink helpLink1;

        string path;
        /// <summary>
        /// Path is set only when a banner button is clicked. Until then it keeps whatever value it
        /// was last given, null by default.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public RsyncSeedingForm()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because it works on the controls that
            // method creates.
            LocalizedSettings.LocalizeControl(this, typeof(RsyncSeedingForm));
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never assigns components, so it stays null and only
            // base.Dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The four controls sit in a FlowLayoutPanel, which places them in the order they are
        /// added. Their Location values are therefore overridden, and the 15-pixel left margins
        /// indent the box, note and link under label1.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxWithBrowse1 = new WelmeVio.Windows.Forms.TextBoxWithBrowse();
            this.label1 = new System.Windows.Forms.Label();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.helpLink1 = new WelmeVio.Windows.Forms.Components.HelpLink();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxWithBrowse1
            // 
            this.textBoxWithBrowse1.BrowseButtonIsShort = false;
            this.textBoxWithBrowse1.BrowseForText = "Select a destination";
            this.textBoxWithBrowse1.BrowseMode = WelmeVio.Windows.Forms.BrowseModeType.Folder;
            this.textBoxWithBrowse1.FileBrowseTitle = null;
            this.textBoxWithBrowse1.FileFilter = null;
            this.textBoxWithBrowse1.Location = new System.Drawing.Point(15, 16);
            this.textBoxWithBrowse1.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.textBoxWithBrowse1.Name = "textBoxWithBrowse1";
            this.textBoxWithBrowse1.Size = new System.Drawing.Size(357, 25);
            this.textBoxWithBrowse1.StartFolder = WelmeVio.IO.SpecialFolderType.MyComputer;
            this.textBoxWithBrowse1.TabIndex = 2007;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(141, 13);
            this.label1.TabIndex = 2008;
            this.label1.Text = "Select a seeding destination";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.label1);
            this.flowLayoutPanel2.Controls.Add(this.textBoxWithBrowse1);
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.helpLink1);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(15, 45);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(380, 130);
            this.flowLayoutPanel2.TabIndex = 2009;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(15, 44);
            this.label2.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(360, 26);
            this.label2.TabIndex = 2009;
            this.label2.Text = "Use this option to \'seed\' your data to a USB HDD which can be physically transpor" +
                "ted to the data host and used to locally upload the data.\r\n";
            // 
            // helpLink1
            // 
            this.helpLink1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpLink1.Location = new System.Drawing.Point(15, 73);
            this.helpLink1.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.helpLink1.Name = "helpLink1";
            this.helpLink1.Size = new System.Drawing.Size(160, 15);
            this.helpLink1.TabIndex = 2010;
            this.helpLink1.Text = "more information on seeding";
            this.helpLink1.Click += new System.EventHandler(this.helpLink1_Click);
            // 
            // RsyncSeedingForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok_Cancel;
            this.ClientSize = new System.Drawing.Size(410, 221);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Name = "RsyncSeedingForm";
            this.OKButtonText = "&Begin";
            this.ShowSmallTitlePanel = true;
            this.ShowSmallTitleSeparator = true;
            this.Text = "PrineRex - Rsync";
            this.Title = "Seed your Rsync backup";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.RsyncSeedingForm_OnButtonClicked);
            this.Controls.SetChildIndex(this.flowLayoutPanel2, 0);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void helpLink1_Click(object sender, EventArgs e)
        {
            // This opens the help topic stored under the remote-host destination key of the help
            // dictionary.
            HelpFile.DisplayTopic(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.remoteHost));
        }

        /// <summary>
        /// Only the Ok and Cancel buttons change path here. Any other banner button leaves it as it
        /// was.
        /// </summary>
        private void RsyncSeedingForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
        {
            // Cancel clears Path, so callers can treat an empty Path as no selection.
            if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Cancel)
            {
                this.path = string.Empty;
            }

            // Begin (OK) copies the text box as typed. Nothing checks here that the folder
            // exists or that the text is not empty.
            if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.Ok)
            {
                this.path = this.textBoxWithBrowse1.Text;
            }
        }

    }
}
