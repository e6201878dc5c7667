namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	partial class ViewDailyRotatingFull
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
			this.poolControl1 = new global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl ();
			this.hardDriveLegend1 = new HardDriveLegend ();
			this.SuspendLayout ();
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
			this.poolControl1.Location = new System.Drawing.Point (15, 15);
			this.poolControl1.MediaIcon = global::WelmeVio.BA.Images.MediaImagesType.hardDrive;
			this.poolControl1.MediaItems = new string[] {
				"Daily 1",
				"Daily 2",
				".",
				"Daily N"};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.RectangleEdges = global::WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl1.Size = new System.Drawing.Size (104, 110);
			this.poolControl1.TabIndex = 1;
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
			this.hardDriveLegend1.TabIndex = 626;
			this.hardDriveLegend1.Resize += new System.EventHandler (this.hardDriveLegend1_Resize);
			//
			// ViewDailyRotatingFull
			//
			this.Controls.Add (this.hardDriveLegend1);
			this.Controls.Add (this.poolControl1);
			this.Name = "ViewDailyRotatingFull";
			this.ShowDaily = true;
			this.ShowOnsite = true;
			this.Size = new System.Drawing.Size (410, 320);
			this.Controls.SetChildIndex (this.poolControl1, 0);
			this.Controls.SetChildIndex (this.hardDriveLegend1, 0);
			this.ResumeLayout (false);
			}
		#endregion

		private HardDriveLegend hardDriveLegend1;
		private global::WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		}
	}
