/*
 * Provides a Windows Forms settings page for the four integer parameters of a StressEngine: report
 * log length, number of steps, progress notifications per step and wait time in milliseconds.
 * LoadMe copies the engine's values into the spinners, and SaveMe writes them back. Every spinner
 * change recomputes the estimated run time, shown in red, and marks the page as changed. The label
 * texts are kept as static strings tied to control names and are applied to the built controls
 * right after InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines.Stress;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.Stress.Controls
{
    [IgnoreLocalizedSettings]
    public class StressEngineParametersControl : AutosizingSettingContainer
    {
        /// <summary>
        /// Engine whose parameters the page reads and writes; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private StressEngine setting;
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label lblDuration;
        private NumericUpDown numLogSize;
        private NumericUpDown numSteps;
        private NumericUpDown numProgress;
        private NumericUpDown numWaitTime;
        private Label label8;
        private Label label9;

        /// <summary>
        /// Each of these strings is tied by its attribute to a control name and property, here
        /// label1's Text. Each holds the same text the designer sets, so the page reads correctly
        /// before localization replaces it.
        /// </summary>
        [TargetedLocalizedSetting(new string[] { "label1", "Text" })]
        protected static string lsLabel1Text = "Size of log:";

        [TargetedLocalizedSetting(new string[] { "label2", "Text" })]
        protected static string lsLabel2Text = "Number of steps in activity";

        [TargetedLocalizedSetting(new string[] { "label3", "Text" })]
        protected static string lsLabel3Text = "Number of progress notifications per step";

        [TargetedLocalizedSetting(new string[] { "label4", "Text" })]
        protected static string lsLabel4Text = "The Original Log section of the DataSection in the report is a list of floating point numbers. This parameter controls how many numbers are in this list. This is a fast way of simulating large log files.";

        [TargetedLocalizedSetting(new string[] { "label5", "Text" })]
        protected static string lsLabel5Text = "This controls the number of steps in the backup job, each time it is run. Increase this number to stress test the activity server.";

        [TargetedLocalizedSetting(new string[] { "label6", "Text" })]
        protected static string lsLabel6Text = "This controls the number of progress notifications in each step of the backup job. Increase this number to stress test the activity server.";

        [TargetedLocalizedSetting(new string[] { "label7", "Text" })]
        protected static string lsLabel7Text = "Based on your parameters, the backup job will take approximately:";

        [TargetedLocalizedSetting(new string[] { "label8", "Text" })]
        protected static string lsLabel8Text = "This controls the amount of time (in milliseconds) to wait in between activity progress notifications. Increase this to increase the overall time taken to do the backup.";

        [TargetedLocalizedSetting(new string[] { "label9", "Text" })]
        protected static string lsLabel9Text = "Wait time between progress notifications";

        /// <summary>
        /// This overload leaves the engine unset, so LoadMe and SaveMe need the engine overload.
        /// </summary>
        public StressEngineParametersControl()
        {
            InitializeComponent();
            // Localization must follow InitializeComponent, since the strings target controls such
            // as label1 that only exist once InitializeComponent has created them.
            LocalizedSettings.LocalizeControl(this, typeof(StressEngineParametersControl));
        }

        public StressEngineParametersControl(StressEngine engine)
        {
            setting = engine;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(StressEngineParametersControl));
        }

        public override void LoadMe()
        {
            base.LoadMe();
            // Values come from the engine into the spinners, and each assignment fires
            // ValueChanged, which sets HasChanged as well; a stored value outside a spinner's
            // Minimum to Maximum range throws here.
            numLogSize.Value = (decimal)this.setting.ReportLogLength;
            numProgress.Value = (decimal)this.setting.ProgressUpdatesPerStep;
            numSteps.Value = (decimal)this.setting.NumSteps;
            numWaitTime.Value = (decimal)this.setting.SleepTime;
            UpdateTimeEstimate();
        }

        public override void SaveMe()
        {
            base.SaveMe();
            // The spinners hold whole numbers only, so casting the decimals back to int loses
            // nothing.
            this.setting.ReportLogLength = (int)numLogSize.Value;
            this.setting.ProgressUpdatesPerStep = (int)numProgress.Value;
            this.setting.NumSteps = (int)numSteps.Value;
            this.setting.SleepTime = (int)numWaitTime.Value;
        }

        /// <summary>
        /// The spinner ranges keep the product within int. At most 100 steps (numSteps keeps the
        /// default Maximum), 1000 notifications and 1000 ms give 100000000 ms, about 27.8 hours. A
        /// wait of 0 ms gives an estimate of 00:00:00.
        /// </summary>
        private void UpdateTimeEstimate()
        {
            // Steps, notifications per step and milliseconds of wait multiply into total
            // milliseconds; for example, 10 steps times 100 notifications times 500 ms gives
            // 500000 ms, which displays as 00:08:20.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, (int)(numSteps.Value * numProgress.Value * numWaitTime.Value));
            string durationText = ts.ToString();
            // TimeSpan.ToString appends fractional seconds when they are nonzero, so the text is
            // cut to ten characters; a span of a day or more loses its tail the same way.
            if (durationText.Length > 10)
            {
                durationText = durationText.Substring(0, 10);
            }
            lblDuration.Text = durationText;
        }

        /// <summary>
        /// Log size does not enter the estimate, but every value change refreshes the label and
        /// flags the page as changed so the new value gets saved.
        /// </summary>
        private void numLogSize_ValueChanged(object sender, EventArgs e)
        {
            UpdateTimeEstimate();
            base.HasChanged = true;
        }

        private void numSteps_ValueChanged(object sender, EventArgs e)
        {
            UpdateTimeEstimate();
            base.HasChanged = true;
        }

        private void numProgress_ValueChanged(object sender, EventArgs e)
        {
            UpdateTimeEstimate();
            base.HasChanged = true;
        }

        private void numWaitTime_ValueChanged(object sender, EventArgs e)
        {
            UpdateTimeEstimate();
            base.HasChanged = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the labels and spinners. The ranges set here are log size 1 to 10000,
        /// steps from 1 up, notifications 1 to 1000 and wait 0 to 1000 ms, and each spinner starts
        /// at its minimum. BeginInit and EndInit bracket the spinner setup so Minimum, Maximum and
        /// Value are applied together. Each ValueChanged handler is attached only after that
        /// spinner's initial Value is set. The placeholder duration text is replaced by the first
        /// UpdateTimeEstimate call.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.lblDuration = new Label();
            this.numLogSize = new NumericUpDown();
            this.numSteps = new NumericUpDown();
            this.numProgress = new NumericUpDown();
            this.numWaitTime = new NumericUpDown();
            this.label8 = new Label();
            this.label9 = new Label();
            ((ISupportInitialize)this.numLogSize).BeginInit();
            ((ISupportInitialize)this.numSteps).BeginInit();
            ((ISupportInitialize)this.numProgress).BeginInit();
            ((ISupportInitialize)this.numWaitTime).BeginInit();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(71, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Size of log:";
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(13, 98);
            this.label2.Name = "label2";
            this.label2.Size = new Size(158, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Number of steps in activity";
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label3.Location = new Point(13, 169);
            this.label3.Name = "label3";
            this.label3.Size = new Size(240, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Number of progress notifications per step";
            this.label4.Location = new Point(32, 35);
            this.label4.Name = "label4";
            this.label4.Size = new Size(443, 40);
            this.label4.TabIndex = 3;
            this.label4.Text = "The Original Log section of the DataSection in the report is a list of floating point numbers. This parameter controls how many numbers are in this list. This is a fast way of simulating large log files.";
            this.label5.Location = new Point(32, 121);
            this.label5.Name = "label5";
            this.label5.Size = new Size(440, 37);
            this.label5.TabIndex = 4;
            this.label5.Text = "This controls the number of steps in the backup job, each time it is run. Increase this number to stress test the activity server.";
            this.label6.Location = new Point(32, 194);
            this.label6.Name = "label6";
            this.label6.Size = new Size(440, 37);
            this.label6.TabIndex = 5;
            this.label6.Text = "This controls the number of progress notifications in each step of the backup job. Increase this number to stress test the activity server.";
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label7.ForeColor = Color.Red;
            this.label7.Location = new Point(13, 307);
            this.label7.Name = "label7";
            this.label7.Size = new Size(383, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Based on your parameters, the backup job will take approximately:";
            this.lblDuration.AutoSize = true;
            this.lblDuration.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblDuration.ForeColor = Color.Red;
            this.lblDuration.Location = new Point(402, 307);
            this.lblDuration.Name = "lblDuration";
            this.lblDuration.Size = new Size(50, 13);
            this.lblDuration.TabIndex = 7;
            this.lblDuration.Text = "0:00:10";
            this.numLogSize.Location = new Point(276, 8);
            this.numLogSize.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numLogSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numLogSize.Name = "numLogSize";
            this.numLogSize.Size = new Size(120, 21);
            this.numLogSize.TabIndex = 8;
            this.numLogSize.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numLogSize.ValueChanged += new EventHandler(numLogSize_ValueChanged);
            this.numSteps.Location = new Point(276, 96);
            this.numSteps.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSteps.Name = "numSteps";
            this.numSteps.Size = new Size(120, 21);
            this.numSteps.TabIndex = 9;
            this.numSteps.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSteps.ValueChanged += new EventHandler(numSteps_ValueChanged);
            this.numProgress.Location = new Point(276, 167);
            this.numProgress.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numProgress.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numProgress.Name = "numProgress";
            this.numProgress.Size = new Size(120, 21);
            this.numProgress.TabIndex = 10;
            this.numProgress.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numProgress.ValueChanged += new EventHandler(numProgress_ValueChanged);
            this.numWaitTime.Location = new Point(276, 229);
            this.numWaitTime.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numWaitTime.Name = "numWaitTime";
            this.numWaitTime.Size = new Size(120, 21);
            this.numWaitTime.TabIndex = 13;
            this.numWaitTime.ValueChanged += new EventHandler(numWaitTime_ValueChanged);
            this.label8.Location = new Point(32, 256);
            this.label8.Name = "label8";
            this.label8.Size = new Size(440, 37);
            this.label8.TabIndex = 12;
            this.label8.Text = "This controls the amount of time (in milliseconds) to wait in between activity progress notifications. Increase this to increase the overall time taken to do the backup.";
            this.label9.AutoSize = true;
            this.label9.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label9.Location = new Point(13, 231);
            this.label9.Name = "label9";
            this.label9.Size = new Size(237, 13);
            this.label9.TabIndex = 11;
            this.label9.Text = "Wait time between progress notifications";
            base.Controls.Add(this.numWaitTime);
            base.Controls.Add(this.label8);
            base.Controls.Add(this.label9);
            base.Controls.Add(this.numProgress);
            base.Controls.Add(this.numSteps);
            base.Controls.Add(this.numLogSize);
            base.Controls.Add(this.lblDuration);
            base.Controls.Add(this.label7);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Name = "StressEngineParametersControl";
            base.Size = new Size(531, 354);
            ((ISupportInitialize)this.numLogSize).EndInit();
            ((ISupportInitialize)this.numSteps).EndInit();
            ((ISupportInitialize)this.numProgress).EndInit();
            ((ISupportInitialize)this.numWaitTime).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
