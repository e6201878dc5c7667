/*
 * A dialog that lists the volumes inside a VHD so the user can pick one to mount to a target drive
 * letter. Init must be called after construction: it stores the mountable, sets the title, fills
 * the list ordered by partition index and starts a five-second polling timer. Each tick re-reads
 * the volumes, replaces the list when the count changes, and stops once the count equals
 * VHDPartitions or after 30 polls. OK is enabled only while a partition is selected, and any
 * banner button closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;
using MountToolLib;
using WelmeVio.Software;

namespace MountToolUI.SelectSinglePartition
{
	public class SelectSinglePartitionForm : BannerForm
	{
		private PleaseWaitControl pleaseWaitControl1;
		private Label labelDetecting;
		private Timer timerDetecting;

		[TargetedLocalizedSetting("Title")]
		static string lsTitle = "Choose the volume to mount:";
		[TargetedLocalizedSetting("labelDetecting", "Text")]
		static string lsLabelDetectingText = "Detecting volumes...";
		[TargetedLocalizedSetting("Text")]
		static string lsText = "Hyper-V Granular Restore Console - multiple partitions";

		[LocalizedSettingVerification(1)]
		[LocalizedSetting]
		static string lsTitleFormat = "Choose the volume to mount to target Drive {0}";

		/// <summary>
		/// Counts timer ticks. At a 5000 ms interval, ticks 1 to 30 poll, about 150 seconds in all,
		/// and tick 31 stops detection. Init does not reset it.
		/// </summary>
		private uint timerCount = 0;
		private const uint timerMax = 30;
		private IVHDMountable vhdMountable;

		private DriveLetter targetDriveLetter;
		private SelectSinglePartitionListView selectSinglePartitionListView1;
		private System.ComponentModel.IContainer components;
		private DriveLetter TargetDriveLetter
		{
			get { return targetDriveLetter; }
			set
			{
				targetDriveLetter = value;
				// Keeps the banner title in step with the target letter through lsTitleFormat.
				Title = string.Format(lsTitleFormat, TargetDriveLetter.Drive);
			}
		}

		public SelectSinglePartitionForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(SelectSinglePartitionForm));
		}

		public void Init(IVHDMountable vhdMountable, DriveLetter targetDriveLetter)
		{
			this.vhdMountable = vhdMountable;
			TargetDriveLetter = targetDriveLetter;

			IMountablePartition[] partitions = GetOrderedMountableVolumes(vhdMountable);
			// Shows the volumes found so far; later ones are added by the polling timer.
			SinglePartitionImpl.PartitionList = partitions;

			KeepDetectingVolumes(true);
		}

		/// <summary>
		/// Gives callers access to the list view through the interface, for example to read the
		/// chosen partition.
		/// </summary>
		public ISelectSinglePartition SinglePartitionImpl
		{
			get { return selectSinglePartitionListView1; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.selectSinglePartitionListView1 = new MountToolUI.SelectSinglePartition.SelectSinglePartitionListView();
			this.labelDetecting = new System.Windows.Forms.Label();
			this.timerDetecting = new System.Windows.Forms.Timer(this.components);
			this.pleaseWaitControl1 = new WelmeVio.Windows.Forms.Components.PleaseWaitControl();
			this.SuspendLayout();
			// 
			// selectSinglePartitionListView1
			// 
			this.selectSinglePartitionListView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.selectSinglePartitionListView1.FullRowSelect = true;
			this.selectSinglePartitionListView1.HideSelection = false;
			this.selectSinglePartitionListView1.Location = new System.Drawing.Point(0, 34);
			this.selectSinglePartitionListView1.MultiSelect = false;
			this.selectSinglePartitionListView1.Name = "selectSinglePartitionListView1";
			this.selectSinglePartitionListView1.PartitionList = null;
			this.selectSinglePartitionListView1.ShowGroups = false;
			this.selectSinglePartitionListView1.Size = new System.Drawing.Size(465, 192);
			this.selectSinglePartitionListView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.selectSinglePartitionListView1.TabIndex = 0;
			this.selectSinglePartitionListView1.UseCompatibleStateImageBehavior = false;
			this.selectSinglePartitionListView1.View = System.Windows.Forms.View.Details;
			this.selectSinglePartitionListView1.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.selectSinglePartitionListView1_ItemSelectionChanged);
			// 
			// labelDetecting
			// 
			this.labelDetecting.AutoSize = true;
			this.labelDetecting.BackColor = System.Drawing.SystemColors.Control;
			this.labelDetecting.Location = new System.Drawing.Point(30, 238);
			this.labelDetecting.Name = "labelDetecting";
			this.labelDetecting.Size = new System.Drawing.Size(107, 13);
			this.labelDetecting.TabIndex = 2008;
			this.labelDetecting.Text = "Detecting volumes...";
			this.labelDetecting.Visible = false;
			// 
			// timerDetecting
			// 
			this.timerDetecting.Interval = 5000;
			this.timerDetecting.Tick += new System.EventHandler(this.timerDetecting_Tick);
			// 
			// pleaseWaitControl1
			// 
			this.pleaseWaitControl1.BackColor = System.Drawing.SystemColors.Control;
			this.pleaseWaitControl1.DisplaySize = WelmeVio.Windows.Forms.Components.PleaseWaitControl.IconSize.Small;
			this.pleaseWaitControl1.Location = new System.Drawing.Point(11, 237);
			this.pleaseWaitControl1.Message = "";
			this.pleaseWaitControl1.Name = "pleaseWaitControl1";
			this.pleaseWaitControl1.Rotating = true;
			this.pleaseWaitControl1.Size = new System.Drawing.Size(16, 16);
			this.pleaseWaitControl1.TabIndex = 2009;
			// 
			// SelectSinglePartitionForm
			// 
			this.ButtonSelection = WelmeVio.Windows.Forms.Components.BannerFormType.Ok;
			this.ClientSize = new System.Drawing.Size(465, 262);
			this.Controls.Add(this.pleaseWaitControl1);
			this.Controls.Add(this.labelDetecting);
			this.Controls.Add(this.selectSinglePartitionListView1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectSinglePartitionForm";
			this.OKButtonEnabled = false;
			this.ShowInTaskbar = true;
			this.ShowSmallTitlePanel = true;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Hyper-V Granular Restore Console - multiple partitions";
			this.Title = "Choose the volume to mount:";
			this.OnButtonClicked += new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm.ButtonClickedEventHandler(this.SelectSinglePartitionForm_OnButtonClicked);
			this.Controls.SetChildIndex(this.selectSinglePartitionListView1, 0);
			this.Controls.SetChildIndex(this.labelDetecting, 0);
			this.Controls.SetChildIndex(this.pleaseWaitControl1, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void KeepDetectingVolumes(bool run)
		{
			// A single flag switches the timer, the spinner and the "Detecting" label together, so
			// they never disagree.
			timerDetecting.Enabled = run;
			pleaseWaitControl1.Visible = run;
			pleaseWaitControl1.Rotating = run;
			labelDetecting.Visible = run;
		}

		static IMountablePartition[] GetOrderedMountableVolumes(IVHDMountable vhdMountable)
		{
			SortedDictionary<uint, IMountablePartition> orderedUnmountableVolumes = new SortedDictionary<uint, IMountablePartition>();
			var mountableVolumes = vhdMountable.GetMountableVolumes();
			foreach (IMountablePartition partition in mountableVolumes)
			{
				// Keyed by PartitionIndex, so Values come out in ascending index order; a
				// duplicate index makes Add throw.
				orderedUnmountableVolumes.Add(partition.PartitionIndex, partition);
			}

			return new List<IMountablePartition>(orderedUnmountableVolumes.Values).ToArray();
		}

		private void UpdateVolumes()
		{
			IMountablePartition[] updatedPartitions = GetOrderedMountableVolumes(vhdMountable);

            // We differentiate between arrays by count only (!!) so we don't
            // do a full array compare here
			if (updatedPartitions.Length != SinglePartitionImpl.PartitionList.Length)
			{
				SinglePartitionImpl.PartitionList = updatedPartitions;
			} 

			// Detection ends once the number found matches the partition count the VHD reports,
			// for example 3 of 3; if the counts never match, only the tick limit stops it.
			if (vhdMountable.VHDPartitions == (uint)updatedPartitions.Length)
			{
				KeepDetectingVolumes(false);
			}
		}

		private void SelectSinglePartitionForm_OnButtonClicked(object sender, ref BannerFormEventArgs e)
		{
			this.Close();
		}

		private void selectSinglePartitionListView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// OK stays disabled until a partition is selected and is disabled again when the
			// selection is cleared.
			OKButtonEnabled = selectSinglePartitionListView1.SelectedPartition != null;
		}

		private void timerDetecting_Tick(object sender, EventArgs e)
		{
			timerCount++;
			// The comparison is strict, so exactly 30 updates run before the timer is stopped.
			if (timerCount > timerMax)
			{
				KeepDetectingVolumes(false);
			} else
			{
				UpdateVolumes();
			}
		}
	}
}
