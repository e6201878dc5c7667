namespace WelmeVio.Scheduling.Occurrences.Simple.Controls
{
    partial class ArchiveMonthOccurrenceEditor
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
            this.monthsOfYearCheckboxList1 = new WelmeVio.Scheduling.Controls.MonthsOfYearCheckboxList();
            this.daysOfWeekCheckboxList1 = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
            this.radFirst = new System.Windows.Forms.RadioButton();
            this.radLast = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // monthsOfYearCheckboxList1
            // 
            this.monthsOfYearCheckboxList1.AllowCheckItems = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.monthsOfYearCheckboxList1.Location = new System.Drawing.Point(237, 0);
            this.monthsOfYearCheckboxList1.Name = "monthsOfYearCheckboxList1";
            this.monthsOfYearCheckboxList1.Size = new System.Drawing.Size(150, 240);
            this.monthsOfYearCheckboxList1.TabIndex = 0;
            this.monthsOfYearCheckboxList1.Value = new bool[12];
            this.monthsOfYearCheckboxList1.CheckChanged += new System.EventHandler(this.monthsOfYearCheckboxList1_CheckChanged);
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
            this.daysOfWeekCheckboxList1.Location = new System.Drawing.Point(73, 0);
            this.daysOfWeekCheckboxList1.Name = "daysOfWeekCheckboxList1";
            this.daysOfWeekCheckboxList1.Size = new System.Drawing.Size(85, 142);
            this.daysOfWeekCheckboxList1.TabIndex = 1;
            this.daysOfWeekCheckboxList1.Value = new bool[7];
            this.daysOfWeekCheckboxList1.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList1_CheckChanged);
            // 
            // radFirst
            // 
            this.radFirst.AutoSize = true;
            this.radFirst.Checked = true;
            this.radFirst.Location = new System.Drawing.Point(48, 167);
            this.radFirst.Name = "radFirst";
            this.radFirst.Size = new System.Drawing.Size(158, 17);
            this.radFirst.TabIndex = 2;
            this.radFirst.TabStop = true;
            this.radFirst.Text = "First active day of the month";
            this.radFirst.UseVisualStyleBackColor = true;
            this.radFirst.CheckedChanged += new System.EventHandler(this.radFirst_CheckedChanged);
            // 
            // radLast
            // 
            this.radLast.AutoSize = true;
            this.radLast.Location = new System.Drawing.Point(48, 191);
            this.radLast.Name = "radLast";
            this.radLast.Size = new System.Drawing.Size(159, 17);
            this.radLast.TabIndex = 3;
            this.radLast.Text = "Last active day of the month";
            this.radLast.UseVisualStyleBackColor = true;
            this.radLast.CheckedChanged += new System.EventHandler(this.radLast_CheckedChanged);
            // 
            // ArchiveMonthOccurrenceEditor
            // 
            this.Controls.Add(this.radLast);
            this.Controls.Add(this.radFirst);
            this.Controls.Add(this.daysOfWeekCheckboxList1);
            this.Controls.Add(this.monthsOfYearCheckboxList1);
            this.Name = "ArchiveMonthOccurrenceEditor";
            this.Size = new System.Drawing.Size(460, 512);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private WelmeVio.Scheduling.Controls.MonthsOfYearCheckboxList monthsOfYearCheckboxList1;
        private WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList daysOfWeekCheckboxList1;
        private System.Windows.Forms.RadioButton radFirst;
        private System.Windows.Forms.RadioButton radLast;
    }
}
