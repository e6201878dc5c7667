/*
 * Builds the panel that explains the daily mailbox export scheme: a pool control listing five
 * weekday media items under a "Daily (5)" heading, next to a label saying mailboxes are exported
 * once per day. The constructor must run InitializeComponent first so the child controls exist. It
 * then runs LocalizeControl, which uses the attributed static fields to pair each string with a
 * named control property (and, for MediaItems, an item index). Last, RedrawMe repaints the pool
 * with whatever text localization supplied.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Data;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.BA.BackupSchemes.Controls.Helpers;


namespace WelmeVio.BA.BackupSchemes.Fixed.Exmerge.Controls
{
	[SettingContext("Daily exmerge scheme, viewable in the wizard and when editing a job", @"JS_schd_exch_daily.jpg")]
	public class ViewDailyExport : ViewGenericBackupScheme2
	{
		#region Control declarations
		private WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl poolControl1;
		private System.Windows.Forms.Label lblDaily;
		#endregion

		public ViewDailyExport()
		{
			InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ViewDailyExport));

			poolControl1.RedrawMe();
		}

		#region ULS
		[TargetedLocalizedSetting("poolControl1", "Heading")]
		protected static string lsPoolControl1Heading = "Daily (5)";
		[TargetedLocalizedSetting("lblDaily", "Text")]
		protected static string lsLblDailyText = "Mailboxes are exported once per day";
		#endregion

		#region ULS Media Items
		/// <summary>
		/// Indexes 0 to 4 match the five entries of the designer's MediaItems array, and these
		/// defaults repeat those entries.
		/// </summary>
		[TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
		protected static string lsPoolControl1MediaItems_0 = "Monday";
		[TargetedLocalizedSetting("poolControl1", "MediaItems", 1)]
		protected static string lsPoolControl1MediaItems_1 = "Tuesday";
		[TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
		protected static string lsPoolControl1MediaItems_2 = "Wednesday";
		[TargetedLocalizedSetting("poolControl1", "MediaItems", 3)]
		protected static string lsPoolControl1MediaItems_3 = "Thursday";
		[TargetedLocalizedSetting("poolControl1", "MediaItems", 4)]
		protected static string lsPoolControl1MediaItems_4 = "Friday";
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}						
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code 
		private System.ComponentModel.IContainer components;

		
		private void InitializeComponent()
		{
			this.poolControl1 = new WelmeVio.BA.BackupSchemes.Controls.Helpers.PoolControl();
			this.lblDaily = new System.Windows.Forms.Label();
			this.SuspendLayout();
         
			// poolControl1
			this.poolControl1.AutoBorderColor = true;
			this.poolControl1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(213)));
			this.poolControl1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(191)), ((System.Byte)(159)));
			this.poolControl1.BorderWidth = 1;
			this.poolControl1.RectangleEdges = WelmeVio.Windows.Forms.BorderedPanels.RectangleEdges.All;
			this.poolControl1.CycleIcon = WelmeVio.BA.Images.CycleType.none;
			this.poolControl1.FrequencyType = FrequencyType.Daily;
			this.poolControl1.Heading = "Daily (5)";
			this.poolControl1.Location = new System.Drawing.Point(9, 31);
			this.poolControl1.MediaIcon = WelmeVio.BA.Images.MediaImagesType.document;
			this.poolControl1.MediaItems = new string[] {
																									"Monday",
																									"Tuesday",
																									"Wednesday",
																									"Thursday",
																									"Friday"};
			this.poolControl1.Name = "poolControl1";
			this.poolControl1.Size = new System.Drawing.Size(111, 113);
			this.poolControl1.TabIndex = 614;

			// lblDaily
			this.lblDaily.Font = new System.Drawing.Font("Tahoma", 7F);
			this.lblDaily.Location = new System.Drawing.Point(126, 53);
			this.lblDaily.Name = "lblDaily";
			this.lblDaily.Size = new System.Drawing.Size(113, 60);
			this.lblDaily.TabIndex = 624;
			this.lblDaily.Text = "Mailboxes are exported once per day";
			this.lblDaily.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         
			//
			// ViewDailyExport
			//
			this.Controls.Add(this.lblDaily);
			this.Controls.Add(this.poolControl1);
			this.Location = new System.Drawing.Point(0, 130);
			this.Name = "ViewDailyExport";
			this.Controls.SetChildIndex(this.poolControl1, 0);
			this.Controls.SetChildIndex(this.lblDaily, 0);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
