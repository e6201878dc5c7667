namespace WelmeVio.BA.BackupSchemes.Portable.Disk.Controls
	{
	partial class HardDriveLegend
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
			this.lblDescription = new global::WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize (this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox ();
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit ();
			this.SuspendLayout ();
			//
			// lblDescription
			//
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblDescription.Autoresize = true;
			this.lblDescription.Font = new System.Drawing.Font ("Tahoma", 6.75F);
			this.lblDescription.ForeColor = System.Drawing.Color.DimGray;
			this.lblDescription.Location = new System.Drawing.Point (37, 0);
			this.lblDescription.Marginh = 10;
			this.lblDescription.MinimumHeight = 0;
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size (133, 55);
			this.lblDescription.TabIndex = 0;
			this.lblDescription.Text = "Each drive stores as many backups as will fit. Oldest backups are deleted automatically.";
			this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblDescription.Click += new System.EventHandler (this.lblDescription_Click);
			this.lblDescription.Resize += new System.EventHandler (this.lblDescription_Resize);
			//
			// pictureBox1
			//
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox1.Image = global::WelmeVio.BA.Properties.Resources.harddisk32;
			this.pictureBox1.Location = new System.Drawing.Point (0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size (37, 48);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			//
			// HardDriveLegend
			//
			this.Controls.Add (this.lblDescription);
			this.Controls.Add (this.pictureBox1);
			this.Name = "HardDriveLegend";
			this.Size = new System.Drawing.Size (173, 48);
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).EndInit ();
			this.ResumeLayout (false);
			}
		#endregion

		private global::WelmeVio.Windows.Forms.Components.LabelWithVerticalAutosize lblDescription;
		private System.Windows.Forms.PictureBox pictureBox1;
		}
	}
