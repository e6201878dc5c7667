namespace WelmeVio.PrineRex.Updates
{
    using System.Windows.Forms;

    using WelmeVio.Windows.Forms.Components;
    using WelmeVio.Windows.Forms.Components.BannerForm;

    partial class UpdateAvailableForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateAvailableForm));
            this.newVersionAvailablePanel = new System.Windows.Forms.Panel();
            this.newVersionDescriptionLabel = new System.Windows.Forms.Label();
            this.newVersionNoticeLabel = new System.Windows.Forms.Label();
            this.newVersionButton = new CortexButton();
            this.noUpdatesAvailablePanel = new System.Windows.Forms.Panel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.noUpdatesAvailableDescriptionLabel = new System.Windows.Forms.Label();
            this.noUpdatesAvailableLabel = new System.Windows.Forms.Label();
            this.newVersionAvailablePanel.SuspendLayout();
            this.noUpdatesAvailablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // newVersionAvailablePanel
            // 
            this.newVersionAvailablePanel.Controls.Add(this.newVersionDescriptionLabel);
            this.newVersionAvailablePanel.Controls.Add(this.newVersionNoticeLabel);
            this.newVersionAvailablePanel.Controls.Add(this.newVersionButton);
            this.newVersionAvailablePanel.Location = new System.Drawing.Point(10, 145);
            this.newVersionAvailablePanel.Name = "newVersionAvailablePanel";
            this.newVersionAvailablePanel.Size = new System.Drawing.Size(405, 95);
            this.newVersionAvailablePanel.TabIndex = 2007;
            this.newVersionAvailablePanel.Visible = false;
            // 
            // newVersionDescriptionLabel
            // 
            this.newVersionDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newVersionDescriptionLabel.Location = new System.Drawing.Point(50, 15);
            this.newVersionDescriptionLabel.Margin = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.newVersionDescriptionLabel.Name = "newVersionDescriptionLabel";
            this.newVersionDescriptionLabel.Size = new System.Drawing.Size(350, 80);
            this.newVersionDescriptionLabel.TabIndex = 11;
            this.newVersionDescriptionLabel.Text = "A newer version of PrineRex is available.  Click this button to download the " +
    "upgrade.";
            // 
            // newVersionNoticeLabel
            // 
            this.newVersionNoticeLabel.AutoSize = true;
            this.newVersionNoticeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newVersionNoticeLabel.ForeColor = System.Drawing.Color.DarkGreen;
            this.newVersionNoticeLabel.Location = new System.Drawing.Point(50, 0);
            this.newVersionNoticeLabel.Name = "newVersionNoticeLabel";
            this.newVersionNoticeLabel.Size = new System.Drawing.Size(134, 13);
            this.newVersionNoticeLabel.TabIndex = 12;
            this.newVersionNoticeLabel.Text = "A new version is available!";
            this.newVersionNoticeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // newVersionButton
            // 
            this.newVersionButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.newVersionButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.newVersionButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.newVersionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newVersionButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.newVersionButton.Image = ((System.Drawing.Image)(resources.GetObject("newVersionButton.Image")));
            this.newVersionButton.Location = new System.Drawing.Point(0, 0);
            this.newVersionButton.Name = "newVersionButton";
            this.newVersionButton.Size = new System.Drawing.Size(50, 50);
            this.newVersionButton.TabIndex = 7;
            this.newVersionButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.newVersionButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.newVersionButton.UseVisualStyleBackColor = true;
            // 
            // noUpdatesAvailablePanel
            // 
            this.noUpdatesAvailablePanel.Controls.Add(this.pictureBox3);
            this.noUpdatesAvailablePanel.Controls.Add(this.noUpdatesAvailableDescriptionLabel);
            this.noUpdatesAvailablePanel.Controls.Add(this.noUpdatesAvailableLabel);
            this.noUpdatesAvailablePanel.Location = new System.Drawing.Point(10, 40);
            this.noUpdatesAvailablePanel.Name = "noUpdatesAvailablePanel";
            this.noUpdatesAvailablePanel.Size = new System.Drawing.Size(405, 95);
            this.noUpdatesAvailablePanel.TabIndex = 2007;
            this.noUpdatesAvailablePanel.Visible = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::WelmeVio.PrineRex.icons.UpToDate;
            this.pictureBox3.Location = new System.Drawing.Point(0, 0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(50, 50);
            this.pictureBox3.TabIndex = 13;
            this.pictureBox3.TabStop = false;
            // 
            // noUpdatesAvailableDescriptionLabel
            // 
            this.noUpdatesAvailableDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.noUpdatesAvailableDescriptionLabel.Location = new System.Drawing.Point(50, 15);
            this.noUpdatesAvailableDescriptionLabel.Margin = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.noUpdatesAvailableDescriptionLabel.Name = "noUpdatesAvailableDescriptionLabel";
            this.noUpdatesAvailableDescriptionLabel.Size = new System.Drawing.Size(350, 80);
            this.noUpdatesAvailableDescriptionLabel.TabIndex = 11;
            this.noUpdatesAvailableDescriptionLabel.Text = "PrineRex has confirmed that your software is up to date. \r\n";
            // 
            // noUpdatesAvailableLabel
            // 
            this.noUpdatesAvailableLabel.AutoSize = true;
            this.noUpdatesAvailableLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.noUpdatesAvailableLabel.ForeColor = System.Drawing.Color.DarkGreen;
            this.noUpdatesAvailableLabel.Location = new System.Drawing.Point(50, 0);
            this.noUpdatesAvailableLabel.Name = "noUpdatesAvailableLabel";
            this.noUpdatesAvailableLabel.Size = new System.Drawing.Size(208, 13);
            this.noUpdatesAvailableLabel.TabIndex = 12;
            this.noUpdatesAvailableLabel.Text = "Your version of PrineRex is up to date";
            this.noUpdatesAvailableLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // UpdateAvailableForm
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok;
            this.ClientSize = new System.Drawing.Size(424, 290);
            this.Controls.Add(this.noUpdatesAvailablePanel);
            this.Controls.Add(this.newVersionAvailablePanel);
            this.Description = "Newer versions of PrineRex can be downloaded from this page";
            this.Name = "UpdateAvailableForm";
            this.ShowSmallTitlePanel = true;
            this.Text = "PrineRex - Updates";
            this.Title = "Check for updates";
            this.Controls.SetChildIndex(this.newVersionAvailablePanel, 0);
            this.Controls.SetChildIndex(this.noUpdatesAvailablePanel, 0);
            this.newVersionAvailablePanel.ResumeLayout(false);
            this.newVersionAvailablePanel.PerformLayout();
            this.noUpdatesAvailablePanel.ResumeLayout(false);
            this.noUpdatesAvailablePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Form Fields
        /// <summary>
        /// Defines the form title.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("Title")]
        private static string lsTitle = "Check for updates";

        /// <summary>
        /// Defines the form window title
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("Text")]
        private static string lsText = "PrineRex - Updates";

        /// <summary>
        /// Defines the form description.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("Description")]
        private static string lsDescription = "Newer versions of PrineRex can be downloaded from this page";

        /// <summary>
        /// Defines the default text for no-update available text.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("noUpdatesAvailableLabel", "Text")]
        private static string lsNoUpdatesAvailableLabelText = "Your version of PrineRex is up to date";

        /// <summary>
        /// Defines the default text for no-update available text.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("noUpdatesAvailableDescriptionLabel", "Text")]
        private static string lsNoUpdatesAvailableDescriptionLabelText = "PrineRex has confirmed that your software is up to date. \r\n";

        /// <summary>
        /// Defines the default text for update-is-available message.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("newVersionNoticeLabel", "Text")]
        private static string lsNewVersionNoticeLabelText = "A new version is available!";

        /// <summary>
        /// Defines the default text for update-is-available description.
        /// </summary>
        [WelmeVio.Globalization.TargetedLocalizedSetting("newVersionDescriptionLabel", "Text")]
        private static string lsNewVersionDescriptionLabelText = "A newer version of PrineRex is available.  Click this button to download the upgrade.";
        #endregion

        #region Control Fields
        private CortexButton newVersionButton;

        private Panel newVersionAvailablePanel;
        private Label newVersionDescriptionLabel;
        private Label newVersionNoticeLabel;
        private Panel noUpdatesAvailablePanel;
        private PictureBox pictureBox3;
        private Label noUpdatesAvailableDescriptionLabel;
        private Label noUpdatesAvailableLabel;
        #endregion
    }
}
