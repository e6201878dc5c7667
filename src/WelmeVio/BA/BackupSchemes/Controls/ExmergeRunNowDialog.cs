/*
 * Shows a dialog listing the grouping periods for a grouping method, from the current one
 * backward, and lets the user pick one or more to back up. The caller sets GroupingMethod before
 * showing the form, and the Load handler builds the list from that value. Pressing OK with nothing
 * selected shows a message and keeps the dialog open. Afterwards GroupingPeriods returns the
 * period objects stored on the selected rows.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	[Settings.SettingContextAttribute("Additional option shown in the run now dialogue for exmerge backups", "")]
	[Globalization.IgnoreLocalizedSettings]
	public class ExmergeRunNowDialog : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
	{
		private System.Windows.Forms.Label lblCaption1;
		private System.Windows.Forms.ListView lvwGrouping;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label lblCaption2;
		private System.Windows.Forms.Label lblCaption3;
		/// <summary>
		/// This is read only when the form loads, so it must be set through GroupingMethod before
		/// the dialog is shown; changing it later does not rebuild the list.
		/// </summary>
		private WelmeVio.BA.BackupDestinations.Fixed.Exmerge.GroupingMethod method;
		private System.ComponentModel.IContainer components;

		public ExmergeRunNowDialog()
		{
			InitializeComponent();
			// This runs after InitializeComponent so the localized strings replace the designer
			// texts.
			Globalization.LocalizedSettings.LocalizeControl(this, typeof(ExmergeRunNowDialog));
		}

		public WelmeVio.BA.BackupDestinations.Fixed.Exmerge.GroupingMethod GroupingMethod
		{
			get {return method; }
			set {method = value;}
		}

		private void PopulateGroupingMethods() 
		{
			ListViewItem lvi;

			// Clearing first keeps old rows out if the list is filled again.
			lvwGrouping.Items.Clear();

			GroupingPeriod gp = new GroupingPeriod(method, DateTimeEx.Now);

			// Adds one item per period, newest first. It stops once the method turns into
			// None (one period only) or the period's date is ten years or more in the past.
			do 
			{
				lvi = new ListViewItem(gp.UI_Name);
				// gp itself moves backward on the next line, so each row keeps its own Clone of
				// the period as it is now instead of sharing gp.
				lvi.Tag = gp.Clone();
				this.lvwGrouping.Items.Add(lvi);
				gp.MoveBackwardOnePeriod();
				// With the method None there is one period only, so the loop stops here and the
				// list ends with the items already added.
				if (gp.GroupingMethod == BackupDestinations.Fixed.Exmerge.GroupingMethod.None)
				{
					break;
				}
			} while (gp.CurrentDateTime > DateTimeEx.Now.AddYears(-10));  //Maximum backward date


			//select the first item.
			lvwGrouping.Items[0].Selected = true;
		}
		/// <summary>
		/// Returns the selected rows' Tag periods in list order, which is newest first, or an empty
		/// array when nothing is selected.
		/// </summary>
		public WelmeVio.BA.BackupDestinations.Fixed.Exmerge.GroupingPeriod[] GroupingPeriods
		{
			get
			{
				ArrayList groupingArray = new ArrayList();
				foreach(ListViewItem lvi in lvwGrouping.SelectedItems)
				{
					groupingArray.Add(lvi.Tag);
				}
				// ToArray with the element type builds a real GroupingPeriod[], which the cast
				// needs; an untyped object[] would make the cast throw.
				return (GroupingPeriod[])groupingArray.ToArray(typeof(GroupingPeriod));
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblCaption1 = new System.Windows.Forms.Label();
            this.lvwGrouping = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lblCaption2 = new System.Windows.Forms.Label();
            this.lblCaption3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblCaption1
            // 
            this.lblCaption1.Location = new System.Drawing.Point(20, 75);
            this.lblCaption1.Name = "lblCaption1";
            this.lblCaption1.Size = new System.Drawing.Size(415, 35);
            this.lblCaption1.TabIndex = 2006;
            this.lblCaption1.Text = "This allows you to perform a brick-level mailbox export with your current setting" +
    "s.";
            this.lblCaption1.Click += new System.EventHandler(this.lblCaption1_Click);
            // 
            // lvwGrouping
            // 
            this.lvwGrouping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lvwGrouping.BackColor = System.Drawing.Color.White;
            this.lvwGrouping.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvwGrouping.FullRowSelect = true;
            this.lvwGrouping.HideSelection = false;
            this.lvwGrouping.Location = new System.Drawing.Point(220, 115);
            this.lvwGrouping.Name = "lvwGrouping";
            this.lvwGrouping.Size = new System.Drawing.Size(217, 190);
            this.lvwGrouping.TabIndex = 2007;
            this.lvwGrouping.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Grouping Period";
            this.columnHeader1.Width = 194;
            // 
            // lblCaption2
            // 
            this.lblCaption2.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblCaption2.Location = new System.Drawing.Point(20, 115);
            this.lblCaption2.Name = "lblCaption2";
            this.lblCaption2.Size = new System.Drawing.Size(189, 48);
            this.lblCaption2.TabIndex = 2008;
            this.lblCaption2.Text = "Select the grouping (archiving) periods you wish to back up.";
            // 
            // lblCaption3
            // 
            this.lblCaption3.ForeColor = System.Drawing.Color.DimGray;
            this.lblCaption3.Location = new System.Drawing.Point(20, 165);
            this.lblCaption3.Name = "lblCaption3";
            this.lblCaption3.Size = new System.Drawing.Size(186, 80);
            this.lblCaption3.TabIndex = 2009;
            this.lblCaption3.Text = "You can choose multiple periods by using the Shift or Control keys when making yo" +
    "ur selection.";
            // 
            // ExmergeRunNowDialog
            // 
            this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.OkCancel;
            this.ClientSize = new System.Drawing.Size(452, 355);
            this.Controls.Add(this.lvwGrouping);
            this.Controls.Add(this.lblCaption1);
            this.Controls.Add(this.lblCaption2);
            this.Controls.Add(this.lblCaption3);
            this.Description = "Perform a manual brick-level backup";
            this.Name = "ExmergeRunNowDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrineRex - Exchange mailbox";
            this.Title = "Manual mailbox backup";
            this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.ExmergeRunNowDialog_OnButtonClicked);
            this.Load += new System.EventHandler(this.ExmergeRunNowDialog_Load);
            this.Controls.SetChildIndex(this.lblCaption3, 0);
            this.Controls.SetChildIndex(this.lblCaption2, 0);
            this.Controls.SetChildIndex(this.lblCaption1, 0);
            this.Controls.SetChildIndex(this.lvwGrouping, 0);
            this.ResumeLayout(false);
		}
		#endregion

		private void ExmergeRunNowDialog_Load(object sender, EventArgs e)
		{
			PopulateGroupingMethods();
		}

		private void ExmergeRunNowDialog_OnButtonClicked(object sender, ref WelmeVio.Windows.Forms.Components.BannerFormEventArgs e)
		{
			
			// Only OK with an empty selection is blocked; Cancel always closes. Because e is
			// passed by ref, setting OkToClose to false keeps the form open.
			if (e.buttonClicked == WelmeVio.Windows.Forms.Components.BannerFormType.OK && lvwGrouping.SelectedItems.Count == 0)
			{
				MessageBox.Show(lsSelectGroupingPeriods);
				e.OkToClose = false;
			}
		}

		[Globalization.LocalizedSetting]
		private static string lsSelectGroupingPeriods = "Please select one or more grouping periods to export.";

        private void lblCaption1_Click(object sender, EventArgs e)
        {

        }

		#region Localization



		/// <summary>
		/// Each string's attribute path names a control and property, or a form property alone.
		/// LocalizeControl in the constructor uses these to overwrite the designer texts, which
		/// match these defaults.
		/// </summary>
		[Globalization.TargetedLocalizedSetting(new string[]{"lblCaption1","Text"})]
		protected static string lsLblCaption1Text = "This allows you to perform a brick-level mailbox export with your current settings.";

		[Globalization.TargetedLocalizedSetting(new string[]{"columnHeader1","Text"})]
		protected static string lsColumnHeader1Text = "Grouping Period";

		[Globalization.TargetedLocalizedSetting(new string[]{"lblCaption2","Text"})]
		protected static string lsLblCaption2Text = "Select the grouping (archiving) periods you wish to back up.";

		[Globalization.TargetedLocalizedSetting(new string[]{"lblCaption3","Text"})]
		protected static string lsLblCaption3Text = "You can choose multiple periods by using the Shift or Control keys when making your selection.";

		[Globalization.TargetedLocalizedSetting(new string[] {"Description"})]
		protected static string lsDescription = "Perform a manual brick-level backup";

		[Globalization.TargetedLocalizedSetting(new string[] {"Text"})]
		protected static string lsText = "PrineRex - Exchange mailbox";

		[Globalization.TargetedLocalizedSetting(new string[] {"Title"})]
		protected static string lsTitle = "Manual mailbox backup";

		#endregion
	}
}
