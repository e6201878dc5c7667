using System;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.BA.WebServices;
using WelmeVio.PrineRex.UI.Popups;

namespace WelmeVio.PrineRex.Diagnostics.UI
{
    partial class ExceptionPopup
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionPopup));
            this.contentPanel = new System.Windows.Forms.Panel();
            this.chkIncludeDiagnostics = new System.Windows.Forms.CheckBox();
            this.sendingInfoLinkLabel = new System.Windows.Forms.LinkLabel();
            this.dockingPanel = new WelmeVio.Windows.Forms.Components.AutosizingSettingContainer();
            this.messageTextBox = new System.Windows.Forms.TextBox();
            this.messageDescriptionLabel = new System.Windows.Forms.Label();
            this.errorLabel = new WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize(this.components);
            this.topPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.newVersionPanel = new System.Windows.Forms.Panel();
            this.newVersionDescriptionLabel = new System.Windows.Forms.Label();
            this.newVersionNoticeLabel = new System.Windows.Forms.Label();
            this.newVersionButton = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.verticalAutoResizeProvider1 = new WelmeVio.Windows.Forms.Components.VerticalAutoResizeProvider();
            this.contentPanel.SuspendLayout();
            this.dockingPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.newVersionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlContent
            // 
            this.pnlContent.Size = new System.Drawing.Size(411, 288);
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = System.Drawing.Color.White;
            this.contentPanel.Controls.Add(this.chkIncludeDiagnostics);
            this.contentPanel.Controls.Add(this.sendingInfoLinkLabel);
            this.contentPanel.Controls.Add(this.dockingPanel);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 93);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(411, 288);
            this.contentPanel.TabIndex = 2006;
            // 
            // chkIncludeDiagnostics
            // 
            this.chkIncludeDiagnostics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chkIncludeDiagnostics.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkIncludeDiagnostics.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkIncludeDiagnostics.Location = new System.Drawing.Point(10, 185);
            this.chkIncludeDiagnostics.Name = "chkIncludeDiagnostics";
            this.chkIncludeDiagnostics.Size = new System.Drawing.Size(393, 33);
            this.chkIncludeDiagnostics.TabIndex = 14;
            this.chkIncludeDiagnostics.Text = "Submit system diagnostics with your query (Required)";
            this.chkIncludeDiagnostics.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkIncludeDiagnostics.UseVisualStyleBackColor = true;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.chkIncludeDiagnostics, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.chkIncludeDiagnostics, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.chkIncludeDiagnostics, 0);
            this.chkIncludeDiagnostics.CheckedChanged += new System.EventHandler(this.chkIncludeDiagnostics_CheckedChanged);
            // 
            // sendingInfoLinkLabel
            // 
            this.sendingInfoLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendingInfoLinkLabel.AutoSize = true;
            this.sendingInfoLinkLabel.Location = new System.Drawing.Point(286, 269);
            this.sendingInfoLinkLabel.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.sendingInfoLinkLabel.Name = "sendingInfoLinkLabel";
            this.sendingInfoLinkLabel.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.sendingInfoLinkLabel.Size = new System.Drawing.Size(117, 13);
            this.sendingInfoLinkLabel.TabIndex = 1;
            this.sendingInfoLinkLabel.TabStop = true;
            this.sendingInfoLinkLabel.Text = "What am I sending?";
            this.sendingInfoLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.sendingInfoLinkLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.sendingInfoLinkLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.sendingInfoLinkLabel, 0);
            this.sendingInfoLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.sendingInfoLinkLabel_LinkClicked);
            // 
            // dockingPanel
            // 
            this.dockingPanel.AllowAutoResize = true;
            this.dockingPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dockingPanel.AutoSize = true;
            this.dockingPanel.Controls.Add(this.messageTextBox);
            this.dockingPanel.Controls.Add(this.messageDescriptionLabel);
            this.dockingPanel.Controls.Add(this.errorLabel);
            this.dockingPanel.Controls.Add(this.topPanel);
            this.dockingPanel.Controls.Add(this.newVersionPanel);
            this.dockingPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dockingPanel.Location = new System.Drawing.Point(10, 5);
            this.dockingPanel.MinSize = 31;
            this.dockingPanel.Name = "dockingPanel";
            this.dockingPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 25);
            this.dockingPanel.ResizeMargin = 15;
            this.dockingPanel.ScrollLocked = false;
            this.dockingPanel.Size = new System.Drawing.Size(393, 199);
            this.dockingPanel.TabIndex = 3;
            this.dockingPanel.AutoResize += new System.EventHandler(this.dockingPanel_AutoResize);
            // 
            // messageTextBox
            // 
            this.messageTextBox.AcceptsReturn = true;
            this.messageTextBox.AcceptsTab = true;
            this.messageTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.messageTextBox.Location = new System.Drawing.Point(0, 124);
            this.messageTextBox.Multiline = true;
            this.messageTextBox.Name = "messageTextBox";
            this.messageTextBox.Size = new System.Drawing.Size(393, 50);
            this.messageTextBox.TabIndex = 2;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.messageTextBox, true);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.messageTextBox, 30);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.messageTextBox, 50);
            // 
            // messageDescriptionLabel
            // 
            this.messageDescriptionLabel.AutoSize = true;
            this.messageDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.messageDescriptionLabel.ForeColor = System.Drawing.Color.DarkBlue;
            this.messageDescriptionLabel.Location = new System.Drawing.Point(0, 111);
            this.messageDescriptionLabel.MaximumSize = new System.Drawing.Size(360, 0);
            this.messageDescriptionLabel.Name = "messageDescriptionLabel";
            this.messageDescriptionLabel.Size = new System.Drawing.Size(323, 13);
            this.messageDescriptionLabel.TabIndex = 0;
            this.messageDescriptionLabel.Text = "Please let us know what you were doing when the error occurred.";
            this.messageDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.messageDescriptionLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.messageDescriptionLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.messageDescriptionLabel, 0);
            // 
            // errorLabel
            // 
            this.errorLabel.Autoresize = true;
            this.errorLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.errorLabel.Location = new System.Drawing.Point(0, 101);
            this.errorLabel.Marginh = 10;
            this.errorLabel.MinimumHeight = 0;
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(393, 10);
            this.errorLabel.TabIndex = 0;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.errorLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.errorLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.errorLabel, 0);
            this.errorLabel.DoubleClick += new System.EventHandler(this.errorLabel_DoubleClick);
            // 
            // topPanel
            // 
            this.topPanel.AutoSize = true;
            this.topPanel.Controls.Add(this.label1);
            this.topPanel.Controls.Add(this.label2);
            this.topPanel.Controls.Add(this.txtEmail);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 53);
            this.topPanel.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.topPanel.Name = "topPanel";
            this.topPanel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.topPanel.Size = new System.Drawing.Size(393, 48);
            this.topPanel.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Email address";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.label1, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.label1, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.label1, 0);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.DimGray;
            this.label2.Location = new System.Drawing.Point(81, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(194, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "(we do not always reply to exceptions)";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.label2, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.label2, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.label2, 0);
            // 
            // txtEmail
            // 
            this.txtEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEmail.Location = new System.Drawing.Point(3, 24);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(280, 21);
            this.txtEmail.TabIndex = 11;
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.txtEmail, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.txtEmail, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.txtEmail, 0);
            // 
            // newVersionPanel
            // 
            this.newVersionPanel.AutoSize = true;
            this.newVersionPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.newVersionPanel.Controls.Add(this.newVersionDescriptionLabel);
            this.newVersionPanel.Controls.Add(this.newVersionNoticeLabel);
            this.newVersionPanel.Controls.Add(this.newVersionButton);
            this.newVersionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.newVersionPanel.Location = new System.Drawing.Point(0, 0);
            this.newVersionPanel.Name = "newVersionPanel";
            this.newVersionPanel.Size = new System.Drawing.Size(393, 53);
            this.newVersionPanel.TabIndex = 13;
            this.newVersionPanel.Visible = false;
            // 
            // newVersionDescriptionLabel
            // 
            this.newVersionDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newVersionDescriptionLabel.Location = new System.Drawing.Point(50, 15);
            this.newVersionDescriptionLabel.Margin = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.newVersionDescriptionLabel.Name = "newVersionDescriptionLabel";
            this.newVersionDescriptionLabel.Size = new System.Drawing.Size(300, 38);
            this.newVersionDescriptionLabel.TabIndex = 11;
            this.newVersionDescriptionLabel.Text = "A newer version of PrineRex is available, that might fix your problem.  Click" +
    " this button to download the upgrade.";
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.newVersionDescriptionLabel, true);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.newVersionDescriptionLabel, 10);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.newVersionDescriptionLabel, 0);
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
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeEnabled(this.newVersionNoticeLabel, false);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMargin(this.newVersionNoticeLabel, 0);
            this.verticalAutoResizeProvider1.SetVerticalAutoResizeMinimumHeight(this.newVersionNoticeLabel, 0);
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
            this.newVersionButton.Click += new System.EventHandler(this.newVersionButton_Click);
            // 
            // ExceptionPopup
            // 
            this.AutoSize = true;
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OkCancel;
            this.ClientSize = new System.Drawing.Size(411, 417);
            this.Controls.Add(this.contentPanel);
            this.Description = "Please submit this error to help us improve PrineRex";
            this.MinimumSize = new System.Drawing.Size(376, 380);
            this.Name = "ExceptionPopup";
            this.OKButtonText = "&Send";
            this.Text = "PrineRex - Error";
            this.Title = "Exception occurred ";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.ExceptionPopup_OnButtonClicked);
            this.Controls.SetChildIndex(this.pnlContent, 0);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.dockingPanel.ResumeLayout(false);
            this.dockingPanel.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.newVersionPanel.ResumeLayout(false);
            this.newVersionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.verticalAutoResizeProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private CortexButton newVersionButton;
        private Label newVersionNoticeLabel;
        private Label newVersionDescriptionLabel;
        private VerticalAutoResizeProvider verticalAutoResizeProvider1;
        private Panel newVersionPanel;
        private Label label2;
        private Panel contentPanel;
        private LabelWithVerticalAutosize errorLabel;
        private LinkLabel sendingInfoLinkLabel;
        private TextBox messageTextBox;
        private Label messageDescriptionLabel;
        private AutosizingSettingContainer dockingPanel;
        private TextBox txtEmail;
        private FlowLayoutPanel topPanel;
        private Label label1;
        private CheckBox chkIncludeDiagnostics;
    }
}
