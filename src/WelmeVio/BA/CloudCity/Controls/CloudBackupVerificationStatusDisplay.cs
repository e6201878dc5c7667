/*
 * Adds a grid of read-request rate figures to an inherited backup verification status display, and
 * shows that grid only when the current status carries cloud request statistics. The constructor
 * builds the grid once and places it inside the base class's tableLayoutPanel. To make room, it
 * opens a new auto-sized row at index 3 and moves the control at column 2, row 3 down to row 4.
 * Each UpdateStatus call first runs the base update, then copies four statistics into the value
 * cells and sets the grid's visibility.
 */
using WelmeVio.BA.BackupVerification.Controls;
using WelmeVio.BA.CloudCity.BackupVerification;
using System.Windows.Forms;

namespace WelmeVio.BA.CloudCity.Controls
{
    /// <summary>
    /// Needs the base class to have created tableLayoutPanel and _status before the constructor's
    /// layout code runs, since both are used without being created here.
    /// </summary>
    public class CloudBackupVerificationStatusDisplay : BackupVerificationStatusDisplay
    {
        private TableLayoutPanel rateStatsPanel;
        private Label currentLabel;
        private Label maximumLabel;
        private Label averageLabel;
        private Label jobLimitLabel;
        private Label readRateLabel;
        /// <summary>
        /// The read*Box fields are value cells in row 1 of the grid, under the header labels in row
        /// 0. Their text starts as "0" and changes only in UpdateStatus.
        /// </summary>
        private Label readCurrentBox;
        private Label readMaximumBox;
        private Label readAverageBox;
        private Label readJobLimitBox;
        private Label rateInfoLabel;

        public CloudBackupVerificationStatusDisplay()
        {
            InitializeRateStatsPanel();
        }

