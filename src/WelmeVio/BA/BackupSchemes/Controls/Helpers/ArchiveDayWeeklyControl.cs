/*
 * Shows one caption and one weekday combo box for the day of weekly archives or media rotation.
 * SetCaption switches the caption. The control binds no setting of its own, so callers read and
 * write the chosen weekday through Value. A change of the combo box text sets HasChanged.
 */
#region using
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Data;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling.Controls;
using WelmeVio.BA.BackupSchemes;
#endregion using

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
    [SettingContext("Option section appearing for some schemes for portable destinations", "JS_schd_arch.jpg")]
    public sealed class ArchiveDayWeeklyControl : SettingContainer, ISaveLoadableEndPoint
    {
        /// <summary>
        /// Picks which caption SetCaption shows.
        /// </summary>
        public enum RotationMode
        {
            MediaOn,
            WeeklyArchivesOn
        }

        [LocalizedSetting()] static string lsPerformWeeklyArchivesOn = "Perform weekly archives on:";
        [LocalizedSetting()] static string lsRotateMediaOn = "Rotate media on:";
        
        /// <summary>
        /// Any other RotationMode value leaves the caption unchanged.
        /// </summary>
        public void SetCaption(RotationMode rotationMode)
        {
            switch (rotationMode)
            {
                case RotationMode.MediaOn:
                    lblCaption.Text = lsRotateMediaOn;
                    break;
                case RotationMode.WeeklyArchivesOn:
                    lblCaption.Text = lsPerformWeeklyArchivesOn;
                    break;
            }
        }
        
        public ArchiveDayWeeklyControl()
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(ArchiveDayWeeklyControl));
            // Runs after LocalizeControl, so the caption ends as the weekly-archive text whatever
            // localization did to the label.
            SetCaption(RotationMode.WeeklyArchivesOn);
        }

        /// <summary>
        /// No copy is kept here; the weekday lives only in the combo box.
        /// </summary>
        public DayOfWeek Value
        {
            get { return dayOfWeekCombobox1.Value; }
            set { dayOfWeekCombobox1.Value = value; }
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblCaption;
        private DayOfWeekCombobox dayOfWeekCombobox1;
        private System.ComponentModel.IContainer components = null;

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
            this.lblCaption = new System.Windows.Forms.Label();
            this.dayOfWeekCombobox1 = new DayOfWeekCombobox();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblCaption.Location = new System.Drawing.Point(0, 4);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(140, 13);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = lsPerformWeeklyArchivesOn;
            // 
            // dayOfWeekCombobox1
            // 
            this.dayOfWeekCombobox1.Location = new System.Drawing.Point(255, 0);
            this.dayOfWeekCombobox1.Name = "dayOfWeekCombobox1";
            this.dayOfWeekCombobox1.Size = new System.Drawing.Size(105, 21);
            this.dayOfWeekCombobox1.TabIndex = 1;
            this.dayOfWeekCombobox1.Value = System.DayOfWeek.Monday;
            this.dayOfWeekCombobox1.VisibleDays = new bool[] { true, true, true, true, true, true, true };
            this.dayOfWeekCombobox1.TextChanged += new System.EventHandler(this.dayOfWeekCombobox1_Changed);
            // 
            // ArchiveDayWeeklyControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.dayOfWeekCombobox1);
            this.Controls.Add(this.lblCaption);
            this.Name = "ArchiveDayWeeklyControl";
            this.Size = new System.Drawing.Size(460, 26);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Wired to the combo box's TextChanged event rather than to a selection event.
        /// </summary>
        private void dayOfWeekCombobox1_Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }
    } // class
} // namespace
