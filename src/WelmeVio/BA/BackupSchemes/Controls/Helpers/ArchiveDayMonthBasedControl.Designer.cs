namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
    partial class ArchiveDayMonthBasedControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.checkBoxPerform = new System.Windows.Forms.CheckBox();
			this.cboLast = new WelmeVio.Scheduling.Controls.DayOfWeekCombobox();
			this.cboFirst = new WelmeVio.Scheduling.Controls.DayOfWeekCombobox();
			this.radLastNthDay = new System.Windows.Forms.RadioButton();
			this.radLastSpecific = new System.Windows.Forms.RadioButton();
			this.radDayNumberOfMonth = new System.Windows.Forms.RadioButton();
			this.radFirstSpecific = new System.Windows.Forms.RadioButton();
			this.numericUpDown_DayNumber = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown_LastNthDay = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_DayNumber)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_LastNthDay)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxPerform
			// 
			this.checkBoxPerform.AutoSize = true;
			this.checkBoxPerform.ForeColor = System.Drawing.Color.DarkBlue;
			this.checkBoxPerform.Location = new System.Drawing.Point(0, 0);
			this.checkBoxPerform.Name = "checkBoxPerform";
			this.checkBoxPerform.Size = new System.Drawing.Size(131, 17);
			this.checkBoxPerform.TabIndex = 20;
			this.checkBoxPerform.Text = "checkBoxPerform TBD";
			this.checkBoxPerform.UseVisualStyleBackColor = true;
			this.checkBoxPerform.CheckedChanged += new System.EventHandler(this.checkBoxPerform_CheckedChanged);
			// 
			// cboLast
			// 
			this.cboLast.Location = new System.Drawing.Point(254, 92);
			this.cboLast.Name = "cboLast";
			this.cboLast.Size = new System.Drawing.Size(105, 21);
			this.cboLast.TabIndex = 5;
			this.cboLast.Value = System.DayOfWeek.Monday;
			this.cboLast.VisibleDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
			this.cboLast.SelectedIndexChanged += new System.EventHandler(this.somethingChanged);
			// 
			// cboFirst
			// 
			this.cboFirst.Location = new System.Drawing.Point(254, 44);
			this.cboFirst.Name = "cboFirst";
			this.cboFirst.Size = new System.Drawing.Size(105, 21);
			this.cboFirst.TabIndex = 2;
			this.cboFirst.Value = System.DayOfWeek.Monday;
			this.cboFirst.VisibleDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
			this.cboFirst.SelectedIndexChanged += new System.EventHandler(this.somethingChanged);
			// 
			// radLastNthDay
			// 
			this.radLastNthDay.AutoSize = true;
			this.radLastNthDay.Location = new System.Drawing.Point(14, 117);
			this.radLastNthDay.Name = "radLastNthDay";
			this.radLastNthDay.Size = new System.Drawing.Size(14, 13);
			this.radLastNthDay.TabIndex = 6;
			this.radLastNthDay.UseVisualStyleBackColor = true;
			this.radLastNthDay.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
			// 
			// radLastSpecific
			// 
			this.radLastSpecific.AutoSize = true;
			this.radLastSpecific.Location = new System.Drawing.Point(14, 94);
			this.radLastSpecific.Name = "radLastSpecific";
			this.radLastSpecific.Size = new System.Drawing.Size(14, 13);
			this.radLastSpecific.TabIndex = 4;
			this.radLastSpecific.UseVisualStyleBackColor = true;
			this.radLastSpecific.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
			// 
			// radDayNumberOfMonth
			// 
			this.radDayNumberOfMonth.AutoSize = true;
			this.radDayNumberOfMonth.Location = new System.Drawing.Point(14, 71);
			this.radDayNumberOfMonth.Name = "radDayNumberOfMonth";
			this.radDayNumberOfMonth.Size = new System.Drawing.Size(14, 13);
			this.radDayNumberOfMonth.TabIndex = 3;
			this.radDayNumberOfMonth.UseVisualStyleBackColor = true;
			this.radDayNumberOfMonth.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
			// 
			// radFirstSpecific
			// 
			this.radFirstSpecific.AutoSize = true;
			this.radFirstSpecific.Checked = true;
			this.radFirstSpecific.Location = new System.Drawing.Point(14, 48);
			this.radFirstSpecific.Name = "radFirstSpecific";
			this.radFirstSpecific.Size = new System.Drawing.Size(14, 13);
			this.radFirstSpecific.TabIndex = 1;
			this.radFirstSpecific.TabStop = true;
			this.radFirstSpecific.UseVisualStyleBackColor = true;
			this.radFirstSpecific.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
			// 
			// numericUpDown_DayNumber
			// 
			this.numericUpDown_DayNumber.Location = new System.Drawing.Point(254, 68);
			this.numericUpDown_DayNumber.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
			this.numericUpDown_DayNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDown_DayNumber.Name = "numericUpDown_DayNumber";
			this.numericUpDown_DayNumber.Size = new System.Drawing.Size(53, 21);
			this.numericUpDown_DayNumber.TabIndex = 21;
			this.numericUpDown_DayNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDown_DayNumber.ValueChanged += new System.EventHandler(this.somethingChanged);
			// 
			// numericUpDown_LastNthDay
			// 
			this.numericUpDown_LastNthDay.Location = new System.Drawing.Point(254, 116);
			this.numericUpDown_LastNthDay.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
			this.numericUpDown_LastNthDay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDown_LastNthDay.Name = "numericUpDown_LastNthDay";
			this.numericUpDown_LastNthDay.Size = new System.Drawing.Size(53, 21);
			this.numericUpDown_LastNthDay.TabIndex = 22;
			this.numericUpDown_LastNthDay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDown_LastNthDay.ValueChanged += new System.EventHandler(this.somethingChanged);
			// 
			// ArchiveDayMonthBasedControl
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.numericUpDown_LastNthDay);
			this.Controls.Add(this.numericUpDown_DayNumber);
			this.Controls.Add(this.checkBoxPerform);
			this.Controls.Add(this.cboLast);
			this.Controls.Add(this.cboFirst);
			this.Controls.Add(this.radLastNthDay);
			this.Controls.Add(this.radLastSpecific);
			this.Controls.Add(this.radDayNumberOfMonth);
			this.Controls.Add(this.radFirstSpecific);
			this.Name = "ArchiveDayMonthBasedControl";
			this.Size = new System.Drawing.Size(463, 145);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_DayNumber)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_LastNthDay)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown numericUpDown_DayNumber;
        private System.Windows.Forms.NumericUpDown numericUpDown_LastNthDay;
        private Scheduling.Controls.QuarterCombobox quarterCombobox;
        private Scheduling.Controls.MonthOfYearCombobox monthOfYearCombobox;
		FrequencyType frequencyType;
		SchOptArchiveDay2.SchOptIndividualArchiveDay setting;

		private System.Windows.Forms.CheckBox checkBoxPerform;
		private Scheduling.Controls.DayOfWeekCombobox cboLast;
		private Scheduling.Controls.DayOfWeekCombobox cboFirst;
		private System.Windows.Forms.RadioButton radLastNthDay;
		private System.Windows.Forms.RadioButton radLastSpecific;
		private System.Windows.Forms.RadioButton radDayNumberOfMonth;
		private System.Windows.Forms.RadioButton radFirstSpecific;
    }
}