        private void InitializeRateStatsPanel()
        {
            this.rateStatsPanel = new TableLayoutPanel();
            this.currentLabel = new Label();
            this.maximumLabel = new Label();
            this.averageLabel = new Label();
            this.jobLimitLabel = new Label();
            this.readRateLabel = new Label();
            this.readCurrentBox = new Label();
            this.readMaximumBox = new Label();
            this.readAverageBox = new Label();
            this.readJobLimitBox = new Label();
            this.rateInfoLabel = new Label();
            // Layout is suspended on the grid, the base table and this control before the table is
            // reshaped, then resumed at the end innermost first. This way the row shuffle and the
            // additions are laid out once rather than after every step.
            this.tableLayoutPanel.SuspendLayout();
            this.rateStatsPanel.SuspendLayout();
            this.SuspendLayout();
            // Raising the row count and inserting an AutoSize style at index 3 makes row 3 take
            // the grid's natural height. Style indexes after 3 shift up by one.
            this.tableLayoutPanel.RowCount = 5;
            this.tableLayoutPanel.RowStyles.Insert(3, new RowStyle(SizeType.AutoSize));
            // Frees row 3 for the grid by moving the control at column 2, row 3 to row 4. This
            // needs a control at that cell when the constructor runs.
            this.tableLayoutPanel.SetRow(tableLayoutPanel.GetControlFromPosition(2, 3), 4);
            // The grid spans three columns of the base table, starting at column 0 as placed
            // further down.
            this.tableLayoutPanel.SetColumnSpan(this.rateStatsPanel, 3);
            // 
            // rateStatsPanel
            // 
            this.rateStatsPanel.AutoSize = true;
            this.rateStatsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Column 0 sizes to the "Read rate:" caption, and the four value columns split the
            // remaining width at 25% each.
            this.rateStatsPanel.ColumnCount = 5;
            this.rateStatsPanel.ColumnStyles.Add(new ColumnStyle());
            this.rateStatsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.rateStatsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.rateStatsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.rateStatsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.rateStatsPanel.Controls.Add(this.currentLabel, 1, 0);
            this.rateStatsPanel.Controls.Add(this.maximumLabel, 2, 0);
            this.rateStatsPanel.Controls.Add(this.averageLabel, 3, 0);
            this.rateStatsPanel.Controls.Add(this.jobLimitLabel, 4, 0);
            this.rateStatsPanel.Controls.Add(this.readRateLabel, 0, 1);
            this.rateStatsPanel.Controls.Add(this.readCurrentBox, 1, 1);
            this.rateStatsPanel.Controls.Add(this.readMaximumBox, 2, 1);
            this.rateStatsPanel.Controls.Add(this.readAverageBox, 3, 1);
            this.rateStatsPanel.Controls.Add(this.readJobLimitBox, 4, 1);
            // The units note starts under the first value column. Its span of 4 is set below, so
            // it covers columns 1 to 4.
            this.rateStatsPanel.Controls.Add(this.rateInfoLabel, 1, 2);
            this.rateStatsPanel.Dock = DockStyle.Fill;
            this.rateStatsPanel.Margin = new Padding(0, 6, 0, 6);
            this.rateStatsPanel.Name = "rateStatsPanel";
            this.rateStatsPanel.RowCount = 3;
            // All three rows are fixed at 22 pixels. Together with AutoSize GrowAndShrink and the
            // 6-pixel top and bottom margins, the grid takes about 78 pixels of its row in the
            // base table.
            this.rateStatsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
            this.rateStatsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
            this.rateStatsPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 22F));
            this.rateStatsPanel.TabIndex = 64;
            // Starts hidden so nothing shows before UpdateStatus has found request statistics.
            this.rateStatsPanel.Visible = false;
            // Placed at column 0, row 3, which is the row cleared above.
            this.tableLayoutPanel.Controls.Add(this.rateStatsPanel, 0, 3);
            // 
            // currentLabel
            // 
            this.currentLabel.AutoSize = true;
            this.currentLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.currentLabel.Name = "currentLabel";
            this.currentLabel.Text = "Current";
            this.currentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // maximumLabel
            // 
            this.maximumLabel.AutoSize = true;
            this.maximumLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.maximumLabel.Name = "maximumLabel";
            this.maximumLabel.Text = "Maximum";
            this.maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // averageLabel
            // 
            this.averageLabel.AutoSize = true;
            this.averageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.averageLabel.Name = "averageLabel";
            this.averageLabel.Text = "Average";
            this.averageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // jobLimitLabel
            // 
            this.jobLimitLabel.AutoSize = true;
            this.jobLimitLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.jobLimitLabel.Name = "jobLimitLabel";
            this.jobLimitLabel.Text = "Job limit";
            this.jobLimitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // readRateLabel
            // 
            this.readRateLabel.AutoSize = true;
            this.readRateLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readRateLabel.Name = "readRateLabel";
            this.readRateLabel.Text = "Read rate:";
            this.readRateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // readCurrentBox
            // 
            this.readCurrentBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.readCurrentBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.readCurrentBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readCurrentBox.Name = "readCurrentBox";
            this.readCurrentBox.Text = "0";
            this.readCurrentBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // readMaximumBox
            // 
            this.readMaximumBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.readMaximumBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.readMaximumBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readMaximumBox.Name = "readMaximumBox";
            this.readMaximumBox.Text = "0";
            this.readMaximumBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // readAverageBox
            // 
            this.readAverageBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.readAverageBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.readAverageBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readAverageBox.Name = "readAverageBox";
            this.readAverageBox.Text = "0";
            this.readAverageBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // readJobLimitBox
            // 
            this.readJobLimitBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.readJobLimitBox.Name = "readJobLimitBox";
            this.readJobLimitBox.Text = "0";
            this.readJobLimitBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rateInfoLabel
            // 
            this.rateStatsPanel.SetColumnSpan(this.rateInfoLabel, 4);
            this.rateInfoLabel.AutoSize = true;
            this.rateInfoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rateInfoLabel.Name = "rateInfoLabel";
            this.rateInfoLabel.Text = "Rates are in the number of requests per second";
            this.rateInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // ResumeLayout(false) does not apply the pending layout, so each panel's PerformLayout
            // then lays it out explicitly, grid before base table.
            this.rateStatsPanel.ResumeLayout(false);
            this.rateStatsPanel.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Refreshes the inherited status display, then fills in or hides the rate grid depending
        /// on what kind of status is held.
        /// </summary>
        protected override void UpdateStatus()
        {
            // The base update runs first so the shared fields are refreshed whatever happens
            // below. When _status is null the method returns and the grid keeps its last
            // visibility and values.
            base.UpdateStatus();
            if (_status == null)
            {
                return;
            }
            // The grid is shown only for a cloud engine status with non-null RequestsStats. Any
            // other status type, or one whose RequestsStats is null, hides it.
            if (_status is CloudBackupVerificationEngineStatus status &&
                status.RequestsStats != null)
            {
                // Each value is written with its default ToString formatting, so the text follows
                // the current culture for numeric types. For example, an average of 2.5 shows as
                // "2,5" under a culture that uses a comma for decimals.
                readCurrentBox.Text = status.RequestsStats.BeforeGet.ToString();
                readMaximumBox.Text = status.RequestsStats.BeforeGetMax2.ToString();
                readAverageBox.Text = status.RequestsStats.TotalGetAvg.ToString();
                readJobLimitBox.Text = status.RequestsStats.MaxGetPerSec.ToString();
                rateStatsPanel.Visible = true;
            }
            else
            {
                rateStatsPanel.Visible = false;
            }
        }
    }
}
