using WelmeVio.Scheduling.Controls;

namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    partial class WeekBasedDaysInMonthEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList daysOfWeekCheckboxList1;
        private WelmeVio.Scheduling.Controls.WeeksOfMonthCheckboxList weeksOfMonthCheckboxList1;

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
            this.daysOfWeekCheckboxList1 = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
            this.weeksOfMonthCheckboxList1 = new WelmeVio.Scheduling.Controls.WeeksOfMonthCheckboxList();
            this.SuspendLayout();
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
            this.daysOfWeekCheckboxList1.Location = new System.Drawing.Point(53, 3);
            this.daysOfWeekCheckboxList1.Name = "daysOfWeekCheckboxList1";
            this.daysOfWeekCheckboxList1.Size = new System.Drawing.Size(125, 150);
            this.daysOfWeekCheckboxList1.TabIndex = 0;
            this.daysOfWeekCheckboxList1.Value = new bool[7];
            this.daysOfWeekCheckboxList1.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList1_CheckChanged);
            // 
            // weeksOfMonthCheckboxList1
            // 
            this.weeksOfMonthCheckboxList1.AllowCheckWeeks = new bool[] {
        true,
        true,
        true,
        true,
        true};
            this.weeksOfMonthCheckboxList1.Location = new System.Drawing.Point(212, 3);
            this.weeksOfMonthCheckboxList1.Name = "weeksOfMonthCheckboxList1";
            this.weeksOfMonthCheckboxList1.Size = new System.Drawing.Size(108, 124);
            this.weeksOfMonthCheckboxList1.TabIndex = 1;
            this.weeksOfMonthCheckboxList1.Value = new bool[5];
            this.weeksOfMonthCheckboxList1.CheckChanged += new System.EventHandler(this.weeksOfMonthCheckboxList1_CheckChanged);
            // 
            // WeekBasedDaysInMonthEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.weeksOfMonthCheckboxList1);
            this.Controls.Add(this.daysOfWeekCheckboxList1);
            this.Name = "WeekBasedDaysInMonthEditor";
            this.Size = new System.Drawing.Size(393, 175);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
