/*
 * A one-row status panel that reports a single database's restore result. The constructor fills in
 * the name and time labels and sets up a half-second timer. ActionBegin and ActionComplete are
 * handlers that act only when the database name they receive matches this row's name. ActionBegin
 * shows an indeterminate progress bar and starts the timer. ActionComplete hides the bar, shows a
 * result icon and message, and stops the timer. Each of the two steps runs at most once per
 * control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.DB;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.BorderedPanels;
using Images = SQLRestore.Images;

namespace SQLRestore
{
	public class ResultControl : BorderedPanel
	{
		private string databaseName;
		private System.Windows.Forms.Label dateTimeLabel;
		/// <summary>
		/// Latch flags: the handlers can receive notices for other databases and repeats, so each
		/// one acts only once.
		/// </summary>
		private bool actionBegun = false;
		private bool actionCompleted = false;
		private System.Windows.Forms.PictureBox resultPictureBox;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.TextBox resultTextBox;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.ComponentModel.IContainer components = null;
		
		Timer timer = new Timer();

		public ResultControl(string databaseName, string dateTime)
		{
			InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl ( this, typeof (ResultControl) );

			this.databaseName = databaseName;
			databaseLabel.Text = databaseName;
			dateTimeLabel.Text = dateTime;

			// At 500 ms per tick with a step of 5, the bar moves from 0 to 100 in 20 ticks, which
			// is about 10 seconds per sweep.
			timer.Interval = 500;
			timer.Tick += new EventHandler(timer_Tick);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// The bar loops instead of tracking real progress: 95 goes to 100, and the next tick
			// resets 100 to 0.
			if (progressBar1.Value == 100)
			{
				progressBar1.Value = 0;
			}
			else
			{
				progressBar1.Value = progressBar1.Value + 5;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		[IgnoreTargetedLocalizedSetting( "databaseLabel", "Text" )]
		protected static string lsDatabaseLabelText = "databaseLabel";

		[IgnoreTargetedLocalizedSetting( "resultTextBox", "Text" )]
		protected static string lsResultTextBoxText = "stuff";

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.resultPictureBox = new System.Windows.Forms.PictureBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.resultTextBox = new System.Windows.Forms.TextBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.dateTimeLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// resultPictureBox
			// 
			this.resultPictureBox.Location = new System.Drawing.Point(5, 6);
			this.resultPictureBox.Name = "resultPictureBox";
			this.resultPictureBox.Size = new System.Drawing.Size(18, 18);
			this.resultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.resultPictureBox.TabIndex = 0;
			this.resultPictureBox.TabStop = false;
			// 
			// databaseLabel
			// 
			this.databaseLabel.AutoSize = true;
			this.databaseLabel.Location = new System.Drawing.Point(31, 7);
			this.databaseLabel.Name = "databaseLabel";
			this.databaseLabel.Size = new System.Drawing.Size(77, 13);
			this.databaseLabel.TabIndex = 1;
			this.databaseLabel.Text = "databaseLabel";
			// 
			// resultTextBox
			// 
			this.resultTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.resultTextBox.BackColor = System.Drawing.Color.White;
			this.resultTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.resultTextBox.Location = new System.Drawing.Point(260, 1);
			this.resultTextBox.Multiline = true;
			this.resultTextBox.Name = "resultTextBox";
			this.resultTextBox.ReadOnly = true;
			this.resultTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.resultTextBox.Size = new System.Drawing.Size(250, 29);
			this.resultTextBox.TabIndex = 2;
			this.resultTextBox.Text = "stuff";
			this.resultTextBox.Visible = false;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(260, 7);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(250, 17);
			this.progressBar1.TabIndex = 3;
			this.progressBar1.Visible = false;
			// 
			// dateTimeLabel
			// 
			this.dateTimeLabel.AutoSize = true;
			this.dateTimeLabel.Location = new System.Drawing.Point(165, 9);
			this.dateTimeLabel.Name = "dateTimeLabel";
			this.dateTimeLabel.Size = new System.Drawing.Size(0, 13);
			this.dateTimeLabel.TabIndex = 4;
			// 
			// ResultControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.BorderColor = System.Drawing.Color.DarkGray;
			this.Controls.Add(this.dateTimeLabel);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.resultTextBox);
			this.Controls.Add(this.databaseLabel);
			this.Controls.Add(this.resultPictureBox);
			this.Name = "ResultControl";
			this.Size = new System.Drawing.Size(525, 31);
			((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region ResultInterface Members

		public void ActionBegin(object sender, string databaseName)
		{
			if (actionBegun)
			{
				return;
			}

			// Names are compared case-sensitively, so a differently cased name is ignored and the
			// next matching call can still start the bar.
			if (this.databaseName == databaseName)
			{
				progressBar1.Visible = true;
				timer.Start();
				actionBegun = true;
			}
		}

		public string ResultText
		{
			set
			{
				resultTextBox.Text = value;
			}
		}

		public void ActionComplete(object sender, ActionResults results)
		{
			if (actionCompleted)
			{
				return;
			}

			if (results.Database.DatabaseName == databaseName)
			{
				progressBar1.Visible = false;
				resultTextBox.Visible = true;
				// Success shows the success icon and InUse shows the forbidden icon. Every other
				// result shows the failure icon.
				switch (results.Result)
				{
					case RestoreResult.Success:
						resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Success);
						break;
					case RestoreResult.InUse:
						resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Forbidden);
						break;
					default:
						resultPictureBox.Image = Images.ResultImages.GetImage(Images.ResultType.Failure);
						break;
				}

				ResultText = results.ResultMessage;
				// The flag is set only after a match, so notices for other databases do not lock
				// this row.
				actionCompleted = true;

				timer.Stop();
			}
		}

		#endregion
	}
}
