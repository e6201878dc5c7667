/*
 * Small fixed dialog that hosts a DirectoryPickerKey legend, localizes its text through
 * LocalizedSettings and sizes itself to the legend's width. When asked to appear at the mouse
 * cursor, it is placed up and to the left of the pointer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.IO.VolumePicker;
using WelmeVio.BA.Properties;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Windows.Forms;

namespace WelmeVio.BA.IO.DirectoryPicker
{
	/// <summary>
	/// Small dialog that shows the key for the file/folder selections in the directory tree.
	/// </summary>
	[SettingContextAttribute("Legend/key for file/folder selections", "JS_files_key.jpg")]
	public class DirectoryPickerKeyForm : Form
	{
		private DirectoryPickerKey directoryPickerKey1;

		private System.ComponentModel.IContainer components = null;
        
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="showAtMouseCursor"></param>
		public DirectoryPickerKeyForm(bool showAtMouseCursor)
		{
			if (!showAtMouseCursor)
			{
				this.StartPosition = FormStartPosition.CenterScreen;
			}

			InitializeComponent();

			// Localize all text
			LocalizedSettings.LocalizeControl(this,typeof(DirectoryPickerKeyForm));

			if (showAtMouseCursor)
			{
				// Subtracting the form's current size puts its bottom-right corner at the pointer.
				this.Location = new Point(Cursor.Position.X - this.Width,Cursor.Position.Y-this.Height);
			}

			// Six pixels wider than the legend, so a legend width of 325 gives 331, replacing the
			// designer width.
			this.Width = this.directoryPickerKey1.Width+6;
		}
        
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.directoryPickerKey1 = new WelmeVio.BA.IO.DirectoryPicker.DirectoryPickerKey();
			this.SuspendLayout();
			// 
			// directoryPickerKey1
			// 
			this.directoryPickerKey1.AutoBorderColor = false;
			this.directoryPickerKey1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.directoryPickerKey1.BorderColor = System.Drawing.Color.LightGray;
			this.directoryPickerKey1.BorderWidth = 1;
			this.directoryPickerKey1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.directoryPickerKey1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.directoryPickerKey1.Location = new System.Drawing.Point(0, 0);
			this.directoryPickerKey1.Name = "directoryPickerKey1";
			this.directoryPickerKey1.Size = new System.Drawing.Size(325, 72);
			this.directoryPickerKey1.TabIndex = 0;
			this.directoryPickerKey1.Resize += new System.EventHandler(this.directoryPickerKey1_Resize);
			// 
			// DirectoryPickerKeyForm
			// 
			this.ClientSize = new System.Drawing.Size(321, 72);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.directoryPickerKey1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DirectoryPickerKeyForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Directory tree key";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Localizable source for the form's Text, marked with the name of the property it targets.
		/// </summary>
		[TargetedLocalizedSetting("Text")]
		protected static string lsText = "Directory tree key";

		private void directoryPickerKey1_Resize(object sender, System.EventArgs e)
		{
		}

	}
}
