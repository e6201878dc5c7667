using System;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public partial class RunNowChooseDateDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.chkRunFuture = new System.Windows.Forms.CheckBox();
            this.lblText1 = new System.Windows.Forms.Label();
            this.lblRunFuture = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.txtReason = new System.Windows.Forms.TextBox();
            this.runNowChooseDateCalendarControl = new RunNowChooseDateCalendarControl();
            this.backupInstanceControl1 = new BackupInstanceControl();
            this.SuspendLayout();
            // 
            // chkRunFuture
            // 
            this.chkRunFuture.AutoSize = true;
            this.chkRunFuture.Checked = true;
            this.chkRunFuture.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRunFuture.Enabled = false;
            this.chkRunFuture.Location = new System.Drawing.Point(35, 170);
            this.chkRunFuture.Name = "chkRunFuture";
            this.chkRunFuture.Size = new System.Drawing.Size(286, 17);
            this.chkRunFuture.TabIndex = 15;
            this.chkRunFuture.Text = "Run the normal scheduled backup on this date as well.";
            this.chkRunFuture.UseVisualStyleBackColor = true;
            // 
            // lblText1
            // 
            this.lblText1.AutoSize = true;
            this.lblText1.ForeColor = System.Drawing.Color.Navy;
            this.lblText1.Location = new System.Drawing.Point(20, 70);
            this.lblText1.Name = "lblText1";
            this.lblText1.Size = new System.Drawing.Size(212, 13);
            this.lblText1.TabIndex = 0;
            this.lblText1.Text = "What sort of backup would you like to run?";
            // 
            // lblRunFuture
            // 
            this.lblRunFuture.AutoSize = true;
            this.lblRunFuture.Enabled = false;
            this.lblRunFuture.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblRunFuture.Location = new System.Drawing.Point(20, 150);
            this.lblRunFuture.Name = "lblRunFuture";
            this.lblRunFuture.Size = new System.Drawing.Size(137, 13);
            this.lblRunFuture.TabIndex = 14;
            this.lblRunFuture.Text = "Also run on scheduled date";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(35, 90);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(124, 17);
            this.radioButton1.TabIndex = 2007;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Rerun a past backup";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(35, 115);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(146, 17);
            this.radioButton2.TabIndex = 2008;
            this.radioButton2.Text = "Run a future backup now";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new System.Drawing.Point(35, 140);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(156, 17);
            this.radioButton3.TabIndex = 2009;
            this.radioButton3.Text = "Run a once off backup now";
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.Visible = false;
            this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
            // 
            // txtReason
            // 
            this.txtReason.Location = new System.Drawing.Point(400, 395);
            this.txtReason.Name = "txtReason";
            this.txtReason.Size = new System.Drawing.Size(100, 21);
            this.txtReason.TabIndex = 2010;
            this.txtReason.Visible = false;
            // 
            // runNowChooseDateCalendarControl
            // 
            this.runNowChooseDateCalendarControl.BackupScheme = null;
            this.runNowChooseDateCalendarControl.Location = new System.Drawing.Point(10, 205);
            this.runNowChooseDateCalendarControl.MaxDate = new System.DateTime(2101, 1, 31, 0, 0, 0, 0);
            this.runNowChooseDateCalendarControl.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.runNowChooseDateCalendarControl.Name = "runNowChooseDateCalendarControl";
            this.runNowChooseDateCalendarControl.SelectedRuntimeInstance = null;
            this.runNowChooseDateCalendarControl.Size = new System.Drawing.Size(488, 200);
            this.runNowChooseDateCalendarControl.TabIndex = 2011;
            this.runNowChooseDateCalendarControl.ValidDateSelected = false;
            this.runNowChooseDateCalendarControl.ValidDateSelectedChanged += new System.EventHandler(this.runNowChooseDateCalendarControl_ValidDateSelectedChanged);
            this.runNowChooseDateCalendarControl.Resize += new System.EventHandler(this.runNowChooseDateCalendarControl_Resize);
            // 
            // backupInstanceControl1
            // 
            this.backupInstanceControl1.AllowAutoResize = false;
            this.backupInstanceControl1.BackupInstance = null;
            this.backupInstanceControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backupInstanceControl1.Location = new System.Drawing.Point(15, 215);
            this.backupInstanceControl1.MinSize = 31;
            this.backupInstanceControl1.Name = "backupInstanceControl1";
            this.backupInstanceControl1.ResizeMargin = 0;
            this.backupInstanceControl1.ScrollLocked = false;
            this.backupInstanceControl1.Size = new System.Drawing.Size(405, 130);
            this.backupInstanceControl1.TabIndex = 2012;
            this.backupInstanceControl1.Visible = false;
            // 
            // RunNowChooseDateDialog
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OKCancel;
            this.ClientSize = new System.Drawing.Size(515, 449);
            this.Controls.Add(this.runNowChooseDateCalendarControl);
            this.Controls.Add(this.txtReason);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.lblRunFuture);
            this.Controls.Add(this.lblText1);
            this.Controls.Add(this.chkRunFuture);
            this.Controls.Add(this.backupInstanceControl1);
            this.Controls.Add(this.radioButton3);
            this.Description = "Select a past or future date to run now";
            this.Name = "RunNowChooseDateDialog";
            this.OKButtonText = "&Run";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Run now";
            this.Title = "Run a scheduled backup now";
            this.Controls.SetChildIndex(this.radioButton3, 0);
            this.Controls.SetChildIndex(this.backupInstanceControl1, 0);
            this.Controls.SetChildIndex(this.chkRunFuture, 0);
            this.Controls.SetChildIndex(this.lblText1, 0);
            this.Controls.SetChildIndex(this.lblRunFuture, 0);
            this.Controls.SetChildIndex(this.radioButton1, 0);
            this.Controls.SetChildIndex(this.radioButton2, 0);
            this.Controls.SetChildIndex(this.txtReason, 0);
            this.Controls.SetChildIndex(this.runNowChooseDateCalendarControl, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox chkRunFuture;
        private System.Windows.Forms.Label lblText1;
        private System.Windows.Forms.Label lblRunFuture;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.TextBox txtReason;
        private RunNowChooseDateCalendarControl runNowChooseDateCalendarControl;
        private BackupInstanceControl backupInstanceControl1;
    }
}
