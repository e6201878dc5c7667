using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Scheduling.Controls;
namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    partial class WeekBasedOccurrenceEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private NumericUpDown numCycle;
        private NumericUpDown numOffset;
        private DateTimePicker dtpStart;
        private Label lblStartDate;
        private Label lblCycleLength;
        private Label lblOffset;
        private DaysOfWeekCheckboxList daysOfWeekCheckboxList1;
        private Label lblArchivedays;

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
            this.numCycle = new System.Windows.Forms.NumericUpDown();
            this.numOffset = new System.Windows.Forms.NumericUpDown();
            this.dtpStart = new System.Windows.Forms.DateTimePicker();
            this.lblStartDate = new System.Windows.Forms.Label();
            this.lblCycleLength = new System.Windows.Forms.Label();
            this.lblOffset = new System.Windows.Forms.Label();
            this.daysOfWeekCheckboxList1 = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
            this.lblArchivedays = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numCycle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // numCycle
            // 
            this.numCycle.Location = new System.Drawing.Point(81, 146);
            this.numCycle.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCycle.Name = "numCycle";
            this.numCycle.Size = new System.Drawing.Size(61, 20);
            this.numCycle.TabIndex = 1;
            this.numCycle.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCycle.ValueChanged += new System.EventHandler(this.numCycle_ValueChanged);
            // 
            // numOffset
            // 
            this.numOffset.Location = new System.Drawing.Point(81, 181);
            this.numOffset.Name = "numOffset";
            this.numOffset.Size = new System.Drawing.Size(61, 20);
            this.numOffset.TabIndex = 2;
            this.numOffset.ValueChanged += new System.EventHandler(this.numOffset_ValueChanged);
            // 
            // dtpStart
            // 
            this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStart.Location = new System.Drawing.Point(81, 215);
            this.dtpStart.Name = "dtpStart";
            this.dtpStart.Size = new System.Drawing.Size(91, 20);
            this.dtpStart.TabIndex = 3;
            this.dtpStart.Value = new System.DateTime(2006, 1, 1, 0, 0, 0, 0);
            this.dtpStart.ValueChanged += new System.EventHandler(this.dtpStart_ValueChanged);
            // 
            // lblStartDate
            // 
            this.lblStartDate.AutoSize = true;
            this.lblStartDate.Location = new System.Drawing.Point(-3, 219);
            this.lblStartDate.Name = "lblStartDate";
            this.lblStartDate.Size = new System.Drawing.Size(58, 13);
            this.lblStartDate.TabIndex = 12;
            this.lblStartDate.Text = "Start Date:";
            // 
            // lblCycleLength
            // 
            this.lblCycleLength.AutoSize = true;
            this.lblCycleLength.Location = new System.Drawing.Point(-3, 148);
            this.lblCycleLength.Name = "lblCycleLength";
            this.lblCycleLength.Size = new System.Drawing.Size(68, 13);
            this.lblCycleLength.TabIndex = 11;
            this.lblCycleLength.Text = "Cycle length:";
            // 
            // lblOffset
            // 
            this.lblOffset.AutoSize = true;
            this.lblOffset.Location = new System.Drawing.Point(-3, 183);
            this.lblOffset.Name = "lblOffset";
            this.lblOffset.Size = new System.Drawing.Size(38, 13);
            this.lblOffset.TabIndex = 10;
            this.lblOffset.Text = "Offset:";
            // 
            // daysOfWeekCheckboxList1
            // 
            this.daysOfWeekCheckboxList1.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList1.Location = new System.Drawing.Point(81, 0);
            this.daysOfWeekCheckboxList1.Name = "daysOfWeekCheckboxList1";
            this.daysOfWeekCheckboxList1.Size = new System.Drawing.Size(150, 141);
            this.daysOfWeekCheckboxList1.TabIndex = 0;
            this.daysOfWeekCheckboxList1.Value = new bool[7];
            this.daysOfWeekCheckboxList1.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList1_CheckChanged);
            // 
            // lblArchivedays
            // 
            this.lblArchivedays.AutoSize = true;
            this.lblArchivedays.Location = new System.Drawing.Point(-3, 0);
            this.lblArchivedays.Name = "lblArchivedays";
            this.lblArchivedays.Size = new System.Drawing.Size(65, 13);
            this.lblArchivedays.TabIndex = 16;
            this.lblArchivedays.Text = "Active days:";
            // 
            // WeekBasedOccurrenceEditor
            // 
            this.Controls.Add(this.lblArchivedays);
            this.Controls.Add(this.numCycle);
            this.Controls.Add(this.numOffset);
            this.Controls.Add(this.dtpStart);
            this.Controls.Add(this.lblStartDate);
            this.Controls.Add(this.lblCycleLength);
            this.Controls.Add(this.lblOffset);
            this.Controls.Add(this.daysOfWeekCheckboxList1);
            this.Name = "WeekBasedOccurrenceEditor";
            this.Size = new System.Drawing.Size(189, 250);
            ((System.ComponentModel.ISupportInitialize)(this.numCycle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
