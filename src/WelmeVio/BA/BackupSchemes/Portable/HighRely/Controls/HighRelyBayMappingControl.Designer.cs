namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	partial class HighRelyBayMappingControl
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
			this.bayLabel = new System.Windows.Forms.Label();
			this.driveLetterComboBox = new WelmeVio.BA.Windows.Forms.ComboBoxWithValidator(this.components);
			this.SuspendLayout();
			// 
			// bayLabel
			// 
			this.bayLabel.AutoSize = true;
			this.bayLabel.Location = new System.Drawing.Point(3, 3);
			this.bayLabel.Name = "bayLabel";
			this.bayLabel.Size = new System.Drawing.Size(60, 13);
			this.bayLabel.TabIndex = 0;
			this.bayLabel.Text = "Bay <num>";
			// 
			// driveLetterComboBox
			// 
			this.driveLetterComboBox.FormattingEnabled = true;
			this.driveLetterComboBox.Location = new System.Drawing.Point(69, 0);
			this.driveLetterComboBox.MaxLength = 2;
			this.driveLetterComboBox.Name = "driveLetterComboBox";
			this.driveLetterComboBox.Size = new System.Drawing.Size(273, 21);
			this.driveLetterComboBox.TabIndex = 1;
			this.driveLetterComboBox.Validator.Converters.ConvertToDriveLetter = true;
			this.driveLetterComboBox.Validator.FieldDescription = "Drive letter";
			this.driveLetterComboBox.Validator.Validators.RequireContent = true;
			this.driveLetterComboBox.Validator.Validators.RequireDriveLetter = true;
			// 
			// HighRelyBayMappingControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.driveLetterComboBox);
			this.Controls.Add(this.bayLabel);
			this.Name = "HighRelyBayMappingControl";
			this.Size = new System.Drawing.Size(356, 36);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label bayLabel;
		private Windows.Forms.ComboBoxWithValidator driveLetterComboBox;
}
}
