using System;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public sealed partial class SingleInstanceStoreControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.chkSingleInstanceStore = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkSingleInstanceStore
            // 
            this.chkSingleInstanceStore.AutoSize = true;
            this.chkSingleInstanceStore.Checked = true;
            this.chkSingleInstanceStore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSingleInstanceStore.Location = new System.Drawing.Point(35, 45);
            this.chkSingleInstanceStore.Name = "chkSingleInstanceStore";
            this.chkSingleInstanceStore.Size = new System.Drawing.Size(164, 17);
            this.chkSingleInstanceStore.TabIndex = 1;
            this.chkSingleInstanceStore.Text = "Use the single instance store";
            this.chkSingleInstanceStore.UseVisualStyleBackColor = true;
            this.chkSingleInstanceStore.CheckedChanged += new System.EventHandler(this.chkSingleInstanceStore_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(35, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(437, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "Turn on the single instance store so that only one copy of each unique file is stored.";
            // 
            // SingleInstanceStoreControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkSingleInstanceStore);
            this.Controls.Add(this.label1);
            this.Expanded = true;
            this.Name = "SingleInstanceStoreControl";
            this.PositionPriority = WelmeVio.Windows.Forms.Components.PositionPriority.Low;
            this.Size = new System.Drawing.Size(491, 95);
            this.TitleText = "Single instance store";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.chkSingleInstanceStore, 0);
            this.Controls.SetChildIndex(this.titlePanel, 0);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chkSingleInstanceStore;
        private System.Windows.Forms.Label label1;

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute("chkSingleInstanceStore", "Text")]
        private static string lsChkSingleInstanceStoreText = "Use the single instance store";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute("label1", "Text")]
        private static string lsLabel1Text = "Turn on the single instance store so that only one copy of each unique file is stored.";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute("TitleText")]
        private static string lsTitleText = "Single instance store";
        #endregion
    }
}
