/*
 * A docked, read-only rich text box that shows a DBRestoreProgress log. The ActivityDetail setter
 * keeps the detail object only if it is a DBRestoreProgress. It then copies that object's Log into
 * the box, replacing any earlier text.
 */
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.Activities;
using WelmeVio.Zip;
using WelmeVio.Activities;
using SQLRestore;
using WelmeVio.Globalization;

namespace SQLRestore
{
	class DBRestoreProgressDetails : System.Windows.Forms.UserControl, IActivityDetail
	{
		private System.Windows.Forms.RichTextBox textLog;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DBRestoreProgressDetails()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(DBRestoreProgressDetails));
		}

		DBRestoreProgress progress;

		#region IActivityDetail Members

		public object ActivityDetail
		{
			set
			{
				// A detail of any other type sets progress to null and leaves the box showing its
				// last text.
				progress = value as DBRestoreProgress;
				if (progress != null)
				{
					Update(progress);
				}
			}
		}

		private void Update(DBRestoreProgress details)
		{			
			this.textLog.Text = details.Log;
		}
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.textLog = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// textLog
			// 
			this.textLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textLog.Location = new System.Drawing.Point(0, 0);
			this.textLog.Name = "textLog";
			this.textLog.ReadOnly = true;
			this.textLog.Size = new System.Drawing.Size(397, 190);
			this.textLog.TabIndex = 0;
			this.textLog.Text = "";
			// 
			// DBRestoreProgressDetails
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.textLog);
			this.Name = "DBRestoreProgressDetails";
			this.Size = new System.Drawing.Size(397, 190);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
