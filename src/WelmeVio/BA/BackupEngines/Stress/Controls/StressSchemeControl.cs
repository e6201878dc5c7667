using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines.Stress;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.Stress.Controls
{
    /// <summary>
    /// The stress testing scheme's scheduling section: the minutes between the runs of its one
    /// schedule (StressScheme.N), which the scheme's default schedule is built from.
    /// </summary>
    [IgnoreLocalizedSettings]
    public class StressSchemeControl : ExpandableSettingControl
    {
        private StressScheme setting;
        private Label label1;
        private NumericUpDown numMinutes;

        protected static string lsTitleText = "Stress testing schedule";

        protected static string lsLabel1Text = "Minutes between backups:";

        public StressSchemeControl(StressScheme scheme)
        {
            setting = scheme;
            InitializeComponent();
            this.TitleText = lsTitleText;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.numMinutes = new NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numMinutes)).BeginInit();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 45);
            this.label1.Name = "label1";
            this.label1.Text = lsLabel1Text;
            this.numMinutes.Location = new System.Drawing.Point(250, 43);
            this.numMinutes.Minimum = 1;
            this.numMinutes.Maximum = 1440;
            this.numMinutes.Name = "numMinutes";
            this.numMinutes.Size = new System.Drawing.Size(60, 20);
            this.numMinutes.ValueChanged += (sender, e) => this.HasChanged = true;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numMinutes);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.numMinutes, 0);
            this.Name = "StressSchemeControl";
            ((System.ComponentModel.ISupportInitialize)(this.numMinutes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public override void LoadMe()
        {
            base.LoadMe();
            numMinutes.Value = Math.Max(numMinutes.Minimum, Math.Min(numMinutes.Maximum, setting.N));
            HasChanged = false;
        }

        /// <summary>
        /// A changed interval remakes the scheme's schedule from it.
        /// </summary>
        public override void SaveMe()
        {
            base.SaveMe();
            if (setting.N != (int)numMinutes.Value)
            {
                setting.N = (int)numMinutes.Value;
                setting.CreateDefaultSchedule();
            }
        }
    }
}
