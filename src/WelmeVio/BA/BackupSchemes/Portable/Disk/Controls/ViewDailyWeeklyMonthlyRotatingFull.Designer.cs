namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	partial class ViewDailyWeeklyMonthlyRotatingFull
		{
		/// <summary>
		/// Designer components
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed</param>
		protected override void Dispose (bool disposing)
			{
			if (disposing && (components != null))
				{
				components.Dispose ();
				}
			base.Dispose (disposing);
			}

		#region Component Designer generated code
		private void InitializeComponent ()
			{
			this.components = new System.ComponentModel.Container ();
			this.poolControl2 = new global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl ();
			this.poolControl1 = new global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl ();
			this.poolControl3 = new global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl ();
			this.hardDriveLegend1 = new HardDriveLegend ();
			this.SuspendLayout ();
			//
			// poolControl2
			//
			this.poolControl2.AutoBorderColor = true;
			this.poolControl2.BackColor = System.Drawing.Color.FromArgb (((int) (((byte) (255)))), ((int) (((byte) (224)))), ((int) (((byte) (192)))));
			this.poolControl2.BorderColor = System.Drawing.Color.FromArgb (((int) (((byte) (177)))), ((int) (((byte) (174)))), ((int) (((byte) (162)))));
			this.poolControl2.CornerHeightReduction = global::WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl2.CycleIcon = global::WelmeVio.BA.Images.CycleType.cycle2;
			this.poolControl2.Font = new System.Drawing.Font ("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.poolControl2.FrequencyType = FrequencyType.Weekly;
			this.poolControl2.Heading = "Weekly (O)";
			this.poolControl2.Location = new System.Drawing.Point (129, 15);
			this.poolControl2.MediaIcon = global::WelmeVio.BA.Images.MediaImagesType.hardDrive;
			this.poolControl2.MediaItems = new string[] {
				"Weekly 1",
				"Weekly 2",
				".",
				"Weekly O"};
			this.poolControl2.Name = "poolControl2";
			this.poolControl2.RectangleEdges = global::WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl2.Size = new System.Drawing.Size (110, 110);
			this.poolControl2.TabIndex = 634;
			//
			// poolControl1
			//
			this.poolControl1.AutoBorderColor = true;
			this.poolControl1.BackColor = System.Drawing.Color.FromArgb (((int) (((byte) (255)))), ((int) (((byte) (255)))), ((int) (((byte) (213)))));
			this.poolControl1.BorderColor = System.Drawing.Color.FromArgb (((int) (((byte) (177)))), ((int) (((byte) (174)))), ((int) (((byte) (162)))));
			this.poolControl1.CornerHeightReduction = global::WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl1.CycleIcon = global::WelmeVio.BA.Images.CycleType.cycle3;
			this.poolControl1.Font = new System.Drawing.Font ("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.poolControl1.FrequencyType = FrequencyType.Daily;
			this.poolControl1.Heading = "Daily (N)";
			this.poolControl1.Location = new System.Drawing.Point (13, 15);
			this.poolControl1.MediaIcon = global::WelmeVio.BA.Images.MediaImagesType.hardDrive;
			this.poolControl1.MediaItems = new string[] {
				"Daily 1",
				"Daily 2",
				".",
				"Daily N"};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.RectangleEdges = global::WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl1.Size = new System.Drawing.Size (110, 110);
			this.poolControl1.TabIndex = 631;
			//
			// poolControl3
			//
			this.poolControl3.AutoBorderColor = true;
			this.poolControl3.BackColor = System.Drawing.Color.FromArgb (((int) (((byte) (200)))), ((int) (((byte) (255)))), ((int) (((byte) (200)))));
			this.poolControl3.BorderColor = System.Drawing.Color.FromArgb (((int) (((byte) (177)))), ((int) (((byte) (174)))), ((int) (((byte) (162)))));
			this.poolControl3.CornerHeightReduction = global::WelmeVio.Windows.Forms.BorderedPanels.CornerReductionType.None;
			this.poolControl3.CycleIcon = global::WelmeVio.BA.Images.CycleType.cycle1;
			this.poolControl3.Font = new System.Drawing.Font ("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.poolControl3.FrequencyType = FrequencyType.Monthly;
			this.poolControl3.Heading = "Monthly (P)";
			this.poolControl3.Location = new System.Drawing.Point (245, 15);
			this.poolControl3.MediaIcon = global::WelmeVio.BA.Images.MediaImagesType.hardDrive;
			this.poolControl3.MediaItems = new string[] {
				"Monthly 1",
				"Monthly 2",
				".",
				"Monthly P"};
			this.poolControl3.Name = "poolControl3";
			this.poolControl3.RectangleEdges = global::WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl3.Size = new System.Drawing.Size (110, 110);
			this.poolControl3.TabIndex = 636;
			//
			// hardDriveLegend1
			//
			this.hardDriveLegend1.AllowAutoResize = true;
			this.hardDriveLegend1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.hardDriveLegend1.Font = new System.Drawing.Font ("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.hardDriveLegend1.Location = new System.Drawing.Point (225, 230);
			this.hardDriveLegend1.MinSize = 42;
			this.hardDriveLegend1.Name = "hardDriveLegend1";
			this.hardDriveLegend1.ResizeMargin = 0;
			this.hardDriveLegend1.ScrollLocked = false;
			this.hardDriveLegend1.Size = new System.Drawing.Size (180, 88);
			this.hardDriveLegend1.TabIndex = 638;
			this.hardDriveLegend1.Resize += new System.EventHandler (this.hardDriveLegend1_Resize);
			//
			// ViewDailyWeeklyMonthlyRotatingFull
			//
			this.Controls.Add (this.hardDriveLegend1);
			this.Controls.Add (this.poolControl3);
			this.Controls.Add (this.poolControl2);
			this.Controls.Add (this.poolControl1);
			this.Name = "ViewDailyWeeklyMonthlyRotatingFull";
			this.ShowDaily = true;
			this.ShowMonthly = true;
			this.ShowOffsite = true;
			this.ShowOnsite = true;
			this.ShowWeekly = true;
			this.Size = new System.Drawing.Size (410, 320);
			this.Controls.SetChildIndex (this.poolControl1, 0);
			this.Controls.SetChildIndex (this.poolControl2, 0);
			this.Controls.SetChildIndex (this.poolControl3, 0);
			this.Controls.SetChildIndex (this.hardDriveLegend1, 0);
			this.ResumeLayout (false);
			}
		#endregion

		private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl2;
		private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl3;
		private HardDriveLegend hardDriveLegend1;
		}
	}
