namespace WelmeVio.BA.BackupSchemes.Portable.HighRely.Controls
{
	partial class HighRelySystemControl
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
			this.bayMappingFlowSettingContainer = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
			this.numBaysNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.scheduleMappingFlowSettingContainer = new WelmeVio.Windows.Forms.Components.FlowSettingContainer();
			((System.ComponentModel.ISupportInitialize)(this.numBaysNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// bayMappingFlowSettingContainer
			// 
			this.bayMappingFlowSettingContainer.AllowAutoResize = true;
			this.bayMappingFlowSettingContainer.AlternateBackColor = System.Drawing.Color.Lavender;
			this.bayMappingFlowSettingContainer.AlternateBackColorActive = true;
			this.bayMappingFlowSettingContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bayMappingFlowSettingContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.bayMappingFlowSettingContainer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bayMappingFlowSettingContainer.Location = new System.Drawing.Point(25, 57);
			this.bayMappingFlowSettingContainer.Margin = new System.Windows.Forms.Padding(0);
			this.bayMappingFlowSettingContainer.MinSize = 31;
			this.bayMappingFlowSettingContainer.Name = "bayMappingFlowSettingContainer";
			this.bayMappingFlowSettingContainer.NormalBackColor = System.Drawing.Color.White;
			this.bayMappingFlowSettingContainer.ResizeMargin = 0;
			this.bayMappingFlowSettingContainer.Size = new System.Drawing.Size(494, 31);
			this.bayMappingFlowSettingContainer.TabIndex = 0;
			// 
			// numBaysNumericUpDown
			// 
			this.numBaysNumericUpDown.BackColor = System.Drawing.Color.Lavender;
			this.numBaysNumericUpDown.Location = new System.Drawing.Point(25, 19);
			this.numBaysNumericUpDown.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
			this.numBaysNumericUpDown.Name = "numBaysNumericUpDown";
			this.numBaysNumericUpDown.Size = new System.Drawing.Size(56, 21);
			this.numBaysNumericUpDown.TabIndex = 1;
			this.numBaysNumericUpDown.Leave += new System.EventHandler(this.numBaysNumericUpDown_Leave);
			// 
			// scheduleMappingFlowSettingContainer
			// 
			this.scheduleMappingFlowSettingContainer.AllowAutoResize = true;
			this.scheduleMappingFlowSettingContainer.AlternateBackColor = System.Drawing.Color.Lavender;
			this.scheduleMappingFlowSettingContainer.AlternateBackColorActive = true;
			this.scheduleMappingFlowSettingContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.scheduleMappingFlowSettingContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.scheduleMappingFlowSettingContainer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.scheduleMappingFlowSettingContainer.Location = new System.Drawing.Point(25, 114);
			this.scheduleMappingFlowSettingContainer.Margin = new System.Windows.Forms.Padding(0);
			this.scheduleMappingFlowSettingContainer.MinSize = 31;
			this.scheduleMappingFlowSettingContainer.Name = "scheduleMappingFlowSettingContainer";
			this.scheduleMappingFlowSettingContainer.NormalBackColor = System.Drawing.Color.White;
			this.scheduleMappingFlowSettingContainer.ResizeMargin = 0;
			this.scheduleMappingFlowSettingContainer.Size = new System.Drawing.Size(494, 31);
			this.scheduleMappingFlowSettingContainer.TabIndex = 2;
			// 
			// HighRelySystemControl
			// 
			this.AllowAutoResize = true;
			this.Controls.Add(this.numBaysNumericUpDown);
			this.Controls.Add(this.scheduleMappingFlowSettingContainer);
			this.Controls.Add(this.bayMappingFlowSettingContainer);
			this.Name = "HighRelySystemControl";
			this.Size = new System.Drawing.Size(542, 252);
			((System.ComponentModel.ISupportInitialize)(this.numBaysNumericUpDown)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private WelmeVio.Windows.Forms.Components.FlowSettingContainer bayMappingFlowSettingContainer;
		private System.Windows.Forms.NumericUpDown numBaysNumericUpDown;
		private WelmeVio.Windows.Forms.Components.FlowSettingContainer scheduleMappingFlowSettingContainer;
}
}
