namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	partial class HighRelyScheduleMappingControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.scheduleLabel = new System.Windows.Forms.Label();
			this.driveLetterComboBox = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
			this.SuspendLayout();
			// 
			// scheduleLabel
			// 
			this.scheduleLabel.AutoSize = true;
			this.scheduleLabel.Location = new System.Drawing.Point(3, 3);
			this.scheduleLabel.Name = "scheduleLabel";
			this.scheduleLabel.Size = new System.Drawing.Size(87, 13);
			this.scheduleLabel.TabIndex = 0;
			this.scheduleLabel.Text = "<schedule label>";
			// 
			// driveLetterComboBox
			// 
			this.driveLetterComboBox.FormattingEnabled = true;
			this.driveLetterComboBox.Location = new System.Drawing.Point(157, 0);
			this.driveLetterComboBox.MaxLength = 2;
			this.driveLetterComboBox.Name = "driveLetterComboBox";
			this.driveLetterComboBox.Size = new System.Drawing.Size(229, 21);
			this.driveLetterComboBox.TabIndex = 1;
			this.driveLetterComboBox.Validator.Converters.ConvertToDriveLetter = true;
			this.driveLetterComboBox.Validator.FieldDescription = "Drive letter";
			this.driveLetterComboBox.Validator.Validators.RequireContent = true;
			this.driveLetterComboBox.Validator.Validators.RequireDriveLetter = true;
			// 
			// HighRelyScheduleMappingControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.driveLetterComboBox);
			this.Controls.Add(this.scheduleLabel);
			this.Name = "HighRelyScheduleMappingControl";
			this.Size = new System.Drawing.Size(492, 36);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label scheduleLabel;
		private Windows.Forms.ComboBoxWithValidator driveLetterComboBox;
}
}
